/*
 * Box and Segment each hold a fixed number of Point3 vertices, eight corners and two endpoints,
 * and answer the same two calls. Receive builds one EulerRotation from an orientation vector and
 * passes every vertex's array to Rotate, assigning nothing back, so the vertices change only
 * through the arrays AsArray returns. Visit adds an offset to every vertex. Width constructors
 * centre the shape on the origin, and point constructors store clones of the given points.
 */
using System;

namespace Acoustics
{
    /// <summary>
    /// Box given by its eight corners. 
    /// </summary>
    public class Box : IDrawingVisitor, IDataSink
    {
        #region Constructors
        private const int cornerTotal = 8;
        // Array of vertices
        private Point3[] corners = new Point3[cornerTotal];

        #region Constructors
        /// <summary>
        /// All eight corners start at the origin, each as a separate Point3 instance.
        /// </summary>
        public Box()
        {
            corners[0] = new Point3(0.0, 0.0, 0.0);
            corners[1] = new Point3(0.0, 0.0, 0.0);
            corners[2] = new Point3(0.0, 0.0, 0.0);
            corners[3] = new Point3(0.0, 0.0, 0.0);
            corners[4] = new Point3(0.0, 0.0, 0.0);
            corners[5] = new Point3(0.0, 0.0, 0.0);
            corners[6] = new Point3(0.0, 0.0, 0.0);
            corners[7] = new Point3(0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Initalizes the box. 
        /// </summary>
        public Box(double x_width, double y_width, double z_width)
        {
            // Full widths are halved to centre the box on the origin, so x_width 4 puts corners at
            // x = 2 and x = -2.
            x_width *= 0.50;
            y_width *= 0.50;
            z_width *= 0.50;

            // Corners 0 to 3 lie on the +x face and 4 to 7 on the -x face, and both faces are
            // walked in the same y, z order.
            corners[0] = new Point3(x_width, y_width,  z_width);
            corners[1] = new Point3(x_width, y_width, -z_width);
            corners[2] = new Point3(x_width,-y_width, -z_width);
            corners[3] = new Point3(x_width,-y_width,  z_width);
            corners[4] = new Point3(-x_width,y_width,  z_width);
            corners[5] = new Point3(-x_width,y_width, -z_width);
            corners[6] = new Point3(-x_width,-y_width, -z_width);
            corners[7] = new Point3(-x_width,-y_width,  z_width);
        }
        public Box(Point3[] verts)
        {
            // Any length but eight throws, and a null array fails earlier, when Length is read.
            if (verts.Length != cornerTotal)
                throw new System.ArgumentOutOfRangeException
                    ("Bad array size.");

            // Each point is stored as its Clone rather than as the caller's instance.
            for (int i = 0; i < cornerTotal; ++i)
                corners[i] = verts[i].Clone();
        }
        #endregion
        #endregion

        #region Accessors         
        protected internal static int CornerCount
        {
            get { return cornerTotal; }
        }
        /// <summary>
        /// Returns and replaces the internal array itself, not a copy. Every loop here runs to
        /// cornerTotal, so a replacement array needs at least eight entries.
        /// </summary>
        protected internal Point3[] Corners
        {
            get { return corners; }
            set { corners = value; }
        }
        #endregion

        #region IDataSink
        public void Receive(Vector3 orientation)
        {
            EulerRotation rotation = new EulerRotation(orientation.ToArray());

            for (int i = 0; i < cornerTotal; ++i)
            { rotation.Rotate(corners[i].AsArray(), true); }
        }
        #endregion

        #region IDrawingVisitor
        /// <summary>
        /// Translates all corners. 
        /// </summary>
        public void Visit(Point3 off)
        {
            for (int i = 0; i < cornerTotal; ++i)
                corners[i] += off;
        }
        #endregion
    }

    /// <summary>
    /// Line segment given by its two endpoints.
    /// </summary>
    public class Segment : IDrawingVisitor, IDataSink
    {
        #region Constructors
        /// <summary>
        /// Number of endpoints.
        /// </summary>
        const int endpointTotal = 2;
        // Array of vertices
        private Point3[] endpoints = new Point3[endpointTotal];

        #region Constructors

        /// <summary>
        /// Initalizes a segment of the given width centered on the origin. 
        /// </summary>
        public Segment(double width)
        {
            // As in Box, the width is halved, so width 10 gives endpoints at x = 5 and x = -5 on
            // the x axis.
            width *= 0.5;
            endpoints[0] = new Point3(width, 0, 0);
            endpoints[1] = new Point3(-width, 0, 0);
        }

        /// <summary>
        /// Endpoint 0 is the positive extent and endpoint 1 the negative one, each stored as a
        /// clone.
        /// </summary>
        public Segment(Point3 extent_pos, Point3 extent_neg)
        {
            endpoints[0] = extent_pos.Clone();
            endpoints[1] = extent_neg.Clone();
        }
        #endregion
        #endregion

        #region Accessors         
        protected internal int EndpointCount
        {
            get { return endpointTotal; }
        }
        /// <summary>
        /// Hands out the internal array itself, and the loops here assume it keeps two entries.
        /// </summary>
        protected internal Point3[] Endpoints
        {
            get { return endpoints; }
            set { endpoints = value; }
        }
        #endregion

        #region IDataSink
        public void Receive(Vector3 orientation)
        {
            EulerRotation rotation = new EulerRotation(orientation.ToArray());

            for (int i = 0; i < endpointTotal; ++i)
            { rotation.Rotate(endpoints[i].AsArray(), true); }
        }
        #endregion

        #region IDrawingVisitor
        /// <summary>
        /// Translates both endpoints. 
        /// </summary>
        public void Visit(Point3 off)
        {
            for (int i = 0; i < endpointTotal; ++i)
                endpoints[i] += off;
        }
        #endregion
    }
}
