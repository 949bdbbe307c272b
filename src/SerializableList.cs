/*
 * Serializes a list of T as one length-prefixed block. The block holds an Int32 total length that
 * counts itself, written through OffsetMarker, then two Int16 values, an Int32 item count and each
 * item's own data. Deserialize checks this header, creates each T, and lets it read itself. It
 * then jumps to the block's end, so trailing bytes are skipped. GetValue returns a new list filled
 * with each item's GetValue.
 */
using System;
using System.Collections;

namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class SerializableList - arraylist
	/// -----------------------------------------------------------------------
	public class SerializableList<T> : IValueSource, IDeserializer, IFilterSettings, IIndexedCollection, ISerializer
		where T : IFilterSettings, new()
	{
		// -----
		// cloop
		// -----
		protected SerializableList<T> CreateCopy() 
		{
			// The copy is always a plain SerializableList<T>, even when called on a subclass.
			SerializableList<T> l = new SerializableList<T>();
			CopyTo( l );
			return l;
		}
		protected void CopyTo( SerializableList<T> target )
		{
			int i;
			for ( i = 0; i < items.Count; i++ )
				target.AddItem( (T)((IFilterSettings)items[ i ]).GetValue() );
		}
		// -------------------------------------
		// IIndexedCollection-based_methods
		// -------------------------------------
		public int AddItem( T item )
		{
			return items.Add( item );
		}
		public void RemoveItemAt( int index )
		{
			items.RemoveAt( index );
		}
		public int Count
		{
			get { return items.Count; }
		}
		protected ArrayList Items
		{
			get { return items; }
			set { items = value; }
		}
		public void Reset()
		{
			items.Clear();
		}
		// ------------------
		// interface_methods
		// ------------------
		public T this[int iIndex]
		{
			get 
			{ 
				return (T)(items[ iIndex ]);
			}
			set 
			{ 
				items[ iIndex ] = value;
			}
		}
		IFilterSettings IIndexedCollection.this[int iIndex]
		{
			get 
			{ 
				return (IFilterSettings)(items[ iIndex ]);
			}
			set 
			{ 
				items[ iIndex ] = value;
			}
		}
		// --------
		// i_o_nest
		// --------
		public int Deserialize( IDataReader reader )
		{
			long k = reader.GetPosition();
			int length = reader.ReadInt32();
			// A non-positive length fails, leaving the position just after the length field.
			if ( length <= 0 )
				return -1;
			short s = reader.ReadInt16();
			if ( s != 0 )
				return -1;
			s = reader.ReadInt16();
			// A negative second Int16 skips the items and still returns 0, leaving the current
			// list unchanged.
			if ( s >= 0 )
			{
				int j = reader.ReadInt32();
				// Items are cleared only after the header passes; a later failure leaves the items
				// read so far.
				items.Clear();
				for ( int i = 0; i < j; i++ )
				{
					// Example: a header-only block has length 12 (4+2+2+4); if it claims one item,
					// the position is already 12, so this returns -1.
					if ( reader.GetPosition() >= k + length )
						return -1;
					AddItem( System.Activator.CreateInstance<T>() );
					if ( ((IFilterSettings)items[ i ]).Deserialize( reader ) != 0 )
						return -1;
					if ( reader.GetPosition() > k + length )
						return -1;
				}
			}
			// Jumping to the block's end skips any bytes the items did not read.
			reader.SetPosition( k + length );
			return 0;
		}
		public void Serialize( IDataWriter writer )
		{
			OffsetMarker h = new OffsetMarker( writer );
			h.WritePlaceholder();
			writer.WriteInt16( (short)0 );
			// The two zero Int16 values pass both header checks in Deserialize.
			writer.WriteInt16( (short)0 );
			writer.WriteInt32( items.Count );
			for ( int i = 0; i < items.Count; i++ )
				((IFilterSettings)items[ i ]).Serialize( writer );
			h.BackPatch();
		}
		// --------
		// instance
		// --------
		object IValueSource.GetValue()
		{
			return CreateCopy();
		}
		private ArrayList items = new ArrayList();
	}
}
