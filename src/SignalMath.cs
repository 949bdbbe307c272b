using System;
using System.Collections.Generic;

namespace Acoustics
{
    public class SignalMath
    {
        /// <summary>
        /// converts db to linear
        /// </summary>
        /// <param name="db">number in dB</param>
        /// <returns>linear number</returns>
        public static double DbToAmplitude(double db) { return Math.Pow(10.0, db * 0.05); }
        /// <summary>
        /// converts db to linear
        /// </summary>
        /// <param name="db">array of numbers in dB, converted in place</param>
        public static void DbToAmplitude(double[] db) { TransformFacade.ApplyGain(0.05 * Math.Log(10.0), db); TransformFacade.Exp(db); }
        /// <summary>
        /// converts db to linear power
        /// </summary>
        /// <param name="db">number in dB</param>
        /// <returns>linear number</returns>
        public static double PowerDbToRatio(double db) { return Math.Pow(10.0, db * 0.1); }
        /// <summary>
        /// converts db to linear power
        /// </summary>
        /// <param name="db">array of numbers in dB, converted in place</param>
        public static void PowerDbToRatio(double[] db) { TransformFacade.ApplyGain(0.1 * Math.Log(10.0), db); TransformFacade.Exp(db); }
        /// <summary>
        /// linear amplitude to DB
        /// </summary>
        /// <param name="lin">linear amplitude value</param>
        /// <returns>amplitude in decibels</returns>
        public static double AmplitudeToDb(double lin) { return 20.0 * Math.Log10(lin); }
        /// <summary>
        /// linear amplitude to DB
        /// </summary>
        /// <param name="lin">array of linear amplitude values, converted in place</param>
        public static void AmplitudeToDb(double[] lin) { TransformFacade.Log(lin); TransformFacade.ApplyGain(20.0 / Math.Log(10.0), lin); }
        /// <summary>
        /// linear power to DB
        /// </summary>
        /// <param name="lin">linear power value</param>
        /// <returns>power in decibels</returns>
        public static double PowerToDb(double lin) { return 10.0 * Math.Log10(lin); }
        /// <summary>
        /// linear power to DB
        /// </summary>
        /// <param name="lin">array of linear power values, converted in place</param>
        public static void PowerToDb(double[] lin) { TransformFacade.Log(lin); TransformFacade.ApplyGain(10.0 / Math.Log(10.0), lin); }
        /// <summary>
        /// linear power to linear amplitude
        /// </summary>
        /// <param name="linPow">linear power value</param>
        /// <returns>linear amplitude</returns>
        public static double SquareRoot(double linPow) { return Math.Sqrt(linPow); }
        /// <summary>
        /// linear power to linear amplitude
        /// </summary>
        /// <param name="linPow">array</param>
        public static void SquareRoot(double[] linPow) { TransformFacade.Sqrt(linPow); }
        /// <summary>
        /// linear amplitude to linear power
        /// </summary>
        /// <param name="lin">linear amplitude value</param>
        /// <returns>linear power</returns>
        public static double Square(double lin) { return lin * lin; }
        /// <summary>
        /// linear amplitude to linear power
        /// </summary>
        /// <param name="lin">array</param>
        public static void Square(double[] lin) { TransformFacade.Square(lin); }
        // ------------------------------
        public static void DbPolarToRectangular(double db, double phase, out double re, out double im)
        {
            // 0 dB gives amplitude 1, and 20 dB gives 10, since the factor 0.05 is 1/20.
            double amp; amp = DbToAmplitude(db);
            re = amp * Math.Cos(phase);
            im = amp * Math.Sin(phase);
        }
        public static void DbPolarToRectangular(double[] db, double[] phase, out double[] re, out double[] im)
        {
            // Works on a copy, so the caller's dB array is left unchanged.
            double[] gain; gain = SignalMath2.Clone(db); DbToAmplitude(gain);
            TransformFacade.PolarToCartesian(gain, phase, out re, out im);
        }
        /// <summary>
        /// Overwrites db in place, first with linear amplitudes and then with the values from
        /// ModulateByTables.
        /// </summary>
        public static void DbPolarToRectangularInPlace(double[] db, double[] phase) { DbToAmplitude(db); SignalMath2.ModulateByTables(db, phase); }
        public static void PowerPolarToRectangular(double power, double phase, out double re, out double im)
        {
            // Power 4 gives amplitude 2, so re = 2cos(phase) and im = 2sin(phase).
            double amp; amp = SquareRoot(power);
            re = amp * Math.Cos(phase);
            im = amp * Math.Sin(phase);
        }
        public static void PowerPolarToRectangular(double[] power, double[] phase, out double[] re, out double[] im)
        {
            // Works on a copy, so the caller's power array is left unchanged.
            double[] gain; gain = SignalMath2.Clone(power); SquareRoot(gain);
            TransformFacade.PolarToCartesian(gain, phase, out re, out im);
        }
        /// <summary>
        /// Overwrites power in place.
        /// </summary>
        public static void PowerPolarToRectangularInPlace(double[] power, double[] phase) { SquareRoot(power); SignalMath2.ModulateByTables(power, phase); }
        public static void PolarToRectangular(double amp, double phase, out double re, out double im)
        {
            re = amp * Math.Cos(phase);
            im = amp * Math.Sin(phase);
        }
        public static void PolarToRectangular(double[] amp, double[] phase, out double[] re, out double[] im)
        { TransformFacade.PolarToCartesian(amp, phase, out re, out im); }
        public static void PolarToRectangularInPlace(double[] amp, double[] phase) { SignalMath2.ModulateByTables(amp, phase); }
        // ------------------------------
        /// <summary>
        /// Real and imaginary components to db
        /// </summary>
        /// <param name="re">real component of linear amplitude</param>
        /// <param name="im">imaginary component of linear amplitude</param>
        /// <returns>amplitude in decibels</returns>
        public static double ComplexPowerDb(double re, double im) { return PowerToDb(re * re + im * im); }
        /// <summary>
        /// Real and imaginary components to linear power
        /// </summary>
        /// <param name="re">real component of linear amplitude</param>
        /// <param name="im">imaginary component of linear amplitude</param>
        /// <returns>power</returns>
        public static double ComplexPower(double re, double im) { return re * re + im * im; }
        /// <summary>
        /// Real and imaginary components to linear amplitude
        /// </summary>
        /// <param name="re">real component of linear amplitude</param>
        /// <param name="im">imaginary component of linear amplitude</param>
        /// <returns>linear amplitude</returns>
        public static double ComplexMagnitude(double re, double im) { return Math.Sqrt(re * re + im * im); }
        /// <summary>
        /// angle of a complex phasor
        /// </summary>
        /// <param name="real">real component of complex phasor</param>
        /// <param name="imag">imag component of complex phasor</param>
        /// <returns>angle in radians</returns>
        public static double Phase(double real, double imag)
        {
            // On the imaginary axis the angle is a right angle, so the division by zero in the
            // general branch is never reached. The origin (0, 0) returns +PI/2.
            if (real == 0.0)
            {
                if (imag < 0.0) { return -Math.PI / 2.0; }
                else { return Math.PI / 2.0; }
            }
            else if (imag == 0.0)
            {
                // On the real axis the negative side maps to +PI, not -PI.
                if (real < 0.0) { return Math.PI; }
                else { return 0.0; }
            }
            else
            {
                // Atan alone covers only -PI/2 to PI/2. The left half-plane is shifted by PI
                // toward the sign of imag, so the result lies in (-PI, PI]. For example, (-1, 1)
                // gives PI - PI/4 = 3PI/4.
                if (real > 0.0) { return Math.Atan(imag / real); }
                else if (imag > 0.0) { return Math.PI + Math.Atan(imag / real); }
                else { return -Math.PI + Math.Atan(imag / real); }
            }
        }
        /// <summary>
        /// Real and imaginary components to db
        /// </summary>
        /// <param name="re">array of real components</param>
        /// <param name="im">array of imaginary components</param>
        /// <param name="amp">receives the amplitudes in decibels</param>
        /// <param name="phase">receives the second result array</param>
        public static void RectangularToPolarDb(double[] re, double[] im, double[] amp, double[] phase)
        {
            // CartesianToPolar fills amp before the in-place dB conversion, so the order of these
            // two calls matters.
            TransformFacade.CartesianToPolar(re, im, amp, phase);
            AmplitudeToDb(amp);
        }
        /// <summary>
        /// Real and imaginary components to linear power
        /// </summary>
        /// <param name="re">array of real components</param>
        /// <param name="im">array of imaginary components</param>
        /// <param name="power">receives the power values</param>
        /// <param name="phase">receives the second result array</param>
        public static void RectangularToPolarPower(double[] re, double[] im, double[] power, double[] phase)
        {
            // CartesianToPolar fills power before Square runs on it in place.
            TransformFacade.CartesianToPolar(re, im, power, phase);
            Square(power);
        }
        /// <summary>
        /// Real and imaginary components to linear amplitude
        /// </summary>
        /// <param name="re">array of real components</param>
        /// <param name="im">array of imaginary components</param>
        /// <param name="amp">receives the amplitudes</param>
        /// <param name="phase">receives the second result array</param>
        public static void RectangularToPolar(double[] re, double[] im, double[] amp, double[] phase)
        { TransformFacade.CartesianToPolar(re, im, amp, phase); }
        // ------------------------------
        /// <summary>
        /// maps values on one frequency grid onto another, averaging over the width of each new band
        /// </summary>
        /// <param name="grid">frequency grid of the values</param>
        /// <param name="values">values on the source grid</param>
        /// <param name="newGrid">frequency grid of the result</param>
        /// <param name="bandwidth">width of each new band in octaves</param>
        /// <param name="result">band values in decibels</param>
        public static void FitSpectrum(SpectrumGrid grid, double[] values, SpectrumGrid newGrid, double bandwidth, out double[] result)
        {
            // Spline knots are the octave positions of the source bands, one per band.
            double[] octaves = new double[grid.BandCount];
            for (int ii = 0; ii < grid.BandCount; ii++) { octaves[ii] = grid.PositionToOctave(ii); }
            // End slopes come from the first and last pairs of values, scaled by grid.BandsPerOctave. At
            // least two source bands are required, or the index -2 or 1 is out of range.
            double preSlope = (values[1] - values[0]) * grid.BandsPerOctave;
            double postSlope = (values[grid.BandCount - 1] - values[grid.BandCount - 2]) * grid.BandsPerOctave;
            // Arguments -200 and 200 are passed to the spline as bounds.
            CubicSpline spline = new CubicSpline(grid.BandCount, ref octaves, ref values, preSlope, postSlope, -200.0, 200.0);
            // ScaledSplineMap wraps the spline, and its integrals are averaged per band below.
            ScaledSplineMap magCalc = new ScaledSplineMap(spline, 10.0, 1.0 / 10.0, 1.0E-3, 2.0);
            double[] frequencies;
            frequencies = grid.GetCurve();
            result = new double[newGrid.BandCount];
            for (int ii = 0; ii < newGrid.BandCount; ii++)
            {
                // Each new band spans bandwidth/2 octaves on either side of its centre. For
                // example, with bandwidth 1 the band covers centre -0.5 to +0.5 octaves before
                // conversion to frequency.
                double magStart = OctaveScale.OctaveToFrequency(newGrid.PositionToOctave(ii) - 0.5 * bandwidth);
                double magEnd = OctaveScale.OctaveToFrequency(newGrid.PositionToOctave(ii) + 0.5 * bandwidth);
                result[ii] = Integrator.IntegrateAverage(magCalc, frequencies, magStart, magEnd);
            }
            // The averages are treated as power, so 10*log10 is applied.
            PowerToDb(result);
        }
        /// <summary>
        /// Same spline set-up as FitSpectrum, but the band edges come from newGrid's extended curve
        /// instead of a fixed octave bandwidth.
        /// </summary>
        public static void FitCurve(SpectrumGrid grid, double[] values, SpectrumGrid newGrid, out double[] result)
        {
            double[] octaves = new double[grid.BandCount];
            for (int ii = 0; ii < grid.BandCount; ii++) { octaves[ii] = grid.PositionToOctave(ii); }
            double preSlope = (values[1] - values[0]) * grid.BandsPerOctave;
            double postSlope = (values[grid.BandCount - 1] - values[grid.BandCount - 2]) * grid.BandsPerOctave;
            CubicSpline spline = new CubicSpline(grid.BandCount, ref octaves, ref values, preSlope, postSlope, -200.0, 200.0);
            ScaledSplineMap magCalc = new ScaledSplineMap(spline, 10.0, 1.0 / 10.0, 1.0E-3, 2.0);
            double[] newFreq = newGrid.GetExtendedCurve();
            double[] frequencies;
            frequencies = grid.GetCurve();
            result = new double[newGrid.BandCount];
            // ComputeMeans writes one value per new band into result.
            Integrator.ComputeMeans(magCalc, frequencies, newFreq, result);
            PowerToDb(result);
        }
        public static void ResampleNearest(SpectrumGrid grid, double[] values, SpectrumGrid newGrid, out double[] result)
        {
            result = new double[newGrid.BandCount];
            int i;
            for (i = 0; i < newGrid.BandCount; i++)
            {
                // Gives the position of new band i on the source grid, rounded to the nearest
                // source index.
                int index = (int)Math.Round(newGrid.RelativeFrequency(i, grid));
                // if index is between samples grab nearest integer value (round)
                int iloVal;
                // Positions outside the source range are clamped to the first or last value, so
                // the result is never out of bounds.
                if (index <= 0) { iloVal = 0; } else if (index > values.Length - 1) { iloVal = values.Length - 1; } else { iloVal = index; }
                result[i] = values[iloVal];
            } // end loop over all sampling points
        }
        /// <summary>
        /// Local test method
        /// </summary>
        public static void RunDemo()
        {
            // The results of this demo are not checked or returned.
            double[] amplitudes = { 1.0, -2.0, 3.0, 6.0, 12.0 };
            double[] locations = { 1.0, 4.0, 9.0, 36.0, 144.0 };
            double[] dummy = new double[amplitudes.Length];
            amplitudes.CopyTo(dummy, 0);
            Square(dummy);
            double[] loc = new double[locations.Length];
            locations.CopyTo(loc, 0);
            SquareRoot(loc);
        }
    }
}
