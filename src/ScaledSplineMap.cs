/*
 * Wraps a spline as the curve valueBase^(valueScale·spline(u)), where u is the argument times
 * argumentScale, taken as a base-logBase logarithm when logBase is non-zero. Evaluate handles one
 * point, and Resample handles an ascending array through the spline's forward sampling walk. Two
 * demos build the same spline and compute band averages from it.
 */
using System;

namespace Acoustics
{
    public class ScaledSplineMap : IResampler, IResponseCurve
    {
        private readonly CubicSpline spline;
        private readonly double valueBase;
        private readonly double valueScale;
        private readonly double argumentScale;
        private readonly double logBase;

        private ScaledSplineMap()
        {
        }

        public ScaledSplineMap(CubicSpline curve, double baseOfValue, double scaleOfValue, 
            double scaleOfArgument, double baseOfLog)
        {
            valueBase = baseOfValue;
            spline = curve;
            valueScale = scaleOfValue;
            argumentScale = scaleOfArgument;
            logBase = baseOfLog;
        }

        public double Evaluate(double x)
        {
            // A logBase of 0 skips the logarithm, so the spline reads the scaled argument
            // directly.
            x = x * argumentScale;
            if (logBase != 0.0)
            {
                x = Math.Log(x, logBase);
            }
            return Math.Pow(valueBase, spline.Evaluate(x) * valueScale);
        }

        /// <summary>
        /// Needs ascending x, and positive scaled values when a logarithm is used, because SampleAt
        /// only walks forward.
        /// </summary>
        public double[] Resample(double[] x)
        {
            double[] arguments = new double[x.Length];
            x.CopyTo(arguments, 0);
            TransformFacade.ApplyGain(argumentScale, arguments);
            if (logBase != 0.0)
            {
                TransformFacade.Log(arguments);
                // Dividing a natural logarithm by ln(logBase) gives the base-logBase logarithm.
                TransformFacade.ApplyGain(1.0 / Math.Log(logBase), arguments);
            }
            double[] result = new double[x.Length];
            spline.SampleAt(arguments, ref result);
            // e^(v·valueScale·ln(valueBase)) equals valueBase^(v·valueScale), the same map that
            // Evaluate applies.
            TransformFacade.ApplyGain(valueScale * Math.Log(valueBase), result);
            TransformFacade.Exp(result);
            return result;
        }

        public static void RunSplineDemo()
        {
            double[] xs = new double[] 
                {0.900, 1.600, 2.300, 2.900, 3.900, 4.200};
            double[] ys = new double[] 
                {2.100, 3.600, 6.300, 4.400, 7.700, 
                8.900};
            CubicSpline spline = new CubicSpline(xs.Length, ref xs, ref ys, 
                1.0, -1.0, -1E9, 1E9);
            double step = 1E-5;
            double start = 0.6;
            double end = 4.6;
            // About 400,000 uniform samples across [0.6, 4.6] in steps of 1e-5.
            int sampleCount = (int)((end - start) / step) + 1;
            double[] samples = new double[sampleCount];
            spline.SampleUniform(ref samples, start, step, sampleCount);

            // With these settings Evaluate(x) is 10^(0.1·spline(x)), so a spline value of 20 maps
            // to 100.
            ScaledSplineMap map = new ScaledSplineMap(spline, 10.0, 0.1, 1.0, 0.0);
            int bandCount = 12;
            double bandWidth = (end - start) / bandCount;
            double[] bandSums = new double[bandCount];
            int i;
            for (i = 0; i < sampleCount; i++)
            {
                // Maps the sample index to a band of width 4/12. The final sample can compute band
                // 12, so it is folded into the last band.
                int band = (int)Math.Floor(i * step / bandWidth);
                if (band >= bandCount)
                {
                    band = bandCount - 1;
                }
                // Each term adds value·step/bandWidth, so each band sum approximates the band mean
                // by the rectangle rule.
                bandSums[band] += map.Evaluate(start + i * step) * step / bandWidth;
            }

            double[] edges = new double[bandCount + 1];
            int k;
            for (k = 0; k <= bandCount; k++)
            {
                edges[k] = start + k * bandWidth;
            }
            double[] integrals = new double[bandCount];
            Integrator.ComputeMeans(map, xs, edges, integrals);
            int r;
            for (r = 0; r < bandCount; r++)
            {
                // 10·log10 inverts the 10^(0.1·v) map, returning to spline units.
                bandSums[r] = 10.0 * Math.Log10(bandSums[r]);
                integrals[r] = 10.0 * Math.Log10(integrals[r]);
            }
        }

        public static void RunBandDemo()
        {
            double[] xs = new double[] 
                {0.900, 1.600, 2.300, 2.900, 3.900, 4.200};
            double[] ys = new double[] 
                {2.100, 3.600, 6.300, 4.400, 7.700, 
                8.900};
            CubicSpline spline = new CubicSpline(xs.Length, ref xs, ref ys, 
                1.0, -1.0, -1E9, 1E9);
            double start = 0.6;
            double end = 4.6;

            // Here Evaluate(x) reads the spline at log2(0.001·x).
            ScaledSplineMap map = new ScaledSplineMap(spline, 10.0, 0.1, 0.001, 2.0);
            int bandCount = 12;
            double bandWidth = (end - start) / bandCount;
            double[] edges = new double[bandCount + 1];
            int i;
            for (i = 0; i <= bandCount; i++)
            {
                // The edges map back onto the spline's range: for i = 0 the edge is 1000·2^0.6 ≈
                // 1515.7, and log2(0.001·1515.7) ≈ 0.6.
                edges[i] = 1000.0 * Math.Pow(2.0, start + i * bandWidth);
            }
            double[] intervalIntegrals = new double[bandCount];
            Integrator.IntegrateIntervals(map, xs, edges, intervalIntegrals);
            double[] resampledIntegrals = new double[bandCount];
            Integrator.ComputeMeans(map, xs, edges, resampledIntegrals);
            int m;
            for (m = 0; m < bandCount; m++)
            {
                intervalIntegrals[m] = 10.0 * Math.Log10(intervalIntegrals[m]);
                resampledIntegrals[m] = 10.0 * Math.Log10(resampledIntegrals[m]);
            }
        }
    }
}
