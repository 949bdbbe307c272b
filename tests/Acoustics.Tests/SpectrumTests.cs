/*
 * Tests for a log-frequency band grid, for the decibel and power spectra built on it, and for the
 * calibrated meters and spline filter curves that use those spectra. Each test builds a grid,
 * either directly from a base frequency, bands per octave and band count, or from a preset. It
 * loads band values through an Import call or by analysing a linear magnitude spectrum, runs one
 * operation, then reads the result back through an Export call. The expected values are
 * closed-form results, so each assertion can be traced to a formula in the test. One test sets the
 * current culture and restores it afterwards, so the rest of the suite sees the culture it started
 * with.
 */
using System;
using System.Globalization;
using Xunit;
using Preset = Acoustics.LogResolutionFactory.LogResolutionPreset;

namespace Acoustics.Tests
{
    public class SpectrumTests
    {
        // Linear magnitude spectrum with 1 Hz bins whose power grows as f, so the mean power over
        // a band [lo, hi] is (lo + hi) / 2.
        static double[] RampMagnitudes(int count)
        {
            double[] m = new double[count];
            // Squaring the magnitude gives power i at bin i, which is i Hz when the bin width is
            // 1.0. Band 6 of a 250 Hz third-octave grid spans about 890.9 to 1122.5 Hz, so its
            // mean power is about 1006.7.
            for (int i = 0; i < count; i++) m[i] = Math.Sqrt(i);
            return m;
        }

        /// <summary>
        /// Width of a band in Hz. A calibrated meter holding a flat 0 dB/Hz density should show
        /// 10*log10 of this value in each band.
        /// </summary>
        static double Bw(SpectrumGrid g, int band) { return g.UpperEdge(band) - g.LowerEdge(band); }
        /// <summary>
        /// Each import gets its own array, so the original levels stay available for the comparison
        /// at the end of the test, whatever the import does with its argument.
        /// </summary>
        static double[] C(double[] v) { return (double[])v.Clone(); }

        /// <summary>
        /// The base frequency is given as an octave offset from 1000 Hz. Coarse is 1000 * 2^-5 =
        /// 31.25 Hz with 10 octave bands. Fine has 241 bands at 24 per octave, which is 240/24 = 10
        /// octaves between the first and last centres.
        /// </summary>
        [Theory]
        [InlineData(Preset.Fine, -5.5, 24, 241)]
        [InlineData(Preset.Medium, -16.0 / 3, 3, 30)]
        [InlineData(Preset.Coarse, -5.0, 1, 10)]
        public void PresetGrids(LogResolutionFactory.LogResolutionPreset preset, double octave, int perOctave, int count)
        {
            SpectrumGrid grid = LogResolutionFactory.Create(preset);
            Assert.Equal(1000.0 * Math.Pow(2.0, octave), grid.BaseFrequency, 9);
            Assert.Equal(perOctave, grid.BandsPerOctave);
            Assert.Equal(count, grid.BandCount);
        }

        [Fact]
        public void DefaultGridAndUnknownPreset()
        {
            SpectrumGrid grid = LogResolutionFactory.Create();
            // The default grid is third-octave from 1000 * 2^(-10/3), about 99.2 Hz. Its 21st band
            // (index 20) sits at 1000 * 2^(10/3).
            Assert.Equal(1000.0 * Math.Pow(2.0, -10.0 / 3), grid.BaseFrequency, 9);
            Assert.Equal(3, grid.BandsPerOctave);
            Assert.Equal(21, grid.BandCount);
            // Seven is not one of the preset values used above. Assert.Throws<Exception> only
            // passes if the exception thrown is exactly System.Exception, not a subclass of it.
            Assert.Throws<Exception>(() => LogResolutionFactory.Create((LogResolutionFactory.LogResolutionPreset)7));
        }

        [Fact]
        public void BandCentresEdgesAndPositions()
        {
            // Band i of this grid is centred at 250 * 2^(i/3), so band 6 is exactly 1000 Hz and
            // the top band, 9, is 2000 Hz.
            var grid = new SpectrumGrid(250.0, 3, 10);
            Assert.Equal(1000.0, grid.BandFrequency(6), 9);
            // Band edges lie 1/6 octave either side of the centre, so neighbouring bands share an
            // edge.
            Assert.Equal(1000.0 * Math.Pow(2.0, -1.0 / 6), grid.LowerEdge(6), 9);
            Assert.Equal(1000.0 * Math.Pow(2.0, 1.0 / 6), grid.UpperEdge(6), 9);
            Assert.Equal(grid.UpperEdge(5), grid.LowerEdge(6), 9);
            // The fractional band position of 1100 Hz is about 6.41, and the integer lookup
            // returns 6.
            Assert.Equal(6 + 3 * Math.Log(1.1, 2), grid.FrequencyToFractionalBand(1100.0), 9);
            Assert.Equal(6, grid.FrequencyToBand(1100.0));
            // FrequencyToOctave is log2(f / 1000), so 1000 Hz is octave 0. On this grid octave 0
            // is position 6, because 250 Hz lies two octaves down at 3 bands per octave.
            Assert.Equal(6.0, grid.ToBandPosition(OctaveScale.FrequencyToOctave(1000.0)), 9);
            Assert.Equal(-1.0, OctaveScale.FrequencyToOctave(500.0), 9);
            Assert.Equal(4000.0, OctaveScale.OctaveToFrequency(2.0), 9);
            // Position 9 maps to octave (9 - 6) / 3 = 1.
            Assert.Equal(1.0, grid.PositionToOctave(9.0), 9);
            // The expected 7 matches 6 + 3 * (1/3), the band position for octave 1/3.
            Assert.Equal(7, grid.FrequencyToBandRounded(1.0 / 3));
            // Clamped lookups stay inside the grid.
            Assert.Equal(0, grid.ClampedIndex(-5.0));
            Assert.Equal(9, grid.ClampedIndex(5.0));
            // The top band's upper edge is about 2245 Hz and band 0's lower edge about 223 Hz. So
            // 20000 Hz resolves to band 9 and 10 Hz to band 0.
            Assert.Equal(9, grid.IndexOfFrequency(20000.0));
            Assert.Equal(0, grid.IndexOfFrequency(10.0));
            // Band 6 of a 1/3-octave grid at 250 Hz is band 2 of an octave grid at 250 Hz.
            Assert.Equal(2.0, grid.RelativeFrequency(6.0, new OctaveScale(250.0, 1)), 9);

            double[] centres = grid.GetCurve();
            // The extended curve holds BandCount + 1 edges. Entry i is the lower edge of band i,
            // and the last entry is the upper edge of band 9.
            double[] edges = grid.GetExtendedCurve();
            Assert.Equal(10, centres.Length);
            Assert.Equal(11, edges.Length);
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(250.0 * Math.Pow(2.0, i / 3.0), centres[i], 9);
                Assert.Equal(250.0 * Math.Pow(2.0, (i - 0.5) / 3.0), edges[i], 9);
            }
            Assert.Equal(250.0 * Math.Pow(2.0, 9.5 / 3.0), edges[10], 9);
            // The cache hands out copies.
            centres[0] = -1;
            // Reading the curve again after overwriting the first returned array must still give
            // 250 Hz.
            Assert.Equal(250.0, grid.GetCurve()[0], 9);
        }

        /// <summary>
        /// Each case is (bands per octave, band, expected centre). BandCenter returns a rounded
        /// nominal value, not the exact 250 * 2^(band/n). For third octaves, band 7 is exactly
        /// 1259.9 Hz and nominally 1250, band 5 is 793.7 and nominally 800, and band 16 is 10079
        /// and nominally 10000. For 24 per octave, band 57 is exactly 1296.8 and nominally 1280.
        /// </summary>
        [Theory]
        [InlineData(3, 6, 1000.0)]
        [InlineData(3, 7, 1250.0)]
        [InlineData(3, 5, 800.0)]
        [InlineData(3, 0, 250.0)]
        [InlineData(3, 16, 10000.0)]
        [InlineData(1, 2, 1000.0)]
        [InlineData(1, 6, 16000.0)]
        [InlineData(1, 0, 250.0)]
        [InlineData(2, 5, 1414.2)]
        [InlineData(24, 57, 1280.0)]
        [InlineData(24, 79, 2430.0)]   // 1000 * 2^(31/24) = 2438 Hz: R80 value 2.43
        [InlineData(24, 38, 750.0)]
        public void NominalBandCentres(int perOctave, int band, double nominal)
        {
            // Band indices past this grid's 20 bands, such as 57 and 79, are accepted by
            // BandCenter.
            var grid = new SpectrumGrid(250.0, perOctave, 20);
            Assert.Equal(nominal, grid.BandCenter(band), 9);
        }

        [Fact]
        public void NominalLabelsAndSnapping()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            // The invariant culture makes '.' the decimal separator expected in "1.25 kHz". The
            // finally block puts the caller's culture back even if an assertion fails.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var grid = new SpectrumGrid(250.0, 3, 20);
                // Labels use the nominal centre: band 7 reads 1250, not 1259.9. The boolean
                // argument adds or drops the unit.
                Assert.Equal("1250 Hz", grid.FormatBand(7, true));
                Assert.Equal("800", grid.FormatBand(5, false));
                // With the third argument set, values of 1000 or more switch to kHz, or to a bare
                // "k" when the unit is off. Bands 5 (800) and 1 (315) stay in plain Hz.
                Assert.Equal("1.25 kHz", grid.FormatBandLabel(7, true, true));
                Assert.Equal("1.25k", grid.FormatBandLabel(7, false, true));
                Assert.Equal("1250 Hz", grid.FormatBandLabel(7, true, false));
                Assert.Equal("800 Hz", grid.FormatBandLabel(5, true, true));
                Assert.Equal("315", grid.FormatBandLabel(1, false, true));
            }
            finally { CultureInfo.CurrentCulture = saved; }
            // 1300 Hz sits at position about 7.14, so it snaps to band 7's nominal 1250.
            // FrequencyToIndex returns that same frequency, not an index. 1100 Hz, at position
            // 6.41, snaps to 1000.
            Assert.Equal(1250.0, new SpectrumGrid(250.0, 3, 20).SnapToBand(1300.0), 9);
            Assert.Equal(1250.0, OctaveScale.FrequencyToIndex(1300.0, 3), 9);
            Assert.Equal(1000.0, OctaveScale.FrequencyToIndex(1100.0, 3), 9);
        }

        [Fact]
        public void ShapeCloneCopyAndSerialize()
        {
            var grid = new SpectrumGrid(250.0, 3, 10);
            // Shape means base frequency, bands per octave and band count. Changing any one of
            // them, even the base by 0.1 Hz, makes the shapes differ.
            Assert.True(grid.HasSameShape(grid.Clone()));
            Assert.False(grid.HasSameShape(new SpectrumGrid(250.0, 3, 11)));
            Assert.False(grid.HasSameShape(new SpectrumGrid(250.1, 3, 10)));
            Assert.False(grid.HasSameShape(new SpectrumGrid(250.0, 1, 10)));

            var target = new SpectrumGrid(31.25, 1, 4);
            // CopyTo replaces the target's whole shape, even though the target started as a
            // four-band octave grid.
            grid.CopyTo(target);
            Assert.True(target.HasSameShape(grid));
            Assert.Equal(1000.0, target.BandCenter(6), 9);

            var buffer = new BinaryBuffer();
            grid.Serialize(buffer);
            // The position must be reset to 0 before reading. Deserialize returns 0 on success and
            // overwrites the reader's own shape.
            buffer.SetPosition(0);
            var read = new SpectrumGrid(31.25, 1, 4);
            Assert.Equal(0, read.Deserialize(buffer));
            Assert.True(read.HasSameShape(grid));
            Assert.Equal(1250.0, read.BandCenter(7), 9);
        }

        [Fact]
        public void AnalyzeBandsFromLinearSpectrum()
        {
            var grid = new SpectrumGrid(250.0, 3, 10);
            var db = new DecibelSpectrum(grid);
            db.Analyze(RampMagnitudes(20000), 1.0, grid);
            // The power spectrum gets cloned grids, so the two spectra under test hold separate
            // grid instances.
            var amp = new PowerSpectrum(grid.Clone());
            amp.Analyze(RampMagnitudes(20000), 1.0, grid.Clone());

            db.ExportLinear(out SpectrumGrid bands, out double[] levels);
            amp.ExportNormalized(out SpectrumGrid ampBands, out double[] amplitudes);
            Assert.True(bands.HasSameShape(grid));
            for (int i = 0; i < 10; i++)
            {
                // Power equals frequency, so a band's mean power is the midpoint of its edges.
                // Band 0 spans about 222.7 to 280.6 Hz, giving 251.7 and 24.0 dB. The check passes
                // at two decimals.
                double power = 0.5 * (grid.LowerEdge(i) + grid.UpperEdge(i));
                Assert.Equal(10 * Math.Log10(power), levels[i], 2);
                Assert.Equal(Math.Sqrt(power), amplitudes[i], 2);
            }
        }

        [Fact]
        public void AnalyzeClampsSilentBands()
        {
            var grid = new SpectrumGrid(250.0, 3, 4);
            var db = new DecibelSpectrum(grid);
            db.Analyze(new double[5000], 1.0, grid);
            db.ExportLinear(out _, out double[] levels);
            // All-zero input would give log10(0). Every band comes out at a -200 dB floor instead.
            Assert.All(levels, v => Assert.Equal(-200.0, v, 9));
        }

        /// <summary>
        /// ImportLinear takes per-band decibel levels, as ExportImportForms shows.
        /// </summary>
        static DecibelSpectrum Flat(SpectrumGrid grid, double level)
        {
            var s = new DecibelSpectrum(grid);
            double[] v = new double[grid.BandCount];
            for (int i = 0; i < v.Length; i++) v[i] = level;
            s.ImportLinear(grid, v);
            return s;
        }

        [Fact]
        public void ExportImportForms()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            // Both spectrum types must agree. Amplitude is 10^(dB/20) and power is 10^(dB/10), so
            // -6 dB gives 0.501 and 0.251, and an amplitude of 2 or a power of 4 both give 6.02
            // dB.
            foreach (SpectrumBase s in new SpectrumBase[] { new DecibelSpectrum(grid), new PowerSpectrum(grid) })
            {
                s.ImportLinear(grid, new double[] { 0.0, 20.0, -6.0 });
                s.ExportNormalized(out _, out double[] amp);
                Assert.Equal(new[] { 1.0, 10.0, 0.501 }, Round(amp, 3));
                s.ExportScaled(out _, out double[] pow);
                Assert.Equal(new[] { 1.0, 100.0, 0.251 }, Round(pow, 3));

                s.ImportNormalized(grid, new double[] { 1.0, 10.0, 2.0 });
                s.ExportLinear(out _, out double[] db);
                Assert.Equal(new[] { 0.0, 20.0, 6.02 }, Round(db, 2));

                s.ImportScaled(grid, new double[] { 1.0, 100.0, 4.0 });
                s.ExportLinear(out _, out db);
                Assert.Equal(new[] { 0.0, 20.0, 6.02 }, Round(db, 2));
            }
        }

        /// <summary>
        /// Rounding lets whole arrays be compared for exact equality despite floating-point noise.
        /// </summary>
        static double[] Round(double[] v, int digits)
        {
            double[] r = new double[v.Length];
            for (int i = 0; i < v.Length; i++) r[i] = Math.Round(v[i], digits);
            return r;
        }

        [Fact]
        public void PointValuesBandAndLevel()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            foreach (SpectrumBase s in new SpectrumBase[] { new DecibelSpectrum(grid), new PowerSpectrum(grid) })
            {
                // With levels of 0, 20 and 10 dB, the value at band 1's centre is 20 dB, amplitude
                // 10 and power 100.
                s.ImportLinear(grid, new double[] { 0.0, 20.0, 10.0 });
                double octave1 = grid.PositionToOctave(1);
                Assert.Equal(20.0, s.ValueAtDb(octave1), 2);
                Assert.Equal(10.0, s.ValueAtLinear(octave1), 2);
                Assert.Equal(100.0, s.ValueAtScaled(octave1), 1);
                Assert.Equal(20.0, s.GetValue(), 2);
                Assert.Equal(0.0, s.Power(), 2);

                // A band covering bands 1 and 2 in full: power weighted by width in Hz.
                double lo = grid.LowerEdge(1), mid = grid.UpperEdge(1), hi = grid.UpperEdge(2);
                // The query band spans bands 1 and 2 exactly. Its centre is the geometric mean of
                // the outer edges expressed as an octave, and its width is 2/3 octave. Band
                // returns decibels and BandLinear the square root of the mean power.
                double expected = ((mid - lo) * 100.0 + (hi - mid) * 10.0) / (hi - lo);
                double center = OctaveScale.FrequencyToOctave(Math.Sqrt(lo * hi));
                double width = Math.Log(hi / lo, 2);
                s.Band(center, width, out double level);
                Assert.Equal(10 * Math.Log10(expected), level, 2);
                s.BandLinear(center, width, out double amplitude);
                Assert.Equal(Math.Sqrt(expected), amplitude, 2);

                s.SetLevel(-6.0);
                s.ExportLinear(out _, out double[] db);
                // The whole spectrum is lowered by 6 dB, and the 20 and 10 dB offsets from band 0
                // are kept.
                Assert.Equal(new[] { -6.0, 14.0, 4.0 }, Round(db, 1));
            }
        }

        [Fact]
        public void ResampledOntoAnotherShape()
        {
            // Power grows as f (3 dB per octave): the band mean of c*f over [lo, hi] is c*(lo+hi)/2.
            var third = new SpectrumGrid(125.0, 3, 16);
            var octave = new SpectrumGrid(250.0, 1, 4);
            double[] levels = new double[third.BandCount];
            // A level of 10*log10(f/1000) makes each band's power f/1000.
            for (int i = 0; i < levels.Length; i++) levels[i] = 10 * Math.Log10(third.BandFrequency(i) / 1000.0);
            var db = new DecibelSpectrum(third);
            db.ImportLinear(third, C(levels));
            var amp = new PowerSpectrum(third.Clone());
            amp.ImportLinear(third.Clone(), C(levels));

            // The third-octave grid's edges, about 111 to 4490 Hz, cover every octave band from
            // 177 to 2828 Hz. So each octave result is the Hz-mean of f/1000 over its band. Octave
            // band 0 spans 176.8 to 353.6 Hz, giving a mean of 265.2 and -5.76 dB, with 0.05 dB
            // tolerance.
            DecibelSpectrum dbOct = db.Resampled(octave);
            PowerSpectrum ampOct = amp.Resampled(octave.Clone());
            dbOct.ExportLinear(out SpectrumGrid bands, out double[] r1);
            ampOct.ExportLinear(out _, out double[] r2);
            Assert.True(bands.HasSameShape(octave));
            for (int j = 0; j < 4; j++)
            {
                double expected = 10 * Math.Log10(0.5 * (octave.LowerEdge(j) + octave.UpperEdge(j)) / 1000.0);
                Assert.Equal(expected, r1[j], 0.05);
                Assert.Equal(expected, r2[j], 0.05);
            }
            // The same shape is a plain copy.
            db.Resampled(third.Clone()).ExportLinear(out _, out double[] same);
            // Resampling onto an identical shape returns the levels unchanged to two decimals.
            Assert.Equal(Round(levels, 2), Round(same, 2));
        }

        [Theory]
        [InlineData(0, 10.65)]   // Sum: amplitudes add
        [InlineData(1, 9.0)]     // Difference: levels add
        [InlineData(2, 3.0)]     // Product: levels subtract
        public void CombineSpectra(int operation, double expected)
        {
            // Operand a is flat at 6 dB and the others at 3 dB. Sum gives 20*log10(1.995 + 1.413)
            // = 10.65 dB. The result always keeps a's four-band shape.
            var grid = new SpectrumGrid(250.0, 3, 4);
            DecibelSpectrum a = Flat(grid, 6.0);
            DecibelSpectrum b = Flat(grid.Clone(), 3.0);
            // The other operand on a grid of another shape is resampled first.
            DecibelSpectrum c = Flat(new SpectrumGrid(125.0, 1, 6), 3.0);
            foreach (SpectrumBase other in new SpectrumBase[] { b, c })
            {
                // Each iteration starts from an untouched copy of a.
                DecibelSpectrum x = a.Duplicate();
                if (operation == 0) x.Sum(other);
                else if (operation == 1) x.Difference(other);
                else x.Product(other);
                x.ExportLinear(out SpectrumGrid bands, out double[] v);
                Assert.True(bands.HasSameShape(grid));
                Assert.All(v, value => Assert.Equal(expected, value, 1));
            }
        }

        // With default limits a value past the storage type's range stays at its edge.
        [Theory]
        [InlineData(QuantizedBuffer.ElementKind.Short, 0.01, 400.0, 327.67)]
        [InlineData(QuantizedBuffer.ElementKind.Int, 0.001, 3e6, 2147483.647)]
        public void BufferHoldsValuesPastItsStorageRangeAtTheEdge(QuantizedBuffer.ElementKind kind, double step, double value, double expected)
        {
            // The largest stored value is the type's maximum times the step: 32767 * 0.01 = 327.67
            // for Short and 2147483647 * 0.001 = 2147483.647 for Int.
            var buffer = new QuantizedBuffer(new QuantizedBuffer.QuantizationSettings(kind, step), 1);
            buffer.SetValues(new[] { value });
            Assert.Equal(expected, buffer.GetValue(0), 9);
        }

        [Fact]
        public void SpectrumSerializeRoundTrip()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            var s = new DecibelSpectrum(grid);
            s.ImportLinear(grid, new double[] { 1.25, -3.5, 40.0 });
            var buffer = new BinaryBuffer();
            s.Serialize(buffer);
            buffer.SetPosition(0);
            var read = new DecibelSpectrum(new SpectrumGrid(31.25, 1, 10));
            // The reader starts with a different shape, and Deserialize replaces it with the
            // stored three-band grid.
            Assert.Equal(0, read.Deserialize(buffer));
            read.ExportLinear(out SpectrumGrid bands, out double[] v);
            Assert.True(bands.HasSameShape(grid));
            Assert.Equal(new[] { 1.25, -3.5, 40.0 }, Round(v, 2));

            // A record of another version is skipped whole.
            var bad = new BinaryBuffer();
            // The leading 8 equals the record's total size, 4 + 2 + 2 bytes. The reader returns -1
            // and ends at position 8, just past the record.
            bad.WriteInt32(8); bad.WriteInt16(1); bad.WriteInt16(0);
            bad.SetPosition(0);
            Assert.Equal(-1, read.Deserialize(bad));
            Assert.Equal(8, bad.GetPosition());
        }

        [Fact]
        public void CalibratedMeterFromSourceKeepsPowerPerBand()
        {
            // A flat density of 0 dB/Hz on 1/3 octaves: each band holds 10*log10(bandwidth).
            var third = new SpectrumGrid(125.0, 3, 16);
            // In the calibrated meter a band's level is its density plus 10*log10 of its Hz width.
            // So the octave results must show the octave widths, within 0.1 dB.
            var meter = new PageMeterCalibrated(third);
            double[] levels = new double[third.BandCount];
            for (int i = 0; i < levels.Length; i++) levels[i] = 10 * Math.Log10(Bw(third, i));
            meter.ImportLinear(third, levels);

            var octave = new SpectrumGrid(250.0, 1, 4);
            PageMeterCalibrated oct = meter.FromSource(octave);
            oct.ExportLinear(out SpectrumGrid bands, out double[] v);
            Assert.True(bands.HasSameShape(octave));
            for (int j = 0; j < 4; j++) Assert.Equal(10 * Math.Log10(Bw(octave, j)), v[j], 1);
            // The source is left as it was.
            meter.ExportLinear(out _, out double[] again);
            Assert.Equal(Round(levels, 2), Round(again, 2));
        }

        [Fact]
        public void BandwidthConversionsBetweenSpectrumAndMeter()
        {
            var third = new SpectrumGrid(125.0, 3, 16);
            var octave = new SpectrumGrid(250.0, 1, 4);
            // A spectrum resampled into a meter gains the meter's bandwidths.
            DecibelSpectrum flat = Flat(third, 0.0);
            var meter = new PageMeterCalibrated(octave);
            // The meter passed in is the one that receives the values. Afterwards it holds each
            // octave's bandwidth in decibels.
            flat.CopyFrom(meter);
            meter.ExportLinear(out _, out double[] v);
            for (int j = 0; j < 4; j++) Assert.Equal(10 * Math.Log10(Bw(octave, j)), v[j], 0.05);

            // A meter resampled into a spectrum loses its own bandwidths: 0 dB per 1/3 octave is a
            // density 1/(k f), whose Hz-mean over [lo, hi] is ln(hi/lo) / (k (hi - lo)).
            var source = new PageMeterCalibrated(third.Clone());
            source.ImportLinear(third.Clone(), new double[16]);
            var density = new DecibelSpectrum(octave.Clone());
            source.Accumulate(density);
            density.ExportLinear(out _, out double[] d);
            // k is a third-octave band's width divided by its centre. Here it is about 0.2315.
            double k = Math.Pow(2, 1.0 / 6) - Math.Pow(2, -1.0 / 6);
            for (int j = 0; j < 4; j++)
            {
                double lo = octave.LowerEdge(j), hi = octave.UpperEdge(j);
                Assert.Equal(10 * Math.Log10(Math.Log(hi / lo) / (k * (hi - lo))), d[j], 0.05);
            }
        }

        [Fact]
        public void MeterTotalPowerCopyAndCombine()
        {
            var grid = new SpectrumGrid(250.0, 3, 2);
            var meter = new PageMeterCalibrated(grid);
            meter.ImportLinear(grid, new double[] { 0.0, 0.0 });
            // Two bands at 0 dB give a total power of 2, which is 3.01 dB. The MeterProcessor with
            // default quantization sums to the same total.
            Assert.Equal(10 * Math.Log10(2), meter.TotalPowerDb(), 2);
            var amplitudes = new MeterProcessor(PageMeter.SourceKind.Off, new QuantizedBuffer.QuantizationSettings(), grid.Clone());
            amplitudes.ImportLinear(grid.Clone(), new double[] { 0.0, 0.0 });
            Assert.Equal(10 * Math.Log10(2), amplitudes.TotalPowerDb(), 2);

            PageMeterCalibrated clone = meter.Clone();
            MeterProcessor copy = meter.Copy();
            // Clone and Copy are taken before SetLevel, and both must stay at 0 dB afterwards.
            meter.SetLevel(3.0);
            clone.ExportLinear(out _, out double[] c1);
            copy.ExportLinear(out _, out double[] c2);
            Assert.Equal(new[] { 0.0, 0.0 }, Round(c1, 2));
            Assert.Equal(new[] { 0.0, 0.0 }, Round(c2, 2));

            // Combine of two meters adds amplitudes: 3 dB and 0 dB give 20*log10(1.4125 + 1).
            meter.Combine(copy);
            meter.ExportLinear(out _, out double[] v);
            // 1.4125 + 1 = 2.4125, which is about 7.65 dB per band.
            Assert.All(v, x => Assert.Equal(20 * Math.Log10(Math.Pow(10, 3.0 / 20) + 1), x, 2));
        }

        /// <summary>
        /// A spline curve at a constant level on the grid, with the second data array all zero.
        /// </summary>
        static SplineCurve FilterCurve(SpectrumGrid grid, double level)
        {
            var curve = new SplineCurve(grid);
            double[] l = new double[grid.BandCount], p = new double[grid.BandCount];
            for (int i = 0; i < l.Length; i++) l[i] = level;
            curve.ApplyData(grid, l, p, 0.0);
            return curve;
        }

        [Fact]
        public void MeterAppliesFilterCurves()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            var meter = new PageMeterCalibrated(grid);
            meter.ImportLinear(grid, new double[] { 6.0, 6.0, 6.0 });
            PageMeterCalibrated other = meter.Clone();

            meter.Apply(FilterCurve(grid.Clone(), -3.0));
            meter.ExportLinear(out _, out double[] applied);
            // Apply lowers each 6 dB band by the curve's 3 dB. ApplyCombine on the clone raises
            // the same levels to 9 dB.
            Assert.Equal(new[] { 3.0, 3.0, 3.0 }, Round(applied, 2));

            other.ApplyCombine(FilterCurve(grid.Clone(), -3.0));
            other.ExportLinear(out _, out double[] combined);
            Assert.Equal(new[] { 9.0, 9.0, 9.0 }, Round(combined, 2));
        }

        [Fact]
        public void CurveAppliedToMeterAddsBandwidth()
        {
            var grid = new SpectrumGrid(250.0, 3, 3);
            var meter = new PageMeterCalibrated(grid.Clone());
            // On a freshly built meter, applying a 0 dB curve leaves each band at 10*log10 of its
            // Hz width, within 0.1 dB.
            FilterCurve(grid, 0.0).ApplyTo(meter);
            meter.ExportLinear(out _, out double[] v);
            for (int i = 0; i < 3; i++) Assert.Equal(10 * Math.Log10(Bw(grid, i)), v[i], 1);
        }
    }
}
