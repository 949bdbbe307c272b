/*
 * Loads measurement files through NativeAudioApi into signal objects, writes time or frequency
 * data back through it, and answers format questions for file dialogs. ReadSignalWithMode gets one
 * flat sample array plus header facts, splits complex data into real and imaginary halves, and
 * builds a FourierSignal for time data or a dB magnitude and phase SplineCurve on a log grid for
 * frequency data. The scaled and typed readers build on it, resampling or passing the result to
 * FilterDesigner. SaveSignal designs an FIR with FilterDesigner and hands the arrays to
 * WriteTimeData or WriteFrequencyData. Lookup tables map FileFormat and ChannelType to extensions,
 * descriptions, capabilities and modes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Acoustics
{
  public partial class MeasurementFile
  {
    /// <summary>
    /// Every member declared here is static, so the private constructor only keeps the class from
    /// being instantiated from outside.
    /// </summary>
    private MeasurementFile()
    {
    }

    #region Interface

    // Load

    /// <param name="fileName">filename to open</param>
    /// <param name="format">input file format</param>
    public static ReservedMode ReadSignal(System.String fileName, MeasurementFile.FileFormat format, out IModeProvider signal, out VariableInfo info)
    {
      bool modeMatches;
      // Requests ProcessingMode.None, so the windowed rescaling in ReadSignalWithMode never runs
      // here, because it needs Windowed; the mode match result is dropped.
      return ReadSignalWithMode(fileName, format, MeasurementFile.ProcessingMode.None, out modeMatches, out signal, out info);
    }

    /// <param name="fileName">filename to open</param>
    /// <param name="format">input file format</param>
    /// <param name="requestedMode">the processing mode expected by the caller</param>
    /// <param name="modeMatches">whether the data in the file match the requested mode</param>
    public static ReservedMode ReadSignalWithMode(System.String fileName, MeasurementFile.FileFormat format, MeasurementFile.ProcessingMode requestedMode, out bool modeMatches, out IModeProvider signal, out VariableInfo info)
    {
      // The out values are cleared first, so every early failure return leaves signal null and
      // modeMatches false, with only info describing the problem.
      signal = null;
      modeMatches = false;
      if (!PathHelper.FileExists(fileName))
      {
        info = VariableInfo.CreateNamed("Could not find file!");
        return info.Kind;
      }
      FileInfo fi = new FileInfo(fileName);
      // An empty file is rejected here, before the native library is initialized or called.
      if (fi.Length == 0)
      {
        info = VariableInfo.CreateNamed("File has zero length!");
        return info.Kind;
      }
      // use the native driver to load file
      double[] ro;
      bool isTime;
      double sampleRate, startValue, stopValue;
      bool isComplex;
      double[] reWholeData = null;
      double[] imWholeData;
      MeasurementFile.ValueLayout loFileDType;
      MeasurementFile.ChannelType primaryType;
      MeasurementFile.ChannelType secondaryType;
      // testTLen receives channel 0's Delay from the native reader and is used only for the
      // windowed rescaling of Reference-mode files further down.
      double testTLen = 0;
      MeasurementFile.ProcessingMode fileDataType;
      // Only the native call is guarded: any exception thrown during it becomes one fixed message
      // instead of propagating to the caller.
      try
      {
        // Any status other than ReservedMode.First counts as failure, and the info filled in by
        // the native reader is passed back unchanged.
        if (MeasurementFile.NativeAudioApi.ReadFile(fileName, format, out loFileDType, out ro, out isTime, out sampleRate, out startValue, out stopValue, out isComplex, out primaryType, out secondaryType, out testTLen, out info) != ReservedMode.First)
        {
          return info.Kind;
        }
      }
      catch
      {
        info = VariableInfo.CreateNamed("Could not access file reading functions! (EASELaud.dll missing?)");
        return info.Kind;
      }
      reWholeData = null;
      imWholeData = null;
      // complex data has been read in
      int ncmplx, iqcmplx;
      // Complex files arrive as one array with all real parts first and all imaginary parts after.
      // For example, 8 values give ncmplx 4, real parts from ro[0..3] and imaginary parts from
      // ro[4..7]. With an odd length, integer division leaves the last value unused.
      if (isComplex)
      {
        ncmplx = ro.Length / 2;
        reWholeData = new double[ncmplx];
        imWholeData = new double[ncmplx];
        for (iqcmplx = 0; iqcmplx < ncmplx; iqcmplx++)
        {
          reWholeData[iqcmplx] = ro[iqcmplx];
          imWholeData[iqcmplx] = ro[ncmplx + iqcmplx];
        }
      }

      // real data has been read in
      else
      {
        // Real data reuse the native array without a copy, and imWholeData stays null until the
        // frequency branch replaces it with zeros.
        reWholeData = ro;
      }
      // The processing mode of the primary channel decides modeMatches. The windowed-reference
      // branches below can still set it to true after rescaling the data.
      fileDataType = GetProcessingMode(primaryType);
      if (fileDataType == requestedMode)  // definitive data in file are same as requested by caller
      {
        modeMatches = true;
      }
      else  // caller might have to correct data since they are different from reality
      {
        modeMatches = false;
      }

      // time data has been read in
      if (isTime)
      {
        // Logarithmic time data are turned into linear amplitude with 10^(x/20): 20 dB becomes
        // 10.0 and -6 dB about 0.501. For polar layout this touches only the magnitude array.
        if (IsLogarithmic(primaryType))   // dB data
        {
          for (int n = 0; n < reWholeData.Length; n++)
          {
            reWholeData[n] = System.Math.Pow(10.0, reWholeData[n] / 20.0);
          }
        }
        // Polar pairs are turned into rectangular form in place: magnitude 2 with phase pi/2 gives
        // a real part of about 0 and an imaginary part of 2. The Kind11 step runs first because
        // Cos and Sin take radians.
        if (isComplex && loFileDType == MeasurementFile.ValueLayout.Polar)
        {
          if (secondaryType == MeasurementFile.ChannelType.Kind11)
          {
            // phase must be converted into rad
            SignalMath2.Multiply(imWholeData, MathUtil.DegreesToRadians);
          }
          for (int j = 0; j < reWholeData.Length; j++)
          {
            double re = reWholeData[j];
            double im = imWholeData[j];
            reWholeData[j] = re * System.Math.Cos(im);
            imWholeData[j] = re * System.Math.Sin(im);
          }
        }
        // When the caller asks for Windowed but the file holds Reference data with a nonzero
        // testTLen, both parts are divided by testTLen. testTLen 0.5 gives a factor of 2.0, so 0.3
        // becomes 0.6. modeMatches is then set because the data now fit the requested mode.
        if (requestedMode == MeasurementFile.ProcessingMode.Windowed && fileDataType == MeasurementFile.ProcessingMode.Reference && testTLen != 0)
        {
          // signal must be divided by tlen
          double lowScalingFactor = 1.0 / testTLen;
          for (int nnn = 0; nnn < reWholeData.Length; nnn++)
          {
            reWholeData[nnn] = reWholeData[nnn] * lowScalingFactor;
            if (isComplex)
            {
              imWholeData[nnn] = imWholeData[nnn] * lowScalingFactor;
            }
          }
          modeMatches = true;
        }
        FourierSignal fourierSignal = null;
        // Linear layout becomes a real time-domain signal, flagged with whether the sample count
        // is even. Polar and Complex layouts are stored in the frequency domain with both arrays,
        // after the polar conversion above.
        if (loFileDType == MeasurementFile.ValueLayout.Linear)
        {
          fourierSignal = new FourierSignal(FourierSignal.SignalDomain.Time, false, reWholeData, null, (reWholeData.Length % 2) == 0);
        }
        else
        {
          fourierSignal = new FourierSignal(FourierSignal.SignalDomain.Frequency, false, reWholeData, imWholeData, true);
        }
        // The time branch returns here, so everything below handles frequency data only, and
        // sampleRate is not used there.
        fourierSignal.SamplingRate = sampleRate;
        signal = fourierSignal;
        // Success returns the Kind of a default info, the same ending the frequency branch uses.
        info = VariableInfo.CreateDefault();
        return info.Kind;
      }

      // frequency data has been read in
      if (isComplex)
      {
        // convert complex values into magnitude and phase
        if (loFileDType == MeasurementFile.ValueLayout.Complex)
        {
          // Complex pairs become magnitude and angle in radians: (3, 4) gives 5 and about 0.927.
          // Afterwards Complex-layout data hold magnitude and phase just like polar data.
          for (int i = 0; i < reWholeData.Length; i++)
          {
            Complex value = new Complex(reWholeData[i], imWholeData[i]);
            reWholeData[i] = value.Magnitude;
            imWholeData[i] = value.Angle;
          }
        }
        else if (secondaryType == MeasurementFile.ChannelType.Kind11)
        {
          // phase must be converted into rad
          SignalMath2.Multiply(imWholeData, MathUtil.DegreesToRadians);
        }
      }
      else
      {
        // Real-only frequency data get a zero phase array of the same length, so ApplyData
        // receives two arrays that match.
        imWholeData = new double[reWholeData.Length];
      }
      // Linear magnitudes go to dB as 10*log10(x*x), which equals 20*log10(|x|) and so also
      // accepts negative values. For example, 0.1 gives -20 dB, 2 gives about 6.02 dB, and 0 gives
      // negative infinity.
      if (!IsLogarithmic(primaryType))
      {
        for (int i = 0; i < reWholeData.Length; i++)
        {
          reWholeData[i] = 10 * System.Math.Log10(reWholeData[i] * reWholeData[i]);
        }
      }

      // This is the dB counterpart of the time-branch division. testTLen 0.5 gives 20*log10(0.5),
      // about -6.02, so every level rises by about 6.02 dB, the same as multiplying the linear
      // value by 2.
      if (requestedMode == MeasurementFile.ProcessingMode.Windowed && fileDataType == MeasurementFile.ProcessingMode.Reference && testTLen != 0) // file contains an impulse response and windowing time tlen
      {
        double windowLengthDb = 20 * System.Math.Log10(testTLen);
        for (int i = 0; i < reWholeData.Length; i++)
        {
          reWholeData[i] = reWholeData[i] - windowLengthDb;
        }
        modeMatches = true;
      }
      // define dB scale for series
      int count = reWholeData.Length;
      // The file's start and stop frequencies fix the resolution. 241 points from 20 to 20480 span
      // log2(1024) = 10 octaves, giving Round(240 / 10) = 24 points per octave.
      int pointsPerOctave = (int)System.Math.Round((count - 1) / System.Math.Log(stopValue / startValue, 2));
      SpectrumGrid grid = new SpectrumGrid(startValue, pointsPerOctave, count);
      // The curve is built on the same grid that ApplyData then receives together with the dB
      // levels and the phase array.
      SplineCurve curve = new SplineCurve(grid);
      curve.ApplyData(grid, reWholeData, imWholeData, 0);
      signal = curve;
      info = VariableInfo.CreateDefault();
      return info.Kind;
    }

    /// <summary>
    /// Loads a file and interpolates it to a given frequency range.
    /// </summary>
    public static ReservedMode ReadSignalScaled(System.String fileName, MeasurementFile.FileFormat format, double lowFrequency, double highFrequency, out SplineCurve curve, out VariableInfo info)
    {
      bool modeMatches;
      // Uses ProcessingMode.None, so no windowed rescaling happens, and the mode match result is
      // dropped.
      return ReadSignalScaledWithMode(fileName, format, lowFrequency, highFrequency, MeasurementFile.ProcessingMode.None, out modeMatches, out curve, out info);
    }

    /// <summary>
    /// Loads a file and interpolates it to a given frequency range.
    /// </summary>
    public static ReservedMode ReadSignalScaledWithMode(System.String fileName, MeasurementFile.FileFormat format, double lowFrequency, double highFrequency, MeasurementFile.ProcessingMode requestedMode, out bool modeMatches, out SplineCurve curve, out VariableInfo info)
    {
      // curve is cleared first, so a failed load leaves it null.
      curve = null;
      IModeProvider signal;
      ReservedMode status = ReadSignalWithMode(fileName, format, requestedMode, out modeMatches, out signal, out info);
      // Only ReservedMode.Second is treated as a failed load at this point.
      if (status == ReservedMode.Second)
      {
        return ReservedMode.Second;
      }
      // ReadSignalWithMode returns frequency data as a SplineCurve and time data as a
      // FourierSignal. A Secondary mode is cast to SplineCurve and resampled onto the Fine log
      // grid, which ignores lowFrequency and highFrequency. Any other mode is cast to
      // FourierSignal and handed to BuildPhaseCurve with the requested range.
      ChannelRole role = signal.Mode;
      if (role == ChannelRole.Secondary)
      {
        SpectrumGrid grid = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
        curve = ((SplineCurve)signal).CreateFrom(grid);
      }
      else if (FilterDesigner.BuildPhaseCurve((FourierSignal)signal, lowFrequency, highFrequency, out curve, out info) == ReservedMode.Second)
      {
        return ReservedMode.Second;
      }
      // Success replaces any info left behind by BuildPhaseCurve with a default one.
      info = VariableInfo.CreateDefault();
      return info.Kind;
    }

    /// <summary>
    /// Loads a file as ReadSignal does and turns the result into a SplineSurface through
    /// FilterDesigner.BuildPhaseResponse. The cast requires a file that ReadSignalWithMode returns
    /// as a FourierSignal, which it builds only for time data.
    /// </summary>
    public static ReservedMode ReadSignalTyped(System.String fileName, MeasurementFile.FileFormat format, out SplineSurface surface, out VariableInfo info)
    {
      surface = null;
      IModeProvider signal;
      ReservedMode status = ReadSignal(fileName, format, out signal, out info);
      if (status == ReservedMode.Second)
      {
        return ReservedMode.Second;
      }
      if (FilterDesigner.BuildPhaseResponse((FourierSignal)signal, out surface, out info) == ReservedMode.Second)
      {
        return ReservedMode.Second;
      }
      info = VariableInfo.CreateDefault();
      return info.Kind;
    }

    /// <param name="curve">Input data to be saved</param>
    /// <param name="length">length of impulse response</param>
    /// <param name="sampleRate">sample rate of the saved data</param>
    /// <param name="format">file format to be used to save the file</param>
    /// <param name="domain">the domain in which the data are saved</param>
    /// <param name="fileName">the filename to save to</param>
    public static ReservedMode SaveSignal(SplineCurve curve, System.Int32 length, double sampleRate, MeasurementFile.FileFormat format, MeasurementFile.DataDomain domain, System.String fileName, out VariableInfo info)
    {
      // The domain is checked against the format tables before any filter design, so an unsuitable
      // format fails without doing that work.
      if (domain == MeasurementFile.DataDomain.Time)
      {
        if (!SupportsTimeData(format))
        {
          info = VariableInfo.CreateNamed("The specified file format does not support time domain data.");
          return info.Kind;
        }
      }
      else if (domain == MeasurementFile.DataDomain.Frequency && !SupportsFrequencyData(format))
      {
        info = VariableInfo.CreateNamed("The specified file format does not support frequency domain data.");
        return info.Kind;
      }
      FourierSignal loNeccesaryData = null;
      ReservedMode err = ReservedMode.Second;
      // Every domain other than Time takes this frequency branch. An FIR is designed with false as
      // the second argument, and its real and imaginary arrays are written with sampleRate passed
      // in the highest-frequency slot.
      if (domain != MeasurementFile.DataDomain.Time)
      {
        err = FilterDesigner.DesignFir(curve, false, length, sampleRate, out loNeccesaryData, out info);
        if (err == ReservedMode.Second)
        {
          return info.Kind;
        }
        double[] reFreq, imFreq;
        loNeccesaryData.GetData(out reFreq, out imFreq);
        err = WriteFrequencyData(fileName, format, length, sampleRate, reFreq, imFreq, out info);
        return info.Kind;
      }
      // Time output is designed with true as the second argument and writes only the real array;
      // the imaginary array from GetData is discarded.
      err = FilterDesigner.DesignFir(curve, true, length, sampleRate, out loNeccesaryData, out info);
      if (err == ReservedMode.Second)
      {
        return info.Kind;
      }
      double[] re, im;
      loNeccesaryData.GetData(out re, out im);
      err = WriteTimeData(fileName, format, sampleRate, re, out info);
      return info.Kind;
    }

    /// <param name="fileName">filename to save to</param>
    /// <param name="format">output file format</param>
    /// <param name="sampleRate">sample rate of the data</param>
    /// <param name="data">data in time domain</param>
    public static ReservedMode WriteTimeData(System.String fileName, MeasurementFile.FileFormat format, double sampleRate, double[] data, out VariableInfo info)
    {
      // The check also covers direct callers, because this method is public on its own and not
      // only reached through SaveSignal.
      if (!SupportsTimeData(format))
      {
        info = VariableInfo.CreateNamed("Specified file format does not support time data.");
        return info.Kind;
      }
      // Formats other than ClioTime take the samples as real time data, with the count equal to
      // data.Length.
      if (!RequiresDoubledBuffer(format))
      {
        return MeasurementFile.NativeAudioApi.WriteFile(fileName, format, data.Length, sampleRate, true, false, data, out info);
      }
      // ClioTime needs a complex buffer. For example, 1024 samples go into a 2048-element array
      // whose zero-initialized second half is the imaginary part, while the length argument stays
      // 1024.
      double[] doubled = new double[2 * data.Length];
      data.CopyTo(doubled, 0);
      return MeasurementFile.NativeAudioApi.WriteFile(fileName, format, data.Length, sampleRate, true, true, doubled, out info);
    }

    /// <param name="fileName">filename to save to</param>
    /// <param name="format">output file format</param>
    /// <param name="length">length of impulse response</param>
    /// <param name="highestFrequency">highest frequency to save</param>
    /// <param name="real">real parts</param>
    /// <param name="imaginary">imaginary parts</param>
    public static ReservedMode WriteFrequencyData(System.String fileName, MeasurementFile.FileFormat format, Int32 length, double highestFrequency, double[] real, double[] imaginary, out VariableInfo info)
    {
      // Mismatched arrays are rejected before anything is checked or written.
      if (real.Length != imaginary.Length)
      {
        info = VariableInfo.CreateNamed("Lengths of real and imaginary part must be equal.");
        return info.Kind;
      }
      if (!SupportsFrequencyData(format))
      {
        info = VariableInfo.CreateNamed("Specified file format does not support frequency data.");
        return info.Kind;
      }
      // The native writer takes one block with all real parts first and then all imaginary parts:
      // real {a, b} and imaginary {c, d} become {a, b, c, d}. This is the same layout
      // ReadSignalWithMode splits on load.
      int count = real.Length;
      double[] rd = new double[count * 2];
      for (int i = 0; i < rd.Length; i++)
      {
        if (i < real.Length)
        {
          rd[i] = real[i];
        }
        else
        {
          rd[i] = imaginary[i - count];
        }
      }
      // highestFrequency fills the sample-rate parameter; for frequency data
      // NativeAudioApi.WriteFile stores half of it as StopValue.
      return MeasurementFile.NativeAudioApi.WriteFile(fileName, format, length, highestFrequency, false, true, rd, out info);
    }


    /// <summary>
    /// Determines whether the given file format can hold time domain data.
    /// </summary>
    public static bool SupportsTimeData(MeasurementFile.FileFormat format)
    {
      // Each FileFormat member is accepted by at least one of the two capability tables, and
      // EaseraText is the only one both accept. Values outside the enum give false.
      switch (format)
      {
        case MeasurementFile.FileFormat.EaseraEtm:
          return true;
        case MeasurementFile.FileFormat.EaseraEfr:
          return false;
        case MeasurementFile.FileFormat.EaseraEmd:
          return true;
        case MeasurementFile.FileFormat.EaseraText:
          return true;
        case MeasurementFile.FileFormat.Wave:
          return true;
        case MeasurementFile.FileFormat.MlssaTim:
          return true;
        case MeasurementFile.FileFormat.MlssaFrq:
          return false;
        case MeasurementFile.FileFormat.LmsText:
          return false;
        case MeasurementFile.FileFormat.MfDat:
          return true;
        case MeasurementFile.FileFormat.MfSpk:
          return false;
        case MeasurementFile.FileFormat.ClioTime:
          return true;
        case MeasurementFile.FileFormat.ClioFrequency:
          return false;
        case MeasurementFile.FileFormat.EviPrn:
          return true;
        case MeasurementFile.FileFormat.TefTime:
          return true;
        case MeasurementFile.FileFormat.TefWave:
          return true;
        case MeasurementFile.FileFormat.TefMls:
          return true;
        case MeasurementFile.FileFormat.TefTds:
          return false;
        case MeasurementFile.FileFormat.AkgFim:
          return true;
        case MeasurementFile.FileFormat.TefImpedance:
          return false;
        default:
          return false;
      }
    }

    /// <summary>
    /// Determines whether the given file format can hold frequency domain data.
    /// </summary>
    public static bool SupportsFrequencyData(MeasurementFile.FileFormat format)
    {
      // SaveSignal and WriteFrequencyData refuse frequency output for any format that returns
      // false here.
      switch (format)
      {
        case MeasurementFile.FileFormat.EaseraEtm:
          return false;
        case MeasurementFile.FileFormat.EaseraEfr:
          return true;
        case MeasurementFile.FileFormat.EaseraEmd:
          return false;
        case MeasurementFile.FileFormat.EaseraText:
          return true;
        case MeasurementFile.FileFormat.Wave:
          return false;
        case MeasurementFile.FileFormat.MlssaTim:
          return false;
        case MeasurementFile.FileFormat.MlssaFrq:
          return true;
        case MeasurementFile.FileFormat.LmsText:
          return true;
        case MeasurementFile.FileFormat.MfDat:
          return false;
        case MeasurementFile.FileFormat.MfSpk:
          return true;
        case MeasurementFile.FileFormat.ClioTime:
          return false;
        case MeasurementFile.FileFormat.ClioFrequency:
          return true;
        case MeasurementFile.FileFormat.EviPrn:
          return false;
        case MeasurementFile.FileFormat.TefTime:
          return false;
        case MeasurementFile.FileFormat.TefWave:
          return false;
        case MeasurementFile.FileFormat.TefMls:
          return false;
        case MeasurementFile.FileFormat.TefTds:
          return true;
        case MeasurementFile.FileFormat.AkgFim:
          return false;
        case MeasurementFile.FileFormat.TefImpedance:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// WriteTimeData uses this to decide whether time samples are copied into a zero-padded buffer
    /// twice their length and written as complex data.
    /// </summary>
    public static bool RequiresDoubledBuffer(MeasurementFile.FileFormat format)
    {
      // only Clio-time supports complex data
      return format == MeasurementFile.FileFormat.ClioTime;
    }

    /// <summary>
    /// gives all format specifiers for a certain list of files
    /// </summary>
    public static System.String BuildFileFilter(MeasurementFile.FileFormat[] formats)
    {
      // Entries are joined with "|" in the dialog filter syntax. An empty array throws
      // IndexOutOfRangeException because formats[0] is read unconditionally.
      string filter = BuildFilterEntry(formats[0]);
      for (int i = 1; i < formats.Length; i++)
      {
        filter = filter + "|" + BuildFilterEntry(formats[i]);
      }
      return filter;
    }

    /// <summary>
    /// gives all format specifiers for a certain file
    /// e.g. Wave Files (*.wav)|*.wav
    /// </summary>
    public static System.String BuildFilterEntry(MeasurementFile.FileFormat format)
    {
      // Wave gives "Wave Files (*.wav)|*.wav". A format with no description yields an empty
      // string.
      string description = GetFormatDescription(format, true);
      string extension = GetExtension(format);
      if (description != "")
      {
        return description + " (*." + extension + ")|*." + extension;
      }
      return "";
    }

    /// <summary>
    /// Returns the formats a file extension may belong to. When more than one comes back, the
    /// caller has to choose which format to load with.
    /// </summary>
    public static List<MeasurementFile.FileFormat> GetFormatsForExtension(System.String extension)
    {
      List<MeasurementFile.FileFormat> retval = new List<MeasurementFile.FileFormat>();
      // Matching ignores case through ToLower. "wav" and "tim" give two formats each and "txt"
      // gives three; unknown extensions give an empty list.
      switch (extension.ToLower())
      {
        case "etm":
          retval.Add(MeasurementFile.FileFormat.EaseraEtm);
          break;
        case "efr":
          retval.Add(MeasurementFile.FileFormat.EaseraEfr);
          break;
        case "emd":
          retval.Add(MeasurementFile.FileFormat.EaseraEmd);
          break;
        case "etx":
          retval.Add(MeasurementFile.FileFormat.EaseraText);
          break;
        case "wav":
          retval.Add(MeasurementFile.FileFormat.Wave);
          retval.Add(MeasurementFile.FileFormat.TefWave);
          break;
        case "tim":
          retval.Add(MeasurementFile.FileFormat.MlssaTim);
          retval.Add(MeasurementFile.FileFormat.TefTime);
          break;
        case "frq":
          retval.Add(MeasurementFile.FileFormat.MlssaFrq);
          break;
        case "txt":
          retval.Add(MeasurementFile.FileFormat.LmsText);
          retval.Add(MeasurementFile.FileFormat.ClioTime);
          retval.Add(MeasurementFile.FileFormat.ClioFrequency);
          break;
        case "dat":
          retval.Add(MeasurementFile.FileFormat.MfDat);
          break;
        case "spk":
          retval.Add(MeasurementFile.FileFormat.MfSpk);
          break;
        case "prn":
          retval.Add(MeasurementFile.FileFormat.EviPrn);
          break;
        case "mls":
          retval.Add(MeasurementFile.FileFormat.TefMls);
          break;
        case "tds":
          retval.Add(MeasurementFile.FileFormat.TefTds);
          break;
        case "fim":
          retval.Add(MeasurementFile.FileFormat.AkgFim);
          break;
        case "imp":
          retval.Add(MeasurementFile.FileFormat.TefImpedance);
          break;
      }
      return retval;
    }


    /// <summary>
    /// ergibt den Dateispeziefizierer zu einer bestimmten Datei zurück.
    /// Example: "wav"
    /// </summary>
    public static System.String GetExtension(MeasurementFile.FileFormat format)
    {
      // The mapping is not one-to-one: LmsText, ClioTime and ClioFrequency all return "txt".
      // Values outside the enum return an empty string, which BuildFilterEntry receives.
      switch (format)
      {
        case MeasurementFile.FileFormat.EaseraEtm:
          {
            return "etm";
          }
        case MeasurementFile.FileFormat.EaseraEfr:
          {
            return "efr";
          }
        case MeasurementFile.FileFormat.EaseraEmd:
          {
            return "emd";
          }
        case MeasurementFile.FileFormat.EaseraText:
          {
            return "etx";
          }
        case MeasurementFile.FileFormat.Wave:
          {
            return "wav";
          }
        case MeasurementFile.FileFormat.MlssaTim:
          {
            return "tim";
          }
        case MeasurementFile.FileFormat.MlssaFrq:
          {
            return "frq";
          }
        case MeasurementFile.FileFormat.LmsText:
          {
            return "txt";
          }
        case MeasurementFile.FileFormat.MfDat:
          {
            return "dat";
          }
        case MeasurementFile.FileFormat.MfSpk:
          {
            return "spk";
          }
        case MeasurementFile.FileFormat.ClioTime:
          {
            return "txt";
          }
        case MeasurementFile.FileFormat.ClioFrequency:
          {
            return "txt";
          }
        case MeasurementFile.FileFormat.EviPrn:
          {
            return "prn";
          }
        case MeasurementFile.FileFormat.TefTime:
          {
            return "tim";
          }
        case MeasurementFile.FileFormat.TefWave:
          {
            return "wav";
          }
        case MeasurementFile.FileFormat.TefMls:
          {
            return "mls";
          }
        case MeasurementFile.FileFormat.TefTds:
          {
            return "tds";
          }
        case MeasurementFile.FileFormat.AkgFim:
          {
            return "fim";
          }
        case MeasurementFile.FileFormat.TefImpedance:
          {
            return "imp";
          }
        default:
          {
            return "";
          }
      }
    }

    /// <param name="format">file format</param>
    /// <param name="plural">Pluralform?</param>
    public static System.String GetFormatDescription(MeasurementFile.FileFormat format, bool plural)
    {
      string description = "";
      switch (format)
      {
        case MeasurementFile.FileFormat.EaseraEtm:
          {
            description = "EASERA Etm File";
            break;
          }
        case MeasurementFile.FileFormat.EaseraEfr:
          {
            description = "EASERA Efr File";
            break;
          }
        case MeasurementFile.FileFormat.EaseraEmd:
          {
            description = "EASERA Emd File";
            break;
          }
        case MeasurementFile.FileFormat.EaseraText:
          {
            description = "EASERA Text File";
            break;
          }
        case MeasurementFile.FileFormat.Wave:
          {
            description = "Wave File";
            break;
          }
        case MeasurementFile.FileFormat.MlssaTim:
          {
            description = "MLSSA Tim File";
            break;
          }
        case MeasurementFile.FileFormat.MlssaFrq:
          {
            description = "MLSSA Frq File";
            break;
          }
        case MeasurementFile.FileFormat.LmsText:
          {
            description = "LMS Frequency File";
            break;
          }
        case MeasurementFile.FileFormat.MfDat:
          {
            description = "MF Dat File";
            break;
          }
        case MeasurementFile.FileFormat.MfSpk:
          {
            description = "MF Spk File";
            break;
          }
        case MeasurementFile.FileFormat.ClioTime:
          {
            description = "CLIO Time File";
            break;
          }
        case MeasurementFile.FileFormat.ClioFrequency:
          {
            description = "CLIO Frequency File";
            break;
          }
        case MeasurementFile.FileFormat.EviPrn:
          {
            description = "EVI Prn File";
            break;
          }
        case MeasurementFile.FileFormat.TefTime:
          {
            description = "TEF Time File";
            break;
          }
        case MeasurementFile.FileFormat.TefWave:
          {
            description = "TEF Wave File";
            break;
          }
        case MeasurementFile.FileFormat.TefMls:
          {
            description = "TEF Mls File";
            break;
          }
        case MeasurementFile.FileFormat.TefTds:
          {
            description = "TEF Tds File";
            break;
          }
        case MeasurementFile.FileFormat.AkgFim:
          {
            description = "AKG Fim File";
            break;
          }
        case MeasurementFile.FileFormat.TefImpedance:
          {
            description = "TEF Impedance File";
            break;
          }
      }
      // The plural adds a single "s", so "Wave File" becomes "Wave Files". An empty description
      // stays empty.
      if (plural && description != "")
      {
        description = description + "s";
      }
      return description;
    }

    /// <summary>
    /// The categories are consulted by IsLogarithmic, which decides the dB conversions in
    /// ReadSignalWithMode.
    /// </summary>
    public static MeasurementFile.ChannelCategory GetChannelCategory(MeasurementFile.ChannelType type)
    {
      // Kind1 is Generic, Kind2 to Kind12 are Primary, Kind13 and Kind14 are Secondary, and Kind15
      // to Kind21 are Logarithmic. Kind0 and any value outside the enum give Unknown.
      switch (type)
      {
        case MeasurementFile.ChannelType.Kind0:
          {
            return MeasurementFile.ChannelCategory.Unknown;
          }
        case MeasurementFile.ChannelType.Kind1:
          {
            return MeasurementFile.ChannelCategory.Generic;
          }
        case MeasurementFile.ChannelType.Kind2:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind3:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind4:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind5:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind6:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind7:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind8:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind9:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind10:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind11:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind12:
          {
            return MeasurementFile.ChannelCategory.Primary;
          }
        case MeasurementFile.ChannelType.Kind13:
          {
            return MeasurementFile.ChannelCategory.Secondary;
          }
        case MeasurementFile.ChannelType.Kind14:
          {
            return MeasurementFile.ChannelCategory.Secondary;
          }
        case MeasurementFile.ChannelType.Kind15:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
        case MeasurementFile.ChannelType.Kind16:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
        case MeasurementFile.ChannelType.Kind17:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
        case MeasurementFile.ChannelType.Kind18:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
        case MeasurementFile.ChannelType.Kind19:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
        case MeasurementFile.ChannelType.Kind20:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
        case MeasurementFile.ChannelType.Kind21:
          {
            return MeasurementFile.ChannelCategory.Logarithmic;
          }
      }
      return MeasurementFile.ChannelCategory.Unknown;
    }

    /// <summary>
    /// Returns true for channel types holding logarithmic (dB) data.
    /// </summary>
    /// <param name="type">data type</param>
    public static bool IsLogarithmic(MeasurementFile.ChannelType type)
    {
      // ReadSignalWithMode uses this to choose between dB-to-linear and linear-to-dB conversion,
      // so moving a kind between categories changes how its files load.
      return GetChannelCategory(type) == MeasurementFile.ChannelCategory.Logarithmic;
    }

    /// <summary>
    /// ergibt die Datetityp (DATA_TYPE) für einen bestimmten FileDatenTyp 
    /// </summary>
    /// <param name="type">Data type</param>
    public static MeasurementFile.ProcessingMode GetProcessingMode(MeasurementFile.ChannelType type)
    {
      // Several kinds share a mode, and no case returns ProcessingMode.Extra. ReadSignalWithMode
      // compares the result with the caller's requested mode.
      switch (type)
      {
        case MeasurementFile.ChannelType.Kind0:
          {
            return MeasurementFile.ProcessingMode.None;
          }
        case MeasurementFile.ChannelType.Kind1:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind2:
          {
            return MeasurementFile.ProcessingMode.Normalized;
          }
        case MeasurementFile.ChannelType.Kind3:
          {
            return MeasurementFile.ProcessingMode.Inverted;
          }
        case MeasurementFile.ChannelType.Kind4:
          {
            return MeasurementFile.ProcessingMode.Reference;
          }
        case MeasurementFile.ChannelType.Kind5:
          {
            return MeasurementFile.ProcessingMode.Windowed;
          }
        case MeasurementFile.ChannelType.Kind6:
          {
            return MeasurementFile.ProcessingMode.Normalized;
          }
        case MeasurementFile.ChannelType.Kind7:
          {
            return MeasurementFile.ProcessingMode.Inverted;
          }
        case MeasurementFile.ChannelType.Kind8:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind9:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind10:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind11:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind12:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind13:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind14:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind15:
          {
            return MeasurementFile.ProcessingMode.Inverted;
          }
        case MeasurementFile.ChannelType.Kind16:
          {
            return MeasurementFile.ProcessingMode.Normalized;
          }
        case MeasurementFile.ChannelType.Kind17:
          {
            return MeasurementFile.ProcessingMode.Windowed;
          }
        case MeasurementFile.ChannelType.Kind18:
          {
            return MeasurementFile.ProcessingMode.Reference;
          }
        case MeasurementFile.ChannelType.Kind19:
          {
            return MeasurementFile.ProcessingMode.Reference;
          }
        case MeasurementFile.ChannelType.Kind20:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
        case MeasurementFile.ChannelType.Kind21:
          {
            return MeasurementFile.ProcessingMode.Raw;
          }
      }
      // Values outside the enum fall back to Raw here, while GetChannelCategory falls back to
      // Unknown.
      return MeasurementFile.ProcessingMode.Raw;
    }

    public static void ResetState()
    {
    }

    #endregion

    /// <summary>
    /// SaveSignal tests only Time directly, so any other value follows the frequency path.
    /// </summary>
    public enum DataDomain : int
    {
      Time = 0,
      Frequency = 1,
    }

    /// <summary>
    /// These numbers are not the native codes; NativeAudioApi.ToNativeFileType translates them
    /// before each open call.
    /// </summary>
    public enum FileFormat : int
    {
      EaseraEtm = 0,
      EaseraEfr = 1,
      EaseraEmd = 2,
      EaseraText = 3,
      Wave = 4,
      MlssaTim = 5,
      MlssaFrq = 6,
      LmsText = 7,
      MfDat = 8,
      MfSpk = 9,
      ClioTime = 10,
      ClioFrequency = 11,
      EviPrn = 12,
      TefTime = 13,
      TefWave = 14,
      TefMls = 15,
      TefTds = 16,
      AkgFim = 17,
      TefImpedance = 18,
    }

    /// <summary>
    /// Kind0 maps to native code -1, and Kind1 to Kind14 map to codes 0 to 13. Above that the
    /// native codes are irregular, and NativeAudioApi converts in both directions.
    /// </summary>
    public enum ChannelType : int
    {
      Kind0 = 0,
      Kind1 = 1,
      Kind2 = 2,
      Kind3 = 3,
      Kind4 = 4,
      Kind5 = 5,
      Kind6 = 6,
      Kind7 = 7,
      Kind8 = 8,
      Kind9 = 9,
      Kind10 = 10,
      Kind11 = 11,
      Kind12 = 12,
      Kind13 = 13,
      Kind14 = 14,
      Kind15 = 15,
      Kind16 = 16,
      Kind17 = 17,
      Kind18 = 18,
      Kind19 = 19,
      Kind20 = 20,
      Kind21 = 21,
    }

    public enum ChannelCategory : int
    {
      Unknown = 0,
      Generic = 1,
      Primary = 2,
      Secondary = 3,
      Logarithmic = 4,
    }

    public enum ProcessingMode : int
    {
      None = 0,
      Raw = 1,
      Normalized = 2,
      Inverted = 3,
      Reference = 4,
      Windowed = 5,
      Extra = 6,
    }

    /// <summary>
    /// ReadFile sets Linear, Polar or Complex from the header DataType codes 256, 65536 and 524288;
    /// any other code fails the read.
    /// </summary>
    public enum ValueLayout : int
    {
      Linear = 0,
      Polar = 1,
      Complex = 2,
    }
  }
}
