/*
 * Keeps a per-band spectrum as linear amplitudes. The SpectrumBase kind is Off, with float
 * elements at step 1 spanning the whole float range. It is built from a band grid or a
 * SpectralCurve and copies and resamples itself like DecibelSpectrum, but it reports no channel
 * role.
 */
using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * PowerSpectrum class
	 *
	 *******************************************************************************/
	public class PowerSpectrum : SpectrumBase
	{
		private static			PageMeter.SourceKind						defaultKind		= PageMeter.SourceKind.Off;
		private static			QuantizedBuffer.QuantizationSettings		defaultSettings	= new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Float, 1.0, float.MinValue, float.MaxValue);

		private PowerSpectrum()
		{
		}
		public  PowerSpectrum(SpectrumGrid bands) : base(defaultKind, defaultSettings, bands)
		{
		}
		/// <summary>
		/// The amplitudes from Split are stored unconverted on the grid Split returns; phases and
		/// offset are discarded.
		/// </summary>
		public  PowerSpectrum(SpectralCurve curve) : base(defaultKind, defaultSettings, curve.Axis)
		{
			SpectrumGrid grid;
			double offset;
			double[] amplitudes, phases;
			curve.Split(out grid, out amplitudes, out phases, out offset);
			Import(grid, amplitudes);
		}
		public  void CopyTo(PowerSpectrum target)
		{
			base.CopyTo(target);
		}
		public new PowerSpectrum Duplicate()
		{
			PowerSpectrum result = new PowerSpectrum();
			CopyTo(result);
			return result;
		}

		public PowerSpectrum Resampled(SpectrumGrid bands)
		{
			PowerSpectrum result = new PowerSpectrum(bands);
			Resample(SpectrumCore.ResampleMethod.Linear, result);
			return result;
		}
	}
}
