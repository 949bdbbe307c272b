/*
 * Tests a filter bank that cascades an analog-style design, a graphic curve and an FIR spectrum
 * into one spline curve over a log-spaced grid, along with its binary save and load, deep cloning
 * and a label-indexed list. The static Bank helper builds each filter kind the way a caller would.
 * It also exports curves to plain level, phase and delay arrays, so the tests compare numbers
 * rather than objects. FilterBankTests checks the cascade against the closed-form Butterworth
 * response and checks every bank and filter setting. FilterBinaryTests round-trips through a
 * BinaryBuffer and feeds hand-built blocks with bad headers. NamedListTests covers lookup, unique
 * naming and a truncated item count.
 */
using System;
using Xunit;

namespace Acoustics.Tests
{
    /// <summary>A bank with one filter of each kind, as a caller puts it together.</summary>
    static class Bank
    {
        /// <summary>
        /// Each call builds a new grid. The tests hand one instance to a filter and another to
        /// CreateCurve, so nothing here relies on the two being the same object.
        /// </summary>
        public static SpectrumGrid Medium() => LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium);

        // Butterworth low-pass, 2nd order, 1 kHz.
        public static ShapedFilterChannel Iir() => new ShapedFilterChannel
        {
            Design = new FilterDesign(FilterType.LowPass, FilterShape.Butterworth, 2, 1, 0, FilterAlignment.Db3, 1000)
        };

        // A flat curve: `level` dB and `phase` rad in every band.
        public static GraphicFilter Graphic(SpectrumGrid grid, double level, double phase)
        {
            var filter = new GraphicFilter();
            var levels = new double[grid.BandCount];
            var phases = new double[grid.BandCount];
            for (int i = 0; i < levels.Length; i++) { levels[i] = level; phases[i] = phase; }
            // The final argument is the curve's delay; with 0, a graphic filter adds nothing to a
            // cascade's exported delay.
            filter.Curve.ApplyData(grid, levels, phases, 0);
            return filter;
        }

        // FIR spectrum of 0.5 * exp(-j 2 pi f delay), 513 bins of a 1024-point transform at 48 kHz.
        public static FilterWrapper Fir(double delay)
        {
            // 513 is 1024 / 2 + 1: the DC-to-Nyquist bins of a real 1024-point transform.
            var re = new double[513];
            var im = new double[513];
            for (int k = 0; k < re.Length; k++)
            {
                // Bin k sits at k * 46.875 Hz. For a delay of 0.001, bin 10 is 468.75 Hz and its
                // angle is -2π * 0.46875 ≈ -2.945 rad.
                double angle = -2 * Math.PI * k * 48000.0 / 1024 * delay;
                re[k] = 0.5 * Math.Cos(angle);
                im[k] = 0.5 * Math.Sin(angle);
            }
            // SamplingRate is set after construction so the bins map to hertz at 48 kHz.
            var signal = new FourierSignal(FourierSignal.SignalDomain.Frequency, true, re, im, true) { SamplingRate = 48000 };
            return new FilterWrapper { Signal = signal };
        }

        /// <summary>
        /// The order IIR, graphic, FIR fixes indices 0, 1 and 2; the binary and clone tests cast by
        /// those indices.
        /// </summary>
        public static UnityFilterSet ThreeKinds()
        {
            var bank = new UnityFilterSet();
            bank.Filters.AddItem(Iir());
            bank.Filters.AddItem(Graphic(Medium(), -3, 0.5));
            bank.Filters.AddItem(Fir(0.001));
            return bank;
        }

        public static void Export(SplineCurve curve, out double[] levels, out double[] phases, out double delay)
        {
            curve.ExportData(out _, out levels, out phases, out delay);
        }

        /// <summary>
        /// Uses exact equality with no tolerance, so it only passes when the two curves export
        /// bit-identical arrays, as after a clone or a round trip.
        /// </summary>
        public static void AssertSameCurve(SplineCurve expected, SplineCurve actual)
        {
            Export(expected, out double[] l1, out double[] p1, out double d1);
            Export(actual, out double[] l2, out double[] p2, out double d2);
            Assert.Equal(l1, l2);
            Assert.Equal(p1, p2);
            Assert.Equal(d1, d2);
        }
    }

    public class FilterBankTests
    {
        /// <summary>
        /// Second-order Butterworth |H|^2 = 1 / (1 + (f/fc)^4). At 1 kHz this gives -3.0103 dB; at
        /// 2 kHz it gives -10 log10(17) ≈ -12.30 dB.
        /// </summary>
        static double ButterworthDb(double f) => -10 * Math.Log10(1 + Math.Pow(f / 1000, 4));

        static double ButterworthPhase(double f)
        {
            // 0.5 / (0.5 + s + s^2) with s = j f / (sqrt2 * 1 kHz)
            double x = f / 1000 / Math.Sqrt(2);
            // The denominator is (0.5 - x^2) + j x, so the phase is minus its angle. At 1 kHz, x^2
            // = 0.5 and the result is -π/2.
            return -Math.Atan2(x, 0.5 - x * x);
        }

        [Fact]
        public void BankCascadesItsFilters()
        {
            SpectrumGrid grid = Bank.Medium();
            SplineCurve curve = Bank.ThreeKinds().CreateCurve(grid);
            Bank.Export(curve, out double[] levels, out double[] phases, out double delay);
            // Only the FIR carries delay, so the cascade reports its 1 ms. The FIR's linear phase
            // goes into the delay rather than the phases, which is why the loop below adds no FIR
            // phase.
            Assert.Equal(0.001, delay, 12);
            // From 100 Hz up (the FIR's 47 Hz bins resolve these bands): IIR + (-3 dB, 0.5 rad) + (-6.02 dB, 0 rad).
            for (int i = 6; i < grid.BandCount; i++)
            {
                double f = grid.BandFrequency(i);
                // 6.0206 dB is 20 log10(0.5), the FIR's amplitude. At 1 kHz the expected level is
                // -3.0103 - 3 - 6.0206 ≈ -12.03 dB, within 0.03 dB.
                Assert.Equal(ButterworthDb(f) - 3 - 6.0206, levels[i], 0.03);
                // The phase difference goes through MathUtil.WrapAngle before it is compared with
                // zero, so phases are compared as angles, not as raw numbers.
                Assert.Equal(0, MathUtil.WrapAngle(ButterworthPhase(f) + 0.5 - phases[i], Math.PI), 0.003);
            }
        }

        [Theory]
        [InlineData("Bypass")]
        [InlineData("Gain")]
        [InlineData("Delay")]
        [InlineData("Invert Polarity")]
        [InlineData("Mute Input")]
        public void BankSettingsActOnTheCurve(string setting)
        {
            SpectrumGrid grid = Bank.Medium();
            UnityFilterSet bank = Bank.ThreeKinds();
            // The baseline export is taken before the one setting under test changes.
            Bank.Export(bank.CreateCurve(grid), out double[] l0, out double[] p0, out double d0);
            switch (setting)
            {
                case "Bypass": bank.Bypassed = true; break;
                case "Gain": bank.Level = -6; break;
                case "Delay": bank.Offset = 0.01; break;
                case "Invert Polarity": bank.Inverted = true; break;
                case "Mute Input": bank.Reverse = true; break;
            }
            Bank.Export(bank.CreateCurve(grid), out double[] levels, out double[] phases, out double delay);
            for (int i = 0; i < levels.Length; i++)
            {
                switch (setting)
                {
                    case "Bypass":
                        // A bypassed bank ignores all three filters: every band is 0 dB and 0 rad,
                        // and the delay is 0.
                        Assert.Equal(0.0, levels[i]); Assert.Equal(0.0, phases[i]); Assert.Equal(0.0, delay); break;
                    case "Gain":
                        // Levels drop by 6 dB but stop at a -200 dB floor: a band at -197 dB ends
                        // at -200, not -203. Phases stay exactly as they were.
                        Assert.Equal(Math.Max(l0[i] - 6, -200), levels[i], 1e-9); Assert.Equal(p0[i], phases[i]); break;
                    case "Delay":
                        // The bank offset adds to the filters' delay: 0.001 + 0.01 = 0.011 s.
                        Assert.Equal(l0[i], levels[i]); Assert.Equal(d0 + 0.01, delay, 12); break;
                    case "Invert Polarity":
                        Assert.Equal(l0[i], levels[i]);
                        // Inverting polarity keeps the levels and adds π to every phase.
                        Assert.Equal(0, MathUtil.WrapAngle(p0[i] + Math.PI - phases[i], Math.PI), 0.002);
                        break;
                    case "Mute Input":
                        // Setting Reverse sends every band to the same -200 dB floor seen in the
                        // Gain case; phases and delay are not checked.
                        Assert.Equal(-200.0, levels[i]); break;
                }
            }
        }

        [Theory]
        [InlineData("Bypass", 0.0, 0.0)]
        [InlineData("Gain", -1.0, 0.0)]
        [InlineData("Delay", -3.0, 0.001)]
        public void FilterSettingsActOnItsCurve(string setting, double level, double delay)
        {
            // The curve is flat at -3 dB and 0.5 rad, so any band would do; band 16 is used as the
            // sample.
            GraphicFilter filter = Bank.Graphic(Bank.Medium(), -3, 0.5);
            if (setting == "Bypass") filter.Bypassed = true;
            if (setting == "Gain") filter.Level = 2;
            if (setting == "Delay") filter.Offset = 0.001;
            Bank.Export(filter.CreateCurve(Bank.Medium()), out double[] levels, out double[] phases, out double d);
            Assert.Equal(level, levels[16], 1e-9);
            // Bypass gives 0 dB, 0 rad and no delay. Gain 2 gives -3 + 2 = -1 dB. Offset 0.001
            // leaves the level at -3 dB and sets the delay to 0.001.
            Assert.Equal(setting == "Bypass" ? 0.0 : 0.5, phases[16], 1e-9);
            Assert.Equal(delay, d, 12);
        }

        [Fact]
        public void AcceptsTellsANeutralBank()
        {
            var bank = new UnityFilterSet();
            // An empty bank counts as neutral.
            Assert.True(bank.Accepts(false));
            // A 0 dB peak passes; a low-pass does not, unless bypassed and bypassed filters count.
            var peak = new ShapedFilterChannel { Design = new FilterDesign(FilterType.Peak, FilterShape.SallenKey, 2, 1, 0, FilterAlignment.None, 1000) };
            bank.Filters.AddItem(peak);
            bank.Filters.AddItem(Bank.Graphic(Bank.Medium(), 0, 0));
            Assert.True(bank.Accepts(false));
            ShapedFilterChannel lowPass = Bank.Iir();
            bank.Filters.AddItem(lowPass);
            Assert.False(bank.Accepts(false));
            lowPass.Bypassed = true;
            Assert.True(bank.Accepts(true));
            Assert.False(bank.Accepts(false));
            // A bank level of 1 dB makes the bank non-neutral even while every filter in it is
            // neutral.
            bank.Level = 1;
            Assert.False(bank.Accepts(true));
            bank.Bypassed = true;
            // Bypassing the whole bank follows the same argument as bypassed filters: it passes
            // with true and fails with false.
            Assert.True(bank.Accepts(true));
            Assert.False(bank.Accepts(false));
        }

        // SplineCurve.RunSelfTest mirrors each CombinableBuffer step on its fixed-format twin,
        // FrequencyResponse: both sides must export the same dB, phase and delay.
        [Theory]
        [InlineData("Add/Cascade")]
        [InlineData("Multiply/Series")]
        [InlineData("Subtract/Parallel")]
        [InlineData("Refresh/UnwrapPhases")]
        public void CombinableBufferStepsMatchTheirFrequencyResponseTwins(string pair)
        {
            SpectrumGrid grid = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
            int n = grid.BandCount;
            double[] x = new double[n], y = new double[n];
            // Band i starts at i dB and 0.1 * i rad, so band 0 is 0 dB before the offsets.
            for (int i = 0; i < n; i++) { x[i] = i; y[i] = i * 0.1; }
            var curve = new SplineCurve(grid.Clone());
            var twin = new FrequencyResponse(grid.Clone());
            curve.ApplyData(grid.Clone(), (double[])x.Clone(), (double[])y.Clone(), 0.5);
            twin.Load(grid.Clone(), (double[])x.Clone(), (double[])y.Clone(), 0.5);
            // After this, band 0 is -95 dB, the value Refresh leaves unchanged below.
            curve.SetLevel(-95);
            twin.OffsetMagnitudes(-95);
            SplineCurve other = curve.Clone();
            FrequencyResponse otherTwin = twin.Clone();
            other.SetLevel(3);
            otherTwin.OffsetMagnitudes(3);
            // The other side ends at band 0 = -92 dB with a delay of 0.5 + 0.002 = 0.502 s.
            other.AddOffset(0.002);
            otherTwin.AddOffset(0.002);

            double band0, delay;
            switch (pair)
            {
                case "Add/Cascade":
                    curve.Add(other); twin.Cascade(otherTwin);
                    // Sum of -95 dB and -92 dB, 2 ms apart: 2 pi * 0.002 * f turns the later one.
                    double f0 = grid.BandFrequency(0), turn = -2 * Math.PI * 0.002 * f0;
                    // a ≈ 1.778e-5 and b ≈ 2.512e-5 are the linear amplitudes. The power of their
                    // complex sum, with b turned by the 2 ms delay gap, gives band 0.
                    double a = Math.Pow(10, -95 / 20.0), b = Math.Pow(10, -92 / 20.0);
                    band0 = 10 * Math.Log10(Math.Pow(a + b * Math.Cos(turn), 2) + Math.Pow(b * Math.Sin(turn), 2));
                    // Add keeps this curve's 0.5 s delay; the 2 ms gap shows up only as the phase
                    // turn.
                    delay = 0.5;
                    break;
                case "Multiply/Series":
                    curve.Multiply(other); twin.Series(otherTwin);
                    // Here the levels subtract, -95 - (-92) = -3, and so do the delays, 0.5 -
                    // 0.502 = -0.002.
                    band0 = -3; delay = -0.002;
                    break;
                case "Subtract/Parallel":
                    curve.Subtract(other); twin.Parallel(otherTwin);
                    // Here the levels add, -95 + (-92) = -187, and so do the delays, 0.5 + 0.502 =
                    // 1.002.
                    band0 = -187; delay = 1.002;
                    break;
                default:
                    curve.Refresh(); twin.UnwrapPhases();
                    band0 = -95; delay = 0.5;
                    break;
            }
            curve.ExportData(out _, out double[] l1, out double[] p1, out double d1);
            twin.Export(out _, out double[] l2, out double[] p2, out double d2);
            // Band 0 is checked against the worked value within 0.011 dB; the loop below then
            // checks that every band matches the twin.
            Assert.Equal(band0, l1[0], 0.011);
            Assert.Equal(delay, d1, 12);
            Assert.Equal(d2, d1, 12);
            for (int i = 0; i < n; i++)
            {
                Assert.Equal(l2[i], l1[i], 0.011);
                Assert.Equal(0, MathUtil.WrapAngle(p1[i] - p2[i], Math.PI), 0.0021);
            }
        }
    }

    public class FilterBinaryTests
    {
        /// <summary>
        /// Deserialize must return 0, and the read position must end at the buffer's byte count, so
        /// the reader consumes exactly what the writer wrote.
        /// </summary>
        static T RoundTrip<T>(ISerializer source, T target) where T : IDeserializer
        {
            var buffer = new BinaryBuffer();
            source.Serialize(buffer);
            buffer.SetPosition(0);
            Assert.Equal(0, target.Deserialize(buffer));
            Assert.Equal((long)buffer.ToBytes().Length, buffer.GetPosition());
            return target;
        }

        [Fact]
        public void BankSavesAndLoadsEveryFilterKindAndSetting()
        {
            UnityFilterSet bank = Bank.ThreeKinds();
            // Every bank flag is set away from its default, so the round trip proves each one is
            // stored.
            bank.Bypassed = true; bank.Reverse = true; bank.Inverted = true; bank.Level = -2.5; bank.Offset = 0.003;
            var design = new FilterDesign(FilterType.HighPass, FilterShape.Bessel, 3, 0.7, 1.5, FilterAlignment.PhaseMatched, 250);
            ((ShapedFilterChannel)bank.Filters[0]).Design = design;
            bank.Filters[1].Name = "G1";
            bank.Filters[1].Label = "Graphic one";
            bank.Filters[1].Level = 1.25;
            bank.Filters[2].Offset = 0.0005;
            bank.Filters[2].Bypassed = true;
            // A 40000-character label is more than a signed 16-bit count can hold, so this checks
            // that long strings survive.
            bank.Filters[2].Label = new string('x', 40000);

            UnityFilterSet copy = RoundTrip(bank, new UnityFilterSet());
            Assert.True(copy.Bypassed && copy.Reverse && copy.Inverted);
            Assert.Equal(-2.5, copy.Level);
            Assert.Equal(0.003, copy.Offset);
            Assert.Equal(3, copy.Filters.Count);
            FilterDesign d = ((ShapedFilterChannel)copy.Filters[0]).Design;
            // Boxed values are compared with Equals, so 250.0 must be a double to match Frequency;
            // an int 250 would not equal it.
            Assert.Equal(new object[] { FilterType.HighPass, FilterShape.Bessel, 3, 0.7, 1.5, FilterAlignment.PhaseMatched, 250.0 },
                new object[] { d.Response, d.Family, d.Order, d.PassbandFrequency, d.Attenuation, d.Alignment, d.Frequency });
            Assert.IsType<GraphicFilter>(copy.Filters[1]);
            Assert.Equal("G1", copy.Filters[1].Name);
            Assert.Equal("Graphic one", copy.Filters[1].Label);
            Assert.Equal(1.25, copy.Filters[1].Level);
            Assert.IsType<FilterWrapper>(copy.Filters[2]);
            Assert.Equal(0.0005, copy.Filters[2].Offset);
            Assert.True(copy.Filters[2].Bypassed);
            Assert.Equal(bank.Filters[2].Label, copy.Filters[2].Label);

            // Bypass and Reverse are cleared on both sides so the curve comparison exercises the
            // filters; Inverted, Level and Offset stay set.
            bank.Bypassed = copy.Bypassed = false;
            bank.Reverse = copy.Reverse = false;
            bank.Filters[2].Bypassed = copy.Filters[2].Bypassed = false;
            Bank.AssertSameCurve(bank.CreateCurve(Bank.Medium()), copy.CreateCurve(Bank.Medium()));
        }

        [Fact]
        public void ClonesAreDeepCopies()
        {
            UnityFilterSet bank = Bank.ThreeKinds();
            SplineCurve before = bank.CreateCurve(Bank.Medium());
            // GetValue through IValueSource returns the copy under test.
            var clone = (UnityFilterSet)((IValueSource)bank).GetValue();
            Assert.NotSame(bank.Filters, clone.Filters);
            for (int i = 0; i < 3; i++)
            {
                Assert.NotSame(bank.Filters[i], clone.Filters[i]);
                Assert.IsType(bank.Filters[i].GetType(), clone.Filters[i]);
            }
            Bank.AssertSameCurve(before, clone.CreateCurve(Bank.Medium()));

            // Each layer of the clone is changed: bank, filter, design, graphic curve, FIR and
            // list. The original's curve must stay bit-identical, which shows nothing is shared.
            clone.Level = 4;
            clone.Filters[1].Offset = 1;
            ((ShapedFilterChannel)clone.Filters[0]).Design.Frequency = 50;
            ((GraphicFilter)clone.Filters[1]).Curve.SetLevel(10);
            clone.Filters[2].Level = 3;
            clone.Filters.AddItem(Bank.Iir());
            Assert.Equal(3, bank.Filters.Count);
            Bank.AssertSameCurve(before, bank.CreateCurve(Bank.Medium()));

            // The design and the list hand out copies too.
            FilterDesign design = ((ShapedFilterChannel)bank.Filters[0]).Design;
            // A copy of the design, changed here, leaves the original still low-pass.
            var designCopy = (FilterDesign)((IValueSource)design).GetValue();
            designCopy.SetResponse(FilterType.HighPass);
            Assert.Equal(FilterType.LowPass, design.Response);
            var listCopy = (UnityFilterList)((IValueSource)bank.Filters).GetValue();
            listCopy.RemoveItemAt(0);
            Assert.Equal(3, bank.Filters.Count);
        }

        static BinaryBuffer Block(short version, short flag, params int[] body)
        {
            var buffer = new BinaryBuffer();
            // The placeholder is back-patched after the body is written. With two ints the block
            // is 16 bytes: a 4-byte placeholder, two Int16s and two Int32s.
            var marker = new OffsetMarker(buffer);
            marker.WritePlaceholder();
            buffer.WriteInt16(version);
            buffer.WriteInt16(flag);
            foreach (int value in body) buffer.WriteInt32(value);
            marker.BackPatch();
            buffer.SetPosition(0);
            return buffer;
        }

        [Theory]
        [InlineData("list", 0, 0, 1, 7, -1)]     // kind code 7 is unknown
        [InlineData("list", 1, 0, 0, 0, -1)]     // tag must be 0
        [InlineData("design", 1, 0, 0, 0, -1)]   // only version 0
        [InlineData("design", 0, -1, 0, 0, 0)]   // negative flag: skipped, not read
        [InlineData("iir", 0, -1, 0, 0, 0)]
        [InlineData("graphic", 2, 0, 0, 0, -1)]  // versions 0 and 1 only
        [InlineData("fir", 1, 0, 0, 0, -1)]
        public void BadBlocksAreRefusedOrSkipped(string kind, short version, short flag, int first, int second, int expected)
        {
            // Each row gives the header version and flag, then two body ints; an expected value of
            // 0 means accepted or skipped, and -1 means refused.
            BinaryBuffer buffer = Block(version, flag, first, second);
            IDeserializer target;
            switch (kind)
            {
                case "list": target = new UnityFilterList(); break;
                case "design": target = new FilterDesign(); break;
                case "iir": target = new ShapedFilterChannel(); break;
                case "graphic": target = new GraphicFilter(); break;
                default: target = new FilterWrapper(); break;
            }
            Assert.Equal(expected, target.Deserialize(buffer));
            if (expected == 0)
            {
                // A skipped block still moves the position to its end, byte 16. A skipped design
                // keeps its default frequency of 1000 because the body is never read.
                Assert.Equal(16, buffer.GetPosition());
                if (target is FilterDesign design) Assert.Equal(1000, design.Frequency);
            }
        }
    }

    public class NamedListTests
    {
        static NamedList<ShapedFilterChannel> List(params string[] labels)
        {
            var list = new NamedList<ShapedFilterChannel>();
            foreach (string label in labels) list.AddItem(new ShapedFilterChannel { Label = label });
            return list;
        }

        [Fact]
        public void FindsItemsByLabelAndMakesUniqueNames()
        {
            NamedList<ShapedFilterChannel> list = List("Low", "Gain3", "Gain4");
            Assert.Same(list[1], list.FindByName("Gain3"));
            Assert.Null(list.FindByName("High"));
            Assert.Equal(2, list.FindIndex("Gain4"));
            // Lookup is case-sensitive.
            Assert.Equal(-1, list.FindIndex("gain4"));
            // These outputs fit counting up from the name's trailing number until a name is free.
            // Gain3 and Gain4 are taken, so the result is Gain5; "Gain" has no number and Gain1 is
            // free.
            Assert.Equal("Gain5", list.MakeUniqueName("Gain3"));
            Assert.Equal("Gain1", list.MakeUniqueName("Gain"));
            Assert.Equal("Low1", list.MakeUniqueName("Low"));
            Assert.Equal(Priority.High, list.GetNameStatus(""));
            Assert.Equal(Priority.Low, list.GetNameStatus("High"));
            Assert.Equal(Priority.Normal, list.GetNameStatus("Low"));
        }

        [Fact]
        public void SerializableListRoundTripsItsItems()
        {
            NamedList<ShapedFilterChannel> list = List("A", "B");
            list[1].Design = new FilterDesign(FilterType.HighPass, FilterShape.LinkwitzRiley, 4, 1, 0, FilterAlignment.Db6, 80);
            var buffer = new BinaryBuffer();
            list.Serialize(buffer);
            buffer.SetPosition(0);
            // The target starts with one item, "old"; a count of 2 afterwards shows that loading
            // replaces the items rather than appending.
            NamedList<ShapedFilterChannel> copy = List("old");
            Assert.Equal(0, copy.Deserialize(buffer));
            Assert.Equal(2, copy.Count);
            Assert.Equal(1, copy.FindIndex("B"));
            Assert.Equal(80, copy[1].Design.Frequency);
            Assert.Equal(FilterShape.LinkwitzRiley, copy[1].Design.Family);

            // A count larger than the block holds stops at the block end.
            var shortBlock = new BinaryBuffer();
            var marker = new OffsetMarker(shortBlock);
            marker.WritePlaceholder();
            shortBlock.WriteInt16(0);
            shortBlock.WriteInt16(0);
            // An item count of 5 with no item data after it; reading must stop at the block end
            // and return -1.
            shortBlock.WriteInt32(5);
            marker.BackPatch();
            shortBlock.SetPosition(0);
            Assert.Equal(-1, new NamedList<ShapedFilterChannel>().Deserialize(shortBlock));
        }
    }
}
