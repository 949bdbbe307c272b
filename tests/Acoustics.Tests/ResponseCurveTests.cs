/*
 * Tests the response buffers SplineCurve, SplineSurface and SmoothingFilter, along with
 * FrequencyResponse, SpectralCurve and the spectrum types built from them. Each test loads known
 * levels, phases and delays, then checks what the export forms, lookups, combinations, resampling
 * and serialization give back. Small helpers build a delayed flat spectrum, copy arrays before
 * each load so later asserts still see the original values, and fill arrays from a formula of the
 * index. Theories run the same checks over the three storage kinds through Make. Expected values
 * are worked out inline from dB-to-power and dB-to-amplitude rules and from weighting by Hz width.
 */
using System;
using Xunit;
using Preset = Acoustics.LogResolutionFactory.LogResolutionPreset;

namespace Acoustics.Tests
{
    public class ResponseCurveTests
    {
        /// <summary>
        /// Bulk delay, in seconds, that DelayedSpectrum puts into the phase and the delay tests
        /// expect back; 2 ms turns the phase one full cycle every 500 Hz, so the wrapped phase
        /// repeats many times across the bins.
        /// </summary>
        const double Tau = 0.002;

        // A linear spectrum with 1 Hz bins: constant magnitude 2 and the phase of a pure delay Tau.
        static void DelayedSpectrum(int count, out double[] magnitude, out double[] phase)
        {
            magnitude = new double[count];
            phase = new double[count];
            for (int i = 0; i < count; i++)
            {
                magnitude[i] = 2.0;
                // Bin i sits at i Hz, so the pure-delay phase is -2*pi*i*Tau before wrapping; bin
                // 250 already reaches -pi, so after wrapping a single bin's value no longer shows
                // the delay.
                phase[i] = MathUtil.WrapAngle(-2 * Math.PI * i * Tau, Math.PI);
            }
        }

        /// <summary>
        /// Width of one band in Hz, the weight each band gets when the expected power averages
        /// below are formed.
        /// </summary>
        static double Bw(SpectrumGrid g, int band) { return g.UpperEdge(band) - g.LowerEdge(band); }
        /// <summary>
        /// Fresh copy of an array, so a load that keeps or changes the array it is handed cannot
        /// alter the values the test later compares against.
        /// </summary>
        static double[] C(double[] v) { return (double[])v.Clone(); }

        /// <summary>
        /// Builds an array of count values from a formula of the index.
        /// </summary>
        static double[] Fill(int count, Func<int, double> f)
        {
            double[] v = new double[count];
            for (int i = 0; i < count; i++) v[i] = f(i);
            return v;
        }

        /// <summary>
        /// Builds a SplineCurve on grid and loads it with dB levels, phases in radians and a delay,
        /// all through copies so the caller's arrays stay usable as expected values.
        /// </summary>
        static SplineCurve Curve(SpectrumGrid grid, double[] levels, double[] phases, double delay)
        {
            var c = new SplineCurve(grid);
            c.ApplyData(grid.Clone(), C(levels), C(phases), delay);
            return c;
        }

        /// <summary>
        /// With the flag true, ComputeResponse moves the linear phase into Delay and leaves
        /// near-zero band phases; with false, Delay stays 0 and each band phase keeps the mean of
        /// the unwrapped delay phase.
        /// </summary>
        [Fact]
        public void ComputeResponseRemovesOrKeepsBulkDelay()
        {
            var grid = new SpectrumGrid(250.0, 3, 10);
            // 4000 one-hertz bins; the resolution 1.0 is passed with them below.
            DelayedSpectrum(4000, out double[] magnitude, out double[] phase);
            var curve = new SplineCurve(grid);
            // Copies here because magnitude and phase are passed again to the surface further
            // down.
            curve.ComputeResponse(C(magnitude), C(phase), 1.0, true, grid);
            curve.ExportData(out SpectrumGrid bands, out double[] levels, out double[] phases, out double delay);
            Assert.True(bands.HasSameShape(grid));
            // The recovered delay must match Tau to six decimal places.
            Assert.Equal(Tau, delay, 6);
            var surface = new SplineSurface(grid.Clone());
            surface.ComputeResponse(magnitude, phase, 1.0, false, grid.Clone());
            Assert.Equal(0.0, surface.Delay);
            // ExportDb hands back linear amplitudes, so the flat magnitude of 2 is expected as
            // 2.0, not in dB.
            surface.ExportDb(out _, out double[] amplitudes, out double[] kept, out _);
            for (int i = 0; i < 10; i++)
            {
                // Stored levels are power dB: amplitude 2 gives 10*log10(4), about 6.02 dB.
                Assert.Equal(10 * Math.Log10(4.0), levels[i], 2);
                Assert.Equal(0.0, phases[i], 2);
                Assert.Equal(2.0, amplitudes[i], 3);
                // The band mean of the unwrapped phase -2*pi*f*Tau over [lo, hi].
                Assert.Equal(-Math.PI * Tau * (grid.LowerEdge(i) + grid.UpperEdge(i)), kept[i], 0.002);
            }
        }

        /// <summary>
        /// The three storage kinds every Theory below runs against; Make turns each name into a
        /// buffer.
        /// </summary>
        public static TheoryData<string> Kinds = new TheoryData<string> { "curve", "surface", "smoothing" };

        static CombinableBuffer Make(string kind, SpectrumGrid grid)
        {
            switch (kind)
            {
                case "curve": return new SplineCurve(grid);
                case "surface": return new SplineSurface(grid);
                // Any name other than curve or surface, including smoothing, yields a
                // SmoothingFilter.
                default: return new SmoothingFilter(grid);
            }
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void ExportAndApplyInEachForm(string kind)
        {
            // Three bands whose levels give round amplitudes: 0 dB is 1, 20 dB is 10, -6 dB is
            // about 0.501.
            var grid = new SpectrumGrid(250.0, 3, 3);
            double[] db = { 0.0, 20.0, -6.0 };
            double[] ph = { 0.5, -1.0, 2.0 };
            // Amplitude from dB is 10^(dB/20); for example, 20 dB gives 10.
            double[] amp = Fill(3, i => Math.Pow(10, db[i] / 20));
            CombinableBuffer b = Make(kind, grid);
            b.ApplyData(grid.Clone(), C(db), C(ph), 0.25);

            // Three export forms of the same data: ExportDb gives amplitude and phase plus the
            // delay, ExportPhase gives power, and ExportMagnitude gives real and imaginary parts.
            b.ExportDb(out _, out double[] a, out double[] p, out double d);
            b.ExportPhase(out _, out double[] pw, out _, out _);
            b.ExportMagnitude(out _, out double[] re, out double[] im, out _);
            Assert.Equal(0.25, d);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(amp[i], a[i], 2);
                Assert.Equal(ph[i], p[i], 2);
                // Power is amplitude squared, so band 1 expects 100; it is checked to one decimal
                // place only, as the values are larger.
                Assert.Equal(amp[i] * amp[i], pw[i], 1);
                // Band 1 with amplitude 10 and -1 rad gives a real part of 10*cos(-1), about 5.40,
                // and an imaginary part of about -8.41.
                Assert.Equal(amp[i] * Math.Cos(ph[i]), re[i], 2);
                Assert.Equal(amp[i] * Math.Sin(ph[i]), im[i], 2);
            }

            // Each Apply form takes its own units and gives back the same dB and phase.
            b.ApplyDb(grid.Clone(), C(amp), C(ph), 0.0);
            AssertDb(b, db, ph);
            // ApplyPhase takes power, so the amplitudes are squared before loading.
            b.ApplyPhase(grid.Clone(), Fill(3, i => amp[i] * amp[i]), C(ph), 0.0);
            AssertDb(b, db, ph);
            // ApplyMagnitude takes the rectangular parts built from amplitude and phase.
            b.ApplyMagnitude(grid.Clone(), Fill(3, i => amp[i] * Math.Cos(ph[i])), Fill(3, i => amp[i] * Math.Sin(ph[i])), 0.0);
            AssertDb(b, db, ph);
        }

        /// <summary>
        /// Reads dB levels and phases through ExportData and compares them band by band: levels to
        /// one decimal place, phases to two.
        /// </summary>
        static void AssertDb(FrequencyResponse2 b, double[] db, double[] ph)
        {
            b.ExportData(out _, out double[] l, out double[] p, out _);
            for (int i = 0; i < db.Length; i++)
            {
                Assert.Equal(db[i], l[i], 1);
                Assert.Equal(ph[i], p[i], 2);
            }
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void LevelOffsetAndLookups(string kind)
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            CombinableBuffer b = Make(kind, grid);
            // Levels of 0, 20 and 10 dB, phases of 0.5, -1 and 2 rad, and no delay.
            b.ApplyData(grid.Clone(), new double[] { 0.0, 20.0, 10.0 }, new double[] { 0.5, -1.0, 2.0 }, 0.0);
            // SetLevel(-6) lowers every level by 6 dB: band 1 goes from 20 to 14 and band 0 from 0
            // to -6, as the lookups below expect.
            b.SetLevel(-6.0);
            // AddOffset accumulates into Delay: 0.003 and then 0.001 give 0.004.
            b.AddOffset(0.003);
            b.AddOffset(0.001);
            Assert.Equal(0.004, b.Delay, 12);
            // Octave position of band 1's centre; lookups there return that band's own values.
            double octave1 = grid.PositionToOctave(1);
            b.GetValuesAt(octave1, out double level, out double phase);
            Assert.Equal(14.0, level, 1);
            Assert.Equal(-1.0, phase, 2);
            Assert.Equal(14.0, b.GetDbValueAt(octave1), 1);
            // The power lookup is 10^(dB/10): 14 dB gives 10^1.4, about 25.1.
            Assert.Equal(Math.Pow(10, 1.4), b.GetPowerAt(octave1), 0);
            // The level lookup is the amplitude 10^(dB/20): 14 dB gives 10^0.7, about 5.01.
            Assert.Equal(Math.Pow(10, 0.7), b.GetLevelAt(octave1), 1);
            Assert.Equal(-1.0, b.GetInterpolatedAt(octave1), 2);
            Assert.Equal(14.0, b.GetMeanDb(), 1);        // largest level
            Assert.Equal(-6.0, b.GetMeanPhaseDb(), 1);   // smallest level
            // Amplitude of the largest level, 14 dB.
            Assert.Equal(Math.Pow(10, 0.7), b.GetMeanLevel(), 1);
            // Amplitude of the smallest level, -6 dB: 10^(-0.3), about 0.501.
            Assert.Equal(Math.Pow(10, -0.3), b.GetMeanPhaseLevel(), 2);
            // Largest of the phases 0.5, -1 and 2.
            Assert.Equal(2.0, b.GetMeanInterpolated(), 2);
            // Smallest of the phases.
            Assert.Equal(-1.0, b.GetPeakInterpolated(), 2);
        }

        [Fact]
        public void BandAverages()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            SplineCurve c = Curve(grid, new double[] { 0.0, 20.0, 10.0 }, new double[] { 0.5, -1.0, 2.0 }, 0.0);
            // The span runs from band 1's lower edge to band 2's upper edge; mid is the border
            // between the two bands.
            double lo = grid.LowerEdge(1), mid = grid.UpperEdge(1), hi = grid.UpperEdge(2);
            // The expected mean power weights each band by its Hz width: 20 dB is power 100 and 10
            // dB is power 10.
            double power = ((mid - lo) * 100.0 + (hi - mid) * 10.0) / (hi - lo);
            // Edges are converted to octave positions for the calls that take octaves.
            double low = OctaveScale.FrequencyToOctave(lo), high = OctaveScale.FrequencyToOctave(hi);

            c.GetBandAverageCentered(low, high, out double level, out double phase);
            Assert.Equal(10 * Math.Log10(power), level, 2);
            // The phase is read at the middle of the span, inside band 2.
            Assert.Equal(2.0, phase, 2);
            // The same span, given as centre and width in octaves, must give the same level.
            c.GetBandAverage(0.5 * (low + high), high - low, out double level2, out _);
            Assert.Equal(level, level2, 9);
            c.GetBandAverageDb(0.5 * (low + high), high - low, out double amplitude, out _);
            // GetBandAverageDb returns the level as an amplitude, the square root of the mean
            // power.
            Assert.Equal(Math.Sqrt(power), amplitude, 2);
            // The band mean averages dB over the bands it spans.
            c.GetBandMean(grid.PositionToOctave(1), grid.PositionToOctave(2), out double mean);
            // The mean of 20 and 10 dB is 15, unlike the power-weighted level above.
            Assert.Equal(15.0, mean, 2);
        }

        [Fact]
        public void RefreshInvertsPolarity()
        {
            var grid = new SpectrumGrid(250.0, 3, 2);
            // Levels of 3 and 4 dB, phases of 0.5 and -1.
            SplineCurve c = Curve(grid, new double[] { 3.0, 4.0 }, new double[] { 0.5, -1.0 }, 0.0);
            // Refresh inverts polarity: levels stay the same, and each phase gains pi and is
            // wrapped back.
            c.Refresh();
            c.ExportData(out _, out double[] l, out double[] p, out _);
            Assert.Equal(new[] { 3.0, 4.0 }, l);
            // 0.5 + pi exceeds pi, so it wraps to 0.5 - pi, about -2.64.
            Assert.Equal(0.5 - Math.PI, p[0], 2);
            // -1 + pi, about 2.14, needs no wrapping.
            Assert.Equal(Math.PI - 1.0, p[1], 2);
            var s = new SplineSurface(grid.Clone());
            // ApplyDb takes amplitudes, so 1.0 is unit amplitude and the rectangular parts are
            // plain cosines and sines.
            s.ApplyDb(grid.Clone(), new double[] { 1.0, 1.0 }, new double[] { 0.5, -1.0 }, 0.0);
            s.Refresh();
            s.ExportMagnitude(out _, out double[] re, out double[] im, out _);
            // Inverted polarity negates the rectangular parts: -cos(0.5) in band 0 and -sin(-1) in
            // band 1.
            Assert.Equal(-Math.Cos(0.5), re[0], 0.002);
            Assert.Equal(-Math.Sin(-1.0), im[1], 0.002);
            // Real/imaginary storage: both parts change sign.
            var f = new SmoothingFilter(grid.Clone());
            f.ApplyData(grid.Clone(), new double[] { 3.0, 4.0 }, new double[] { 0.5, -1.0 }, 0.0);
            f.Refresh();
            f.ExportData(out _, out l, out p, out _);
            // Read back in dB form, the phases match those of the inverted curve.
            Assert.Equal(0.5 - Math.PI, p[0], 2);
            Assert.Equal(Math.PI - 1.0, p[1], 2);
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void AddMatchesCascadeOfTheTwin(string kind)
        {
            // Two six-band responses with unrelated levels and phases; their delays differ by 0.5
            // ms.
            var grid = new SpectrumGrid(250.0, 3, 6);
            double[] l1 = { 0, 3, 6, -3, 1, 2 }, p1 = { 0.1, 0.2, -0.3, 1.0, -2.0, 0.0 };
            double[] l2 = { -1, 0, 2, 4, 0, -6 }, p2 = { 0.5, -0.5, 1.5, 0.0, 3.0, -1.0 };
            // a and a2 hold identical data, so Add and AddAll can be checked against the same sum.
            CombinableBuffer a = Make(kind, grid), a2 = Make(kind, grid.Clone()), b = Make(kind, grid.Clone());
            a.ApplyData(grid.Clone(), C(l1), C(p1), 0.001);
            a2.ApplyData(grid.Clone(), C(l1), C(p1), 0.001);
            b.ApplyData(grid.Clone(), C(l2), C(p2), 0.0015);
            // The same two responses in the fixed-format FrequencyResponse.
            FrequencyResponse ra = Response(grid.Clone(), l1, p1, 0.001);
            FrequencyResponse rb = Response(grid.Clone(), l2, p2, 0.0015);

            a.Add(b);
            a2.AddAll(new[] { b });
            // Cascade on the fixed-format twin is expected to give the same complex sum as Add.
            ra.Cascade(rb);
            ra.Export(out _, out double[] rl, out double[] rp, out double rd);
            // The sums keep a's delay of 0.001 s, the smaller of the two.
            Assert.Equal(0.001, rd, 12);
            foreach (CombinableBuffer sum in new[] { a, a2 })
            {
                sum.ExportData(out _, out double[] l, out double[] p, out double d);
                Assert.Equal(0.001, d, 12);
                for (int i = 0; i < 6; i++)
                {
                    // Independent sum: the later response carries the extra 0.5 ms as phase.
                    double f = grid.BandFrequency(i);
                    // Real part of the expected sum, with each level taken as amplitude 10^(L/20);
                    // y below is the imaginary part.
                    double x = Math.Pow(10, l1[i] / 20) * Math.Cos(p1[i]) + Math.Pow(10, l2[i] / 20) * Math.Cos(p2[i] - 2 * Math.PI * f * 0.0005);
                    double y = Math.Pow(10, l1[i] / 20) * Math.Sin(p1[i]) + Math.Pow(10, l2[i] / 20) * Math.Sin(p2[i] - 2 * Math.PI * f * 0.0005);
                    // Tolerances of 0.02 dB and 0.005 rad leave room for the fixed-format twin,
                    // whose levels are rounded to 0.01 dB on load (see
                    // LoadQuantizesClampsAndWraps).
                    Assert.Equal(20 * Math.Log10(Math.Sqrt(x * x + y * y)), l[i], 0.02);
                    Assert.Equal(Math.Atan2(y, x), p[i], 0.005);
                    Assert.Equal(rl[i], l[i], 0.02);
                    Assert.Equal(rp[i], p[i], 0.005);
                }
            }
        }

        [Fact]
        public void SendToConvertsBetweenStorageForms()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            double[] db = { 0.0, 20.0, -6.0 }, ph = { 0.5, -1.0, 2.0 };
            SplineCurve curve = Curve(grid, db, ph, 0.003);
            var smooth = new SmoothingFilter(grid.Clone());
            var surface = new SplineSurface(grid.Clone());
            var back = new SplineCurve(grid.Clone());
            // The storage form changes on each hop: curve to smoothing filter, filter to surface,
            // surface back to a curve; dB, phase and delay must survive all three.
            curve.SendTo(smooth);
            smooth.SendTo(surface);
            surface.SendTo(back);
            foreach (FrequencyResponse2 r in new FrequencyResponse2[] { smooth, surface, back })
            {
                AssertDb(r, db, ph);
                Assert.Equal(0.003, r.Delay);
            }
        }

        [Fact]
        public void CurvesAndSpectraBuiltFromTheirTwins()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            double[] db = { 0.0, 20.0, -6.0 }, ph = { 0.5, -1.0, 2.0 };
            // FrequencyResponse holding the reference data; it is the source for the constructors
            // below.
            FrequencyResponse response = Response(grid, db, ph, 0.003);
            var curve = new SplineCurve(response);
            AssertDb(curve, db, ph);
            Assert.Equal(0.003, curve.Delay);
            // ExportLinear on both spectrum types returns values equal to the loaded dB levels,
            // compared exactly.
            new DecibelSpectrum(response).ExportLinear(out _, out double[] l1);
            new PageMeterCalibrated(response).ExportLinear(out _, out double[] l2);
            Assert.Equal(db, l1);
            Assert.Equal(db, l2);

            // SpectralCurve takes amplitudes and a second array; the surface built from it reports
            // that second array as its phases.
            var spectral = new SpectralCurve(grid.Clone());
            spectral.Load(grid.Clone(), new double[] { 1.0, 10.0, 0.5 }, new double[] { 0.5, -1.0, 2.0 }, 0.0);
            // The amplitudes pass through PowerSpectrum unchanged, compared exactly.
            new PowerSpectrum(spectral).ExportNormalized(out _, out double[] amplitudes);
            Assert.Equal(new[] { 1.0, 10.0, 0.5 }, amplitudes);
            // ExportDb gives amplitudes, so the surface reports the same 1, 10 and 0.5.
            new SplineSurface(spectral).ExportDb(out _, out double[] a, out double[] p, out _);
            Assert.Equal(new[] { 1.0, 10.0, 0.5 }, a);
            Assert.Equal(ph, p);

            // A spectrum hands its levels to a response curve with zero phase.
            var target = new SplineCurve(grid.Clone());
            new DecibelSpectrum(response).Apply(target);
            // new double[3] is three zeros, the phase the spectrum hands over.
            AssertDb(target, db, new double[3]);
        }

        [Fact]
        public void AddResamplesOtherShapes()
        {
            var grid = new SpectrumGrid(250.0, 3, 6);
            // Both inputs are 0 dB with zero phase and zero delay, but b lies on a grid of a
            // different shape.
            SplineCurve a = Curve(grid, new double[6], new double[6], 0.0);
            SplineCurve b = Curve(new SpectrumGrid(125.0, 1, 6), new double[6], new double[6], 0.0);
            // Add resamples b onto a's grid, and a keeps its own shape.
            a.Add(b);
            a.ExportData(out SpectrumGrid bands, out double[] l, out _, out _);
            Assert.True(bands.HasSameShape(grid));
            // Two unit amplitudes in phase sum to 2: 20*log10(2), about 6.02 dB, in every band.
            Assert.All(l, v => Assert.Equal(20 * Math.Log10(2), v, 1));
        }

        [Fact]
        public void CreateFromAndRescaled()
        {
            // Power grows as f: the Hz-mean over [lo, hi] is c*(lo+hi)/2.
            var third = new SpectrumGrid(125.0, 3, 16);
            // A level of 10*log10(f/1000) makes power f/1000, rising as f.
            double[] tilt = Fill(16, i => 10 * Math.Log10(third.BandFrequency(i) / 1000.0));
            // Phase 0.1*i tags each source band, so the test can see which band was picked as
            // nearest.
            SplineCurve c = Curve(third, tilt, Fill(16, i => 0.1 * i), 0.002);

            var octave = new SpectrumGrid(250.0, 1, 4);
            // CreateFrom averages power over each octave band, so the level becomes 10*log10 of
            // the Hz-mean (lo+hi)/2/1000; the delay carries over.
            SplineCurve o = c.CreateFrom(octave);
            o.ExportData(out SpectrumGrid bands, out double[] l, out double[] p, out double d);
            Assert.True(bands.HasSameShape(octave));
            Assert.Equal(0.002, d);
            for (int j = 0; j < 4; j++)
            {
                Assert.Equal(10 * Math.Log10(0.5 * (octave.LowerEdge(j) + octave.UpperEdge(j)) / 1000.0), l[j], 0.05);
                Assert.Equal(0.1 * (3 + 3 * j), p[j], 2);   // nearest source band
            }

            // Rescaled(1.0) averages each band over one octave around its centre. With power f,
            // the mean over f*2^-0.5..f*2^0.5 is f times 0.5*(2^-0.5+2^0.5), about 1.0607, a gain
            // near 0.256 dB.
            SplineCurve r = c.Rescaled(1.0);
            r.ExportData(out _, out double[] rl, out _, out _);
            double gain = 10 * Math.Log10(0.5 * (Math.Pow(2, -0.5) + Math.Pow(2, 0.5)));
            for (int i = 0; i < 16; i++) Assert.Equal(tilt[i] + gain, rl[i], 0.05);
            // A bandwidth of one band on the same grid is a plain copy.
            c.Rescaled(1.0 / 3).ExportData(out _, out double[] same, out _, out _);
            for (int i = 0; i < 16; i++) Assert.Equal(tilt[i], same[i], 2);
        }

        [Theory]
        [InlineData("smoothing")]
        [InlineData("checker")]
        public void SmoothingScaledAndResampled(string kind)
        {
            // The same tilted data as CreateFromAndRescaled, run through SmoothingFilter and
            // through SmoothingFilterChecker; both must meet the same expected values.
            var third = new SpectrumGrid(125.0, 3, 16);
            double[] tilt = Fill(16, i => 10 * Math.Log10(third.BandFrequency(i) / 1000.0));
            var octave = new SpectrumGrid(250.0, 1, 4);
            FrequencyResponse2 scaled, resampled;
            if (kind == "smoothing")
            {
                var s = new SmoothingFilter(third);
                s.ApplyData(third.Clone(), C(tilt), new double[16], 0.0);
                // Scaled and Resampled are expected to follow the same formulas as Rescaled and
                // CreateFrom above, within a tighter 0.01 dB.
                scaled = s.Scaled(1.0);
                resampled = s.Resampled(octave);
            }
            else
            {
                var s = new SmoothingFilterChecker(third);
                s.ApplyData(third.Clone(), C(tilt), new double[16], 0.0);
                scaled = s.Scaled(1.0);
                resampled = s.Resampled(octave);
            }
            scaled.ExportData(out _, out double[] sl, out _, out _);
            double gain = 10 * Math.Log10(0.5 * (Math.Pow(2, -0.5) + Math.Pow(2, 0.5)));
            for (int i = 0; i < 16; i++) Assert.Equal(tilt[i] + gain, sl[i], 0.01);
            resampled.ExportData(out SpectrumGrid bands, out double[] rl, out _, out _);
            Assert.True(bands.HasSameShape(octave));
            // Each octave band level is 10*log10 of the Hz-mean power (lo+hi)/2/1000.
            for (int j = 0; j < 4; j++)
                Assert.Equal(10 * Math.Log10(0.5 * (octave.LowerEdge(j) + octave.UpperEdge(j)) / 1000.0), rl[j], 0.01);
        }

        [Fact]
        public void CurveSerializeRoundTrip()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            // Levels and phases that round-trip exactly and are compared without tolerance.
            SplineCurve c = Curve(grid, new double[] { 1.25, -3.5, 40.0 }, new double[] { 0.5, -1.0, 2.0 }, 0.004);
            var buffer = new BinaryBuffer();
            c.Serialize(buffer);
            // End of the record, used to check that Deserialize reads exactly that far.
            long end = buffer.GetPosition();
            buffer.SetPosition(0);
            // The reader starts on a different grid, so the shape check shows that the grid came
            // from the stream.
            var read = new SplineCurve(new SpectrumGrid(31.25, 1, 10));
            // Deserialize returns 0 on success.
            Assert.Equal(0, read.Deserialize(buffer));
            Assert.Equal(end, buffer.GetPosition());
            read.ExportData(out SpectrumGrid bands, out double[] l, out double[] p, out double d);
            Assert.True(bands.HasSameShape(grid));
            Assert.Equal(new[] { 1.25, -3.5, 40.0 }, l);
            Assert.Equal(new[] { 0.5, -1.0, 2.0 }, p);
            Assert.Equal(0.004, d);

            var bad = new BinaryBuffer();
            // An 8-byte record whose first field gives its size, followed by two 16-bit fields,
            // the first of them 2.
            bad.WriteInt32(8); bad.WriteInt16(2); bad.WriteInt16(0);
            bad.SetPosition(0);
            // The reader returns -1 for this record yet leaves the position at byte 8, the end
            // named by the size field.
            Assert.Equal(-1, read.Deserialize(bad));
            Assert.Equal(8, bad.GetPosition());
        }

        // ---- FrequencyResponse, the fixed-format twin ----

        static FrequencyResponse Response(SpectrumGrid grid, double[] levels, double[] angles, double delay)
        {
            // Builds a FrequencyResponse on grid and loads dB levels, phase angles and delay;
            // unlike Curve, it passes the arrays without copying.
            var r = new FrequencyResponse(grid);
            r.Load(grid, levels, angles, delay);
            return r;
        }

        [Fact]
        public void LoadQuantizesClampsAndWraps()
        {
            var grid = new SpectrumGrid(250.0, 3, 4);
            // Each input tests one load rule: 12.346 dB for rounding, 250 and -300 dB for the
            // limits, and 4.0 rad for phase wrapping.
            FrequencyResponse r = Response(grid, new double[] { 12.346, 250.0, -300.0, 0.0 }, new double[] { 0.5, 4.0, -1.0, 0.0 }, 0.01);
            r.Export(out SpectrumGrid bands, out double[] l, out double[] p, out double d);
            Assert.True(bands.HasSameShape(grid));
            // Levels are rounded to 0.01 dB and held within -200..200 dB.
            Assert.Equal(new[] { 12.35, 200.0, -200.0, 0.0 }, l);
            Assert.Equal(0.5, p[0], 9);
            // 4.0 rad lies above pi, so it is stored one turn lower, about -2.28.
            Assert.Equal(4.0 - 2 * Math.PI, p[1], 3);
            Assert.Equal(0.01, d);
            Assert.Equal(200.0, r.GetMaxMagnitude(), 9);
            Assert.Equal(-200.0, r.GetMinMagnitude(), 9);
            // The wrapped -2.28 is now the smallest phase, below -1.
            Assert.Equal(4.0 - 2 * Math.PI, r.GetMinPhase(), 3);
            // OffsetMagnitudes adds to every level: 200 becomes 199.5 and 12.35 becomes 11.85.
            r.OffsetMagnitudes(-0.5);
            Assert.Equal(199.5, r.GetMaxMagnitude(), 9);
            Assert.Equal(11.85, r.GetMagnitude(grid.PositionToOctave(0)), 9);
            r.UnwrapPhases();
            Assert.Equal(0.5 - Math.PI, r.GetPhase(grid.PositionToOctave(0)), 3);
        }

        [Theory]
        [InlineData(1, 9.0, 0.7, 0.005)]    // Parallel adds levels, phases and delays
        [InlineData(2, 3.0, 0.3, -0.001)]   // Series subtracts them
        public void ParallelAndSeries(int mode, double level, double phase, double delay)
        {
            // b's grid differs in shape from a's, but with constant values any resampling of b
            // still gives 3 dB and 0.2 rad.
            var grid = new SpectrumGrid(250.0, 3, 2);
            FrequencyResponse a = Response(grid, new double[] { 6, 6 }, new double[] { 0.5, 0.5 }, 0.002);
            FrequencyResponse b = Response(new SpectrumGrid(250.0, 1, 2), new double[] { 3, 3 }, new double[] { 0.2, 0.2 }, 0.003);
            if (mode == 1) a.Parallel(b); else a.Series(b);
            a.Export(out SpectrumGrid bands, out double[] l, out double[] p, out double d);
            // The result keeps a's grid.
            Assert.True(bands.HasSameShape(grid));
            Assert.All(l, v => Assert.Equal(level, v, 2));
            Assert.All(p, v => Assert.Equal(phase, v, 3));
            Assert.Equal(delay, d, 12);
        }

        [Fact]
        public void ResampleFollowsTheSpline()
        {
            var third = new SpectrumGrid(125.0, 3, 16);
            // The level rises 3 dB per octave of band position.
            double[] tilt = Fill(16, i => 3 * OctaveScale.FrequencyToOctave(third.BandFrequency(i)));
            FrequencyResponse r = Response(third, tilt, Fill(16, i => 0.1 * i), 0.002);
            var octave = new SpectrumGrid(250.0, 1, 4);
            // Resample reads the curve at each new band's frequency rather than averaging power,
            // so each level is 3 times the octave position of that frequency.
            FrequencyResponse o = r.Resample(octave);
            o.Export(out SpectrumGrid bands, out double[] l, out double[] p, out double d);
            Assert.True(bands.HasSameShape(octave));
            Assert.Equal(0.002, d);
            for (int j = 0; j < 4; j++)
            {
                Assert.Equal(3 * OctaveScale.FrequencyToOctave(octave.BandFrequency(j)), l[j], 1);
                // The phase comes from the nearest source band, index 3+3j.
                Assert.Equal(0.1 * (3 + 3 * j), p[j], 3);
            }
        }

        [Fact]
        public void BandNoiseIntegrationAndTotalPower()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            // Levels of 0, 20 and 10 dB, which are powers 1, 100 and 10.
            FrequencyResponse r = Response(grid, new double[] { 0.0, 20.0, 10.0 }, new double[] { 0.5, -1.0, 2.0 }, 0.001);
            double lo = grid.LowerEdge(1), mid = grid.UpperEdge(1), hi = grid.UpperEdge(2);
            double power = ((mid - lo) * 100.0 + (hi - mid) * 10.0) / (hi - lo);
            double low = OctaveScale.FrequencyToOctave(lo), high = OctaveScale.FrequencyToOctave(hi);
            // IntegrateNoise weights band powers by Hz width over the span, like GetBandAverage on
            // the curves.
            r.IntegrateNoise(0.5 * (low + high), high - low, out double level, out double angle);
            Assert.Equal(10 * Math.Log10(power), level, 2);
            // The angle is that of band 2, which holds the middle of the span.
            Assert.Equal(2.0, angle, 3);
            // Total power sums the band powers without width weighting: 1+100+10 = 111, about
            // 20.45 dB.
            Assert.Equal(10 * Math.Log10(1 + 100 + 10), r.GetTotalPowerDb(), 2);

            // Onto an octave grid whose middle band covers 1/3-octave bands 0..2 exactly.
            var octave = new SpectrumGrid(grid.BandFrequency(1), 1, 1);
            // CreateFromGrid averages power over the three bands by Hz width; the phase comes from
            // band 1 at the centre, and the delay carries over.
            FrequencyResponse o = r.CreateFromGrid(octave);
            o.Export(out _, out double[] l, out double[] p, out double d);
            double total = (Bw(grid, 0) * 1 + Bw(grid, 1) * 100 + Bw(grid, 2) * 10) / (grid.UpperEdge(2) - grid.LowerEdge(0));
            Assert.Equal(10 * Math.Log10(total), l[0], 2);
            Assert.Equal(-1.0, p[0], 3);
            Assert.Equal(0.001, d);
            r.CreateWithNoise(octave).Export(out _, out double[] n, out _, out _);
            // CreateWithNoise adds 10*log10 of the target band's Hz width to that averaged level.
            Assert.Equal(l[0] + 10 * Math.Log10(Bw(octave, 0)), n[0], 2);
        }

        [Fact]
        public void ApplyDelayFromLinearSpectrum()
        {
            // 24000 one-hertz bins of constant magnitude 2 with the delay phase.
            DelayedSpectrum(24000, out double[] magnitude, out double[] phase);
            var r = new FrequencyResponse(new SpectrumGrid(250.0, 3, 3));
            // ApplyDelay fills the response from the linear spectrum, moves the delay into Delay,
            // and gives the response the Fine preset's grid shape.
            r.ApplyDelay(magnitude, phase, 1.0);
            Assert.Equal(Tau, r.Delay, 6);
            r.Export(out SpectrumGrid bands, out double[] l, out double[] p, out _);
            Assert.True(bands.HasSameShape(LogResolutionFactory.Create(Preset.Fine)));
            for (int i = 0; i < bands.BandCount; i++)
            {
                // Magnitude 2 is 6.02 dB, and with the delay removed the phase is near 0.
                Assert.Equal(6.02, l[i], 2);
                Assert.Equal(0.0, p[i], 2);
            }
        }

        [Fact]
        public void ResponseSerializeRoundTrip()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            FrequencyResponse r = Response(grid, new double[] { 1.25, -3.5, 40.0 }, new double[] { 0.5, -1.0, 2.0 }, 0.004);
            var buffer = new BinaryBuffer();
            r.Serialize(buffer);
            long end = buffer.GetPosition();
            buffer.SetPosition(0);
            // The reader starts on another grid, so Deserialize must replace it.
            var read = new FrequencyResponse(new SpectrumGrid(31.25, 1, 10));
            Assert.Equal(0, read.Deserialize(buffer));
            Assert.Equal(end, buffer.GetPosition());
            read.Export(out SpectrumGrid bands, out double[] l, out double[] p, out double d);
            Assert.True(bands.HasSameShape(grid));
            Assert.Equal(new[] { 1.25, -3.5, 40.0 }, l);
            Assert.Equal(new[] { 0.5, -1.0, 2.0 }, p);
            Assert.Equal(0.004, d);

            // Version 0 records hold plain shorts.
            var old = new BinaryBuffer();
            // Header: a size field written as 0 and filled in below, then two 16-bit fields of 0.
            old.WriteInt32(0); old.WriteInt16(0); old.WriteInt16(0);
            // The grid is written by its own Serialize.
            grid.Serialize(old);
            old.WriteInt32(0);
            // Two levels as shorts in hundredths of a dB: 150 reads as 1.5 and -75 as -0.75.
            old.WriteInt32(2); old.WriteInt16(150); old.WriteInt16(-75);
            // Two phases as shorts in thousandths of a radian: 500 reads as 0.5 and -250 as -0.25.
            old.WriteInt32(2); old.WriteInt16(500); old.WriteInt16(-250);
            // The delay as a double, 0.5 s.
            old.WriteDouble(0.5);
            long size = old.GetPosition();
            // Back-fills the size field with the record length, then rewinds to read.
            old.SetPosition(0); old.WriteInt32((int)size);
            old.SetPosition(0);
            Assert.Equal(0, read.Deserialize(old));
            read.Export(out _, out l, out p, out d);
            Assert.Equal(new[] { 1.5, -0.75 }, l);
            Assert.Equal(new[] { 0.5, -0.25 }, p);
            Assert.Equal(0.5, d);
        }

        // ---- SpectralCurve ----

        [Fact]
        public void SpectralCurveFitFromSignal()
        {
            // Magnitude sqrt(i) makes the power equal to i, rising as f; phase 0.0001*i rises
            // linearly with frequency.
            double[] magnitude = Fill(24000, i => Math.Sqrt(i));
            double[] phase = Fill(24000, i => 0.0001 * i);
            var c = new SpectralCurve(new SpectrumGrid(250.0, 3, 3));
            // FitFromSignal gives the curve the Fine preset's axis shape, as the next assert
            // checks.
            c.FitFromSignal(magnitude, phase, 1.0);
            SpectrumGrid axis = c.Axis;
            Assert.True(axis.HasSameShape(LogResolutionFactory.Create(Preset.Fine)));
            // Octave position 0 is read below; the test expects it to fall in the band holding
            // 1000 Hz.
            int k = axis.FrequencyToBand(1000.0);
            double lo = axis.LowerEdge(k), hi = axis.UpperEdge(k);
            // The amplitude is the root of the Hz-mean power, sqrt((lo+hi)/2).
            Assert.Equal(Math.Sqrt(0.5 * (lo + hi)), c.AmplitudeAt(0.0), 2);
            // The expected delay is the band mean of 0.0001*f, cut down to whole thousandths.
            Assert.Equal(0.001 * Math.Floor(1000 * 0.0001 * 0.5 * (lo + hi)), c.DelayAt(0.0), 9);
        }

        [Fact]
        public void SpectralCurveLookupsExtremaAndBandRms()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            var c = new SpectralCurve(grid);
            // The second array holds delays: 0.0019, -0.25 and 0.5.
            c.Load(grid, new double[] { 1.0, 10.0, 2.0 }, new double[] { 0.0019, -0.25, 0.5 }, 0.0);
            Assert.Equal(10.0, c.AmplitudeAt(grid.PositionToOctave(1)), 6);
            // Load rounds 0.0019 to the nearest thousandth, 0.002.
            Assert.Equal(0.002, c.DelayAt(grid.PositionToOctave(0)), 9);
            Assert.Equal(10.0, c.MaxAmplitude(), 6);
            Assert.Equal(1.0, c.MinAmplitude(), 6);
            Assert.Equal(0.5, c.MaxDelay(), 9);
            Assert.Equal(-0.25, c.MinDelay(), 9);
            c.SetAmplitudeAt(grid.PositionToOctave(0), 20.0);
            // SetDelayAt cuts 0.0019 down to 0.001 rather than rounding it.
            c.SetDelayAt(grid.PositionToOctave(0), 0.0019);
            Assert.Equal(20.0, c.MaxAmplitude(), 6);
            Assert.Equal(0.001, c.DelayAt(grid.PositionToOctave(0)), 9);

            double lo = grid.LowerEdge(1), mid = grid.UpperEdge(1), hi = grid.UpperEdge(2);
            // Amplitudes 10 and 2 are powers 100 and 4, weighted by Hz width as in BandAverages.
            double power = ((mid - lo) * 100.0 + (hi - mid) * 4.0) / (hi - lo);
            double low = OctaveScale.FrequencyToOctave(lo), high = OctaveScale.FrequencyToOctave(hi);
            c.GetBandRms(0.5 * (low + high), high - low, out double rms, out double delay);
            Assert.Equal(Math.Sqrt(power), rms, 4);
            // The delay is that of band 2, which holds the middle of the span.
            Assert.Equal(0.5, delay, 9);

            // One band covering the three source bands, as in BandNoiseIntegrationAndTotalPower.
            var one = new SpectrumGrid(grid.BandFrequency(1), 1, 1);
            SpectralCurve r = c.Resample(one);
            // Band 0 now has amplitude 20, so powers 400, 100 and 4 are averaged by Hz width, and
            // the amplitude is the root of that mean.
            double total = (Bw(grid, 0) * 400 + Bw(grid, 1) * 100 + Bw(grid, 2) * 4) / (grid.UpperEdge(2) - grid.LowerEdge(0));
            Assert.Equal(Math.Sqrt(total), r.AmplitudeAt(0.0), 3);
            // The delay comes from band 1, at the centre.
            Assert.Equal(-0.25, r.DelayAt(0.0), 9);
        }

        [Fact]
        public void SpectralCurveSerializeBothVersions()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            var c = new SpectralCurve(grid);
            // Amplitude 1.5 and delays on whole thousandths, so both round-trip.
            c.Load(grid, new double[] { 1.5, 10.0, 2.0 }, new double[] { 0.002, -0.25, 0.5 }, 0.0);
            var buffer = new BinaryBuffer();
            c.Serialize(buffer);
            buffer.SetPosition(0);
            var read = new SpectralCurve(new SpectrumGrid(31.25, 1, 10));
            Assert.Equal(0, read.Deserialize(buffer));
            Assert.True(read.Axis.HasSameShape(grid));
            Assert.Equal(1.5, read.AmplitudeAt(grid.PositionToOctave(0)), 6);
            Assert.Equal(-0.25, read.DelayAt(grid.PositionToOctave(1)), 9);

            // Version 0 names a preset by its bands per octave.
            var old = new BinaryBuffer();
            old.WriteInt32(0); old.WriteInt16(0); old.WriteInt16(0);
            // The value 3 names the preset the reader loads; the shape check below expects Medium.
            old.WriteInt32(3);
            // Amplitudes as floats, 4 and 5.
            old.WriteInt32(2); old.WriteSingle(4.0f); old.WriteSingle(5.0f);
            // Delays as ints in thousandths of a second: 7 reads as 0.007.
            old.WriteInt32(2); old.WriteInt32(7); old.WriteInt32(8);
            long size = old.GetPosition();
            old.SetPosition(0); old.WriteInt32((int)size);
            old.SetPosition(0);
            Assert.Equal(0, read.Deserialize(old));
            // The reader stops exactly at the end the size field gives.
            Assert.Equal(size, old.GetPosition());
            Assert.True(read.Axis.HasSameShape(LogResolutionFactory.Create(Preset.Medium)));
            Assert.Equal(5.0, read.MaxAmplitude(), 6);
            Assert.Equal(0.007, read.MinDelay(), 9);
        }
    }
}
