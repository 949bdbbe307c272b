/*
 * Holds one band-based frequency response on a SpectrumGrid and keeps it in one of three stored
 * forms chosen by the PhaseMode of its SpectrumPhasePair: dB level with phase (Negated), amplitude
 * with phase (Identity), or real and imaginary parts (Shifted). ComputeResponse builds the bands
 * from a fine magnitude and phase spectrum, optionally pulling a linear-phase delay out of the
 * phase, and StoreData writes the result. Each Export method turns the stored pair into one
 * exchange form (dB, amplitude, power or rectangular), and the matching Apply method converts that
 * form back into the instance's own mode. This pairing is what lets SendTo, the resampling methods
 * and the combining methods move data between instances of different modes. The delay is kept
 * apart from the phase, and when responses are added it is aligned to the smaller one. Serialize
 * and Deserialize write and read a size-prefixed record that ends with the delay.
 */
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
			// The grid is kept first because its BandCount sets the length of both buffers in the
			// new SpectrumPhasePair.
			grid = bands;
			spectrum = new SpectrumPhasePair(mode, lowerSettings, upperSettings, grid.BandCount);
		}
		//
		//*********
		public void CopyTo(FrequencyResponse2 target)
		{
			// Assigns the target a Duplicate of the buffers and a Clone of the grid rather than
			// this instance's own objects; the delay is copied as a plain value.
			target.Data = this.Data.Duplicate();
			target.delay = this.delay;
			target.grid = grid.Clone();
		}
		public FrequencyResponse2 Duplicate()
		{
			// The parameterless constructor leaves spectrum and grid null, and CopyTo fills every
			// field before the copy is returned.
			FrequencyResponse2 copy = new FrequencyResponse2();
			this.CopyTo(copy);
			return copy;
		}
		//
		//*********
		public void SendTo(FrequencyResponse2 target)
		{
			// Chooses the exchange form from this instance's mode, so the data leaves in the form
			// it is already stored in. Identity travels as amplitude and phase, Shifted as real
			// and imaginary parts, and every other mode as dB level and phase. The target's Apply
			// method then converts that form into the target's own mode, so the two instances need
			// not share a mode.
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
				// Replaces the buffer object itself; CopyTo uses this to install the duplicate on
				// the target.
				spectrum = value;
			}
		}
		public SpectrumGrid Bands
		{
			get
			{
				// Returns the stored grid object itself, not a clone; ResampleInto hands it
				// straight to ApplyData on the target.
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
			// Gives a cloned grid and the raw stored values, with no mode conversion; every Export
			// method starts here and then converts these arrays in place.
			bands = grid.Clone();
			spectrum.Lower.ToScaledArray(out lower);
			spectrum.Upper.ToScaledArray(out upper);
			offset = delay;
		}
		protected void LoadData(double[] lower, double[] upper)
		{
			// Used by the two WithOffset methods to fill caller-supplied arrays with the values in
			// their stored form.
			spectrum.Lower.ReadScaled(lower);
			spectrum.Upper.ReadScaled(upper);
		}
		//
		protected void StoreData(SpectrumGrid bands, double[] lower, double[] upper, double offset)
		{
			// Expects arrays already in this instance's stored form. The grid is assigned directly
			// rather than cloned, and the delay replaces the old one. The Apply methods convert
			// their input first and then call this.
			grid = bands;
			spectrum.Lower.SetValues(lower);
			spectrum.Upper.SetValues(upper);
			delay = offset;
		}
		//
		private double EstimateDelay(double[] magnitude, double[] phase, double resolution)
		{
			// Fits a straight line to the unwrapped phase against bin index. Each bin gets
			// 1/magnitude, clamped to the range 1e-9 to 1e9, as its weight value, so a zero
			// magnitude gives 1e9 rather than infinity.
			double[] indices = new double[phase.Length];
			double[] weights = new double[phase.Length];
			for (int i = 0; i < phase.Length; i++)
			{
				indices[i] = i;
				weights[i] = MathUtil.Clamp(1.0 / magnitude[i], 0.000000001, 1000000000.0);
			}
			double intercept, slope, interceptError, slopeError, chiSquare, quality, z;
			LinearRegression.FitLine(indices, phase, phase.Length, weights, 1, out intercept, out slope, out interceptError, out slopeError, out chiSquare, out quality);
			// The slope is phase change per bin, and dividing by 2π times the bin spacing turns it
			// into a delay. The sign is flipped because a delay makes the phase fall with
			// frequency. For example, with 10 Hz bins a 1 ms delay gives a slope of about -0.0628
			// rad per bin, so z is -0.001 and 0.001 is returned.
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
			// Both input arrays are changed in place: the phase is unwrapped and the magnitude is
			// squared to power, which EstimateDelay and the band integration below then use.
			SignalMath2.UnwrapPhase(phase);
			SignalMath2.Square(magnitude, 0, magnitude.Length);
			double z = 0.0;
			if (removeDelay)
			{
				// At bin j the delay z accounts for a phase of -2π·j·resolution·z, so adding
				// 2π·j·resolution·z cancels that slope and leaves only the phase the delay does
				// not explain. Each value is wrapped before and after the addition, and the array
				// is unwrapped again afterwards so the integration sees a continuous phase.
				z = EstimateDelay(magnitude, phase, resolution);
				for (int j = 0; j < phase.Length; j++)
				{
					phase[j] = MathUtil.WrapAngle(phase[j], Math.PI);
					phase[j] = MathUtil.WrapAngle(phase[j] + j * resolution * 2.0 * Math.PI * z, Math.PI);
				}
				SignalMath2.UnwrapPhase(phase);
			}
			// These start at zero and keep their values from one band to the next, which the
			// exhausted handling below relies on.
			double lowerEdge = 0, upperEdge = 0, power = 0, angle = 0;
			int band;
			bool exhausted = false;
			double[] lower, upper;
			lower = new double[bands.BandCount];
			upper = new double[bands.BandCount];
			for (band = 0; band < bands.BandCount; band++)
			{
				// Once an integration reports exhausted, the remaining bands skip integrating and reuse
				// the last power and angle, so the band edges past the data are never queried again.
				if (!exhausted)
				{
					lowerEdge = bands.LowerEdge(band);
					upperEdge = bands.UpperEdge(band);
					power = SignalMath2.Integrate(magnitude, resolution, lowerEdge, upperEdge, SignalMath2.IntegrationMode.Normalized, out exhausted);
					angle = SignalMath2.Integrate(phase, resolution, lowerEdge, upperEdge, SignalMath2.IntegrationMode.Normalized, out exhausted);
				}
				// Converts each band's mean power and phase into this mode's stored form; any
				// other mode leaves both entries at zero.
				switch (this.spectrum.Mode)
				{
					case SpectrumPhasePair.PhaseMode.Negated:
						// Power outside 1e-20 to 1e20 is pinned to -200 or 200, which equal
						// 10·log10 of those limits, so zero power never reaches PowerToDb.
						if (power < 1E-20)
						{
							lower[band] = -200.0;
						}
						else if (power > 1E20)
						{
							lower[band] = 200.0;
						}
						else
						{
							lower[band] = SignalMath.PowerToDb(power);
						}
						upper[band] = angle;
						break;
					case SpectrumPhasePair.PhaseMode.Identity:
						lower[band] = SignalMath.SquareRoot(power);
						upper[band] = angle;
						break;
					case SpectrumPhasePair.PhaseMode.Shifted:
						SignalMath.PowerPolarToRectangular(power, angle, out lower[band], out upper[band]);
						break;
				}
			}
			// z is stored as the delay and stays 0 when removeDelay is false, so the stored phase
			// and the delay together carry the removed slope.
			this.StoreData(bands, lower, upper, z);
		}
		//
		protected void GetBoundsAt(double position, out double lower, out double upper)
		{
			// ClampedIndex picks the band for the position, and both values come back in the
			// stored form of the current mode with no conversion.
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
			// Returns the largest stored lower value, not an average; GetMeanDb and GetMeanLevel
			// build on it.
			return this.spectrum.Lower.GetMaximum();
		}
		protected double GetPeakMagnitude()
		{
			// Returns the smallest stored lower value; GetMeanPhaseDb and GetMeanPhaseLevel build
			// on it.
			return this.spectrum.Lower.GetMinimum();
		}
		protected double GetPhaseAt(double position)
		{
			int i = grid.ClampedIndex(position);
			return this.spectrum.Upper.GetValue(i);
		}
		protected double GetMeanPhase()
		{
			// Returns the largest stored upper value.
			return this.spectrum.Upper.GetMaximum();
		}
		protected double GetPeakPhase()
		{
			// Returns the smallest stored upper value.
			return this.spectrum.Upper.GetMinimum();
		}
		public void ExportData(out SpectrumGrid bands, out double[] magnitude, out double[] phase, out double offset)
		{
			// The output is dB level and phase. Shifted converts real and imaginary parts, working
			// from clones so the conversion reads unchanged inputs while it writes into the same
			// arrays. Identity converts amplitude to dB, and Negated needs no change.
			ExtractData(out bands, out magnitude, out phase, out offset);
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
			// Gives the same dB-and-phase output as ExportData, but into arrays and a grid the
			// caller already holds: the buffers fill magnitude and phase, the grid is copied into
			// bands, and the delay comes back through offset.
			LoadData(magnitude, phase);
			offset = this.Delay;
			this.Bands.CopyTo(bands);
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
			// Does the reverse of ExportData. It takes dB level and phase, converts them in place
			// to the stored form and then calls StoreData, so the caller's arrays end up holding
			// the converted values. Negated takes the values as given.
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
			// The output is amplitude and phase: Negated turns dB into amplitude, Shifted converts
			// real and imaginary parts to polar from clones, and Identity is already in this form.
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
			// Does the reverse of ExportDb, taking amplitude and phase into the stored form before
			// StoreData.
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
			// The output is power and phase: Identity squares the amplitude, Shifted converts
			// rectangular values to power and angle from clones, and Negated turns dB back into a
			// power ratio.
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
			// Does the reverse of ExportPhase, taking power and phase into the stored form before
			// StoreData.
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
			// The output is real and imaginary parts: both polar modes convert in place from dB or
			// from amplitude, and Shifted is already rectangular.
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
			// This is the rectangular counterpart of SetDataWithOffset. It fills the caller's
			// arrays and grid, returns the delay through offset and converts the arrays to real
			// and imaginary parts. CombineCore reads every path through this method.
			LoadData(magnitude, phase);
			offset = this.Delay;
			this.Bands.CopyTo(bands);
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
			// Does the reverse of ExportMagnitude. Real and imaginary parts are converted from
			// clones to amplitude for Identity or to dB for Negated, are left as they are for
			// Shifted, and are then stored.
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
			// Returns dB level and phase for one band: Shifted derives both from the complex
			// value, Identity converts the amplitude to dB, and the remaining modes return the
			// stored pair as it is.
			switch (spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
					GetBoundsAt(position, out real, out imaginary);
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
			// Gives the dB level only, using the same per-mode rules as GetValuesAt.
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
			// Returns the largest dB level over all bands. Shifted must export every band to dB
			// first. The polar modes convert the extreme stored value instead, which gives the
			// same answer because dB grows with amplitude.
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
			// Returns the smallest dB level, found the same way from the minimum.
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
			// Returns the power ratio for one band: the squared magnitude of the complex value for
			// Shifted, the amplitude squared for Identity, and dB turned back into a ratio for
			// Negated. ComputeBandAverage sums these values.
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
			// Returns the amplitude for one band. Identity is already stored that way, so it takes
			// the default branch.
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
			// Returns the largest amplitude. Shifted goes through ExportDb, whose magnitude output
			// is amplitude, and takes the maximum of it.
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
			// Returns the smallest amplitude, found the same way from the minimum.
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
			// Returns the phase of one band: the angle of the complex value for Shifted and the
			// stored phase otherwise. Both come from a single ClampedIndex lookup.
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
			// Returns the largest phase over all bands; every mode other than Shifted reads the
			// stored maximum directly.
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
			// Returns the smallest phase over all bands, by the same route as GetMeanInterpolated.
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
			// Applies a gain given in dB. Shifted scales both parts by DbToAmplitude(level),
			// because scaling real and imaginary alike changes the magnitude and keeps the angle.
			// Identity scales only the amplitude, and the dB modes just add level to the stored
			// values.
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Shifted:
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
			// Shifts only the stored delay; the phase buffer is left untouched.
			delay += offset;
		}
		//
		//*********
		protected void ComputeBandAverage(double lowerFrequency, double upperFrequency, SpectrumPhasePair.PhaseMode mode, out double level,
            out double phase)
		{
			// Works in fractional band positions from ToBandPosition. Rounding them picks the
			// first and last band the range touches, while the unrounded positions mark the exact
			// limits used for the partial bands at each end.
			double lowerPosition, upperPosition;
			int first, last, band;
			double low, high, span;
			double sum, power, weight, octave;
			//
			lowerPosition = grid.ToBandPosition(lowerFrequency);
            //
			first = (int)Math.Round(lowerPosition);
			upperPosition = grid.ToBandPosition(upperFrequency);
			//
			last = (int)Math.Round(upperPosition);
			// span is the total width in Hz of the requested span. Each band contributes its overlap
			// fraction, for example 20 Hz of overlap in a 100 Hz span gives a weight of 0.2.
			span = grid.OffsetToFrequency(upperPosition) - grid.OffsetToFrequency(lowerPosition);
			//
			sum = 0;
			power = 0;
			//
			for (band = first; band <= last; band++)
			{
				// Bands outside the grid are skipped, so a range reaching past the data adds up to
				// less than its full weight and the sum comes out lower.
				if ((band >= 0) && (band < grid.BandCount))
				{
					//
					low = grid.LowerEdge(band);
					high = grid.UpperEdge(band);
                    //
					if (band == first)
					{
						// The first and last bands are cut to the requested limits, so only their
						// overlap counts; a range inside a single band gives that band a weight of
						// 1.
						low = grid.OffsetToFrequency(lowerPosition);
					}
					if (band == last)
					{
						high = grid.OffsetToFrequency(upperPosition);
					}
					weight = (high - low) / span;
					octave = grid.PositionToOctave(band);
					// Each band contributes the power read at its own grid position, so the
					// average is taken over power rather than over dB or amplitude.
					power = GetPowerAt(octave);
					sum += weight * power;
				}
			}
			// The output form follows the mode argument, not this instance's mode: Negated gives a
			// dB level, Shifted gives real and imaginary parts, and the others give amplitude. The
			// phase is a single lookup at the midpoint frequency.
			switch (mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					level = SignalMath.PowerToDb(sum);
					phase = GetInterpolatedAt(0.5 * (upperFrequency + lowerFrequency));
					break;
				case SpectrumPhasePair.PhaseMode.Shifted:
					{
						double midPhase;
						midPhase = GetInterpolatedAt(0.5 * (upperFrequency + lowerFrequency));
						SignalMath.PowerPolarToRectangular(sum, midPhase, out level, out phase);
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
			int first, last;
			// Averages dB values with equal weight over the rounded band range, and bands outside
			// the grid still count in the divisor. For example, limits rounding to bands 2 and 5
			// give each band a weight of 1/4; if band 5 lies past the grid, the sum holds only
			// three of the four quarters.
			first = (int)Math.Round(grid.ToBandPosition(lowerFrequency));
			last = (int)Math.Round(grid.ToBandPosition(upperFrequency));
			double mean = 0;
			double weight = 1.0 / (1 + last - first);
			for (int band = first; band <= last; band++)
			{
				if ((band >= 0) && (band < grid.BandCount))
				{
					mean += weight * GetDbValueAt(grid.PositionToOctave(band));
				}
			}
			// The mean stays in dB for Negated, and every other mode turns it into an amplitude.
			switch (mode)
			{
				case SpectrumPhasePair.PhaseMode.Negated:
					level = mean;
					return;
				case SpectrumPhasePair.PhaseMode.Identity:
				case SpectrumPhasePair.PhaseMode.Shifted:
				default:
					level = SignalMath.DbToAmplitude(mean);
					return;
			}
		}
		//
		//*********
		protected void ComputeBandAverageCentered(double center, double width, SpectrumPhasePair.PhaseMode mode, out double level, out double phase)
		{
			// For example, a center of 1000 and a width of 200 average the range from 900 to 1100.
			ComputeBandAverage(center - 0.5 * width, center + 0.5 * width, mode, out level, out phase);
		}
		//
		public void GetBandAverage(double center, double width, out double level, out double phase)
		{
			// Uses Negated output, which gives a dB level and phase for center ± width/2.
			ComputeBandAverageCentered(center, width, SpectrumPhasePair.PhaseMode.Negated, out level, out phase);
		}
		//
		public void GetBandAverageCentered(double lowerFrequency, double upperFrequency, out double level, out double phase)
		{
			// Takes explicit lower and upper limits and returns a dB level and phase.
			ComputeBandAverage(lowerFrequency, upperFrequency, SpectrumPhasePair.PhaseMode.Negated, out level, out phase);
		}
		//
		public void GetBandMean(double lowerFrequency, double upperFrequency, out double level)
		{
			// Returns the equal-weight dB mean over the given limits.
			ComputeBandMean(lowerFrequency, upperFrequency, SpectrumPhasePair.PhaseMode.Negated, out level);
		}
		public void GetBandAverageDb(double center, double width, out double level, out double phase)
		{
			// Uses Identity output, which gives amplitude and phase for center ± width/2.
			ComputeBandAverageCentered(center, width, SpectrumPhasePair.PhaseMode.Identity, out level, out phase);
		}
		//
		//*********
		protected void ResampleInto(ResampleMethod method, double resolution, FrequencyResponse2 target)
		{
			// A grid of the same shape is copied directly, but only when resolution equals exactly
			// one band step, for example 1.0/3 for a grid with 3 bands per octave. Otherwise the
			// dB magnitude is refitted with FitSpectrum at that resolution, and each phase is
			// taken from the nearest source band.
			SpectrumGrid targetBands, sourceBands;
			double[] magnitude, phase, fittedMagnitude, fittedPhase;
			double offset;
			bool sameShape;
			targetBands = target.Bands;
			double step;
			sameShape = targetBands.HasSameShape(this.Bands);
			if (sameShape)
			{
				step = 1.0 / targetBands.BandsPerOctave;
				if (resolution == step)
				{
					CopyTo(target);
					return;
				}
			}
			ExportData(out sourceBands, out magnitude, out phase, out offset);
			SignalMath.FitSpectrum(sourceBands, magnitude, targetBands, resolution, out fittedMagnitude);
			SignalMath.ResampleNearest(sourceBands, phase, targetBands, out fittedPhase);
			// ApplyData converts the dB data into the target's own mode and stores the target's
			// grid object back on it.
			target.ApplyData(targetBands, fittedMagnitude, fittedPhase, offset);
		}
		//
		public void Resample(SpectrumGrid bands)
		{
			// A grid of the same shape makes this a no-op, and the passed grid is not adopted.
			// Otherwise the dB curve is refitted with FitCurve, the phase is taken from the
			// nearest band, and ApplyData stores the new grid and converts back to this mode.
			if (bands.HasSameShape(this.Bands))
			{
				return;
			}
			double[] magnitude, phase, fittedMagnitude, fittedPhase;
			double offset;
			SpectrumGrid sourceBands;
			ExportData(out sourceBands, out magnitude, out phase, out offset);
			SignalMath.FitCurve(sourceBands, magnitude, bands, out fittedMagnitude);
			SignalMath.ResampleNearest(sourceBands, phase, bands, out fittedPhase);
			this.ApplyData(bands, fittedMagnitude, fittedPhase, offset);
		}
		//
		//*********
		protected void ResampleTo(ResampleMethod method, FrequencyResponse2 target)
		{
			SpectrumGrid targetBands, sourceBands;
			double[] magnitude, phase, fittedMagnitude, fittedPhase;
			double offset;
			bool sameShape;
			// Works on a clone of the target's grid, which ApplyData then stores in the target.
			// With the same shape the dB arrays pass through unchanged, so only a mode conversion
			// happens; the delay is carried over in both cases.
			targetBands = target.Bands.Clone();
			ExportData(out sourceBands, out magnitude, out phase, out offset);
			sameShape = targetBands.HasSameShape(Bands);
			if (sameShape)
			{
				fittedMagnitude = magnitude;
				fittedPhase = phase;
			}
			else
			{
				SignalMath.FitCurve(sourceBands, magnitude, targetBands, out fittedMagnitude);
				SignalMath.ResampleNearest(sourceBands, phase, targetBands, out fittedPhase);
			}
			target.ApplyData(targetBands, fittedMagnitude, fittedPhase, offset);
		}
		//
		protected void AddDbTo(FrequencyResponse2 target)
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			FrequencyResponse2 copy;
			// Works on a duplicate, so this instance is left unchanged. Subtracting 10·log10 of
			// each band's width turns band levels into levels per unit width, which can be
			// resampled across grids with different band widths; the target's widths are added
			// back afterwards. For example, 60 dB in a 100-wide band becomes 40, which in a
			// 50-wide target band ends at about 57 dB.
			copy = this.Duplicate();
			copy.ExportData(out bands, out magnitude, out phase, out offset);
			for (int band = 0; band < bands.BandCount; band++)
			{
				magnitude[band] = magnitude[band] - 10 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}
			copy.ApplyData(bands, magnitude, phase, offset);
			copy.ResampleTo(ResampleMethod.Linear, target);
			target.ExportData(out bands, out magnitude, out phase, out offset);
			for (int band = 0; band < bands.BandCount; band++)
			{
				magnitude[band] = magnitude[band] + 10 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}
			target.ApplyData(bands, magnitude, phase, offset);
		}
		protected void CorrectDb(FrequencyResponse2 target)
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			// Resamples without the per-width step and then adds 10·log10 of each target band's
			// width to the result.
			this.ResampleTo(ResampleMethod.Linear, target);
			target.ExportData(out bands, out magnitude, out phase, out offset);
			for (int band = 0; band < bands.BandCount; band++)
			{
				magnitude[band] = magnitude[band] + 10 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}
			target.ApplyData(bands, magnitude, phase, offset);
		}
		protected void NormalizeTo(FrequencyResponse2 target)
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			FrequencyResponse2 copy;
			// Works like AddDbTo, except the target keeps the per-width levels, because only this
			// instance's band widths are subtracted.
			copy = this.Duplicate();
			copy.ExportData(out bands, out magnitude, out phase, out offset);
			for (int band = 0; band < bands.BandCount; band++)
			{
				magnitude[band] = magnitude[band] - 10 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}
			copy.ApplyData(bands, magnitude, phase, offset);
			copy.ResampleTo(ResampleMethod.Linear, target);
		}
		//
		//*********
		public void WriteTo(SpectrumCore target)
		{
			SpectrumGrid bands;
			double[] magnitude, phase;
			double offset;
			// Passes only the dB magnitude and the grid to ImportLinear; the phase and the delay
			// are not passed on.
			ExportData(out bands, out magnitude, out phase, out offset);
			target.ImportLinear(bands, magnitude);
		}
		//
		protected void CombineWith(FrequencyResponse2 other, CombineOperation operation)
		{
			SpectrumGrid bands;
			double[] magnitude, phase, otherMagnitude, otherPhase;
			double offset, otherOffset;
			bool sameShape;
			FrequencyResponse2 aligned;
			// other is used directly when its grid has the same shape; otherwise it is resampled
			// into a duplicate of this instance so both arrays line up band for band. Identity and
			// Negated then combine in dB and phase, Shifted combines below in real and imaginary
			// parts, and any other mode returns without change.
			aligned = other;
			sameShape = this.grid.HasSameShape(other.Bands);
			if (!sameShape)
			{
				aligned = this.Duplicate();
				other.ResampleTo(ResampleMethod.Linear, aligned);
			}
			switch (this.spectrum.Mode)
			{
				case SpectrumPhasePair.PhaseMode.Identity:
				case SpectrumPhasePair.PhaseMode.Negated:
					ExportData(out bands, out magnitude, out phase, out offset);
					aligned.ExportData(out bands, out otherMagnitude, out otherPhase, out otherOffset);
					switch (operation)
					{
						case CombineOperation.Add:
							{
								// The smaller delay becomes the common one. Each response's phase
								// has its lag times 2π times the grid curve subtracted, which is
								// zero for the less delayed response, so its extra delay moves
								// into the phase before the sum. For example, delays of 1 and 3
								// keep 1 and subtract 2π·2 times the curve from the second phase.
								double commonOffset, ownLag = 0, otherLag = 0;
								if (offset < otherOffset)
								{
									commonOffset = offset;
									otherLag = otherOffset - offset;
								}
								else
								{
									commonOffset = otherOffset;
									ownLag = offset - otherOffset;
								}
								double[] ownCurve;
								ownCurve = grid.GetCurve();
								double[] otherCurve = new double[ownCurve.Length];
								ownCurve.CopyTo(otherCurve, 0);
								TransformFacade.ApplyGain(2 * Math.PI * ownLag, ownCurve);
								TransformFacade.Subtract(ownCurve, phase);
								TransformFacade.ApplyGain(2 * Math.PI * otherLag, otherCurve);
								TransformFacade.Subtract(otherCurve, otherPhase);
								// The addition has to be done on amplitudes, so both dB arrays are
								// converted before AddPolar and the sum is converted back to dB.
								SignalMath.DbToAmplitude(magnitude);
								SignalMath.DbToAmplitude(otherMagnitude);
								TransformFacade.AddPolar(otherMagnitude, otherPhase, magnitude, phase);
								SignalMath.AmplitudeToDb(magnitude);
								offset = commonOffset;
								break;
							}
						case CombineOperation.Multiply:
							// In dB and phase, a product of two responses is a sum of their levels
							// and of their phases, and their delays add; Divide subtracts all
							// three instead.
							TransformFacade.Add(otherMagnitude, magnitude);
							TransformFacade.Add(otherPhase, phase);
							offset += otherOffset;
							break;
						case CombineOperation.Divide:
							TransformFacade.Subtract(otherMagnitude, magnitude);
							TransformFacade.Subtract(otherPhase, phase);
							offset -= otherOffset;
							break;
					}
					// ApplyData converts the dB result back to this instance's mode on this grid,
					// while Shifted breaks out to the rectangular path below.
					ApplyData(this.grid, magnitude, phase, offset);
					return;
				case SpectrumPhasePair.PhaseMode.Shifted:
					break;
				default:
					return;
			}
			ExportMagnitude(out bands, out magnitude, out phase, out offset);
			aligned.ExportMagnitude(out bands, out otherMagnitude, out otherPhase, out otherOffset);
			switch (operation)
			{
				case CombineOperation.Add:
					{
						// Builds tables from -2π·lag times the grid curve, with the real table
						// starting at 1. The response with the larger delay is passed through
						// RotateComplex with them, so both share the smaller delay before their
						// parts are summed.
						double[] rotationImag = grid.GetCurve();
						double[] rotationReal = new double[rotationImag.Length];
						double commonOffset;
						if (offset < otherOffset)
						{
							commonOffset = offset;
							double lag = otherOffset - offset;
							TransformFacade.ApplyGain(-2 * Math.PI * lag, rotationImag);
							SignalMath2.Add(rotationReal, 1.0);
							SignalMath2.ModulateByTables(rotationReal, rotationImag);
							SignalMath2.RotateComplex(otherMagnitude, otherPhase, rotationReal, rotationImag);
						}
						else
						{
							commonOffset = otherOffset;
							double lag = offset - otherOffset;
							TransformFacade.ApplyGain(-2 * Math.PI * lag, rotationImag);
							SignalMath2.Add(rotationReal, 1.0);
							SignalMath2.ModulateByTables(rotationReal, rotationImag);
							SignalMath2.RotateComplex(magnitude, phase, rotationReal, rotationImag);
						}
						SignalMath2.Add(magnitude, otherMagnitude);
						SignalMath2.Add(phase, otherPhase);
						offset = commonOffset;
						break;
					}
				case CombineOperation.Multiply:
					// Multiply combines the complex values through RotateComplex and adds the
					// delays; Divide uses DivideComplex and subtracts them.
					SignalMath2.RotateComplex(magnitude, phase, otherMagnitude, otherPhase);
					offset += otherOffset;
					break;
				case CombineOperation.Divide:
					SignalMath2.DivideComplex(magnitude, phase, otherMagnitude, otherPhase);
					offset -= otherOffset;
					break;
			}
			// ApplyMagnitude converts the rectangular result back into this instance's mode.
			ApplyMagnitude(this.grid, magnitude, phase, offset);
		}
		//
		//*********
		public static void CombineAll(FrequencyResponse2[] sources, FrequencyResponse2[,] children, double[] weights,
            SpectrumPhasePair.PhaseMode mode, SpectrumGrid bands, FrequencyResponse2 result)
		{
			// Adds the sources into result on the given grid, each chained with its row of
			// children and scaled by its weight.
			CombineCore(sources, children, weights, CombineOperation.Add, mode, bands, result);
		}
		public static void CombineAll(FrequencyResponse2[] sources, FrequencyResponse2[] children, SpectrumPhasePair.PhaseMode mode,
            SpectrumGrid bands, FrequencyResponse2 result)
		{
			// Each child becomes a one-column row, so source i is chained with children[i] alone;
			// null children means the sources are summed without chaining.
			FrequencyResponse2[,] childTable = null;
			if (children != null)
			{
				childTable = new FrequencyResponse2[children.Length, 1];
				for (int i = 0; i < children.Length; i++)
				{
					childTable[i, 0] = children[i];
				}
			}
			CombineCore(sources, childTable, null, CombineOperation.Add, mode, bands, result);
		}
		protected static void CombineCore(FrequencyResponse2[] sources, FrequencyResponse2[,] children, double[] weights,
            CombineOperation operation, SpectrumPhasePair.PhaseMode mode, SpectrumGrid bands, FrequencyResponse2 result)
		{
			// With no sources, the result is left untouched.
			if (sources.Length == 0)
			{
				return;
			}
			// Anything other than an Add in Shifted mode is done pairwise. The first source is
			// sent into result, unless it already is result, and result is resampled to the grid.
			// The remaining sources are then folded in one by one through CombineWith, so weights
			// and children are not used on this path.
			if ((mode != SpectrumPhasePair.PhaseMode.Shifted) || (operation != CombineOperation.Add))
			{
				if (sources[0] != result)
				{
					sources[0].SendTo(result);
				}
				result.Resample(bands);
				for (int n = 1; n < sources.Length; n++)
				{
					result.CombineWith(sources[n], operation);
				}
				return;
			}
			FrequencyResponse2[] alignedSources = new FrequencyResponse2[sources.Length];
			FrequencyResponse2[,] alignedChildren = null;
			double commonDelay = 0;
			double[] pathDelays = new double[sources.Length];
			// Children are used only when there is one row per source, and weights only when there
			// is one per source; otherwise they are dropped.
			if ((children != null) && (children.GetLength(0) == sources.Length))
			{
				alignedChildren = new FrequencyResponse2[children.GetLength(0), children.GetLength(1)];
			}
			if ((weights != null) && (weights.Length != sources.Length))
			{
				weights = null;
			}
			int i, j;
			for (i = 0; i < sources.Length; i++)
			{
				alignedSources[i] = sources[i];
				// Sources or children on a grid of a different shape are resampled into duplicates
				// of result so that they line up with bands.
				if (!bands.HasSameShape(sources[i].Bands))
				{
					alignedSources[i] = result.Duplicate();
					sources[i].ResampleTo(ResampleMethod.Linear, alignedSources[i]);
				}
				// A path's delay is its source's delay plus the delays of all its children, since
				// they are chained in series below.
				pathDelays[i] = alignedSources[i].Delay;
				if (alignedChildren != null)
				{
					for (j = 0; j < children.GetLength(1); j++)
					{
						alignedChildren[i, j] = children[i, j];
						if (!bands.HasSameShape(children[i, j].Bands))
						{
							alignedChildren[i, j] = result.Duplicate();
							children[i, j].ResampleTo(ResampleMethod.Linear, alignedChildren[i, j]);
						}
						pathDelays[i] += alignedChildren[i, j].Delay;
					}
				}
				// commonDelay becomes the smallest total delay, source plus its children. Each path then
				// keeps only its excess over that minimum, so the common delay is carried once in
				// the result.
				if ((i == 0) || (commonDelay > pathDelays[i]))
				{
					commonDelay = pathDelays[i];
				}
			}
			// For example, path delays of 2 and 5 become excesses of 0 and 3, and the common delay
			// of 2 is kept for the result.
			for (j = 0; j < pathDelays.Length; j++)
			{
				pathDelays[j] = pathDelays[j] - commonDelay;
			}
			double[] frequencies;
			frequencies = bands.GetCurve();
			double[] sumReal = null, sumImag = null;
			double[] real = null, childReal = null, imag = null, childImag = null;
			SpectrumGrid pathBands = null;
			if (alignedSources.Length != 0)
			{
				// These arrays are sized from the first aligned source and reused for every path;
				// ApplyDataWithOffset copies each path's grid into pathBands.
				pathBands = alignedSources[0].Bands.Clone();
				real = new double[alignedSources[0].Bands.BandCount];
				imag = new double[alignedSources[0].Bands.BandCount];
				childReal = new double[alignedSources[0].Bands.BandCount];
				childImag = new double[alignedSources[0].Bands.BandCount];
			}
			for (int path = 0; path < alignedSources.Length; path++)
			{
				double ignoredOffset = 0;
				// ignoredOffset is only a sink for the stored delay; path delays are already collected in
				// pathDelays.
				alignedSources[path].ApplyDataWithOffset(pathBands, real, imag, ref ignoredOffset);
				if (alignedChildren != null)
				{
					for (int child = 0; child < alignedChildren.GetLength(1); child++)
					{
						alignedChildren[path, child].ApplyDataWithOffset(pathBands, childReal, childImag, ref ignoredOffset);
						// Each child is folded into the path's complex values in turn through
						// RotateComplex.
						SignalMath2.RotateComplex(real, imag, childReal, childImag);
					}
				}
				if (weights != null)
				{
					SignalMath2.ScaleInPlace(real, imag, weights[path]);
				}
				// Only the excess delay is applied, as a rotation over the grid's curve; a path
				// already at the common delay is left as it is.
				if (pathDelays[path] != 0)
				{
					SignalMath2.ApplyDispersion(real, imag, frequencies, -pathDelays[path]);
				}
				// The first path starts the sum by cloning, because real is reused as scratch
				// on every pass.
				if (path == 0)
				{
					sumReal = SignalMath2.Clone(real);
					sumImag = SignalMath2.Clone(imag);
					continue;
				}
				SignalMath2.AccumulateTransformed(sumReal, sumImag, real, imag);
			}
			// The sum is rectangular, so ApplyMagnitude converts it into result's own mode and
			// stores the common delay once.
			result.ApplyMagnitude(bands, sumReal, sumImag, commonDelay);
		}
		//
		//*********
		protected void CombineList(FrequencyResponse2[] others, CombineOperation operation)
		{
			// Puts this instance first so that it seeds the result. Everything is combined into
			// this instance, in its own mode and on a clone of its grid; only Shifted with Add
			// takes the summing path.
			FrequencyResponse2[] sources = new FrequencyResponse2[others.Length + 1];
			sources[0] = this;
			for (int i = 0; i < others.Length; i++)
			{
				sources[i + 1] = others[i];
			}
            CombineCore(sources, null, null, operation, this.spectrum.Mode, this.grid.Clone(), this);
		}
		//
		public void Serialize(IDataWriter writer)
		{
			// Writes the record that Deserialize reads: a size slot the marker fills in at the
			// end, two Int16 fields that Deserialize reads as version and flag (both written as
			// 0), then the grid, the buffers and the delay.
			OffsetMarker marker = new OffsetMarker(writer);
			marker.WritePlaceholder();
			writer.WriteInt16(0);
			writer.WriteInt16(0);
			grid.Serialize(writer);
			spectrum.Serialize(writer);
			writer.WriteDouble(this.delay);
			marker.BackPatch();
		}
		//
		//*********
		public int Deserialize(IDataReader reader)
		{
			//
			long start = reader.GetPosition();
			// The size is counted from the start position taken before it, so every exit below can
			// jump to start + size and leave the reader at the next record, even when this one is
			// rejected.
			int size = reader.ReadInt32();
			if (size <= 0)
			{
				return -1;
			}
			//
			short version = reader.ReadInt16();
			// Only version 0 is accepted; any other version skips the record and returns -1.
			if ((version < 0) || (version > 0))
			{
				reader.SetPosition(start + size);
				return -1;
			}
			//
			short flag = reader.ReadInt16();
			// A negative flag skips the body but still returns 0, leaving the current grid,
			// buffers and delay unchanged.
			if (flag >= 0)
			{
				// A failure in the grid or in the buffers returns -1 after skipping the record,
				// but a grid that was read before the buffers failed stays in place.
				if (this.grid.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + size);
					return -1;
				}
				if (this.spectrum.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + size);
					return -1;
				}
				this.delay = reader.ReadDouble();
			}
			//
			reader.SetPosition(start + size);
			return 0;
		}
		//
		object IValueSource.GetValue()
		{
			// Returns a Duplicate rather than this instance.
			return this.Duplicate();
		}
		//
		protected enum CombineOperation
		{
			/// <summary>
			/// Chooses how CombineWith and CombineCore merge responses; only Add in Shifted mode
			/// takes CombineCore's delay-aligned summing path.
			/// </summary>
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
