/*
 * Fits an interpolating cubic spline through knot pairs and answers queries on it: single values,
 * values at an ascending list of points, values on a uniform grid, running integrals and interval
 * means. The constructor solves once for the knot second derivatives, and every query then reads
 * those, the knot arrays and the two end slopes. Outside the knot range the curve continues as
 * straight lines with the end slopes. Values and means are clamped to the given limits, but
 * integrals are not. Integration fills per-knot offsets in order on first use, and later integral
 * queries reuse them.
 */
using System;

namespace Acoustics
{
    public class CubicSpline
    {
        /// <summary>
        /// Second derivative of the spline at each knot, filled by Initialize; each cubic piece is
        /// built from the values at its two ends.
        /// </summary>
        private double[] secondDerivatives;
        /// <summary>
        /// Slope of the line that continues the curve left of the first knot. An input above 9.9E29
        /// asks for a natural end, and after the solve it is replaced by the spline's own slope at
        /// that knot.
        /// </summary>
        private double startSlope;
        /// <summary>
        /// Same rule as startSlope, for the line right of the last knot.
        /// </summary>
        private double endSlope;
        /// <summary>
        /// Clamping bounds for evaluated values and interval means; integrals are returned
        /// unclamped.
        /// </summary>
        private double minValue;
        private double maxValue;
        /// <summary>
        /// These hold the caller's arrays by reference, not copies. knotsX must be strictly
        /// ascending, and both arrays must stay unchanged for the second derivatives and cached
        /// integrals to match them.
        /// </summary>
        private double[] knotsX;
        private double[] knotsY;
        private int knotCount;
        /// <summary>
        /// Constant added at knot k so that the piecewise antiderivatives join continuously. Index
        /// 0 links the left tail to segment 0, and index knotCount-1 links the last segment to the
        /// right tail.
        /// </summary>
        private double[] segmentIntegrals;
        /// <summary>
        /// Number of leading segmentIntegrals entries already computed; they are filled strictly in
        /// index order.
        /// </summary>
        private int cachedSegments;

        public CubicSpline(int count, ref double[] x, ref double[] y, 
            double firstSlope, double lastSlope, double lowerLimit, double upperLimit)
        {
            Initialize(count, ref x, ref y, firstSlope, lastSlope, lowerLimit, upperLimit);
        }

        /// <summary>
        /// Solves the tridiagonal system for the knot second derivatives. A forward sweep stores
        /// the reduced right sides in u and the elimination factors in secondDerivatives, then back
        /// substitution finishes the solve. At least two knots are needed, as knotsX[1] and
        /// knotsX[count-2] are read.
        /// </summary>
        private void Initialize(int count, ref double[] x, 
            ref double[] y, double firstSlope, double lastSlope, double lowerLimit, 
            double upperLimit)
        {
            knotCount = count;
            knotsX = x;
            knotsY = y;
            minValue = lowerLimit;
            maxValue = upperLimit;
            startSlope = firstSlope;
            endSlope = lastSlope;

            int i;
            double sig;
            double p;
            double qn;
            double un;
            secondDerivatives = new double[knotCount];
            double[] u = new double[knotCount];
            // Natural start: a zero factor and a zero right side make back substitution give a
            // zero second derivative at the first knot. Otherwise the first row imposes
            // startSlope.
            if (startSlope > 9.9E29)
            {
                secondDerivatives[0] = 0.0;
                u[0] = 0.0;
            }
            else
            {
                secondDerivatives[0] = -0.5;
                u[0] = 3.0 / (knotsX[1] - knotsX[0]) * 
                    ((knotsY[1] - knotsY[0]) / 
                    (knotsX[1] - knotsX[0]) - startSlope);
            }
            for (i = 1; i < knotCount - 1; i++)
            {
                // sig is the fractional position of knot i between its neighbours. On evenly
                // spaced knots it is 0.5, so p = 0.5·secondDerivatives[i-1] + 2.
                sig = (knotsX[i] - knotsX[i - 1]) / 
                    (knotsX[i + 1] - knotsX[i - 1]);
                p = sig * secondDerivatives[i - 1] + 2.0;
                secondDerivatives[i] = (sig - 1.0) / p;
                // u starts as the change in chord slope across knot i and is then scaled and
                // reduced by the previous row. Example: points (0,0), (1,1), (2,4) have chord
                // slopes 1 and 3, a change of 2.
                u[i] = (knotsY[i + 1] - knotsY[i]) / 
                    (knotsX[i + 1] - knotsX[i]) - 
                    (knotsY[i] - knotsY[i - 1]) / 
                    (knotsX[i] - knotsX[i - 1]);
                u[i] = (6.0 * u[i] / 
                    (knotsX[i + 1] - knotsX[i - 1]) - 
                    sig * u[i - 1]) / p;
            }

            // The last row mirrors the first: qn and un are zero for a natural end, and otherwise
            // they impose endSlope.
            if (endSlope > 9.9E29)
            {
                qn = 0.0;
                un = 0.0;
            }
            else
            {
                qn = 0.5;
                un = 3.0 / (knotsX[knotCount - 1] - knotsX[knotCount - 2]) * (endSlope - 
                    (knotsY[knotCount - 1] - knotsY[knotCount - 2]) / 
                    (knotsX[knotCount - 1] - knotsX[knotCount - 2]));
            }
            secondDerivatives[knotCount - 1] = (un - qn * u[knotCount - 2]) / 
                    (qn * secondDerivatives[knotCount - 2] + 1.0);
            int k;
            // Back substitution from the right: each second derivative uses the one already solved
            // to its right.
            for (k = knotCount - 2; k >= 0; k--)
            {
                secondDerivatives[k] = secondDerivatives[k] * secondDerivatives[k + 1] + u[k];
            }
            // A natural end has no given slope: its tail goes on with the spline's own end slope.
            if (startSlope > 9.9E29)
            {
                // Derivative of the first cubic piece at knot 0, where its second derivative is
                // zero, so the left tail meets the curve without a kink.
                startSlope = (knotsY[1] - knotsY[0]) / (knotsX[1] - knotsX[0]) - 
                    (knotsX[1] - knotsX[0]) * secondDerivatives[1] / 6.0;
            }
            if (endSlope > 9.9E29)
            {
                // Likewise for the last piece at the final knot.
                endSlope = (knotsY[knotCount - 1] - knotsY[knotCount - 2]) / (knotsX[knotCount - 1] - knotsX[knotCount - 2]) + 
                    (knotsX[knotCount - 1] - knotsX[knotCount - 2]) * secondDerivatives[knotCount - 2] / 6.0;
            }
        }

        /// <summary>
        /// Writes count values at start, start+step, and so on, into output, which must hold at
        /// least count entries. The walk runs in three phases (left tail, knot segments, right
        /// tail), and the segment index only moves forward, so step is taken as positive. x grows
        /// by repeated addition, so rounding accumulates over long runs.
        /// </summary>
        public void SampleUniform(ref double[] output, 
            double start, double step, int count)
        {
            // With no knots, output is left as it was.
            if (knotCount == 0)
            {
                return;
            }
            int n = 0;
            double x = start;
            double value;
            // Left tail: points before the first knot lie on the line through (knotsX[0],
            // knotsY[0]) with slope startSlope.
            while (x < knotsX[0] && n < count)
            {
                value = knotsY[0] - 
                    (knotsX[0] - x) * startSlope;
                if (value < minValue)
                {
                    output[n] = minValue;
                }
                else
                    if (value > maxValue)
                    {
                        output[n] = maxValue;
                    }
                    else
                    {
                        output[n] = value;
                    }
                x = x + step;
                n++;
            }

            if (n >= count)
            {
                return;
            }

            int segment = 0;
            // Finds the segment holding x. Because the test is strict, a point exactly on a knot
            // stays in the segment to its left.
            while (segment + 1 < knotCount && knotsX[segment + 1] < x)
            {
                segment++;
            }

            while (segment + 1 < knotCount && n < count)
            {
                double h = knotsX[segment + 1] - knotsX[segment];
                // a and b are the weights toward the left and right knots and sum to 1. At the
                // midpoint both are 0.5, and each cubic factor (a³−a) is −0.375.
                double a = (knotsX[segment + 1] - x) / h;
                double b = (x - knotsX[segment]) / h;
                value = a * knotsY[segment] + b * knotsY[segment + 1] + 
                    ((a * a * a - a) * secondDerivatives[segment] + 
                    (b * b * b - b) * secondDerivatives[segment + 1]) * 
                    (h * h) / 6.0;
                if (value < minValue)
                {
                    output[n] = minValue;
                }
                else
                    if (value > maxValue)
                    {
                        output[n] = maxValue;
                    }
                    else
                    {
                        output[n] = value;
                    }
                x = x + step;
                // The segment advances before the loop test, so a point past the last knot leaves
                // segment at knotCount-1 and ends this phase.
                while (segment + 1 < knotCount && knotsX[segment + 1] < x)
                {
                    segment++;
                }
                n++;
            }

            // Right tail: the remaining points follow the line from the last knot with slope
            // endSlope.
            for (; n < count; n++)
            {
                value = knotsY[knotCount - 1] + 
                    (x - knotsX[knotCount - 1]) * endSlope;
                if (value < minValue)
                {
                    output[n] = minValue;
                }
                else
                    if (value > maxValue)
                    {
                        output[n] = maxValue;
                    }
                    else
                    {
                        output[n] = value;
                    }
                x = x + step;
            }
        }

        /// <summary>
        /// Uses the same three-phase walk as SampleUniform, but at the given points, which must
        /// ascend because the segment index never moves back. points needs at least one entry,
        /// since points[0] is read before any length check, and output must be at least as long as
        /// points.
        /// </summary>
        public void SampleAt(double[] points, ref double[] output)
        {
            if (knotCount == 0)
            {
                return;
            }
            int n = 0;
            double x = points[0];
            double value;
            while (x < knotsX[0] && n < points.Length)
            {
                value = knotsY[0] - 
                    (knotsX[0] - x) * startSlope;
                if (value < minValue)
                {
                    output[n] = minValue;
                }
                else
                    if (value > maxValue)
                    {
                        output[n] = maxValue;
                    }
                    else
                    {
                        output[n] = value;
                    }
                n++;
                // The guard keeps x at the last point once all points are used, so the loop stops
                // on n rather than reading past the array.
                if (n < points.Length)
                {
                    x = points[n];
                }
            }

            if (n >= points.Length)
            {
                return;
            }

            int segment = 0;
            while (segment + 1 < knotCount && knotsX[segment + 1] < x)
            {
                segment++;
            }

            while (segment + 1 < knotCount && n < points.Length)
            {
                double h = knotsX[segment + 1] - knotsX[segment];
                double a = (knotsX[segment + 1] - x) / h;
                double b = (x - knotsX[segment]) / h;
                value = a * knotsY[segment] + b * knotsY[segment + 1] + 
                    ((a * a * a - a) * secondDerivatives[segment] + 
                    (b * b * b - b) * secondDerivatives[segment + 1]) * 
                    (h * h) / 6.0;
                if (value < minValue)
                {
                    output[n] = minValue;
                }
                else
                    if (value > maxValue)
                    {
                        output[n] = maxValue;
                    }
                    else
                    {
                        output[n] = value;
                    }
                n++;
                if (n < points.Length)
                {
                    x = points[n];
                }
                while (segment + 1 < knotCount && knotsX[segment + 1] < x)
                {
                    segment++;
                }
            }

            while (n < points.Length)
            {
                value = knotsY[knotCount - 1] + 
                    (x - knotsX[knotCount - 1]) * endSlope;
                if (value < minValue)
                {
                    output[n] = minValue;
                }
                else
                    if (value > maxValue)
                    {
                        output[n] = maxValue;
                    }
                    else
                    {
                        output[n] = value;
                    }
                n++;
                if (n < points.Length)
                {
                    x = points[n];
                }
            }
        }

        /// <summary>
        /// Evaluates one point by bisection, so calls need no order among themselves. Returns 0
        /// with no knots, uses the tail lines outside the knots, and clamps every result.
        /// </summary>
        public double Evaluate(double x)
        {
            if (knotCount < 1)
            {
                return 0.0;
            }
            double value;
            if (x < knotsX[0])
            {
                value = knotsY[0] - 
                    (knotsX[0] - x) * startSlope;
                if (value < minValue)
                {
                    return minValue;
                }
                if (value > maxValue)
                {
                    return maxValue;
                }
                return value;
            }

            if (x > knotsX[knotCount - 1])
            {
                value = knotsY[knotCount - 1] + 
                    (x - knotsX[knotCount - 1]) * endSlope;
                if (value < minValue)
                {
                    return minValue;
                }
                if (value > maxValue)
                {
                    return maxValue;
                }
                return value;
            }

            // low and high are 1-based knot indices with knotsX[low-1] <= x <= knotsX[high-1]
            // until they are adjacent. Example: knots 0,1,2,3 and x = 1.5 give middle 3, so high
            // becomes 3, then middle 2, so low becomes 2; the piece from knotsX[1] to knotsX[2] is
            // used.
            int low = 1;
            int high = knotCount;
            while (high - low > 1)
            {
                int middle = (high + low + 1) / 2;
                if (knotsX[middle - 1] > x)
                {
                    high = middle;
                }
                else
                {
                    low = middle;
                }
            }

            double h = knotsX[high - 1] - knotsX[low - 1];
            double a = (knotsX[high - 1] - x) / h;
            double b = (x - knotsX[low - 1]) / h;
            value = a * knotsY[low - 1] + b * knotsY[high - 1] + 
                ((a * a * a - a) * secondDerivatives[low - 1] + (b * b * b - b) * secondDerivatives[high - 1]) * 
                (h * h) / 6.0;
            if (value < minValue)
            {
                return minValue;
            }
            if (value > maxValue)
            {
                return maxValue;
            }
            return value;
        }

        /// <summary>
        /// Antiderivative of the left tail line that is zero at x = 0, i.e. the integral of
        /// knotsY[0] − (knotsX[0] − t)·startSlope from 0 to x.
        /// </summary>
        private double LeftTailIntegral(double x)
        {
            return x * (knotsY[0] - 
                (knotsX[0] - 0.5 * x) * startSlope);
        }

        /// <summary>
        /// Antiderivative, zero at x = 0, of the segment's cubic extended as a polynomial. The two
        /// linear terms carry the second-derivative correction, and the cubes of (knotsX[segment+1]
        /// − t) and (knotsX[segment] − t) are integrated in closed form; the shared factor x is
        /// applied last.
        /// </summary>
        private double SegmentIntegral(int segment, double x)
        {
            double h = knotsX[segment + 1] - knotsX[segment];
            double square = x * x;
            double cube = square * x;
            double result = (knotsY[segment] - h * h * secondDerivatives[segment] / 6.0) * 
                (knotsX[segment + 1] - 0.5 * x) / h;
            result += secondDerivatives[segment] / (6.0 * h) * 
                (knotsX[segment + 1] * knotsX[segment + 1] * knotsX[segment + 1] 
                - 1.5 * knotsX[segment + 1] * knotsX[segment + 1] * x + 
                knotsX[segment + 1] * square - 0.25 * cube);
            result -= (knotsY[segment + 1] - h * h * secondDerivatives[segment + 1] / 6.0) * 
                (knotsX[segment] - 0.5 * x) / h;
            result -= secondDerivatives[segment + 1] / (6.0 * h) * 
                (knotsX[segment] * knotsX[segment] * knotsX[segment] - 
                1.5 * knotsX[segment] * knotsX[segment] * x + knotsX[segment] * 
                square - 0.25 * cube);
            result *= x;
            return result;
        }

        /// <summary>
        /// Antiderivative, zero at x = 0, of the right tail line through the last knot with slope
        /// endSlope.
        /// </summary>
        private double RightTailIntegral(double x)
        {
            return x * (knotsY[knotCount - 1] + (0.5 * x - 
                knotsX[knotCount - 1]) * endSlope);
        }

        /// <summary>
        /// Sums the joining constants for knots 0 through lastSegment and computes any not yet
        /// cached. Constant k is the left-hand antiderivative minus the right-hand one at knot k.
        /// Adding the sum to the current piece's antiderivative therefore gives the signed integral
        /// of the curve from 0 to x.
        /// </summary>
        private double CumulativeIntegral(int lastSegment)
        {
            double sum = 0.0;
            int segment;
            for (segment = 0; segment <= lastSegment; segment++)
            {
                if (segment >= cachedSegments)
                {
                    if (segment == 0)
                    {
                        segmentIntegrals[segment] = LeftTailIntegral(knotsX[segment]) - SegmentIntegral(segment, knotsX[segment]);
                    }
                    else if (segment < knotCount - 1)
                    {
                        segmentIntegrals[segment] = SegmentIntegral(segment - 1, knotsX[segment]) - SegmentIntegral(segment, knotsX[segment]);
                    }
                    else
                    {
                        segmentIntegrals[segment] = SegmentIntegral(segment - 1, knotsX[segment]) - RightTailIntegral(knotsX[segment]);
                    }
                    // Entries are made in index order, so raising the count marks exactly this
                    // entry as done.
                    cachedSegments = segment + 1;
                }
                sum += segmentIntegrals[segment];
            }
            return sum;
        }

        /// <summary>
        /// For each ascending point, writes the signed integral from 0 to that point of the
        /// unclamped curve, tails included. The walk and preconditions match SampleAt.
        /// </summary>
        public void IntegrateAt(double[] points, ref double[] output)
        {
            if (knotCount == 0)
            {
                return;
            }
            // The offset array is created on a call that finds nothing cached. It has knotCount+1
            // entries, and indices up to knotCount-1 are used.
            if (cachedSegments == 0) 
            {
                segmentIntegrals = new double[knotCount + 1];
            }
            int n = 0;
            double x = points[n];
            while (x < knotsX[0] && n < points.Length)
            {
                output[n] = LeftTailIntegral(x);
                n++;
                if (n < points.Length)
                {
                    x = points[n];
                }
            }
            if (n >= points.Length)
            {
                return;
            }

            int segment = 0;
            while (segment + 1 < knotCount && knotsX[segment + 1] < x)
            {
                segment++;
            }

            while (segment + 1 < knotCount && n < points.Length)
            {
                output[n] = SegmentIntegral(segment, x) + CumulativeIntegral(segment);
                n++;
                if (n < points.Length) 
                {
                    x = points[n];
                }
                while (segment + 1 < knotCount && knotsX[segment + 1] < x) 
                {
                    segment++;
                }
            }

            while (n < points.Length)
            {
                output[n] = RightTailIntegral(x) + CumulativeIntegral(knotCount - 1);
                n++;
                if (n < points.Length) 
                {
                    x = points[n];
                }
            }
        }

        /// <summary>
        /// Writes the mean of the curve over each interval between consecutive edges: the
        /// difference of the running integrals divided by the interval width, then clamped.
        /// Example: integrals 0 and 6 over edges 0 and 2 give 3. Edges must ascend and be distinct.
        /// </summary>
        public void SlopesBetween(double[] edges, ref double[] output)
        {
            // If the lengths don't match, the method returns without writing to output.
            if (edges.Length != output.Length + 1)
            {
                return;
            }

            double[] integrals = new double[edges.Length];
            IntegrateAt(edges, ref integrals);
            int b;
            for (b = 0; b < output.Length; b++)
            {
                double slope = (integrals[b + 1] - integrals[b]) / (edges[b + 1] - edges[b]);
                if (slope < minValue)
                {
                    output[b] = minValue;
                }
                else
                    if (slope > maxValue)
                    {
                        output[b] = maxValue;
                    }
                    else
                    {
                        output[b] = slope;
                    }
            }
        }

        /// <summary>
        /// Builds 23 knots at x = 0..22 with y equal to i times a random non-negative integer, end
        /// slopes 0 and a lower limit of 0. Both passes cover the grid 0, 0.3, ..., 29.7, so points
        /// past 22 lie on the right tail, which is flat at y[22]. The second pass overwrites the
        /// values from the first.
        /// </summary>
        public static void RunRandomDemo()
        {
            double[] x = new double[23];
            double[] y = new double[23];
            Random random = new Random();
            int i;
            for (i = 0; i < 23; i++)
            {
                x[i] = i;
                // i becomes a double before the product, so the multiplication cannot overflow
                // int.
                y[i] = (double)i * random.Next();
            }

            double[] values = new double[100];
            CubicSpline spline = new CubicSpline(23, ref x, ref y, 
                0.0, 0.0, 0.0, 1E30);
            int k;
            for (k = 0; k < 100; k++)
            {
                values[k] = spline.Evaluate(0.3 * k);
            }
            CubicSpline sampler = new CubicSpline(23, ref x, ref y, 
                0.0, 0.0, 0.0, 1E30);
            sampler.SampleUniform(ref values, 0.0, 0.3, 100);
        }
    }
}
