/*
 * CoordinateFrame keeps an origin and three axis tip points, starting at the origin and the unit
 * points, and Receive passes all four through one EulerRotation. ValueGrid holds a two-dimensional
 * value array plus a cache of Point3 built from it, where each value becomes the radius of a point
 * on a sphere: columns go once around in azimuth and rows run from pole to pole. A dirty flag,
 * raised by every method that changes values through the class, lets UpdateVectors skip rebuilding
 * an unchanged cache. Receive calls UpdateVectors first and then rotates the cached points, so the
 * cache is built before the first rotation.
 */
using System;

namespace Acoustics
{
    #region Non-Derivative Base Classes

    /// <summary>
    /// Coordinate frame given by its origin and three axis points.
    /// </summary>
    public class CoordinateFrame : IDataSink
    {
        private Point3 _O = new Point3(0, 0, 0);
        private Point3 _apex_x = new Point3(1, 0, 0);
        private Point3 _apex_y = new Point3(0, 1, 0);
        private Point3 _apex_z = new Point3(0, 0, 1);

        #region Constructors

        public CoordinateFrame() { }

        #endregion

        protected internal Point3 Origin
        {
            get { return _O; }
            set { _O = value; }
        }
        protected internal Point3 AxisX
        {
            get { return _apex_x; }
            set { _apex_x = value; }
        }
        protected internal Point3 AxisY
        {
            get { return _apex_y; }
            set { _apex_y = value; }
        }
        protected internal Point3 AxisZ
        {
            get { return _apex_z; }
            set { _apex_z = value; }
        }
        public void Receive(Vector3 orientation)
        {
            EulerRotation rotation = new EulerRotation(orientation.ToArray());
            rotation.Rotate(_O.AsArray(), true);
            rotation.Rotate(_apex_x.AsArray(), true);
            rotation.Rotate(_apex_y.AsArray(), true);
            rotation.Rotate(_apex_z.AsArray(), true);
        }
    }
    /// <summary>
    /// Heightmap whose values are mapped onto a sphere.
    /// </summary>
    public class ValueGrid : IDataSink
    {
        private double[,] _Z;
        private Point3[,] _points;
        /// <summary>
        /// Starts true so the first UpdateVectors builds the cache, and it is cleared only by
        /// UpdateVectors.
        /// </summary>
        private bool _dirty = true;

        protected internal ValueGrid() { }
        public ValueGrid(int w, int h)
        {
            _Z = new double[w, h];
        }

        protected internal double[,] Values
        {
            // The getter returns the internal array, and writing into it doesn't raise the dirty
            // flag, so MarkDirty must follow such writes.
            get { return _Z; }
            set { _Z = value; _dirty = true; }
        }
        protected internal Point3[,] Points
        {
            // Replacing the points leaves the dirty flag alone, so a later UpdateVectors may still
            // overwrite them.
            get { return _points; }
            set { _points = value; }
        }
        #region Heightmap Manipulation

        /// <summary>
        /// Sets a value of the heightmap.
        /// </summary>
        public void SetValue(int x,int y, double val)
        {
            _Z[x,y] = val;
            _dirty = true;
        }

        public void CopyValues(out double[,] dest)
        {
            dest = (double[,])_Z.Clone();
        }

        /// <summary>
        /// Returns the maximum Z of the data set.
        /// </summary>
        public double MaxValue()
        {
            int Zwidth = _Z.GetLength(0);
            int Zheight = _Z.GetLength(1);

            // The search is seeded with the first value, so an array with a zero-length dimension
            // throws IndexOutOfRangeException here.
            double max = _Z[0, 0];

            for (int w = 0; w < Zwidth; ++w)
                for (int h = 0; h < Zheight; ++h)
                    if (_Z[w, h] > max)
                        max = _Z[w, h];

            return max;
        }

        /// <summary>
        /// Returns the minimum Z of the data set.
        /// </summary>
        public double MinValue()
        {
            int Zwidth = _Z.GetLength(0);
            int Zheight = _Z.GetLength(1);

            double min = _Z[0, 0];

            for (int w = 0; w < Zwidth; ++w)
                for (int h = 0; h < Zheight; ++h)
                    if (_Z[w, h] < min)
                        min = _Z[w, h];

            return min;
        }

        /// <summary>
        /// Raises heightmap values to at least current_min - range, then
        /// divides their distance from that minimum by range.
        /// </summary>	
        public void Normalize(double current_min, double range)
        {
            int Zwidth = _Z.GetLength(0);
            int Zheight = _Z.GetLength(1);

            // Example: current_min 2 and range 4 give new_min -2. A value of 1 becomes (1 + 2) / 4
            // = 0.75, and -5 is first raised to -2 and then becomes 0.
            double new_min = current_min - range;

            for (int w = 0; w < Zwidth; ++w)
                for (int h = 0; h < Zheight; ++h)
                {
                    if (_Z[w, h] < new_min)
                        _Z[w, h] = new_min;

                    // A range of zero divides by zero: values at new_min become NaN and all others
                    // become infinite.
                    _Z[w, h] = (_Z[w, h] - new_min) / range;
                }

            _dirty = true;
        }

        /// <summary>
        /// Scales heightmap values to between the supplied min and max.
        /// </summary>
        public void Rescale(double from_max, double from_min,
                               double to_max, double to_min,
                               bool clamp_to_max,
                               bool clamp_to_min)
        {
            int Zwidth = _Z.GetLength(0);
            int Zheight = _Z.GetLength(1);

            // Example: mapping from 0..10 to 0..1 gives scale 0.1, so 5 maps to 0.5 and 12 maps to
            // 1.2, which clamp_to_max cuts to 1.
            double bias = from_max - from_min;

            double scale = (to_max - to_min) / bias;

            for (int w = 0; w < Zwidth; ++w)
                for (int h = 0; h < Zheight; ++h)
                {
                    _Z[w, h] = (_Z[w, h] - from_min) * scale + to_min;
                    if (clamp_to_max && _Z[w, h] > to_max)
                        _Z[w, h] = to_max;
                    if (clamp_to_min && _Z[w, h] < to_min)
                        _Z[w, h] = to_min;
                }

            _dirty = true;
        }

        /// <summary>
        /// Updates the surface with the points specified in the
        /// _Z parameter. 
        /// </summary>
        protected internal void UpdateVectors()
        {
            if (!_dirty) return;

            int Zwidth = _Z.GetLength(0);
            int Zheight = _Z.GetLength(1);

            _points = new Point3[Zwidth, Zheight];

            for (int w = 0; w < Zwidth; ++w)
            {
                for (int h = 0; h < Zheight; ++h)
                {
                    _points[w, h] = new Point3();

                    // Azimuth steps by 2π / Zwidth and stops one step short of a full turn, so the
                    // last column doesn't repeat the first.
                    double t = w * 2 * System.Math.PI / Zwidth;
                    // The polar angle runs from 0 at row 0 to π at the last row, and a single row
                    // gives 0 / 0, a NaN angle.
                    double p = h * System.Math.PI / (Zheight - 1);

                    double r = _Z[w, h];

                    // Example: Zwidth 4, Zheight 3, w 1 and h 1 give t and p of π/2, so the point
                    // is about (0, 0, r), while row 0 gives (0, -r, 0).
                    _points[w, h][0] = r * System.Math.Cos(t) * System.Math.Sin(p);
                    _points[w, h][1] = -r * System.Math.Cos(p);
                    _points[w, h][2] = r * System.Math.Sin(t) * System.Math.Sin(p);
                }
            }

            _dirty = false;
        }

        /// <summary>
        /// Sets a flag indicating that the Z lookup must be updated.
        /// </summary>
        public void MarkDirty()
        {
            _dirty = true;
        }
        #endregion
        #region IDataSink

        public void Receive(Vector3 orientation)
        {
            // The cache is brought up to date before rotating, and if it is clean, the existing
            // points are rotated again.
            UpdateVectors();

            int Zwidth = _Z.GetLength(0);
            int Zheight = _Z.GetLength(1);

            EulerRotation rotation = new EulerRotation(orientation.ToArray());

            for (int w = 0; w < Zwidth; ++w)
                for (int h = 0; h < Zheight; ++h)
                {
                    rotation.Rotate(_points[w, h].AsArray(),true);
                }
        }
        #endregion
    }

    #endregion
}
