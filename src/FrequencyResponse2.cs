using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Acoustics
{
	/// <summary>
	/// Class for datasets that are defined on a log(frequency) axis.
	/// </summary>
	/// <remarks>
	/// Each instance of this class contains one dataset,
	/// that is, one spectrogram defined on a log(frequency) axis.
	/// </remarks>
	public class FrequencyResponse2 : IValueSource, IDeserializer, ISerializer
	{
		/// <summary>
		/// Variable that represents a spectrogram.
		/// </summary>
		private SpectrumPhasePair spectrum;
		/// <summary>
		/// Variable that represents angular delay of the specrogram.
		/// </summary>
		private double delay;
		/// <summary>
		/// Variable that represents the spectral resolution of the spectrogram.
		/// </summary>
		private SpectrumGrid grid;
		//
		// Not to be instantiated since the constructor is protected in this class.
		//
		//*********
		//constructor:
		protected FrequencyResponse2()
		{
		}
		//********
		//constructor:
		protected FrequencyResponse2(SpectrumPhasePair.PhaseMode eDataType, QuantizedBuffer.QuantizationSettings cPrecFirst, QuantizedBuffer.QuantizationSettings cPrecSecond, SpectrumGrid cLogSpectrumDef)
		{
			//
			this.Initialize(eDataType, cPrecFirst, cPrecSecond, cLogSpectrumDef);
			//
		}
		//
		private void Initialize(SpectrumPhasePair.PhaseMode mode, QuantizedBuffer.QuantizationSettings lowerSettings, QuantizedBuffer.QuantizationSettings upperSettings, SpectrumGrid bands)
		{
			grid = bands;
			spectrum = new SpectrumPhasePair(mode, lowerSettings, upperSettings, grid.BandCount);
		}
		//
		//*********
		public void CopyTo(FrequencyResponse2 target)
		{
			// Data is duplicated and the grid cloned, so the target shares no arrays with this
			// instance; the mode travels with Data.
			target.Data = this.Data.Duplicate();
			target.delay = this.delay;
			target.grid = grid.Clone2();
		}
		public FrequencyResponse2 Duplicate()
		{
			FrequencyResponse2 copy = new FrequencyResponse2();
			this.CopyTo(copy);
			return copy;
		}
		//
		//*********
		public void SendTo(FrequencyResponse2 target)
		{
			// The source mode picks an exchange form that the target converts back into its own
			// mode. Identity passes amplitude/phase, Shifted passes real/imaginary, and all other
			// modes pass dB/phase.
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					{
						SpectrumGrid bands;
						double[] magnitude, phase;
						double offset;
						this.ExportDb(out bands, out magnitude, out phase, out offset);
						target.ApplyDb(bands, magnitude, phase, offset);
						break;
					}
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						SpectrumGrid bands;
						double[] magnitude, phase;
						double offset;
						this.ExportMagnitude(out bands, out magnitude, out phase, out offset);
						target.ApplyMagnitude(bands, magnitude, phase, offset);
						break;
					}
				default:
					{
						SpectrumGrid bands;
						double[] magnitude, phase;
						double offset;
						this.ExportData(out bands, out magnitude, out phase, out offset);
						target.ApplyData(bands, magnitude, phase, offset);
						break;
					}
			}
		}
		//
		//Get methods:
		protected SpectrumPhasePair Data
		{
			get
			{
				return spectrum;
			}
			set
			{
				spectrum = value;
			}
		}
		public SpectrumGrid Bands
		{
			get
			{
				return grid;
			}
		}
		public double Delay
		{
			get
			{
				return delay;
			}
		}
		//
		protected void ExtractData(out SpectrumGrid bands, out double[] lower, out double[] upper, out double offset)
		{
			bands = grid.Clone2();
			spectrum.Lower.ToScaledArray(out lower);
			spectrum.Upper.ToScaledArray(out upper);
			offset = delay;
		}
		protected void LoadData(double[] lower, double[] upper)
		{
			spectrum.Lower.ReadScaled(lower);
			spectrum.Upper.ReadScaled(upper);
		}
		//
		protected void StoreData(SpectrumGrid bands, double[] lower, double[] upper, double offset)
		{
			grid = bands;
			spectrum.Lower.SetValues(lower);
			spectrum.Upper.SetValues(upper);
			delay = offset;
		}
		//
		private double EstimateDelay(double[] magnitude, double[] phase, double resolution)
		{
			double[] indices = new double[phase.Length];
			double[] weights = new double[phase.Length];
			for (int i = 0; i < phase.Length; i++)
			{
				indices[i] = i;
				// Weights are the reciprocal of power, clamped to [1e-9, 1e9] so that zero or huge
				// bins still give finite weights.
				weights[i] = MathUtil.Clamp(1.0 / magnitude[i], 0.000000001, 1000000000.0);
			}
			double intercept, slope, e, f, g, h, z;
			LinearRegression.FitLine(indices, phase, phase.Length, weights, 1, out intercept, out slope, out e, out f, out g, out h);
			z = slope / (2.0 * Math.PI * resolution);
			return -z;
		}
		//
		/// Builds one dataset from a fine spectrum and optionally computes its delay.
		//
		/// Generates a new log-spectrum defined by the given
		/// log-spectrum-definition. Optionally computes the delay
		/// and removes it from the phase.
		//
		//*********
		public void ComputeResponse(double[] magnitude, double[] phase, double resolution, bool removeDelay, SpectrumGrid bands)
		{
			// The phase is unwrapped before anything else so the regression sees a continuous
			// slope rather than jumps of 2π.
			SignalMath2.UnwrapPhase(phase);
			// Squaring in place turns the magnitudes into power; the caller's array is changed,
			// and every later step here works on power.
			SignalMath2.Square(magnitude, 0, magnitude.Length);
			double z = 0.0;
			if (removeDelay)
			{
				// The delay comes from the slope of phase over bin index. For example, with a
				// slope of -0.02 rad per bin and a resolution of 1 Hz, z = 0.02 / (2π) ≈ 3.18 ms.
				z = EstimateDelay(magnitude, phase, resolution);
				for (int j = 0; j < phase.Length; j++)
				{
					// Each bin is wrapped first and then has the linear term 2π·j·resolution·z
					// added back. This cancels the fitted slope; the unwrap afterwards rebuilds a
					// continuous residual phase.
					phase[j] = MathUtil.WrapAngle(phase[j], Math.PI);
					phase[j] = MathUtil.WrapAngle(phase[j] + j * resolution * 2.0 * Math.PI * z, Math.PI);
				}
				SignalMath2.UnwrapPhase(phase);
			}
			double lowerEdge = 0, upperEdge = 0, d1 = 0, d2 = 0;
			int flag;
			bool lose = false;
			double[] a1, a2;
			a1 = new double[bands.BandCount];
			a2 = new double[bands.BandCount];
			for (flag = 0; flag < bands.BandCount; flag++)
			{
				// Once an integration reports lose, the remaining bands skip integrating and reuse
				// the last d1 and d2, so the band edges past the data are never queried again.
				if (!lose)
				{
					lowerEdge = bands.LowerEdge(flag);
					upperEdge = bands.UpperEdge(flag);
					d1 = SignalMath2.Integrate(magnitude, resolution, lowerEdge, upperEdge, SignalMath2.IntegrationMode.Normalized, out lose);
					d2 = SignalMath2.Integrate(phase, resolution, lowerEdge, upperEdge, SignalMath2.IntegrationMode.Normalized, out lose);
				}
				switch (this.spectrum.Mode)
				{
					case SpectrumPhasePair.PhaseMode.Negated:
						// Power below 1e-20 or above 1e20 is clamped to -200 dB or +200 dB, which
						// keeps log(0) and overflow out of the stored levels.
						if (d1 < 1E-20)
						{
							a1[flag] = -200.0;
						}
						else if (d1 > 1E20)
						{
							a1[flag] = 200.0;
						}
						else
						{
							a1[flag] = SignalMath.PowerToDb(d1);
						}
						a2[flag] = d2;
						break;
					case SpectrumPhasePair.PhaseMode.Identity:
						// The band average is power, so Identity mode stores its square root as an
						// amplitude.
						a1[flag] = SignalMath.SquareRoot(d1);
						a2[flag] = d2;
						break;
					case SpectrumPhasePair.PhaseMode.Shifted:
						SignalMath.PowerPolarToRectangular(d1, d2, out a1[flag], out a2[flag]);
						break;
				}
			}
			// The delay z stays 0 when removeDelay is false, so the stored delay then means no
			// delay was removed.
			this.StoreData(bands, a1, a2, z);
		}
		//
		protected void GetBoundsAt(double position, out double lower, out double upper)
		{
			int index = grid.ClampedIndex(position);
			lower = this.spectrum.Lower.GetValue(index);
			upper = this.spectrum.Upper.GetValue(index);
		}
		protected double GetMagnitudeAt(double position)
		{
			int i = grid.ClampedIndex(position);
			return this.spectrum.Lower.GetValue(i);
		}
		protected double GetMeanMagnitude()
		{
			return this.spectrum.Lower.GetMaximum();
		}
		protected double GetPeakMagnitude()
		{
			return this.spectrum.Lower.GetMinimum();
		}
		protected double GetPhaseAt(double position)
		{
			int i = grid.ClampedIndex(position);
			return this.spectrum.Upper.GetValue(i);
		}
		protected double GetMeanPhase()
		{
			return this.spectrum.Upper.GetMaximum();
		}
		protected double GetPeakPhase()
		{
			return this.spectrum.Upper.GetMinimum();
		}
		public void ExportData(out SpectrumGrid bands, out double[] magnitude, out double[] phase, out double offset)
		{
			ExtractData(out bands, out magnitude, out phase, out offset);
			// ExportData always yields level in dB and phase. Negated is already stored in dB, so
			// it passes through without conversion.
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						double[] p, ph;
						p = SignalMath2.Clone(magnitude);
						ph = SignalMath2.Clone(phase);
						SignalMath.RectangularToPolarDb(p, ph, magnitude, phase);
						break;
					}
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.AmplitudeToDb(magnitude);
					break;
			}
		}
		//
		//*********
		public void SetDataWithOffset(SpectrumGrid bands, double[] magnitude, double[] phase, ref double offset)
		{
			// LoadData fills the stored buffers from the caller's arrays before the mode
			// conversion, so the conversion below changes only the caller's arrays, not the stored
			// data.
			LoadData(magnitude, phase);
			offset = this.Delay;
			this.Bands.CopyFrom(bands);
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.AmplitudeToDb(magnitude);
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						double[] p, ph;
						p = SignalMath2.Clone(magnitude);
						ph = SignalMath2.Clone(phase);
						SignalMath.RectangularToPolarDb(p, ph, magnitude, phase);
						break;
					}
			}
		}
		//
		public void ApplyData(SpectrumGrid bands, double[] magnitude, double[] phase, double offset)
		{
			// ApplyData accepts dB/phase and converts it in place into this instance's storage
			// form. The caller's arrays are overwritten and then kept by StoreData.
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.DbToAmplitude(magnitude);
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					SignalMath.DbPolarToRectangularInPlace(magnitude, phase);
					break;
			}
			StoreData(bands, magnitude, phase, offset);
		}
		//
		//*********
		public void ExportDb(out SpectrumGrid bands, out double[] magnitude, out double[] phase, out double offset)
		{
			// ExportDb yields linear amplitude and phase, despite the name. Identity is stored
			// that way already.
			ExtractData(out bands, out magnitude, out phase, out offset);
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					SignalMath.DbToAmplitude(magnitude);
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						double[] p, ph;
						p = SignalMath2.Clone(magnitude);
						ph = SignalMath2.Clone(phase);
						SignalMath.RectangularToPolar(p, ph, magnitude, phase);
						break;
					}
			}
		}
		//
		//*********
		public void ApplyDb(SpectrumGrid bands, double[] magnitude, double[] phase, double offset)
		{
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					SignalMath.AmplitudeToDb(magnitude);
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					SignalMath.PolarToRectangularInPlace(magnitude, phase);
					break;
			}
			StoreData(bands, magnitude, phase, offset);
		}
		//
		//*********
		public void ExportPhase(out SpectrumGrid bands, out double[] magnitude, out double[] phase, out double offset)
		{
			// ExportPhase yields linear power and phase.
			ExtractData(out bands, out magnitude, out phase, out offset);
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.Square(magnitude);
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						SignalMath.RectangularToPolarPower(SignalMath2.Clone(magnitude), SignalMath2.Clone(phase), magnitude, phase);
						break;
					}
				case SpectrumPhasePair.PhaseMode.Negated:
					SignalMath.PowerDbToRatio(magnitude);
					break;
			}
		}
		//
		//*********
		public void ApplyPhase(SpectrumGrid bands, double[] magnitude, double[] phase, double offset)
		{
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.SquareRoot(magnitude);
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					SignalMath.PowerPolarToRectangularInPlace(magnitude, phase);
					break;
				case SpectrumPhasePair.PhaseMode.Negated:
					SignalMath.PowerToDb(magnitude);
					break;
			}
			StoreData(bands, magnitude, phase, offset);
		}
		//
		//*********
		public void ExportMagnitude(out SpectrumGrid bands, out double[] magnitude, out double[] phase, out double offset)
		{
			// ExportMagnitude yields real/imaginary parts; Shifted storage is already rectangular.
			ExtractData(out bands, out magnitude, out phase, out offset);
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					SignalMath.DbPolarToRectangularInPlace(magnitude, phase);
					break;
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.PolarToRectangularInPlace(magnitude, phase);
					break;
			}
		}
		//
		//*********
		public void ApplyDataWithOffset(SpectrumGrid bands, double[] magnitude, double[] phase, ref double offset)
		{
			LoadData(magnitude, phase);
			offset = this.Delay;
			this.Bands.CopyFrom(bands);
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					SignalMath.PolarToRectangularInPlace(magnitude, phase);
					break;
				case SpectrumPhasePair.PhaseMode.Negated:
					SignalMath.DbPolarToRectangularInPlace(magnitude, phase);
					break;
			}
		}
		//
		public void ApplyMagnitude(SpectrumGrid bands, double[] magnitude, double[] phase, double offset)
		{
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
					{
						double[] p, ph;
						p = SignalMath2.Clone(magnitude);
						ph = SignalMath2.Clone(phase);
						SignalMath.RectangularToPolar(p, ph, magnitude, phase);
						break;
					}
				case SpectrumPhasePair.PhaseMode.Negated:
					{
						double[] p, ph;
						p = SignalMath2.Clone(magnitude);
						ph = SignalMath2.Clone(phase);
						SignalMath.RectangularToPolarDb(p, ph, magnitude, phase);
						break;
					}
			}
			StoreData(bands, magnitude, phase, offset);
		}
		//
		public void GetValuesAt(double position, out double level, out double phase)
		{
			double amplitude, real, imaginary;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					GetBoundsAt(position, out real, out imaginary);
					// Shifted storage holds real/imaginary parts, so level and phase are derived
					// from them. Negated holds dB and phase directly.
					level = SignalMath.ComplexPowerDb(real, imaginary);
					phase = SignalMath.Phase(real, imaginary);
					break;
				case SpectrumPhasePair.PhaseMode.Identity:
					GetBoundsAt(position, out amplitude, out phase);
					level = SignalMath.AmplitudeToDb(amplitude);
					break;
				default:
					GetBoundsAt(position, out level, out phase);
					break;
			}

		}
		public double GetDbValueAt(double position)
		{
			double real, imaginary;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					GetBoundsAt(position, out real, out imaginary);
					return SignalMath.ComplexPowerDb(real, imaginary);
				case SpectrumPhasePair.PhaseMode.Identity:
					return SignalMath.AmplitudeToDb(GetMagnitudeAt(position));
				default:
					return GetMagnitudeAt(position);
			}

		}
		public double GetMeanDb()
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					ExportData(out bands, out magnitude, out phase, out offset);
					return SignalMath2.Max(magnitude);
				case SpectrumPhasePair.PhaseMode.Identity:
					return SignalMath.AmplitudeToDb(GetMeanMagnitude());
				default:
					return GetMeanMagnitude();
			}

		}
		public double GetMeanPhaseDb()
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					ExportData(out bands, out magnitude, out phase, out offset);
					return SignalMath2.Min(magnitude);
				case SpectrumPhasePair.PhaseMode.Identity:
					return SignalMath.AmplitudeToDb(GetPeakMagnitude());
				default:
					return GetPeakMagnitude();
			}

		}
		public double GetPowerAt(double position)
		{
			double real, imaginary;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					GetBoundsAt(position, out real, out imaginary);
					return SignalMath.ComplexPower(real, imaginary);
				case SpectrumPhasePair.PhaseMode.Identity:
					return SignalMath.Square(GetMagnitudeAt(position));
				case SpectrumPhasePair.PhaseMode.Negated:
					return SignalMath.PowerDbToRatio(GetMagnitudeAt(position));
				default:
					return GetMagnitudeAt(position);
			}

		}
		public double GetLevelAt(double position)
		{
			double real, imaginary;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					GetBoundsAt(position, out real, out imaginary);
					return SignalMath.ComplexMagnitude(real, imaginary);
				case SpectrumPhasePair.PhaseMode.Negated:
					return SignalMath.DbToAmplitude(GetMagnitudeAt(position));
				default:
					return GetMagnitudeAt(position);
			}

		}
		public double GetMeanLevel()
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					ExportDb(out bands, out magnitude, out phase, out offset);
					return SignalMath2.Max(magnitude);
				case SpectrumPhasePair.PhaseMode.Negated:
					return SignalMath.DbToAmplitude(GetMeanMagnitude());
				default:
					return GetMeanMagnitude();
			}

		}
		public double GetMeanPhaseLevel()
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					return SignalMath.DbToAmplitude(GetPeakMagnitude());
				case SpectrumPhasePair.PhaseMode.Shifted:
					ExportDb(out bands, out magnitude, out phase, out offset);
					return SignalMath2.Min(magnitude);
				default:
					return GetPeakMagnitude();
			}

		}
		public double GetInterpolatedAt(double position)
		{
			double real, imaginary;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					GetBoundsAt(position, out real, out imaginary);
					return SignalMath.Phase(real, imaginary);
				default:
					return GetPhaseAt(position);
			}
		}
		public double GetMeanInterpolated()
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					ExportDb(out bands, out magnitude, out phase, out offset);
					return SignalMath2.Max(phase);
				case SpectrumPhasePair.PhaseMode.Negated:
					return GetMeanPhase();
				case SpectrumPhasePair.PhaseMode.Identity:
					return GetMeanPhase();
				default:
					return GetMeanPhase();
			}

		}
		public double GetPeakInterpolated()
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					ExportDb(out bands, out magnitude, out phase, out offset);
					return SignalMath2.Min(phase);
				case SpectrumPhasePair.PhaseMode.Negated:
					return GetPeakPhase();
				case SpectrumPhasePair.PhaseMode.Identity:
					return GetPeakPhase();
				default:
					return GetPeakPhase();
			}

		}
		public void SetLevel(double level)
		{
			double db;
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					// In Shifted and Identity storage, adding level dB means multiplying by the
					// matching linear amplitude factor. In Negated storage it is an additive dB
					// offset. Both real and imaginary parts are scaled so the phase is kept.
					db = SignalMath.DbToAmplitude(level);
					spectrum.Lower.Scale(db);
					spectrum.Upper.Scale(db);
					break;
				case SpectrumPhasePair.PhaseMode.Identity:
					spectrum.Lower.Scale(SignalMath.DbToAmplitude(level));
					break;
				case SpectrumPhasePair.PhaseMode.Negated:
				default:
					spectrum.Lower.Offset(level);
					break;
			}

		}
		public void AddOffset(double offset)
		{
			delay += offset;
		}
		//
		//*********
		protected void ComputeBandAverage(double lowerFrequency, double upperFrequency, SpectrumPhasePair.PhaseMode mode, out double level,
            out double phase)
		{
			double fstt, felt;
			int fir, fer, fi;
			double fl, fu, w;
			double sum, power, xj, octave;
			//
			fstt = grid.ToBandPosition(lowerFrequency);
            //
			fir = (int)Math.Round(fstt);
			felt = grid.ToBandPosition(upperFrequency);
			//
			fer = (int)Math.Round(felt);
			// w is the total width in Hz of the requested span. Each band contributes its overlap
			// fraction, for example 20 Hz of overlap in a 100 Hz span gives a weight of 0.2.
			w = grid.OffsetToFrequency(felt) - grid.OffsetToFrequency(fstt);
			//
			sum = 0;
			power = 0;
			//
			for (fi = fir; fi <= fer; fi++)
			{
				// Bands outside the grid are skipped without renormalizing, so a span reaching
				// past the grid yields a lower power sum.
				if ((fi >= 0) && (fi < grid.BandCount))
				{
					//
					fl = grid.LowerEdge(fi);
					fu = grid.UpperEdge(fi);
                    //
					if (fi == fir)
					{
						fl = grid.OffsetToFrequency(fstt);
					}
					if (fi == fer)
					{
						fu = grid.OffsetToFrequency(felt);
					}
					xj = (fu - fl) / w;
					octave = grid.PositionToOctave((double)fi);
					power = GetPowerAt(octave);
					sum += xj * power;
				}
			}
			switch (mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					level = SignalMath.PowerToDb(sum);
					// Phase is not averaged; it is read at the arithmetic midpoint of the two
					// frequencies.
					phase = GetInterpolatedAt(0.5 * (upperFrequency + lowerFrequency));
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						double fph;
						fph = GetInterpolatedAt(0.5 * (upperFrequency + lowerFrequency));
						SignalMath.PowerPolarToRectangular(sum, fph, out level, out phase);
						break;
					}
				case SpectrumPhasePair.PhaseMode.Identity:
				default:
					level = SignalMath.SquareRoot(sum);
					phase = GetInterpolatedAt(0.5 * (upperFrequency + lowerFrequency));
					break;
			}
		}
		//
		//*********
		protected void ComputeBandMean(double lowerFrequency, double upperFrequency, SpectrumPhasePair.PhaseMode mode, out double level)
		{
			int fir, fer;
			fir = (int)Math.Round(grid.ToBandPosition(lowerFrequency));
			fer = (int)Math.Round(grid.ToBandPosition(upperFrequency));
			double fv = 0;
			// Each band gets an equal share, 1/(count) of the rounded span, and the mean is taken
			// in dB. Out-of-range bands still count in the denominator.
			double fn = 1.0 / (1 + fer - fir);
			for (int fi = fir; fi <= fer; fi++)
			{
				if ((fi >= 0) && (fi < grid.BandCount))
				{
					fv += fn * GetDbValueAt(grid.PositionToOctave((double)fi));
				}
			}
			switch (mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					level = fv;
					return;
				case SpectrumPhasePair.PhaseMode.Identity:
				case SpectrumPhasePair.PhaseMode.Shifted:
				default:
					level = SignalMath.DbToAmplitude(fv);
					return;
			}
		}
		//
		//*********
		protected void ComputeBandAverageCentered(double center, double width, SpectrumPhasePair.PhaseMode mode, out double level, out double phase)
		{
			ComputeBandAverage(center - 0.5 * width, center + 0.5 * width, mode, out level, out phase);
		}
		//
		public void GetBandAverage(double center, double width, out double level, out double phase)
		{
			ComputeBandAverageCentered(center, width, SpectrumPhasePair.PhaseMode.Negated, out level, out phase);
		}
		//
		public void GetBandAverageCentered(double lowerFrequency, double upperFrequency, out double level, out double phase)
		{
			ComputeBandAverage(lowerFrequency, upperFrequency, SpectrumPhasePair.PhaseMode.Negated, out level, out phase);
		}
		//
		public void GetBandMean(double lowerFrequency, double upperFrequency, out double level)
		{
			ComputeBandMean(lowerFrequency, upperFrequency, SpectrumPhasePair.PhaseMode.Negated, out level);
		}
		public void GetBandAverageDb(double center, double width, out double level, out double phase)
		{
			ComputeBandAverageCentered(center, width, SpectrumPhasePair.PhaseMode.Identity, out level, out phase);
		}
		//
		//*********
		protected void ResampleInto(ResampleMethod method, double resolution, FrequencyResponse2 target)
		{
			SpectrumGrid fargs, flal;
			double[] fa, fph, fa_res, fph_res;
			double fi;
			bool flag;
			fargs = target.Bands;
			double fdf, dff;
			flag = fargs.HasSameShape(this.Bands);
			if (flag)
			{
				fdf = resolution;
				dff = 1.0 / fargs.BandsPerOctave;
				// A grid of the same shape whose step matches the requested resolution needs no
				// fitting, so a plain copy is enough.
				if (fdf == dff)
				{
					CopyTo(target);
					return;
				}
			}
			ExportData(out flal, out fa, out fph, out fi);
			SignalMath.FitSpectrum(flal, fa, fargs, resolution, out fa_res);
			SignalMath.ResampleNearest(flal, fph, fargs, out fph_res);
			target.ApplyData(fargs, fa_res, fph_res, fi);
		}
		//
		public void Resample(SpectrumGrid bands)
		{
			// A grid of the same shape leaves the data as is; the grid object itself is not
			// replaced.
			if (bands.HasSameShape(this.Bands))
			{
				return;
			}
			double[] fa, fph, fa_spec, fph_spec;
			double fa_ang;
			SpectrumGrid spec_freqs;
			ExportData(out spec_freqs, out fa, out fph, out fa_ang);
			SignalMath.FitCurve(spec_freqs, fa, bands, out fa_spec);
			SignalMath.ResampleNearest(spec_freqs, fph, bands, out fph_spec);
			this.ApplyData(bands, fa_spec, fph_spec, fa_ang);
		}
		//
		//*********
		protected void ResampleTo(ResampleMethod method, FrequencyResponse2 target)
		{
			SpectrumGrid fargs, flal;
			double[] fa, fph, fa_res, fph_res;
			double fi;
			bool flag;
			fargs = target.Bands.Clone2();
			ExportData(out flal, out fa, out fph, out fi);
			flag = fargs.HasSameShape(Bands);
			if (flag)
			{
				fa_res = fa;
				fph_res = fph;
			}
			else
			{
				SignalMath.FitCurve(flal, fa, fargs, out fa_res);
				SignalMath.ResampleNearest(flal, fph, fargs, out fph_res);
			}
			target.ApplyData(fargs, fa_res, fph_res, fi);
		}
		//
		protected void AddDbTo(FrequencyResponse2 target)
		{
			SpectrumGrid fargs;
			double[] fa, fph;
			double fi;
			FrequencyResponse2 ftemp;
			ftemp = this.Duplicate();
			ftemp.ExportData(out fargs, out fa, out fph, out fi);
			for (int fq = 0; fq < fargs.BandCount; fq++)
			{
				// Subtracting 10·log10(bandwidth) turns band levels into density per Hz before
				// resampling; line 856 adds the target bandwidths back, so total power is
				// preserved across different band widths.
				fa[fq] = fa[fq] - 10 * Math.Log10(fargs.UpperEdge(fq) - fargs.LowerEdge(fq));
			}
			ftemp.ApplyData(fargs, fa, fph, fi);
			ftemp.ResampleTo(ResampleMethod.Linear, target);
			target.ExportData(out fargs, out fa, out fph, out fi);
			for (int fq = 0; fq < fargs.BandCount; fq++)
			{
				fa[fq] = fa[fq] + 10 * Math.Log10(fargs.UpperEdge(fq) - fargs.LowerEdge(fq));
			}
			target.ApplyData(fargs, fa, fph, fi);
		}
		protected void CorrectDb(FrequencyResponse2 target)
		{
			SpectrumGrid fargs;
			double[] fa, fph;
			double fi;
			ResampleMethod fd;
			fd = ResampleMethod.Linear;
			this.ResampleTo(fd, target);
			target.ExportData(out fargs, out fa, out fph, out fi);
			for (int fq = 0; fq < fargs.BandCount; fq++)
			{
				fa[fq] = fa[fq] + 10 * Math.Log10(fargs.UpperEdge(fq) - fargs.LowerEdge(fq));
			}
			target.ApplyData(fargs, fa, fph, fi);
		}
		protected void NormalizeTo(FrequencyResponse2 target)
		{
			SpectrumGrid fargs;
			double[] fa, fph;
			double fi;
			FrequencyResponse2 ftemp;
			ftemp = this.Duplicate();
			ftemp.ExportData(out fargs, out fa, out fph, out fi);
			for (int fq = 0; fq < fargs.BandCount; fq++)
			{
				fa[fq] = fa[fq] - 10 * Math.Log10(fargs.UpperEdge(fq) - fargs.LowerEdge(fq));
			}
			ftemp.ApplyData(fargs, fa, fph, fi);
			ftemp.ResampleTo(ResampleMethod.Linear, target);
		}
		//
		//*********
		public void WriteTo(SpectrumCore target)
		{
			SpectrumGrid fargs;
			double[] fa, fph;
			double fi;
			ExportData(out fargs, out fa, out fph, out fi);
			target.ImportLinear(fargs, fa);
		}
		//
		protected void CombineWith(FrequencyResponse2 other, CombineOperation operation)
		{
			SpectrumGrid fargs1;
			double[] fa1, fph1, fa2, fph2;
			double fi1, fi2;
			bool flag;
			FrequencyResponse2 ftemp;
			ftemp = other;
			// Other is resampled onto a copy of this grid when the shapes differ; other itself is
			// never modified.
			flag = this.grid.HasSameShape(other.Bands);
			if (!flag)
			{
				ftemp = this.Duplicate();
				other.ResampleTo(ResampleMethod.Linear, ftemp);
			}
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
				case SpectrumPhasePair.PhaseMode.Negated:
					ExportData(out fargs1, out fa1, out fph1, out fi1);
					ftemp.ExportData(out fargs1, out fa2, out fph2, out fi2);
					switch (operation)
					{
						case CombineOperation.Add:
							{
								double fi01, fph0 = 0, fphi2 = 0;
								// For addition the smaller delay becomes the common one. Only the
								// excess of the other operand is turned into a phase ramp, 2π·Δ·f,
								// before summing.
								if (fi1 < fi2)
								{
									fi01 = fi1;
									fphi2 = fi2 - fi1;
								}
								else
								{
									fi01 = fi2;
									fph0 = fi1 - fi2;
								}
								double[] fpom1;
								fpom1 = grid.GetCurve();
								double[] fxx = new double[fpom1.Length];
								fpom1.CopyTo(fxx, 0);
								TransformFacade.FillScalar(2 * Math.PI * fph0, fpom1);
								TransformFacade.MultiplyInto(fpom1, fph1);
								TransformFacade.FillScalar(2 * Math.PI * fphi2, fxx);
								TransformFacade.MultiplyInto(fxx, fph2);
								// Addition is done on linear amplitudes and converted back to dB,
								// because dB levels cannot simply be added.
								SignalMath.DbToAmplitude(fa1);
								SignalMath.DbToAmplitude(fa2);
								TransformFacade.AddSpectra(fa2, fph2, fa1, fph1);
								SignalMath.AmplitudeToDb(fa1);
								fi1 = fi01;
								break;
							}
						case CombineOperation.Multiply:
							// Multiply and Divide operate directly on the dB/phase values; the
							// delays add or subtract to match.
							TransformFacade.ScaleBy(fa2, fa1);
							TransformFacade.ScaleBy(fph2, fph1);
							fi1 += fi2;
							break;
						case CombineOperation.Divide:
							TransformFacade.MultiplyInto(fa2, fa1);
							TransformFacade.MultiplyInto(fph2, fph1);
							fi1 -= fi2;
							break;
					}
					ApplyData(this.grid, fa1, fph1, fi1);
					return;
				case SpectrumPhasePair.PhaseMode.Shifted:
					break;
				default:
					return;
			}
			ExportMagnitude(out fargs1, out fa1, out fph1, out fi1);
			ftemp.ExportMagnitude(out fargs1, out fa2, out fph2, out fi2);
			switch (operation)
			{
				case CombineOperation.Add:
					{
						double[] fpom = grid.GetCurve();
						double[] fpomph = new double[fpom.Length];
						double fd1;
						if (fi1 < fi2)
						{
							fd1 = fi1;
							double fph0 = fi2 - fi1;
							TransformFacade.FillScalar(-2 * Math.PI * fph0, fpom);
							SignalMath2.Add(fpomph, 1.0);
							SignalMath2.ModulateByTables(fpomph, fpom);
							SignalMath2.RotateComplex(fa2, fph2, fpomph, fpom);
						}
						else
						{
							fd1 = fi2;
							double fphi2 = fi1 - fi2;
							TransformFacade.FillScalar(-2 * Math.PI * fphi2, fpom);
							SignalMath2.Add(fpomph, 1.0);
							SignalMath2.ModulateByTables(fpomph, fpom);
							SignalMath2.RotateComplex(fa1, fph1, fpomph, fpom);
						}
						SignalMath2.Add(fa1, fa2);
						SignalMath2.Add(fph1, fph2);
						fi1 = fd1;
						break;
					}
				case CombineOperation.Multiply:
					SignalMath2.RotateComplex(fa1, fph1, fa2, fph2);
					fi1 += fi2;
					break;
				case CombineOperation.Divide:
					SignalMath2.DivideComplex(fa1, fph1, fa2, fph2);
					fi1 -= fi2;
					break;
			}
			ApplyMagnitude(this.grid, fa1, fph1, fi1);
		}
		//
		//*********
		public static void CombineAll(FrequencyResponse2[] sources, FrequencyResponse2[,] children, double[] weights,
            SpectrumPhasePair.PhaseMode mode, SpectrumGrid bands, FrequencyResponse2 result)
		{
			CombineCore(sources, children, weights, CombineOperation.Add, mode, bands, result);
		}
		public static void CombineAll(FrequencyResponse2[] sources, FrequencyResponse2[] children, SpectrumPhasePair.PhaseMode mode,
            SpectrumGrid bands, FrequencyResponse2 result)
		{
			FrequencyResponse2[,] fids = null;
			if (children != null)
			{
				fids = new FrequencyResponse2[children.Length, 1];
				for (int fi = 0; fi < children.Length; fi++)
				{
					fids[fi, 0] = children[fi];
				}
			}
			CombineCore(sources, fids, null, CombineOperation.Add, mode, bands, result);
		}
		protected static void CombineCore(FrequencyResponse2[] sources, FrequencyResponse2[,] children, double[] weights,
            CombineOperation operation, SpectrumPhasePair.PhaseMode mode, SpectrumGrid bands, FrequencyResponse2 result)
		{
			if (sources.Length == 0)
			{
				return;
			}
			// Only Shifted-mode addition takes the phase-coherent path below. Everything else
			// folds the sources into result pairwise through CombineWith.
			if ((mode != SpectrumPhasePair.PhaseMode.Shifted) || (operation != CombineOperation.Add))
			{
				// When result is sources[0], copying it onto itself is skipped; its data is kept
				// and resampled in place.
				if (sources[0] != result)
				{
					sources[0].SendTo(result);
				}
				result.Resample(bands);
				for (int fl = 1; fl < sources.Length; fl++)
				{
					result.CombineWith(sources[fl], operation);
				}
				return;
			}
			FrequencyResponse2[] fcargs = new FrequencyResponse2[sources.Length];
			FrequencyResponse2[,] fcids = null;
			double fii = 0;
			double[] fii_args = new double[sources.Length];
			// Children and weights whose length does not match sources are ignored rather than
			// rejected.
			if ((children != null) && (children.GetLength(0) == sources.Length))
			{
				fcids = new FrequencyResponse2[children.GetLength(0), children.GetLength(1)];
			}
			if ((weights != null) && (weights.Length != sources.Length))
			{
				weights = null;
			}
			int fi, fj;
			for (fi = 0; fi < sources.Length; fi++)
			{
				fcargs[fi] = sources[fi];
				if (!bands.HasSameShape(sources[fi].Bands))
				{
					fcargs[fi] = result.Duplicate();
					sources[fi].ResampleTo(ResampleMethod.Linear, fcargs[fi]);
				}
				fii_args[fi] = fcargs[fi].Delay;
				if (fcids != null)
				{
					for (fj = 0; fj < children.GetLength(1); fj++)
					{
						fcids[fi, fj] = children[fi, fj];
						if (!bands.HasSameShape(children[fi, fj].Bands))
						{
							fcids[fi, fj] = result.Duplicate();
							children[fi, fj].ResampleTo(ResampleMethod.Linear, fcids[fi, fj]);
						}
						fii_args[fi] += fcids[fi, fj].Delay;
					}
				}
				// fii becomes the smallest total delay, source plus its children. Each path then
				// keeps only its excess over that minimum, so the common delay is carried once in
				// the result.
				if ((fi == 0) || (fii > fii_args[fi]))
				{
					fii = fii_args[fi];
				}
			}
			for (fj = 0; fj < fii_args.Length; fj++)
			{
				fii_args[fj] = fii_args[fj] - fii;
			}
			double[] fspec_freqs;
			fspec_freqs = bands.GetCurve();
			double[] fspec = null, fspec_ph = null;
			double[] fspec_r = null, fspec_ri = null, fspec_phr = null, fspec_phri = null;
			SpectrumGrid fargs = null;
			if (fcargs.Length != 0)
			{
				fargs = fcargs[0].Bands.Clone2();
				fspec_r = new double[fcargs[0].Bands.BandCount];
				fspec_phr = new double[fcargs[0].Bands.BandCount];
				fspec_ri = new double[fcargs[0].Bands.BandCount];
				fspec_phri = new double[fcargs[0].Bands.BandCount];
			}
			for (int fq = 0; fq < fcargs.Length; fq++)
			{
				double flas = 0;
				// flas is only a sink for the stored delay; path delays are already collected in
				// fii_args.
				fcargs[fq].ApplyDataWithOffset(fargs, fspec_r, fspec_phr, ref flas);
				if (fcids != null)
				{
					for (int fw = 0; fw < fcids.GetLength(1); fw++)
					{
						fcids[fq, fw].ApplyDataWithOffset(fargs, fspec_ri, fspec_phri, ref flas);
						// Each child is applied as a complex multiplication, so a chain of
						// responses multiplies into its source.
						SignalMath2.RotateComplex(fspec_r, fspec_phr, fspec_ri, fspec_phri);
					}
				}
				if (weights != null)
				{
					SignalMath2.ScaleInPlace(fspec_r, fspec_phr, weights[fq]);
				}
				if (fii_args[fq] != 0)
				{
					SignalMath2.ApplyDispersion(fspec_r, fspec_phr, fspec_freqs, -fii_args[fq]);
				}
				// The first path starts the sum by cloning, because fspec_r is reused as scratch
				// on every pass.
				if (fq == 0)
				{
					fspec = SignalMath2.Clone(fspec_r);
					fspec_ph = SignalMath2.Clone(fspec_phr);
					continue;
				}
				SignalMath2.AccumulateTransformed(fspec, fspec_ph, fspec_r, fspec_phr);
			}
			result.ApplyMagnitude(bands, fspec, fspec_ph, fii);
		}
		//
		//*********
		protected void CombineList(FrequencyResponse2[] others, CombineOperation operation)
		{
			FrequencyResponse2[] fargs = new FrequencyResponse2[others.Length + 1];
			fargs[0] = this;
			for (int fq = 0; fq < others.Length; fq++)
			{
				fargs[fq + 1] = others[fq];
			}
            // This instance is both the first source and the result, so it is combined in place.
            CombineCore(fargs, null, null, operation, this.spectrum.Mode, this.grid.Clone2(), this);
		}
		//
		public void Serialize(IDataWriter writer)
		{
			// The placeholder is written first and back-patched last, so the size word covers
			// everything written in between; Deserialize depends on it to find the record end.
			OffsetMarker fc = new OffsetMarker(writer);
			fc.WritePlaceholder();
			// Version and flag are both written as 0, the only values Deserialize reads back in
			// full.
			writer.WriteInt16((short)0);
			writer.WriteInt16((short)0);
			grid.Serialize(writer);
			spectrum.Serialize(writer);
			writer.WriteDouble(this.delay);
			fc.BackPatch();
		}
		//
		//*********
		public int Deserialize(IDataReader reader)
		{
			//
			long fa0 = reader.GetPosition();
			// Record layout: Int32 record size, Int16 version, Int16 flag, grid, spectrum pair,
			// delay. The size lets every exit seek to the record end, so a reader that rejects or
			// skips a record still stays aligned with whatever follows.
			int fsps = reader.ReadInt32();
			// A size of zero or less gives no end to seek to, so this is the only exit that
			// returns without repositioning the reader.
			if (fsps <= 0)
			{
				return -1;
			}
			//
			short fv = reader.ReadInt16();
			// Only version 0 is accepted; any other version is skipped whole using the stored
			// size.
			if ((fv < 0) || (fv > 0))
			{
				reader.SetPosition(fa0 + fsps);
				return -1;
			}
			//
			short fc = reader.ReadInt16();
			// A negative flag leaves grid, spectrum and delay untouched but still counts as
			// success, because the position is moved past the record either way.
			if (fc >= 0)
			{
				if (this.grid.Deserialize(reader) != 0)
				{
					reader.SetPosition(fa0 + fsps);
					return -1;
				}
				if (this.spectrum.Deserialize(reader) != 0)
				{
					reader.SetPosition(fa0 + fsps);
					return -1;
				}
				this.delay = reader.ReadDouble();
			}
			//
			reader.SetPosition(fa0 + fsps);
			return 0;
		}
		//
		object IValueSource.GetValue()
		{
			return this.Duplicate();
		}
		//
		protected enum CombineOperation
		{
			Add = 0,
			Multiply = 1,
			Divide = 2,
		}
		//
		protected enum ResampleMethod
		{
			Linear = 0,
		}
	}

}
