namespace Acoustics
{
    /// <summary>
    /// Class for handling a bounding Box
    /// </summary>
    public class BoundingBox
    {
        /// <summary>
        /// default: BoxState.Invalid
        /// </summary>
        private BoxState state;

        /// <summary>
        /// box minimum values
        /// </summary>
        private Point3 min = new Point3(0.0, 0.0, 0.0);

        /// <summary>
        /// box maximum values
        /// </summary>
        private Point3 max = new Point3(0.0, 0.0, 0.0);
        // -------------------------------------PUBLIC ZONE-------------------------------------

        /// <summary>
        /// constructor
        /// </summary>
        public BoundingBox()
        { }

        /// <summary>
        /// PUBLIC constructor
        /// </summary>
        /// <param name="orig">source point for both minimum and maximum box vector point values</param>
        public BoundingBox(Point3 orig)
        {
            // Both bounds start equal to the given point, so the box has zero size until it is
            // changed.
            min = orig.Clone();
            max = orig.Clone();
        }
        /// <summary>
        /// sets both minimum and maximum box values to the supplied point
        /// </summary>
        /// <param name="orig">source point for both minimum and maximum box vector point values</param>
        public void SetBounds(Point3 orig)
        {
            // Resets the box to a single point and leaves State as it was.
            min = orig.Clone();
            max = orig.Clone();
        }

        /// <summary>
        /// Min get accessor
        /// </summary>
        public Point3 Min
        {
            get { return min; }
        }

        /// <summary>
        /// Max get acessor
        /// </summary>
        public Point3 Max
        {
            get { return max; }
        }

        /// <summary>
        /// get accessor
        /// </summary>
        public BoxState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="kind"></param>
        public Point3 GetBound(BoundKind kind)
        {
            // Unknown enum values (for example a cast integer) give null, so callers must check
            // before indexing the result.
            switch (kind)
            {
                case BoundKind.Min:
                    {
                        return min;
                    }
                case BoundKind.Max:
                    {
                        return max;
                    }
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns the structure of corners
        /// </summary>
        public Point3[] GetCorners()
        {
            // The array order always follows the CornerIndex order, so result[k] is the same point
            // as GetCorner((CornerIndex)k).
            Point3[] result = new Point3[8];
            result[0] = GetCorner(CornerIndex.Corner0);
            result[1] = GetCorner(CornerIndex.Corner1);
            result[2] = GetCorner(CornerIndex.Corner2);
            result[3] = GetCorner(CornerIndex.Corner3);
            result[4] = GetCorner(CornerIndex.Corner4);
            result[5] = GetCorner(CornerIndex.Corner5);
            result[6] = GetCorner(CornerIndex.Corner6);
            result[7] = GetCorner(CornerIndex.Corner7);
            return result;
        }

        /// <summary>
        /// Returns the actual coordinates of the supplied corner
        /// </summary>
        /// <param name="corner"></param>
        public Point3 GetCorner(CornerIndex corner)
        {
            // A new Point3 is filled in, so changing the returned corner never changes min or max.
            var result = new Point3();

            // Each corner takes each axis from either min or max. Corner0 is all min and Corner1
            // is all max. The other six are the mixed cases, in this fixed order rather than in
            // binary-count order.
            switch (corner)
            {
                case CornerIndex.Corner0:
                    {
                        result[0] = min[0];
                        result[1] = min[1];
                        result[2] = min[2];
                        break;
                    }
                case CornerIndex.Corner1:
                    {
                        result[0] = max[0];
                        result[1] = max[1];
                        result[2] = max[2];
                        break;
                    }
                case CornerIndex.Corner2:
                    {
                        result[0] = max[0];
                        result[1] = min[1];
                        result[2] = max[2];
                        break;
                    }
                case CornerIndex.Corner3:
                    {
                        result[0] = min[0];
                        result[1] = min[1];
                        result[2] = max[2];
                        break;
                    }
                case CornerIndex.Corner4:
                    {
                        result[0] = max[0];
                        result[1] = max[1];
                        result[2] = min[2];
                        break;
                    }
                case CornerIndex.Corner5:
                    {
                        result[0] = min[0];
                        result[1] = max[1];
                        result[2] = min[2];
                        break;
                    }
                case CornerIndex.Corner6:
                    {
                        result[0] = max[0];
                        result[1] = min[1];
                        result[2] = min[2];
                        break;
                    }
                case CornerIndex.Corner7:
                    {
                        result[0] = min[0];
                        result[1] = max[1];
                        result[2] = max[2];
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// Expand the bounding box to include the parameter point
        /// min and max are grown to cope if necessary
        /// </summary>
        /// <param name="point"></param>
        public void Include(Point3 point)
        {
            // Axes 0 to 2 are handled on their own; a comparison on one axis never affects
            // another.
            for (int i = 0; i <= 2; i++)
            {
                if (point[i] < min[i])
                {
                    min[i] = point[i];
                }
                if (point[i] > max[i])
                {
                    max[i] = point[i];
                }
            }
        }

        /// <summary>
        /// Expand the bounding box to include the parameter box
        /// </summary>
        /// <param name="other"></param>
        public void Merge(BoundingBox other)
        {
            // State is only ever set to Valid here; nothing in this method sets it back to
            // Invalid.
            if (other.State == BoxState.Valid)
            {
                state = BoxState.Valid;
            }
            // Per-axis loop, with the same comparisons as Include but reading the other box's
            // Min and Max.
            for (int i = 0; i <= 2; i++)
            {
                if (other.Min[i] < min[i])
                {
                    min[i] = other.Min[i];
                }
                if (other.Max[i] > max[i])
                {
                    max[i] = other.Max[i];
                }
            }
        }

        public enum BoundKind
        {
            /// <summary>
            /// Max is 0, so default(BoundKind) is Max, not Min.
            /// </summary>
            Max = 0,
            Min
        }
        public enum BoxState
        {
            /// <summary>
            /// Invalid is 0, so a newly constructed box reports Invalid until State is set.
            /// </summary>
            Invalid = 0,
            Valid
        }
        public enum CornerIndex
        {
            Corner0,
            Corner1,
            Corner2,
            Corner3,
            Corner4,
            Corner5,
            Corner6,
            Corner7
        }
    }
}
