/*
 * Carries the same configuration as SmoothingFilter: Shifted phase, unbounded double settings, a
 * Secondary role, and the same copy and resample helpers. It adds a static RunCheck that drives
 * the subtract path on two one-band instances.
 */
using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * SmoothingFilterChecker class
	 *
	 *******************************************************************************/
	public class SmoothingFilterChecker : CombinableBuffer, IModeProvider
	{
		private static			SpectrumPhasePair.PhaseMode					defaultPhaseMode		= SpectrumPhasePair.PhaseMode.Shifted;
		private static			QuantizedBuffer.QuantizationSettings		defaultLowerSettings	= new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Double, 1.0, -double.MaxValue, double.MaxValue);
		private static			QuantizedBuffer.QuantizationSettings		defaultUpperSettings	= new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Double, 1.0, -double.MaxValue, double.MaxValue);

		private SmoothingFilterChecker()
		{
		}
		public  SmoothingFilterChecker(SpectrumGrid bands) : base(defaultPhaseMode, defaultLowerSettings, defaultUpperSettings, bands)
		{
		}
		public  void CopyTo(SmoothingFilterChecker target)
		{
			base.CopyTo(target);
		}
		public new SmoothingFilterChecker Duplicate()
		{
			SmoothingFilterChecker result = new SmoothingFilterChecker();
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
		public SmoothingFilterChecker Scaled(double factor)
		{
			SmoothingFilterChecker result = new SmoothingFilterChecker(Bands.Clone());
			this.ResampleInto(FrequencyResponse2.ResampleMethod.Linear, factor, result);
			return result;
		}
		public SmoothingFilterChecker Resampled(SpectrumGrid bands)
		{
			SmoothingFilterChecker result = new SmoothingFilterChecker(bands);
			this.ResampleTo(FrequencyResponse2.ResampleMethod.Linear, result);
			return result;
		}

		/// <summary>
		/// Builds two checkers on one shared grid object and loads each with its own grid clone, a
		/// single zero magnitude and a zero offset. The two differ only in phase, 0 for the first
		/// and pi for the second. Subtract is called on the first with the second as its argument.
		/// ExportData then reads the first's data back into the local grid, magnitudes, phases and
		/// offset, overwriting the inputs. Nothing is returned or compared, so only an exception
		/// from these calls would surface.
		/// </summary>
		public static void RunCheck()
		{
			SpectrumGrid grid			= new SpectrumGrid(1000.0, 1, 1);

			double offset				= 0.0;
			double[] magnitudes			= new double[1];
			double[] phases				= new double[1];

			SmoothingFilterChecker first	= new SmoothingFilterChecker(grid);
			first.ApplyData(grid.Clone(), magnitudes, phases, offset);

			double otherOffset			= 0.0;
			double[] otherMagnitudes	= new double[1];
			double[] otherPhases		= new double[]{Math.PI};

			SmoothingFilterChecker second	= new SmoothingFilterChecker(grid);
			second.ApplyData(grid.Clone(), otherMagnitudes, otherPhases, otherOffset);

			first.Subtract(second);
			first.ExportData(out grid, out magnitudes, out phases, out offset);
		}
	}
}
