/*
 * Supplies drawing helpers and spherical-grid math for a Windows Forms program. TextGeometry
 * measures text against one lazily created off-screen Graphics and hands out shared, lazily built
 * StringFormat instances, while GdiNative declares two GDI32 entry points. SphericalMath turns a
 * rotated direction vector into polar and azimuth angles and maps angles onto a fixed 5 degree
 * sample grid. Its nested GridSpec describes a configurable latitude/longitude grid whose flat
 * point index is rebuilt on demand after any setting changes, and then serves bilinear
 * interpolation and binary serialization. SineTable and CosineTable precompute nearest-entry
 * lookup tables, and BesselApproximation evaluates a first-order Bessel function.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace Acoustics
{
    /// <summary>
    /// Defines functions to work with graphics using GDI+, e.g. to create paths for regions, text alignment etc.
    /// </summary>
    public class TextGeometry
    {
        /// <summary>
        /// Returns a graphics path representing an open polyline.
        /// </summary>
        public static GraphicsPath CreatePolyline(PointF[] points)
        {
            // Each segment joins a point to its predecessor, so N points give N-1 segments; with
            // zero or one point the loop never runs and the path stays empty. The caller owns the
            // returned path.
            GraphicsPath path = new GraphicsPath();
            for (int i = 1; i < points.Length; i++)
                path.AddLine(points[i - 1], points[i]);

            return path;
        }

        public static int MeasureTextWidth(string text, Font font)
        {
            // The float width is rounded up, so 10.2 becomes 11 and the pixel count never falls
            // short of the measured text.
            return (int)Math.Ceiling(MeasureGraphics.MeasureString(text, font).Width);
        }

        public static int MeasureTextHeight(string text, Font font)
        {
            // Same rounding up as the width, applied to the measured height.
            return (int)Math.Ceiling(MeasureGraphics.MeasureString(text, font).Height);
        }

        public static Size MeasureTextSize(string text, Font font)
        {
            // Measures once and rounds both dimensions up, instead of making two separate
            // MeasureString calls.
            SizeF size = MeasureGraphics.MeasureString(text, font);
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        /// <summary>
        /// All three measure methods share this one Graphics, created on first use from a 100 by
        /// 100 bitmap that only supplies a surface to measure against.
        /// </summary>
        private static Graphics MeasureGraphics
        {
            get
            {
                // Lazy creation: every later call returns the same instance.
                if (measureGraphics == null)
                    measureGraphics = Graphics.FromImage(new Bitmap(100, 100));

                return measureGraphics;
            }
        }

        /// <summary>
        /// Defines far (right) aligned, vertically centered string format.
        /// </summary>
        public static StringFormat FarCenterFormat
        {
            // Created on first access and then reused; every caller gets the same object, so
            // changing its properties changes the alignment for all other users.
            get
            {
                if (farCenterFormat == null)
                {
                    farCenterFormat = new StringFormat();
                    farCenterFormat.Alignment = StringAlignment.Far;
                    farCenterFormat.LineAlignment = StringAlignment.Center;
                }
                return farCenterFormat;
            }
        }

        /// <summary>
        /// Defines near (left)  aligned string format
        /// </summary>
        public static StringFormat NearCenterFormat
        {
            // Left-aligned horizontally and centered vertically; shared and lazily created like
            // FarCenterFormat.
            get
            {
                if (nearCenterFormat == null)
                {
                    nearCenterFormat = new StringFormat();
                    nearCenterFormat.Alignment = StringAlignment.Near;
                    nearCenterFormat.LineAlignment = StringAlignment.Center;
                }
                return nearCenterFormat;
            }
        }

        /// <summary>
        /// Defines center aligned, bottom aligned string format
        /// </summary>
        public static StringFormat CenterFarFormat
        {
            // Centered horizontally and aligned to the bottom of the layout rectangle; shared and
            // lazily created.
            get
            {
                if (centerFarFormat == null)
                {
                    centerFarFormat = new StringFormat();
                    centerFarFormat.Alignment = StringAlignment.Center;
                    centerFarFormat.LineAlignment = StringAlignment.Far;
                }
                return centerFarFormat;
            }
        }

        /// <summary>
        /// Defines center aligned string format.
        /// </summary>
        public static StringFormat CenterFormat
        {
            // Centered on both axes; shared and lazily created.
            get
            {
                if (centerFormat == null)
                {
                    centerFormat = new StringFormat();
                    centerFormat.Alignment = StringAlignment.Center;
                    centerFormat.LineAlignment = StringAlignment.Center;
                }
                return centerFormat;
            }
        }

        /// <summary>
        /// Defines center aligned, top aligned string format.
        /// </summary>
        public static StringFormat CenterNearFormat
        {
            // Centered horizontally and aligned to the top; shared and lazily created.
            get
            {
                if (centerNearFormat == null)
                {
                    centerNearFormat = new StringFormat();
                    centerNearFormat.Alignment = StringAlignment.Center;
                    centerNearFormat.LineAlignment = StringAlignment.Near;
                }
                return centerNearFormat;
            }
        }

        /// <summary>
        /// Backing fields for the lazily created formats and the measuring Graphics; each stays
        /// null until its property is first read.
        /// </summary>
        private static StringFormat nearCenterFormat;
        private static StringFormat farCenterFormat;
        private static StringFormat centerFarFormat;
        private static StringFormat centerNearFormat;
        private static StringFormat centerFormat;
        private static Graphics measureGraphics;
    }


    /// <summary>
    /// Extensions for Win32 functions.
    /// </summary>
    public class GdiNative
    {
        /// <summary>
        /// Win32 SelectObject puts a GDI object into a device context and returns the handle of the
        /// object it replaced, so that one can be selected back later.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr gdiObject);
        /// <summary>
        /// Win32 DeleteObject frees a GDI handle such as a pen, brush, font or bitmap, and returns
        /// false if the handle is invalid or still selected into a device context.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr gdiObject);
    }

    /// <summary>
    /// Utility routines.
    /// </summary>
    public class SphericalMath
    {
        /// <summary>
        /// Private constructor: the class holds only static methods and nested types, so it is
        /// never instantiated.
        /// </summary>
        private SphericalMath()
        {
        }

        /// <summary>
        /// Rotates a vector by the given Euler angles and calculates the two spherical
        /// angles of the rotated, normalized vector.
        /// 
        /// vector       [in] vector to convert (3 elements)
        /// eulerAngles  [in] rotation angles (3 elements)
        /// theta        [out] polar angle
        /// phi          [out] azimuth in the x-z plane (0..2 pi)
        /// </summary>
        public static void ToPolarAngles(double[] vector, double[] eulerAngles, out double theta, out double phi)
        {
            // Outputs are set to zero first, so the early return below leaves theta and phi at 0
            // for a zero-length vector.
            double[] rotated = new double[3];
            theta = 0;
            phi = 0;

            EulerRotation rotation = new EulerRotation(eulerAngles[0], eulerAngles[1], eulerAngles[2]);
            // The length comes from the unrotated input and later divides the rotated components,
            // producing the normalized vector.
            double length = Math.Sqrt(vector[0] * vector[0] + vector[1] * vector[1] + vector[2] * vector[2]);
            // Vectors shorter than 1e-6 have no usable direction, so both angles stay 0.
            if (length < 1e-6)
                return;

            // The input is copied because Rotate changes the array it receives; the caller's
            // vector is left untouched.
            for (int i = 0; i <= 2; i++)
                rotated[i] = vector[i];
            rotation.Rotate(rotated, true);

            for (int i = 0; i <= 2; i++)
                rotated[i] = rotated[i] / length;

            // Azimuth lies in the x-z plane, measured from the x axis toward z. Atan of z/x covers
            // only -90 to 90 degrees, so the two corrections move results into the left half:
            // x=-1, z=1 gives atan(-1) = -45 degrees, minus 180 is -225, and the wrap below turns
            // that into 135; x=-1, z=-1 gives 45 plus 180 = 225 degrees.
            if (rotated[0] != 0 && rotated[2] != 0)
            {
                phi = Math.Atan(rotated[2] / rotated[0]);
                if (rotated[0] < 0 && rotated[2] > 0)
                    phi = phi - Math.PI;
                if (rotated[0] < 0 && rotated[2] < 0)
                    phi = phi + Math.PI;
            }
            else
            {
                // The axis cases avoid dividing by zero. On the z axis phi is 90 or 270 degrees,
                // on the negative x axis it is 180, and a vector along y (x and z both 0) gets phi
                // 0.
                if (rotated[0] == 0)
                {
                    if (rotated[2] < 0)
                        phi = 3 * Math.PI / 2;
                    if (rotated[2] > 0)
                        phi = Math.PI / 2;
                    if (rotated[2] == 0)
                        phi = 0;
                }
                if (rotated[2] == 0)
                {
                    if (rotated[0] < 0)
                        phi = Math.PI;
                    if (rotated[0] > 0)
                        phi = 0;
                }
            }

            // Wraps negative results into 0..2 pi; x=1, z=-1 gives -45 degrees, stored as 315.
            if (phi < 0)
                phi = phi + 2 * Math.PI;

            // Theta depends only on the normalized y component, while phi uses only x and z.
            theta = Math.PI - MathUtil.SafeAcos(rotated[1]);
        }

        /// <summary>
        /// Calculates the indices of the 5 degree grid cells surrounding the point with
        /// spherical coordinates theta, phi.
        /// 
        /// theta           [in]  polar angle
        /// phi             [in]  azimuth
        /// row0            [out] lower row index (0..36)
        /// row1            [out] upper row index (0..36)
        /// rowFraction     [out] position between the rows (0.0..1.0)
        /// column0         [out] lower column index (0..71)
        /// column1         [out] upper column index (0..71)
        /// columnFraction  [out] position between the columns (0.0..1.0)
        /// </summary>
        public static void GetSampleIndices(double theta, double phi, out int row0, out int row1, out double rowFraction, out int column0, out int column1, out double columnFraction)
        {
            // Converts radians to degrees and divides by the 5 degree cell size (0.2 = 1/5). The
            // 0.00001 bias lifts values that should land exactly on a grid line but come out just
            // below it from rounding, so they are not truncated into the previous row. Example:
            // theta of 12.5 degrees gives 2.5, so row0 = 2, row1 = 3 and rowFraction 0.5.
            double rowPosition = theta * 0.2 * 180 / Math.PI + 0.00001;
            int lowerRow = (int)(rowPosition);
            rowPosition = rowPosition - (int)(rowPosition);
            int upperRow;
            // Row 36 is 180 degrees and nothing lies beyond it, so at the last row both indices
            // are 36 and only the fraction differs.
            if (lowerRow < 36)
                upperRow = lowerRow + 1;
            else
                upperRow = lowerRow;
            // Columns use the same conversion but wrap, because 72 columns cover 360 degrees. Phi
            // of 357.5 degrees gives 71.5, so column0 = 71, column1 = 0 and the fraction is 0.5.
            double columnPosition = phi * 0.2 * 180 / Math.PI + 0.00001;
            int lowerColumn = ((int)(columnPosition)) % 72;
            columnPosition -= (int)(columnPosition);
            int upperColumn = (lowerColumn + 1) % 72;

            // The fractions are the parts after the integer position and still contain the 0.00001
            // bias.
            row0 = lowerRow;
            row1 = upperRow;
            rowFraction = rowPosition;
            column0 = lowerColumn;
            column1 = upperColumn;
            columnFraction = columnPosition;
        }

        /// <summary>
        /// Defines a regular latitude/longitude grid on the sphere and its symmetry.
        /// </summary>
        public class GridSpec : IValueSource, IDeserializer, ISerializer
        {
            /// <summary>
            /// The hemisphere flag, mode and two steps define the grid; the three arrays below are
            /// derived from them by BuildIndex and match the settings only while isDirty is false.
            /// </summary>
            private bool isHemisphere;
            private GridMode mode;
            /// <summary>
            /// For each flat point index, the latitude and longitude line numbers of that point.
            /// </summary>
            private short[] latitudeIndices;
            private short[] longitudeIndices;
            /// <summary>
            /// Maps [longitude line, latitude line] to a flat point index, or to -1 for pole
            /// entries that repeat the point stored at longitude 0.
            /// </summary>
            private int[,] indexMap;
            private double latitudeStep = 5;
            private double longitudeStep = 5;
            /// <summary>
            /// Starts true so the first query builds the index; every setter and Deserialize set it
            /// again.
            /// </summary>
            private bool isDirty = true;

            public GridSpec()
            {
            }

            /// <summary>
            /// Stores the settings only; the index arrays are built on the first query.
            /// </summary>
            public GridSpec(GridMode mode, bool isHemisphere, double longitudeStep, double latitudeStep)
            {
                this.mode = mode;
                this.isHemisphere = isHemisphere;
                this.longitudeStep = longitudeStep;
                this.latitudeStep = latitudeStep;
            }

            /// <summary>
            /// Returns the display name of a grid mode.
            /// </summary>
            public static string GetModeName(GridMode gridMode)
            {
                // Display text for a mode; values outside the enum give "???".
                switch (gridMode)
                {
                    case GridMode.Axial: return "Axial";
                    case GridMode.Quarter: return "Quarter";
                    case GridMode.Horizontal: return "Horizontal";
                    case GridMode.Vertical: return "Vertical";
                    case GridMode.None: return "None";
                    default: return "???";
                }

            }

            /// <summary>
            /// Copies only the four settings, through the setters, so the target marks itself dirty
            /// and rebuilds its own index when next queried.
            /// </summary>
            public void CopyTo(SphericalMath.GridSpec target)
            {
                target.LongitudeStep = longitudeStep;
                target.LatitudeStep = latitudeStep;
                target.IsHemisphere = isHemisphere;
                target.Mode = mode;
            }

            /// <summary>
            /// The copy shares no arrays with this instance.
            /// </summary>
            public SphericalMath.GridSpec Clone()
            {
                SphericalMath.GridSpec copy = new GridSpec();
                CopyTo(copy);
                return copy;
            }

            /// <summary>
            /// The distance between horizontal lines in the grid, in degrees.
            /// </summary>
            public double LatitudeStep
            {
                get { return latitudeStep; }
                set { isDirty = true; latitudeStep = value; }
            }

            /// <summary>
            /// The distance between vertical lines in the grid, in degrees.
            /// </summary>
            public double LongitudeStep
            {
                get { return longitudeStep; }
                set { isDirty = true; longitudeStep = value; }
            }

            /// <summary>
            /// Whether or not the grid covers only one hemisphere.
            /// </summary>
            public bool IsHemisphere
            {
                get { return isHemisphere; }
                set { isDirty = true; isHemisphere = value; }
            }

            /// <summary>
            /// The symmetry of the grid over longitude.
            /// </summary>
            public GridMode Mode
            {
                get { return mode; }
                set { isDirty = true; mode = value; }
            }


            /// <summary>
            /// The number of vertical lines in the grid.
            /// </summary>
            public int GetLongitudeCount()
            {
                // Counts the longitude lines stored under the mode's symmetry. Half and quarter
                // circles include both end lines, hence the +1, while the full circle omits 360
                // because it equals 0. With a 10 degree step this gives Quarter 10, Horizontal or
                // Vertical 19, None 36, and Axial always 1. Division truncates, so a 7 degree step
                // in Quarter mode gives 12 + 1 = 13 lines; an undefined mode gives 0.
                int count = 0;
                switch (Mode)
                {
                    case GridMode.Axial:
                        count = 1;
                        break;
                    case GridMode.Quarter:
                        count = (int)(90 / LongitudeStep) + 1;
                        break;
                    case GridMode.Horizontal:
                    case GridMode.Vertical:
                        count = (int)(180 / LongitudeStep) + 1;
                        break;
                    case GridMode.None:
                        count = (int)(360 / LongitudeStep);
                        break;
                }
                return count;
            }

            /// <summary>
            /// The number of horizontal lines in the grid.
            /// </summary>
            public int GetLatitudeCount()
            {
                // Latitude runs from 0 to 180 degrees, or to 90 for a hemisphere, with both ends
                // included; a 5 degree step gives 37 lines, or 19 for a hemisphere.
                int count = 0;
                count = (int)(180 / LatitudeStep) + 1;
                if (IsHemisphere)
                    count = (int)(90 / LatitudeStep) + 1;
                return count;
            }

            /// <summary>
            /// The number of distinct points in the grid.
            /// </summary>
            public int GetCellCount()
            {
                // All longitude lines meet at a pole, so each pole row counts as one point rather
                // than longitudeCount points. A full sphere has two poles; a hemisphere has only
                // the one at latitude 0, since its last row is 90 degrees and not a pole. Example
                // at 10 degrees in None mode: 19 * 36 - 2 * 35 = 614 points.
                int count = 0;
                int latitudeCount = GetLatitudeCount();
                int longitudeCount = GetLongitudeCount();
                if (IsHemisphere)
                    count = latitudeCount * longitudeCount - (longitudeCount - 1);
                else
                    count = latitudeCount * longitudeCount - 2 * (longitudeCount - 1);
                return count;
            }

            /// <summary>
            /// Rebuilds only after a setting changed. Points are numbered longitude by longitude,
            /// with latitude as the inner loop, skipping pole duplicates. Longitude 0 therefore
            /// holds all latitudes including the poles, each later longitude holds only the rows
            /// between them, and the number of indices handed out equals GetCellCount.
            /// </summary>
            private void BuildIndex()
            {
                if (!isDirty)
                    return;

                int index = 0;
                int cellCount = GetCellCount();
                int longitudeCount = GetLongitudeCount();
                int latitudeCount = GetLatitudeCount();

                latitudeIndices = new short[cellCount];
                longitudeIndices = new short[cellCount];
                indexMap = new int[longitudeCount, latitudeCount];
                for (int longitude = 0; longitude < longitudeCount; longitude++)
                {
                    for (int latitude = 0; latitude < latitudeCount; latitude++)
                    {
                        bool isDuplicate = false;
                        // Poles are stored only once, at the first longitude.

                        if (latitude == 0 && longitude > 0)
                            isDuplicate = true;
                        // Only a full sphere has a second pole at the last row.
                        if (latitude == latitudeCount - 1 && longitude > 0 && !IsHemisphere)
                            isDuplicate = true;

                        if (!isDuplicate)
                        {
                            latitudeIndices[index] = (short)latitude;
                            longitudeIndices[index] = (short)longitude;
                            indexMap[longitude, latitude] = index;
                            index++;
                        }
                        else
                            indexMap[longitude, latitude] = -1;
                    }
                }
                // Cleared only after all three arrays are filled.
                isDirty = false;
            }

            public void GetIndices(out short[] latitudes, out short[] longitudes)
            {
                // Builds the index on demand; the returned arrays are fresh copies, so callers can
                // change them without affecting the grid.
                BuildIndex();
                int count = longitudeIndices.Length;
                latitudes = new short[count];
                longitudes = new short[count];
                for (int i = 0; i < count; i++)
                {
                    latitudes[i] = latitudeIndices[i];
                    longitudes[i] = longitudeIndices[i];
                }
            }

            public void GetAngles(out double[] latitudeAngles, out double[] longitudeAngles)
            {
                BuildIndex();
                int count = longitudeIndices.Length;
                latitudeAngles = new double[count];
                longitudeAngles = new double[count];
                for (int i = 0; i < count; i++)
                {
                    latitudeAngles[i] = (Math.PI / 180) * latitudeIndices[i] * LatitudeStep;
                    if (mode == SphericalMath.GridMode.Horizontal)
                        longitudeAngles[i] = (Math.PI / 2) + (Math.PI / 180) * longitudeIndices[i] * LongitudeStep;
                    else
                        longitudeAngles[i] = (Math.PI / 180) * longitudeIndices[i] * LongitudeStep;
                }
            }

            public int GetIndexAt(int longitudeIndex, int latitudeIndex)
            {
                BuildIndex();
                // Pole rows exist only at longitude 0, so any longitude on a pole row is
                // redirected there and the -1 placeholders in indexMap are not returned for line
                // numbers inside the grid. Line numbers outside the grid raise
                // IndexOutOfRangeException from the array access.
                if (latitudeIndex == 0 || (latitudeIndex == GetLatitudeCount() - 1 && !IsHemisphere))
                    longitudeIndex = 0;

                return indexMap[longitudeIndex, latitudeIndex];
            }

            /// <summary>
            /// Finds the four grid points around a direction and their bilinear weights, which add
            /// up to 1. Angles are in radians, and latitude counts from 0 at the first row. Returns
            /// 0 on success, or -1 with all indices and weights left 0 when a hemisphere grid is
            /// asked for a latitude beyond 90 degrees.
            /// </summary>
            public int GetInterpolation(double longitude, double latitude, out int[] indices, out double[] weights)
            {
                indices = new int[4];
                weights = new double[4];

                if (IsHemisphere && latitude > Math.PI / 2)
                    return -1;

                switch (mode)
                {
                    case SphericalMath.GridMode.Axial:
                        longitude = 0;
                        break;
                    case SphericalMath.GridMode.Quarter:
                        {
                            if (longitude >= 3 * Math.PI / 2)
                                longitude = 2 * Math.PI - longitude;
                            else if (longitude >= Math.PI)
                                longitude -= Math.PI;
                            else if (longitude >= Math.PI / 2)
                                longitude = Math.PI - longitude;
                        }
                        break;
                    case SphericalMath.GridMode.Vertical:
                        {
                            if (longitude >= Math.PI)
                                longitude = 2 * Math.PI - longitude;
                        }
                        break;
                    case SphericalMath.GridMode.Horizontal:
                        {
                            // For Horizontal, a latitude within 1e-4 of 0 or of 2 pi forces
                            // longitude 0. Otherwise the longitude is shifted by -90 degrees to
                            // match the stored range that starts at 90, then mirrored: 10 degrees
                            // becomes 80, 190 becomes 100, and 350 becomes 260 and then 100.
                            if (Math.Abs(latitude) < 1e-4 || Math.Abs(latitude - 2 * Math.PI) < 1e-4)
                                longitude = 0;
                            else
                            {
                                longitude -= Math.PI / 2;
                                if (longitude < 0)
                                    longitude = -longitude;
                                else if (longitude >= Math.PI)
                                    longitude = 2 * Math.PI - longitude;
                            }
                        }
                        break;
                    case SphericalMath.GridMode.None:
                        break;
                }

                double longitudePosition = (longitude / ((Math.PI / 180) * LongitudeStep)) % GetLongitudeCount();
                int lowerLongitude = (int)Math.Floor((longitudePosition));
                int upperLongitude = ((int)Math.Ceiling(longitudePosition) % GetLongitudeCount());
                // Latitude does not wrap; the pole handling in GetIndexAt covers the first and
                // last rows.
                double latitudePosition = latitude / ((Math.PI / 180) * LatitudeStep);
                int lowerLatitude = (int)Math.Floor((latitudePosition));
                int upperLatitude = (int)Math.Ceiling((latitudePosition));

                indices[0] = GetIndexAt(lowerLongitude, lowerLatitude);
                indices[1] = GetIndexAt(lowerLongitude, upperLatitude);
                indices[2] = GetIndexAt(upperLongitude, lowerLatitude);
                indices[3] = GetIndexAt(upperLongitude, upperLatitude);

                // Bilinear weights come from the two fractions. Example: positions 8.5 along
                // longitude and 1.25 along latitude give weights 0.375, 0.125, 0.375 and 0.125 for
                // indices 0 to 3.
                double latitudeFraction = latitudePosition - lowerLatitude;
                double longitudeFraction = longitudePosition - lowerLongitude;
                weights[0] = (1 - longitudeFraction) * (1 - latitudeFraction);
                weights[1] = (1 - longitudeFraction) * latitudeFraction;
                weights[2] = (longitudeFraction) * (1 - latitudeFraction);
                weights[3] = (longitudeFraction) * latitudeFraction;

                return 0;
            }

            /// <summary>
            /// Compares the four settings with exact equality, the floating-point steps included;
            /// the derived index is not compared.
            /// </summary>
            public bool IsSameAs(GridSpec other)
            {
                if (other.LongitudeStep != longitudeStep)
                    return false;
                if (other.LatitudeStep != latitudeStep)
                    return false;
                if (other.IsHemisphere != isHemisphere)
                    return false;
                if (other.Mode != mode)
                    return false;
                return true;
            }

            public void Serialize(IDataWriter writer)
            {
                // Record layout: an Int32 slot from the marker, which Deserialize reads as the
                // record size counted from the record start. Then come version 0 and revision 0 as
                // Int16, the mode code, an options word, and the two steps as doubles. BackPatch
                // runs after the last field is written.
                OffsetMarker marker = new OffsetMarker(writer);
                marker.WritePlaceholder();
                writer.WriteInt16(0);
                writer.WriteInt16(0);
                // File codes are listed explicitly and differ from the enum values (Axial is 4 in
                // the enum, 0 here), so renumbering the enum does not change the format. A mode
                // outside the enum is written as -1.
                int modeCode = -1;

                switch (mode)
                {
                    case GridMode.Axial:
                        modeCode = 0;
                        break;
                    case GridMode.Quarter:
                        modeCode = 1;
                        break;
                    case GridMode.Vertical:
                        modeCode = 2;
                        break;
                    case GridMode.Horizontal:
                        modeCode = 3;
                        break;
                    case GridMode.None:
                        modeCode = 4;
                        break;
                }
                writer.WriteInt32(modeCode);
                // Bit 0 holds the hemisphere flag; the other bits are written as 0.
                int options = 0;
                options |= (isHemisphere ? 1 : 0);
                writer.WriteInt32(options);
                writer.WriteDouble(longitudeStep);
                writer.WriteDouble(latitudeStep);
                marker.BackPatch();
            }

            public int Deserialize(IDataReader reader)
            {
                // The start position and size are kept so the reader can be moved to the record
                // end afterwards.
                long start = reader.GetPosition();
                int size = reader.ReadInt32();

                // A size of zero or less returns -1 without moving the reader, and no setting
                // changes.
                if (size <= 0)
                    return -1;

                short version = reader.ReadInt16();
                // Only version 0 is read; any other version is skipped whole and returns -1 with
                // the settings unchanged.
                if (version < 0 || version > 0)
                {
                    reader.SetPosition(start + size);
                    return -1;
                }

                short revision = reader.ReadInt16();
                // A negative revision skips the fields but still returns 0.
                if (revision >= 0)
                {
                    int modeCode = reader.ReadInt32();
                    // An unknown code leaves the current mode unchanged, while the remaining
                    // fields are still read.
                    switch (modeCode)
                    {
                        case 0:
                            mode = SphericalMath.GridMode.Axial;
                            break;
                        case 1:
                            mode = SphericalMath.GridMode.Quarter;
                            break;
                        case 2:
                            mode = SphericalMath.GridMode.Vertical;
                            break;
                        case 3:
                            mode = SphericalMath.GridMode.Horizontal;
                            break;
                        case 4:
                            mode = SphericalMath.GridMode.None;
                            break;
                    }

                    int options = reader.ReadInt32();
                    isHemisphere = (options & 1) != 0;

                    // Fields are assigned directly, bypassing the setters, which is why isDirty is
                    // set by hand below.
                    longitudeStep = reader.ReadDouble();
                    latitudeStep = reader.ReadDouble();

                    // update trigger value
                    isDirty = true;
                }

                // Moving to start + size also skips any fields a later revision appends after the
                // two steps.
                reader.SetPosition(start + size);
                return 0;
            }

            object IValueSource.GetValue()
            {
                // Hands out a copy of the settings, so the receiver cannot change this grid.
                return Clone();
            }

            /// <summary>
            /// Simple test.
            /// </summary>
            public static void RunExample()
            {
                // Builds a full-sphere Horizontal grid with 10 degree steps and interpolates at
                // latitude 10 degrees for longitudes 10, 170, 90, 190 and 350, which fold to 80,
                // 80, 0, 100 and 100 degrees. The results are neither checked nor returned.
                GridSpec grid = new GridSpec(SphericalMath.GridMode.Horizontal, false, 10, 10);
                double[] latitudeAngles, longitudeAngles;
                grid.GetAngles(out latitudeAngles, out longitudeAngles);

                int[] indices;
                double[] weights;

                double latitude = 10 * (Math.PI / 180);
                double longitude = 10 * (Math.PI / 180);
                grid.GetInterpolation(longitude, latitude, out indices, out weights);

                longitude = 170 * (Math.PI / 180);
                grid.GetInterpolation(longitude, latitude, out indices, out weights);

                longitude = 90 * (Math.PI / 180);
                grid.GetInterpolation(longitude, latitude, out indices, out weights);

                longitude = 190 * (Math.PI / 180);
                grid.GetInterpolation(longitude, latitude, out indices, out weights);

                longitude = 350 * (Math.PI / 180);
                grid.GetInterpolation(longitude, latitude, out indices, out weights);
            }
        }

        /// <summary>
        /// GridMode designates the symmetry of the data over longitude.
        /// </summary>
        public enum GridMode : int
        {
            /// <summary>
            /// No symmetry, the full circle of longitudes is stored.
            /// </summary>
            None = 0,

            /// <summary>
            /// Mirror symmetry about the plane through 0 and 180 degrees.
            /// </summary>
            Vertical = 1,

            /// <summary>
            /// Mirror symmetry about the plane through 90 and 270 degrees.
            /// </summary>
            Horizontal = 2,

            /// <summary>
            /// Mirror symmetry about both planes, a quarter circle is stored.
            /// </summary>
            Quarter = 3,

            /// <summary>
            /// Rotational symmetry, a single longitude is stored.
            /// </summary>
            Axial = 4
        };
    }

    /// <summary>
    /// Lookup table for the piecewise linear approximation of the sine function.
    /// </summary>
    public class SineTable
    {
        /// <summary>
        /// Entry i holds sin((i - offset) * step), so offset is the index of angle 0. With step
        /// 0.01: offset = ceil(314.16) + 1 = 316, size 632, covering about -3.16 to 3.15 radians,
        /// and scale 100. Lookups turn angles into indices with the rounded scale, so table spacing
        /// and lookup agree only when 1/step is a whole number.
        /// </summary>
        public static void BuildTable(double step, out float[] table, out int offset, out int scale, out double maxValue)
        {
            double limit = Math.PI;
            int tableOffset = (int)Math.Ceiling((limit) / step) + 1;
            // maxValue becomes pi, the widest angle Lookup indexes directly without first reducing
            // it.
            int tableScale = (int)Math.Round(1 / step);

            int tableSize = 2 * tableOffset;

            float[] values = new float[tableSize];
            for (int i = 0; i < tableSize; i++)
                values[i] = (float)(Math.Sin((i - tableOffset) * step));

            table = values;
            offset = tableOffset;
            scale = tableScale;
            maxValue = limit;
        }

        // Can't make one of these.
        private SineTable()
        {
        }

        /// <summary>
        /// Constructor for the sine table.
        /// </summary>
        /// <param name="step"> is the angular step between table entries, in radians. </param>
        public SineTable(double step)
        {
            // Fills all four fields from BuildTable before any lookup can run.
            BuildTable(step, out table, out offset, out scale, out maxValue);
        }

        private const double TwoPi = 2.0 * Math.PI;
        /// <summary>
        /// 1/(2 pi), used to count whole turns in Lookup.
        /// </summary>
        private const double InverseTwoPi = 0.5 * (1.0 / Math.PI);

        private int offset, scale;     // Integral valued items
        private double maxValue;        // Maximum value over which table lookup produces valid result.
        private float[] table;

        /// <summary>
        /// Look up sine value in table.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public float Lookup(double angle)
        {
            int index;

            // Angles beyond plus or minus pi first lose the nearest whole multiple of 2 pi. With
            // step 0.01, 7 radians gives round(1.114) = 1 turn and 7 - 6.283 = 0.717, so index 316
            // + 72 = 388. The result is the nearest stored entry; no interpolation between entries
            // is done.
            if ((angle < -maxValue) || (angle > maxValue))
                // Large values are first reduced to the range of the table.
                index = offset + (int)(Math.Round(scale * (angle - TwoPi * Math.Round(angle * InverseTwoPi))));
            else
                index = offset + (int)Math.Round(angle * scale);

            // In the 0.01 example an angle of pi maps to index 630 of 632; an index outside the
            // table raises IndexOutOfRangeException.
            return table[index];
        }
    }

    /// <summary>
    /// Lookup table for the piecewise linear approximation of the cosine function.
    /// </summary>
    public class CosineTable
    {
        /// <summary>
        /// Same layout as SineTable.BuildTable but with cosine values, so the entry at offset holds
        /// cos 0 = 1.
        /// </summary>
        public static void BuildTable(double step, out float[] table, out int offset, out int scale, out double maxValue)
        {
            double limit = Math.PI;
            int tableOffset = (int)Math.Ceiling((limit) / step) + 1;
            int tableScale = (int)Math.Round(1 / step);

            int tableSize = 2 * tableOffset;

            float[] values = new float[tableSize];
            for (int i = 0; i < tableSize; i++)
                values[i] = (float)(Math.Cos((i - tableOffset) * step));

            table = values;
            offset = tableOffset;
            scale = tableScale;
            maxValue = limit;
        }

        // Can't make one of these.
        private CosineTable()
        {
        }

        /// <summary>
        /// Constructor for the cosine table.
        /// </summary>
        /// <param name="step"> is the angular step between table entries, in radians. </param>
        public CosineTable(double step)
        {
            // Fills all four fields before any lookup can run.
            BuildTable(step, out table, out offset, out scale, out maxValue);
        }

        private const double TwoPi = 2.0 * Math.PI;
        private const double InverseTwoPi = 0.5 * (1.0 / Math.PI);

        private int offset, scale;     // Integral valued items
        private double maxValue;        // Maximum value over which table lookup produces valid result.
        private float[] table;

        /// <summary>
        /// Look up cosine value in table.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public float Lookup(double angle)
        {
            int index;

            // Same reduction and nearest-entry rule as SineTable.Lookup; cosine is even, so angle
            // and -angle read entries mirrored around offset.
            if ((angle < -maxValue) || (angle > maxValue))
                // Large values are first reduced to the range of the table.
                index = offset + (int)(Math.Round(scale * (angle - TwoPi * Math.Round(angle * InverseTwoPi))));
            else
                index = offset + (int)Math.Round(angle * scale);

            return table[index];
        }
    }

    /// <summary>
    /// Provides a fast approximation of the Bessel function of the first kind, order one.
    /// </summary>
    public class BesselApproximation
    {
        /// <summary>
        /// Evaluates the Bessel function by a rational approximation for small arguments
        /// and by its asymptotic expansion for large arguments.
        /// </summary>
        public static double EvaluateBessel(double x)
        {
            double result;

            // The absolute value is held as a float, so the branch test and the whole asymptotic
            // branch run in single precision, while the rational branch uses the double x.
            float absX = (float)Math.Abs(x);
            if (absX < 8.0f)   // series representation
            {
                // Rational approximation: the numerator is x times a polynomial in x squared, so
                // the result is odd in x without a sign fix and x = 0 gives 0. Both polynomials
                // use nested form to keep the multiplications few.
                double xSquared = x * x;

                double term = xSquared * (-2.972611439e6 +
                        xSquared * (1.5704482590e4 +
                                       xSquared * (-3.01603660600e1)));
                double numerator = x * (7.23626142320e10 +
                        xSquared * (-7.89505923500e9 +
                                       xSquared * (2.423968531e8 + term)));

                term = xSquared * (9.9447433940e4 +
                        xSquared * (3.76999139700e2 +
                                       xSquared * 1.0E0));
                double denominator = 1.447252284420e11 +
                    xSquared * (2.30053517800e9 +
                                     xSquared * (1.85833047400e7 + term));

                result = numerator / denominator;
            }
            else           // use asymptotics
            {
                // Asymptotic branch for |x| of 8 or more: z = 8/|x| is at most 1 and shrinks as
                // |x| grows.
                float z = 8.0f / absX;

                // evaluate even and odd asymptotic parts
                double zSquared = z * z;
                // 2.356194491 is 3 pi/4, the phase shift in the first-order asymptotic form.
                double phase = absX - 2.356194491;

                double term = zSquared * (2.4575201740E-6 +
                        zSquared * (-2.40337019E-7));
                double evenPart = 1.0 + zSquared *
                    (1.83105E-3 + zSquared * (-3.516396496E-5 + term));
                term = zSquared * (8.449199096E-6 +
                        zSquared * (-8.8228987E-7 +
                                       zSquared * 1.05787412E-7));
                // The result below has amplitude sqrt(2/(pi |x|)), since 0.636619772 is 2/pi, and
                // combines the even part with the cosine and z times the odd part with the sine.
                // It is computed for |x|, so the sign is flipped afterwards for negative x because
                // the function is odd.
                double oddPart = 4.687499995E-2 + zSquared *
                    (-2.00269087300E-4 + term);

                // make the transform
                result = Math.Sqrt(0.636619772 / absX) *
                    (Math.Cos(phase) * evenPart -
                     z * Math.Sin(phase) * oddPart);

                // adjust for sign of argument
                if (x < 0.0) result = -result;
            }

            return result;
        }

        /// <summary>
        /// Instances hold no state; EvaluateBessel is static.
        /// </summary>
        public BesselApproximation()
        {
        }
    }
}
