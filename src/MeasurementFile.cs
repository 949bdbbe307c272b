/*
 * Wraps a native measurement-file library through P/Invoke for the reader and writer in
 * MeasurementFile. ReadFile and WriteFile each start with InitializeLibrary, a one-time handshake
 * remembered in s_initialized, and an exact interface version check. They then call the library's
 * open, property, data and close functions in that order, addressing data by file and channel
 * index. Sequential structs carry the file, option and channel headers across the boundary, and
 * switch tables translate FileFormat and ChannelType to native codes and back. Errors are turned
 * into text by the library's own description lookup and returned in a VariableInfo.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Acoustics
{
  public partial class MeasurementFile
  {
    /// <summary>
    /// Only ReadFile and WriteFile are reachable from the rest of the assembly. Everything is
    /// static, and the private constructor blocks instances.
    /// </summary>
    internal class NativeAudioApi
    {
      private NativeAudioApi()
      {
      }

      #region External

      // Init
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_InitDll")]
      private static extern System.Int32 InitDll(System.Int32 value);

      /// <summary>
      /// The two version queries return Single. The other imports, apart from InitDll, return an
      /// Int32 status that callers treat as success only when it is zero.
      /// </summary>
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetInterfaceVersion")]
      private static extern System.Single GetInterfaceVersion();

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetDllVersion")]
      private static extern System.Single GetDllVersion();

      // Error handling
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetErrDescription", CharSet = CharSet.Unicode)]
      private static extern System.Int32 GetErrDescription(System.Int32 errorCode, ref System.Int32 length, System.Text.StringBuilder description);

      // Get File
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_OpenGetFile", CharSet = CharSet.Unicode)]
      private static extern System.Int32 OpenGetFile([In, MarshalAs(UnmanagedType.LPWStr)] System.String fileName, System.Int32 fileType, System.Int32 mode);

      /// <summary>
      /// Open and Close take no handle; the calls between them name data only by file and channel
      /// index. In ReadFile, every failing path after a successful open calls CloseGetFile.
      /// </summary>
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_CloseGetFile")]
      private static extern System.Int32 CloseGetFile();

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetNumberOfFiles")]
      private static extern System.Int32 GetNumberOfFiles(ref System.Int32 count);

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetNumberOfChannels")]
      private static extern System.Int32 GetNumberOfChannels(System.Int32 file, ref System.Int32 count);

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetFileProperties")]
      private static extern System.Int32 GetFileProperties(System.Int32 file, ref FileHeader header, ref FileOptions options);

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetChannelProperties")]
      private static extern System.Int32 GetChannelProperties(System.Int32 file, System.Int32 channel, ref ChannelHeader header);

      /// <summary>
      /// The ref to one double is marshalled as a pointer to that element, so passing data[0] of an
      /// array lets the library fill or read the whole array. The array must hold as many values as
      /// the header's SampleCount.
      /// </summary>
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_GetChannelDataDoubles")]
      private static extern System.Int32 GetChannelDataDoubles(System.Int32 file, System.Int32 channel, ref System.Double data);

      // Put File
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_OpenPutFile", CharSet = CharSet.Unicode)]
      private static extern System.Int32 OpenPutFile([In, MarshalAs(UnmanagedType.LPWStr)] System.String fileName, System.Int32 fileType, System.Int32 mode);

      /// <summary>
      /// The write side mirrors the read side, and WriteFile calls it in this order: open, channel
      /// count, file properties, data, close.
      /// </summary>
      [DllImport("EaseLAud.dll", EntryPoint = "Aud_ClosePutFile")]
      private static extern System.Int32 ClosePutFile();

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_PutNumberOfChannels")]
      private static extern System.Int32 PutNumberOfChannels(System.Int32 file, System.Int32 count);

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_PutFileProperties")]
      private static extern System.Int32 PutFileProperties(System.Int32 file, ref FileHeader header, ref FileOptions options);

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_PutChannelProperties")]
      private static extern System.Int32 PutChannelProperties(System.Int32 file, System.Int32 channel, ref ChannelHeader header);

      [DllImport("EaseLAud.dll", EntryPoint = "Aud_PutChannelDataDoubles")]
      private static extern System.Int32 PutChannelDataDoubles(System.Int32 file, System.Int32 channel, ref System.Double data);

      #region Structures

      /// <summary>
      /// Under LayoutKind.Sequential, field order and types define the native layout, and the
      /// reserved Int32 fields keep the size the library expects. Adding, removing or reordering
      /// fields would shift every value the library reads or writes.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public struct FileHeader
      {
        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 SampleCount;

        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 BlockSize;

        [MarshalAs(UnmanagedType.R8)]
        public System.Double SampleRate;

        [MarshalAs(UnmanagedType.R8)]
        public System.Double Offset;

        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 DataType;

        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 ElementBytes;

        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 DomainCode;

        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 SecondaryDomainCode;

        [MarshalAs(UnmanagedType.R8)]
        public System.Double StartValue;

        [MarshalAs(UnmanagedType.R8)]
        public System.Double StopValue;

        /// <summary>
        /// ReadFile treats any nonzero UsesFrequencyAxis as frequency data described by StartValue
        /// and StopValue; otherwise it treats the data as time data with SampleRate.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public System.Int16 UsesFrequencyAxis;

        [MarshalAs(UnmanagedType.I2)]
        public System.Int16 Flags;

        [MarshalAs(UnmanagedType.I4)]
        public System.Int32 ExtraCount;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved01;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved02;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved03;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved04;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved05;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved06;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved07;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved08;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved09;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved10;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved11;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved12;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved13;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved14;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved15;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved16;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved17;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved18;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved19;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved20;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved21;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved22;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved23;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved24;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved25;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved26;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved27;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved28;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved29;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved30;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved31;

        [MarshalAs(UnmanagedType.I4)]
        private System.Int32 Reserved32;
      }

      /// <summary>
      /// The same layout rule as FileHeader applies. ReadFile reads only HasSecondaryDomain from
      /// this struct, and WriteFile sets Scale, Precision, SecondaryCount, HasSecondaryDomain,
      /// Format and Marker.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public struct FileOptions
      {
        /// int32_t
        public System.Int32 Version;

        /// int32_t
        public System.Int32 Revision;

        /// int32_t
        public System.Int32 OptionFlags;

        /// uint32_t
        public System.Int32 Format;

        /// double
        public System.Double Scale;

        /// int16_t
        public System.Int16 Code1;

        /// int16_t
        public System.Int16 Code2;

        /// int16_t
        public System.Int16 Code3;

        /// int16_t
        public System.Int16 Precision;

        /// int16_t
        public System.Int16 HasSecondaryDomain;

        /// int16_t
        public System.Int16 SecondaryCount;

        /// int16_t
        public System.Int16 Code4;

        /// int16_t
        public System.Int16 Marker;

        private System.Int32 Reserved01;
        private System.Int32 Reserved02;
        private System.Int32 Reserved03;
        private System.Int32 Reserved04;
        private System.Int32 Reserved05;
        private System.Int32 Reserved06;
        private System.Int32 Reserved07;
        private System.Int32 Reserved08;
        private System.Int32 Reserved09;
        private System.Int32 Reserved10;
        private System.Int32 Reserved11;
        private System.Int32 Reserved12;
        private System.Int32 Reserved13;
        private System.Int32 Reserved14;
        private System.Int32 Reserved15;
        private System.Int32 Reserved16;
        private System.Int32 Reserved17;
        private System.Int32 Reserved18;
        private System.Int32 Reserved19;
        private System.Int32 Reserved20;
        private System.Int32 Reserved21;
        private System.Int32 Reserved22;
        private System.Int32 Reserved23;
        private System.Int32 Reserved24;
        private System.Int32 Reserved25;
        private System.Int32 Reserved26;
        private System.Int32 Reserved27;
        private System.Int32 Reserved28;
        private System.Int32 Reserved29;
        private System.Int32 Reserved30;
        private System.Int32 Reserved31;
        private System.Int32 Reserved32;
      }

      /// <summary>
      /// The same layout rule applies. ReadFile takes only Delay from channel 0's header, and
      /// WriteFile does not call PutChannelProperties.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public struct ChannelHeader
      {
        /// double
        public System.Double Sensitivity;

        /// int32_t
        public System.Int32 Index;

        /// uint32_t
        public System.UInt32 Flags1;

        /// uint32_t
        public System.UInt32 Flags2;

        /// int32_t
        public System.Int32 Type;

        /// double
        public System.Double Gain;

        /// int32_t
        public System.Int32 Unit;

        /// int32_t
        public System.Int32 Polarity;

        /// double
        public System.Double Delay;

        /// double
        public System.Double Value01;

        /// double
        public System.Double Value02;

        /// double
        public System.Double Value03;

        /// double
        public System.Double Value04;

        /// double
        public System.Double Value05;

        /// double
        public System.Double Value06;

        /// double
        public System.Double Value07;

        /// double
        public System.Double Value08;

        /// double
        public System.Double Value09;

        /// double
        public System.Double Value10;

        /// double
        public System.Double Value11;

        /// double
        public System.Double Value12;

        /// double
        public System.Double Value13;

        /// double
        public System.Double Value14;

        /// double
        public System.Double Value15;

        /// double
        public System.Double Value16;

        /// double
        public System.Double Value17;

        /// int32_t
        public System.Int32 Count1;

        /// int32_t
        public System.Int32 Count2;

        /// double
        public System.Double Coefficient1;

        /// double
        public System.Double Coefficient2;

        /// double
        public System.Double Coefficient3;

        /// double
        public System.Double Coefficient4;

        /// uint32_t
        public System.UInt32 Mask1;

        /// uint32_t
        public System.UInt32 Mask2;

        /// int16_t
        public System.Int16 Code1;

        /// int16_t
        public System.Int16 Code2;

        /// int16_t
        public System.Int16 Code3;

        /// int16_t
        public System.Int16 Code4;

        /// double
        public System.Double Low;

        /// double
        public System.Double High;

        /// int32_t
        public System.Int32 Order;

        /// int64_t
        public System.Int64 Timestamp;

        /// double
        public System.Double MinLevel;

        /// double
        public System.Double MaxLevel;

        /// float
        public System.Single Offset1;

        /// float
        public System.Single Offset2;

        /// float
        public System.Single Offset3;

        /// float
        public System.Single Offset4;

        /// float
        public System.Single Offset5;

        /// float
        public System.Single Offset6;

        /// double
        public System.Double Limit;

        private System.Int32 Reserved01;
        private System.Int32 Reserved02;
        private System.Int32 Reserved03;
        private System.Int32 Reserved04;
        private System.Int32 Reserved05;
        private System.Int32 Reserved06;
        private System.Int32 Reserved07;
        private System.Int32 Reserved08;
        private System.Int32 Reserved09;
        private System.Int32 Reserved10;
        private System.Int32 Reserved11;
        private System.Int32 Reserved12;
        private System.Int32 Reserved13;
        private System.Int32 Reserved14;
        private System.Int32 Reserved15;
        private System.Int32 Reserved16;
        private System.Int32 Reserved17;
        private System.Int32 Reserved18;
        private System.Int32 Reserved19;
        private System.Int32 Reserved20;
        private System.Int32 Reserved21;
        private System.Int32 Reserved22;
        private System.Int32 Reserved23;
        private System.Int32 Reserved24;
        private System.Int32 Reserved25;
        private System.Int32 Reserved26;
        private System.Int32 Reserved27;
        private System.Int32 Reserved28;
        private System.Int32 Reserved29;
        private System.Int32 Reserved30;
        private System.Int32 Reserved31;
        private System.Int32 Reserved32;
        private System.Int32 Reserved33;
        private System.Int32 Reserved34;
        private System.Int32 Reserved35;
        private System.Int32 Reserved36;
        private System.Int32 Reserved37;
        private System.Int32 Reserved38;
        private System.Int32 Reserved39;
        private System.Int32 Reserved40;
        private System.Int32 Reserved41;
        private System.Int32 Reserved42;
        private System.Int32 Reserved43;
        private System.Int32 Reserved44;
        private System.Int32 Reserved45;
        private System.Int32 Reserved46;
        private System.Int32 Reserved47;
        private System.Int32 Reserved48;
        private System.Int32 Reserved49;
        private System.Int32 Reserved50;
        private System.Int32 Reserved51;
        private System.Int32 Reserved52;
        private System.Int32 Reserved53;
        private System.Int32 Reserved54;
        private System.Int32 Reserved55;
        private System.Int32 Reserved56;
        private System.Int32 Reserved57;
        private System.Int32 Reserved58;
        private System.Int32 Reserved59;
        private System.Int32 Reserved60;
        private System.Int32 Reserved61;
        private System.Int32 Reserved62;
      }

      #endregion

      #endregion

      #region Internal

      /// <summary>
      /// Set only after every handshake step succeeds, so a failed attempt is repeated on the next
      /// read or write.
      /// </summary>
      private static bool s_initialized = false;

      /// <summary>
      /// Runs a three-step exchange with InitDll. The first call, with zero, returns a value. The
      /// second call sends that value XORed with a number built from fixed constants and must get
      /// zero back. The third call sends another fixed value and must get back that value XORed
      /// with a fixed constant. Any mismatch returns an error text; success returns an empty
      /// string, which callers test with != "".
      /// </summary>
      private static String InitializeLibrary()
      {
        if (!s_initialized)
        {
          Int32 challenge = InitDll(0);
          Int32 response = (int)(370d + System.Math.Pow(10d, 2d));
          response %= 5000;
          response += 1110000000;
          response |= 4;
          response += (int)System.Math.Sqrt(2.4830289e+13);
          response = challenge ^ response;
          Int32 dllRetVal = InitDll(response);
          if (dllRetVal != 0)
          {
            return "EaseLaud library could not be initialized.";
          }
          double num = 0.23;
          int nPassword = (int)((num * 1e+09) + 1e+09);
          Int32 loMagnitude = InitDll(nPassword);
          if (loMagnitude != (nPassword ^ 1826820242))
          {
            return "EaseLaud library could not be initialized.";
          }
          s_initialized = true;
        }
        return "";
      }

      /// <summary>
      /// The returned float must equal 3.001f exactly. Any other interface version stops ReadFile
      /// and WriteFile with a message naming both values.
      /// </summary>
      private static String CheckInterfaceVersion()
      {
        float expectedVersion = 3.001f;
        float version = GetInterfaceVersion();
        if (version != expectedVersion)
        {
          return "Interface version of DLL is " + version + "\n Expected version: " + expectedVersion;
        }
        return "";
      }

      /// <summary>
      /// The description comes back as a terminated Unicode string in a buffer of 32000
      /// characters. Trim removes surrounding white space. If the lookup itself fails, a fixed text
      /// is returned so callers always get a string.
      /// </summary>
      private static string GetErrorDescription(Int32 errorCode)
      {
        System.Text.StringBuilder description = new System.Text.StringBuilder(32000);
        // The buffer capacity is passed by reference as the available length; the value the
        // library leaves in it afterwards is not used.
        int length = description.Capacity;
        Int32 error = GetErrDescription(errorCode, ref length, description);
        if (error != 0)
        {
          return "Unknown Error. Could not retrieve description.";
        }
        return description.ToString().Trim();
      }

      /// <summary>
      /// Native codes are sparse and not in enum order. An unlisted value gives -1, which is passed
      /// to the open call unchanged and fails there through the library's error lookup.
      /// </summary>
      private static Int32 ToNativeFileType(MeasurementFile.FileFormat format)
      {
        switch (format)
        {
          case MeasurementFile.FileFormat.EaseraEtm:
            { return 1; } //eetm
          case MeasurementFile.FileFormat.EaseraEfr:
            { return 2; } //eefr
          case MeasurementFile.FileFormat.EaseraEmd:
            { return 3; } //eemd
          case MeasurementFile.FileFormat.EaseraText:
            { return 5; } //etxt
          case MeasurementFile.FileFormat.Wave:
            { return 9; } //wave
          case MeasurementFile.FileFormat.MlssaTim:
            { return 10; } //tim (MLSSA)
          case MeasurementFile.FileFormat.MlssaFrq:
            { return 11; } //frq (MLSSA)
          case MeasurementFile.FileFormat.MfDat:
            { return 12; } //dat
          case MeasurementFile.FileFormat.MfSpk:
            { return 13; } //spk 
          case MeasurementFile.FileFormat.TefTds:
            { return 15; } //tds
          case MeasurementFile.FileFormat.TefTime:
            { return 16; } //tim
          case MeasurementFile.FileFormat.TefMls:
            { return 17; } //mls
          case MeasurementFile.FileFormat.TefWave:
            { return 18; } //wav
          case MeasurementFile.FileFormat.LmsText:
            { return 19; } //txt (LMS)
          case MeasurementFile.FileFormat.ClioTime:
            { return 23; } //Clio-tim
          case MeasurementFile.FileFormat.ClioFrequency:
            { return 24; } //Clio-frq
          case MeasurementFile.FileFormat.AkgFim:
            { return 33; } //fim
          case MeasurementFile.FileFormat.EviPrn:
            { return 36; } //prn
          case MeasurementFile.FileFormat.TefImpedance:
            { return 37; } //imp
          default:
            { return -1; }
        }
      }

      /// <summary>
      /// Kind1 to Kind14 become codes 0 to 13, and Kind15 to Kind21 become 16, 17, 20, 21, 22, 24
      /// and 25. Kind0 and unknown values give -1.
      /// </summary>
      private static Int32 ToNativeChannelType(MeasurementFile.ChannelType type)
      {
        switch (type)
        {
          case MeasurementFile.ChannelType.Kind0:
            { return -1; }
          case MeasurementFile.ChannelType.Kind1:
            { return 0; }
          case MeasurementFile.ChannelType.Kind2:
            { return 1; }
          case MeasurementFile.ChannelType.Kind3:
            { return 2; }
          case MeasurementFile.ChannelType.Kind4:
            { return 3; }
          case MeasurementFile.ChannelType.Kind5:
            { return 4; }
          case MeasurementFile.ChannelType.Kind6:
            { return 5; }
          case MeasurementFile.ChannelType.Kind7:
            { return 6; }
          case MeasurementFile.ChannelType.Kind8:
            { return 7; }
          case MeasurementFile.ChannelType.Kind9:
            { return 8; }
          case MeasurementFile.ChannelType.Kind10:
            { return 9; }
          case MeasurementFile.ChannelType.Kind11:
            { return 10; }
          case MeasurementFile.ChannelType.Kind12:
            { return 11; }
          case MeasurementFile.ChannelType.Kind13:
            { return 12; }
          case MeasurementFile.ChannelType.Kind14:
            { return 13; }
          case MeasurementFile.ChannelType.Kind15:
            { return 16; }
          case MeasurementFile.ChannelType.Kind16:
            { return 17; }
          case MeasurementFile.ChannelType.Kind17:
            { return 20; }
          case MeasurementFile.ChannelType.Kind18:
            { return 21; }
          case MeasurementFile.ChannelType.Kind19:
            { return 22; }
          case MeasurementFile.ChannelType.Kind20:
            { return 24; }
          case MeasurementFile.ChannelType.Kind21:
            { return 25; }
          default:
            { return -1; }
        }
      }

      /// <summary>
      /// This is the inverse of ToNativeChannelType, so every kind survives a round trip. Native
      /// codes without a case, such as 14, 15, 18, 19 and 23, come back as Kind0.
      /// </summary>
      private static MeasurementFile.ChannelType FromNativeChannelType(Int32 type)
      {
        switch (type)
        {
          case -1:
            { return MeasurementFile.ChannelType.Kind0; }
          case 0:
            { return MeasurementFile.ChannelType.Kind1; }
          case 1:
            { return MeasurementFile.ChannelType.Kind2; }
          case 2:
            { return MeasurementFile.ChannelType.Kind3; }
          case 3:
            { return MeasurementFile.ChannelType.Kind4; }
          case 4:
            { return MeasurementFile.ChannelType.Kind5; }
          case 5:
            { return MeasurementFile.ChannelType.Kind6; }
          case 6:
            { return MeasurementFile.ChannelType.Kind7; }
          case 7:
            { return MeasurementFile.ChannelType.Kind8; }
          case 8:
            { return MeasurementFile.ChannelType.Kind9; }
          case 9:
            { return MeasurementFile.ChannelType.Kind10; }
          case 10:
            { return MeasurementFile.ChannelType.Kind11; }
          case 11:
            { return MeasurementFile.ChannelType.Kind12; }
          case 12:
            { return MeasurementFile.ChannelType.Kind13; }
          case 13:
            { return MeasurementFile.ChannelType.Kind14; }
          case 16:
            { return MeasurementFile.ChannelType.Kind15; }
          case 17:
            { return MeasurementFile.ChannelType.Kind16; }
          case 20:
            { return MeasurementFile.ChannelType.Kind17; }
          case 21:
            { return MeasurementFile.ChannelType.Kind18; }
          case 22:
            { return MeasurementFile.ChannelType.Kind19; }
          case 24:
            { return MeasurementFile.ChannelType.Kind20; }
          case 25:
            { return MeasurementFile.ChannelType.Kind21; }
          default:
            { return MeasurementFile.ChannelType.Kind0; }
        }
      }

      /// <summary>
      /// Channel numbers count from 1; a channel of 0 or below gives start. A positive step takes
      /// precedence over the divisor, and either one replaces the logarithmic value, which survives
      /// only when step and divisor are both 0 or less. With start 20 and channel 4: logarithmic
      /// with octaveStep 1/3 gives 20*2^1 = 40, step 10 gives 50, and divisor 2 gives 21.5.
      /// </summary>
      private static double ComputeAxisValue(bool logarithmic, int dllChan, double start, double step, double octaveStep, double divisor)
      {
        double value = start;
        if (dllChan > 0)
        {
          if (logarithmic)
          {
            value = start * Math.Pow(2, octaveStep * (dllChan - 1));
          }
          if (step > 0)
          {
            value = start + step * (dllChan - 1);
          }
          else if (divisor > 0)
          {
            value = start + (dllChan - 1) / divisor;
          }
        }
        return value;
      }

      #endregion

      #region Schnittstellen

      /// <summary>
      /// Reads channel 0 of one file into data, together with the header facts ReadSignalWithMode
      /// needs. The order is: handshake, version check, open, file count, channel count, file
      /// properties, channel 0 properties, samples, close, and finally interpreting the header
      /// copies.
      /// </summary>
      internal static ReservedMode ReadFile(string fileName, MeasurementFile.FileFormat format, out MeasurementFile.ValueLayout layout, out double[] data, out bool isTime, out double sampleRate, out double startValue, out double stopValue, out bool isComplex, out MeasurementFile.ChannelType primaryType, out MeasurementFile.ChannelType secondaryType, out double delay, out VariableInfo info)
      {
        // Every out value gets a default first, as C# requires before any return; early failure
        // returns leave these defaults, such as time domain and Linear layout.
        data = null;
        isTime = true;
        sampleRate = 0;
        startValue = 0;
        stopValue = 0;
        isComplex = false;
        primaryType = MeasurementFile.ChannelType.Kind1;
        secondaryType = MeasurementFile.ChannelType.Kind1;
        delay = 0;
        layout = MeasurementFile.ValueLayout.Linear;
        string errorText;
        // The handshake and version check run on every call; after the first success,
        // InitializeLibrary returns at once.
        String initError = InitializeLibrary();
        if (initError != "")
        {
          info = VariableInfo.CreateNamed(initError);
          return info.Kind;
        }
        initError = CheckInterfaceVersion();
        if (initError != "")
        {
          info = VariableInfo.CreateNamed(initError);
          return info.Kind;
        }
        float dllVersion = GetDllVersion();
        Int32 loNFiles = 0;
        Int32 loNChannels = 0;
        data = new double[0];
        Int32 dllFileType = ToNativeFileType(format);
        // Mode 0 opens the file for reading; WriteFile passes 1 to OpenPutFile.
        Int32 dllErr = OpenGetFile(fileName, dllFileType, 0);
        if (dllErr != 0)
        {
          errorText = "Could not open file: " + Environment.NewLine + GetErrorDescription(dllErr);
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        dllErr = GetNumberOfFiles(ref loNFiles);
        if (dllErr != 0)
        {
          errorText = "Could not read file: " + Environment.NewLine + GetErrorDescription(dllErr);
          CloseGetFile();
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        Int32 whichFile = 0;
        // For EaseraEmd files holding an even number of files above one, the file at index
        // loNFiles / 2 is read; for example, 4 files select index 2. In every other case index 0
        // is read.
        if (format == MeasurementFile.FileFormat.EaseraEmd && loNFiles > 1 && (loNFiles % 2) == 0)
        {
          whichFile = loNFiles / 2;
        }
        // The channel count is fetched, but only channel 0 is read below.
        dllErr = GetNumberOfChannels(whichFile, ref loNChannels);
        if (dllErr != 0)
        {
          errorText = "Could not read number of channels in file: " + Environment.NewLine + GetErrorDescription(dllErr);
          CloseGetFile();
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        FileHeader loFileProps = new FileHeader();
        FileOptions loChannelProps = new FileOptions();
        dllErr = GetFileProperties(whichFile, ref loFileProps, ref loChannelProps);
        if (dllErr != 0)
        {
          errorText = "Could not read file properties: " + Environment.NewLine + GetErrorDescription(dllErr);
          CloseGetFile();
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        ChannelHeader loFChanProps = new ChannelHeader();
        Int32 loChannel = 0;
        dllErr = GetChannelProperties(whichFile, loChannel, ref loFChanProps);
        if (dllErr != 0)
        {
          errorText = "Could not read channel properties: " + Environment.NewLine + GetErrorDescription(dllErr);
          CloseGetFile();
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }

        // Channel 0's Delay is returned to ReadSignalWithMode as testTLen, which drives its
        // windowed rescaling.
        delay = loFChanProps.Delay;

        // A nonpositive count is rejected before allocating, which also keeps data[0] below from
        // indexing an empty array.
        if (loFileProps.SampleCount <= 0)
        {
          errorText = "Could not read channel data: " + Environment.NewLine + "Invalid number of samples";
          CloseGetFile();
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        // SampleCount sizes the whole buffer; for complex files, ReadSignalWithMode later splits
        // it into real and imaginary halves.
        data = new double[loFileProps.SampleCount];
        dllErr = GetChannelDataDoubles(whichFile, loChannel, ref data[0]);
        if (dllErr != 0)
        {
          errorText = "Could not read channel data: " + Environment.NewLine + GetErrorDescription(dllErr);
          CloseGetFile();
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        // The file is closed as soon as the samples are in; the remaining steps only read the
        // header copies already held in memory.
        CloseGetFile();
        if (loFileProps.UsesFrequencyAxis != 0)
        {
          startValue = loFileProps.StartValue;
          stopValue = loFileProps.StopValue;
          isTime = false;
        }
        else
        {
          sampleRate = loFileProps.SampleRate;
          isTime = true;
        }
        // The file is already closed here, so the unknown-type failure needs no CloseGetFile.
        if (loFileProps.DataType == 256) layout = MeasurementFile.ValueLayout.Linear;
        else if (loFileProps.DataType == 65536) layout = MeasurementFile.ValueLayout.Polar;
        else if (loFileProps.DataType == 524288) layout = MeasurementFile.ValueLayout.Complex;
        else
        {
          errorText = "Could not read file data: " + Environment.NewLine + "Unknown Data Type";
          info = VariableInfo.CreateNamed(errorText);
          return info.Kind;
        }
        // Whether data are complex comes from the options struct, not from DataType. The secondary
        // type is read only for complex data and otherwise stays Kind1.
        isComplex = loChannelProps.HasSecondaryDomain != 0;
        primaryType = FromNativeChannelType(loFileProps.DomainCode);
        if (isComplex)
        {
          secondaryType = FromNativeChannelType(loFileProps.SecondaryDomainCode);
        }

        info = VariableInfo.CreateDefault();
        return info.Kind;
      }

      /// <param name="fileName">the filename to save to</param>
      /// <param name="format">the file type to save as</param>
      /// <param name="length">the length of the impulse response</param>
      /// <param name="sampleRate">sample rate of the signal or highest frequency to save</param>
      /// <param name="isTime">is it time signal (True for time, False for frequency)?</param>
      /// <param name="isComplex">is it complex data (True → real and imaginary parts, False → only real part)?</param>
      /// <param name="data">the data to save</param>
      internal static ReservedMode WriteFile(string fileName, MeasurementFile.FileFormat format, Int32 length, double sampleRate, bool isTime, bool isComplex, double[] data, out VariableInfo info)
      {
        string errMsg;
        errMsg = InitializeLibrary();
        if (errMsg != "")
        {
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        errMsg = CheckInterfaceVersion();
        if (errMsg != "")
        {
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        float dllVersion = GetDllVersion();
        // Mode 1 opens the file for writing; a single file at index 0 with one channel is written.
        Int32 dllErr = OpenPutFile(fileName, ToNativeFileType(format), 1);
        if (dllErr != 0)
        {
          errMsg = "Could not open file for save.\n" + GetErrorDescription(dllErr);
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        Int32 dllErr2 = PutNumberOfChannels(0, 1);
        if (dllErr2 != 0)
        {
          errMsg = "Could not set number of channels.\n" + GetErrorDescription(dllErr2);
          ClosePutFile();
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        // Time data are written with DataType 256, which ReadFile maps to Linear, and all other
        // data with 524288, which it maps to Complex.
        FileHeader loFileProps = new FileHeader();
        loFileProps.SampleRate = sampleRate;
        loFileProps.SampleCount = data.Length;
        loFileProps.BlockSize = length;
        loFileProps.DataType = (isTime ? 256 : 524288);
        loFileProps.ElementBytes = (isTime ? 16 : 256);
        // DomainCode 1 reads back through FromNativeChannelType as Kind2, a Primary,
        // non-logarithmic kind whose ProcessingMode is Normalized.
        loFileProps.DomainCode = 1;
        loFileProps.SecondaryDomainCode = 1;

        // bAutoScale is fixed to false, so UsesFrequencyAxis is written as 0 and StartValue as 0.
        bool bAutoScale = false;
        double dMin = 0;
        loFileProps.UsesFrequencyAxis = (Int16)(bAutoScale ? 1 : 0);
        loFileProps.StartValue = dMin;
        // For time data StopValue is the duration: 4096 samples at 48000 Hz give about 0.0853 s.
        // Otherwise it is half the passed value: 20000 gives 10000.
        double dHSpacing = isTime ? (length / sampleRate) : sampleRate / 2;
        loFileProps.StopValue = dHSpacing;
        FileOptions loChannelProps = new FileOptions();
        loChannelProps.Scale = 1.0;
        loChannelProps.Precision = 9;
        loChannelProps.SecondaryCount = 1;
        loChannelProps.HasSecondaryDomain = (Int16)(isComplex ? 1 : 0);
        loChannelProps.Format = 6;
        loChannelProps.Marker = -1;
        Int32 dllErr3 = PutFileProperties(0, ref loFileProps, ref loChannelProps);
        if (dllErr3 != 0)
        {
          errMsg = "Could not set file properties.\n" + GetErrorDescription(dllErr3);
          ClosePutFile();
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        // The whole array goes out in one call starting at data[0], as channel 0 of file 0.
        Int32 dllErr4 = PutChannelDataDoubles(0, 0, ref data[0]);
        if (dllErr4 != 0)
        {
          errMsg = "Could not set channel data.\n" + GetErrorDescription(dllErr4);
          ClosePutFile();
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        // errMsg is still the empty string left by the version check, so it changes only when
        // closing fails, and the close result alone decides success.
        Int32 dllErr5 = ClosePutFile();
        if (dllErr5 != 0)
        {
          errMsg = "Could not save file.\n" + GetErrorDescription(dllErr5);
        }
        if (errMsg != "")
        {
          info = VariableInfo.CreateNamed(errMsg);
          return info.Kind;
        }
        info = VariableInfo.CreateDefault();
        return info.Kind;
      }

      #endregion
    }
  }
}
