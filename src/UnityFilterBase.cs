/*
 * Holds the state that filters share: name, label, bypass and invert flags, a level and an offset.
 * Subclasses supply the kind, the curve and the public serialization. The protected helpers copy
 * this state to another filter, apply offset and level to a curve, give the shared part of an
 * IsPassing answer, and read or write the shared record. ReadFields and WriteFields must keep the
 * same field order.
 */
namespace Acoustics
{
	public abstract class UnityFilterBase : IValueSource, IDisplayable, IDeserializer, IFilterState, IFilterSettings, ISerializer
	{
		public abstract SplineCurve CreateCurve(SpectrumGrid grid);

		public abstract bool IsPassing(bool acceptBypassed);

		public abstract FilterKind Kind { get; }

		public abstract int Deserialize(IDataReader reader);

		public abstract void Serialize(IDataWriter writer);

		public abstract object GetValue();

		protected UnityFilterBase()
		{
		}

		protected UnityFilterBase CopyStateTo(UnityFilterBase target)
		{
			// Copies through the properties, including the private Inverted, and returns target so
			// the call can be used as an expression.
			target.Name = this.name;
			target.Label = this.label;
			target.Bypassed = this.bypassed;
			target.Inverted = this.inverted;
			target.Offset = this.offset;
			target.Level = this.level;
			return target;
		}

		protected SplineCurve CreateCurveFromSource(SpectrumGrid source)
		{
			// The curve gets a clone of the grid rather than the grid passed in; the offset is
			// added before the level is set.
			SplineCurve curve = new SplineCurve(source.Clone());
			curve.AddOffset(this.offset);
			curve.SetLevel(this.level);
			return curve;
		}

		/// <summary>
		/// Accepted means a bypassed filter counts as passing; Rejected means offset, level or
		/// inversion changes the signal; Undecided leaves the answer to the caller's own settings.
		/// </summary>
		protected UnityFilterBase.IsUnityFilterBaseReturn Classify(bool acceptBypassed)
		{
			if (acceptBypassed)
			{
				if (this.bypassed)
				{
					return UnityFilterBase.IsUnityFilterBaseReturn.Accepted;
				}
			}
			if (this.offset != 0.0 || this.level != 0.0 || this.inverted)
			{
				return UnityFilterBase.IsUnityFilterBaseReturn.Rejected;
			}
			return UnityFilterBase.IsUnityFilterBaseReturn.Undecided;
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

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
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

		private bool Inverted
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

		protected int ReadFields(IDataReader reader)
		{
			long start = reader.GetPosition();
			int size = reader.ReadInt32();
			// A record starts with its total byte size, a zero tag and a version; a non-positive
			// size or any other tag fails with -1 before any field changes.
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
				// This Int32 is the reserved slot that WriteFields writes as 0, read and
				// discarded.
				reader.ReadInt32();
				this.bypassed = (reader.ReadInt32() != 0);
				this.inverted = (reader.ReadInt32() != 0);
				this.level = reader.ReadDouble();
				this.offset = reader.ReadDouble();
				this.name = reader.ReadString();
				this.label = reader.ReadString();
			}
			// Seeking to start plus size skips any bytes this version didn't read, and it also
			// applies when a negative version skips all fields.
			reader.SetPosition(start + (long)size);
			return 0;
		}

		protected void WriteFields(IDataWriter writer)
		{
			// The marker reserves room for the size before the fields, and BackPatch fills it in
			// afterwards, giving ReadFields the size it seeks by.
			OffsetMarker marker = new OffsetMarker(writer);
			marker.WritePlaceholder();
			short tag = 0;
			writer.WriteInt16(tag);
			short version = 0;
			writer.WriteInt16(version);
			int reserved = 0;
			writer.WriteInt32(reserved);
			writer.WriteInt32(this.bypassed ? 1 : 0);
			writer.WriteInt32(this.inverted ? 1 : 0);
			writer.WriteDouble(this.level);
			writer.WriteDouble(this.offset);
			writer.WriteString(this.name);
			writer.WriteString(this.label);
			marker.BackPatch();
		}

		public string Label
		{
			get
			{
				return this.label;
			}
			set
			{
				this.label = value;
			}
		}

		private string name = "";

		private string label = "";

		private bool bypassed;

		private bool inverted;

		private double level;

		private double offset;

		protected enum IsUnityFilterBaseReturn
		{
			Accepted,
			Rejected,
			Undecided
		}
	}
}
