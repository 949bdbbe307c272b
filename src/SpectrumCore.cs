/*
 * Stores a spectrum as a SpectrumGrid of bands plus a PageMeter holding one value per band. The
 * meter's SourceKind fixes the stored form: amplitudes for Off, dB for On. Analyze fills it from
 * samples, and the Export and Import pairs convert between the stored form and dB, amplitude or
 * power. Every read-out, integration, resampling, bandwidth correction and combination relies on
 * those pairs. Serialization writes a size-prefixed block with a version and revision.
 */
using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * SpectrumCore class
	 *
	 *******************************************************************************/
	public class SpectrumCore : IValueSource, IDeserializer, ISerializer
	{
		protected enum ResampleMethod
		{
			Linear		= 0
		}
		protected enum CombineOperation
		{
			Sum			= 0,
			Difference	= 1,
			Product		= 2
		}

		private PageMeter				meter;
		private SpectrumGrid			grid;

		protected SpectrumCore()
		{
		}
		protected SpectrumCore(PageMeter.SourceKind eDataType, QuantizedBuffer.QuantizationSettings cPrec, SpectrumGrid cLogSpectrumDef)
		{
			Initialize(eDataType, cPrec, cLogSpectrumDef);
		}
		private void 						Initialize(PageMeter.SourceKind kind, QuantizedBuffer.QuantizationSettings settings, SpectrumGrid bands)
		{
			grid	= bands;
			meter	= new PageMeter(kind, settings, grid.BandCount);
		}
		/// <summary>
		/// Replaces target's meter and grid with a duplicate and a clone of this instance's, so
		/// target's kind and settings then follow this instance.
		/// </summary>
		public  void 						CopyTo(SpectrumCore target)
		{
			target.Meter	= meter.Duplicate();
			target.grid		= grid.Clone();
		}
		/// <summary>
		/// Always builds a plain SpectrumCore. Derived Duplicate methods only hide this one, so
		/// Combine, AccumulateDb, SubtractLog and IValueSource.GetValue get a base copy.
		/// </summary>
		public  SpectrumCore 				Duplicate()
		{
			SpectrumCore result = new SpectrumCore();
			CopyTo(result);
			return result;
		}
		protected	PageMeter				Meter
		{
			get
			{
				return meter;
			}
			set
			{
				meter	= value;
			}
		}
		public  SpectrumGrid				Data
		{
			get
			{
				return grid;
			}
		}
		protected void 						Export(out SpectrumGrid bands, out double[] values)
		{
			bands = grid.Clone();
			meter.Values.ToScaledArray(out values);
		}
		protected void 						Import(SpectrumGrid bands, double[] values)
		{
			grid	= bands;
			meter.Values.SetValues(values);
		}
		/// <summary>
		/// Calls SignalMath2.Square on the whole sample array, then takes each band's power from
		/// SignalMath2.Integrate between the band's edges. Once Integrate reports done, the
		/// remaining bands reuse the last power. Off stores the square root of the power. On stores
		/// it in dB, pinning powers below 1e-20 or above 1e20 to -200 and 200, the bounds in
		/// DecibelSpectrum's settings.
		/// </summary>
		public void Analyze(double[] samples, double sampleRate, SpectrumGrid bands)
		{
			SignalMath2.Square(samples, 0, samples.Length);

			double power		= 0.0;
			bool done			= false;
			double[] levels		= new double[bands.BandCount];

			for (int band = 0; band < bands.BandCount; band++)
			{
				if (!done)
					power = SignalMath2.Integrate(samples, sampleRate, bands.LowerEdge(band), bands.UpperEdge(band), SignalMath2.IntegrationMode.Normalized, out done);

				switch (meter.Source)
				{
					case PageMeter.SourceKind.Off:
						levels[band] = SignalMath.SquareRoot(power);
						break;

					case PageMeter.SourceKind.On:
						if (power < 1e-20)
						{
							levels[band] = -200;
							continue;
						}

						if (power > 1e20)
						{
							levels[band] = 200;
							continue;
						}

						levels[band] = SignalMath.PowerToDb(power);
						break;
				}
			}

			Import(bands, levels);
		}
		protected double					ValueAt(double frequency)
		{
			int index = grid.ClampedIndex(frequency);
			return meter.Values.GetValue(index);
		}
		protected double					PeakValue()
		{
			return meter.Values.GetMaximum();
		}
		protected double					SumValue()
		{
			return meter.Values.GetMinimum();
		}
		/// <summary>
		/// For both Off and On, ExportLinear yields dB and ImportLinear takes dB. The Normalized
		/// pair does the same with amplitudes, and the Scaled pair with power, squaring amplitudes
		/// or applying PowerDbToRatio to dB. Any other kind passes through unconverted.
		/// </summary>
		public void							ExportLinear(out SpectrumGrid bands, out double[] values)
		{
			Export(out bands, out values);
			if (meter.Source == PageMeter.SourceKind.Off)
				SignalMath.AmplitudeToDb(values);
		}
		public void							ImportLinear(SpectrumGrid bands, double[] values)
		{
			if (meter.Source == PageMeter.SourceKind.Off)
				SignalMath.DbToAmplitude(values);
			Import(bands, values);
		}
		public void							ExportNormalized(out SpectrumGrid bands, out double[] values)
		{
			Export(out bands, out values);
			if (meter.Source == PageMeter.SourceKind.On)
				SignalMath.DbToAmplitude(values);
		}
		public void							ImportNormalized(SpectrumGrid bands, double[] values)
		{
			if (meter.Source == PageMeter.SourceKind.On)
				SignalMath.AmplitudeToDb(values);
			Import(bands, values);
		}
		public void							ExportScaled(out SpectrumGrid bands, out double[] values)
		{
			Export(out bands, out values);
			switch (meter.Source)
			{
				case PageMeter.SourceKind.Off:		SignalMath.Square(values);			break;
				case PageMeter.SourceKind.On:		SignalMath.PowerDbToRatio(values);	break;
			}
		}
		public void							ImportScaled(SpectrumGrid bands, double[] values)
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.Off:		SignalMath.SquareRoot(values);
					break;
				case PageMeter.SourceKind.On:		SignalMath.PowerToDb(values);
					break;
				default:
					break;
			}
			Import(bands, values);
		}
		/// <summary>
		/// For Off and On, ValueAtDb, GetValue and Power report dB. ValueAtScaled reports power,
		/// and ValueAtLinear, LevelScaled and PowerScaled report amplitude.
		/// </summary>
		public double						ValueAtDb(double frequency)
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.Off:		return SignalMath.AmplitudeToDb(ValueAt(frequency));
				default:							return ValueAt(frequency);
			}
		}
		public double						GetValue()
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.Off:		return SignalMath.AmplitudeToDb(PeakValue());
				default:							return PeakValue();
			}
		}
		public double						Power()
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.Off:		return SignalMath.AmplitudeToDb(SumValue());
				default:							return SumValue();
			}
		}
		public double						ValueAtScaled(double frequency)
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.On:		return SignalMath.PowerDbToRatio(ValueAt(frequency));
				case PageMeter.SourceKind.Off:		return SignalMath.Square(ValueAt(frequency));
				default:							return ValueAt(frequency);
			}
		}
		public double						ValueAtLinear(double frequency)
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.On:		return SignalMath.DbToAmplitude(ValueAt(frequency));
				default:							return ValueAt(frequency);
			}
		}
		public double						LevelScaled()
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.On:		return SignalMath.DbToAmplitude(PeakValue());
				default:							return PeakValue();
			}
		}
		public double						PowerScaled()
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.On:		return SignalMath.DbToAmplitude(SumValue());
				default:							return SumValue();
			}
		}
		/// <summary>
		/// Both branches raise the spectrum by level in dB: stored amplitudes are multiplied by
		/// DbToAmplitude(level), and stored dB values have level added.
		/// </summary>
		public void							SetLevel(double level)
		{
			switch (meter.Source)
			{
				case PageMeter.SourceKind.Off:		meter.Values.Scale(SignalMath.DbToAmplitude(level));
					return;
				default:							meter.Values.Offset(level);
					return;
			}
		}
		/// <summary>
		/// Rounds the band positions of center minus and plus half the width to the first and last
		/// bands, skips bands outside the grid, and trims the two end bands to those exact
		/// positions. Each band's power from ValueAtScaled is weighted by its covered width over
		/// the whole span; for example, 50 of a 200 span gives 0.25. The weighted sum is returned
		/// in dB for On, or as its square root otherwise.
		/// </summary>
		protected void						Integrate(double center, double width, PageMeter.SourceKind kind, out double result)
		{
			SpectrumGrid bands = grid.Clone();
			double lowerPosition = bands.ToBandPosition(center - 0.5 * width);
			int first = (int)Math.Round(lowerPosition);
			double upperPosition = bands.ToBandPosition(center + 0.5 * width);
			int last = (int)Math.Round(upperPosition);
			double span = bands.OffsetToFrequency(upperPosition) - bands.OffsetToFrequency(lowerPosition);
			double sum = 0;

			for (int band = first; band <= last; band++)
			{
				if (band < 0 || band >= bands.BandCount)
					continue;

				double low		= bands.LowerEdge(band);
				double high		= bands.UpperEdge(band);

				if (band == first)
					low			= bands.OffsetToFrequency(lowerPosition);
				if (band == last)
					high		= bands.OffsetToFrequency(upperPosition);

				double weight		= (high - low) / span;
				double frequency	= bands.PositionToOctave(band);

				double value	= ValueAtScaled(frequency);
				sum				+= weight * value;
			}

			switch (kind)
			{
				case PageMeter.SourceKind.On:		result	= SignalMath.PowerToDb(sum);	break;
				default:							result	= SignalMath.SquareRoot(sum);	break;
			}
		}

		/// <summary>
		/// Band returns dB; BandLinear returns the square root of the weighted power.
		/// </summary>
		public	void						Band(double center, double width, out double result)
		{
			Integrate(center, width, PageMeter.SourceKind.On, out result);
		}
		public	void						BandLinear(double center, double width, out double result)
		{
			Integrate(center, width, PageMeter.SourceKind.Off, out result);
		}
		/// <summary>
		/// When the shapes match, CopyTo copies everything, meter included. Otherwise the dB values
		/// are fitted onto target's grid and stored through target's own ImportLinear, so either
		/// kind of target gets its own form. This instance is not changed.
		/// </summary>
		protected	void					Resample(ResampleMethod method, SpectrumCore target)
		{
			SpectrumGrid targetGrid = target.Data;
			bool sameShape = targetGrid.HasSameShape(Data);
			if (sameShape)
			{
				CopyTo(target);
				return;
			}

			SpectrumGrid sourceGrid;
			double[] values;
			ExportLinear(out sourceGrid, out values);
			double[] fitted;
			SignalMath.FitCurve(sourceGrid, values, targetGrid, out fitted);
			target.ImportLinear(targetGrid, fitted);
		}
		/// <summary>
		/// Works on a duplicate. Each dB value first loses 10·log10 of its bandwidth, then the
		/// duplicate is resampled into target, and target's values gain 10·log10 of target's
		/// bandwidths. Example: a band of width 100 loses 20 dB, and a target band of width 10
		/// gains 10 dB.
		/// </summary>
		protected	void					AccumulateDb(SpectrumCore target)
		{
			SpectrumCore copy = Duplicate();

			SpectrumGrid bands;
			double[] values;
			copy.ExportLinear(out bands, out values);

			for (int band = 0; band < bands.BandCount; band++)
			{
				values[band] -= 10.0 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}

			copy.ImportLinear(bands, values);
			copy.Resample(ResampleMethod.Linear, target);
			target.ExportLinear(out bands, out values);

			for (int band = 0; band < bands.BandCount; band++)
			{
				values[band] += 10.0 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}

			target.ImportLinear(bands, values);
		}
		/// <summary>
		/// Resamples without any source correction, then adds target's bandwidth term; a target
		/// band of width 1000 gains 30 dB.
		/// </summary>
		protected	void					AccumulateLog(SpectrumCore target)
		{
			Resample(ResampleMethod.Linear, target);

			SpectrumGrid bands;
			double[] values;
			target.ExportLinear(out bands, out values);
			for (int band = 0; band < bands.BandCount; band++)
			{
				values[band]		+= 10.0 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}

			target.ImportLinear(bands, values);
		}
		/// <summary>
		/// Repeats the first half of AccumulateDb and adds no bandwidth term back on target.
		/// </summary>
		protected	void					SubtractLog(SpectrumCore target)
		{
			SpectrumCore copy = Duplicate();

			SpectrumGrid bands;
			double[] values;
			copy.ExportLinear(out bands, out values);

			for (int band = 0; band < bands.BandCount; band++)
			{
				values[band]		-= 10.0 * Math.Log10(bands.UpperEdge(band) - bands.LowerEdge(band));
			}

			copy.ImportLinear(bands, values);
			copy.Resample(ResampleMethod.Linear, target);
		}
		/// <summary>
		/// Passes this spectrum's dB values, with zero phases and zero offset, to
		/// response.ApplyData; this spectrum is not changed.
		/// </summary>
		public	void					Apply(FrequencyResponse2 response)
		{
			SpectrumGrid bands;
			double[] values;
			ExportLinear(out bands, out values);
			double[] phases			= new double[values.Length];
			double offset			= 0.0;
			response.ApplyData(bands, values, phases, offset);
		}
		/// <summary>
		/// Both value arrays come from ExportLinear. Sum converts them to amplitudes before Add
		/// and back to dB after it; Difference and Product work on the exported values directly.
		/// The result is written into values and imported back onto this grid.
		/// </summary>
		protected	void				Combine(SpectrumCore other, CombineOperation operation)
		{
			SpectrumGrid bands;
			double[] values, otherValues;
			ExportLinear(out bands, out values);

			// When the grids differ, other is resampled onto a duplicate of this instance so both
			// arrays line up band by band. The exported bands go unused, because the result is
			// imported back onto grid.
			bool sameShape			= grid.HasSameShape(other.Data);
			if (sameShape)
			{
				other.ExportLinear(out bands, out otherValues);
			}
			else
			{
				SpectrumCore resampled		= Duplicate();
				other.Resample(ResampleMethod.Linear, resampled);
				resampled.ExportLinear(out bands, out otherValues);
			}

			switch (operation)
			{
				case CombineOperation.Sum:
					SignalMath.DbToAmplitude(values);
					SignalMath.DbToAmplitude(otherValues);
					TransformFacade.Add(otherValues, values);
					SignalMath.AmplitudeToDb(values);
					break;

				case CombineOperation.Difference:
					TransformFacade.Add(otherValues, values);
					break;

				case CombineOperation.Product:
					TransformFacade.Subtract(otherValues, values);
					break;
			}

			ImportLinear(grid, values);
		}

		/// <summary>
		/// Writes a size placeholder that BackPatch fills after the body, then version 0 and
		/// revision 0 as Int16, then grid and meter, in the order Deserialize reads them.
		/// </summary>
		public void Serialize(IDataWriter writer)
		{
			OffsetMarker marker = new OffsetMarker(writer);
			marker.WritePlaceholder();

			writer.WriteInt16(0);
			writer.WriteInt16(0);
			grid.Serialize(writer);
			meter.Serialize(writer);

			marker.BackPatch();
		}
		/// <summary>
		/// Size counts from the position before the size field, and every exit after a positive
		/// size seeks to start + size, which skips unknown trailing data. A size of zero or less
		/// returns -1 without seeking. A version other than 0, or a failing grid or meter, returns
		/// -1. A negative revision skips the body but still returns 0.
		/// </summary>
		public int Deserialize(IDataReader reader)
		{
			long start = reader.GetPosition();
			int size = reader.ReadInt32();
			if (size <= 0)
				return -1;

			short version = reader.ReadInt16();
			if (version != 0)
			{
				reader.SetPosition(start + size);
				return -1;
			}

			short revision = reader.ReadInt16();
			if (revision >= 0)
			{
				if (grid.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + size);
					return -1;
				}

				if (meter.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + size);
					return -1;
				}
			}

			reader.SetPosition(start + size);

			return 0;
		}

		object IValueSource.GetValue()
		{
			return Duplicate();
		}
	}
}
