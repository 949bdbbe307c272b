/*
 * Tests FilterDesign's analog-prototype responses, its option lists that narrow as the type and
 * family change, and the label and file-key attributes on enums. ComputeResponse is evaluated at
 * chosen frequencies and checked against closed-form prototype values with fc = 1 kHz.
 * FirDesignTests builds a 1024-sample, 48 kHz impulse of 0.5 at sample 10, whose spectrum is known
 * exactly. It uses that impulse to check FilterDesigner's FIR design, its phase-curve builders and
 * its domain transforms. It also checks the failure kind and message returned when a transform
 * cannot run.
 */
using System;
using Xunit;

namespace Acoustics.Tests
{
    public class FilterDesignTests
    {
        static double Db(FilterDesign design, double frequency)
        {
            design.ComputeResponse(new[] { frequency }, out Complex[] response);
            return response[0].PowerDb;
        }

        [Fact]
        public void ButterworthLowPassIsMinus3DbAtCornerAndFalls12DbPerOctave()
        {
            var design = new FilterDesign(FilterType.LowPass, FilterShape.Butterworth, 2, 1, 0, FilterAlignment.Db3, 1000);
            design.ComputeResponse(new double[] { 1000, 4000, 8000 }, out Complex[] response);
            // -3.0103 dB is 10 log10(0.5). The -π/2 angle matches the denominator (0.5 - x^2) + j
            // x with x^2 = 0.5.
            Assert.Equal(-3.0103, response[0].PowerDb, 3);
            Assert.Equal(-Math.PI / 2, response[0].Angle, 6);
            // |H|^2 = 1 / (1 + (f/fc)^4): one octave from 4 to 8 kHz drops 12 dB (within 0.05 dB).
            Assert.Equal(-10 * Math.Log10(1 + Math.Pow(4, 4)), response[1].PowerDb, 6);
            Assert.Equal(-12.0, response[2].PowerDb - response[1].PowerDb, 1);
        }

        // Expected values from the analog prototypes, x = f / fc:
        // Butterworth |H|^2 = 1/(1+x^2n) (high-pass 1/(1+x^-2n)); Linkwitz-Riley 4 = Butterworth 2 squared;
        // Bessel 1 at -6 dB = 1/(1+j*sqrt3*x); Sallen-Key peak = level at fc; shelf (L+jx)/(1+jx).
        [Theory]
        [InlineData(FilterType.LowPass, FilterShape.Butterworth, 2, FilterAlignment.Db3, 0, 2000, -12.304489)]
        [InlineData(FilterType.HighPass, FilterShape.Butterworth, 3, FilterAlignment.Db3, 0, 500, -18.129134)]
        [InlineData(FilterType.LowPass, FilterShape.LinkwitzRiley, 4, FilterAlignment.Db6, 0, 1000, -6.020600)]
        [InlineData(FilterType.LowPass, FilterShape.LinkwitzRiley, 4, FilterAlignment.Db6, 0, 2000, -24.608978)]
        [InlineData(FilterType.LowPass, FilterShape.Bessel, 1, FilterAlignment.Db6, 0, 1000, -6.020600)]
        [InlineData(FilterType.LowPass, FilterShape.Bessel, 2, FilterAlignment.Db3, 0, 1000, -3.010300)]
        [InlineData(FilterType.AllPass, FilterShape.Butterworth, 2, FilterAlignment.Db3, 0, 2000, 0.0)]
        [InlineData(FilterType.Peak, FilterShape.SallenKey, 2, FilterAlignment.None, 10, 1000, 10.0)]
        [InlineData(FilterType.PeakSymmetric, FilterShape.SallenKey, 2, FilterAlignment.None, -10, 1000, -10.0)]
        [InlineData(FilterType.LowShelf, FilterShape.SallenKey, 1, FilterAlignment.None, 10, 1000, 7.403627)]
        [InlineData(FilterType.HighShelf, FilterShape.SallenKey, 1, FilterAlignment.None, 10, 2000, 9.138139)]
        public void ResponseOfEachTypeAndFamilyMatchesItsPrototype(FilterType type, FilterShape shape, int order,
            FilterAlignment alignment, double gain, double frequency, double expectedDb)
        {
            // Worked rows: Butterworth 2 at x = 2 is -10 log10(17) = -12.304489; high-pass 3 at x
            // = 0.5 is -10 log10(65) = -18.129134; Linkwitz-Riley 4 at x = 2 doubles that
            // Butterworth 2 value to -24.608978; Bessel 1 at fc is |1 + j√3| = 2, which is -6.0206
            // dB.
            var design = new FilterDesign(type, shape, order, 1, gain, alignment, 1000);
            // Shelves with L = 10^(10/20): the low shelf at x = 1 is 10 log10((10 + 1) / 2) =
            // 7.403627. The high-shelf row, 9.138139 at x = 2, equals 10 log10((1 + 10 * 4) / 5) =
            // 10 log10(8.2).
            Assert.Equal(expectedDb, Db(design, frequency), 4);
        }

        [Fact]
        public void AllPassKeepsMagnitudeAndTurnsPhaseByPiAtTheCorner()
        {
            // D(s) = 0.5 + s + s^2 at s = j/sqrt2 is j/sqrt2, D(-s) is -j/sqrt2: the ratio is -1.
            var design = new FilterDesign(FilterType.AllPass, FilterShape.Butterworth, 2, 1, 0, FilterAlignment.Db3, 1000);
            design.ComputeResponse(new double[] { 1000 }, out Complex[] response);
            Assert.Equal(0.0, response[0].PowerDb, 6);
            // The absolute value is taken because π and -π are the same angle, and either sign may
            // come back.
            Assert.Equal(Math.PI, Math.Abs(response[0].Angle), 6);
        }

        [Fact]
        public void OptionListsFollowTheTypeAndFamily()
        {
            // A default design offers every response type, three families and only the -3 dB
            // alignment.
            var design = new FilterDesign();
            Assert.Equal((FilterType[])Enum.GetValues(typeof(FilterType)), design.GetResponseTypes());
            Assert.Equal(new[] { FilterShape.Butterworth, FilterShape.LinkwitzRiley, FilterShape.Bessel }, design.GetFamilies());
            Assert.Equal(new[] { FilterAlignment.Db3 }, design.GetValidRipples());
            Assert.True(design.UsesRipple());
            Assert.False(design.IsCascadable());
            Assert.False(design.IsAttenuationFree());

            // A peak allows only Sallen-Key; family, order and alignment fall back to its lists.
            design.SetResponse(FilterType.Peak);
            Assert.Equal(new[] { FilterShape.SallenKey }, design.GetFamilies());
            Assert.Equal(FilterShape.SallenKey, design.Family);
            Assert.Equal(new[] { 2 }, design.GetValidOrders());
            Assert.Equal(FilterAlignment.None, design.Alignment);
            Assert.False(design.UsesRipple());
            Assert.False(design.IsAttenuationFree());
            // Clearing the attenuation is what makes the peak attenuation-free.
            design.Attenuation = 0;
            Assert.True(design.IsAttenuationFree());

            design.SetResponse(FilterType.HighPass);
            Assert.Equal(FilterShape.Butterworth, design.Family);
            Assert.Equal(FilterAlignment.Db3, design.Alignment);
            design.SetOrder(3);
            design.SetFamily(FilterShape.LinkwitzRiley);
            Assert.Equal(new[] { 2, 4, 6, 8 }, design.GetValidOrders());
            // Order 3 is not in Linkwitz-Riley's even-order list, so the order falls back to 2.
            Assert.Equal(2, design.Order);
            Assert.Equal(FilterAlignment.Db6, design.Alignment);
            Assert.True(design.IsCascadable());
            design.SetFamily(FilterShape.Bessel);
            Assert.Equal(new[] { FilterAlignment.Db3, FilterAlignment.Db6, FilterAlignment.PhaseMatched }, design.GetValidRipples());
            // Bessel's list still contains Db6, so the alignment carried over from Linkwitz-Riley
            // is kept.
            Assert.Equal(FilterAlignment.Db6, design.Alignment);
        }

        [Theory]
        [InlineData(FilterAlignment.PhaseMatched, "Phase", "Phase-Matched")]
        [InlineData(FilterShape.ChebyshevI, "Chebyshev I", "Chebyshev I")]
        [InlineData(FilterType.PeakSymmetric, "Peak Sym", "Peak Sym")]
        [InlineData(FilterKind.ThirdOctaveSpectrum, "1/3rd Spectrum", "1/3rd Spectrum")]
        public void EnumsGiveTheirLabelAndFileKey(object value, string label, string key)
        {
            // The PhaseMatched row shows that the display label ("Phase") and the file key
            // ("Phase-Matched") can differ.
            Assert.Equal(label, LabelAttribute.GetLabel(value));
            Assert.Equal(key, TextKeyAttribute.GetTextKey(value));
        }

        [Fact]
        public void LabelsFallBackAndTextKeysRefuseWhatHasNone()
        {
            // Labels fall back to the value's text when there is no attribute. Text keys return ""
            // for null but throw ArgumentException for values that have none.
            Assert.Equal("", LabelAttribute.GetLabel(null));
            Assert.Equal("42", LabelAttribute.GetLabel(42));
            Assert.Equal("Primary", LabelAttribute.GetLabel(ChannelRole.Primary));
            Assert.Equal("", TextKeyAttribute.GetTextKey(null));
            Assert.Throws<ArgumentException>(() => TextKeyAttribute.GetTextKey(ChannelRole.Primary));
            Assert.Throws<ArgumentException>(() => TextKeyAttribute.GetTextKey(42));
        }
    }

    public class FirDesignTests
    {
        const double Rate = 48000;
        const int Lag = 10;

        static SpectrumGrid Grid(LogResolutionFactory.LogResolutionPreset preset) => LogResolutionFactory.Create(preset);

        // A measured impulse response: 0.5 at sample Lag.
        static FourierSignal Impulse()
        {
            var samples = new double[1024];
            // The spectrum is 0.5 * exp(-j 2π k 10 / 1024): a flat -6.02 dB with a delay of 10 /
            // 48000 ≈ 208.3 µs.
            samples[Lag] = 0.5;
            var signal = new FourierSignal(FourierSignal.SignalDomain.Time, true, samples, null, true);
            signal.SamplingRate = Rate;
            return signal;
        }

        [Theory]
        [InlineData(1024, 513)]
        [InlineData(1023, 512)]
        public void DesignFirTurnsACurveIntoASpectrumAndAnImpulseResponse(int length, int bins)
        {
            var curve = new SplineCurve(Grid(LogResolutionFactory.LogResolutionPreset.Medium));
            var levels = new double[30];
            for (int i = 0; i < levels.Length; i++) levels[i] = -6.0206;
            curve.ApplyData(Grid(LogResolutionFactory.LogResolutionPreset.Medium), levels, new double[30], 0);
            // Adds the impulse's delay to the flat -6.0206 dB curve, so the designed FIR should
            // reproduce the Impulse() spectrum.
            curve.AddOffset(Lag / Rate);

            // With false, DesignFir returns a spectrum; with true, it returns an impulse response
            // of the given length.
            Assert.Equal(ReservedMode.First, FilterDesigner.DesignFir(curve, false, length, Rate, out FourierSignal spectrum, out VariableInfo info));
            Assert.Equal(ReservedMode.First, info.Kind);
            spectrum.GetData(out double[] re, out double[] im, out bool even);
            // The bin count is length / 2 + 1, using integer division: 1024 gives 513 and 1023
            // gives 512.
            Assert.Equal(bins, re.Length);
            Assert.Equal(length % 2 == 0, even);
            Assert.Equal(Rate, spectrum.SamplingRate);
            for (int k = 0; k < bins; k++)
            {
                // The stored delay becomes a linear phase: 0.5 * exp(-j 2 pi k Lag / length).
                double angle = -2 * Math.PI * k * Lag / length;
                Assert.Equal(0.5 * Math.Cos(angle), re[k], 1e-3);
                Assert.Equal(0.5 * Math.Sin(angle), im[k], 1e-3);
            }

            Assert.Equal(ReservedMode.First, FilterDesigner.DesignFir(curve, true, length, Rate, out FourierSignal impulse, out info));
            impulse.GetData(out double[] samples, out _);
            Assert.Equal(length, samples.Length);
            for (int n = 0; n < length; n++)
                Assert.Equal(n == Lag ? 0.5 : 0.0, samples[n], 1e-3);
        }

        [Fact]
        public void BuildPhaseCurveMeasuresLevelAndDelayOfATimeSignal()
        {
            // A gain of 2 and a delay argument of 0.
            Assert.Equal(ReservedMode.First, FilterDesigner.BuildPhaseCurve(Impulse(), 2, 0, out SplineCurve curve, out VariableInfo info));
            Assert.Equal(ReservedMode.First, info.Kind);
            curve.ExportData(out SpectrumGrid grid, out double[] levels, out double[] phases, out double delay);
            Assert.Equal(241, grid.BandCount);
            // 10 / 48000 ≈ 2.0833e-4 s, checked to nine places.
            Assert.Equal(Lag / Rate, delay, 9);
            // 0.5 times the gain of 2 is 0 dB; the delay is taken out of the phase.
            for (int i = 40; i < grid.BandCount; i++)
            {
                Assert.Equal(0.0, levels[i], 2);
                Assert.Equal(0.0, phases[i], 2);
            }

            // The delay argument adds its phase ramp, which here cancels the measured delay.
            FilterDesigner.BuildPhaseCurve(Impulse(), 1, Lag / Rate, out curve, out info);
            curve.ExportData(out grid, out levels, out phases, out delay);
            Assert.Equal(0.0, delay, 9);
            // With a gain of 1 the level is the impulse's own -6.02 dB; band 132 is 1 kHz.
            Assert.Equal(-6.02, levels[132], 2);
        }

        [Fact]
        public void BuildPhaseResponseKeepsTheDelayInThePhase()
        {
            Assert.Equal(ReservedMode.First, FilterDesigner.BuildPhaseResponse(Impulse(), out SplineSurface surface, out VariableInfo info));
            surface.ExportData(out SpectrumGrid grid, out double[] levels, out double[] phases, out double delay);
            Assert.Equal(0.0, delay);
            // Band 132 is 1 kHz; its band-mean frequency is 1000.06 Hz.
            Assert.Equal(1000.0, grid.BandFrequency(132), 6);
            Assert.Equal(-6.0206, levels[132], 3);
            // The expected phase is -2π * 1000.06 * 10 / 48000 ≈ -1.309 rad, because the delay
            // stays in the phase and the exported delay is 0.
            Assert.Equal(-2 * Math.PI * 1000.06 * Lag / Rate, phases[132], 3);
        }

        [Fact]
        public void ToFrequencyDomainTransformsOnlyTheDomainItExpects()
        {
            FourierSignal signal = Impulse();
            // A 1024-sample time signal becomes a 513-bin spectrum; bin 7 carries the same linear
            // phase as the impulse.
            Assert.Equal(ReservedMode.First, FilterDesigner.ToFrequencyDomain(ref signal, out VariableInfo info));
            Assert.Equal(FourierSignal.SignalDomain.Frequency, signal.Domain);
            signal.GetData(out double[] re, out double[] im);
            Assert.Equal(513, re.Length);
            Assert.Equal(0.5 * Math.Cos(-2 * Math.PI * 7 * Lag / 1024), re[7], 9);
            Assert.Equal(0.5 * Math.Sin(-2 * Math.PI * 7 * Lag / 1024), im[7], 9);

            // A spectrum is left as it is by ToFrequencyDomain, and transformed back by ToTimeDomain.
            FourierSignal same = signal;
            Assert.Equal(ReservedMode.First, FilterDesigner.ToFrequencyDomain(ref same, out info));
            // A signal already in the frequency domain comes back as the same instance.
            Assert.Same(signal, same);
            Assert.Equal(ReservedMode.First, FilterDesigner.ToTimeDomain(ref signal, out info));
            Assert.Equal(FourierSignal.SignalDomain.Time, signal.Domain);
            signal.GetData(out double[] samples, out _);
            // The inverse transform restores the single 0.5 sample at index 10.
            Assert.Equal(0.5, samples[Lag], 9);
            Assert.Equal(0.0, samples[Lag + 1], 9);
        }

        [Fact]
        public void AFailedTransformReturnsTheFailureKindWithItsMessage()
        {
            var broken = new FourierSignal(FourierSignal.SignalDomain.Time, true, null, null, true);
            FourierSignal signal = broken;
            // Null sample arrays make the transform fail: the result is ReservedMode.Second, the
            // reference is left unchanged, and info.Label carries the message.
            Assert.Equal(ReservedMode.Second, FilterDesigner.ToFrequencyDomain(ref signal, out VariableInfo info));
            Assert.Same(broken, signal);
            Assert.StartsWith("Could not run Fourier transform!", info.Label);
            Assert.Equal(ReservedMode.Second, FilterDesigner.BuildPhaseCurve(broken, 1, 0, out SplineCurve curve, out info));
            // Even on failure, the curve and surface outputs are not null.
            Assert.NotNull(curve);
            Assert.StartsWith("Could not run Fourier transform!", info.Label);
            Assert.Equal(ReservedMode.Second, FilterDesigner.BuildPhaseResponse(broken, out SplineSurface surface, out info));
            Assert.NotNull(surface);
            // No spectrum of a negative length can be transformed back.
            curve = new SplineCurve(Grid(LogResolutionFactory.LogResolutionPreset.Medium));
            Assert.Equal(ReservedMode.Second, FilterDesigner.DesignFir(curve, true, -1, Rate, out FourierSignal fir, out info));
            Assert.StartsWith("Could not run inverse Fourier transform!", info.Label);
        }
    }
}
