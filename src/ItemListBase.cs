/*
 * Abstract base that stores items in an untyped ArrayList. It exposes them through a typed indexer
 * for T and an IIndexedCollection indexer for IFilterSettings. CopyTo appends the value each
 * item's GetValue returns to another list.
 */
namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class ItemListBase - base class for vec_like object 
	/// -----------------------------------------------------------------------
	public abstract class ItemListBase<T> : IIndexedCollection where T : IFilterSettings
	{
		//------
		//cloop
		// -----
		protected void CopyTo( ItemListBase<T> target )
		{
			int i;
			// Each GetValue result is cast to T, and a result of another type throws
			// InvalidCastException; the target is not cleared first.
			for ( i = 0; i < items.Count; i++ )
				target.AddItem( (T)((IFilterSettings)items[ i ]).GetValue() );
		}
		// ------------------
		// cname2array_methods
		// -------------------
		public int AddItem( T item )
		{
			// ArrayList.Add returns the index at which the item was placed.
			return items.Add( item );
		}
		public void RemoveItemAt( int index )
		{
			// Later items move down one index.
			items.RemoveAt( index );
		}
		public int Count
		{
			get { return items.Count; }
		}
		protected System.Collections.ArrayList Items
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
				// This setter stores any IFilterSettings; the typed indexer then casts to T on
				// read and throws if the element is not one.
				items[ iIndex ] = value;
			}
		}
		// --------
		// instance
		// --------
		private System.Collections.ArrayList items = new System.Collections.ArrayList();
	}
}
