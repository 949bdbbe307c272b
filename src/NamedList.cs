/*
 * Extends SerializableList with lookup by label, comparing each item's IDisplayable.Label with the
 * exact string; the first match wins. New names are made unique by raising a trailing number until
 * no item uses the result.
 */
namespace Acoustics
{
	/// -----------------------------------------------------------------------
	/// class NamedList - control_vec_with_named_object
	/// -----------------------------------------------------------------------
	public class NamedList<T>
		: Acoustics.SerializableList<T>, IValueSource, IDeserializer, INamedCollection, IFilterSettings, IIndexedCollection, ISerializer 
		where T : IFilterState, new()
	{
		// ------------------
		// interface_methods
		// ------------------
		IFilterState INamedCollection.this[int iIndex]
		{
			get 
			{ 
				// Throws InvalidCastException if the element does not implement IFilterState.
				return (IFilterState)(Items[ iIndex ]);
			}
			set 
			{ 
				Items[ iIndex ] = value;
			}
		}
		public T FindByName( string name )
		{
			int j = FindIndex( name );
			if ( j < 0 )
				return default(T);
			return (T)(Items[ j ]);
		}
		// ----------------
		// name_table_based
		// ----------------
		public int FindIndex( string name )
		{
			int i;
			for ( i = 0; i < Items.Count; i++ )
				if ( ((IDisplayable)Items[ i ]).Label == name )
					return i;
			return -1;
		}
		// ---------------
		// name_generation
		// ---------------
		public string MakeUniqueName( string name )
		{
			string baseName;
			long number;
			CsvText.SplitNumericSuffix( name, out baseName, out number );
			// Starts one above the given number, so the input itself is never returned. Example:
			// with "Band1" and "Band2" in the list, "Band1" tries "Band2", which is taken, and
			// then returns "Band3"; "Gain" tries "Gain1" first.
			for ( number++; number < long.MaxValue; number++ )
			{
				string candidate = baseName + number.ToString();
				if ( FindIndex( candidate ) < 0 )
					return candidate;
			}
			return ""; // never_come_here
		}
		/// determine_name_type
		public Priority GetNameStatus( string name )
		{
			// Empty name gives High, an unused name Low, and a name already in the list Normal.
			if ( name == "" )
				return Priority.High;
			if ( FindIndex( name ) < 0 )
				return Priority.Low;
			return Priority.Normal;
		}
	}
}
