/*
 * Declares the drawing, plotting, collection and binary I/O contracts the filter and atmosphere
 * types build on, with the enums that set drawing state. IPlotCanvas pairs a mapping between a
 * screen and a world rectangle with drawing calls in double coordinates. IGraphicsContext is a
 * lower-level surface driven by state-setting calls. IDataReader and IDataWriter give positioned
 * primitive reads and writes, so a serializer can note where a record starts and seek.
 */
using System;
using System.Drawing;

namespace Acoustics {
	public interface IDrawingVisitor {
		void Visit(Point3 point); }
	public interface IDataSink {
		void Receive(Vector3 vector); }
	public enum HorizontalAlignment {
		Left,
		Center,
		Right }
	public enum VerticalAlignment {
		Top,
		Middle,
		Bottom }
	/// <summary>
	/// A renderer draws through the canvas; the context type it also receives declares no members.
	/// </summary>
	public interface IPlotRenderer {
		void RenderPlot(IPlotCanvas canvas, IPlotContext context); }
	public interface IPlotCanvas {
		void SetMapping(RectF screen, RectF world);
		bool IsVisible { get; }
		bool IsEnabled { get; }
		void DrawPoint(ColorValue color, double x, double y);
		/// <summary>
		/// Most drawing calls come in a ColorValue form and a System.Drawing Pen form; circles take
		/// only a color and fills only a Brush.
		/// </summary>
		void DrawPoint(Pen pen, double x, double y);
		void DrawLine(ColorValue color, double x1, double y1, double x2, double y2);
		void DrawLine(Pen pen, double x1, double y1, double x2, double y2);
		void DrawCircle(ColorValue color, double x, double y, double radius);
		void DrawRectangle(ColorValue color, double x1, double y1, double x2, double y2);
		void DrawRectangle(Pen pen, double x1, double y1, double x2, double y2);
		void FillRectangle(Brush brush, double x, double y, double width, double height);
		void DrawLabel(ColorValue color, double x, double y, string text, Font font);
		void DrawLabel(ColorValue color, double x, double y, string text, Font font, HorizontalAlignment horizontal, VerticalAlignment vertical);
		void DrawLabel(Pen pen, double x, double y, string text, Font font, HorizontalAlignment horizontal, VerticalAlignment vertical);
		double MeasureTextHeight(string text, Font font);
		/// <summary>
		/// Text width and height are measured separately, each for a given font.
		/// </summary>
		double MeasureTextWidth(string text, Font font); }
	public interface IGraphFactory {
		BoundingBox CreateGraph(); }
	public interface IResampler {
		double[] Resample(double[] samples); }
	public interface IResponseCurve {
		double Evaluate(double frequency); }
	public interface ICoefficientSet {
		int Order { get; }
		double[] Nodes { get; }
		double[] Weights { get; } }
	public interface IGraphicsContext {
		void SetLineStyle(LineStyle style);
		void Flush();
		void SetColor(float red, float green, float blue);
		void SetVertex(double x, double y, double z);
		void SetFillColor(float red, float green, float blue);
		void SetColorArray(float[] color);
		void SetLineWidth(float width);
		IntPtr Handle { get; set; }
		void BeginPath();
		void EndPath();
		bool IsReady();
		void SetDrawMode(DrawMode mode);
		void Save();
		void SetClipRect(int x, int y, int width, int height);
		void SetTransform(double m11, double m12, double m21, double m22, double dx, double dy);
		void MultiplyTransform(double m11, double m12, double m21, double m22, double dx, double dy);
		void SetViewport(float x, float y, float width, float height);
		void Translate(double x, double y, double z);
		void SetScissor(float x, float y, float width, float height);
		void SetStyleFlags(StyleFlags flags);
		void SetAntialias(Antialiasing mode);
		int GetLayer(int index);
		void SetLayer(int index, LayerOrder order);
		void ClearLayers();
		void SetPrecision(int digits);
		void SetEncoding(TextEncoding encoding);
		void Begin();
		void End();
		void Commit();
		/// <summary>
		/// Returns its four results through ref parameters, which callers must assign before the
		/// call.
		/// </summary>
		void ReadStyle(ref string name, ref float first, ref float second, ref float third);
		void SetJoin(CapStyle style, CapPosition position);
		void SetFillRule(FillRule rule);
		void SetClipping(bool enabled);
		void SetOffset(int x, int y); }
	/// <summary>
	/// Values are explicit, so the stored numbers do not depend on member order.
	/// </summary>
	public enum LineStyle {
		Solid=0,
		Dash=1,
		Dot=2,
		DashDot=3,
		DashDotDot=4,
		LongDash=5,
		ShortDash=6,
		LongDashDot=7,
		ShortDashDot=8,
		Custom=9 }
	public enum DrawMode {
		None=0,
		DrawOutline=1,
		DrawFilled=2,
		DrawShaded=3 }
	public enum CapStyle {
		Butt=0,
		Round=1,
		Square=2,
		Triangle=3,
		Miter=4,
		Bevel=5,
		Rounded=6,
		Flat=7,
		Tapered=8,
		CustomCap=9 }
	public enum CapPosition {
		Start=0,
		Middle=1,
		End=2 }
	public enum FillRule {
		NonZero=0,
		EvenOdd=1 }
	/// <summary>
	/// Each member is a distinct power of two, so values combine with bitwise OR and are tested
	/// with AND.
	/// </summary>
	[Flags]
	public enum StyleFlags {
		Visible=1,
		Enabled=2,
		Bold=4,
		Italic=8,
		Underline=16,
		Strike=32,
		Shadow=64,
		Fill=128,
		Dashed=256,
		Hidden=512,
		Locked=1024,
		Selected=2048,
		Highlighted=4096,
		Disabled=8192,
		ReadOnly=16384,
		Hover=32768,
		Focus=65536,
		Pressed=131072,
		Ordered=262144,
		Reserved=524288,
		/// <summary>
		/// AllFlags is 2^20 - 1, the OR of all twenty members above.
		/// </summary>
		AllFlags=1048575 }
	public enum Antialiasing {
		Off=0,
		On=1 }
	public enum LayerOrder {
		Normal=0,
		Reversed=1 }
	public enum TextEncoding {
		Default=0 }
	public enum ReservedMode {
		First=0,
		Second=1 }
	public interface IValueSource {
		object GetValue(); }
	/// <summary>
	/// IFilterSettings bundles value retrieval with both serialization directions; IFilterState
	/// adds a label on top.
	/// </summary>
	public interface IFilterSettings: IValueSource, IDeserializer, ISerializer {}
	public interface IFilterState: IFilterSettings, IDisplayable {}
	/// <summary>
	/// Marker interfaces that declare no members.
	/// </summary>
	public interface IPlotContext {}
	public interface IVisible {}
	public interface IDisplayable {
		string Label { get; set; } }
	public interface IDeserializer {
		int Deserialize(IDataReader reader); }
	/// <summary>
	/// Hides the base indexer with one typed as IFilterState, so callers of this interface get the
	/// richer type. IndexerName gives both indexers the member name Entry.
	/// </summary>
	public interface INamedCollection: IIndexedCollection {
		int FindIndex(string name);
		[System.Runtime.CompilerServices.IndexerName("Entry")]
		new IFilterState this[int iIndex] { get; set; } }
	public interface IIndexedCollection {
		[System.Runtime.CompilerServices.IndexerName("Entry")]
		IFilterSettings this[int iIndex] { get; set; }
		void Reset(); }
	public interface ISerializer {
		void Serialize(IDataWriter writer); }
	/// <summary>
	/// GetPosition and SetPosition let a reader note where a record began and jump past its end, as
	/// ShapedFilterChannel.Deserialize does with its length prefix.
	/// </summary>
	public interface IDataReader {
		long GetPosition();
		void SetPosition(long position);
		byte ReadByte();
		byte[] ReadBytes(int count);
		short ReadInt16();
		short[] ReadInt16Array(int count);
		int ReadInt32();
		long ReadInt64();
		float ReadSingle();
		double ReadDouble();
		string ReadString();
		/// <summary>
		/// Takes a 16-bit length, unlike ReadBytes and ReadInt16Array, which take int counts.
		/// </summary>
		string ReadStringOfLength(short length); }
	public interface IDataWriter {
		long GetPosition();
		void SetPosition(long position);
		void WriteByte(byte value);
		void WriteInt16(short value);
		void WriteInt32(int value);
		void WriteInt64(long value);
		void WriteSingle(float value);
		void WriteDouble(double value);
		void WriteString(string value);
		void WriteText(string value);
		void WriteText(string value, int length); }
	public enum Priority {
		Low=0,
		Normal=1,
		High=2 }
}
