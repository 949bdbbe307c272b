/*
 * Keeps an ordered list of filters of mixed kinds and reads or writes it as one size-prefixed
 * record. Each item is stored as a kind code followed by that item's own record. The two static
 * maps translate between FilterKind and code in both directions, so they must list the same pairs.
 * Deserialize creates a fresh item of the matching class and then lets it read itself.
 */
using System;
using System.Collections.Generic;

namespace Acoustics
{
	public class UnityFilterList : ItemListBase<UnityFilterBase>, IValueSource, IDeserializer, IFilterSettings, ISerializer
	{
		public UnityFilterList CloneList()
		{
			UnityFilterList copy = new UnityFilterList();
			base.CopyTo(copy);
			return copy;
		}

		public int Deserialize(IDataReader reader)
		{
			long start = reader.GetPosition();
			int size = reader.ReadInt32();
			if (size <= 0)
			{
				return -1;
			}
			short tag = reader.ReadInt16();
			if (tag != 0)
			{
				return -1;
			}
			short version = reader.ReadInt16();
			if (version >= 0)
			{
				int count = reader.ReadInt32();
				// Items are cleared before reading, so a failure part-way leaves only the items
				// read so far; those early returns also skip the final seek, leaving the reader
				// inside the record.
				base.Items.Clear();
				int index = 0;
				while (index < count)
				{
					int key = reader.ReadInt32();
					// An unknown code fails at once with -1.
					if (!UnityFilterList.CodeToKind.ContainsKey(key))
					{
						return -1;
					}
					switch (UnityFilterList.CodeToKind[key])
					{
						case FilterKind.ThirdOctaveSpectrum:
						{
							base.AddItem(new GraphicFilter());
							break;
						}
						case FilterKind.IirFilter:
						{
							base.AddItem(new ShapedFilterChannel());
							break;
						}
						case FilterKind.FirFilter:
						{
							base.AddItem(new FilterWrapper());
							break;
						}
					}
					// The newly added item sits at index, because the list was cleared and exactly
					// one item is added per pass.
					if (((IFilterSettings)base.Items[index]).Deserialize(reader) != 0)
					{
						return -1;
					}
					index++;
				}
			}
			reader.SetPosition(start + (long)size);
			return 0;
		}

		public void Serialize(IDataWriter writer)
		{
			OffsetMarker marker = new OffsetMarker(writer);
			marker.WritePlaceholder();
			writer.WriteInt16(0);
			writer.WriteInt16(0);
			// The count comes before the items so Deserialize knows how many code-and-record pairs
			// follow.
			writer.WriteInt32(base.Items.Count);
			for (int i = 0; i < base.Items.Count; i++)
			{
				FilterKind kind = ((UnityFilterBase)base.Items[i]).Kind;
				if (!UnityFilterList.KindToCode.ContainsKey(kind))
				{
					// A kind without a code throws instead of writing a record that Deserialize
					// would reject.
					throw new ArgumentOutOfRangeException();
				}
				int value = UnityFilterList.KindToCode[kind];
				writer.WriteInt32(value);
				((IFilterSettings)base.Items[i]).Serialize(writer);
			}
			marker.BackPatch();
		}

		object IValueSource.GetValue()
		{
			// Hands out the copy made by CloneList, not this list.
			return this.CloneList();
		}

		private static readonly Dictionary<FilterKind, int> KindToCode = new Dictionary<FilterKind, int>
		{
			{
				FilterKind.ThirdOctaveSpectrum,
				0
			},
			{
				FilterKind.IirFilter,
				1
			},
			{
				FilterKind.FirFilter,
				2
			}
		};

		private static readonly Dictionary<int, FilterKind> CodeToKind = new Dictionary<int, FilterKind>
		{
			{
				0,
				FilterKind.ThirdOctaveSpectrum
			},
			{
				1,
				FilterKind.IirFilter
			},
			{
				2,
				FilterKind.FirFilter
			}
		};
	}
}
