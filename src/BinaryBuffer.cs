/*
 * Wraps an in-memory stream as both a reader and a writer of binary values. Numbers pass through
 * BitConverter in the machine's byte order. Length-prefixed strings use a chosen encoding: ASCII
 * unless a constructor sets UTF-8 or another. Fixed-width text always uses ASCII. Reads and writes
 * share one current position and advance it, so a buffer can be filled, rewound with SetPosition
 * and read back, or loaded from an array with FromBytes. Position access also lets a writer such
 * as a length back-patcher overwrite bytes written earlier.
 */
using System.IO;
using System.Text;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class BinaryBuffer - byte_stream
	/// -----------------------------------------------------------------------
	public class BinaryBuffer : IDataReader, IDataWriter
	{
		// --------------
		// common methods
		// --------------
		public BinaryBuffer()
		{
		}
		/// <summary>
		/// Passing false keeps the ASCII encoding set by the field initializer.
		/// </summary>
		public BinaryBuffer( bool useUtf8 )
		{
			if ( useUtf8 )
				stringEncoding = new System.Text.UTF8Encoding();
		}
		public BinaryBuffer( System.Text.Encoding encoding )
		{
			// Rejecting null here keeps WriteString and ReadString from failing later on a missing
			// encoding.
			if ( encoding == null )
				throw new System.ArgumentNullException( "encoding" );
			stringEncoding = encoding;
		}
		// ---------------------
		// stream_specific_types
		// ---------------------
		public byte[] ToBytes()
		{
			// ToArray returns the whole stream content, whatever the current position is.
			return stream.ToArray();
		}
		public void FromBytes( byte[] data )
		{
			// Replaces the stream with one over the given array, starting at position 0; a stream
			// built this way cannot grow, so writes past the array's length fail.
			stream = new System.IO.MemoryStream( data );
		}
	
		public long GetPosition()
		{
			return stream.Position;
		}
		public void SetPosition( long position )
		{
			stream.Position = position;
		}
		// ------------------------
		// generic_output_functions
		// ------------------------
		public void WriteByte( byte value )
		{
			stream.WriteByte( value );
		}
		public void WriteInt16( short value )
		{
			// BitConverter uses the platform byte order; ReadInt16 reverses this with
			// BitConverter.ToInt16, so both ends must share that order.
			byte[] a = System.BitConverter.GetBytes( value );
			stream.Write( a, 0, a.Length );
		}
		public void WriteInt32( int value )
		{
			byte[] a = System.BitConverter.GetBytes( value );
			stream.Write( a, 0, a.Length );
		}
		public void WriteInt64( long value )
		{
			byte[] a = System.BitConverter.GetBytes( value );
			stream.Write( a, 0, a.Length );
		}
		public void WriteSingle( float value )
		{
			byte[] a = System.BitConverter.GetBytes( value );
			stream.Write( a, 0, a.Length );
		}
		public void WriteDouble( double value )
		{
			byte[] a = System.BitConverter.GetBytes( value );
			stream.Write( a, 0, a.Length );
		}
		/// strings are encoded buffers prefixed by their 16-bit byte length.
		public void WriteString( string value )
		{
			// The byte count, not the character count, goes into the prefix, which matters for
			// multi-byte encodings such as UTF-8.
			byte[] bytes = stringEncoding.GetBytes( value );
			// An encoded string over 32767 bytes gets the prefix -1 followed by its 32-bit length;
			// ReadString depends on this prefix.
			byte[] stringLength = System.BitConverter.GetBytes( (short)( bytes.Length <= short.MaxValue ? bytes.Length : -1 ) );
			stream.Write( stringLength, 0, stringLength.Length );
			if ( bytes.Length > short.MaxValue )
				WriteInt32( bytes.Length );
			stream.Write( bytes, 0, bytes.Length );
		}
		/// overloaded methods
		public void WriteText( string text )
		{
			// No length is written, so the reader must already know the size; ASCIIEncoding turns
			// non-ASCII characters into '?'.
			ASCIIEncoding a = new ASCIIEncoding();
			byte[] bytes = a.GetBytes( text );
			stream.Write( bytes, 0, bytes.Length );
		}
		public void WriteText( string text,int length )
		{
			// space-pad or trim to specified length
			if (text == null)
			{
				text = new string(' ',length);
			}
			else
			{
				// Example: "abc" with length 5 becomes "abc  ", and "abcdef" with length 4 becomes
				// "abcd"; ASCII gives one byte per character, so exactly length bytes are written.
				text = text.Length > length ? text.Substring( 0, length ) : text.PadRight( length );
			}
			ASCIIEncoding a = new ASCIIEncoding();
			byte[] bytes = a.GetBytes( text );
			stream.Write( bytes, 0, bytes.Length );
		}
		// -----------------------
		// generic_input functions
		// -----------------------
		public byte ReadByte()
		{
			// At end of stream ReadByte returns -1, which is no byte.
			int value = stream.ReadByte();
			if ( value < 0 )
				throw new EndOfStreamException();
			return (byte)value;
		}
		public byte[] ReadBytes( int count )
		{
			byte[] a = new byte[count];
			// Stream.Read can return fewer bytes near the end; the rest of the array stays zero
			// and no error is raised, which also holds for the fixed-size reads below.
			stream.Read( a, 0, count );
			return a;
		}
		public short ReadInt16()
		{
			byte[] a = new byte[2];
			stream.Read(a, 0, 2);
			return System.BitConverter.ToInt16(a, 0);
		}
		public short[] ReadInt16Array( int count )
		{
			short[] a = new short[count];
			// BinaryReader always reads little-endian and throws EndOfStreamException at the end,
			// unlike the BitConverter reads here; it is not disposed, so the shared stream stays
			// open.
			System.IO.BinaryReader br = new System.IO.BinaryReader( stream );
			for ( int i = 0; i < count; i++ )
				a[i] = br.ReadInt16();
			return a;
		}
		public int ReadInt32()
		{
			byte[] a = new byte[4];
			stream.Read( a, 0, 4 );
			return System.BitConverter.ToInt32( a, 0 );
		}
		public long ReadInt64()
		{
			byte[] a = new byte[8];
			stream.Read( a, 0, 8 );
			return System.BitConverter.ToInt64( a, 0 );
		}
		public float ReadSingle()
		{
			byte[] a = new byte[4];
			stream.Read( a, 0, 4 );
			return System.BitConverter.ToSingle( a, 0 );
		}
		public double ReadDouble()
		{
			byte[] a = new byte[8];
			stream.Read( a, 0, 8 );
			return System.BitConverter.ToDouble( a, 0 );
		}
		/// string_input
		public string ReadString()
		{
			// Reads the 16-bit byte length written by WriteString (-1: a 32-bit length follows) and
			// then that many bytes.
			int stringLength = ReadInt16();
			if ( stringLength == -1 )
				stringLength = ReadInt32();
			byte[] a = new byte[stringLength];
			stream.Read( a, 0, stringLength );
			return stringEncoding.GetString( a );
		}
		public string ReadStringOfLength( short length )
		{
			ASCIIEncoding decoder = new ASCIIEncoding();
			// Reads exactly length bytes as ASCII, matching what WriteText(text, length) writes.
			byte[] a = new byte[length];
			stream.Read( a, 0, length );
			return decoder.GetString( a );
		}
		// --------
		// instance
		// --------
		private System.Text.Encoding stringEncoding = new System.Text.ASCIIEncoding();
		/// <summary>
		/// Starts empty and growable; FromBytes replaces it.
		/// </summary>
		private System.IO.MemoryStream stream = new System.IO.MemoryStream();
	}
}
