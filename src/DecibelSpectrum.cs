/*
 * Keeps a per-band spectrum in dB. It sets the SpectrumBase kind to On, with short elements at
 * 0.01 steps bounded to -200 and 200, and reports a Secondary channel role. Instances come from a
 * band grid or from a FrequencyResponse's magnitudes, and can be duplicated or resampled onto
 * other bands.
 */
using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * DecibelSpectrum class
	 *
	 *******************************************************************************/
	public class DecibelSpectrum : SpectrumBase, IModeProvider
	{
		private static			PageMeter.SourceKind						defaultKind		= PageMeter.SourceKind.On;
		private static			QuantizedBuffer.QuantizationSettings		defaultSettings	= new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Short, 0.01, -200.0, 200.0);

		private DecibelSpectrum()
		{
		}
		public  DecibelSpectrum(SpectrumGrid bands) : base(defaultKind, defaultSettings, bands)
		{
		}
		/// <summary>
		/// The base is first sized to response.Frequencies. Import then replaces that grid with the
		/// one Export returns and stores the magnitudes unconverted, dropping phases and offset.
		/// </summary>
		public  DecibelSpectrum(FrequencyResponse response) : base(defaultKind, defaultSettings, response.Frequencies)
		{
			SpectrumGrid grid;
			double offset;
			double[] magnitudes, phases;
			response.Export(out grid, out magnitudes, out phases, out offset);
			Import(grid, magnitudes);
		}
		public  void CopyTo(DecibelSpectrum target)
		{
			base.CopyTo(target);
		}
		public new DecibelSpectrum Duplicate()
		{
			DecibelSpectrum result = new DecibelSpectrum();
			CopyTo(result);
			return result;
		}

		public ChannelRole Mode
		{
			get
			{
				return ChannelRole.Secondary;
			}
		}
		public DecibelSpectrum Resampled(SpectrumGrid bands)
		{
			DecibelSpectrum result = new DecibelSpectrum(bands);
			Resample(SpectrumCore.ResampleMethod.Linear, result);
			return result;
		}
	}
}
