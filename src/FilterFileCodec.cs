using System;
using System.IO;
using System.Collections.Generic;

namespace Acoustics
{
	/// <summary>
	///  Globally accessible class for common I/O operations.
	/// </summary>
	public class FilterFileCodec
	{
		/// <summary>
		/// Static class, no instances.
		/// </summary>
		private FilterFileCodec ()
		{
		}

		//-----------------------------------------------------------------------
		//	IO custom format info
		//-----------------------------------------------------------------------
		#region IO custom format info

		/// <summary>
		/// Identifiers of the different IO keys.
		/// </summary>
		private enum Label
		{
			[TextKey("GFB")]
			Header,
			[TextKey("Format")]
			Format,
			[TextKey("FormatVersion")]
			FormatVersion,
			[TextKey("Filter")]
			Filter,
			[TextKey("Gain")]
			Gain,
			[TextKey("Delay")]
			Delay,
			[TextKey("Kind of Filter")]
			KindOfFilter,
			[TextKey("IIR Filter")]
			IirFilter,
			[TextKey("1/3rd Spectrum")]
			ThirdOctaveSpectrum,
			[TextKey("FIR Filter")]
			FirFilter,
			[TextKey("Log Spectrum")]
			LogSpectrum,
			[TextKey("Filters")]
			Filters,
			[TextKey("Shape")]
			Shape,
			[TextKey("Type")]
			Type,
			[TextKey("Order")]
			Order,
			[TextKey("Frequency")]
			Frequency,
			[TextKey("Alignment")]
			Alignment,
			[TextKey("Q Factor")]
			QFactor,
			[TextKey("Parametric Gain")]
			ParametricGain,
			[TextKey("Bypass")]
			Bypass,
			[TextKey("Mute Input")]
			MuteInput,
			[TextKey("Invert Polarity")]
			InvertPolarity,
			[TextKey("Samples")]
			Samples,
			[TextKey("Sample")]
			Sample,
			[TextKey("Frequency Samples")]
			FrequencySamples,
			[TextKey("Time Samples")]
			TimeSamples,
			[TextKey("Sample Rate"),
			]
			SampleRate,
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Number formating Helpers
		//-----------------------------------------------------------------------
		#region Number formating Helpers

		/// <summary>
		/// User cluture for IO operations.
		/// </summary>
		private static System.Globalization.NumberFormatInfo doubleFormat = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.InvariantInfo.Clone();

		/// <summary>
		/// User cluture for IO operations.
		/// </summary>
		private static System.Globalization.NumberFormatInfo intFormat = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.InvariantInfo.Clone();

		/// <summary>
		/// Converts a double to a string according to the IO format.
		/// </summary>
		/// <param name="num">Number to convert.</param>
		/// <returns>String representation of the number.</returns>
		private static string FormatDouble (double num)
		{
			return num.ToString (doubleFormat);
		}

		/// <summary>
		/// Converts a double to the spectific IO string format.
		/// </summary>
		/// <param name="num">Double to convert.</param>
		/// <returns>String representation of the number.</returns>
		private static string FormatFixed (double num)
		{
			// Fixed output always has at least two decimals and at most nine. For example, 3
			// becomes "3.00" and 0.1234567891 becomes "0.123456789". MatchesFileBytes compares
			// bytes, so changing this pattern makes previously saved files stop matching.
			return num.ToString ("0.00#######", doubleFormat);
		}

		/// <summary>
		/// Converts an int to a string according to the IO format.
		/// </summary>
		/// <param name="num">Number to convert.</param>
		/// <returns>String representation of the number.</returns>
		private static string FormatInt (int num)
		{
			return num.ToString (intFormat);
		}

		/// <summary>
		/// Generates a string with the proper indentation level.
		/// </summary>
		/// <param name="indent">Indentation level.</param>
		/// <returns>String with the left indentation.</returns>
		private static string GetIndent (int indent)
		{
			string result = "";
			for (int i = 0; i < indent; i++) {
				result += IndentUnit;
			}
			return result;
		}

		/// <summary>
		/// Constant 4 space string.
		/// </summary>
		private const string IndentUnit = "    ";
		#endregion


		//-----------------------------------------------------------------------
		//	Enum Helpers
		//-----------------------------------------------------------------------
		#region Enum Helpers

		/// <summary>
		/// Converts the an enum value into his associated quoted IO string repressentation.
		/// </summary>
		/// <param name="val">Enum valune to convert.</param>
		/// <returns>IO string representation.</returns>
		private static string GetLabel (Label val)
		{
			return GetLabel (val, true);
		}

		/// <summary>
		/// Converts the an enum value into his associated IO string repressentation.
		/// </summary>
		/// <param name="val">Enum valune to convert.</param>
		/// <param name="quote">If true will return the string quoted, if not will return the plain string [false]</param>
		/// <returns>IO string representation.</returns>
		private static string GetLabel (Label val, bool quote = false)
		{
			// We add the enum' string representation dynamically.
			if (!labelKeys.ContainsKey (val)) {
				labelKeys.Add (val, TextKeyAttribute.GetTextKey<Label> (val));
			}
			// Return the quoted string if it is necessary.
			if (quote) {
				return CsvText.Quote (labelKeys [val]);
			} else {
				return labelKeys [val];
			}
		}

		/// <summary>
		/// IO associated string representation of each IO enum.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Label, string> labelKeys = new System.Collections.Generic.Dictionary<Label, string> ();
		#endregion

		//-----------------------------------------------------------------------
		//	Basic Type IO Helpers
		//-----------------------------------------------------------------------
		#region Basic Type IO Helpers

		/// <summary>
		/// Writes a frequency response to the stream.
		/// </summary>
		/// <param name="signal">Frequency response to save.</param>
		/// <param name="indentation">Indentation level.</param>
		/// <param name="stream">The stream on which to write [out]</param>
		/// <returns>OK if everything went ok, cancel if there has been an error</returns>
		private static ReservedMode WriteFrequencyResponse (FourierSignal signal, int indentation, System.IO.StreamWriter stream)
		{
			// Variables
			string str = "";

			// Size and Domain
			bool even = signal.IsCentered;
			double[] rData;
			double[] iData;
			signal.GetData (out rData, out iData);
			int fsz = rData.Length;
			// Time-domain length follows from the one-sided spectrum size. With a centered signal,
			// 5 frequency bins give (5-1)*2 = 8 time samples; otherwise they give 5*2-1 = 9. The
			// reader derives the even flag back from this count, so the two formulas must stay
			// paired.
			int tsz = even ? (fsz - 1) * 2 : fsz * 2 - 1;

			// Sample Rate
			double sr = signal.SamplingRate;

			// Header
			str = GetLabel (Label.FrequencySamples) + ", " + FormatInt (fsz);
			stream.WriteLine (GetIndent (indentation) + str);
			str = GetLabel (Label.TimeSamples) + ", " + FormatInt (tsz);
			stream.WriteLine (GetIndent (indentation) + str);
			str = GetLabel (Label.SampleRate) + ", " + FormatFixed (sr);
			stream.WriteLine (GetIndent (indentation) + str);

			// Write the frequency response
			for (int i = 0; i < rData.Length; i++) {
				// Bin spacing is sample rate over time length. For example, 48000 / 8 = 6000 Hz
				// per bin, so bin i is written at i*6000. Only the frequency column depends on
				// this; the reader ignores that column.
				double fr = sr / tsz;
				str = GetLabel (Label.Sample) + ", " + FormatFixed (i * fr) + ", " + FormatFixed (rData [i]) + ", " + FormatFixed (iData [i]);
				stream.WriteLine (GetIndent (indentation + 1) + str);
			}

			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Filter IO
		//-----------------------------------------------------------------------
		#region Filter IO

		/// <summary>
		/// Writes a spectrum curve to the stream.
		/// </summary>
		/// <param name="curve">Curve to save.</param>
		/// <param name="indentation">Indentation level.</param>
		/// <param name="stream">The stream on which to write [out]</param>
		/// <returns>OK if everything went ok, cancel if there has been an error</returns>
		private static ReservedMode WriteCurve (SplineCurve curve, int indentation, System.IO.StreamWriter stream)
		{
			// Variables
			string str = "";

			// Specific transfer function format
			str = GetLabel (Label.Samples) + ", " + CsvText.Quote ("Log") + ", " + CsvText.Quote ("FR") + ", " + FormatInt (((FrequencyResponse2)curve).Bands.BandCount);
			stream.WriteLine (GetIndent (indentation) + str);
			SpectrumGrid grid;
			double[] rdt;
			double[] pha;
			double sr;
			curve.ExportData (out grid, out rdt, out pha, out sr);
			for (int i = 0; i < grid.BandCount; i++) {
				// Phase is stored in degrees and read back in radians (ReadLogSpectrumFilter
				// multiplies by PI/180). For example, PI/2 is written as 90.00. The first column
				// is the band center written with FormatDouble; the reader skips it.
				str = GetLabel (Label.Sample) + ", " + FormatDouble (((FrequencyResponse2)curve).Bands.BandCenter (i)) + ", " + FormatFixed (rdt [i]) + ", " + FormatFixed (pha [i] * 180 / System.Math.PI);
				stream.WriteLine (GetIndent (indentation + 1) + str);
			}

			// Ok
			return ReservedMode.First;
		}
		#endregion


		//-----------------------------------------------------------------------
		//	IIR Filter IO
		//-----------------------------------------------------------------------
		#region IIR Filter IO

		/// <summary>
		/// Writes IIR filter type to the stream.
		/// </summary>
		/// <param name="filter">Filter type to save.</param>
		/// <param name="indentation">Indentation level.</param>
		/// <param name="stream">The stream on which to write [out]</param>
		/// <returns>OK if everything went ok, cancel if there has been an error</returns>
		private static ReservedMode WriteIirDesign (FilterDesign filter, int indentation, System.IO.StreamWriter stream)
		{
			// Variables
			string str = "";

			// Filter Type
			str = GetLabel (Label.Type) + ", " + CsvText.Quote (TextKeyAttribute.GetTextKey<FilterType> (filter.Response));
			stream.WriteLine (GetIndent (indentation) + str);

			// Filter Shape
			str = GetLabel (Label.Shape) + ", " + CsvText.Quote (TextKeyAttribute.GetTextKey<FilterShape> (filter.Family));
			stream.WriteLine (GetIndent (indentation) + str);

			// Filter Order.
			str = GetLabel (Label.Order) + ", " + FormatInt (filter.Order);
			stream.WriteLine (GetIndent (indentation) + str);

			// FilterFrequency.
			str = GetLabel (Label.Frequency) + ", " + FormatFixed (filter.Frequency);
			stream.WriteLine (GetIndent (indentation) + str);

			// Filter Aligment
			str = GetLabel (Label.Alignment) + ", " + CsvText.Quote (TextKeyAttribute.GetTextKey<FilterAlignment> (filter.Alignment));
			stream.WriteLine (GetIndent (indentation) + str);

			// Filter Q factor
			str = GetLabel (Label.QFactor) + ", " + FormatFixed (filter.PassbandFrequency);
			stream.WriteLine (GetIndent (indentation) + str);

			// Filter parametric Gain.
			str = GetLabel (Label.ParametricGain) + ", " + FormatFixed (filter.Attenuation);
			stream.WriteLine (GetIndent (indentation) + str);

			// Ok
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Filter IO
		//-----------------------------------------------------------------------
		#region Filter IO
		/// <summary>
		/// Writes a filter to the stream.
		/// </summary>
		/// <param name="filter">Filter to save.</param>
		/// <param name="indentation">Indentation level.</param>
		/// <param name="stream">The stream on which to write [out]</param>
		/// <returns>OK if everything went ok, cancel if there has been an error</returns>
		private static ReservedMode WriteFilter (UnityFilterBase filter, int indentation, System.IO.StreamWriter stream)
		{
			// Variables
			string str = "";

			// Filter Type
			str = GetLabel (Label.Filter) + ", " + CsvText.Quote (filter.Name) + ", " + CsvText.Quote (filter.Label);
			stream.WriteLine (GetIndent (indentation) + str);

			// Filter Type
			if (filter.Kind == FilterKind.IirFilter) {
				str = GetLabel (Label.IirFilter);
			} else if (filter.Kind == FilterKind.ThirdOctaveSpectrum) {
				str = GetLabel (Label.ThirdOctaveSpectrum);
				// A curve whose bands differ from the Medium log preset is tagged Log Spectrum
				// instead of 1/3rd Spectrum. GetFormatVersion applies the same test to raise the
				// version to 1.02, and the two tests must stay identical so that the kind written
				// is accepted by the version written.
				if (!((FrequencyResponse2)((GraphicFilter)filter).Curve).Bands.HasSameShape (LogResolutionFactory.Create (LogResolutionFactory.LogResolutionPreset.Medium))) {
					str = GetLabel (Label.LogSpectrum);
				}
			} else if (filter.Kind == FilterKind.FirFilter) {
				str = GetLabel (Label.FirFilter);
			} else {
				// An unknown filter kind aborts before any kind line is written. The Filter line
				// has already been emitted, so the stream is left partial.
				return ReservedMode.Second;
			}
			str = GetLabel (Label.KindOfFilter) + ", " + str;
			stream.WriteLine (GetIndent (indentation + 1) + str);

			// Bypass
			str = GetLabel (Label.Bypass) + ", " + CsvText.Quote (filter.Bypassed ? "Yes" : "No");
			stream.WriteLine (GetIndent (indentation + 1) + str);

			// Gain
			str = GetLabel (Label.Gain) + ", " + FormatFixed (filter.Level);
			stream.WriteLine (GetIndent (indentation + 1) + str);

			// Time preset
			str = GetLabel (Label.Delay) + ", " + FormatFixed (filter.Offset * 1e3);
			// Delay is kept in seconds in memory and written in milliseconds. For example, 0.0025
			// s is written as 2.50. The readers divide by 1e3.
			stream.WriteLine (GetIndent (indentation + 1) + str);

			// Kind of filter
			if (filter.Kind == FilterKind.IirFilter) {
				if (WriteIirDesign (((ShapedFilterChannel)filter).Design, indentation + 1, stream) == ReservedMode.Second) {
					return ReservedMode.Second;
				}
			} else if (filter.Kind == FilterKind.ThirdOctaveSpectrum) {
				if (WriteCurve (((GraphicFilter)filter).Curve, indentation + 1, stream) == ReservedMode.Second) {
					return ReservedMode.Second;
				}
			} else if (filter.Kind == FilterKind.FirFilter) {
				if (WriteFrequencyResponse (((FilterWrapper)filter).Signal, indentation + 1, stream) == ReservedMode.Second) {
					return ReservedMode.Second;
				}
			}

			// Ok
			stream.WriteLine ();
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Filter list IO
		//-----------------------------------------------------------------------
		#region Filter list IO

		/// <summary>
		/// Writes a list of filters according to the IO standard.
		/// </summary>
		/// <param name="fbk">List of filters to write.</param>
		/// <param name="indentation">Indentation level of the list.</param>
		/// <param name="stream">The stream on which to write [out]</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		private static ReservedMode WriteFilterList (UnityFilterList fbk, int indentation, System.IO.StreamWriter stream)
		{
			// Variables
			string str = "";

			// Filter Count.
			str = GetLabel (Label.Filters) + ", " + FormatInt (fbk.Count);
			stream.WriteLine (GetIndent (indentation) + str);

			// Write each filter.
			for (int i = 0; i < fbk.Count; i++) {
				if (WriteFilter (fbk [i], indentation + 1, stream) == ReservedMode.Second) {
					return ReservedMode.Second;
				}
			}

			// Ok
			stream.WriteLine ();
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	GLI IO
		//-----------------------------------------------------------------------
		#region GLI IO

		/// <summary>
		/// Writes a GFB Loudspeaker Compensation Library according to the IO standard.
		/// </summary>
		/// <param name="fbk">GLI to write.</param>
		/// <param name="indentation">Indentation level of the GFB file.</param>
		/// <param name="stream">The stream on which to write [out]</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		public static ReservedMode WriteFilterBank (UnityFilterSet fbk, int indentation, System.IO.StreamWriter stream)
		{
			// Variables
			string str = "";

			// Header.
			str = GetLabel (Label.Header);
			stream.WriteLine (GetIndent (indentation) + str);
			str = GetLabel (Label.Format) + ", " + CsvText.Quote ("General Lspk");
			stream.WriteLine (GetIndent (indentation) + str);
			string formatVersion = GetFormatVersion (fbk);
			str = GetLabel (Label.FormatVersion) + ", " + CsvText.Quote (formatVersion);
			stream.WriteLine (GetIndent (indentation) + str);
			stream.WriteLine ();

			// Filter Bank.
			str = GetLabel (Label.Bypass) + ", " + CsvText.Quote (fbk.Bypassed ? "Yes" : "No");
			stream.WriteLine (GetIndent (indentation) + str);
			if (fbk.Reverse) {
				// Mute Input is written only when set, so files without it keep the 1.0 layout.
				// The parser accepts either Mute Input or Gain after Bypass.
				str = GetLabel (Label.MuteInput) + ", " + CsvText.Quote (fbk.Reverse ? "Yes" : "No");
				stream.WriteLine (GetIndent (indentation) + str);
			}
			str = GetLabel (Label.Gain) + ", " + FormatFixed (fbk.Level);
			stream.WriteLine (GetIndent (indentation) + str);
			str = GetLabel (Label.Delay) + ", " + FormatFixed (fbk.Offset * 1e3);
			stream.WriteLine (GetIndent (indentation) + str);
			str = GetLabel (Label.InvertPolarity) + ", " + CsvText.Quote (fbk.Inverted ? "Yes" : "No");
			stream.WriteLine (GetIndent (indentation) + str);
			stream.WriteLine ();

			// Filter Set.
			if (WriteFilterList (fbk.Filters, indentation, stream) == ReservedMode.Second) {
				return ReservedMode.Second;
			}

			// Ok
			return ReservedMode.First;
		}

		/// <summary>
		/// Returns the version of a gfb store defined by the argument.
		/// </summary>
		/// <param name="gfb">gfb to read the version.</param>
		/// <returns>gfb format version identifier.</returns>
		private static string GetFormatVersion (UnityFilterSet gfb)
		{
			// Fallback to version 1.0
			string version = "1.0";
			if (gfb.Reverse) {
				version = "1.01";
			}

			// Search for a filter for version 1.02
			for (int i = 0; i < gfb.Filters.Count; i++) {
				if (gfb.Filters [i].Kind == FilterKind.ThirdOctaveSpectrum) {
					if (!((FrequencyResponse2)((GraphicFilter)gfb.Filters [i]).Curve).Bands.HasSameShape (LogResolutionFactory.Create (LogResolutionFactory.LogResolutionPreset.Medium))) {
						version = "1.02";
					}
				}
			}

			return version;
		}

		/// <summary>
		/// Checks whether the serialized gfb matches the contents of a file.
		/// </summary>
		/// <param name="fbk">gfb to serialize.</param>
		/// <param name="fileName">File to compare with.</param>
		/// <returns>True if both contents are equal, false if they differ or there was an error.</returns>
		public static bool MatchesFileBytes (UnityFilterSet fbk, string fileName)
		{
			// Create a memory stream
			System.IO.MemoryStream stream = new System.IO.MemoryStream ();

			// And store the gfb there.
			System.IO.StreamWriter wk = new System.IO.StreamWriter (stream);
			ReservedMode ws = WriteFilterBank (fbk, 0, wk);
			if (ws == ReservedMode.Second) {
				return false;
			}
			// The writer buffers, so it must be flushed before the memory stream's length and
			// contents are valid.
			wk.Flush ();
			if (stream.Length == 0) {
				return false;
			}

			// Now compare the memory contents.
			byte[] tokenBytes;
			if (!PathHelper.TryReadAllBytes (fileName, out tokenBytes)) {
				// Could not read the file.
				return false;
			}
			if (tokenBytes == null) {
				// No bytes
				return false;
			}
			if (tokenBytes.Length != stream.Length) {
				// Wrong length
				return false;
			}
			// The memory stream must be rewound after writing, otherwise ReadByte returns -1 and
			// never equals a file byte.
			stream.Position = 0;
			for (int i = 0; i < tokenBytes.Length; i++) {
				if (tokenBytes [i] != stream.ReadByte ()) {
					// Bytes don't match
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes a GFB Loudspeaker Compensation Library according to the IO standard.
		/// </summary>
		/// <param name="filename">Name of the output file.</param>
		/// <param name="fbk">GLI to write.</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		public static ReservedMode SaveFilterBank (string filename, UnityFilterSet fbk)
		{
			System.IO.StreamWriter stream = new System.IO.StreamWriter (filename);
			ReservedMode result = WriteFilterBank (fbk, 0, stream);
			if (result == ReservedMode.Second) {
				stream.Close ();
				return ReservedMode.Second;
			}
			stream.Close ();
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Spectrum Filter IO
		//-----------------------------------------------------------------------
		#region Spectrum Filter IO

		/// <summary>
		/// Reads a spectrum filter from the stream.
		/// </summary>
		/// <param name="reader">Stream with the object information.</param>
		/// <param name="thirdOctave">True if only the standard 1/3rd octave resolution is allowed.</param>
		/// <param name="error">Error message if the conversion fails. [out]</param>
		/// <param name="debug">Debug information.</param>
		/// <param name="result">Read filter. [out]</param>
		/// <returns>OK if the filter is correctly read, cancel if it fails</returns>
		private static ReservedMode ReadLogSpectrumFilter (ConfigReader reader, bool thirdOctave, out string error, ref string debug, out GraphicFilter result)
		{
			// Global error
			string globalError = "";

			// Result filter
			result = null;

			// Samples header.
			if (reader.ExpectKey (GetLabel (Label.Samples, false), 4, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			if (reader.Fields.GetUnquotedField (2) != "Log") {
				error = globalError + " - resolution must be <Log>";
				return ReservedMode.Second;
			}
			if (reader.Fields.GetUnquotedField (3) != "FR") {
				error = globalError + " - resolution must be <FR>";
				return ReservedMode.Second;
			}
			int sz = reader.Fields.GetInt (4);
			// Rejects negative sizes and sizes above 32676 before the band-count checks below,
			// which narrow the accepted value further.
			if (sz < 0 || sz > 32676) {
				error = globalError + " - The number of samples should be between 0 and 32676.";
				return ReservedMode.Second;
			}

			// Check the resolution.
			SpectrumGrid standard = LogResolutionFactory.Create (LogResolutionFactory.LogResolutionPreset.Medium);
			SpectrumGrid alternative = LogResolutionFactory.Create (LogResolutionFactory.LogResolutionPreset.Fine);
			// A 1/3rd Spectrum filter must have exactly the Medium band count. A Log Spectrum
			// filter may have the Medium or the Fine count. The grid is chosen by count, so if
			// the two presets had the same count, Medium would always win.
			if (thirdOctave) {
				if (sz != standard.BandCount) {
					error = globalError + " - number of samples must be <" + standard.BandCount + ">";
					return ReservedMode.Second;
				}
			} else if (sz != standard.BandCount && sz != alternative.BandCount) {
				error = globalError + " - number of samples must be <" + standard.BandCount + "> or <" + alternative.BandCount + ">";
				return ReservedMode.Second;
			}
			SpectrumGrid grid = sz == standard.BandCount ? standard : alternative;

			// Samples
			double[] mag = new double[sz];
			double[] pha = new double[sz];
			for (int i = 0; i < sz; i++) {
				debug += "Reading Sample " + System.Convert.ToString (i + 1) + "\r";
				if (reader.ExpectKey (GetLabel (Label.Sample, false), 4, out error) == false) {
					error = globalError + " - " + error;
					return ReservedMode.Second;
				}
				mag [i] = reader.Fields.GetDouble (3);
				pha [i] = reader.Fields.GetDouble (4) * System.Math.PI / 180;
			}

			// Instantiate the result filter.
			result = new GraphicFilter ();
			// The last argument is the sample rate. The spectrum file format does not store one,
			// so it is always set to 0 on read.
			result.Curve.ApplyData (grid, mag, pha, 0d);

			// OK
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	IIR Filter IO
		//-----------------------------------------------------------------------
		#region IIR Filter IO

		/// <summary>
		/// Reads IIR filter type from the stream.
		/// </summary>
		/// <param name="reader">Stream with the object information.</param>
		/// <param name="error">Error message if the conversion fails. [out]</param>
		/// <param name="debug">Debug information.</param>
		/// <param name="result">Read filter type. [out]</param>
		/// <returns>OK if the filter is correctly read, cancel if it fails</returns>
		private static ReservedMode ReadIirFilter (ConfigReader reader, out string error, ref string debug, out ShapedFilterChannel result)
		{
			// Result filter
			result = new ShapedFilterChannel ();

			// Local variable declaraion as strings
			FilterDesign filter = null;
			string globalError = null;
			if (ReadFilterDesign (reader, out error, out filter) == ReservedMode.Second) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			result.Design = filter;

			// OK
			return ReservedMode.First;
		}

		/// <summary>
		/// Reads IIR filter type from the stream.
		/// </summary>
		/// <param name="reader">Stream with the object information.</param>
		/// <param name="error">Error message if the conversion fails. [out]</param>
		/// <param name="filter">Read filter type. [out]</param>
		/// <returns>OK if the filter is correctly read, cancel if it fails</returns>
		private static ReservedMode ReadFilterDesign (ConfigReader reader, out string error, out FilterDesign filter)
		{
			// Result filter
			filter = new FilterDesign ();

			// Filter Type.
			if (reader.ExpectKey (GetLabel (Label.Type, false), 2, out error) == false) {
				return ReservedMode.Second;
			}

			// Check for coincidences with the defined existent filter types.
			string str = reader.Fields.GetUnquotedField (2);
			bool found = false;
			FilterType[] ftv = filter.GetResponseTypes ();
			foreach (FilterType ft in ftv) {
				if (TextKeyAttribute.GetTextKey<FilterType> (ft) == str) {
					filter.SetResponse (ft);
					found = true;
					break;
				}
			}
			if (found == false) {
				error = "Filter type unknown or not allowed: <" + str + ">";
				return ReservedMode.Second;
			}

			// Filter Shape.
			if (reader.ExpectKey (GetLabel (Label.Shape, false), 2, out error) == false) {
				return ReservedMode.Second;
			}

			// Check for coincidences with the defined existent filter shapes.
			str = reader.Fields.GetUnquotedField (2);
			found = false;
			FilterShape[] fsa = filter.GetFamilies ();
			foreach (FilterShape fs in fsa) {
				if (TextKeyAttribute.GetTextKey<FilterShape> (fs) == str) {
					filter.SetFamily (fs);
					found = true;
					break;
				}
			}
			if (found == false) {
				error = "Filter shape unknown: <" + str + ">";
				return ReservedMode.Second;
			}

			// Filter Order.
			if (reader.ExpectKey (GetLabel (Label.Order, false), 2, out error) == false) {
				return ReservedMode.Second;
			}
			int fo = reader.Fields.GetInt (2);

			// Check for coincidences with the defined existent filter orders.
			found = false;
			int [] foa = filter.GetValidOrders ();
			foreach (int fo2 in foa) {
				if (fo2 == fo) {
					filter.SetOrder (fo);
					found = true;
					break;
				}
			}
			if (found == false) {
				error = "Filter order unknown or not allowed: <" + fo + ">";
				return ReservedMode.Second;
			}

			// Filter Frequency.
			if (reader.ExpectKey (GetLabel (Label.Frequency, false), 2, out error) == false) {
				return ReservedMode.Second;
			}
			// Frequency and Q are clamped to [1e-6, 1e6] rather than rejected, so out-of-range
			// files load with altered values.
			filter.Frequency = MathUtil.Clamp (reader.Fields.GetDouble (2), 1e-6, 1e6);

			// Filter Aligment.
			if (reader.ExpectKey (GetLabel (Label.Alignment, false), 2, out error) == false) {
				return ReservedMode.Second;
			}

			// Check for coincidences with the defined existent filter alignments.
			str = reader.Fields.GetUnquotedField (2);
			found = false;
			FilterAlignment[] fa = filter.GetValidRipples ();
			foreach (FilterAlignment f in fa) {
				if (TextKeyAttribute.GetTextKey<FilterAlignment> (f) == str) {
					filter.SetRipple (f);
					found = true;
					break;
				}
			}
			if (found == false) {
				error = "Filter alignment unknown or not allowed: <" + str + ">";
				return ReservedMode.Second;
			}

			// Q factor
			if (reader.ExpectKey (GetLabel (Label.QFactor, false), 2, out error) == false) {
				return ReservedMode.Second;
			}
			filter.PassbandFrequency = MathUtil.Clamp (reader.Fields.GetDouble (2), 1e-6, 1e6);

			// Filter parametric Gain.
			if (reader.ExpectKey (GetLabel (Label.ParametricGain, false), 2, out error) == false) {
				return ReservedMode.Second;
			}
			// Parametric gain is clamped to ±200 instead of failing.
			filter.Attenuation = MathUtil.Clamp (reader.Fields.GetDouble (2), -200, +200);

			// OK
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	FIR Filter IO
		//-----------------------------------------------------------------------
		#region FIR Filter IO

		/// <summary>
		/// Reads from a stream a frequency response and builds the object.
		/// </summary>
		/// <param name="reader">Stream with the object information.</param>
		/// <param name="error">Global error.</param>
		/// <param name="debug">String for debug information.</param>
		/// <param name="filter">Frequency response that is being read.[out]</param>
		/// <returns>OK if the read succeded, cancel if there was an error.</returns>
		private static ReservedMode ReadFrequencyResponse (ConfigReader reader, out string error, ref string debug, out FourierSignal filter)
		{
			// Global error
			string globalError = null;

			// Instantiate the default Filter.
			filter = null;

			// Read the string according to the rules for filter reading.
			debug += "Reading linear response\r";

			// String to read.
			if (reader.ExpectKey (GetLabel (Label.FrequencySamples, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			int rsz = reader.Fields.GetInt (2);
			if (rsz < 1) {
				error = globalError + " - The number of samples should be greater than 0.";
				return ReservedMode.Second;
			} else if (rsz > 1e6) {
				error = globalError + " - The number of samples is too big, it should be less than a million.";
				return ReservedMode.Second;
			}

			// String to read.
			if (reader.ExpectKey (GetLabel (Label.TimeSamples, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			int tsz = reader.Fields.GetInt (2);
			if (tsz < 1) {
				error = globalError + " - The number of samples should be greater than 0.";
				return ReservedMode.Second;
			} else if (tsz > 1e6) {
				error = globalError + " - The number of samples is too big, it should be less than a million.";
				return ReservedMode.Second;
			}

			// Check wether the IR has an even or odd number of samples.
			bool even = tsz % 2 == 0;

			// Sample Rate.
			if (reader.ExpectKey (GetLabel (Label.SampleRate, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			double sr = reader.Fields.GetDouble (2);

			// Frequency response
			double[] rData = new double[rsz];
			double[] iData = new double[rsz];
			for (int i = 0; i < rsz; i++) {
				if (reader.ExpectKey (GetLabel (Label.Sample, false), 4, out error) == false) {
					debug += "Reading Sample " + System.Convert.ToString (i + 1) + "\r";
					error = globalError + " - " + error;
					return ReservedMode.Second;
				}
				rData [i] = reader.Fields.GetDouble (3);
				iData [i] = reader.Fields.GetDouble (4);
			}

			// Instantiate the result filter.
			filter = new FourierSignal (FourierSignal.SignalDomain.Frequency, true, rData, iData, even);
			filter.SamplingRate = sr;

			// OK
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Filter IO
		//-----------------------------------------------------------------------
		#region Filter IO

		/// <summary>
		/// Reads from a stream a FIR filter and builds the object.
		/// </summary>
		/// <param name="reader">Stream with the object information.</param>
		/// <param name="error">Global error.</param>
		/// <param name="debug">String for debug information.</param>
		/// <param name="filter">Filter that is being read.[out]</param>
		/// <returns>OK if the read succeded, cancel if there was an error.</returns>
		private static ReservedMode ReadFirFilter (ConfigReader reader, out string error, ref string debug, out FilterWrapper filter)
		{
			// Global error
			string globalError = null;

			// Instantiate the default Filter.
			filter = new FilterWrapper ();

			// Read the string according to the rules for filter reading.
			FourierSignal fir = null;
			if (ReadFrequencyResponse (reader, out error, ref debug, out fir) == ReservedMode.Second) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			filter.Signal = fir;

			// OK
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Filter IO
		//-----------------------------------------------------------------------
		#region Filter IO

		/// <summary>
		/// Reads from a stream a filter and builds the object.
		/// </summary>
		/// <param name="reader">Stream with the object information.</param>
		/// <param name="allowLogSpectrum">True if log spectrum filters are allowed.</param>
		/// <param name="error">Global error.</param>
		/// <param name="debug">String for debug information.</param>
		/// <param name="filter">Filter that is being read.[out]</param>
		/// <returns>OK if the read succeded, cancel if there was an error.</returns>
		private static ReservedMode ReadFilter (ConfigReader reader, bool allowLogSpectrum, out string error, ref string debug, out UnityFilterBase filter)
		{
			// Global message
			string globalError = "Reading Filter";

			// Read the string according to the rules for filter reading.
			filter = null;

			// Filter info.
			if (reader.ExpectKey (GetLabel (Label.Filter, false), 3, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			string name = reader.Fields.GetUnquotedField (2);
			string label = reader.Fields.GetUnquotedField (3);

			// Kind of filter
			FilterKind kind;
			bool thirdOctave = false;
			if (reader.ExpectKey (GetLabel (Label.KindOfFilter, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			String str = reader.Fields.GetUnquotedField (2);
			if (str == GetLabel (Label.IirFilter, false)) {
				kind = FilterKind.IirFilter;
			} else if (str == GetLabel (Label.ThirdOctaveSpectrum, false)) {
				thirdOctave = true;
				kind = FilterKind.ThirdOctaveSpectrum;
			} else if (str == GetLabel (Label.LogSpectrum, false) & allowLogSpectrum) {
				kind = FilterKind.ThirdOctaveSpectrum;
			} else if (str == GetLabel (Label.FirFilter, false)) {
				kind = FilterKind.FirFilter;
			} else {
				error = globalError + " - Unknown kind of filter: " + str;
				return ReservedMode.Second;
			}

			// Bypass
			if (reader.ExpectKey (GetLabel (Label.Bypass, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			bool bypass = reader.Fields.GetUnquotedField (2).ToLower () == "yes";

			// Gain
			if (reader.ExpectKey (GetLabel (Label.Gain, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			double gain = reader.Fields.GetDouble (2);

			// Time preset
			if (reader.ExpectKey (GetLabel (Label.Delay, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}
			double time = reader.Fields.GetDouble (2) / 1e3;

			// Kind of filter
			if (kind == FilterKind.IirFilter) {
				ShapedFilterChannel subFilter;
				if (ReadIirFilter (reader, out error, ref debug, out subFilter) == ReservedMode.Second) {
					error = globalError + " - " + error;
					return ReservedMode.Second;
				}
				filter = subFilter;
			} else if (kind == FilterKind.ThirdOctaveSpectrum) {
				GraphicFilter subFilter;
				if (ReadLogSpectrumFilter (reader, thirdOctave, out error, ref debug, out subFilter) == ReservedMode.Second) {
					error = globalError + " - " + error;
					return ReservedMode.Second;
				}
				filter = subFilter;
			} else if (kind == FilterKind.FirFilter) {
				FilterWrapper subFilter;
				if (ReadFirFilter (reader, out error, ref debug, out subFilter) == ReservedMode.Second) {
					error = globalError + " - " + error;
					return ReservedMode.Second;
				}
				filter = subFilter;
			}
			// Every branch above either returns or assigns the filter, so it is never null here.
			// The common fields are applied after the subtype is built because each reader creates
			// a new instance.
			filter.Name = name;
			filter.Label = label;
			filter.Level = gain;
			filter.Offset = time;
			filter.Bypassed = bypass;

			// Ok
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	Filter list IO
		//-----------------------------------------------------------------------
		#region Filter list IO

		/// <summary>
		/// Reads a GFB filter list according to the IO standard.
		/// </summary>
		/// <param name="reader">Stream to read the filter list from.</param>
		/// <param name="allowLogSpectrum">True if log spectrum filters are allowed.</param>
		/// <param name="error">Global error.</param>
		/// <param name="debug">String for debug information.</param>
		/// <param name="fbk">Filter list that will be built out of the file. [out]</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		private static ReservedMode ReadFilterList (ConfigReader reader, bool allowLogSpectrum, out string error, ref string debug, out UnityFilterList fbk)
		{
			// Instantiate a new FBK.
			fbk = new UnityFilterList ();

			// Global message
			string globalError = "Reading Filters";

			// Filter info.
			if (reader.ExpectKey (GetLabel (Label.Filters, false), 2, out error) == false) {
				error = globalError + " - " + error;
				return ReservedMode.Second;
			}

			// Number of filters
			int sz = reader.Fields.GetInt (2);
			// The filter count is limited to 0 through 40. Zero is valid and yields an empty list.
			if (sz < 0 | sz > 40) {
				error = "The number of filters should be between 0 and 40.";
				return ReservedMode.Second;
			}

			// Get the filters.
			for (int i = 0; i < sz; i++) {
				debug += "Reading Filter " + System.Convert.ToString (i + 1) + "\r";
				globalError = "Filter " + System.Convert.ToString (i + 1);
				UnityFilterBase f = null;
				if (ReadFilter (reader, allowLogSpectrum, out error, ref debug, out f) == ReservedMode.Second) {
					error = globalError + " - " + error;
					return ReservedMode.Second;
				} else {
					fbk.AddItem (f);
				}
			}

			// OK
			return ReservedMode.First;
		}
		#endregion

		//-----------------------------------------------------------------------
		//	GLI IO
		//-----------------------------------------------------------------------
		#region GLI IO

		/// <summary>
		/// Reads a GFB Loudspeaker Compensation Library according to the IO standard.
		/// </summary>
		/// <param name="filename">Name of the input file.</param>
		/// <param name="fbk">Filter bank that will be built out of the file. [out]</param>
		/// <param name="info">Result, debug and error information. [out]</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		public static ReservedMode ReadFilterBankFile (string filename, out UnityFilterSet fbk, out VariableInfo info)
		{
			System.IO.StreamReader stream = new System.IO.StreamReader (filename);
			ReservedMode result = ReadFilterBankStream (stream, out fbk, out info);
			stream.Close ();
			return result;
		}

		/// <summary>
		/// Reads a GFB Loudspeaker Compensation Library according to the GFB format standard.
		/// </summary>
		/// <param name="reader">Reader to read the GFB from.</param>
		/// <param name="gli">Loudspeaker compensation library that will be built out of the file, null on failure. [out]</param>
		/// <param name="info">Result, debug and error information. [out]</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		public static ReservedMode ParseFilterBank (ConfigReader reader, out UnityFilterSet gli, out VariableInfo info)
		{
			// Result variables
			string gfbError = null;
			gli = new UnityFilterSet ();

			// Missing OK flag
			bool ok = false;

			// Variable for getting final results.
			string str;
			string error;
			string debug;

			// Debug string accumulator.
			debug = "Reading GFB Header\r";

			// Read the Header
			if (reader.ExpectKey (GetLabel (Label.Header, false), 1, out error) && reader.ExpectKey (GetLabel (Label.Format, false), 2, out error)) {
				if (reader.Fields.GetUnquotedField (2) != "General Lspk") {
					error = "The file uses an unknown format. The format key expected is General Lspk.";
				} else
				// Read the format version.
				if (reader.ExpectKey (GetLabel (Label.FormatVersion, false), 2, out error)) {
					string version = reader.Fields.GetUnquotedField (2);
					// Only the three versions the writer can produce are accepted. A new writer
					// version needs a matching entry here.
					if (version != "1.0" && version != "1.01" && version != "1.02") {
						error = "The file uses an unknown format version. Please make sure that the file is compatible and that the latest software version is installed.";
					} else {
						// GFB version is 1.02
						bool gfbVersion102 = version == "1.02";

						// Global error.
						str = "Reading Filter Bank";

						// Ok with the whole header, continue reading the rest of the file.
						if (reader.ExpectKey (GetLabel (Label.Bypass, false), 2, out error) == false) {
							error = str + " - " + error;
							// Something failed. the gfb header is not correct.
						} else {
							// Bypass
							gli.Bypassed = reader.Fields.GetUnquotedField (2).ToLower () == "yes";

							// Read a field that could be "Mute Input" or "Gain"
							string[] scs = new string[] { GetLabel (Label.MuteInput, false), GetLabel (Label.Gain, false) };
							int[] ics = new int[] { 2, 2 };
							// ExpectKeys returns the index of the key that matched, 0 for Mute
							// Input and 1 for Gain, or -1 on failure. When it is 1, the Gain
							// fields are already current, so gainRead stays true and no second
							// read is done.
							int ch = reader.ExpectKeys (scs, ics, out error);

							// Check the result.
							if (ch == -1) {
								// Something failed. the gfb header is not correct.
								error = str + " - " + error;
								// Check if we have been successful.
							} else {
								bool gainRead = true;

								// Check if we have been able to read the mute input flag
								if (ch == 0) {
									// Put it in memory
									gli.Reverse = reader.Fields.GetUnquotedField (2).ToLower () == "yes";

									// If the mute input flag was read, the next to be read should be the Gain. We read it.
									if (reader.ExpectKey (GetLabel (Label.Gain, false), 2, out error) == false) {
										// Something failed. the gfb header is not correct.
										error = str + " - " + error;
										gainRead = false;
									}
								}
								if (gainRead) {
									// Set the gain.
									gli.Level = reader.Fields.GetDouble (2);

									// At this point the gain has been read. Check that everything is ok.
									if (reader.ExpectKey (GetLabel (Label.Delay, false), 2, out error) == false) {
										// Something failed. the gfb header is not correct.
										error = str + " - " + error;
									} else {
										// Set the time preset.
										gli.Offset = reader.Fields.GetDouble (2) / 1e3;

										// Everything went fine so far, get the invert flag.
										if (reader.ExpectKey (GetLabel (Label.InvertPolarity, false), 2, out error) == false) {
											// Something failed. the gfb header is not correct.
											error = str + " - " + error;
										} else {
											// Put it in memory
											gli.Inverted = reader.Fields.GetUnquotedField (2).ToLower () == "yes";

											// Start reading the filter set.
											debug += "Reading Filter Set\r";
											UnityFilterList filter2 = null;
											if (ReadFilterList (reader, gfbVersion102, out error, ref debug, out filter2) == ReservedMode.Second) {
												// Something failed. the gfb header is not correct.
												error = str + " - " + error;
											} else {
												// We have read the filter set correctly, set it to the new fbk.
												gli.Filters = filter2;
												ok = true;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Analice the information.
			if (ok == false) {
				gfbError = "Could not read file: " + "\rThe files uses an unknown format. The parser stopped at line position: " + System.Convert.ToString (reader.LineNumber);
				gfbError += "\r\r" + error + "\r";
			} else {
				gfbError = "";
			}
			ReservedMode result;
			if (ok) {
				// It all went ok.
				result = ReservedMode.First;
			} else {
				// Something failed.
				gli = null;
				result = ReservedMode.Second;
			}
			info = new VariableInfo (result, debug, gfbError, "");
			return info.Kind;
		}

		/// <summary>
		/// Reads a GFB Loudspeaker Compensation Library according to the GFB format standard
		/// from a stream reader.
		/// </summary>
		/// <param name="stream">Stream reader with the file contents.</param>
		/// <param name="gli">Loudspeaker compensation library that will be built out of the file, null on failure. [out]</param>
		/// <param name="info">Result, debug and error information. [out]</param>
		/// <returns>OK if everything went ok, cancel if there was an error.</returns>
		public static ReservedMode ReadFilterBankStream (System.IO.StreamReader stream, out UnityFilterSet gli, out VariableInfo info)
		{
			// The tokenizer wraps the caller's reader and is not disposed here. The caller keeps
			// ownership of the stream.
			ConfigReader tokenizer = new ConfigReader (stream);
			return ParseFilterBank (tokenizer, out gli, out info);
		}
		#endregion
	}
}
