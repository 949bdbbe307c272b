/*
 * SplineSurface is a CombinableBuffer whose public constructors hand the base the same three
 * static settings: identity phase mode, Float settings bounded by ±float.MaxValue and Int settings
 * bounded by the int limits. A surface starts from a grid, from a SpectralCurve whose split-out
 * grid and data are stored, or empty for Clone, which fills it through the base CopyTo. CreateFrom
 * resamples linearly onto a new grid. The static test members run a surface and a SpectralCurve
 * through matching steps side by side: storing, cloning, resampling, serializing and
 * deserializing, and loading a measurement into both.
 */
using System;
using System.Collections.Generic;

namespace Acoustics
{
    /// <summary>
    /// Value and index data stored on a spectrum grid.
    /// </summary>
    public class SplineSurface : CombinableBuffer
    {
        /// <summary>
        /// Used only by Clone, which fills the instance straight after.
        /// </summary>
        private SplineSurface() { }

        /// <summary>
        /// Creates a surface on the given grid.
        /// </summary>
        public SplineSurface(SpectrumGrid grid) : base(s_phaseMode, s_valueSettings, s_indexSettings, grid) { }

        /// <summary>
        /// Creates a surface from the data of a <see cref="SpectralCurve"/>.
        /// </summary>
        public SplineSurface(SpectralCurve curve) : base(s_phaseMode, s_valueSettings, s_indexSettings, curve.Axis)
        {
            SpectrumGrid new_xdomain;
            double offset;
            double[] values;
            double[] indices;

            // The curve is split into grid, values, indices and offset, and that grid is the
            // one stored.
            curve.Split(out new_xdomain, out values, out indices, out offset);

            this.StoreData(new_xdomain, values, indices, offset);
        }

        /// <summary>
        /// Copies (clones) this object.
        /// </summary>
        public void CopyTo(SplineSurface target)
        {
            // SplineSurface declares no instance fields, so the base copy is the whole copy.
            base.CopyTo(target);
        }

        public new SplineSurface Clone()
        {
            SplineSurface clone = new SplineSurface();
            this.CopyTo(clone);
            return clone;
        }

        public SplineSurface CreateFrom(SpectrumGrid resample_range)
        {
            // The result starts on resample_range, and this surface is resampled into it by the
            // linear method.
            SplineSurface result = new SplineSurface(resample_range);
            this.ResampleTo(FrequencyResponse2.ResampleMethod.Linear, result);
            return result;
        }

        /// <summary>
        /// Reads the data of the surface and of the curve. Always returns true.
        /// </summary>
        public static bool Verify(SplineSurface dest, SpectralCurve points, bool exact)
        {
            dest.ExtractData(out SpectrumGrid new_xdomain, out double[] values, out double[] indices, out double offset);

            points.Split(out SpectrumGrid grid, out double[] xs, out double[] ys, out double parameter);

            return true;
        }

        /// <summary>
        /// Smoke test.
        /// </summary>
        public static void RunSelfTest()
        {
            // Each object receives its own Clone of the grid, so no two objects share one grid
            // instance.
            SpectrumGrid resample_range = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
            SplineSurface surface = new SplineSurface(resample_range.Clone());
            SpectralCurve reference = new SpectralCurve(resample_range.Clone());
            double[] x = new double[resample_range.BandCount];
            double[] y = new double[resample_range.BandCount];

            // x holds the band index and y a tenth of it, so band 5 gives 5 and 0.5, and these
            // become the values and indices.
            for (int i = 0; i < resample_range.BandCount; ++i)
            {
                x[i] = i;
                y[i] = i * 0.1;
            }
            // Offset 0 here, unlike 0.5 in the curve test.
            double offset = 0;

            surface.StoreData(resample_range.Clone(), x, y, offset);
            reference.Load(resample_range.Clone(), x, y, offset);

            SplineSurface surface_clone = surface.Clone();
            SpectralCurve reference_clone = reference.Clone();

            SplineSurface surface_resampled = surface.CreateFrom(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            SpectralCurve reference_resampled = reference.Resample(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));

            BinaryBuffer handle1 = new BinaryBuffer();
            BinaryBuffer handle2 = new BinaryBuffer();
            surface.Serialize(handle1);
            reference.Serialize(handle2);

            // The position goes back to 0 so that Deserialize reads from the start of what
            // Serialize wrote.
            handle1.SetPosition(0);
            // The copy starts on a Coarse grid, not the Fine grid the serialized surface was built
            // on.
            SplineSurface surface_copy = new SplineSurface(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            surface_copy.Deserialize(handle1);

            handle2.SetPosition(0);
            SpectralCurve reference_copy = new SpectralCurve(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            reference_copy.Deserialize(handle2);
        }

        /// <summary>
        /// Loads the test data file and builds a surface from its components.
        /// </summary>
        public static void ProcessFile()
        {
            string fileName = @"U:\Projects\EaseLAud\TestFiles\SampleSpeaker_Model-FRE.SPK";
            MeasurementFile.FileFormat fileType = MeasurementFile.FileFormat.MfSpk;
            SpectralCurve curve = null;

            if (MeasurementFile.ReadSignal(fileName, fileType, out IModeProvider data, out VariableInfo error)
                    == ReservedMode.Second)
                return;

            // A delay of zero makes the added phase term vanish.
            double delay = 0;
            double gain = 1;

            // The cast throws InvalidCastException if the data read is some other IModeProvider.
            FourierSignal spectraResults = (FourierSignal)data;

            curve = new SpectralCurve(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));

            // The frequency-domain conversion takes spectraResults by ref and can replace it, and
            // ReservedMode.Second ends the method here.
            if (FilterDesigner.ToFrequencyDomain(ref spectraResults, out VariableInfo info) == ReservedMode.Second)
                return;

            spectraResults.GetComponents(out double[] magnitude,
                               out double[] phase);

            int count = magnitude.Length;
            // Half the sampling rate is split into count - 1 equal steps: a rate of 48000 with
            // 1025 bins gives 24000 / 1024 = 23.4375, and one bin makes d infinite.
            double d = spectraResults.SamplingRate / 2.0 / (count - 1);

            SignalMath2.Multiply(magnitude, gain);

            // Each phase still goes through WrapAngle with limit π. With delay 0.001 and d
            // 23.4375, bin 10 would first gain 10 × 23.4375 × 2π × 0.001 ≈ 1.473 radians.
            for (int i = 0; i < phase.Length; ++i)
                phase[i] = MathUtil.WrapAngle(phase[i] + i * d * 2 * Math.PI * delay, Math.PI);

            // Each call gets its own clones of the arrays, so neither sees changes the other makes
            // to them.
            curve.FitFromSignal((double[])magnitude.Clone(),
                                  (double[])phase.Clone(), d);

            SplineSurface surface = new SplineSurface(curve.Axis.Clone());
            surface.ComputeResponse((double[])magnitude.Clone(),
                                         (double[])phase.Clone(), d, false, LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
        }

        /// <summary>
        /// Identity here, where SplineCurve uses Negated. The three statics are initialized with
        /// the type, before any constructor passes them to the base.
        /// </summary>
        static SpectrumPhasePair.PhaseMode s_phaseMode = SpectrumPhasePair.PhaseMode.Identity;
        static QuantizedBuffer.QuantizationSettings s_valueSettings = new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Float, 1, -float.MaxValue, float.MaxValue);
        static QuantizedBuffer.QuantizationSettings s_indexSettings = new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Int, 0.001, int.MinValue, int.MaxValue);
    }
}
