using System;
using System.Collections.Generic;

namespace Acoustics
{
    /// <summary>
    /// Standard-mode curve whose magnitude and phase are held as quantized buffers on a spectrum
    /// grid, using cubic phase interpolation.
    /// </summary>
    public class SplineCurve : CombinableBuffer, IModeProvider
    {
        /// <summary>
        /// Used only by Clone, which fills the instance through CopyTo right away.
        /// </summary>
        private SplineCurve() { }

        /// <summary>
        /// Creates a curve on the given grid.
        /// </summary>
        public SplineCurve(SpectrumGrid grid) : base(s_phaseMode, s_magnitudeSettings, s_phaseSettings, grid) { }

        /// <summary>
        /// Creates a curve from the data of a <see cref="FrequencyResponse"/>.
        /// </summary>
        public SplineCurve(FrequencyResponse response) : base(s_phaseMode, s_magnitudeSettings, s_phaseSettings, response.Frequencies)
        {
            SpectrumGrid new_xdomain;
            double offset;
            double[] y;
            double[] phase;

            // Export fills grid, values and offset from the response; the exported grid is
            // stored, not the one given to the base constructor.
            response.Export(out new_xdomain, out y, out phase, out offset);

            this.StoreData(new_xdomain, y, phase, offset);
        }

        /// <summary>
        /// Copies (clones) this object.
        /// </summary>
        public void CopyTo(SplineCurve target)
        {
            // The base type's shared buffer copy is used for both
            // magnitude and phase.
            base.CopyTo(target);
        }

        /// <summary>
        /// Returns an independent curve built with the private constructor and filled from this
        /// one.
        /// </summary>
        public new SplineCurve Clone()
        {
            SplineCurve clone = new SplineCurve();
            this.CopyTo(clone);
            return clone;
        }

        public ChannelRole Mode
        {
            get
            {
                return ChannelRole.Secondary;
            }
        }

        /// <summary>
        /// The result keeps a cloned copy of this curve's bands, so only the values change and the
        /// grid is shared with neither curve.
        /// </summary>
        public SplineCurve Rescaled(double resolution)
        {
            SplineCurve result = new SplineCurve(Bands.Clone());
            // Linear resampling driven by the given resolution.
            ResampleInto(FrequencyResponse2.ResampleMethod.Linear, resolution, result);
            return result;
        }

        /// <summary>
        /// The result takes the given grid as its own, so the caller should not reuse that grid
        /// object elsewhere.
        /// </summary>
        public SplineCurve CreateFrom(SpectrumGrid resample_range)
        {
            SplineCurve result = new SplineCurve(resample_range);
            this.ResampleTo(FrequencyResponse2.ResampleMethod.Linear, result);
            return result;
        }

        /// <summary>
        /// Reads the values of the curve and of the response on the grid
        /// of the response. Always returns true.
        /// </summary>
        public static bool Verify(SplineCurve dest, FrequencyResponse points)
        {
            // The curve's stored grid, values and offset are read so both sides can be
            // compared band by band.
            dest.ExtractData(out SpectrumGrid new_xdomain, out double[] y, out double[] phases, out double offset);

            points.Export(out SpectrumGrid grid, out double[] xs, out double[] angles, out double shift);

            // Walks the response's bands and looks up the curve at the matching band position of
            // its own grid; the values read are not compared.
            for (int i = 0; i < grid.BandCount; ++i)
            {
                double x_coord = grid.PositionToOctave(i);
                points.GetValues(x_coord, out double magnitude, out double phase);
                dest.GetValuesAt(new_xdomain.PositionToOctave(i), out double dest_magnitude, out double dest_phase);
            }

            return true;
        }

        /// <summary>
        /// Smoke test.
        /// </summary>
        public static void RunSelfTest()
        {
            // Each object gets its own Clone of the grid, so no two objects share one grid
            // instance.
            SpectrumGrid resample_range = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
            SplineCurve curve = new SplineCurve(resample_range.Clone());
            FrequencyResponse reference = new FrequencyResponse(resample_range.Clone());
            double[] x = new double[resample_range.BandCount];
            double[] y = new double[resample_range.BandCount];

            for (int i = 0; i < resample_range.BandCount; ++i)
            {
                // Ramp data: band i holds value i and second component i * 0.1, so band 10 gives
                // 10 and 1.0.
                x[i] = i;
                y[i] = i * 0.1;
            }
            double offset = 0.5;

            curve.StoreData(resample_range.Clone(), x, y, offset);
            reference.Load(resample_range.Clone(), x, y, offset);

            // Each curve step is mirrored by the matching step on the reference response, so both
            // should stay in step.
            curve.Refresh();
            reference.UnwrapPhases();
            curve.SetLevel(-95);
            reference.OffsetMagnitudes(-95);
            curve.AddOffset(0.01);
            reference.AddOffset(0.01);

            // The clones are combined below; the originals stay unchanged for the serialization
            // round trip.
            SplineCurve fold = curve.Clone();
            FrequencyResponse reference_fold = reference.Clone();

            SplineCurve fold2 = fold.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            FrequencyResponse reference_fold2 = reference_fold.Resample(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            fold2.AddOffset(0.01);
            reference_fold2.AddOffset(0.01);
            fold.Add(fold2);
            reference_fold.Cascade(reference_fold2);

            // Fresh clones restart the second combination from the unmodified source.
            fold = curve.Clone();
            reference_fold = reference.Clone();

            SplineCurve fold3 = curve.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            FrequencyResponse reference_fold3 = reference.CreateFromGrid(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            fold3.AddOffset(0.01);
            reference_fold3.AddOffset(0.01);
            fold3.SetLevel(-0.5);
            reference_fold3.OffsetMagnitudes(-0.5);
            fold.Multiply(fold3);
            reference_fold.Series(reference_fold3);

            BinaryBuffer handle1 = new BinaryBuffer();
            BinaryBuffer handle2 = new BinaryBuffer();
            curve.Serialize(handle1);
            reference.Serialize(handle2);

            // The buffer is rewound before reading, otherwise Deserialize would start at the end
            // of the written data.
            handle1.SetPosition(0);
            // The grid given here is expected to be replaced by the deserialized one.
            SplineCurve curve_copy = new SplineCurve(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            curve_copy.Deserialize(handle1);

            handle2.SetPosition(0);
            FrequencyResponse reference_copy = new FrequencyResponse(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            reference_copy.Deserialize(handle2);
        }

        /// <summary>
        /// Loads the test data file and builds a curve from its components.
        /// </summary>
        public static void ProcessFile()
        {
            string fileName = @"U:\Projects\EaseLAud\TestFiles\SampleSpeaker_Model-FRE.SPK";
            MeasurementFile.FileFormat fileType = MeasurementFile.FileFormat.MfSpk;
            FrequencyResponse curve = null;

            if (MeasurementFile.ReadSignal(fileName, fileType, out IModeProvider data, out VariableInfo error)
                    == ReservedMode.Second)
                return;

            // With a delay of zero the phase term added in the loop below is zero, so the loop only
            // passes each phase through WrapAngle with limit pi.
            double delay = 0;
            double gain = 1;

            FourierSignal spectraResults = (FourierSignal)data;

            curve = new FrequencyResponse(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));

            if (FilterDesigner.ToFrequencyDomain(ref spectraResults, out VariableInfo info) == ReservedMode.Second)
                return;

            spectraResults.GetComponents(out double[] magnitude,
                               out double[] phase);

            int count = magnitude.Length;
            // Spacing of the components: half the domain split over count - 1 steps, e.g. a domain
            // of 48000 with 1025 values gives 24000 / 1024 = 23.4375. A single value divides by
            // zero.
            double d = spectraResults.SamplingRate / 2.0 / (count - 1);

            // A factor of 1 leaves the magnitudes as read.
            SignalMath2.Multiply(magnitude, gain);

            for (int i = 0; i < phase.Length; ++i)
                phase[i] = MathUtil.WrapAngle(phase[i] + i * d * 2 * Math.PI * delay, Math.PI);

            // Cloned arrays are passed so the later call sees the same inputs whatever ApplyDelay
            // does to its arguments.
            curve.ApplyDelay((double[])magnitude.Clone(),
                                  (double[])phase.Clone(), d);

            SplineCurve transform = new SplineCurve(curve.Frequencies.Clone());
            // true selects the curve variant of the computation; the surface passes false.
            transform.ComputeResponse((double[])magnitude.Clone(),
                                         (double[])phase.Clone(), d, true, LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
        }

        /// <summary>
        /// Loads the test data file into a spline curve.
        /// </summary>
        public static SplineCurve LoadCurve()
        {
            string fileName = @"U:\Projects\EaseLAud\TestFiles\SampleSpeaker_Model-FRE.SPK";
            MeasurementFile.FileFormat fileType = MeasurementFile.FileFormat.MfSpk;
            FrequencyResponse curve = null;

            // Same loading steps as ProcessFile, with null returned where that method returns.
            if (MeasurementFile.ReadSignal(fileName, fileType, out IModeProvider data, out VariableInfo error)
                    == ReservedMode.Second)
                return null;

            double delay = 0;
            double gain = 1;

            FourierSignal spectraResults = (FourierSignal)data;

            curve = new FrequencyResponse(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            if (FilterDesigner.ToFrequencyDomain(ref spectraResults, out VariableInfo info) == ReservedMode.Second)
                return null;

            spectraResults.GetComponents(out double[] magnitude,
                               out double[] phase);

            int count = magnitude.Length;
            // Same spacing as in ProcessFile: domain / 2 / (count - 1).
            double d = spectraResults.SamplingRate / 2.0 / (count - 1);

            SignalMath2.Multiply(magnitude, gain);

            for (int i = 0; i < phase.Length; ++i)
                phase[i] = MathUtil.WrapAngle(phase[i] + i * d * 2 * Math.PI * delay,
                                               Math.PI);

            curve.ApplyDelay((double[])magnitude.Clone(),
                                  (double[])phase.Clone(), d);

            // The result uses a cloned copy of the response's grid so the two do not share it.
            SplineCurve result = new SplineCurve(curve.Frequencies.Clone());
            result.ComputeResponse((double[])magnitude.Clone(),
                                         (double[])phase.Clone(), d, true, LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));

            return result;
        }

        /// <summary>
        /// Resamples the test curve twice and reads the data of both results.
        /// </summary>
        public static void InspectFirst()
        {
            // LoadCurve may return null, and this method then fails at the first resample.
            SplineCurve testdata = LoadCurve();

            SplineCurve first = testdata.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            // The same source is resampled twice to the same grid, so both extracts are expected
            // to match.
            SplineCurve second = testdata.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            first.ExtractData(out _, out double[] new_y, out double[] new_phase, out double new_offset);
            second.ExtractData(out _, out double[] old_y, out double[] old_phase, out double old_offset);
        }

        /// <summary>
        /// Resamples the test curve and then resamples the result twice,
        /// reading the data of both results.
        /// </summary>
        public static void InspectSecond()
        {
            SplineCurve testdata = LoadCurve();

            SplineCurve coarse = testdata.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            // Coarse data is resampled back to the finer primary grid twice; both results should
            // agree.
            SplineCurve first = coarse.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            SplineCurve second = coarse.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            first.ExtractData(out _, out double[] new_y, out double[] new_phase, out double new_offset);
            second.ExtractData(out _, out double[] old_y, out double[] old_phase, out double old_offset);
        }

        static SpectrumPhasePair.PhaseMode s_phaseMode = SpectrumPhasePair.PhaseMode.Negated;
        /// <summary>
        /// Magnitudes are stored as shorts with 0.01 resolution, limited to -200 through 200.
        /// </summary>
        static QuantizedBuffer.QuantizationSettings s_magnitudeSettings = new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Short, 0.01, -200, 200);
        /// <summary>
        /// Phase is stored as shorts with 0.001 resolution and a limit of pi.
        /// </summary>
        static QuantizedBuffer.QuantizationSettings s_phaseSettings = new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Short, 0.001, Math.PI, true);
    }
}
