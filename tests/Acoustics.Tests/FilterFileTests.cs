/*
 * Round-trip and failure tests for the filter bank file codec. FullBank builds a bank with a value
 * set on each bank-level flag and on a field of each filter. One test saves that bank to a
 * per-test temporary file, reads it back and compares settings, FIR samples and the combined
 * response. Another checks MatchesFileBytes against the same file. The in-memory tests write to a
 * MemoryStream to check the version line each bank produces, and parse hand-built text that breaks
 * at a known line.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Acoustics.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary file, and
    /// Dispose deletes it afterwards.
    /// </summary>
    public class FilterFileTests : IDisposable
    {
        readonly string path = Path.GetTempFileName();

        public void Dispose() => File.Delete(path);

        static SpectrumGrid Fine() => LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);

        /// <summary>
        /// Setting a field on every filter and every bank flag means a field the codec drops or
        /// misreads shows up as a mismatch after reading back.
        /// </summary>
        static UnityFilterSet FullBank()
        {
            UnityFilterSet bank = Bank.ThreeKinds();
            ((ShapedFilterChannel)bank.Filters[0]).Design =
                new FilterDesign(FilterType.HighPass, FilterShape.Bessel, 3, 0.7, 1.5, FilterAlignment.PhaseMatched, 250);
            bank.Filters[0].Name = "HP";
            // The comma checks that a label containing the field separator survives, since each
            // line of the file separates its values with commas.
            bank.Filters[0].Label = "High, pass";
            bank.Filters[1].Level = 1.25;
            bank.Filters[2].Offset = 0.0005;
            bank.Filters[2].Bypassed = true;
            bank.Filters.AddItem(Bank.Graphic(Fine(), 2, -0.25));
            bank.Bypassed = true; bank.Reverse = true; bank.Inverted = true; bank.Level = -4.5; bank.Offset = 0.0025;
            return bank;
        }

        /// <summary>
        /// Levels must agree within 0.011 and the scalar within 1e-12. The phase difference is
        /// first wrapped into -pi..pi by MathUtil.WrapAngle, so a difference near 2*pi counts as
        /// near zero.
        /// </summary>
        static void AssertCloseCurves(SplineCurve expected, SplineCurve actual)
        {
            Bank.Export(expected, out double[] l1, out double[] p1, out double d1);
            Bank.Export(actual, out double[] l2, out double[] p2, out double d2);
            Assert.Equal(d1, d2, 1e-12);
            for (int i = 0; i < l1.Length; i++)
            {
                Assert.Equal(l1[i], l2[i], 0.011);
                Assert.Equal(0, MathUtil.WrapAngle(p1[i] - p2[i], Math.PI), 0.0011);
            }
        }

        [Fact]
        public void FilterBankFileRoundTripsEveryKindAndSetting()
        {
            UnityFilterSet bank = FullBank();
            // A good save, a good read and the returned info all report ReservedMode.First, and
            // info carries an empty label.
            Assert.Equal(ReservedMode.First, FilterFileCodec.SaveFilterBank(path, bank));
            Assert.Equal(ReservedMode.First, FilterFileCodec.ReadFilterBankFile(path, out UnityFilterSet copy, out VariableInfo info));
            Assert.Equal(ReservedMode.First, info.Kind);
            Assert.Equal("", info.Label);

            Assert.True(copy.Bypassed && copy.Reverse && copy.Inverted);
            Assert.Equal(-4.5, copy.Level);
            Assert.Equal(0.0025, copy.Offset, 15);
            Assert.Equal(4, copy.Filters.Count);
            FilterDesign d = ((ShapedFilterChannel)copy.Filters[0]).Design;
            // Boxed values compare with Equals, so each literal's type must match its property's
            // type: 3 has to stay an int and 250.0 a double.
            Assert.Equal(new object[] { FilterType.HighPass, FilterShape.Bessel, 3, 0.7, 1.5, FilterAlignment.PhaseMatched, 250.0 },
                new object[] { d.Response, d.Family, d.Order, d.PassbandFrequency, d.Attenuation, d.Alignment, d.Frequency });
            Assert.Equal("HP", copy.Filters[0].Name);
            Assert.Equal("High, pass", copy.Filters[0].Label);
            Assert.Equal(1.25, copy.Filters[1].Level);
            Assert.Equal(0.0005, copy.Filters[2].Offset, 15);
            Assert.True(copy.Filters[2].Bypassed);
            Assert.Equal(241, ((GraphicFilter)copy.Filters[3]).Curve.Bands.BandCount);

            // Filter 2 is an FIR filter, whose real and imaginary samples and even flag must
            // survive the file within 1e-9.
            FilterWrapper fir = (FilterWrapper)bank.Filters[2], firCopy = (FilterWrapper)copy.Filters[2];
            fir.Signal.GetData(out double[] re, out double[] im, out bool even);
            firCopy.Signal.GetData(out double[] re2, out double[] im2, out bool even2);
            Assert.Equal(even, even2);
            Assert.Equal(48000, firCopy.Signal.SamplingRate);
            for (int k = 0; k < re.Length; k++)
            {
                Assert.Equal(re[k], re2[k], 1e-9);
                Assert.Equal(im[k], im2[k], 1e-9);
            }

            // Both banks get the same edits before their responses are compared, so any difference
            // in the curves comes from what the file carried.
            foreach (UnityFilterSet b in new[] { bank, copy })
            {
                b.Bypassed = false;
                b.Reverse = false;
                b.Filters[2].Bypassed = false;
            }
            AssertCloseCurves(bank.CreateCurve(Bank.Medium()), copy.CreateCurve(Bank.Medium()));
        }

        [Fact]
        public void MatchesFileBytesTellsASavedBankFromAChangedOne()
        {
            UnityFilterSet bank = FullBank();
            FilterFileCodec.SaveFilterBank(path, bank);
            // The match is true after the save and false after a level change. It turns true again
            // once the level is restored, then false after a filter is removed. A missing file
            // gives false instead of an exception.
            Assert.True(FilterFileCodec.MatchesFileBytes(bank, path));
            bank.Filters[1].Level = 1.5;
            Assert.False(FilterFileCodec.MatchesFileBytes(bank, path));
            bank.Filters[1].Level = 1.25;
            Assert.True(FilterFileCodec.MatchesFileBytes(bank, path));
            bank.Filters.RemoveItemAt(3);
            Assert.False(FilterFileCodec.MatchesFileBytes(bank, path));
            Assert.False(FilterFileCodec.MatchesFileBytes(bank, path + ".missing"));
        }

        /// <summary>
        /// Each content picks a format version: the plain bank writes 1.0. Setting Reverse writes
        /// 1.01 and adds a Mute Input line. Adding a graphic filter writes 1.02.
        /// </summary>
        [Theory]
        [InlineData("plain", "1.0")]
        [InlineData("mute", "1.01")]
        [InlineData("log", "1.02")]
        public void TheFormatVersionFollowsTheBankAndReadsBack(string content, string version)
        {
            UnityFilterSet bank = Bank.ThreeKinds();
            if (content == "mute") bank.Reverse = true;
            if (content == "log") bank.Filters.AddItem(Bank.Graphic(Fine(), 1, 0));
            var memory = new MemoryStream();
            var writer = new StreamWriter(memory);
            Assert.Equal(ReservedMode.First, FilterFileCodec.WriteFilterBank(bank, 0, writer));
            // StreamWriter buffers its output, so it must be flushed before the MemoryStream is
            // read.
            writer.Flush();
            string[] lines = Encoding.UTF8.GetString(memory.ToArray()).Split('\n');
            Assert.Equal("\"FormatVersion\", \"" + version + "\"", lines[2].TrimEnd('\r'));
            Assert.Equal(content == "mute", Array.Exists(lines, l => l.StartsWith("\"Mute Input\"")));

            memory.Position = 0;
            var reader = new ConfigReader(new StreamReader(memory));
            Assert.Equal(ReservedMode.First, FilterFileCodec.ParseFilterBank(reader, out UnityFilterSet copy, out VariableInfo info));
            Assert.Equal(bank.Filters.Count, copy.Filters.Count);
            Assert.Equal(bank.Reverse, copy.Reverse);
        }

        const string Header = "GFB\n\"Format\", \"General Lspk\"\n\"FormatVersion\", \"1.0\"\n\n";
        const string Settings = "\"Bypass\", \"No\"\n\"Gain\", 0.00\n\"Delay\", 0.00\n\"Invert Polarity\", \"No\"\n\n";
        const string Filter = "\"Filters\", 1\n    \"Filter\", \"\", \"\"\n";
        const string Common = "        \"Bypass\", \"No\"\n        \"Gain\", 0.00\n        \"Delay\", 0.00\n";

        [Theory]
        [InlineData("GFX\n", "Expecting key <GFB>", 1)]
        [InlineData("GFB\n\"Format\", \"Other\"\n", "The format key expected is General Lspk.", 2)]
        [InlineData("GFB\n\"Format\", \"General Lspk\"\n\"FormatVersion\", \"2.0\"\n", "unknown format version", 3)]
        [InlineData(Header + "\"Bypass\", \"No\"\n\"Delay\", 0.00\n", "Reading Filter Bank - Expecting one of the following keys: \n <Mute Input>\n <Gain>", 6)]
        [InlineData(Header + Settings + "\"Filters\", 41\n", "The number of filters should be between 0 and 40.", 10)]
        [InlineData(Header + Settings + Filter + "\"Kind of Filter\", \"Bogus\"\n", "Filter 1 - Reading Filter - Unknown kind of filter: Bogus", 12)]
        [InlineData(Header + Settings + Filter + "\"Kind of Filter\", \"Log Spectrum\"\n", "Unknown kind of filter: Log Spectrum", 12)]
        [InlineData(Header + Settings + Filter + "\"Kind of Filter\", \"IIR Filter\"\n" + Common + "\"Type\", \"Band-Pass\"\n", "Filter type unknown or not allowed: <Band-Pass>", 16)]
        [InlineData(Header + Settings + Filter + "\"Kind of Filter\", \"1/3rd Spectrum\"\n" + Common + "\"Samples\", \"Log\", \"FR\", 31\n", "number of samples must be <30>", 16)]
        [InlineData(Header + Settings + Filter + "\"Kind of Filter\", \"FIR Filter\"\n" + Common + "\"Frequency Samples\", 2\n\"Time Samples\", 2\n\"Sample Rate\", 8.00\n\"Sample\", 0, 1, 0\n", "Expecting key <Sample>", 19)]
        public void ABadFileGivesTheFailureKindAndTheLineWhereParsingStopped(string text, string message, int line)
        {
            // A failed read returns ReservedMode.Second and a null bank. Its label holds both the
            // message and the line position, which ends in a carriage return.
            var stream = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            Assert.Equal(ReservedMode.Second, FilterFileCodec.ReadFilterBankStream(stream, out UnityFilterSet bank, out VariableInfo info));
            Assert.Null(bank);
            Assert.Equal(ReservedMode.Second, info.Kind);
            Assert.Contains("The parser stopped at line position: " + line + "\r", info.Label);
            Assert.Contains(message, info.Label);
        }
    }
}
