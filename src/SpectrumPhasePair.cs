using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * SpectrumPhasePair class
	 *
	 *******************************************************************************/
	public class SpectrumPhasePair : IValueSource, IDeserializer, ISerializer
	{
		public enum PhaseMode
		{
			Identity	= 0,
			Negated		= 1,
			Shifted		= 2
		}

		private PhaseMode			mode;
		private QuantizedBuffer		lower;
		private QuantizedBuffer		upper;

		/// <summary>
		/// Leaves every field null; only Duplicate uses it, and CopyTo fills the fields right
		/// after.
		/// </summary>
		private SpectrumPhasePair()
		{
		}
		public  SpectrumPhasePair(PhaseMode phaseMode, QuantizedBuffer.QuantizationSettings lowerSettings, QuantizedBuffer.QuantizationSettings upperSettings, int count)
		{
			Initialize(phaseMode, lowerSettings, upperSettings, count);
		}
		/// <summary>
		/// Both buffers get the same count, so their elements line up by index, but each has its
		/// own quantization settings.
		/// </summary>
		public void Initialize(PhaseMode phaseMode, QuantizedBuffer.QuantizationSettings lowerSettings, QuantizedBuffer.QuantizationSettings upperSettings, int count)
		{
			mode		= phaseMode;
			lower		= new QuantizedBuffer(lowerSettings, count);
			upper		= new QuantizedBuffer(upperSettings, count);
		}
		/// <summary>
		/// Gives the target its own duplicated buffers, so later edits to either pair leave the
		/// other alone.
		/// </summary>
		public void CopyTo(SpectrumPhasePair target)
		{
			target.Mode		= mode;
			target.Lower	= lower.Duplicate();
			target.Upper	= upper.Duplicate();
		}
		public SpectrumPhasePair Duplicate()
		{
			SpectrumPhasePair result = new SpectrumPhasePair();
			CopyTo(result);
			return result;
		}
		public PhaseMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}
		public QuantizedBuffer Lower
		{
			get
			{
				return lower;
			}
			set
			{
				lower = value;
			}
		}
		public QuantizedBuffer Upper
		{
			get
			{
				return upper;
			}
			set
			{
				upper = value;
			}
		}
		/// <summary>
		/// Identity and Negated both add pi to each upper value, while Shifted negates it and each
		/// lower value (real and imaginary part), so every mode inverts the polarity. Values
		/// go out as scaled doubles and come back through SetValues, so results beyond the buffer's
		/// range or step follow its quantization. Any other mode value writes the values back
		/// unchanged.
		/// </summary>
		public void ApplyPhase()
		{
			double[] values;
			upper.ToScaledArray(out values);
			switch (mode)
			{
				case PhaseMode.Identity:
				case PhaseMode.Negated:
					for (int i = 0; i < values.Length; i++)
						values[i]		+= Math.PI;
					break;
				case PhaseMode.Shifted:
					for (int i = 0; i < values.Length; i++)
						values[i]		= -values[i];
					lower.Scale(-1.0);
					break;
			}
			upper.SetValues(values);
		}
		/// <summary>
		/// Layout: an Int32 size written as a placeholder and back-patched, then Int16 version 0,
		/// Int16 revision 0, then lower, then upper. Deserialize reads the fields in this same
		/// order.
		/// </summary>
		public void Serialize(IDataWriter writer)
		{
			OffsetMarker marker = new OffsetMarker(writer);
			marker.WritePlaceholder();

			writer.WriteInt16(0);
			writer.WriteInt16(0);
			lower.Serialize(writer);
			upper.Serialize(writer);

			marker.BackPatch();
		}
		/// <summary>
		/// Returns 0 on success and -1 on failure. Except when the size is not positive, the reader
		/// always ends at start plus size, so a record that is rejected or only partly read still
		/// leaves the stream on the next record. A negative revision skips both buffers and still
		/// returns 0.
		/// </summary>
		public int Deserialize(IDataReader reader)
		{
			long start = reader.GetPosition();
			int size = reader.ReadInt32();
			if (size <= 0)
				return -1;

			short version = reader.ReadInt16();
			if (version != 0)
			{
				reader.SetPosition(start + size);
				return -1;
			}

			short revision = reader.ReadInt16();
			if (revision >= 0)
			{
				if (lower.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + size);
					return -1;
				}

				if (upper.Deserialize(reader) != 0)
				{
					reader.SetPosition(start + size);
					return -1;
				}
			}

			reader.SetPosition(start + size);

			return 0;
		}

		object IValueSource.GetValue()
		{
			return Duplicate();
		}
	}
}
