/*
 * Groups a list of filters with set-wide bypass, invert, reverse, level and offset settings, and
 * turns them into one response curve over a spectrum grid. Accepts tells whether the set leaves
 * the signal unchanged. CreateCurve uses it to return a flat curve in that case, a curve at
 * SilentLevel when reverse is on, and otherwise the grid minus every filter's curve with the set's
 * adjustments applied. The filter list's own record is nested inside this one, and version 1 adds
 * the reverse flag after it.
 */
using System;
using System.Collections.Generic;

namespace Acoustics
{
	public class UnityFilterSet : IValueSource, IDeserializer, IFilterSettings, ISerializer
	{
		public UnityFilterSet()
		{
			this.filters = new UnityFilterList();
		}

		public void CopyTo(UnityFilterSet target)
		{
			// The filter list is cloned, so the target gets its own list object and adding or
			// removing items in one set's list doesn't change the other's.
			target.Filters = this.filters.CloneList();
			target.Bypassed = this.bypassed;
			target.Inverted = this.inverted;
			target.Level = this.level;
			target.Offset = this.offset;
			target.Reverse = this.reverse;
		}

		public UnityFilterSet Clone()
		{
			UnityFilterSet copy = new UnityFilterSet();
			this.CopyTo(copy);
			return copy;
		}

		public UnityFilterList Filters
		{
			get
			{
				return this.filters;
			}
			set
			{
				this.filters = value;
			}
		}

		public void Reset()
		{
			// A new list replaces the old one instead of clearing it, so a list obtained earlier
			// through Filters keeps its items.
			this.filters = new UnityFilterList();
			this.bypassed = false;
			this.inverted = false;
			this.level = 0.0;
			this.offset = 0.0;
			this.reverse = false;
		}

		public bool Accepts(bool acceptBypassed)
		{
			// A bypassed set passes, whatever its filters are, when the caller counts bypassed as
			// passing.
			if (acceptBypassed && this.bypassed)
			{
				return true;
			}
			// Otherwise the set passes only with zero level and offset, no inversion or reverse,
			// and every filter passing; an empty list passes.
			if (this.level == 0.0 && this.offset == 0.0 && !this.inverted && !this.reverse)
			{
				for (int i = 0; i < this.filters.Count; i++)
				{
					if (!this.filters[i].IsPassing(acceptBypassed))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public SplineCurve CreateCurve(SpectrumGrid grid)
		{
			SplineCurve result = null;
			// Accepts(true) is used here, so a bypassed set yields the plain grid curve.
			if (this.Accepts(true))
			{
				result = new SplineCurve(grid.Clone());
			}
			else if (this.reverse)
			{
				// With reverse on, the curve is set to SilentLevel and the filters, offset and
				// level are not applied.
				result = new SplineCurve(grid.Clone());
				result.SetLevel(SilentLevel);
			}
			else
			{
				result = new SplineCurve(grid.Clone());
				for (int i = 0; i < this.filters.Count; i++)
				{
					// Each filter's curve is built on the original grid and subtracted from the
					// running result in list order.
					result.Subtract(this.filters[i].CreateCurve(grid));
				}
				if (this.inverted)
				{
					result.Refresh();
				}
				// The offset is added before the level is set, the same order that UnityFilterBase
				// uses.
				result.AddOffset(this.offset);
				result.SetLevel(this.level);
			}
			return result;
		}

		public bool Bypassed
		{
			get
			{
				return this.bypassed;
			}
			set
			{
				this.bypassed = value;
			}
		}

		public bool Inverted
		{
			get
			{
				return this.inverted;
			}
			set
			{
				this.inverted = value;
			}
		}

		public bool Reverse
		{
			get
			{
				return this.reverse;
			}
			set
			{
				this.reverse = value;
			}
		}

		public double Level
		{
			get
			{
				return this.level;
			}
			set
			{
				this.level = value;
			}
		}

		public double Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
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
				reader.ReadInt32();
				this.bypassed = (reader.ReadInt32() != 0);
				this.inverted = (reader.ReadInt32() != 0);
				this.level = reader.ReadDouble();
				this.offset = reader.ReadDouble();
				// A failed filter list skips to the end of this record and returns -1; the bypass,
				// invert, level and offset already read stay set.
				if (this.filters.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + (long)size);
					return -1;
				}
				// Version 0 records have no reverse flag, so reverse keeps whatever value it had
				// before the call.
				if (version >= 1)
				{
					this.reverse = (reader.ReadInt32() != 0);
				}
			}
			reader.SetPosition(start + (long)size);
			return 0;
		}

		public void Serialize(IDataWriter writer)
		{
			OffsetMarker marker = new OffsetMarker(writer);
			marker.WritePlaceholder();
			short tag = 0;
			writer.WriteInt16(tag);
			short version = 1;
			writer.WriteInt16(version);
			int reserved = 0;
			writer.WriteInt32(reserved);
			writer.WriteInt32(this.bypassed ? 1 : 0);
			writer.WriteInt32(this.inverted ? 1 : 0);
			writer.WriteDouble(this.level);
			writer.WriteDouble(this.offset);
			this.filters.Serialize(writer);
			// Reverse follows the nested filter record, which is where Deserialize reads it for
			// version 1 and later.
			writer.WriteInt32(this.reverse ? 1 : 0);
			marker.BackPatch();
		}

		object IValueSource.GetValue()
		{
			return this.Clone();
		}

		/// <summary>
		/// The level given to the whole curve when reverse is set.
		/// </summary>
		private const double SilentLevel = -200.0;

		private double level;

		private double offset;

		private bool bypassed;

		private bool inverted;

		private bool reverse;

		private UnityFilterList filters;
	}
}
