/*
 * Splits one text line into fields at a separator character, a comma by default. A separator
 * inside a pair of double quotes stays part of the field. Fields are read back through 1-based
 * typed accessors. GetDouble parses with the invariant culture and can turn commas into points
 * first.
 */
using System;
using System.Collections.Generic;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class CsvRecord - ascii_dataset_line_parsing
	/// -----------------------------------------------------------------------
	public class CsvRecord
	{
		// ------------
		// default_ctor
		// ------------
		public CsvRecord()
		{
			fields = new System.Collections.Generic.List<string>();
			numberFormat = System.Globalization.NumberFormatInfo.InvariantInfo;
			numberStyles = System.Globalization.NumberStyles.Float;
		}
		// ------------
		// access_to_line
		// ------------
		public int ParseLine( string text )
		{
			// Each call discards the fields of the previous line.
			fields = new System.Collections.Generic.List<string>();
			line = text.Trim();
			// Everything from an inner carriage return onward is dropped.
			int j = line.IndexOf( CsvText.CsvChars.CarriageReturn );
			if ( j > 0 )
				line = line.Substring( 0, j );
			else if ( j == 0 )
				line = "";
			j = 0;
			while ( j < line.Length )
			{
				int i = line.IndexOf( separator, j );
				int h = line.IndexOf( '"', j );
				// Example: for a,"x,y",b the first field ends at the comma before any quote,
				// giving a; for the second, the quote precedes the next comma, so splitting
				// resumes after the closing quote, giving "x,y" with its quotes; then b.
				if ( h >= 0 && h < i ) 
				{
					h = line.IndexOf( '"', h + 1 );
					if ( h >= 0 )
						i = line.IndexOf( separator, h + 1 );
					else
						i = -1;
				}
				if ( i >= 0 ) 
				{
					fields.Add( line.Substring( j, i - j ) );
				}
				else
				{
					fields.Add( line.Substring( j ) );
					break;
				}
				// "a,,b" yields three fields with an empty middle one, but a trailing separator
				// adds no empty field, so "a," yields one.
				j = i + 1;
			}
			return FieldCount();
		}
		public int FieldCount()
		{
			return fields.Count;
		}
		/// token_access
		public string GetField( int index )
		{
			// Indices are 1-based; 0 or an index above FieldCount throws
			// ArgumentOutOfRangeException.
			return fields[ index - 1 ];
		}
		public string GetUnquotedField( int index )
		{
			// After trimming, one quote is removed from each end; quotes inside the field stay.
			return CsvText.TrimDelimiter( fields[ index - 1 ].Trim(), CsvText.CsvChars.DoubleQuote.ToString() );
		}
		public int GetInt( int index )
		{
			// int.Parse uses the current culture and throws on empty or non-numeric text.
			return int.Parse( fields[ index - 1 ].Trim() );
		}
		public long GetLong( int index )
		{
			return long.Parse( fields[ index - 1 ].Trim() );
		}
		/// force string read in invariant mode independent from locale settings
		public double GetDouble( int index )
		{
			string s = fields[ index - 1 ];
			double a;
			if ( this.KeepDecimalComma )
			{
				// Example: "1,5" becomes "1.5" and parses as 1.5; with the comma separator a comma
				// would already have split the field, so this matters only for other separators.
				s = s.Replace(",", ".");
			}
			// On failure TryParse leaves a at 0, so bad or empty text reads as 0 instead of
			// throwing.
			double.TryParse( s.Trim(), numberStyles, numberFormat, out a );
			return a;
		}
		/// accessors
		public char Separator
		{
			get { return separator; }
			set { separator = value; }
		}
		public bool KeepDecimalComma
		{
			get { return keepDecimalComma; }
			set { keepDecimalComma = value; }
		}
		// --------
		// instance
		// --------
		private bool		keepDecimalComma;
		private char		separator = CsvText.CsvChars.Comma;
		private string		line = "";
		private List<string>	fields ;
		private readonly System.Globalization.NumberFormatInfo	numberFormat;
		private readonly System.Globalization.NumberStyles	numberStyles;
	}
}
