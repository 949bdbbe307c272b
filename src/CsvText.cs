/*
 * Holds static string helpers: character constants, wrapping text in quotes, removing a delimiter
 * from both ends, and splitting a trailing decimal number off a name so that number can be
 * incremented. The private constructor stops instances from being made.
 */
using System;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class CsvText - string_utility_class
	/// -----------------------------------------------------------------------
	public class CsvText
	{
		/// <summary>
		/// char constants.
		/// </summary>
		public class CsvChars
		{
			public const char DoubleQuote = '"';
			public const char Comma = ',';
			public const char CarriageReturn = '\r';
			public const char Null = '\0';
			public const char Tab = '\t';
			public const char LineFeed = '\n';

			private CsvChars() {}
		}

		private CsvText() {}

		// ---------
		// functions
		// ---------
		/// overloaded function
		public static string Quote( string text )
		{
			// Uses the double quote by default.
			return Quote( text, '"' );
		}
		/// overloaded function
		public static string Quote( string text, string quote )
		{
			return quote + text + quote;
		}
		/// overloaded function
		public static string Quote( string text, char quote )
		{
			return quote + text + quote ;
		}
		/// <summary>
		/// Removes at most one delimiter at each end: "\"abc\"" becomes abc, and a lone "\""
		/// becomes empty.
		/// </summary>
		public static string TrimDelimiter( string text, string delimiter )
		{
			if ( text.StartsWith( delimiter ) )
			{
				text = text.Substring( delimiter.Length );
			}
			if ( text.EndsWith( delimiter ) )
			{
				text = text.Substring( 0, text.Length - delimiter.Length );
			}
			return text;
		}
		// -------
		// utility
		// -------
		public static string IncrementSuffix(
			string text )
		{
			string    name;
			long      id;
			SplitNumericSuffix( text, out name, out id );
			// Example: "Filter9" becomes "Filter10"; text without trailing digits gets 1, so
			// "Gain" becomes "Gain1".
			return name + (id + 1).ToString();
		}
		public static bool SplitNumericSuffix(
			string    text,
			out string   name,
			out long    number )
		{
			// Scans backwards while characters are digits; the first non-digit sets i just after
			// itself and ends the loop by setting pos to -1. With all digits, i stays 0.
			int i = 0;
			int pos = text.Length - 1;
			while ( pos >= 0 )
			{
				string s = text.Substring( pos, 1 );
				switch ( s )
				{
					case "1":
						break;
					case "2":
						break;
					case "3":
						break;
					case "4":
						break;
					case "5":
						break;
					case "6":
						break;
					case "7":
						break;
					case "8":
						break;
					case "9":
						break;
					case "0":
						break;
					default:
						i = pos + 1;
						pos = -1;
						break;	// <<== BREAK
				}
				pos--;
			}
			name = text;
			number = 0;
			// True only when at least one trailing digit exists; an all-digit text gives an empty
			// name.
			if ( i < text.Length ) 
			{
				int j = text.Length - i;
				if ( j > 18 ) 
				{
					// Only the last 18 digits become the number and any earlier ones stay in the
					// name, so long.Parse cannot overflow. Example: "a" plus 20 digits leaves "a"
					// and the first 2 digits as the name.
					i = text.Length - 18;
				}
				name = text.Substring( 0, i );
				number = long.Parse( text.Substring( i, text.Length - i ) );
				return true;
			}
			return false;
		}
	}
}
