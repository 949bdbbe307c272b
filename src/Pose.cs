namespace Acoustics
{
    /// <summary>
    /// The vector and the orientation combined together in a coord sys
    /// </summary>
    public class Pose : IDeserializer, ISerializer
    {
        /// <summary>
        /// wcs base, start of a "sCoordSys"
        /// </summary>
        private Point3 origin = new Point3();

        /// <summary>
        /// direction of positive z
        /// </summary>
        private Vector3 orientation = new Vector3();

        /// <summary>
        /// PUBLIC
        /// </summary>
        public Pose()
        {
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        public Pose Clone()
        {
            // Origin is copied through Clone and Orientation through Clone before being assigned to
            // the new pose.
            var cs = new Pose();

            cs.Origin = origin.Clone();
            cs.Orientation = orientation.Clone();
            return cs;
        }

        /// <summary>
        /// Origin Vector
        /// </summary>
        public Point3 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        /// <summary>
        /// Rotation vector
        /// </summary>
        public Vector3 Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        /// <summary>
        /// PUBLIC
        /// required for IDeserializer
        /// </summary>
        /// <param name="reader"></param>
        public int Deserialize(IDataReader reader)
        {
            // The read order must match Serialize, origin then orientation. The return value is
            // always 0.
            origin.Deserialize(reader);
            orientation.Deserialize(reader);
            return 0;
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(IDataWriter writer)
        {
            // This write order is the data format that Deserialize expects.
            origin.Serialize(writer);
            orientation.Serialize(writer);
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="bcs"></param>
        public void Subtract(Pose bcs)
        {
            //' Do an inverse transformation on a copy
            //' of the unit z axis using the bcs' rotation matrix
            //' and then use the real origin to give the new LAS system
            //' derotation
            var temp = new EulerRotation();
            // The order is translate, then derotate. This reverses Add, which rotates first and
            // translates second.
            temp.SetAngles(bcs.Orientation[0], bcs.Orientation[1], bcs.Orientation[2]);
            for (int i = 0; i <= 2; i++)
            {
                origin[i] = origin[i] - bcs.Origin[i];
            }
            // Rotate writes its result into the array it is given; the clockwise flag applies the
            // transposed matrix.
            temp.Rotate(origin.AsArray(), true);

            //' Do another inverse transformation on unit z
            //' axis using the inverse of the rotation
            //' matrix we just derotated ourself by.  This
            //' gives us the New Z axis
            temp.InverseRotate(orientation.AsArray(), true);
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="bcs"></param>
        public void Add(Pose bcs)
        {
            // Do a transformation on a copy of the unit z
            // axis using the bcs' rotation matrix and
            // then add its rotation matrix
            var temp = new EulerRotation();
            // Rotation is applied before the offset, so the stored origin is first expressed in
            // the axes of bcs and then shifted by its origin.
            temp.SetAngles(bcs.Orientation[0], bcs.Orientation[1], bcs.Orientation[2]);
            temp.Rotate(origin.AsArray(), false);
            for (int i = 0; i <= 2; i++)
            {
                origin[i] = origin[i] + bcs.Origin[i];
            }
            // The orientation angles are combined with the rotation of bcs through ExtractAngles,
            // not rotated as a vector.
            temp.InverseRotate(orientation.AsArray(), false);
        }
    }
}
