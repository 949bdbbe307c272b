/*
 * Configures a CombinableBuffer with Shifted phase mode and two unbounded double-precision
 * settings at step 1, and reports a Secondary channel role. Copies are made through the
 * parameterless constructor plus CopyTo. Scaled and Resampled each build a fresh instance and let
 * the base fill it by linear resampling.
 */
using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * SmoothingFilter class
	 *
	 *******************************************************************************/
	public class SmoothingFilter : CombinableBuffer, IModeProvider
	{
		private static			SpectrumPhasePair.PhaseMode					defaultPhaseMode		= SpectrumPhasePair.PhaseMode.Shifted;
		private static			QuantizedBuffer.QuantizationSettings		defaultLowerSettings	= new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Double, 1.0, -double.MaxValue, double.MaxValue);
		private static			QuantizedBuffer.QuantizationSettings		defaultUpperSettings	= new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Double, 1.0, -double.MaxValue, double.MaxValue);

		private SmoothingFilter()
		{
		}
		public  SmoothingFilter(SpectrumGrid bands) : base(defaultPhaseMode, defaultLowerSettings, defaultUpperSettings, bands)
		{
		}
		/// <summary>
		/// This passes the target into base.CopyTo, which copies this instance into the target.
		/// </summary>
		public  void CopyTo(SmoothingFilter target)
		{
			base.CopyTo(target);
		}
		public new SmoothingFilter Duplicate()
		{
			SmoothingFilter result = new SmoothingFilter();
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
		public SmoothingFilter Scaled(double factor)
		{
			// Scaled keeps this instance's bands, cloned, and passes factor to ResampleInto.
			// Resampled instead makes the caller's grid the result's grid and uses ResampleTo
			// without a factor.
			SmoothingFilter result = new SmoothingFilter(Bands.Clone());
			this.ResampleInto(FrequencyResponse2.ResampleMethod.Linear, factor, result);
			return result;
		}
		public SmoothingFilter Resampled(SpectrumGrid bands)
		{
			SmoothingFilter result = new SmoothingFilter(bands);
			this.ResampleTo(FrequencyResponse2.ResampleMethod.Linear, result);
			return result;
		}
	}
}
