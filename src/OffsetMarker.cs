/*
 * Writes a 32-bit length field ahead of a block and fills it in once the block is done.
 * WritePlaceholder must come before the block's data and BackPatch after it, both on the same
 * writer.
 */
namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class OffsetMarker - chunk_helper
	/// -----------------------------------------------------------------------
	public class OffsetMarker
	{
		private long     startPosition;
		private IDataWriter writer;
		private OffsetMarker()
		{
		}
		public OffsetMarker( IDataWriter target )
		{
			writer = target;
		}
		public void WritePlaceholder()
		{
			startPosition = writer.GetPosition();
			// This value is only a placeholder that BackPatch overwrites.
			writer.WriteInt32( (int)startPosition );
		}
		public void BackPatch()
		{
			long endPosition = writer.GetPosition();
			writer.SetPosition( startPosition );
			// The length counts from the field's own start, so it includes its 4 bytes; example:
			// placeholder at 100 and end at 130 give 30.
			writer.WriteInt32( (int)( endPosition - startPosition ) );
			// Restoring the end position lets later writes continue after the block.
			writer.SetPosition( endPosition );
		}
	}
}
