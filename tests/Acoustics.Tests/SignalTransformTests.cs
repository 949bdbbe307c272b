/*
 * Tests FourierSignal transforms through TransformFacade against a direct DFT, then the signal's
 * error codes, cloning and serialization, then the conversion and arithmetic helpers in
 * SignalMath, SignalMath2 and Complex. Each test builds small inputs whose expected results are
 * computed inline, often by the plain formula the helper should match. Scalars are compared at a
 * fixed precision and arrays through the Tol comparer. Serialization tests write records into a
 * BinaryBuffer and check both the return code and where the read position ends, because a reader
 * has to stop at the record's end even when it rejects the record.
 */
using System;
using Xunit;

namespace Acoustics.Tests;

public class SignalTransformTests
{
    /// <summary>
    /// Deterministic real series mixing a sine, a linear ramp and a period-3 step pattern.
    /// </summary>
    private static double[] Samples(int n)
    {
        double[] x = new double[n];
        for (int i = 0; i < n; i++) x[i] = Math.Sin(0.7 * i + 0.3) + 0.25 * i - 0.5 * (i % 3);
        return x;
    }

    // Time samples -> one-sided spectrum -> back,
    // through the facade as FilterDesigner does it: 8 takes the FFT path, 6 and 7 the direct one.
    [Theory]
    [InlineData(8)]
    [InlineData(16)]
    [InlineData(6)]
    [InlineData(7)]
    public void ForwardThenInverseGivesDftAndTheSamplesBack(int n)
    {
        double[] x = Samples(n);
        // The second argument, false, goes with the e^(-j...) DFT checked below; the last flag is
        // set for even n. The 6- and 7-sample cases both yield 4 bins, so this flag is what tells
        // their lengths apart on the way back.
        var signal = new FourierSignal(FourierSignal.SignalDomain.Time, false, x, null, n % 2 == 0);
        signal.SamplingRate = 44100.0;
        FourierSignal spectrum, back;
        string error = "";
        // Returns 0 on success, or -1 with a message in error.
        Assert.Equal(0, signal.ForwardTransform(new TransformFacade(), out spectrum, ref error));
        double[] re, im;
        bool even;
        spectrum.GetData(out re, out im, out even);
        // One-sided spectrum of n/2+1 bins: 8 gives 5, 16 gives 9, and 6 and 7 both give 4.
        Assert.Equal(n / 2 + 1, re.Length);
        Assert.Equal(44100.0, spectrum.SamplingRate);
        Assert.Equal(FourierSignal.SignalDomain.Frequency, spectrum.Domain);
        for (int k = 0; k < re.Length; k++)
        {
            // Direct DFT with exponent -2*pi*j*k/n and no 1/n factor, so the forward transform is
            // expected to be unscaled.
            double a = 0, b = 0;
            for (int j = 0; j < n; j++)
            {
                a += x[j] * Math.Cos(2 * Math.PI * j * k / n);
                b -= x[j] * Math.Sin(2 * Math.PI * j * k / n);
            }
            Assert.Equal(a, re[k], 9);
            Assert.Equal(b, im[k], 9);
        }
        // Since the forward pass is unscaled and the samples come back unchanged, the inverse must
        // carry the 1/n scaling.
        Assert.Equal(0, spectrum.InverseTransform(new TransformFacade(), out back, ref error));
        double[] y, yi;
        back.GetData(out y, out yi);
        Assert.Equal(FourierSignal.SignalDomain.Time, back.Domain);
        // A real series comes back, with no imaginary array.
        Assert.Null(yi);
        Assert.Equal(n, y.Length);
        for (int j = 0; j < n; j++) Assert.Equal(x[j], y[j], 9);
    }

    [Fact]
    public void TransformsRefuseTheWrongDomainAndReportAnalyzerFailures()
    {
        FourierSignal result;
        string error = "";
        var freq = new FourierSignal(FourierSignal.SignalDomain.Frequency, false, new double[] { 1, 2 }, new double[] { 0, 0 }, true);
        // Forward on a frequency-domain signal fails with -1, a null result and a fixed message.
        Assert.Equal(-1, freq.ForwardTransform(new TransformFacade(), out result, ref error));
        Assert.Null(result);
        Assert.Equal("Trying to Fourier-transform a frequency response!", error);
        var time = new FourierSignal(FourierSignal.SignalDomain.Time, false, new double[] { 1, 2 }, null, true);
        Assert.Equal(-1, time.InverseTransform(new TransformFacade(), out result, ref error));
        Assert.Equal("Trying to inverse Fourier-transform a time response!", error);
        // The default object, a one-sample unit impulse, has a flat spectrum.
        Assert.Equal(0, new FourierSignal().ForwardTransform(new TransformFacade(), out result, ref error));
        // The unit impulse's spectrum is 1 with a zero imaginary part.
        Assert.Equal(FourierSignal.SignalDomain.Frequency, result.Domain);
        result.GetData(out double[] re, out double[] im);
        Assert.Equal(new double[] { 1 }, re);
        Assert.Equal(new double[] { 0 }, im);
        // Missing samples cannot go through the transform: the exception becomes -1 and a message.
        var missing = new FourierSignal(FourierSignal.SignalDomain.Time, false, null, null, false);
        Assert.Equal(-1, missing.ForwardTransform(new TransformFacade(), out result, ref error));
        Assert.StartsWith("Could not run Fourier transform!", error);
    }

    [Fact]
    public void ComponentsGiveMagnitudeAndPhaseOfEachBin()
    {
        // cos(2*pi*n/8 - pi/3): bin 1 holds 4*e^(-j*pi/3), bin 0 and bin 2 nothing.
        double[] x = new double[8];
        for (int i = 0; i < 8; i++) x[i] = Math.Cos(2 * Math.PI * i / 8 - Math.PI / 3);
        FourierSignal spectrum;
        string error = "";
        new FourierSignal(FourierSignal.SignalDomain.Time, false, x, null, true).ForwardTransform(new TransformFacade(), out spectrum, ref error);
        double[] magnitude, phase;
        // GetComponents gives each bin in polar form, unscaled, so the unit cosine's bin 1 has
        // magnitude n/2 = 4.
        spectrum.GetComponents(out magnitude, out phase);
        Assert.Equal(4.0, magnitude[1], 9);
        Assert.Equal(-Math.PI / 3, phase[1], 9);
        // Bin 0 is the sum of the samples, which is zero over one whole cycle of cosine.
        Assert.Equal(0.0, magnitude[0], 9);
    }

    [Fact]
    public void CloneKeepsStateAndSharesArrays()
    {
        double[] re = { 1, 2 }, im = { 3, 4 };
        var signal = new FourierSignal(FourierSignal.SignalDomain.Time, true, re, im, true);
        signal.SamplingRate = 8000.0;
        // Clone copies the domain, flags and sampling rate but shares the data arrays, so writing
        // through one object's arrays changes the other's.
        FourierSignal copy = signal.Clone();
        Assert.Equal(FourierSignal.SignalDomain.Time, copy.Domain);
        Assert.True(copy.IsPositiveExponent);
        Assert.True(copy.IsCentered);
        Assert.Equal(8000.0, copy.SamplingRate);
        double[] r2, i2;
        copy.GetData(out r2, out i2);
        Assert.Same(re, r2);
        Assert.Same(im, i2);
    }

    [Fact]
    public void SerializeThenDeserializeRestoresEveryField()
    {
        var signal = new FourierSignal(FourierSignal.SignalDomain.Time, true, new double[] { 1.5, -2, 3 }, null, true);
        signal.SamplingRate = 22050.0;
        var buffer = new BinaryBuffer();
        signal.Serialize(buffer);
        // A trailing value after the record, read back at the end to show that Deserialize stops
        // at the record boundary.
        buffer.WriteInt32(77);
        var reader = new BinaryBuffer();
        // A separate reader over the written bytes, so reading starts at position 0.
        reader.FromBytes(buffer.ToBytes());
        var read = new FourierSignal();
        Assert.Equal(0, read.Deserialize(reader));
        double[] re, im;
        bool centered;
        read.GetData(out re, out im, out centered);
        Assert.Equal(FourierSignal.SignalDomain.Time, read.Domain);
        Assert.True(read.IsPositiveExponent);
        Assert.True(centered);
        Assert.Equal(new double[] { 1.5, -2, 3 }, re);
        // A null imaginary array comes back as null.
        Assert.Null(im);
        Assert.Equal(22050.0, read.SamplingRate);
        Assert.Equal(77, reader.ReadInt32());
    }

    [Fact]
    public void DeserializeSkipsUnknownVersionsAndRejectsBadSizes()
    {
        var buffer = new BinaryBuffer();
        // Record size 12: this int, two 16-bit fields with the first set to 1, and one more int.
        buffer.WriteInt32(12);
        buffer.WriteInt16(1);
        buffer.WriteInt16(0);
        buffer.WriteInt32(1);
        // Value after the record, which is read next if the skip lands right.
        buffer.WriteInt32(55);
        var reader = new BinaryBuffer();
        reader.FromBytes(buffer.ToBytes());
        var read = new FourierSignal();
        // An unknown version gives -1, but the reader skips to the record's end and the object
        // keeps its default Time domain.
        Assert.Equal(-1, read.Deserialize(reader));
        Assert.Equal(55, reader.ReadInt32());
        Assert.Equal(FourierSignal.SignalDomain.Time, read.Domain);

        var empty = new BinaryBuffer();
        // A size of 0 is smaller than the 4-byte size field itself and is rejected.
        empty.WriteInt32(0);
        reader.FromBytes(empty.ToBytes());
        Assert.Equal(-1, read.Deserialize(reader));
    }

    [Fact]
    public void ScalarAndArrayConversionsAgree()
    {
        double[] power = { 1.0, 100.0, 0.5 };
        // In-place power to dB: 1, 100 and 0.5 become 0, 20 and about -3.01.
        SignalMath.PowerToDb(power);
        Assert.Equal(new[] { 0.0, 20.0, 10 * Math.Log10(0.5) }, power, new Tol(1e-9));
        // Back to power ratios.
        SignalMath.PowerDbToRatio(power);
        Assert.Equal(new[] { 1.0, 100.0, 0.5 }, power, new Tol(1e-9));
        // Square root turns power into amplitude, and Square reverses it.
        SignalMath.SquareRoot(power);
        Assert.Equal(new[] { 1.0, 10.0, Math.Sqrt(0.5) }, power, new Tol(1e-12));
        SignalMath.Square(power);
        Assert.Equal(new[] { 1.0, 100.0, 0.5 }, power, new Tol(1e-12));
        // Scalar form: a power of 2 is about 3.0103 dB.
        Assert.Equal(3.0103, SignalMath.PowerToDb(2.0), 4);
        // The power of 3+4j is 25, about 13.98 dB.
        Assert.Equal(10 * Math.Log10(25.0), SignalMath.ComplexPowerDb(3, 4), 9);
    }

    [Fact]
    public void PolarAndRectangularFormsConvertBothWays()
    {
        double[] db = { 20.0, 0.0 }, phase = { Math.PI / 3, -2.0 };
        double[] re, im;
        // The dB values are amplitude dB: 20 dB gives 10, so band 0 becomes 10*cos(pi/3) = 5 and
        // 10*sin(pi/3), about 8.66.
        SignalMath.DbPolarToRectangular(db, phase, out re, out im);
        Assert.Equal(new[] { 5.0, Math.Cos(-2.0) }, re, new Tol(1e-9));
        Assert.Equal(new[] { 10 * Math.Sin(Math.PI / 3), Math.Sin(-2.0) }, im, new Tol(1e-9));
        // The input levels are left unchanged.
        Assert.Equal(new[] { 20.0, 0.0 }, db);
        // Power 4 is amplitude 2, so at angle pi the real part is -2.
        SignalMath.PowerPolarToRectangular(new[] { 4.0 }, new[] { Math.PI }, out re, out im);
        Assert.Equal(-2.0, re[0], 12);

        double[] amp = new double[2], ang = new double[2];
        // The output arrays are supplied by the caller and filled in place.
        SignalMath.RectangularToPolarDb(new[] { 5.0, -1.0 }, new[] { 10 * Math.Sin(Math.PI / 3), -1.0 }, amp, ang);
        Assert.Equal(20.0, amp[0], 9);
        Assert.Equal(Math.PI / 3, ang[0], 9);
        // -1-1j has magnitude sqrt(2), so 20*log10(sqrt(2)) = 10*log10(2), about 3.01 dB, at angle
        // -3*pi/4.
        Assert.Equal(10 * Math.Log10(2.0), amp[1], 9);
        Assert.Equal(-3 * Math.PI / 4, ang[1], 9);
        SignalMath.RectangularToPolarPower(new[] { 3.0 }, new[] { 4.0 }, amp, ang);
        // 3+4j gives a power of 25.
        Assert.Equal(25.0, amp[0], 9);

        // In place, through the sine and cosine tables; phases beyond one turn are reduced first.
        double[] a = { 2.0, 3.0, 1.0 }, p = { 0.5, 4.0, -7.0 };
        // Amplitudes and phases are replaced by real and imaginary parts; -7 rad is more than a
        // turn and reduces to about -0.717 first.
        SignalMath.PolarToRectangularInPlace(a, p);
        Assert.Equal(new[] { 2 * Math.Cos(0.5), 3 * Math.Cos(4.0), Math.Cos(-7.0) }, a, new Tol(2e-4));
        Assert.Equal(new[] { 2 * Math.Sin(0.5), 3 * Math.Sin(4.0), Math.Sin(-7.0) }, p, new Tol(2e-4));
        double[] d = { 20.0 }, dp = { Math.PI / 2 };
        // In place from dB: 20 dB at pi/2 becomes a real part of 0 and an imaginary part of 10.
        SignalMath.DbPolarToRectangularInPlace(d, dp);
        Assert.Equal(0.0, d[0], 3);
        Assert.Equal(10.0, dp[0], 3);
    }

    /// <summary>
    /// Checks the angle in each quadrant and on the axes; at the origin both helpers are expected
    /// to return pi/2, where Math.Atan2(0, 0) gives 0.
    /// </summary>
    [Theory]
    [InlineData(-1.0, 0.0, Math.PI)]
    [InlineData(0.0, 0.0, Math.PI / 2)]
    [InlineData(0.0, -2.0, -Math.PI / 2)]
    [InlineData(-1.0, 1.0, 3 * Math.PI / 4)]
    [InlineData(-1.0, -1.0, -3 * Math.PI / 4)]
    [InlineData(1.0, -1.0, -Math.PI / 4)]
    public void PhaseAndComplexAngleCoverEveryQuadrant(double re, double im, double expected)
    {
        Assert.Equal(expected, SignalMath.Phase(re, im), 12);
        Assert.Equal(expected, new Complex(re, im).Angle, 12);
    }

    [Fact]
    public void SpectrumFitsAverageThePowerOverEachNewBand()
    {
        // Fine and Coarse preset grids; the test expects Coarse to have 10 bands.
        SpectrumGrid fine = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
        SpectrumGrid octaves = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse);
        // A straight line of 3 dB per octave; its power grows as f^p, p = 0.3*log2(10).
        double[] line = new double[fine.BandCount];
        for (int i = 0; i < line.Length; i++) line[i] = 3.0 * fine.PositionToOctave(i);
        // 3 dB per octave is a power ratio of 10^0.3 per octave, that is f^p with p =
        // 0.3*log2(10), about 0.997.
        double p = 0.3 * Math.Log(10.0) / Math.Log(2.0);
        // Mean power in dB over a band b octaves wide centred on 1: the integral of f^p over
        // [2^(-b/2), 2^(b/2)] divided by that width.
        Func<double, double> bandMean = b => 10 * Math.Log10((Math.Pow(2, (p + 1) * b / 2) - Math.Pow(2, -(p + 1) * b / 2)) / ((p + 1) * (Math.Pow(2, b / 2) - Math.Pow(2, -b / 2))));
        double[] curve, spectrum, nearest;
        // FitCurve is expected to average over one octave, and FitSpectrum over the width it is
        // given, here 2/3 octave.
        SignalMath.FitCurve(fine, (double[])line.Clone(), octaves, out curve);
        SignalMath.FitSpectrum(fine, (double[])line.Clone(), octaves, 2.0 / 3.0, out spectrum);
        // Nearest resampling copies the value at each target band's position without averaging.
        SignalMath.ResampleNearest(fine, line, octaves, out nearest);
        Assert.Equal(10, curve.Length);
        for (int i = 0; i < octaves.BandCount; i++)
        {
            // Coarse band i sits at octave position i-5, where the line reads 3*(i-5).
            double centre = 3.0 * (i - 5);
            Assert.Equal(centre + bandMean(1.0), curve[i], 3);
            Assert.Equal(centre + bandMean(2.0 / 3.0), spectrum[i], 3);
            Assert.Equal(centre, nearest[i], 9);
        }
        // Positions beyond the source grid take its first or last value.
        SignalMath.ResampleNearest(octaves, new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, fine, out nearest);
        Assert.Equal(1.0, nearest[0]);
        Assert.Equal(10.0, nearest[fine.BandCount - 1]);
        // Fine band 132 is nearest coarse band 5, which holds 6.
        Assert.Equal(6.0, nearest[132]);
    }

    [Fact]
    public void ComplexArithmeticAndPolarForms()
    {
        var a = new Complex(1, 2);
        var b = new Complex(3, 4);
        AssertComplex(4, 6, a + b);
        AssertComplex(-2, -2, a - b);
        // (1+2j)(3+4j) = 3 - 8 + (4+6)j = -5+10j.
        AssertComplex(-5, 10, a * b);
        // (1+2j)/(3+4j) = (11+2j)/25.
        AssertComplex(0.44, 0.08, a / b);
        // A real divided by a complex: 2/(1+j) = 1-j.
        AssertComplex(1, -1, 2.0 / new Complex(1, 1));
        Assert.True(a == new Complex(1, 2));
        Assert.Equal(5.0, b.Magnitude, 12);
        Assert.Equal(10 * Math.Log10(25.0), b.PowerDb, 12);
        // Conjugate changes b itself, while GetConjugate returns the conjugate as a value.
        b.Conjugate();
        AssertComplex(3, -4, b);
        AssertComplex(1, -2, a.GetConjugate());
        var c = new Complex();
        // Polar form with magnitude 2 at pi/6 gives (sqrt 3, 1).
        c.SetPolar(2, Math.PI / 6);
        AssertComplex(Math.Sqrt(3), 1, c);
        // SetPolarDb takes amplitude dB: 20 dB is magnitude 10 and power 100, so PowerDb is 20.
        c.SetPolarDb(20, -Math.PI / 2);
        Assert.Equal(10.0, c.Magnitude, 12);
        Assert.Equal(-Math.PI / 2, c.Angle, 12);
        Assert.Equal(20.0, c.PowerDb, 12);
    }

    private static void AssertComplex(double re, double im, Complex c)
    {
        Assert.Equal(re, c.Real, 12);
        Assert.Equal(im, c.Imaginary, 12);
    }

    [Fact]
    public void ElementWiseOperationsOnComplexAndRealSeries()
    {
        Complex[] z = { new Complex(1, 1), new Complex(2, -1), new Complex(0, 3) };
        // The range arguments are start and count: this adds 1 to z[1] and z[2] only and leaves
        // z[0].
        SignalMath2.Add(z, new Complex(1, 0), 1, 2);
        // Element-wise product with a second array of the same length.
        SignalMath2.Multiply(z, new Complex[] { new Complex(0, 1), new Complex(1, 0), new Complex(2, 0) });
        AssertComplex(-1, 1, z[0]);
        AssertComplex(3, -1, z[1]);
        AssertComplex(2, 6, z[2]);
        SignalMath2.Divide(z, new Complex(10, 0));
        AssertComplex(-5, -5, z[0]);
        // Mean from start 0 over count 2: (0+1j + 1+2j)/2 = 0.5+1.5j.
        AssertComplex(0.5, 1.5, SignalMath2.Mean(new[] { new Complex(0, 1), new Complex(1, 2) }, 0, 2));

        double[] v = { 4, -1, 2, 8, -3 };
        // Subtracts 1 from each element.
        SignalMath2.Subtract(v, new double[] { 1, 1, 1, 1, 1 });
        // Doubles v[1] and v[2]: -2 becomes -4 and 1 becomes 2.
        SignalMath2.Multiply(v, 2.0, 1, 2);
        Assert.Equal(new double[] { 3, -4, 2, 7, -4 }, v);
        SignalMath2.Divide(v, 6.0, 0, 1);
        Assert.Equal(2.0, v[0]);
        int index;
        // The maximum over all five is 7, at index 3.
        Assert.Equal(7.0, SignalMath2.FindMax(v, 0, 5, out index));
        Assert.Equal(3, index);
        // -4 appears at indices 1 and 4, and index 1, the first, is returned.
        Assert.Equal(-4.0, SignalMath2.FindMin(v, 0, 5, out index));
        Assert.Equal(1, index);
        // The mean of the first three values, 2, -4 and 2, is 0.
        Assert.Equal(0.0, SignalMath2.Mean(v, 0, 3), 12);
        // Squares v[3] and v[4]: 7 becomes 49 and -4 becomes 16.
        SignalMath2.Power(v, 2.0, 3, 2);
        Assert.Equal(new double[] { 2, -4, 2, 49, 16 }, v);
    }

    // Series of 100 or more go through the facade: both branches must add the same way.
    [Theory]
    [InlineData(3)]
    [InlineData(120)]
    public void ComplexSplitArrayOperations(int n)
    {
        double[] re = new double[n], im = new double[n], dr = new double[n], di = new double[n];
        // di is at least 1, so the divisor in DivideComplex is never zero.
        for (int i = 0; i < n; i++) { re[i] = 1 + i; im[i] = 2 - i; dr[i] = 0.5 * i - 1; di[i] = 1 + 0.25 * i; }
        // Clone returns an equal but separate array.
        double[] copy = SignalMath2.Clone(re);
        Assert.Equal(re, copy);
        Assert.NotSame(re, copy);
        // Multiplies each re+j*im by dr+j*di, writing the result back into re and im.
        SignalMath2.RotateComplex(re, im, dr, di);
        for (int i = 0; i < n; i++)
        {
            Assert.Equal((1 + i) * dr[i] - (2 - i) * di[i], re[i], 9);
            Assert.Equal((2 - i) * dr[i] + (1 + i) * di[i], im[i], 9);
        }
        // Dividing by the same factors restores the original values.
        SignalMath2.DivideComplex(re, im, dr, di);
        for (int i = 0; i < n; i++)
        {
            Assert.Equal(1 + i, re[i], 9);
            Assert.Equal(2 - i, im[i], 9);
        }
        // Adds dr and di into re and im; ScaleInPlace then doubles both parts.
        SignalMath2.AccumulateTransformed(re, im, dr, di);
        SignalMath2.ScaleInPlace(re, im, 2.0);
        for (int i = 0; i < n; i++)
        {
            Assert.Equal(2 * (1 + i + dr[i]), re[i], 9);
            Assert.Equal(2 * (2 - i + di[i]), im[i], 9);
        }
    }

    [Fact]
    public void UnwrapPhaseRemovesJumpsOfOneTurn()
    {
        // Steps such as 3.0 to -3.0 or 2.9 to -3.1 are near a full turn and must be removed.
        double[] raw = { 3.0, -3.0, -2.5, 2.9, -3.1, -3.0 };
        double[] phase = (double[])raw.Clone();
        SignalMath2.UnwrapPhase(phase);
        // Reference: each step is reduced to within half a turn and accumulated from raw[0]; for
        // example, 3.0 to -3.0 is a step of -6, which reduces to about 0.283 and gives 3.283.
        double previous = raw[0];
        for (int i = 1; i < raw.Length; i++)
        {
            double step = raw[i] - raw[i - 1];
            step -= 2 * Math.PI * Math.Round(step / (2 * Math.PI));
            previous += step;
            Assert.Equal(previous, phase[i], 12);
        }
    }

    [Theory]
    [InlineData(SignalMath2.IntegrationMode.Trapezoid, 0.25, 2.0, 7.875, false)]
    [InlineData(SignalMath2.IntegrationMode.Normalized, 0.25, 2.0, 2.25, false)]
    [InlineData(SignalMath2.IntegrationMode.Raw, 0.25, 2.0, 4.0, false)]
    [InlineData(SignalMath2.IntegrationMode.Trapezoid, 0.6, 0.9, 0.9, false)]
    [InlineData(SignalMath2.IntegrationMode.Normalized, 0.6, 0.9, 1.5, false)]
    [InlineData(SignalMath2.IntegrationMode.Raw, 0.6, 0.9, 1.0, false)]
    [InlineData(SignalMath2.IntegrationMode.Trapezoid, 1.0, 9.0, 15.5, true)]
    [InlineData(SignalMath2.IntegrationMode.Trapezoid, 1.0, 0.5, 0.0, false)]
    [InlineData(SignalMath2.IntegrationMode.Trapezoid, 0.1, 0.3, 0.0, false)]
    public void IntegrateOverSampledSeries(SignalMath2.IntegrationMode mode, double start, double end, double expected, bool truncated)
    {
        // Samples of f(x) = x at x = 0..5 with interval 0.5; results are in sample units.
        bool cut;
        // Positions are start/interval in samples, so 0.25..2.0 covers samples 0.5..4, where the
        // value equals the index: the trapezoid integral is (16 - 0.25)/2 = 7.875, and Normalized
        // divides by the 3.5-sample span to give 2.25. The span 0.6..0.9 gives 0.9 and 1.5 the
        // same way.
        double value = SignalMath2.Integrate(new double[] { 0, 1, 2, 3, 4, 5 }, 0.5, start, end, mode, out cut);
        Assert.Equal(expected, value, 12);
        // cut is set when the end, 9.0, runs past the last sample at 2.5.
        Assert.Equal(truncated, cut);
    }

    [Fact]
    public void ApplyDispersionRotatesByTheAxisPhase()
    {
        // Axis values below 1/(2*factor) index the table directly, the last is reduced by whole turns.
        double[] re = { 1, 2, 3 }, im = { 0, 1, -1 }, axis = { 0.0, 0.25, 10.3 };
        // The imaginary array comes first, then the real one; each element is rotated by
        // -2*pi*0.5*axis, so 10.3 gives -10.3*pi, which after five whole turns is -0.3*pi.
        SignalMath2.ApplyDispersion(im, re, axis, 0.5);
        for (int i = 0; i < 3; i++)
        {
            double t = -2 * Math.PI * 0.5 * axis[i];
            double r0 = new double[] { 1, 2, 3 }[i], i0 = new double[] { 0, 1, -1 }[i];
            Assert.Equal(r0 * Math.Cos(t) - i0 * Math.Sin(t), re[i], 3);
            Assert.Equal(r0 * Math.Sin(t) + i0 * Math.Cos(t), im[i], 3);
        }
    }

    [Fact]
    public void DemosRunToTheirEnd()
    {
        // Both demo routines must finish without throwing.
        SignalMath.RunDemo();
        SignalMath2.SelfTest();
    }

    /// <summary>
    /// Compares doubles within a fixed tolerance for the array forms of Assert.Equal.
    /// </summary>
    private class Tol : System.Collections.Generic.IEqualityComparer<double>
    {
        private readonly double tolerance;
        public Tol(double tolerance) { this.tolerance = tolerance; }
        public bool Equals(double x, double y) { return Math.Abs(x - y) <= tolerance; }
        /// <summary>
        /// One hash for every value, since values that the tolerance calls equal may differ.
        /// </summary>
        public int GetHashCode(double obj) { return 0; }
    }
}
