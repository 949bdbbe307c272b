/*
 * Base for line readers that owns the StreamReader, a line counter and one CsvRecord. That record
 * is refilled for every line. Subclasses supply the reader through Open, or through Reader
 * together with SetLineNumber.
 */
using System.IO;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class LineReaderBase - ascii_dataset_line_scan
	/// -----------------------------------------------------------------------
	public class LineReaderBase 
	{
		/// open_file
		public bool Open( string path )
		{
			System.IO.StreamReader previous = reader;
			// The new reader is created before the old one is closed, so a path that cannot be
			// opened throws and leaves the previous reader in place; success always returns true.
			reader = new System.IO.StreamReader( path );
			if ( previous != null )
				previous.Close();
			lineNumber = 0;
			return true;
		}
		/// checked_skip: checks for non empty lines
		public bool NextLine( out string message )
		{
			message = "";
			for ( ; ; )
			{
				// Lines with no fields, including whitespace-only ones, are skipped; only end of
				// input fails.
				if ( !ReadNextLine() )
				{
					message = "Could not move to next line!";
					return false;
				}
				if ( Fields.FieldCount() <= 0 )
					continue;
				return true;
			}
		}
		/// skip_input_lines
		protected bool ReadNextLine()
		{
			if ( reader == null )
				return false;
			// Peek returns -1 at end of stream, so ParseLine never gets null.
			if ( reader.Peek() == -1 )
				return false;
			string line = reader.ReadLine();
			lineNumber++;
			fields.ParseLine( line );
			return true;
		}
		/// accessors
		public CsvRecord Fields
		{
			get { return fields; }
		}
		public int LineNumber
		{
			get { return lineNumber; }
		}
		protected void SetLineNumber( int number )
		{
			lineNumber = number;
		}
		/// stream
		protected System.IO.StreamReader Reader
		{
			get { return reader; }
			// Setting this neither closes the previous reader nor resets the counter.
			set { reader = value; }
		}
		public void Close()
		{
			reader.Close();
		}
		// --------
		// instance
		// --------
		private int			  lineNumber;
		private System.IO.StreamReader reader;
		private readonly CsvRecord fields = new CsvRecord();
	}
}
