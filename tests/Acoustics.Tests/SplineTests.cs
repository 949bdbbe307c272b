/*
 * Tests for the spline and integration code, checked against polynomials whose values, slopes and
 * integrals are known in closed form. A cubic through uneven knots, clamped with its true end
 * slopes, drives the spline tests for evaluation, sampling, output limits, running integrals and
 * interval means. A log-and-power wrapper around a straight-line spline is checked against a
 * formula in frequency. A polynomial that is both curve and resampler tests the mark-aware
 * integrator and each Gauss–Legendre rule at the highest degree that rule should fit exactly.
 */
using System;
using Xunit;

namespace Acoustics.Tests
{
    public class SplineTests
    {
        /// <summary>
        /// Seven entries, one for each InlineData index below, so each check runs and fails as its
        /// own case.
        /// </summary>
        static readonly Action[] SelfChecks =
        {
            SplineCurve.RunSelfTest, SplineSurface.RunSelfTest, SmoothingFilterChecker.RunCheck,
            FrequencyResponse.RandomTest, ScaledSplineMap.RunSplineDemo, ScaledSplineMap.RunBandDemo,
            CubicSpline.RunRandomDemo,
        };

        // The built-in self-checks and demos assert nothing themselves: they must run to their end.
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        public void SelfChecksRunToTheirEnd(int index)
        {
            SelfChecks[index]();
        }

        // y = x^3 - 2x^2 + x + 1: a clamped cubic spline with the true end slopes reproduces it.
        static double Cubic(double x) { return x * x * x - 2 * x * x + x + 1; }
        static double CubicSlope(double x) { return 3 * x * x - 4 * x + 1; }
        static double CubicIntegral(double x) { return x * x * x * x / 4 - 2 * x * x * x / 3 + x * x / 2 + x; }

        static CubicSpline MakeSpline(double lower, double upper)
        {
            // Uneven spacing, so a spline that assumed equal steps would not reproduce the cubic.
            double[] xs = { 0.0, 0.5, 1.5, 2.0, 3.5, 5.0 };
            double[] ys = new double[xs.Length];
            for (int i = 0; i < xs.Length; i++) ys[i] = Cubic(xs[i]);
            // The limits are the last two arguments; callers that do not want clamping pass bounds
            // far outside the cubic's range.
            return new CubicSpline(xs.Length, ref xs, ref ys, CubicSlope(0.0), CubicSlope(5.0), lower, upper);
        }

        // Outside the knots the spline runs on linearly with the end slopes.
        static double Expected(double x)
        {
            // The tail starts from the end knot's value with the end slope: at x = -1 this gives 1
            // + (-1)(1) = 0.
            if (x < 0) return Cubic(0) + x * CubicSlope(0);
            if (x > 5) return Cubic(5) + (x - 5) * CubicSlope(5);
            return Cubic(x);
        }

        [Fact]
        public void CubicSplineEvaluatesAndSamples()
        {
            // Limits of ±1e9 never bind here; the largest value reached is 137 at x = 6.
            CubicSpline spline = MakeSpline(-1e9, 1e9);
            double[] points = { -1.0, -0.25, 0.0, 0.3, 1.0, 1.7, 2.9, 4.99, 5.0, 6.0, 7.5 };
            double[] at = new double[points.Length];
            spline.SampleAt(points, ref at);
            for (int i = 0; i < points.Length; i++)
            {
                Assert.Equal(Expected(points[i]), spline.Evaluate(points[i]), 9);
                Assert.Equal(Expected(points[i]), at[i], 9);
            }
            double[] uniform = new double[40];
            // Start -1.0 with step 0.2 over 40 points reaches -1 + 39(0.2) = 6.8, so the grid
            // crosses both tails and every interior piece.
            spline.SampleUniform(ref uniform, -1.0, 0.2, 40);
            for (int i = 0; i < 40; i++) Assert.Equal(Expected(-1.0 + 0.2 * i), uniform[i], 9);

            // The limits clamp every form of output.
            CubicSpline clamped = MakeSpline(0.5, 20.0);
            Assert.Equal(0.5, clamped.Evaluate(-1.0), 9);
            Assert.Equal(20.0, clamped.Evaluate(6.0), 9);
            double[] c = new double[3];
            clamped.SampleAt(new[] { -1.0, 1.0, 6.0 }, ref c);
            Assert.Equal(new[] { 0.5, 1.0, 20.0 }, c);
            // Points -1, 2.5 and 6: the left tail (0) clamps up to 0.5, Cubic(2.5) = 6.625 lies
            // inside the limits, and the right tail (137) clamps down to 20.
            clamped.SampleUniform(ref c, -1.0, 3.5, 3);
            Assert.Equal(0.5, c[0], 9);
            Assert.Equal(Cubic(2.5), c[1], 9);
            Assert.Equal(20.0, c[2], 9);

            // Natural ends (slope 1E30): the tails go on with the spline's slope at the end knots.
            double[] nx = { 0.0, 1.0, 2.5, 4.0 }, ny = { 1.0, 3.0, 2.0, 5.0 };
            var natural = new CubicSpline(4, ref nx, ref ny, 1E30, 1E30, -1e9, 1e9);
            // A natural end has zero curvature, so stepping 1e-4 inward and outward moves the
            // value by nearly equal and opposite amounts. The mirrored values then agree to far
            // tighter than 9 places.
            Assert.Equal(2 * natural.Evaluate(0.0) - natural.Evaluate(1e-4), natural.Evaluate(-1e-4), 9);
            Assert.Equal(2 * natural.Evaluate(4.0) - natural.Evaluate(4.0 - 1e-4), natural.Evaluate(4.0 + 1e-4), 9);
        }

        [Fact]
        public void CubicSplineIntegratesAndAverages()
        {
            CubicSpline spline = MakeSpline(-1e9, 1e9);
            double[] points = { 0.2, 0.5, 1.0, 2.7, 4.0, 5.0 };
            double[] integrals = new double[points.Length];
            spline.IntegrateAt(points, ref integrals);
            // Only differences are compared, so the test does not depend on where IntegrateAt
            // starts its running integral.
            for (int i = 1; i < points.Length; i++)
                Assert.Equal(CubicIntegral(points[i]) - CubicIntegral(points[0]), integrals[i] - integrals[0], 9);
            // Across both tails: left tail 1 + x on [-2, 0], right tail 81 + 56 (x - 5) on [5, 6].
            double[] wide = new double[3];
            spline.IntegrateAt(new[] { -2.0, 0.0, 6.0 }, ref wide);
            // On [-2, 0] the left tail 1 + x integrates to [x + x²/2] = 0 - (-2 + 2) = 0.
            Assert.Equal(0.0, wide[1] - wide[0], 9);
            // Cubic(5) = 81 and CubicSlope(5) = 56, so the tail over [5, 6] adds 81 + 56(0.5) = 81
            // + 28.
            Assert.Equal(CubicIntegral(5) - CubicIntegral(0) + 81 + 28, wide[2] - wide[1], 9);

            double[] edges = { 0.5, 1.5, 4.0 };
            double[] means = new double[2];
            spline.SlopesBetween(edges, ref means);
            Assert.Equal(CubicIntegral(1.5) - CubicIntegral(0.5), means[0], 9);
            // The intervals are [0.5, 1.5] with width 1 and [1.5, 4.0] with width 2.5, so each
            // mean is the integral divided by its width.
            Assert.Equal((CubicIntegral(4.0) - CubicIntegral(1.5)) / 2.5, means[1], 9);
            double[] untouched = { 7.0 };
            // Three edges make two intervals; the test expects a one-element output of the wrong
            // length to keep its value.
            spline.SlopesBetween(edges, ref untouched);
            Assert.Equal(7.0, untouched[0]);
        }

        [Fact]
        public void ScaledSplineMapTurnsDecibelsIntoPower()
        {
            double[] octaves = { -2.0, -1.0, 0.0, 1.0, 2.0 };
            double[] levels = { -6.0, -3.0, 0.0, 3.0, 6.0 };
            var spline = new CubicSpline(5, ref octaves, ref levels, 3.0, 3.0, -200, 200);
            // The expected value below is 10^(0.1 × level), where level is the spline at log2(hz ×
            // 1e-3). For 8000 Hz that is 3 octaves, level 9, giving 10^0.9.
            var map = new ScaledSplineMap(spline, 10.0, 0.1, 1e-3, 2.0);
            double[] hz = { 200.0, 500.0, 1000.0, 3000.0, 8000.0 };
            double[] resampled = map.Resample(hz);
            for (int i = 0; i < hz.Length; i++)
            {
                double expected = Math.Pow(10, 0.3 * Math.Log(hz[i] / 1000.0, 2));
                Assert.Equal(expected, map.Evaluate(hz[i]), 9);
                Assert.Equal(expected, resampled[i], 9);
            }
            // The expected value fits a map that takes 0.25 × 2 = 0.5 with no logarithm. The line
            // spline gives 1.5 there, and 2^1.5 follows.
            var linear = new ScaledSplineMap(spline, 2.0, 1.0, 2.0, 0.0);
            Assert.Equal(Math.Pow(2, 1.5), linear.Evaluate(0.25), 9);
        }

        static void Near(double expected, double actual)
        {
            // The tolerance is relative for large values and 1e-7 absolute below magnitude 1.
            Assert.Equal(expected, actual, 1e-7 * Math.Max(1.0, Math.Abs(expected)));
        }

        class Polynomial : IResponseCurve, IResampler
        {
            readonly int degree;
            public Polynomial(int degree) { this.degree = degree; }
            public double Evaluate(double x) { return Math.Pow(x, degree) + 1; }
            public double[] Resample(double[] x)
            {
                double[] r = new double[x.Length];
                for (int i = 0; i < x.Length; i++) r[i] = Evaluate(x[i]);
                return r;
            }
            public double Integral(double a, double b)
            {
                // The antiderivative of x^degree + 1, evaluated between a and b.
                return (Math.Pow(b, degree + 1) - Math.Pow(a, degree + 1)) / (degree + 1) + b - a;
            }
        }

        [Fact]
        public void IntegratorAveragesAcrossMarks()
        {
            // The three-point rule is exact up to degree 5 on every piece between marks.
            var p = new Polynomial(5);
            double[] marks = { 0.5, 1.2, 2.5, 4.0 };
            // The tables hold eight digits, so results agree to about 1e-8 relative.
            Near(p.Integral(1.0, 3.0) / 2.0, Integrator.IntegrateAverage(p, marks, 1.0, 3.0));
            // No mark falls in [5, 6] and the width is 1, so the average equals the plain
            // integral.
            Near(p.Integral(5.0, 6.0), Integrator.IntegrateAverage(p, marks, 5.0, 6.0));
            // The marks 1.2 and 2.5 both lie just outside [1.3, 2.4], so the range stays one piece
            // of width 1.1.
            Near(p.Integral(1.3, 2.4) / 1.1, Integrator.IntegrateAverage(p, marks, 1.3, 2.4));

            double[] bounds = { 0.0, 1.0, 2.0, 3.5, 6.0 };
            double[] intervals = new double[4];
            // All three entry points fill one slot per adjacent pair of bounds. The loop below
            // expects means from the first two and raw integrals from the third.
            Integrator.IntegrateIntervals(p, marks, bounds, intervals);
            double[] means = new double[4];
            Integrator.ComputeMeans(p, marks, bounds, means);
            double[] totals = new double[4];
            Integrator.ComputeIntegrals(p, marks, bounds, totals);
            for (int i = 0; i < 4; i++)
            {
                double integral = p.Integral(bounds[i], bounds[i + 1]);
                double width = bounds[i + 1] - bounds[i];
                Near(integral / width, intervals[i]);
                Near(integral / width, means[i]);
                Near(integral, totals[i]);
            }
            // Marks outside the bounds leave one piece per interval.
            double[] outside = new double[2];
            // With no mark inside the bounds, each interval is integrated as a single piece.
            Integrator.ComputeIntegrals(p, new[] { 10.0, 11.0 }, new[] { 0.0, 1.0, 2.0 }, outside);
            Near(p.Integral(0, 1), outside[0]);
            Near(p.Integral(1, 2), outside[1]);
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        [InlineData(8)]
        public void GaussLegendreRulesAreExactToTheirDegree(int points)
        {
            ICoefficientSet rule;
            switch (points)
            {
                case 3: rule = new GaussLegendre3Rule(); break;
                case 4: rule = new GaussLegendre4Rule(); break;
                case 5: rule = new GaussLegendre5Rule(); break;
                case 6: rule = new GaussLegendre6Rule(); break;
                default: rule = new GaussLegendre8Rule(); break;
            }
            // Order is expected to equal the number of points in the rule.
            Assert.Equal(points, rule.Order);
            // An n-point Gauss–Legendre rule is exact for polynomials up to degree 2n - 1, so this
            // is the hardest polynomial each rule must still integrate exactly.
            var p = new Polynomial(2 * points - 1);
            var q = new QuadratureIntegrator(p, rule);
            double exact = p.Integral(0.5, 1.5);
            Near(exact, q.Integrate(0.5, 1.5));
            Near(exact / 1.0, q.IntegrateNormalized(0.5, 1.5));
            // The range [-1, 3] has width 4 and spans the origin, so the rule's mapping onto a
            // general interval is tested as well.
            Near(p.Integral(-1.0, 3.0), q.Integrate(-1.0, 3.0));
            Near(p.Integral(-1.0, 3.0) / 4.0, q.IntegrateNormalized(-1.0, 3.0));
            // Bounds given in reverse order are expected to throw rather than return a signed
            // result.
            Assert.Throws<ArgumentException>(() => q.Integrate(2.0, 1.0));
            Assert.Throws<ArgumentException>(() => q.IntegrateNormalized(2.0, 1.0));
            Assert.Throws<ArgumentNullException>(() => new QuadratureIntegrator(null, rule));
        }
    }
}
