/*
 * Draws chart shapes through ChartScene and GdiRenderer into a white 200-pixel bitmap and checks
 * for ink near chosen world points, before and after shapes are turned with Receive and moved with
 * Visit. A Windows Forms case paints the same scene on a shown NoBackgroundPanel. The OpenGL cases
 * run GlRenderer and GlCommands against the recording binding and compare the call log, read
 * through reflection, with the exact expected sequence. Several cases also reach non-public
 * members, the Values property and the gl field, by reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Acoustics.Tests
{
    public class DrawingTests
    {
        // 200 x 200 pixels show world x and y in -4..4, y upwards: pixel = ((x + 4) * 25, (4 - y) * 25).
        const int Size = 200;
        static readonly RectF Screen = new RectF(0, 0, Size, Size);
        /// <summary>
        /// A negative height flips the vertical axis: the world rectangle's top is at 4 and its
        /// bottom at -4, so positive values point up on screen.
        /// </summary>
        static readonly RectF World = new RectF(-4, 4, 8, -8);

        static Bitmap Render(params IPlotRenderer[] elements) => Render(World, elements);

        static Bitmap Render(RectF world, params IPlotRenderer[] elements)
        {
            // Every render gets a fresh white bitmap, so nothing from an earlier drawing of the
            // same shape can remain.
            Bitmap bitmap = new Bitmap(Size, Size);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                ChartScene scene = new ChartScene();
                scene.SetBounds(Screen, world);
                scene.SetElements(elements);
                scene.Render(new GdiRenderer(g, new RangeMapper(), new RangeMapper()));
            }
            return bitmap;
        }

        // Shapes draw their x and z components, so (x, z) is the world point here.
        static Color? Near(Bitmap b, double x, double z, Func<Color, bool> match)
        {
            // The pixel test searches a 5 x 5 neighbourhood to absorb rounding and antialiasing.
            // World x = 2, z = 0 maps to pixel (150, 100).
            int px = (int)Math.Round((x + 4) * 25), py = (int)Math.Round((4 - z) * 25);
            for (int dx = -2; dx <= 2; dx++)
                for (int dy = -2; dy <= 2; dy++)
                {
                    int u = px + dx, v = py + dy;
                    if (u < 0 || v < 0 || u >= b.Width || v >= b.Height) continue;
                    Color c = b.GetPixel(u, v);
                    if (match(c)) return c;
                }
            return null;
        }

        /// <summary>
        /// White sums to 765, so any pixel with channels summing below 600 counts as ink.
        /// </summary>
        static bool Inked(Bitmap b, double x, double z) => Near(b, x, z, c => c.R + c.G + c.B < 600) != null;
        /// <summary>
        /// Each channel must lie within 40 of the wanted colour.
        /// </summary>
        static bool Pure(Bitmap b, double x, double z, Color want) =>
            Near(b, x, z, c => Math.Abs(c.R - want.R) < 40 && Math.Abs(c.G - want.G) < 40 && Math.Abs(c.B - want.B) < 40) != null;

        [Fact]
        public void LineSegmentIsDrawnTurnedAndMoved()
        {
            LineSegment line = new LineSegment(new Point3(-3, 0, 0), new Point3(3, 0, 0));
            Bitmap b = Render(line);
            Assert.True(Inked(b, 2, 0));
            Assert.False(Inked(b, 0, 2));
            // A quarter turn by the third angle turns x into -z: the line stands upright.
            line.Receive(new Vector3(0, 0, Math.PI / 2));
            line.Visit(new Point3(1, 0, 0));
            b = Render(line);
            Assert.True(Inked(b, 1, 2));
            Assert.True(Inked(b, 1, -2));
            Assert.False(Inked(b, 2, 0));
            // The old horizontal position and the centre must both be empty, which proves the
            // first pose is not drawn as well.
            Assert.False(Inked(b, 0, 0));
        }

        [Fact]
        public void PolygonOutlineDrawsPolarCurveOfItsValues()
        {
            // Values sit at 0, 90, 180, 270 degrees from +z towards +x: (0,3), (3,0), (0,-2), (-3,0).
            PolygonOutline curve = new PolygonOutline(4);
            curve.SetValue(0, 3);
            curve.SetValue(1, 3);
            curve.SetValue(2, 2);
            curve.SetValue(3, 3);
            Bitmap b = Render(curve);
            // (1.5, 1.5) is the midpoint of the edge from (0, 3) to (3, 0), and (1.5, -1) the
            // midpoint of the edge from (3, 0) to (0, -2).
            Assert.True(Inked(b, 1.5, 1.5));
            Assert.True(Inked(b, 1.5, -1));
            Assert.False(Inked(b, 0, 0));
            Assert.False(Inked(b, 1.5, -1.5));
            // A new value array is drawn in place of the old one: a square through (0, 1), (1, 0), (0, -1), (-1, 0).
            SetValues(curve, new double[] { 1, 1, 1, 1 });
            b = Render(curve);
            Assert.True(Inked(b, 0.5, 0.5));
            Assert.False(Inked(b, 1.5, 1.5));
        }

        [Fact]
        public void DataSeriesReceiveTurnsItsPoints()
        {
            // A single spoke from the centre to (0, 3); a quarter turn lays it on +x.
            PolygonOutline curve = new PolygonOutline(4);
            curve.SetValue(0, 3);
            Assert.True(Inked(Render(curve), 0, 2));
            // Only the single spoke is checked to move from +z to +x, in the same sense as the
            // line test.
            curve.Receive(new Vector3(0, 0, Math.PI / 2));
            Bitmap b = Render(curve);
            Assert.True(Inked(b, 2, 0));
            Assert.False(Inked(b, 0, 2));
        }

        [Fact]
        public void DataSeriesMinimumAndMaximum()
        {
            PolygonOutline series = new PolygonOutline(3);
            series.SetValue(0, 3);
            series.SetValue(1, -1);
            series.SetValue(2, 7);
            Assert.Equal(-1, series.Minimum());
            Assert.Equal(7, series.Maximum());
        }

        [Fact]
        public void ContourLinesDrawCircleWithRays()
        {
            // Rays from the centre to 0, 120 and 240 degrees (and 360 again).
            ContourLines circle = new ContourLines(3, 16, 4, true);
            Bitmap b = Render(circle);
            Assert.True(Inked(b, 0, 3));
            Assert.True(Inked(b, -3, 0));
            Assert.True(Inked(b, 1.5, 0));
            // Here angles run from +x towards +z. The 0 ray passes (1.5, 0) and the 120 ray passes
            // (-0.75, 1.3), that is 1.5 times (cos 120, sin 120).
            Assert.True(Inked(b, -0.75, 1.3));
            // (0, 1.5) lies inside the circle between rays, so it must stay empty.
            Assert.False(Inked(b, 0, 1.5));
        }

        [Fact]
        public void ContourArcIsOpenWithTicksAndTurns()
        {
            // Upper half circle (z >= 0) with ticks at both ends; the chord is not drawn.
            ContourLines arc = new ContourLines(3, 8, true, 0, Math.PI, 2);
            Bitmap b = Render(arc);
            Assert.True(Inked(b, 0, 3));
            // The tick at the arc's end stands a little outside the radius, at 3.1.
            Assert.True(Inked(b, 3.1, 0));
            Assert.False(Inked(b, 0, 0));
            Assert.False(Inked(b, 0, -3));
            // A quarter turn maps (x, z) to (z, -x): the arc moves to the x >= 0 side, then shifts up by 1.
            arc.Receive(new Vector3(0, 0, Math.PI / 2));
            arc.Visit(new Point3(0, 0, 1));
            b = Render(arc);
            // The arc's top point (0, 3) turns to (3, 0) and then rises to (3, 1).
            Assert.True(Inked(b, 3, 1));
            Assert.False(Inked(b, 0, 3));
            Assert.False(Inked(b, -3, 1));
        }

        [Fact]
        public void GridLinesDrawBalloonMesh()
        {
            // Radius 3 everywhere: both poles project to the centre, the equator ring to a square
            // through (3,0), (0,3), (-3,0), (0,-3); the meridians are spokes.
            GridLines mesh = new GridLines(4, 3);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 3; j++)
                    mesh.SetValue(i, j, 3);
            Bitmap b = Render(mesh);
            Assert.True(Inked(b, 1.5, 1.5));
            Assert.True(Inked(b, -1.5, -1.5));
            Assert.True(Inked(b, 0, 2));
            Assert.True(Inked(b, -2, 0));
            Assert.True(Inked(b, 1.5, 0));
            Assert.False(Inked(b, 1, -0.8));
            // An eighth turn about y: the ring becomes an upright square (sides at 2.12), the spokes diagonals.
            mesh.Receive(new Vector3(0, 0, Math.PI / 4));
            b = Render(mesh);
            // 3 * cos 45 is about 2.12, where the turned ring's upright side now stands.
            Assert.True(Inked(b, 2.12, 1));
            Assert.True(Inked(b, 1, 1));
            Assert.False(Inked(b, 1.5, 0));
            // A new value array, radius 1 on a 6 x 3 grid, is drawn in place of the old one.
            double[,] values = new double[6, 3];
            for (int i = 0; i < 18; i++) values[i / 3, i % 3] = 1;
            SetValues(mesh, values);
            b = Render(mesh);
            // (0.5, 0.87) is at distance 1 from the centre, which only the new radius-1 values can
            // reach.
            Assert.True(Inked(b, 0.5, 0.87));
            Assert.False(Inked(b, 2.12, 1));
        }

        /// <summary>
        /// GetProperty looks up a non-public instance property named Values. If there is no such
        /// property it returns null and the call below throws.
        /// </summary>
        static void SetValues(object shape, object values) =>
            shape.GetType().GetProperty("Values", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shape, values);

        [Fact]
        public void ColoredBoxDrawsAxisTriadAndTurns()
        {
            ColoredBox axes = new ColoredBox();
            Bitmap b = Render(axes);
            // The default triad draws x in red and z in blue, each reaching at least 0.6 from the
            // origin.
            Assert.True(Pure(b, 0.6, 0, Color.Red));
            Assert.True(Pure(b, 0, 0.6, Color.Blue));
            // After a quarter turn x points to -z and z to +x.
            axes.Receive(new Vector3(0, 0, Math.PI / 2));
            b = Render(axes);
            Assert.True(Pure(b, 0, -0.6, Color.Red));
            Assert.True(Pure(b, 0.6, 0, Color.Blue));
            // After the turn nothing is left on +z, so the old blue axis is not drawn any more.
            Assert.False(Inked(b, 0, 0.6));
        }

        [Fact]
        public void CubeWireframeDrawsSquareTurnedAndMoved()
        {
            CubeWireframe cube = new CubeWireframe(2, 2, 2);
            Bitmap b = Render(cube);
            // A 2 x 2 x 2 cube seen along y draws the square from -1 to 1. (1, 0.5) is on its
            // right edge, (-0.5, -1) on its bottom edge, and the centre stays empty.
            Assert.True(Inked(b, 1, 0.5));
            Assert.True(Inked(b, -0.5, -1));
            Assert.False(Inked(b, 0, 0));
            // An eighth turn stands the square on a corner (at distance sqrt 2), then it moves right by 1.
            cube.Receive(new Vector3(0, 0, Math.PI / 4));
            cube.Visit(new Point3(1, 0, 0));
            b = Render(cube);
            // The diamond's right corner sits sqrt 2, about 1.414, from its centre, which is now
            // at x = 1.
            Assert.True(Inked(b, 1 + Math.Sqrt(2), 0));
            // (1.7, 0.7) is halfway along the edge from the right corner (2.41, 0) to the top
            // corner (1, 1.41).
            Assert.True(Inked(b, 1.7, 0.7));
            Assert.False(Inked(b, 2, 1));
        }

        [Fact]
        public void AxisRendererDrawsColourBarOfItsRamp()
        {
            ColorRamp ramp = new ColorRamp("Level", "dB", 0, 100);
            ramp.StartHue = 0;
            ramp.EndHue = 100;
            // The middle of the 0..100 value range is expected to give pure green with these hues.
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), ramp.ToColor(50).ArgbValue);
            using (Font font = new Font(FontFamily.GenericSansSerif, 8))
            {
                // One world unit per pixel, y upwards. The bar (x 10..40) runs from black at its
                // bottom over blue, teal and green to red and white at its top.
                RectF area = new RectF(10, 20, 30, 160);
                // This world rectangle maps one unit to one pixel with y upwards, so world y
                // becomes pixel row 200 - y.
                Bitmap b = Render(new RectF(0, Size, Size, -Size), new AxisRenderer(ramp, font, area, 30));
                double h = TextGeometry.MeasureTextHeight("Att", font);
                // The test takes the colour strip to begin half a text height above area.Top and
                // to span the area's height minus two text heights.
                double bottom = area.Top + 0.5 * h, height = area.Height - 2 * h;
                // Column 18 lies inside the bar. The fraction f runs from the strip's bottom (0)
                // to its top (1).
                Func<double, Color> at = f => b.GetPixel(18, (int)Math.Round(Size - (bottom + f * height)));
                AssertColor(Color.FromArgb(0, 0, 102), at(0.1));
                AssertColor(Color.FromArgb(0, 128, 128), at(0.375));
                AssertColor(Color.FromArgb(0, 255, 0), at(0.5));
                AssertColor(Color.FromArgb(255, 153, 153), at(0.9));
                // The bar's left column at x = 10 must be exactly black at mid height.
                Assert.Equal(Color.Black.ToArgb(), b.GetPixel(10, 100).ToArgb());
                // The value label "50" stands beside the bar, not on it.
                int row = (int)Math.Round(Size - (bottom + 0.5 * height));
                Func<int, int, bool> ink = (x0, x1) =>
                {
                    for (int x = x0; x < x1; x++)
                        for (int y = row - 4; y <= row + 4; y++)
                            if (b.GetPixel(x, y).GetBrightness() < 0.3) return true;
                    return false;
                };
                // No dark pixel may appear on the bar's right part, columns 31 to 39, near the row
                // of value 50, while columns 48 to 56 must carry the label's ink.
                Assert.False(ink(31, 40));
                Assert.True(ink(48, 57));
            }
        }

        static void AssertColor(Color want, Color got)
        {
            // Each channel may differ by less than 12. The failure message shows both colours.
            Assert.True(Math.Abs(want.R - got.R) < 12 && Math.Abs(want.G - got.G) < 12 && Math.Abs(want.B - got.B) < 12, want + " != " + got);
        }

        [Fact]
        public void TextGeometryMeasuresTextAndBuildsPolyline()
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 12))
            using (Bitmap bitmap = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                SizeF size = g.MeasureString("Level 42", font);
                // The sizes must equal the rounded-up MeasureString results of a Graphics made
                // from a bitmap.
                Assert.Equal((int)Math.Ceiling(size.Width), TextGeometry.MeasureTextWidth("Level 42", font));
                Assert.Equal((int)Math.Ceiling(size.Height), TextGeometry.MeasureTextHeight("Level 42", font));
                Assert.Equal(new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height)), TextGeometry.MeasureTextSize("Level 42", font));
                Assert.True(TextGeometry.MeasureTextWidth("WWWW", font) > TextGeometry.MeasureTextWidth("W", font));
            }
            PointF[] points = { new PointF(1, 2), new PointF(5, 2), new PointF(5, 9) };
            using (System.Drawing.Drawing2D.GraphicsPath path = TextGeometry.CreatePolyline(points))
            {
                Assert.Equal(points[0], path.PathPoints[0]);
                Assert.Equal(points[2], path.PathPoints[path.PointCount - 1]);
                Assert.Equal(new RectangleF(1, 2, 4, 7), path.GetBounds());
            }
            // A single point makes no line, and the path comes back empty.
            Assert.Equal(0, TextGeometry.CreatePolyline(new[] { new PointF(3, 3) }).PointCount);
        }

        // ---- Windows Forms ----

        [Fact]
        public void NoBackgroundPanelPaintsSceneOnShownForm()
        {
            int paints = 0;
            LineSegment line = new LineSegment(new Point3(-3, 0, 0), new Point3(3, 0, 0));
            using (Form form = new Form())
            using (NoBackgroundPanel panel = new NoBackgroundPanel())
            {
                form.ClientSize = new Size(Size, Size);
                panel.Dock = DockStyle.Fill;
                // The red back colour is a marker: if the panel painted its background, red would
                // show in the bitmap below.
                panel.BackColor = Color.Red;
                panel.Paint += (s, e) =>
                {
                    paints++;
                    ChartScene scene = new ChartScene();
                    scene.SetBounds(new RectF(0, 0, panel.ClientSize.Width, panel.ClientSize.Height), World);
                    scene.SetElements(new IPlotRenderer[] { line });
                    scene.Render(new GdiRenderer(e.Graphics, new RangeMapper(), new RangeMapper()));
                };
                form.Controls.Add(panel);
                form.Show();
                // DoEvents processes the pending show messages, and Refresh then forces a
                // synchronous repaint, so the paint count is above zero by the time it is
                // asserted.
                Application.DoEvents();
                panel.Refresh();
                Assert.True(form.Visible);
                Assert.True(paints > 0);
                // Drawn into a blue bitmap: the line lands where the scene maps it, and the red
                // background is never painted, so the rest stays blue.
                using (Bitmap b = new Bitmap(Size, Size))
                {
                    using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Blue);
                    panel.DrawToBitmap(b, new Rectangle(0, 0, Size, Size));
                    Assert.True(Pure(b, 2, 0, Color.Black));
                    // Pixel (50, 50) is world (-2, 2), away from the line, and must keep the blue
                    // it was cleared to.
                    Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(50, 50).ToArgb());
                }
                form.Close();
            }
        }

        // ---- OpenGL through the binding stand-in ----

        static List<string> Calls(GlCommands commands)
        {
            // Reads the non-public gl field of GlCommands and casts it to GlBindings, whose Calls
            // list is then compared with the expected call sequence.
            FieldInfo field = typeof(GlCommands).GetField("gl", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((GlBindings)field.GetValue(commands)).Calls;
        }

        [Fact]
        public void GlRendererSendsViewAndShapeCommands()
        {
            GlCommands gl = new GlCommands();
            GlRenderer renderer = new GlRenderer(gl);
            ChartScene scene = new ChartScene();
            scene.SetBounds(Screen, World);
            scene.SetElements(new IPlotRenderer[] { new LineSegment(new Point3(-3, 0, 1), new Point3(3, 0, 2)) });
            scene.Render(renderer);
            // The line's points (-3, 0, 1) and (3, 0, 2) reach GL as (x, z, 0), the same x and z
            // view as the bitmap tests, and so does this point.
            renderer.DrawPoint(new ColorValue(Color.Red), 1.5, -2);
            Assert.Equal(new[] {
                // projection, identity, ortho (left, right, top, bottom, near, far), modelview, identity, viewport
                "goqw(5889)", "goqu()", "goqj(-4,4,4,-4,-1,1)", "goqw(5888)", "goqu()", "goqk(0,0,200,200)",
                // a line: begin GL_LINES, colour (red first), two vertices, end
                "goqq(1)", "goqn(0)", "goqo(-3,1,0)", "goqo(3,2,0)", "goqo()",
                // a point: begin GL_POINTS, colour, one vertex, end
                "goqq(0)", "goqn(1)", "goqo(1.5,-2,0)", "goqo()" }, Calls(gl));
            // IsReady runs only after the call list was compared, so anything it records cannot
            // disturb that check. It is false here because the binding's handshake call returns 0.
            Assert.False(gl.IsReady());
        }

        [Fact]
        public void GlRendererDrawsRectangleOutlineAsLineLoop()
        {
            GlCommands gl = new GlCommands();
            new GlRenderer(gl).DrawRectangle(new ColorValue(Color.Blue), 1, 2, 3, 4);
            // The four arguments are two opposite corners, (1, 2) and (3, 4), not a size. The loop
            // mode closes the outline from four vertices.
            Assert.Equal(new[] { "goqq(2)", "goqn(0)", "goqo(1,2,0)", "goqo(1,4,0)", "goqo(3,4,0)", "goqo(3,2,0)", "goqo()" }, Calls(gl));
        }

        [Fact]
        public void GlRendererLabelSelectsFontAndPlacesText()
        {
            GlCommands gl = new GlCommands();
            GlRenderer renderer = new GlRenderer(gl);
            renderer.SetMapping(Screen, World);
            using (Font font = new Font(FontFamily.GenericSansSerif, 10))
            {
                // SelectObject returns the object it replaces. Getting 7 back below shows that
                // DrawLabel selected again whatever it found in place.
                IntPtr before = GdiNative.SelectObject(gl.Handle, (IntPtr)7);
                renderer.DrawLabel(new ColorValue(Color.Black), 1, 2, "Text", font, HorizontalAlignment.Right, VerticalAlignment.Bottom);
                // The label selects the object it found back once the text is out.
                Assert.Equal((IntPtr)7, GdiNative.SelectObject(gl.Handle, before));
                // The text's pixel size is taken back to world units (25 px per unit, y downwards).
                float x = (float)(1 - TextGeometry.MeasureTextWidth("Text", font) / 25.0);
                // With right alignment the text starts its width to the left of x, and with bottom
                // alignment its height is added to y, both divided by 25 pixels per unit.
                float y = (float)(2 + TextGeometry.MeasureTextHeight("Text", font) / 25.0);
                List<string> calls = Calls(gl);
                Assert.Equal("goqn(0)", calls[calls.Count - 2]);
                Assert.Equal(FormattableString.Invariant($"goqi(Text,{x},{y},0)"), calls[calls.Count - 1]);
            }
        }

        [Theory]
        [InlineData(LineStyle.Solid, 0)]
        [InlineData(LineStyle.Dash, 1)]
        [InlineData(LineStyle.Dot, 2)]
        [InlineData(LineStyle.DashDot, 3)]
        [InlineData(LineStyle.DashDotDot, 4)]
        [InlineData(LineStyle.LongDash, 5)]
        [InlineData(LineStyle.ShortDash, 6)]
        [InlineData(LineStyle.LongDashDot, 7)]
        [InlineData(LineStyle.ShortDashDot, 8)]
        [InlineData(LineStyle.Custom, 9)]
        public void LineStyleMapsToBeginMode(LineStyle style, int code)
        {
            GlCommands gl = new GlCommands();
            gl.SetLineStyle(style);
            // Each style, in enum order, maps to begin-mode code 0 to 9, and setting it records
            // exactly one call.
            Assert.Equal(new[] { "goqq(" + code + ")" }, Calls(gl));
        }

        [Fact]
        public void DrawModeAndLayerOrderMapToCodesAndUnknownValuesThrow()
        {
            GlCommands gl = new GlCommands();
            gl.SetDrawMode(DrawMode.DrawOutline);
            gl.SetDrawMode(DrawMode.DrawShaded);
            gl.SetDrawMode(DrawMode.DrawFilled);
            gl.SetLayer(7, LayerOrder.Normal);
            gl.SetLayer(8, LayerOrder.Reversed);
            // The draw modes map to 5888, 5889 and 5890, and the layer orders to 4864 and 4865
            // with the layer number first.
            Assert.Equal(new[] { "goqw(5888)", "goqw(5889)", "goqw(5890)", "goqj(7,4864)", "goqj(8,4865)" }, Calls(gl));
            Assert.Throws<ApplicationException>(() => gl.SetLineStyle((LineStyle)10));
            Assert.Throws<ApplicationException>(() => gl.SetDrawMode(DrawMode.None));
            Assert.Throws<ApplicationException>(() => gl.SetLayer(1, (LayerOrder)2));
            // The three rejected values throw before anything is recorded, so the log still holds
            // only the five calls above.
            Assert.Equal(5, Calls(gl).Count);
        }
    }
}
