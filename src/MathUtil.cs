using System;

namespace Acoustics
{
    /// <summary>
    /// math helper functions with range checks
    /// </summary>
    public class MathUtil
    {
        /// <summary>
        /// PUBLIC
        /// </summary>
        public const double RadToDeg = 57.295779513082323;

        /// <summary>
        /// PUBLIC
        /// </summary>
        public const double RadiansToDegrees = 57.295779513082323;
        /// <summary>
        /// PUBLIC
        /// </summary>
        public const double DegToRad = 0.017453292519943295;
        /// <summary>
        /// PUBLIC
        /// </summary>
        public const double DegreesToRadians = 0.017453292519943295;
        // -------------------------------------PUBLIC ZONE-------------------------------------

        /// <summary>
        /// constructor, containing all static methods
        /// </summary>
        private MathUtil()
        { }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="x"></param>
        public static double SafeAsin(double x)
        {
            // Inputs outside [-1, 1] would make Math.Asin return NaN; clamping them gives -pi/2 or
            // pi/2 instead. NaN input fails both tests and still returns NaN.
            if (x < -1.0)
            {
                return Math.Asin(-1.0);
            }

            if (x > 1.0)
            {
                return Math.Asin(1.0);
            }

            return Math.Asin(x);
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="x"></param>
        public static double SafeAcos(double x)
        {
            // Same clamping as SafeAsin, so out-of-range input gives pi or 0 rather than NaN.
            if (x < -1.0)
            {
                return Math.Acos(-1.0);
            }

            if (x > 1.0)
            {
                return Math.Acos(1.0);
            }

            return Math.Acos(x);
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static double WrapAngle(double x, double y)
        {
            // Values strictly inside (-y, y) are returned untouched, which avoids rounding error
            // on the common case. The arithmetic below assumes y is positive.
            if (x < y && x > -y)
            {
                return x;
            }
            // The result lands in [-y, y). Example: x = 4, y = pi gives dTemp = 0.6366,
            // floor(1.1366) = 1, and a result of 2pi * (0.6366 - 1) = -2.283.
            double dTemp = x / (2.0 * y);
            return 2.0 * y * (dTemp - Math.Floor(dTemp + 0.5));
        }

        /// <summary>
        /// converts a double into a float with min/max checking
        /// </summary>
        /// <param name="dVal"></param>
        public static float ClampToFloat(double dVal)
        {
            // Values beyond the float range saturate to the float limits instead of becoming
            // infinity in the cast. NaN passes both tests and stays NaN.
            if (dVal < float.MinValue)
            {
                return float.MinValue;
            }

            if (dVal > float.MaxValue)
            {
                return float.MaxValue;
            }
            return (float)dVal;
        }

        /// <summary>
        /// PUBLIC
        /// updates xmin and xmax
        /// </summary>
        /// <param name="x"></param>
        /// <param name="xmin"></param>
        /// <param name="xmax"></param>
        public static void UpdateMinMax(double x, ref double xmin, ref double xmax)
        {
            // Both checks always run, so when xmin and xmax start equal a single value can move
            // either one.
            if (x < xmin)
            {
                xmin = x;
            }
            if (x > xmax)
            {
                xmax = x;
            }
        }

        /// <summary>
        /// PUBLIC
        ///  limits a number x so it is not bigger than maximum, and not smaller than minimum
        /// </summary>
        /// <param name="x">number to limit</param>
        /// <param name="min">minimum number limit</param>
        /// <param name="max">maximum number limit</param>
        /// <returns>the limited result</returns>
        public static double Clamp(double x, double min, double max)
        {
            // The min test comes first, so if min is greater than max the result is min for small
            // x.
            if (x < min)
            {
                return min;
            }
            if (x > max)
            {
                return max;
            }
            return x;
        }

        /// <summary>
        /// PUBLIC
        /// limits a number x so it is not bigger than maximum, and not smaller than minimum
        /// </summary>
        /// <param name="x">number to limit</param>
        /// <param name="min">minimum number limit</param>
        /// <param name="max">maximum number limit</param>
        /// <returns>the limited result</returns>
        public static int ClampInt(int x, int min, int max)
        {
            // Same order of checks as Clamp: when min exceeds max, the min test wins for small x.
            if (x < min)
            {
                return min;
            }
            if (x > max)
            {
                return max;
            }
            return x;
        }

        /// <summary>
        /// PUBLIC
        /// required for dense big factorials which become doubles
        /// </summary>
        /// <param name="x"></param>
        public static double Factorial(int x)
        {
            // A value of zero or less skips the loop and returns 1. Results above 170! exceed the
            // double range and become positive infinity.
            double dRet = 1.0;
            for (int i = 1; i <= x; i++)
            {
                dRet *= i;
            }
            return dRet;
        }
    }
}
