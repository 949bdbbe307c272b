/*
 * Scans a configuration text line by line for a line whose first field names an expected key.
 * Blank lines and lines whose first field starts with ';' are skipped. The first other line
 * decides the result: a matching key with enough fields, an item-count error, or an "expecting"
 * message.
 */
using System;
using System.IO;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class ConfigReader - ascii_dataset_with_sparsed_items_per_line_search
	/// -----------------------------------------------------------------------
	public class ConfigReader : LineReaderBase
	{
		// ---------
		// file_ctor
		// ---------
		public ConfigReader( string path )
		{
			// Open creates the reader and resets the line counter.
			Open( path );
		}
		// ----------
		// stream_ctor
		// ----------
		public ConfigReader( System.IO.StreamReader reader )
		{
			Reader = reader;
			// The caller's reader is read from its current position, while numbering restarts at
			// 0.
			SetLineNumber( 0 );
		}		
		// --------
		// instance
		// --------
		public int ExpectKeys( string[] keys,int[] counts,out string message)
		{
			message = "";
			// Returns the index of the matched key, or -1 with message set; message stays empty on
			// success.
			int k = -1;
			while ( ReadNextLine() )
			{
				if ( Fields.FieldCount() <= 0 )
					continue;
				int j = -1;
				for ( int i = 0; i < keys.Length; i++ )
				{
					if ( Fields.GetUnquotedField( 1 ) == keys[ i ] )
					{
						j = i;
						break;
					}
				}
				if ( j >= 0 )
				{
					// The count includes the key field itself. Example: keys {"A","B"} with counts
					// {2,3}: the line "B,1" matches index 1 but has only 2 fields, so the result
					// is -1 with the bad-number message.
					if ( Fields.FieldCount() >= counts[ j ] )
					{
						k = j;
						return k;
					}
					message = "Bad number of items for key <" + keys[ j ] + ">, expected: " + counts[ j ].ToString() + " items" ;
					return k;
				}
				else if ( Fields.GetUnquotedField( 1 ).Trim().StartsWith( ";" ) ) 
				{
					continue;
				}
				// Any other non-comment line ends the scan; that line has already been consumed.
				if ( keys.Length == 1 )
				{
					message = "Expecting key <" + keys[ 0 ] + ">";
				}
				else
				{
					message = "Expecting one of the following keys: ";
					for ( int i = 0; i < keys.Length; i++ )
					{
						message += "\n <" + keys[ i ] + ">";
					}
				}
				return k;
			}
			// Reached when input ends before any significant line.
			if ( keys.Length == 1 )
			{
				message = "Expecting key <" + keys[ 0 ] + ">";
			}
			else
			{
				message = "Expecting one of the following keys: ";
				for ( int i = 0; i < keys.Length; i++ )
				{
					message += "\n <" + keys[ i ] + ">";
				}
			}
			return k;
		}
		public bool ExpectKey( string key,int count,out string message )
		{
			// A single key can only match index 0, so success means a return of 0.
			return ExpectKeys( new string[] { key },new int[] { count },out message ) == 0;
		}
	}
}
