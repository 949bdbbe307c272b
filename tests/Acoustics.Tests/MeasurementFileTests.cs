/*
 * These are xUnit tests for MeasurementFile. They cover reading files into signals or curves,
 * writing time, frequency and curve data, and the catalogue of formats, extensions and channel
 * types. xUnit builds a new instance for each test, so each test gets its own temporary folder,
 * which Dispose deletes. The constructor also sets the private static s_initialized flag back to
 * true by reflection, so one test turning it off does not affect the tests after it. PutFile uses
 * the nested native API through reflection to write headers the public writers never produce; the
 * read helpers then check the result codes through Ok and Fails.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Acoustics.Tests
{
    /// <summary>
    /// Measurement files read and written through MeasurementFile and the native stand-in in
    /// stubs/measurement.c. The stand-in refuses the unlock handshake, so every test but the
    /// refusal one starts behind it by setting NativeAudioApi's s_initialized.
    /// </summary>
    public class MeasurementFileTests : IDisposable
    {
        /// <summary>
        /// These flags are used both for the static field and for the static methods looked up by
        /// name on the private nested API type.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
        /// <summary>
        /// GetNestedType with NonPublic finds the private nested class. If the lookup returns null,
        /// the static field initializers throw when the class is first used, and every test here
        /// fails.
        /// </summary>
        static readonly Type Api = typeof(MeasurementFile).GetNestedType("NativeAudioApi", BindingFlags.NonPublic);
        /// <summary>
        /// The field is static, so SetValue and GetValue take null as the instance argument.
        /// </summary>
        static readonly FieldInfo Initialized = Api.GetField("s_initialized", Private);
        /// <summary>
        /// Each instance gets a new GUID in the "N" format, which is 32 hex digits with no hyphens,
        /// so tests never share a folder or see each other's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mf-" + Guid.NewGuid().ToString("N"));

        public MeasurementFileTests()
        {
            Directory.CreateDirectory(dir);
            // This runs before every test, so the refusal test, which sets the flag to false,
            // cannot leave later tests locked out.
            Initialized.SetValue(null, true);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes whatever files the test wrote into the
            // folder.
            Directory.Delete(dir, true);
        }

        string TempFile(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// ReservedMode.First counts as success. The label is passed as the assertion message, so a
        /// failing call shows its own error text in the test output.
        /// </summary>
        static void Ok(ReservedMode kind, VariableInfo info)
        {
            Assert.True(kind == ReservedMode.First, info.Label);
        }

        /// <summary>
        /// Both the returned kind and info.Kind must be Second. The message only needs to appear
        /// somewhere inside the label, so prefixes and native detail around it are allowed.
        /// </summary>
        static void Fails(ReservedMode kind, VariableInfo info, string message)
        {
            Assert.Equal(ReservedMode.Second, kind);
            Assert.Equal(ReservedMode.Second, info.Kind);
            Assert.Contains(message, info.Label);
        }

        /// <summary>
        /// The signature must match PutChannelDataDoubles exactly, or CreateDelegate throws. A
        /// typed delegate lets PutFile pass values[0] by ref directly, which a plain reflection
        /// Invoke would not do.
        /// </summary>
        delegate int PutDoubles(int file, int channel, ref double data);

        /// <summary>
        /// Invoke returns the status as a boxed object, and the cast unboxes it. Any non-zero
        /// status fails the test right away and shows the code.
        /// </summary>
        static void Call(string name, params object[] args)
        {
            Assert.Equal(0, (int)Api.GetMethod(name, Private).Invoke(null, args));
        }

        static void Set(object box, string field, object value)
        {
            // GetField with no flags finds only public instance fields, so every header field set
            // here must be public on the nested types.
            box.GetType().GetField(field).SetValue(box, value);
        }

        /// <summary>
        /// Writes a file through the stand-in's own put calls, for headers the managed writer never
        /// makes (a frequency axis, dB or polar data, a channel delay). Native file type 13 is
        /// MfSpk, 12 is MfDat.
        /// </summary>
        static void PutFile(string path, int nativeType, double[] values, int dataType, int domainCode, int secondaryCode, bool complex, double start, double stop, double delay)
        {
            // The nested header types are private, so they are created through reflection. The
            // same three objects are then handed to the put calls below.
            object header = Activator.CreateInstance(Api.GetNestedType("FileHeader"));
            object options = Activator.CreateInstance(Api.GetNestedType("FileOptions"));
            object channel = Activator.CreateInstance(Api.GetNestedType("ChannelHeader"));
            // SampleCount is the full array length, even for complex data, where the tests lay out
            // all real parts first and then all imaginary parts.
            Set(header, "SampleCount", values.Length);
            // The rate is fixed at 1000 Hz; DecibelTimeDataBecomeAmplitudes checks that it comes
            // back.
            Set(header, "SampleRate", 1000.0);
            Set(header, "DataType", dataType);
            Set(header, "DomainCode", domainCode);
            Set(header, "SecondaryDomainCode", secondaryCode);
            Set(header, "StartValue", start);
            Set(header, "StopValue", stop);
            // The frequency axis is marked only when stop is above 0. Time-data callers pass start
            // 0 and stop 0, so their files have no axis.
            Set(header, "UsesFrequencyAxis", (short)(stop > 0 ? 1 : 0));
            Set(options, "HasSecondaryDomain", (short)(complex ? 1 : 0));
            // WindowedRequestOnReferenceFileDividesByChannelDelay checks this delay back as a
            // divisor.
            Set(channel, "Delay", delay);
            // The calls run in a fixed order: open, channel count, file header, channel header,
            // samples, then ClosePutFile, which ends the write so the file can be read. Every call
            // uses file handle 0 and channel 0.
            Call("OpenPutFile", path, nativeType, 1);
            Call("PutNumberOfChannels", 0, 1);
            Call("PutFileProperties", 0, header, options);
            Call("PutChannelProperties", 0, 0, channel);
            PutDoubles put = (PutDoubles)Delegate.CreateDelegate(typeof(PutDoubles), Api.GetMethod("PutChannelDataDoubles", Private));
            // Passing ref values[0] requires at least one value; an empty array would throw
            // IndexOutOfRangeException before the native call.
            Assert.Equal(0, put(0, 0, ref values[0]));
            Call("ClosePutFile");
        }

        static FourierSignal ReadFourier(string path, MeasurementFile.FileFormat format, MeasurementFile.ProcessingMode mode, out bool modeMatches, out double[] re, out double[] im)
        {
            IModeProvider signal;
            VariableInfo info;
            // Success is asserted before the type check, so a failed read reports its label
            // instead of a type mismatch.
            Ok(MeasurementFile.ReadSignalWithMode(path, format, mode, out modeMatches, out signal, out info), info);
            FourierSignal fs = Assert.IsType<FourierSignal>(signal);
            fs.GetData(out re, out im);
            return fs;
        }

        static void ExportCurve(FrequencyResponse2 curve, out SpectrumGrid grid, out double[] db, out double[] phase)
        {
            double offset;
            // The fourth output, the offset, is discarded; the tests that need a delay read it
            // from the curve's Delay property instead.
            curve.ExportData(out grid, out db, out phase, out offset);
        }

        // Job 1: read a file.

        [Fact]
        public void TimeDataRoundTripsAsFourierSignalWithSampleRate()
        {
            string path = TempFile("t.wav");
            // The values include a tiny one and values above 1. The exact array equality at 120
            // shows that the Wave round trip keeps every sample unchanged.
            double[] samples = { 0.5, -0.25, 1e-9, 3.0, -7.125 };
            VariableInfo info;
            Ok(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.Wave, 44100, samples, out info), info);
            IModeProvider signal;
            Ok(MeasurementFile.ReadSignal(path, MeasurementFile.FileFormat.Wave, out signal, out info), info);
            FourierSignal fs = Assert.IsType<FourierSignal>(signal);
            double[] re, im;
            fs.GetData(out re, out im);
            Assert.Equal(samples, re);
            // Real time data come back with a null imaginary array, not an array of zeros.
            Assert.Null(im);
            Assert.Equal(44100, fs.SamplingRate);
            // A wave file holds time samples.
            Assert.Equal(FourierSignal.SignalDomain.Time, fs.Domain);
            Assert.False(fs.IsCentered);
        }

        [Fact]
        public void SpectrumRoundTripsWithRealAndImaginaryParts()
        {
            string path = TempFile("s.spk");
            double[] real = { 1, 0.5, -0.25 };
            double[] imag = { 0, -2, 4 };
            VariableInfo info;
            // The 48000 rate is checked at 141, because the rate passes through the frequency
            // writer as well.
            Ok(MeasurementFile.WriteFrequencyData(path, MeasurementFile.FileFormat.MfSpk, 4, 48000, real, imag, out info), info);
            bool modeMatches;
            double[] re, im;
            FourierSignal fs = ReadFourier(path, MeasurementFile.FileFormat.MfSpk, MeasurementFile.ProcessingMode.None, out modeMatches, out re, out im);
            Assert.Equal(real, re);
            Assert.Equal(imag, im);
            Assert.Equal(48000, fs.SamplingRate);
            Assert.Equal(FourierSignal.SignalDomain.Frequency, fs.Domain);
        }

        [Fact]
        public void FrequencyAxisFileGivesCurveOnLogGrid()
        {
            // 301 linear magnitudes from 20 Hz to 20480 Hz (10 octaves): 30 points per octave.
            string path = TempFile("axis.spk");
            double[] values = new double[301];
            for (int i = 0; i < values.Length; i++) values[i] = Math.Pow(10, (i % 7) / 20.0);
            PutFile(path, 13, values, 256, 1, 0, false, 20, 20480, 0);
            IModeProvider signal;
            VariableInfo info;
            Ok(MeasurementFile.ReadSignal(path, MeasurementFile.FileFormat.MfSpk, out signal, out info), info);
            SplineCurve curve = Assert.IsType<SplineCurve>(signal);
            SpectrumGrid grid;
            double[] db, phase;
            ExportCurve(curve, out grid, out db, out phase);
            // There are 300 intervals over 10 octaves, which gives 30 per octave. Band 300 is
            // 20·2^(300/30) = 20·1024 = 20480 Hz.
            Assert.Equal(301, grid.BandCount);
            Assert.Equal(30, grid.BandsPerOctave);
            Assert.Equal(20, grid.BandFrequency(0), 9);
            Assert.Equal(20480, grid.BandFrequency(300), 6);
            for (int i = 0; i < 301; i++)
            {
                Assert.Equal(i % 7, db[i], 2);
                // The data are real magnitudes only, so every band has zero phase.
                Assert.Equal(0, phase[i], 3);
            }
        }

        [Fact]
        public void ComplexFrequencyAxisDataBecomeLevelAndPhase()
        {
            // Two points an octave apart: re 3, 0 and im 4, 5 give magnitude 5 (13.98 dB) and
            // phases atan2(4, 3) and π/2.
            string path = TempFile("c.spk");
            PutFile(path, 13, new double[] { 3, 0, 4, 5 }, 524288, 1, 0, true, 1000, 2000, 0);
            IModeProvider signal;
            VariableInfo info;
            Ok(MeasurementFile.ReadSignal(path, MeasurementFile.FileFormat.MfSpk, out signal, out info), info);
            SpectrumGrid grid;
            double[] db, phase;
            ExportCurve(Assert.IsType<SplineCurve>(signal), out grid, out db, out phase);
            // The file starts at 1000 Hz and stops at 2000 Hz, one octave apart with two points,
            // so the grid has one band per octave.
            Assert.Equal(1, grid.BandsPerOctave);
            Assert.Equal(2000, grid.BandFrequency(1), 9);
            // The first point is sqrt(3² + 4²) = 5 and the second is sqrt(0² + 5²) = 5, so both
            // come to 20·log10(5) ≈ 13.98 dB.
            Assert.Equal(20 * Math.Log10(5), db[0], 2);
            Assert.Equal(20 * Math.Log10(5), db[1], 2);
            Assert.Equal(Math.Atan2(4, 3), phase[0], 3);
            // atan2(5, 0) is π/2, since the second point is purely imaginary.
            Assert.Equal(Math.PI / 2, phase[1], 3);
        }

        [Theory]
        // Written time data carry native code 1 (Kind2), whose processing mode is Normalized.
        [InlineData(MeasurementFile.ProcessingMode.Normalized, true)]
        [InlineData(MeasurementFile.ProcessingMode.Raw, false)]
        [InlineData(MeasurementFile.ProcessingMode.Windowed, false)]
        public void ModeMatchesWhenFileModeIsRequested(MeasurementFile.ProcessingMode mode, bool expected)
        {
            string path = TempFile("m.dat");
            VariableInfo info;
            Ok(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.MfDat, 8000, new double[] { 1, 2 }, out info), info);
            bool modeMatches;
            double[] re, im;
            ReadFourier(path, MeasurementFile.FileFormat.MfDat, mode, out modeMatches, out re, out im);
            // Only the mode of the file decides the flag; the samples read back the same whatever
            // mode is requested.
            Assert.Equal(expected, modeMatches);
            Assert.Equal(new double[] { 1, 2 }, re);
        }

        [Fact]
        public void WindowedRequestOnReferenceFileDividesByChannelDelay()
        {
            // Native code 3 is Kind4 (Reference); the channel delay 0.5 is the window length.
            string path = TempFile("r.dat");
            // Native type 12 writes MfDat with domain code 3 and a delay of 0.5.
            PutFile(path, 12, new double[] { 1, -3 }, 256, 3, 0, false, 0, 0, 0.5);
            bool modeMatches;
            double[] re, im;
            ReadFourier(path, MeasurementFile.FileFormat.MfDat, MeasurementFile.ProcessingMode.Windowed, out modeMatches, out re, out im);
            Assert.True(modeMatches);
            // Each sample is divided by the 0.5 delay: 1/0.5 = 2 and -3/0.5 = -6.
            Assert.Equal(new double[] { 2, -6 }, re);
            // A Reference request returns the samples unchanged, yet still matches, because Kind4
            // maps to Reference in ChannelTypeCatalogue.
            ReadFourier(path, MeasurementFile.FileFormat.MfDat, MeasurementFile.ProcessingMode.Reference, out modeMatches, out re, out im);
            Assert.True(modeMatches);
            Assert.Equal(new double[] { 1, -3 }, re);
        }

        [Fact]
        public void DecibelTimeDataBecomeAmplitudes()
        {
            // Native code 16 is Kind15, a logarithmic type.
            string path = TempFile("db.dat");
            PutFile(path, 12, new double[] { 20, 0, -20 }, 256, 16, 0, false, 0, 0, 0);
            bool modeMatches;
            double[] re, im;
            FourierSignal fs = ReadFourier(path, MeasurementFile.FileFormat.MfDat, MeasurementFile.ProcessingMode.None, out modeMatches, out re, out im);
            // The amplitude is 10^(x/20): 20 dB gives 10, 0 dB gives 1, and -20 dB gives 0.1.
            Assert.Equal(10, re[0], 12);
            Assert.Equal(1, re[1], 12);
            Assert.Equal(0.1, re[2], 12);
            Assert.Equal(1000, fs.SamplingRate);
        }

        [Fact]
        public void PolarTimeDataInDegreesBecomeRealAndImaginary()
        {
            // Magnitudes 2, 1 and phases 90°, 180° (secondary native code 10 is Kind11, degrees).
            string path = TempFile("p.dat");
            // The magnitudes come first, then the phases. 2∠90° is 0 + 2i and 1∠180° is -1 + 0i,
            // as asserted below.
            PutFile(path, 12, new double[] { 2, 1, 90, 180 }, 65536, 1, 10, true, 0, 0, 0);
            bool modeMatches;
            double[] re, im;
            ReadFourier(path, MeasurementFile.FileFormat.MfDat, MeasurementFile.ProcessingMode.None, out modeMatches, out re, out im);
            Assert.Equal(0, re[0], 12);
            Assert.Equal(2, im[0], 12);
            Assert.Equal(-1, re[1], 12);
            Assert.Equal(0, im[1], 12);
        }

        [Fact]
        public void ReadingWithoutUnlockIsRefused()
        {
            string path = TempFile("t.wav");
            VariableInfo info;
            // The file is written while the flag is still true, so the refusal below comes from
            // the flag and not from a missing file.
            Ok(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.Wave, 8000, new double[] { 1, 2 }, out info), info);
            // Turning the flag off makes the next calls go through initialization again, which
            // fails here.
            Initialized.SetValue(null, false);
            IModeProvider signal;
            Fails(MeasurementFile.ReadSignal(path, MeasurementFile.FileFormat.Wave, out signal, out info), info, "could not be initialized");
            // On failure the out signal is null, not a half-built object.
            Assert.Null(signal);
            // The refusal covers writing as well, not just reading.
            Fails(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.Wave, 8000, new double[] { 1 }, out info), info, "could not be initialized");
        }

        [Theory]
        [InlineData("missing", "Could not find file!")]
        [InlineData("", "File has zero length!")]
        [InlineData("just some text\n", "The file is not a readable measurement file.")]
        public void UnreadableFilesFail(string content, string message)
        {
            string path = TempFile("bad.wav");
            // "missing" is a marker meaning no file is created. The empty string writes a
            // zero-length file, and the text case writes a file that is not in any measurement
            // format.
            if (content != "missing") File.WriteAllText(path, content);
            IModeProvider signal;
            VariableInfo info;
            Fails(MeasurementFile.ReadSignal(path, MeasurementFile.FileFormat.Wave, out signal, out info), info, message);
            Assert.Null(signal);
        }

        [Theory]
        // A format outside the enum has no native code (-1); a file of another type is refused.
        [InlineData(99, "Could not open file: ", "Unknown file type.")]
        [InlineData(8, "Could not open file: ", "another file type")]
        public void StandInErrorsReachTheCaller(int readFormat, string prefix, string message)
        {
            string path = TempFile("t.wav");
            VariableInfo info;
            Ok(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.Wave, 8000, new double[] { 1 }, out info), info);
            IModeProvider signal;
            Fails(MeasurementFile.ReadSignal(path, (MeasurementFile.FileFormat)readFormat, out signal, out info), info, message);
            // The label begins with the prefix and Environment.NewLine; the native message comes
            // after it, where Fails found it.
            Assert.StartsWith(prefix + Environment.NewLine, info.Label);
        }

        [Fact]
        public void UnknownDataTypeFails()
        {
            string path = TempFile("u.dat");
            // The data type is 1 while the domain code is valid, so only the data type causes the
            // "Unknown Data Type" failure.
            PutFile(path, 12, new double[] { 1 }, 1, 1, 0, false, 0, 0, 0);
            IModeProvider signal;
            VariableInfo info;
            Fails(MeasurementFile.ReadSignal(path, MeasurementFile.FileFormat.MfDat, out signal, out info), info, "Unknown Data Type");
        }

        // Job 2: read as curves.

        [Fact]
        public void ImpulseReadsAsFlatCurveAndSurface()
        {
            // An impulse of height 2 has |X| = 2 in every bin: 6.02 dB in every band above the
            // first bin spacing (46.875 Hz; bands below it fall between bins 0 and 1 and get no
            // value). Low frequency 1 and high frequency 0 reach BuildPhaseCurve as gain 1 and
            // delay 0.
            string path = TempFile("i.wav");
            double[] impulse = new double[1024];
            impulse[0] = 2;
            VariableInfo info;
            Ok(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.Wave, 48000, impulse, out info), info);
            SplineCurve curve;
            Ok(MeasurementFile.ReadSignalScaled(path, MeasurementFile.FileFormat.Wave, 1, 0, out curve, out info), info);
            SplineCurve windowed;
            bool modeMatches;
            // The Wave file was written by WriteTimeData, so its mode is Normalized, as in
            // ModeMatchesWhenFileModeIsRequested.
            Ok(MeasurementFile.ReadSignalScaledWithMode(path, MeasurementFile.FileFormat.Wave, 1, 0, MeasurementFile.ProcessingMode.Normalized, out modeMatches, out windowed, out info), info);
            Assert.True(modeMatches);
            SplineSurface surface;
            Ok(MeasurementFile.ReadSignalTyped(path, MeasurementFile.FileFormat.Wave, out surface, out info), info);
            // All three results are FrequencyResponse2, so one loop checks the plain, mode-checked
            // and surface reads against the same expectations.
            foreach (FrequencyResponse2 response in new FrequencyResponse2[] { curve, windowed, surface })
            {
                SpectrumGrid grid;
                double[] db, phase;
                ExportCurve(response, out grid, out db, out phase);
                Assert.Equal(241, grid.BandCount);
                for (int i = 0; i < grid.BandCount; i++)
                {
                    // A band is skipped by its lower edge, not its centre, so a band that reaches
                    // below the first bin is skipped too.
                    if (grid.LowerEdge(i) < 46.875) continue;
                    Assert.Equal(20 * Math.Log10(2), db[i], 2);
                    // The impulse sits at sample 0, so it has no delay and every band has zero
                    // phase.
                    Assert.Equal(0, phase[i], 3);
                }
            }
        }

        [Fact]
        public void ScaledFrequencyAxisFileIsResampledOntoFineGrid()
        {
            // 10 (20 dB) on a 3-per-octave grid from 125 Hz to 8 kHz comes back on the 24-per-octave
            // grid inside that range.
            string path = TempFile("axis3.spk");
            double[] values = new double[19];
            // There are 19 points: 125·2^6 = 8000 Hz, so 6 octaves at 3 per octave make 18
            // intervals.
            for (int i = 0; i < values.Length; i++) values[i] = 10;
            PutFile(path, 13, values, 256, 1, 0, false, 125, 8000, 0);
            SplineCurve curve;
            VariableInfo info;
            Ok(MeasurementFile.ReadSignalScaled(path, MeasurementFile.FileFormat.MfSpk, 20, 20000, out curve, out info), info);
            SpectrumGrid grid;
            double[] db, phase;
            ExportCurve(curve, out grid, out db, out phase);
            Assert.Equal(24, grid.BandsPerOctave);
            for (int i = 0; i < grid.BandCount; i++)
            {
                // Only bands inside the source's 125 Hz to 8 kHz range are checked, because bands
                // outside it have no data to resample from.
                if (grid.BandFrequency(i) >= 125 && grid.BandFrequency(i) <= 8000) Assert.Equal(20, db[i], 2);
            }
        }

        [Fact]
        public void ScaledReadOfMissingFileFails()
        {
            SplineCurve curve;
            SplineSurface surface;
            VariableInfo info;
            Fails(MeasurementFile.ReadSignalScaled(TempFile("none.wav"), MeasurementFile.FileFormat.Wave, 1, 0, out curve, out info), info, "Could not find file!");
            Assert.Null(curve);
            Fails(MeasurementFile.ReadSignalTyped(TempFile("none.wav"), MeasurementFile.FileFormat.Wave, out surface, out info), info, "Could not find file!");
            Assert.Null(surface);
        }

        // Job 3: write.

        [Theory]
        [InlineData(MeasurementFile.DataDomain.Time, MeasurementFile.FileFormat.Wave)]
        [InlineData(MeasurementFile.DataDomain.Frequency, MeasurementFile.FileFormat.MfSpk)]
        public void SavedCurveReadsBackAsThatCurve(MeasurementFile.DataDomain domain, MeasurementFile.FileFormat format)
        {
            // -3 dB per octave through 0 dB at 1 kHz, zero phase and a delay of 1 ms, through a
            // 1024-point FIR at 48 kHz. Above 500 Hz the bands hold enough bins to give the curve
            // back within the 0.01 dB quantisation; the reader finds the delay again.
            SpectrumGrid fine = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
            double[] level = new double[fine.BandCount];
            // The level is -3·log2(f/1000): 0 dB at 1 kHz, -3 dB at 2 kHz and +3 dB at 500 Hz.
            for (int i = 0; i < level.Length; i++) level[i] = -3 * Math.Log(fine.BandFrequency(i) / 1000, 2);
            // The expected levels are a separate copy, so the comparison at 411 does not depend on
            // what ApplyData does with level.
            double[] expected = (double[])level.Clone();
            SplineCurve curve = new SplineCurve(fine);
            curve.ApplyData(fine, level, new double[fine.BandCount], 0.001);
            // The path has no extension, so the format argument alone decides how the file is
            // written and read.
            string path = TempFile("saved");
            VariableInfo info;
            Ok(MeasurementFile.SaveSignal(curve, 1024, 48000, format, domain, path, out info), info);
            IModeProvider signal;
            Ok(MeasurementFile.ReadSignal(path, format, out signal, out info), info);
            double[] re, im;
            ((FourierSignal)signal).GetData(out re, out im);
            // Time data keep all 1024 FIR samples. A spectrum holds 1024/2 + 1 = 513 bins, from DC
            // up to half the sample rate.
            Assert.Equal(domain == MeasurementFile.DataDomain.Time ? 1024 : 513, re.Length);
            Assert.Equal(48000, ((FourierSignal)signal).SamplingRate);
            SplineCurve back;
            Ok(MeasurementFile.ReadSignalScaled(path, format, 1, 0, out back, out info), info);
            SpectrumGrid grid;
            double[] db, phase;
            ExportCurve(back, out grid, out db, out phase);
            Assert.Equal(0.001, back.Delay, 5);
            for (int i = 0; i < grid.BandCount; i++)
            {
                if (grid.BandFrequency(i) < 500) continue;
                // The range ±0.0101 allows for the 0.01 dB quantisation plus a little rounding
                // slack.
                Assert.InRange(db[i] - expected[i], -0.0101, 0.0101);
                Assert.Equal(0, phase[i], 3);
            }
        }

        [Fact]
        public void DoubledBufferFormatKeepsTheSamples()
        {
            string path = TempFile("c.txt");
            VariableInfo info;
            // ClioTime needs a doubled buffer, as FormatSupport shows. Three samples are stored
            // with "SampleCount 6", yet the read gives back exactly the three values.
            Ok(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.ClioTime, 96000, new double[] { 0.25, -1, 4 }, out info), info);
            Assert.Contains("SampleCount 6", File.ReadAllText(path));
            bool modeMatches;
            double[] re, im;
            FourierSignal fs = ReadFourier(path, MeasurementFile.FileFormat.ClioTime, MeasurementFile.ProcessingMode.None, out modeMatches, out re, out im);
            Assert.Equal(new double[] { 0.25, -1, 4 }, re);
            Assert.Equal(96000, fs.SamplingRate);
        }

        [Fact]
        public void WritersRefuseWhatTheFormatCannotHold()
        {
            string path = TempFile("w");
            VariableInfo info;
            SplineCurve curve = new SplineCurve(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse));
            // Each call fails on format or argument checks, and the assert at 441 shows that none
            // of them creates the file.
            Fails(MeasurementFile.WriteTimeData(path, MeasurementFile.FileFormat.MfSpk, 8000, new double[] { 1 }, out info), info, "does not support time data");
            Fails(MeasurementFile.WriteFrequencyData(path, MeasurementFile.FileFormat.Wave, 2, 8000, new double[] { 1 }, new double[] { 0 }, out info), info, "does not support frequency data");
            // The real array has one value and the imaginary array has none; the lengths must
            // match.
            Fails(MeasurementFile.WriteFrequencyData(path, MeasurementFile.FileFormat.MfSpk, 2, 8000, new double[] { 1 }, new double[0], out info), info, "must be equal");
            Fails(MeasurementFile.SaveSignal(curve, 16, 8000, MeasurementFile.FileFormat.MfSpk, MeasurementFile.DataDomain.Time, path, out info), info, "does not support time domain data");
            Fails(MeasurementFile.SaveSignal(curve, 16, 8000, MeasurementFile.FileFormat.Wave, MeasurementFile.DataDomain.Frequency, path, out info), info, "does not support frequency domain data");
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void WriteIntoMissingFolderFailsOnSave()
        {
            VariableInfo info;
            // The target subfolder does not exist. The expected text uses a literal "\n", unlike
            // the Environment.NewLine prefix checked at 293.
            Fails(MeasurementFile.WriteTimeData(Path.Combine(dir, "no", "t.wav"), MeasurementFile.FileFormat.Wave, 8000, new double[] { 1 }, out info), info, "Could not save file.\nThe file could not be written.");
        }

        // Job 4: the format catalogue.

        [Theory]
        [InlineData(MeasurementFile.FileFormat.Wave, true, false, false)]
        [InlineData(MeasurementFile.FileFormat.MfSpk, false, true, false)]
        [InlineData(MeasurementFile.FileFormat.ClioTime, true, false, true)]
        [InlineData(MeasurementFile.FileFormat.TefImpedance, false, true, false)]
        [InlineData((MeasurementFile.FileFormat)99, false, false, false)]
        public void FormatSupport(MeasurementFile.FileFormat format, bool time, bool frequency, bool doubled)
        {
            Assert.Equal(time, MeasurementFile.SupportsTimeData(format));
            Assert.Equal(frequency, MeasurementFile.SupportsFrequencyData(format));
            // Among these cases only ClioTime needs a doubled buffer; a value outside the enum
            // supports nothing.
            Assert.Equal(doubled, MeasurementFile.RequiresDoubledBuffer(format));
        }

        [Fact]
        public void FileFilterJoinsEntriesAndLeavesUnknownFormatsEmpty()
        {
            Assert.Equal("Wave Files (*.wav)|*.wav", MeasurementFile.BuildFilterEntry(MeasurementFile.FileFormat.Wave));
            // A format outside the enum gives an empty entry instead of throwing.
            Assert.Equal("", MeasurementFile.BuildFilterEntry((MeasurementFile.FileFormat)99));
            // Entries are joined with "|" and the empty entry is kept, which gives the "||" in the
            // middle. A repeated format is kept, not removed.
            Assert.Equal("Wave Files (*.wav)|*.wav||Wave Files (*.wav)|*.wav",
                MeasurementFile.BuildFileFilter(new[] { MeasurementFile.FileFormat.Wave, (MeasurementFile.FileFormat)99, MeasurementFile.FileFormat.Wave }));
        }

        [Theory]
        [InlineData("WAV", "Wave TefWave")]
        [InlineData("txt", "LmsText ClioTime ClioFrequency")]
        [InlineData("spk", "MfSpk")]
        [InlineData("xyz", "")]
        public void FormatsForExtension(string extension, string expected)
        {
            // Extension matching ignores case ("WAV" finds both wave formats), and an unknown
            // extension gives an empty list.
            Assert.Equal(expected, string.Join(" ", MeasurementFile.GetFormatsForExtension(extension)));
        }

        [Theory]
        [InlineData(MeasurementFile.FileFormat.Wave, "wav", "Wave File")]
        [InlineData(MeasurementFile.FileFormat.TefWave, "wav", "TEF Wave File")]
        [InlineData(MeasurementFile.FileFormat.ClioFrequency, "txt", "CLIO Frequency File")]
        [InlineData((MeasurementFile.FileFormat)99, "", "")]
        public void ExtensionAndDescription(MeasurementFile.FileFormat format, string extension, string description)
        {
            Assert.Equal(extension, MeasurementFile.GetExtension(format));
            Assert.Equal(description, MeasurementFile.GetFormatDescription(format, false));
            // The plural form adds "s" to the description; an unknown format stays empty in both
            // forms.
            Assert.Equal(description == "" ? "" : description + "s", MeasurementFile.GetFormatDescription(format, true));
        }

        [Theory]
        [InlineData(MeasurementFile.ChannelType.Kind0, MeasurementFile.ChannelCategory.Unknown, MeasurementFile.ProcessingMode.None)]
        [InlineData(MeasurementFile.ChannelType.Kind1, MeasurementFile.ChannelCategory.Generic, MeasurementFile.ProcessingMode.Raw)]
        [InlineData(MeasurementFile.ChannelType.Kind4, MeasurementFile.ChannelCategory.Primary, MeasurementFile.ProcessingMode.Reference)]
        [InlineData(MeasurementFile.ChannelType.Kind5, MeasurementFile.ChannelCategory.Primary, MeasurementFile.ProcessingMode.Windowed)]
        [InlineData(MeasurementFile.ChannelType.Kind14, MeasurementFile.ChannelCategory.Secondary, MeasurementFile.ProcessingMode.Raw)]
        [InlineData(MeasurementFile.ChannelType.Kind15, MeasurementFile.ChannelCategory.Logarithmic, MeasurementFile.ProcessingMode.Inverted)]
        [InlineData(MeasurementFile.ChannelType.Kind19, MeasurementFile.ChannelCategory.Logarithmic, MeasurementFile.ProcessingMode.Reference)]
        [InlineData((MeasurementFile.ChannelType)42, MeasurementFile.ChannelCategory.Unknown, MeasurementFile.ProcessingMode.Raw)]
        public void ChannelTypeCatalogue(MeasurementFile.ChannelType type, MeasurementFile.ChannelCategory category, MeasurementFile.ProcessingMode mode)
        {
            Assert.Equal(category, MeasurementFile.GetChannelCategory(type));
            // IsLogarithmic is true exactly when the category is Logarithmic.
            Assert.Equal(category == MeasurementFile.ChannelCategory.Logarithmic, MeasurementFile.IsLogarithmic(type));
            // A type value outside the enum gives the Unknown category with the Raw mode, unlike
            // Kind0, which gives None.
            Assert.Equal(mode, MeasurementFile.GetProcessingMode(type));
        }
    }
}
