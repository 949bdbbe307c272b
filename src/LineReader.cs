/*
 * Reads a text source line by line into one reused CsvRecord and counts the lines read.
 * ReadKeyLine advances to the next significant line and checks that it starts with a given key and
 * has enough fields.
 */
using System;
using System.IO;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class LineReader - ascii_dataset_line_scan
	/// -----------------------------------------------------------------------
	public class LineReader 
	{
		// ------------
		// default_ctor
		// ------------
		private LineReader()
		{
		}
		// ----------
		// file_ctor
		// ----------
		public LineReader( string path )
		{
			// Opens the file at once; a missing path throws here.
			reader = new System.IO.StreamReader( path );
			lineNumber = 0;
		}
		// ----------
		// stream_ctor
		// ----------
		public LineReader( System.IO.StreamReader source )
		{
			reader = source;
			lineNumber = 0;
		}
		// -------
		// access_to_keys_with_items
		// -------
		public bool ReadKeyLine( string key,int count, out string message )
		{
			message = "";
			for( ; ; )
			{
				// Blank lines and lines whose first field starts with ';' are skipped; any other
				// line ends the search and stays consumed.
				if ( !ReadNextLine() )
				{
					message = "Expecting key <" + key + ">";
					return false;
				}
				if ( Fields.FieldCount() <= 0 ) 
				{
					continue;
				}
				else if ( Fields.GetUnquotedField( 1 ) == key ) 
				{
					// The count includes the key. Example: key RATE with count 2 needs at least
					// "RATE,44100".
					if ( Fields.FieldCount() >= count ) 
					{
						return true;
					}
					else
					{
						message = "Bad number of items for key <" + key + ">, expected: " + count.ToString() + " items" ;
						return false;
					}
				}
				else if ( Fields.GetUnquotedField( 1 ).Trim().StartsWith( ";" ) ) 
				{
					continue;
				}
				message = "Expecting key <" + key + ">";
				return false;
			}
		}
		/// skip_input_lines
		private bool ReadNextLine()
		{
			if ( reader == null )
				return false;
			// Peek returns -1 at end of stream, so ParseLine never gets the null ReadLine would
			// give there.
			if ( reader.Peek() == -1 )
				return false;
			string line = reader.ReadLine();
			// The first line read is numbered 1.
			lineNumber++;
			// The record is reused, so Fields always shows the last line read.
			fields.ParseLine( line );
			return true;
		}
		/// access_to_token
		public CsvRecord Fields
		{
			get { return fields; }
		}
		public int LineNumber
		{
			get { return lineNumber; }
		}
		/// close
		public void Close()
		{
			reader.Close();
		}
		// --------
		// instance
		// --------
		private int				  lineNumber;
		private System.IO.StreamReader reader;
		private CsvRecord			  fields = new CsvRecord();
	}
}
