/*
 * Draws color-scale plots onto either of two canvases. ChartScene stores a screen rectangle and a
 * world rectangle, calls SetMapping on the canvas, and then hands that canvas to each
 * IPlotRenderer in turn. AxisRenderer is one such element: it turns a ColorRamp into a banded bar
 * with value labels. GdiRenderer converts world coordinates to pixels through its two RangeMapper
 * objects before each Graphics call. GlRenderer passes world coordinates straight to its graphics
 * context and uses its mappers only to size and offset text. ColorValue carries colors as 0..1
 * components between these pieces, and RectF holds areas as origin plus size.
 */
using System;
using System.Drawing;

namespace Acoustics
{
	// Colors in 3D and utility to allow for an eventual transparency
	public struct ColorValue
	{
		#region Private Data
		/// <summary>
		/// The only state. Every property reads or replaces this System.Drawing color, so the
		/// channels are stored as bytes from 0 to 255.
		/// </summary>
		private Color color;
		#endregion

		#region Constructors
		public ColorValue(int argb) { this.color = Color.FromArgb(argb); }
		/// <summary>
		/// Components are expected in 0..1. Each is multiplied by 255 and truncated, so 0.5 becomes
		/// 127, and Color.FromArgb throws ArgumentException for any result outside 0..255, such as
		/// an input of 1.1. Alpha is fixed at fully opaque.
		/// </summary>
		public ColorValue(double red, double green, double blue) { this.color = Color.FromArgb(255, (int)(red*255.0), (int)(green*255.0), (int)(blue*255.0)); } 
		/// <summary>
		/// Uses the same scaling as the three-component form, but alpha is scaled the same way
		/// instead of fixed at 255.
		/// </summary>
		public ColorValue(double alpha, double red, double green, double blue) { this.color = Color.FromArgb((int)(alpha*255.0), (int)(red*255.0), (int)(green*255.0), (int)(blue*255.0)); }
		public ColorValue(Color color) { this.color = color; }
		#endregion
		#region Properties
		public int ArgbValue { get { return this.color.ToArgb(); } set { this.color = Color.FromArgb(value); } }
		public Color Color { get { return this.color; } set { this.color = value; } }
		/// <summary>
		/// The read-only channels divide the byte by 255, so a red of 0.5 passed in is stored as
		/// 127 and reads back as about 0.498.
		/// </summary>
		public double Red { get { return this.color.R/255.0; } }
		public double Green { get { return this.color.G/255.0; } }
		public double Blue { get { return this.color.B/255.0; } }
		public double Alpha { get { return this.color.A/255.0; } }
		/// <summary>
		/// Returns a new three-element array on every call and drops alpha. This is the form the GL
		/// canvas passes to SetColorArray.
		/// </summary>
		public float[] RgbArray { get { return new float[] { this.color.R/255f, this.color.G/255f, this.color.B/255f }; } }
		#endregion
	}
	// Color map that converts a numerical value to a color
	public class ColorRamp
	{
		#region Private Data
		private string	title = "";
		private string	subtitle = "";
		/// <summary>
		/// ToColor stretches this range over the full ramp. The parameterless constructor leaves
		/// both bounds at zero, so they need setting before any conversion.
		/// </summary>
		private double	minimum;
		private double	maximum;
		/// <summary>
		/// ToColor does not use these. AxisRenderer reads them as the value span that the legend
		/// bar and its labels cover, in the same units as Minimum and Maximum.
		/// </summary>
		private double	startHue;
		private double	endHue;
		#endregion

		#region Constructors
		public ColorRamp() : base() { }
		public ColorRamp(string title, string subtitle, double minimum, double maximum) : base() { this.title = title; this.subtitle = subtitle; this.maximum = maximum; this.minimum = minimum; }
		#endregion
		#region Properties
		public string Title { get { return this.title; } set { this.title = value; } }
		public string Subtitle { get { return this.subtitle; } set { this.subtitle = value; } }
		public double Minimum { get { return this.minimum; } set { this.minimum = value; } }
		public double Maximum { get { return this.maximum; } set { this.maximum = value; } }
		public double StartHue { get { return this.startHue; } set { this.startHue = value; } }
		public double EndHue { get { return this.endHue; } set { this.endHue = value; } }
		#endregion
		#region Conversions
		/// <summary>
		/// Scales the value into 0..1 against Minimum and Maximum and clamps it. It then splits
		/// that range into four equal segments with a fraction inside each: black to blue, blue to
		/// green, green to red, then red to white. Example: minimum 0, maximum 100 and value 60
		/// give 0.6, which is segment 2 with a fraction of about 0.4, so red 0.4, green 0.6, blue
		/// 0.
		/// </summary>
		public ColorValue ToColor(double value)
		{
			value = (value - this.minimum)/(this.maximum - this.minimum);
			if (value < 0)
				value = 0;
			if (value > 1)
				value = 1;
			// Only a normalized value of exactly 1, meaning at or above Maximum, gives segment 4.
			// That case falls to the default branch as white, the same color segment 3 ends on, so
			// the ramp stays continuous.
			int segment = (int)(value*4);
			value = value*4 - segment;
			double red = 0.0;
			double green = 0.0;
			double blue = 0.0;
			switch (segment)
			{
			case 0:
				blue = value;
				break;
			case 1:
				green = value;
				blue = 1 - value;
				break;
			case 2:
				red = value;
				green = 1 - value;
				break;
			// Red stays full while green and blue rise together, fading from red toward white.
			case 3:
				red = 1.0;
				green = value;
				blue = value;
				break;
			default:
				red = 1.0;
				green = 1.0;
				blue = 1.0;
				break;
			}
			return new ColorValue(red, green, blue);
		}
		#endregion
	}
	// A legend showing the matching between values and colors for axes
	public class AxisRenderer : IPlotRenderer
	{
		#region Private Data
		private ColorRamp	colorRamp;		// Color map
		private Font	font;		// Font 
		private RectF	area;		// Area where the legend should be drawn
		private double	barWidth;
		#endregion

		#region Initialization
		private AxisRenderer() : base() { }
		public AxisRenderer(ColorRamp colorRamp, Font font, RectF area, double barWidth) : base() { this.colorRamp = colorRamp; this.font = font; this.area = area; this.barWidth = barWidth; }
		#endregion
		#region Properties
		private Font LabelFont { get { return this.font; } set { this.font = value; } }
		#endregion
		#region Manipulation
		/// <summary>
		/// Draws in a fixed order: the outline, the colored bands, the outline again so the black
		/// frame sits over the band edges, then title, subtitle and value labels. Sizes come from
		/// canvas.MeasureTextHeight, which returns world units, so the layout follows whatever
		/// mapping the scene set before rendering.
		/// </summary>
		public void RenderPlot(IPlotCanvas canvas, IPlotContext context)
		{
			// Area where we should draw the coloured area
			double left = this.area.Left;
			// Starting the bar half a text height in and making it two text heights shorter than
			// the area leaves margin inside the area for the text.
			double top = this.area.Top + 0.5*canvas.MeasureTextHeight("Att", this.font);
			double width = this.barWidth;
			double height = this.area.Height - 2*canvas.MeasureTextHeight("Att", this.font);

			// Outline
			RectF bar = new RectF(left, top, width, height);
			// The GDI and GL canvases both draw DrawRectangle as a rectangle outline, so this call
			// frames the bar.
			canvas.DrawRectangle(new ColorValue(Color.Black), bar.Left, bar.Top, bar.Right, bar.Bottom);
			// Colors drawn in a series of banded rectangles
			int bandCount = (int)(bar.Height + 1.0);
			// There is one band per unit of bar height, plus one, so a height of 100 gives 101
			// bands. Band i takes the ramp color at the fraction i/(bandCount-1) of the way from
			// StartHue to EndHue.
			for (int i = 0; i < bandCount; i++)
			{
				ColorValue color = this.colorRamp.ToColor(this.colorRamp.StartHue + (double)i/((double)bandCount - 1.0)*(this.colorRamp.EndHue - this.colorRamp.StartHue));
				// Each band spans half a step on either side of its own position, so neighbors
				// meet without gaps. The first and last bands extend half a step past the bar, and
				// the second outline redraws the frame over them. With 101 bands over a height of
				// 100, band 0 covers Top-0.5 to Top+0.5.
				double bandTop = ((double)i - 0.5)/(double)(bandCount - 1)*bar.Height + bar.Top;
				double bandBottom = ((double)i + 0.5)/(double)(bandCount - 1)*bar.Height + bar.Top;
				canvas.DrawRectangle(color, bar.Left, bandTop, bar.Right, bandBottom);
			}
			canvas.DrawRectangle(new ColorValue(Color.Black), bar.Left, bar.Top, bar.Right, bar.Bottom);
			// Legend values and labels
			ColorValue textColor = new ColorValue(Color.Black);
			// The title is anchored at the area's left edge and Bottom. The subtitle is offset
			// from it by the measured title height, and both are top-aligned.
			canvas.DrawLabel(textColor, this.area.Left, this.area.Bottom, this.colorRamp.Title, this.font, HorizontalAlignment.Left, VerticalAlignment.Top);
			canvas.DrawLabel(textColor, this.area.Left, this.area.Bottom - canvas.MeasureTextHeight(this.colorRamp.Title, this.font), this.colorRamp.Subtitle, this.font, HorizontalAlignment.Left, VerticalAlignment.Top);
			// Value labels along the map
			int labelCount = 9;
			// Nine labels divide the bar into eight equal steps. Label i sits at i/8 of the height
			// and shows StartHue plus i/8 of the span, centered vertically on its position. With
			// StartHue 0 and EndHue 80 they read 0, 10, 20 and so on up to 80.
			for (int i = 0; i < labelCount; i++)
			{
				double labelY = (double)i/(double)(labelCount - 1)*bar.Height + bar.Top;
				double value = this.colorRamp.StartHue + (double)i/(double)(labelCount - 1)*(this.colorRamp.EndHue - this.colorRamp.StartHue);
				// The labels start at the bar's right edge, area.Left + barWidth. The leading space
				// separates the text from that edge.
				canvas.DrawLabel(textColor, this.area.Left + this.barWidth, labelY, " " + value.ToString(), this.font, HorizontalAlignment.Left, VerticalAlignment.Middle);
			}
		}
		#endregion
	}
	// Area used in most viewport objects
	public struct RectF
	{
		#region Private Data
		/// <summary>
		/// The rectangle is stored as origin plus size, and Right and Bottom are computed. Setting
		/// Left or Top therefore moves the rectangle without changing its size, and a negative
		/// width or height puts Right or Bottom on the near side of the origin.
		/// </summary>
		private double left;
		private double top;
		private double width;
		private double height;
		#endregion

		#region Constructors
		public RectF(double left, double top, double width, double height)
		{
			this.left = left;
			this.top = top;
			this.width = width;
			this.height = height;
		}
		#endregion
		#region Utilities
		public double Left { get { return this.left; } set { this.left = value; } }
		public double Right { get { return this.left + this.width; } }
		public double Top { get { return this.top; } set { this.top = value; } }
		public double Bottom { get { return this.top + this.height; } }
		public double Width { get { return this.width; } set { this.width = value; } }
		public double Height { get { return this.height; } set { this.height = value; } }
		#endregion
	}
	// Screen interface based on a graphics context
	public class GlRenderer : IPlotCanvas
	{
		#region Private Data
		/// <summary>
		/// All vertices, colors and styles go to this context. The mappers below serve only the
		/// text methods.
		/// </summary>
		private IGraphicsContext	context;
		/// <summary>
		/// SetMapping configures these, and DrawLabel and the measure methods use them to turn
		/// pixel sizes from TextGeometry into world-unit offsets. SetMapping therefore has to run
		/// before any label is drawn or measured.
		/// </summary>
		private RangeMapper	xMapper = new RangeMapper();
		private RangeMapper	yMapper = new RangeMapper();
		#endregion

		#region Constructors
		public GlRenderer() : base() { }
		public GlRenderer(IGraphicsContext context) : base() { this.context = context; }
		#endregion
		#region Internal Utilities
		// Set up projection and clipping
		private void SetupView(RectF screen, RectF world)
		{
			// Order matters. The draw mode is set before each Save, the world transform is applied
			// after the first Save, and the clip rectangle after the second. The transform takes
			// the world rectangle's edges with a depth range of -1 to 1, and the drawing methods
			// pass world coordinates straight to SetVertex.
			this.context.SetDrawMode(DrawMode.DrawShaded);
			this.context.Save();
			this.context.SetTransform(world.Left, world.Right, world.Top, world.Bottom, -1.0, 1.0);
			this.context.SetDrawMode(DrawMode.DrawOutline);
			this.context.Save();
			// The clip rectangle is in screen units, and each value is truncated toward zero by
			// the int casts, so 10.9 becomes 10.
			this.context.SetClipRect((int)screen.Left, (int)screen.Top, (int)screen.Width, (int)screen.Height);
		}
		#endregion
		#region Specialized Rendering Operations
		// Map the world area onto the screen area
		public void SetMapping(RectF screen, RectF world)
		{
			// Both text mappers are configured from the same rectangles that SetupView gives to
			// the context, so label offsets use the same scale as the drawing.
			this.xMapper.Configure(world.Left, world.Width, screen.Left, screen.Width);
			this.yMapper.Configure(world.Top, world.Height, screen.Top, screen.Height);
			this.SetupView(screen, world);
		}
		#endregion
		// Global information about possibilities
		public bool IsVisible { get { return false; } }
		public bool IsEnabled { get { return false; } }
		// Rendering operations
		public void DrawLine(ColorValue color, double x1, double y1, double x2, double y2)
		{
			// Each draw method sets style and color before its vertices and ends with Flush, so no
			// call depends on state left by the previous one. Colors go in as RgbArray, which
			// drops alpha.
			this.context.SetLineStyle(LineStyle.Dash);
			this.context.SetColorArray(color.RgbArray);
			this.context.SetVertex(x1, y1, 0.0);
			this.context.SetVertex(x2, y2, 0.0);
			this.context.Flush();
		}
		public void DrawLine(Pen pen, double x1, double y1, double x2, double y2)
		{
			this.DrawLine(new ColorValue(pen.Color), x1, y1, x2, y2);
		}
		public void DrawPoint(ColorValue color, double x, double y)
		{
			this.context.SetLineStyle(LineStyle.Solid);
			this.context.SetColorArray(color.RgbArray);
			this.context.SetVertex(x, y, 0.0);
			this.context.Flush();
		}
		public void DrawPoint(Pen pen, double x, double y) { this.DrawPoint(new ColorValue(pen.Color), x, y); }
		public void DrawCircle(ColorValue color, double x, double y, double radius)
		{
			this.context.SetLineStyle(LineStyle.Solid);
			this.context.SetColorArray(color.RgbArray);
			this.context.SetVertex(x, y, 0.0);
			this.context.Flush();
		}
		public void DrawRectangle(ColorValue color, double x1, double y1, double x2, double y2)
		{
			this.context.SetLineStyle(LineStyle.Dot);
			this.context.SetColorArray(color.RgbArray);
			// The corners go in the order (x1,y1), (x1,y2), (x2,y2), (x2,y1), tracing the four
			// edges in turn.
			this.context.SetVertex(x1, y1, 0.0);
			this.context.SetVertex(x1, y2, 0.0);
			this.context.SetVertex(x2, y2, 0.0);
			this.context.SetVertex(x2, y1, 0.0);
			this.context.Flush();
		}
		public void DrawRectangle(Pen pen, double x1, double y1, double x2, double y2)
		{
			this.DrawRectangle(new ColorValue(pen.Color), x1, y1, x2, y2);
		}
		public void FillRectangle(Brush brush, double x1, double y1, double x2, double y2)
		{
			this.DrawRectangle(new ColorValue(Color.Black), x1, y1, x2, y2);
		}
		public void DrawLabel(ColorValue color, double x, double y, string text, Font font)
		{
			this.DrawLabel(color, x, y, text, font, HorizontalAlignment.Left, VerticalAlignment.Top);
		}
		public void DrawLabel(ColorValue color, double x, double y, string text, Font font, HorizontalAlignment horizontal, VerticalAlignment vertical)
		{
			// TextGeometry measures the alignment offsets in pixels. The mapper's ScaleBack turns
			// them into world units, and they are subtracted from x and y, so Center moves the
			// anchor back by half the text width. Left, Top and any other enum value leave the
			// offset at zero.
			double offsetX = 0.0;
			switch (horizontal)
			{
			case HorizontalAlignment.Left:
				offsetX = 0.0;
				break;
			case HorizontalAlignment.Center:
				offsetX = 0.5*TextGeometry.MeasureTextWidth(text, font);
				break;
			case HorizontalAlignment.Right:
				offsetX = TextGeometry.MeasureTextWidth(text, font);
				break;
			}
			double offsetY = 0.0;
			switch (vertical)
			{
			case VerticalAlignment.Top:
				offsetY = 0.0;
				break;
			case VerticalAlignment.Middle:
				offsetY = 0.5*TextGeometry.MeasureTextHeight(text, font);
				break;
			case VerticalAlignment.Bottom:
				offsetY = TextGeometry.MeasureTextHeight(text, font);
				break;
			}
			this.context.SetColorArray(color.RgbArray);
			float px = (float)(x - this.xMapper.ScaleBack(offsetX));
			float py = (float)(y - this.yMapper.ScaleBack(offsetY));
			float pz = 0f;
			// The font is selected into the context handle before the text is passed on, so the
			// text uses this font. Then the previous object is selected back and the font handle,
			// made anew by each ToHfont call, is deleted.
			IntPtr hfont = font.ToHfont();
			IntPtr previous = GdiNative.SelectObject(this.context.Handle, hfont);
			this.context.ReadStyle(ref text, ref px, ref py, ref pz);
			GdiNative.SelectObject(this.context.Handle, previous);
			GdiNative.DeleteObject(hfont);
		}
		public void DrawLabel(Pen pen, double x, double y, string text, Font font, HorizontalAlignment horizontal, VerticalAlignment vertical)
		{
			this.DrawLabel(new ColorValue(pen.Color), x, y, text, font, horizontal, vertical);
		}
		// String utilities
		public double MeasureTextHeight(string text, Font font) { return this.yMapper.ScaleBack(TextGeometry.MeasureTextHeight(text, font)); }
		/// <summary>
		/// Both measurements return world units through the mappers, so they depend on SetMapping.
		/// The GDI canvas negates its height, and this one does not.
		/// </summary>
		public double MeasureTextWidth(string text, Font font) { return this.xMapper.ScaleBack(TextGeometry.MeasureTextWidth(text, font)); }
	}
	// Screen interface based on GDI
	public class GdiRenderer : IPlotCanvas
	{
		#region Private Data
		/// <summary>
		/// Every call ends here. Each method first converts world positions to pixels with Map and
		/// world lengths with ScaleForward.
		/// </summary>
		private Graphics graphics;
		private RangeMapper xTransform = new RangeMapper();
		private RangeMapper yTransform = new RangeMapper();
		#endregion

		#region Constructors
		public GdiRenderer() : base() { }
		/// <summary>
		/// The constructor keeps the two mappers it is given in place of the ones made by the field
		/// initializers. SetMapping later reconfigures whichever mapper objects are held.
		/// </summary>
		public GdiRenderer(Graphics graphics, RangeMapper xTransform, RangeMapper yTransform) : base() { this.xTransform = xTransform; this.yTransform = yTransform; this.graphics = graphics; }
		#endregion
		#region Properties and Streaming
		public RangeMapper XTransform { get { return this.xTransform; } set { this.xTransform = value; } }
		public RangeMapper YTransform { get { return this.yTransform; } set { this.yTransform = value; } }
		public Graphics Graphics { get { return this.graphics; } set { this.graphics = value; } }
		#endregion
		#region Core Rendering Operations
		// Map the world area onto the screen area
		public void SetMapping(RectF screen, RectF world)
		{
			// Only the mappers are configured. Unlike the GL canvas, nothing is set on the
			// Graphics, because every call maps its own coordinates.
			this.xTransform.Configure(world.Left, world.Width, screen.Left, screen.Width);
			this.yTransform.Configure(world.Top, world.Height, screen.Top, screen.Height);
		}
		#endregion
		// Global information about possibilities
		public bool IsVisible { get { return true; } }
		public bool IsEnabled { get { return true; } }
		// Rendering operations
		public void DrawPoint(ColorValue color, double x, double y) { using (Pen pen = new Pen(color.Color)) this.DrawPoint(pen, x, y); }
		public void DrawPoint(Pen pen, double x, double y)
		{
			// A point is drawn as a 2 by 2 pixel square outline around the mapped position, so its
			// size does not change with the mapping.
			this.graphics.DrawRectangle(pen, (float)this.xTransform.Map(x) - 1f, (float)this.yTransform.Map(y) - 1f, 2f, 2f);
		}
		public void DrawLine(ColorValue color, double x1, double y1, double x2, double y2) { using (Pen pen = new Pen(color.Color)) this.DrawLine(pen, x1, y1, x2, y2); }
		public void DrawLine(Pen pen, double x1, double y1, double x2, double y2)
		{
			this.graphics.DrawLine(pen, (float)this.xTransform.Map(x1), (float)this.yTransform.Map(y1), (float)this.xTransform.Map(x2), (float)this.yTransform.Map(y2));
		}
		public void DrawCircle(ColorValue color, double x, double y, double radius)
		{
			Pen pen = new Pen(color.Color);
			// The radius is in pixels. It is subtracted after the center is mapped, so circles
			// keep their size when the world scale changes.
			this.graphics.DrawEllipse(pen, (float)(this.xTransform.Map(x) - radius), (float)(this.yTransform.Map(y) - radius), (float)(2.0*radius), (float)(2.0*radius));
			pen.Dispose();
		}
		public void DrawRectangle(ColorValue color, double x1, double y1, double x2, double y2) { using (Pen pen = new Pen(color.Color)) this.DrawRectangle(pen, x1, y1, x2, y2); }
		public void DrawRectangle(Pen pen, double x1, double y1, double x2, double y2)
		{
			// The top-left corner comes from x1 and y2, and the height from ScaleForward(y1 - y2).
			// The y2 argument therefore fixes the corner's vertical position, and y1 only sets the
			// size.
			this.graphics.DrawRectangle(pen, (float)this.xTransform.Map(x1), (float)this.yTransform.Map(y2), (float)this.xTransform.ScaleForward(x2 - x1), (float)this.yTransform.ScaleForward(y1 - y2));
		}
		public void FillRectangle(Brush brush, double x1, double y1, double x2, double y2) { this.graphics.FillRectangle(brush, (float)this.xTransform.Map(x1), (float)this.yTransform.Map(y2), (float)this.xTransform.ScaleForward(x2 - x1), (float)this.yTransform.ScaleForward(y1 - y2)); }
		public void DrawLabel(ColorValue color, double x, double y, string text, Font font) { this.DrawLabel(color, x, y, text, font, HorizontalAlignment.Left, VerticalAlignment.Top); }
		/// <summary>
		/// The Pen is created only so that the Pen overload can pass its Brush to DrawString.
		/// </summary>
		public void DrawLabel(ColorValue color, double x, double y, string text, Font font, HorizontalAlignment horizontal, VerticalAlignment vertical) { using (Pen pen = new Pen(color.Color)) this.DrawLabel(pen, x, y, text, font, horizontal, vertical); }
		public void DrawLabel(Pen pen, double x, double y, string text, Font font, HorizontalAlignment horizontal, VerticalAlignment vertical)
		{
			// The size is measured once in pixels, and the offsets are subtracted after mapping,
			// so they stay in pixels. The GL canvas converts them to world units first instead.
			// Example: a 40-pixel-wide label with Center alignment starts 20 pixels left of the
			// mapped x.
			double offsetX = 0.0;
			double offsetY = 0.0;
			SizeF size = TextGeometry.MeasureTextSize(text, font);
			switch (horizontal)
			{
			case HorizontalAlignment.Left:
				offsetX = 0.0;
				break;
			case HorizontalAlignment.Center:
				offsetX = 0.5*size.Width;
				break;
			case HorizontalAlignment.Right:
				offsetX = size.Width;
				break;
			}
			switch (vertical)
			{
			case VerticalAlignment.Top:
				offsetY = 0.0;
				break;
			case VerticalAlignment.Middle:
				offsetY = 0.5*size.Height;
				break;
			case VerticalAlignment.Bottom:
				offsetY = size.Height;
				break;
			}
			this.graphics.DrawString(text, font, pen.Brush, (float)(this.xTransform.Map(x) - offsetX), (float)(this.yTransform.Map(y) - offsetY));
		}
		// String utilities
		public double MeasureTextHeight(string text, Font font) { return -this.yTransform.ScaleBack(TextGeometry.MeasureTextHeight(text, font)); }
		/// <summary>
		/// The height is negated and the width is not, so callers get a height whose sign differs
		/// from the GL canvas's result.
		/// </summary>
		public double MeasureTextWidth(string text, Font font) { return this.xTransform.ScaleBack(TextGeometry.MeasureTextWidth(text, font)); }
	}
	// Screen interface used by viewports
	public class ChartScene : IPlotContext
	{
		#region Private Data
		/// <summary>
		/// Elements are drawn in array order, so later ones paint over earlier ones. Null entries
		/// are skipped, and a null array draws nothing.
		/// </summary>
		private IPlotRenderer[]	elements;	// Drawable list to render
		private	RectF	screenArea;
		private	RectF	worldArea;
		#endregion

		#region Manipulation
		/// <summary>
		/// Only stores the rectangles. They reach the canvas when Render calls SetMapping.
		/// </summary>
		public void SetBounds(RectF screen, RectF world) { this.screenArea = screen; this.worldArea = world; }
		public void PrepareRender(IPlotCanvas canvas) { }
		public void SetElements(IPlotRenderer[] elements) { this.elements = elements; }
		private void RenderElements(IPlotCanvas canvas)
		{
			if (this.elements != null)
			{
				for (int i = 0; i < this.elements.Length; i++)
				{
					IPlotRenderer element = this.elements[i];
					if (element != null)
						this.elements[i].RenderPlot(canvas, this);
				}
			}
		}
		public void Decorate(IPlotCanvas canvas)	{ }
		/// <summary>
		/// SetMapping runs before any element because text measurement on both canvases goes
		/// through the mappers it configures. Render does not call PrepareRender or Decorate, and
		/// both are empty.
		/// </summary>
		public void Render(IPlotCanvas canvas)
		{
			canvas.SetMapping(this.screenArea, this.worldArea);
			this.RenderElements(canvas);
		}
		#endregion
	}
}
