/*
 * Holds a SourceKind and a QuantizedBuffer of values, and reads and writes them as a
 * length-prefixed record: a length slot patched after writing, an Int16 version, an Int16 flags
 * word, then the buffer's own payload. Deserialize returns 0 on success and -1 on any rejected
 * record. GetValue hands out a Duplicate rather than this instance.
 */
namespace Acoustics
{
    public class PageMeter : IValueSource, IDeserializer, ISerializer
    {
        /// <summary>
        /// Leaves values null, and Duplicate relies on CopyTo to set both fields.
        /// </summary>
        PageMeter() { }

        public PageMeter(PageMeter.SourceKind kind, QuantizedBuffer.QuantizationSettings settings, int count) { Initialize(kind, settings, count); }

        public void Initialize(PageMeter.SourceKind kind, QuantizedBuffer.QuantizationSettings settings, int count) { source = kind; values = new QuantizedBuffer(settings, count); }

        /// <summary>
        /// Values is duplicated, so the target does not share the buffer. Source is copied as a
        /// value.
        /// </summary>
        public void CopyTo(PageMeter target) { target.Source = source; target.Values = values.Duplicate(); }
        public PageMeter Duplicate() { PageMeter z = new PageMeter(); CopyTo(z); return z; }

        public PageMeter.SourceKind Source { get { return source; } set { source = value; } } PageMeter.SourceKind source;
        public QuantizedBuffer Values { get { return values; } set { values = value; } } QuantizedBuffer values;

        public enum SourceKind { Off, On }

        public void Serialize(IDataWriter writer)
        {
            OffsetMarker marker = new OffsetMarker(writer);
            marker.WritePlaceholder();
            // Version, then flags. Both are written as 0, which is the only version Deserialize
            // accepts, and it keeps the payload read.
            writer.WriteInt16(0);
            writer.WriteInt16(0);
            values.Serialize(writer);
            marker.BackPatch();
        }

        public int Deserialize(IDataReader reader)
        {
            long start = reader.GetPosition();
            int length = reader.ReadInt32();
            // A non-positive length returns without seeking, which leaves the reader just past the
            // length field.
            if (length <= 0) { return -1; }
            short version = reader.ReadInt16();
            if (version != 0) { reader.SetPosition(start + length); return -1; }
            short flags = reader.ReadInt16();
            // A negative flags value skips the values payload entirely. On every path the reader
            // ends at start + length.
            if (flags >= 0 && values.Deserialize(reader) != 0) { reader.SetPosition(start + length); return -1; }
            reader.SetPosition(start + length);
            return 0;
        }

        object IValueSource.GetValue() { return Duplicate(); }
    }
}
