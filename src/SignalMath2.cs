using System;
using System.Threading;

namespace Acoustics
{
    public class SignalMath2
    {
        private const double TableResolution = 5e-05;

        private static double tableRange = 0;
        private static int tableOffset = 0;
        private static int tableScale = 0;
        private static float[] cosineTable = null;
        private static float[] sineTable = null;
        private static volatile bool tablesReady = false;
        private static Mutex tableLock = new Mutex();

        /// <summary>
        /// add a complex value to a complex time-series element by element
        /// </summary>
        public static void Add(Complex[] values, Complex value)
        {
            Add(values, value, 0, values.Length);
        }

        /// <summary>
        /// add a complex value to a segment of a complex time-series element by element
        /// </summary>
        public static void Add(Complex[] values, Complex value, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] += value;
            }
        }

        /// <summary>
        /// add one complex time-series to another element by element
        /// </summary>
        public static void Add(Complex[] values, Complex[] other)
        {
            Add(values, other, 0, values.Length);
        }

        /// <summary>
        /// add one complex time-series to another element by element
        /// </summary>
        public static void Add(Complex[] values, Complex[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] += other[i];
            }
        }

        /// <summary>
        /// subtract one complex time-series from another element by element
        /// </summary>
        public static void Subtract(Complex[] values, Complex[] other)
        {
            Subtract(values, other, 0, values.Length);
        }

        /// <summary>
        /// subtract one complex time-series from another element by element
        /// </summary>
        public static void Subtract(Complex[] values, Complex[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] -= other[i];
            }
        }

        /// <summary>
        /// multiply a complex time-series by a complex value element by element
        /// </summary>
        public static void Multiply(Complex[] values, Complex value)
        {
            Multiply(values, value, 0, values.Length);
        }

        /// <summary>
        /// multiply a segment of a complex time-series by a complex value element by element
        /// </summary>
        public static void Multiply(Complex[] values, Complex value, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] = value * values[i];
            }
        }

        /// <summary>
        /// multiply one complex time-series by another element by element
        /// </summary>
        public static void Multiply(Complex[] values, Complex[] other)
        {
            Multiply(values, other, 0, values.Length);
        }

        /// <summary>
        /// multiply one complex time-series by another element by element
        /// </summary>
        public static void Multiply(Complex[] values, Complex[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] *= other[i];
            }
        }

        /// <summary>
        /// replace each element of a complex time-series by a complex value divided by it
        /// </summary>
        public static void Divide(Complex[] values, Complex numerator)
        {
            Divide(values, numerator, 0, values.Length);
        }

        /// <summary>
        /// replace each element of a segment of a complex time-series by a complex value divided by it
        /// </summary>
        public static void Divide(Complex[] values, Complex numerator, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                // Computes numerator/values[i], not values[i]/numerator.
                values[i] = numerator / values[i];
            }
        }

        /// <summary>
        /// divide one complex time-series by another element by element
        /// </summary>
        public static void Divide(Complex[] values, Complex[] other)
        {
            Divide(values, other, 0, values.Length);
        }

        /// <summary>
        /// divide one complex time-series by another element by element
        /// </summary>
        public static void Divide(Complex[] values, Complex[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] /= other[i];
            }
        }

        /// <summary>
        /// square every element of a complex time-series
        /// </summary>
        public static void Square(Complex[] values)
        {
            Square(values, 0, values.Length);
        }

        /// <summary>
        /// square every element of a segment of a complex time-series
        /// </summary>
        public static void Square(Complex[] values, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] *= values[i];
            }
        }

        /// <summary>
        /// compute the mean of a segment of a complex time-series
        /// </summary>
        public static Complex Mean(Complex[] values, int start, int count)
        {
            // An empty segment returns the default Complex value without dividing.
            Complex value = new Complex();
            if (count > 0)
            {
                for (int i = start; i < start + count; i++)
                {
                    value += values[i];
                }
                value /= count;
            }
            return value;
        }

        /// <summary>
        /// find the maximum element of a time-series
        /// </summary>
        public static double Max(double[] values)
        {
            int index;
            return FindMax(values, values.GetLowerBound(0), values.Length, out index);
        }

        public static double Max(double[] values, int start, int count)
        {
            int index;
            return FindMax(values, start, count, out index);
        }

        /// <summary>
        /// find the maximum element of a segment of a time-series and its index
        /// </summary>
        public static double FindMax(double[] values, int start, int count, out int index)
        {
            // An empty segment returns 0 with index 0, which cannot be told apart from a real zero
            // at the first element. Ties keep the first index found.
            double value = 0;
            index = 0;
            if (count > 0)
            {
                value = values[start];
                index = start;
                for (int j = start + 1; j < start + count; ++j)
                {
                    if (values[j] > value)
                    {
                        value = values[j];
                        index = j;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// find the minimum element of a time-series
        /// </summary>
        public static double Min(double[] values)
        {
            int index;
            return FindMin(values, values.GetLowerBound(0), values.Length, out index);
        }

        /// <summary>
        /// find the minimum element of a segment of a time-series
        /// </summary>
        public static double Min(double[] values, int start, int count)
        {
            int index;
            return FindMin(values, start, count, out index);
        }

        public static double FindMin(double[] values, int start, int count, out int index)
        {
            // An empty segment returns 0 with index 0. Ties keep the first index found.
            double value = 0;
            index = 0;
            if (count > 0)
            {
                value = values[start];
                index = start;
                for (int j = start + 1; j < start + count; ++j)
                {
                    if (values[j] < value)
                    {
                        value = values[j];
                        index = j;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// raise every entry of a vector to a given power
        /// </summary>
        public static void Power(double[] values, double exponent)
        {
            Power(values, exponent, 0, values.Length);
        }

        /// <summary>
        /// raise every entry of a vector to a given power
        /// </summary>
        public static void Power(double[] values, double exponent, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] = Math.Pow(values[i], exponent);
            }
        }

        /// <summary>
        /// make a deep copy of a vector
        /// </summary>
        public static double[] Clone(double[] values)
        {
            double[] value = new double[values.Length];
            // Arrays of 100 or more elements go through TransformFacade. Smaller ones are copied
            // in a plain loop.
            if (values.Length >= 100)
            {
                TransformFacade.Copy(values, value);
            }
            else
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    value[i] = values[i];
                }
            }
            return value;
        }

        /// <summary>
        /// add a scalar to a vector element by element
        /// </summary>
        public static void Add(double[] values, double value)
        {
            Add(values, value, 0, values.Length);
        }

        /// <summary>
        /// add a scalar to a vector element by element
        /// </summary>
        public static void Add(double[] values, double value, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] += value;
            }
        }

        /// <summary>
        /// add one double precision time-series to another element by element
        /// </summary>
        public static void Add(double[] values, double[] other)
        {
            Add(values, other, 0, values.Length);
        }

        /// <summary>
        /// add one double precision time-series to another element by element
        /// </summary>
        public static void Add(double[] values, double[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] += other[i];
            }
        }

        /// <summary>
        /// subtract one double precision time-series from another element by element
        /// </summary>
        public static void Subtract(double[] values, double[] other)
        {
            Subtract(values, other, 0, values.Length);
        }

        /// <summary>
        /// subtract one double precision time-series from another element by element
        /// </summary>
        public static void Subtract(double[] values, double[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] -= other[i];
            }
        }

        /// <summary>
        /// multiply a vector by a scalar element by element
        /// </summary>
        public static void Multiply(double[] values, double factor)
        {
            Multiply(values, factor, 0, values.Length);
        }

        /// <summary>
        /// multiply a vector by a scalar element by element
        /// </summary>
        public static void Multiply(double[] values, double factor, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] = factor * values[i];
            }
        }

        /// <summary>
        /// multiply one time-series by another element by element storing the result in a third
        /// do not assume third time-series is distinct from first two
        /// </summary>
        public static void Multiply(double[] first, double[] second, double[] result)
        {
            Multiply(first, second, first.GetLowerBound(0), first.Length, result);
        }

        /// <summary>
        /// multiply one time-series by another element by element storing the result in a third
        /// </summary>
        public static void Multiply(double[] first, double[] second, int start, int count, double[] result)
        {
            for (int i = start; i < start + count; ++i)
            {
                result[i] = first[i] * second[i];
            }
        }

        /// <summary>
        /// multiply time-series by another element by element
        /// </summary>
        public static void Multiply(double[] values, double[] other)
        {
            Multiply(values, other, 0, values.Length);
        }

        /// <summary>
        /// multiply time-series by another element by element
        /// </summary>
        public static void Multiply(double[] values, double[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] = values[i] * other[i];
            }
        }

        /// <summary>
        /// add one complex time-series, held as real and imaginary parts, to another
        /// </summary>
        public static void AccumulateTransformed(double[] real, double[] imag, double[] addReal, double[] addImag)
        {
            // At 100 elements or more, the sum is delegated to TransformFacade. Below that, each
            // part is summed in place and the add arrays must be at least as long as real.
            if (real.Length >= 100)
            {
                TransformFacade.Add(addReal, real);
                TransformFacade.Add(addImag, imag);
                return;
            }

            for (int i = 0; i < real.Length; ++i)
            {
                real[i] += addReal[i];
            }

            for (int i = 0; i < real.Length; ++i)
            {
                imag[i] += addImag[i];
            }
        }

        /// <summary>
        /// multiply the real and imaginary parts of a complex time-series by a scalar
        /// </summary>
        public static void ScaleInPlace(double[] real, double[] imag, double factor)
        {
            for (int i = 0; i < real.Length; ++i)
            {
                real[i] = factor * real[i];
            }

            for (int i = 0; i < imag.Length; ++i)
            {
                imag[i] = factor * imag[i];
            }
        }

        /// <summary>
        /// complex multiply a time-series by another in place: (real+i*imag) = (real+i*imag)*(otherReal+i*otherImag)
        /// </summary>
        public static void RotateComplex(double[] real, double[] imag, double[] otherReal, double[] otherImag)
        {
            for (int i = 0; i < real.Length; ++i)
            {
                double x = real[i];
                double y = imag[i];

                // x and y are saved first because each output needs both original parts. real must
                // not be written before imag has been computed.
                imag[i] = y * otherReal[i] + x * otherImag[i];
                real[i] = x * otherReal[i] - y * otherImag[i];
            }
        }

        /// <summary>
        /// complex divide a time-series held as real and imaginary parts by another, in place
        /// </summary>
        public static void DivideComplex(double[] real, double[] imag, double[] divisorReal, double[] divisorImag)
        {
            // These are copies, so the divisor arrays are never changed.
            double[] denom = Clone(divisorReal);
            double[] imagSquared = Clone(divisorImag);
            Square(denom);
            Square(imagSquared);
            Add(denom, imagSquared);

            double[] conjugate = Clone(divisorImag);
            Multiply(conjugate, -1.0);

            // Divides by multiplying by the conjugate and then dividing by |divisor|^2. For
            // example, (1+i)/(1+i): the conjugate product gives 2, and |d|^2 = 2, so the result is
            // 1. A zero divisor gives NaN or infinity, not an exception.
            RotateComplex(real, imag, divisorReal, conjugate);

            Divide(real, denom);
            Divide(imag, denom);
        }

        /// <summary>
        /// replace each element of a time-series by a scalar divided by it
        /// </summary>
        public static void Divide(double[] values, double numerator)
        {
            Divide(values, numerator, 0, values.Length);
        }

        /// <summary>
        /// replace each element of a segment of a time-series by a scalar divided by it
        /// </summary>
        public static void Divide(double[] values, double numerator, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                // Computes numerator/values[i], not values[i]/numerator.
                values[i] = numerator / values[i];
            }
        }

        /// <summary>
        /// divide time-series by another element by element
        /// </summary>
        public static void Divide(double[] values, double[] other)
        {
            Divide(values, other, 0, values.Length);
        }

        public static void Divide(double[] values, double[] other, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] /= other[i];
            }
        }

        /// <summary>
        /// componentwise square of a double precision vector
        /// </summary>
        public static void Square(double[] values)
        {
            Square(values, 0, values.Length);
        }

        /// <summary>
        /// componentwise square of a vector element by element
        /// </summary>
        public static void Square(double[] values, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                values[i] *= values[i];
            }
        }

        /// <summary>
        /// compute the mean of a segment of a time-series
        /// </summary>
        public static double Mean(double[] values, int start, int count)
        {
            double value = 0;
            // An empty segment returns 0 without dividing.
            if (count > 0)
            {
                for (int i = start; i < start + count; i++)
                {
                    value += values[i];
                }
                value /= count;
            }
            return value;
        }

        /// <summary>
        /// build the cosine and sine lookup tables once
        /// </summary>
        static void InitializeTables()
        {
            // The mutex makes sure only one thread builds the tables. The flag is checked again
            // inside the lock because another thread may have finished building while this one
            // waited.
            tableLock.WaitOne();
            try
            {
                if (!tablesReady)
                {
                    CosineTable.BuildTable(TableResolution, out cosineTable, out tableOffset, out tableScale, out tableRange);
                    // Both builders write the same offset, scale and range outputs, so the two
                    // tables must share one layout. The values from the sine build are the ones
                    // that remain.
                    SineTable.BuildTable(TableResolution, out sineTable, out tableOffset, out tableScale, out tableRange);
                    // Set last, and the field is volatile, so a thread that sees true without
                    // taking the lock also sees the finished tables.
                    tablesReady = true;
                }
            }
            finally
            {
                tableLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Turns a polar series into rectangular form in place: amplitude becomes
        /// amplitude*cos(phase) and phase becomes amplitude*sin(phase). The two arrays must be the
        /// same length.
        /// </summary>
        public static void ModulateByTables(double[] amplitude, double[] phase)
        {
            if (!tablesReady) InitializeTables();

            for (int i = 0; i < amplitude.Length; ++i)
            {
                int index;
                double thresh = 2.0 * Math.PI;
                double rin = 1.0 / (2.0 * Math.PI);
                double tmp = phase[i];
                // A phase outside the table range is first reduced by a whole number of turns to
                // within about pi of zero, so the index stays inside the table.
                if (tmp < -tableRange || tmp > tableRange)
                {
                    double x = tmp - Math.Round(tmp * rin) * thresh;
                    index = tableOffset + (int)Math.Round(x * tableScale);
                }
                else
                {
                    index = tableOffset + (int)Math.Round(tmp * tableScale);
                }

                // Phase is overwritten first, so the sine term has to use amplitude before
                // amplitude is itself overwritten on the next line.
                phase[i] = amplitude[i] * sineTable[index];
                amplitude[i] = amplitude[i] * cosineTable[index];
            }
        }

        /// <summary>
        /// rotate a complex time-series by the phase 2*pi*factor*axis using the lookup tables
        /// </summary>
        public static void ApplyDispersion(double[] imag, double[] real, double[] axis, double factor)
        {
            if (!tablesReady) InitializeTables();

            int index;
            int nt = 0;
            // jump is the axis value where the phase 2*pi*|factor|*axis reaches the edge of the
            // table. Below it, the phase indexes the table directly, with no reduction.
            double jump = tableRange / (2.0 * Math.PI * Math.Abs(factor));
            double stepsPerAxisUnit = 2.0 * Math.PI * factor * tableScale;
            // The loop relies on axis being ascending. Once one sample passes jump, every later
            // sample takes the reducing branch. The bound of Length-1 leaves at least the last
            // sample for the second loop.
            for (; axis[nt] < jump && nt < imag.Length - 1; ++nt)
            {
                index = tableOffset + (int)Math.Round(stepsPerAxisUnit * axis[nt]);

                double c = cosineTable[index];
                double s = sineTable[index];
                double t1 = real[nt];
                double t2 = imag[nt];
                // Uses both old values, so the real part is computed from saved copies before imag
                // is overwritten.
                real[nt] = t1 * c + t2 * s;
                imag[nt] = t2 * c - t1 * s;
            }

            double stepsPerCycle = 2.0 * Math.PI * tableScale;
            for (; nt < imag.Length; ++nt)
            {
                double cycles = axis[nt] * factor;
                // Taking off the nearest whole cycle leaves a fraction in [-0.5, 0.5]. For
                // example, 3.7 cycles becomes -0.3, which is the same rotation within the table
                // range.
                index = tableOffset + (int)Math.Round(stepsPerCycle * (cycles - Math.Round(cycles)));

                double c = cosineTable[index];
                double s = sineTable[index];
                double t1 = real[nt];
                double t2 = imag[nt];
                real[nt] = t1 * c + t2 * s;
                imag[nt] = t2 * c - t1 * s;
            }
        }

        /// <summary>
        /// Fills an amplitude series in [0,1) and a phase series in [-3*pi, 3*pi), so phases
        /// outside one turn are included, then converts copies to rectangular form.
        /// </summary>
        public static void SelfTest()
        {
            int ndim = 20;
            double[] a1 = new double[ndim];
            double[] a2 = new double[ndim];
            Random rand = new Random();
            for (int i = 0; i < ndim; ++i)
            {
                a1[i] = rand.NextDouble();
                a2[i] = rand.NextDouble() * 6.0 * Math.PI - 3.0 * Math.PI;
            }
            double[] y1 = Clone(a1);
            double[] y2 = Clone(a2);
            SignalMath.PolarToRectangularInPlace(y1, y2);
        }

        private SignalMath2()
        {

        }

        public static void UnwrapPhase(double[] phase)
        {
            // Assumes at least one element; an empty array throws here. Each step keeps the
            // wrapped difference from the raw input (lastp holds the unmodified previous sample)
            // and adds it to the already unwrapped previous value, so offsets of 2*pi accumulate
            // along the series.
            double lastp = phase[0];
            for (int i = 1; i < phase.Length; i++)
            {
                double delta = phase[i] - lastp;
                double orig = phase[i] - phase[i - 1];
                lastp = phase[i];
                // Only a raw jump larger than pi is corrected, by exactly one turn of 2*pi. A jump
                // from 3.0 to -3.0 (delta -6.0) becomes +0.283, so the output continues at 3.283
                // instead of falling back.
                if (Math.Abs(orig) > 3.14159265358979)
                {
                    if (delta > 3.1415926535898)
                        phase[i] = phase[i - 1] + delta - 2.0 * Math.PI;
                    else if (delta < -3.14159265358979)
                        phase[i] = phase[i - 1] + delta + 2.0 * Math.PI;
                    else
                        phase[i] = phase[i - 1] + delta;
                }
                else
                    phase[i] = phase[i - 1] + orig;
            }
        }

        public enum IntegrationMode
        {
            Raw = 0,
            Normalized,
            Trapezoid,
        }

        /// <summary>
        /// integrate a sampled time-series between two times
        /// </summary>
        public static double Integrate(double[] values, double interval, double start
            , double end, SignalMath2.IntegrationMode mode, out bool truncated)
        {
            double value = 0;
            double width = 0;
            double right = 0;
            double tsum = 0;
            truncated = false;

            int tn = values.Length;
            // n1 and n2 are the sample indices at or below start and end, and fn1 and fn2 are the
            // exact fractional positions. With interval 0.5 and start 1.25, n1 is 2 and fn1 is
            // 2.5. Both indices are clamped to the last sample.
            int n1 = (int)Math.Floor(start / interval);
            if (n1 > tn - 1)
            {
                n1 = tn - 1;
            }
            double fn1 = start / interval;
            int n2 = (int)Math.Floor(end / interval);
            if (n2 > tn - 1)
            {
                n2 = tn - 1;
                // Truncation is reported only when the end is clamped and the start still lies
                // inside the series.
                if (n1 < tn - 1)
                {
                    truncated = true;
                }
            }
            double fn2 = end / interval;
            int nn = n2 - n1;


            // compute integral

            if (nn > 0)
            {
                switch (mode)
                {
                    case IntegrationMode.Raw:
                        // Raw mode returns the largest sample in (n1, n2], not a sum.
                        value = Max(values, n1 + 1, nn);
                        break;
                    case IntegrationMode.Normalized:
                    case IntegrationMode.Trapezoid:
                        value = 0.0;
                        tsum = 0.0;

                        // trap. in middle
                        if (nn > 2)
                        {
                            // Interior samples n1+2 to n2-1 each get full weight, and the two
                            // inner ends n1+1 and n2 get half weight, which is the trapezoid rule
                            // over whole intervals.
                            value = Mean(values, n1 + 2, nn - 2) * (nn - 2);
                            tsum = nn - 2;
                        }

                        if (nn > 1)
                        {
                            value += 0.50 * values[n1 + 1];
                            value += 0.50 * values[n2];
                            tsum += 1;
                        }

                        // piece at leftend
                        width = (n1 + 1) - fn1;
                        right = width * (values[n1] - values[n1 + 1]);
                        right += values[n1 + 1];
                        value += width * 0.5 * (right + values[n1 + 1]);
                        tsum += width;

                        // piece at rightend
                        width = fn2 - n2; // new right end
                        // When n2 is the last sample there is no next point to interpolate to, so
                        // the last value is added unweighted.
                        if (n2 < tn - 1)
                        {
                            // same extrapolation/interpolate as before
                            right = width * (values[n2 + 1] - values[n2]);
                            right += values[n2];
                            right = width * 0.50 * (right + values[n2]);
                        }
                        else
                        {
                            right = values[n2];
                        }

                        value += right;
                        tsum += width;

                        // normalize
                        if (mode == SignalMath2.IntegrationMode.Normalized)
                        {
                            // Normalized divides by the total width in samples, which gives a mean
                            // value instead of an area in sample units. The result is not scaled
                            // by interval in either mode.
                            value /= tsum;
                        }
                        break;
                }
            }
            else if (nn == 0)
            {
                // When start and end fall in the same interval at either end of the series, the
                // result is zero.
                if (n1 == 0)
                {
                    value = 0;
                }
                else if (n1 == tn - 1)
                {
                    value = 0;
                }
                else
                {
                    switch (mode)
                    {
                        case IntegrationMode.Raw:
                            value = values[n1];
                            break;
                        case IntegrationMode.Normalized:
                        case IntegrationMode.Trapezoid:
                            value = 0;
                            tsum = 0;

                            // piece from n1 to fn2
                            width = fn2 - n1;
                            right = width * (values[n1 + 1] - values[n1]);
                            right += values[n1];
                            value += width * 0.5 * (right + values[n1]);

                            // piece from n1 to fn1
                            width = fn1 - n1;
                            right = width * (values[n1 + 1] - values[n1]);
                            right += values[n1];
                            value -= width * 0.5 * (right + values[n1]);

                            // If start equals end, tsum is zero and Normalized mode divides by
                            // zero.
                            tsum = fn2 - fn1;
                            if (mode == SignalMath2.IntegrationMode.Normalized)
                            {
                                value /= tsum;
                            }
                            break;
                    }
                }
            }
            else if (nn < 0)
            {
                // An end before the start gives zero.
                value = 0;
            }
            return value;
        }
    }

    /// <summary>
    /// Three doubles, written and read in index order 0, 1, 2. Serialize and Deserialize must keep
    /// the same order.
    /// </summary>
    public class Vector3 : IDeserializer, ISerializer
    {
        readonly private double[] components = new double[3];

        public Vector3()
        {
        }

        /// <summary>
        /// Copies the first three entries. values needs at least three elements.
        /// </summary>
        public Vector3(double[] values)
        {
            this.components[0] = values[0];
            this.components[1] = values[1];
            this.components[2] = values[2];
        }

        public Vector3(double x, double y, double z)
        {
            this.components[0] = x;
            this.components[1] = y;
            this.components[2] = z;
        }

        public Vector3 Clone()
        {
            return new Vector3(this.components);
        }

        [System.Runtime.CompilerServices.IndexerName("Component")]
        public double this[int iIndex]
        {
            get
            {
                return this.components[iIndex];
            }
            set
            {
                this.components[iIndex] = value;
            }
        }

        public void Set(double x, double y, double z)
        {
            this.components[0] = x;
            this.components[1] = y;
            this.components[2] = z;
        }

        public double[] ToArray()
        {
            return new double[] { this.components[0], this.components[1], this.components[2] };
        }

        /// <summary>
        /// Returns the internal array itself, so writes to it change this vector. ToArray returns a
        /// separate copy.
        /// </summary>
        public double[] AsArray()
        {
            return this.components;
        }

        public int Deserialize(IDataReader reader)
        {
            this.components[0] = reader.ReadDouble();
            this.components[1] = reader.ReadDouble();
            this.components[2] = reader.ReadDouble();
            // Always returns 0 once the three reads succeed.
            return 0;
        }

        public void Serialize(IDataWriter writer)
        {
            writer.WriteDouble(this.components[0]);
            writer.WriteDouble(this.components[1]);
            writer.WriteDouble(this.components[2]);
        }
    }
}
