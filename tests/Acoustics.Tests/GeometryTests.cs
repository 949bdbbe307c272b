/*
 * Tests for the geometry helpers: point and vector arithmetic, copying and binary serialization,
 * Euler rotations and their inverses, and poses taken relative to a base pose and back. They also
 * cover bounding boxes, conversion to polar angles, spherical sampling grids with their cell
 * indexing and four-point interpolation, and the sine, cosine and Bessel lookups. Expected values
 * are worked out by hand. Serialization tests write into a BinaryBuffer, rewind it with
 * SetPosition(0) and read the values back in the order written.
 */
using System;
using Xunit;
using Mode = Acoustics.SphericalMath.GridMode;

namespace Acoustics.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Multiplying by this turns degrees into radians.
        /// </summary>
        const double Deg = Math.PI / 180;

        /// <summary>
        /// Compares element by element against an absolute tolerance and names the failing index in
        /// the message.
        /// </summary>
        static void Near(double[] want, double[] got, double tolerance = 1e-9)
        {
            Assert.Equal(want.Length, got.Length);
            for (int i = 0; i < want.Length; i++)
                Assert.True(Math.Abs(want[i] - got[i]) <= tolerance, $"[{i}] want {want[i]}, got {got[i]}");
        }

        static double[] Of(Point3 p) => new[] { p[0], p[1], p[2] };
        static double[] Of(Vector3 v) => new[] { v[0], v[1], v[2] };

        // ---- Point3, Vector3 ----

        [Fact]
        public void Point3OperatorsLengthAndCopies()
        {
            Point3 a = new Point3(1, 2, 3), b = new Point3(4, -1, 0.5);
            Near(new[] { 5, 1, 3.5 }, Of(a + b));
            Near(new[] { -3, 3, 2.5 }, Of(a - b));
            Near(new[] { 2.0, 4, 6 }, Of(a * 2));
            Assert.True(a == new Point3(1, 2, 3));
            Assert.True(a != b);
            // Length is the Euclidean norm, sqrt(1 + 4 + 4) = 3.
            Assert.Equal(3, new Point3(1, 2, -2).Length, 12);
            // Clone and ToArray both give copies, so writing into them leaves a unchanged, unlike
            // AsArray below.
            Point3 c = a.Clone();
            c[0] = 9;
            a.ToArray()[1] = 9;
            Near(new[] { 1.0, 2, 3 }, Of(a));
            // AsArray is the live array: writing into it moves the point.
            a.AsArray()[2] = 7;
            Assert.Equal(7, a[2]);
        }

        [Fact]
        public void Point3AndVector3SerializeAndDeserialize()
        {
            BinaryBuffer buffer = new BinaryBuffer();
            new Point3(1.5, -2, 1e-3).Serialize(buffer);
            new Vector3(4, 5, -6.25).Serialize(buffer);
            Assert.Equal(48, buffer.ToBytes().Length);
            buffer.SetPosition(0);
            Point3 p = new Point3();
            Vector3 v = new Vector3();
            // Deserialize returns 0 after reading a triple, and the point comes back first because
            // it was written first.
            Assert.Equal(0, p.Deserialize(buffer));
            Assert.Equal(0, v.Deserialize(buffer));
            Near(new[] { 1.5, -2, 1e-3 }, Of(p));
            Near(new[] { 4, 5, -6.25 }, Of(v));
            Vector3 w = v.Clone();
            w[0] = 0;
            // Only the AsArray write reaches v, because Clone and ToArray hand out copies, so v
            // ends as 4, 5, 1.
            v.ToArray()[1] = 0;
            v.AsArray()[2] = 1;
            Near(new[] { 4, 5, 1.0 }, Of(v));
        }

        // ---- EulerRotation ----

        [Theory]
        // The first angle turns about z, the second about x, the third about y.
        [InlineData(1, 0, 0, 1, 0, 0, 0, 1, 0)]
        [InlineData(0, 1, 0, 0, 1, 0, 0, 0, -1)]
        [InlineData(0, 0, 1, 1, 0, 0, 0, 0, 1)]
        public void EulerRotationQuarterTurns(double a1, double a2, double a3, double x, double y, double z, double rx, double ry, double rz)
        {
            // Angles arrive in quarter turns. In the second row, a quarter turn of the second
            // angle, about x, takes +y to -z.
            EulerRotation rotation = new EulerRotation(a1 * Math.PI / 2, a2 * Math.PI / 2, a3 * Math.PI / 2);
            double[] v = { x, y, z };
            rotation.Rotate(v, false);
            Near(new[] { rx, ry, rz }, v);
            // The clockwise flag turns back.
            rotation.Rotate(v, true);
            Near(new[] { x, y, z }, v);
        }

        [Fact]
        public void EulerRotationInPlaceMatchesRotateAndKeepsLength()
        {
            EulerRotation rotation = new EulerRotation(new[] { 0.3, -0.7, 1.1 });
            double[] v = { 1, -2, 0.5 };
            rotation.Rotate(v, true);
            double x = 1, y = -2, z = 0.5;
            rotation.RotateInPlace(ref x, ref y, ref z, true);
            Near(v, new[] { x, y, z });
            // The rotation keeps the length sqrt(1 + 4 + 0.25). The NotEqual check shows x really
            // moved, so the turn back below is not a no-op.
            Assert.Equal(Math.Sqrt(5.25), Math.Sqrt(x * x + y * y + z * z), 12);
            Assert.NotEqual(1, x, 3);
            rotation.RotateInPlace(ref x, ref y, ref z, false);
            Near(new[] { 1, -2, 0.5 }, new[] { x, y, z });
        }

        [Theory]
        [InlineData(0.2, 0.4, -0.6, 0.5, -0.3, 0.9)]
        // The combined middle angle is exactly a quarter turn (gimbal lock).
        [InlineData(0, 0.5, 0.4, 0.2, Math.PI / 2 - 0.5, 0)]
        public void EulerRotationInverseRotateCombinesAnglesAndBack(double s1, double s2, double s3, double o1, double o2, double o3)
        {
            double[] start = { s1, s2, s3 };
            EulerRotation outer = new EulerRotation(o1, o2, o3);
            double[] angles = (double[])start.Clone();
            // InverseRotate replaces the three angles in place with those of the combined turn.
            outer.InverseRotate(angles, false);
            // The combined angles turn a vector as the start angles followed by the outer rotation.
            double[] v1 = { 0.3, 1, -2 }, v2 = { 0.3, 1, -2 };
            new EulerRotation(angles).Rotate(v1, false);
            new EulerRotation(start).Rotate(v2, false);
            outer.Rotate(v2, false);
            Near(v2, v1);
            double a = angles[0], b = angles[1], c = angles[2];
            // With the clockwise flag, InverseRotateInPlace takes the outer rotation off again and
            // recovers the start angles.
            outer.InverseRotateInPlace(ref a, ref b, ref c, true);
            Near(start, new[] { a, b, c });
        }

        // ---- Pose ----

        [Fact]
        public void PoseSubtractAndAddAreInverse()
        {
            Pose basePose = new Pose();
            basePose.Origin = new Point3(1, 0, 0);
            basePose.Orientation = new Vector3(0, 0, Math.PI / 2);
            Pose pose = new Pose();
            pose.Origin = new Point3(1, 0, 2);
            // Relative to the base: (0, 0, 2) turned back a quarter about y is (2, 0, 0), and the
            // orientation is the base's turned back.
            pose.Subtract(basePose);
            Near(new[] { 2.0, 0, 0 }, Of(pose.Origin));
            Near(new[] { 0, 0, -Math.PI / 2 }, Of(pose.Orientation));
            // Add undoes Subtract, restoring both the origin and the zero orientation.
            pose.Add(basePose);
            Near(new[] { 1.0, 0, 2 }, Of(pose.Origin));
            Near(new[] { 0.0, 0, 0 }, Of(pose.Orientation));

            Pose general = new Pose();
            general.Origin = new Point3(-1, 0.5, 2);
            general.Orientation = new Vector3(0.4, -0.2, 0.7);
            // The same round trip on a pose with every component nonzero, run on a clone so the
            // original stays as the reference.
            Pose copy = general.Clone();
            copy.Subtract(basePose);
            copy.Add(basePose);
            Near(Of(general.Origin), Of(copy.Origin));
            Near(Of(general.Orientation), Of(copy.Orientation));
        }

        [Fact]
        public void PoseCloneAndSerialization()
        {
            Pose pose = new Pose();
            pose.Origin = new Point3(1, 2, 3);
            pose.Orientation = new Vector3(0.1, 0.2, 0.3);
            Pose copy = pose.Clone();
            // Writing into the clone leaves the original untouched, so Clone copies the Point3 and
            // Vector3 rather than sharing them.
            copy.Origin[0] = 9;
            copy.Orientation[0] = 9;
            Assert.Equal(1, pose.Origin[0]);
            Assert.Equal(0.1, pose.Orientation[0]);
            BinaryBuffer buffer = new BinaryBuffer();
            pose.Serialize(buffer);
            buffer.SetPosition(0);
            Pose read = new Pose();
            Assert.Equal(0, read.Deserialize(buffer));
            Near(new[] { 1.0, 2, 3 }, Of(read.Origin));
            Near(new[] { 0.1, 0.2, 0.3 }, Of(read.Orientation));
        }

        // ---- BoundingBox ----

        [Fact]
        public void BoundingBoxIncludeAndMergeGrowTheBox()
        {
            // A box built from one point spans just that point. Include widens each axis
            // separately, giving min (-2, 1, 0.5) and max (1, 3, 1).
            BoundingBox box = new BoundingBox(new Point3(1, 1, 1));
            box.Include(new Point3(-2, 3, 0.5));
            box.Include(new Point3(0, 2, 0.8));
            Near(new[] { -2, 1, 0.5 }, Of(box.Min));
            Near(new[] { 1.0, 3, 1 }, Of(box.Max));
            BoundingBox other = new BoundingBox(new Point3(0, -4, 0.7));
            other.Include(new Point3(5, 0, 0.9));
            // Merge takes the smaller minimum and the larger maximum on each axis.
            box.Merge(other);
            Near(new[] { -2, -4, 0.5 }, Of(box.Min));
            Near(new[] { 5.0, 3, 1 }, Of(box.Max));
            other = new BoundingBox(new Point3(6, 0, 2));
            // This merge extends Max to (6, 3, 2), and the box reports Valid afterwards.
            other.State = BoundingBox.BoxState.Valid;
            box.Merge(other);
            Near(new[] { 6.0, 3, 2 }, Of(box.Max));
            Assert.Equal(BoundingBox.BoxState.Valid, box.State);
        }

        [Fact]
        public void BoundingBoxCornersAndBounds()
        {
            BoundingBox box = new BoundingBox(new Point3(-1, -2, -3));
            box.Include(new Point3(1, 2, 3));
            Point3[] corners = box.GetCorners();
            // The corners come in a fixed order: Min, Max, then the six mixed corners in this
            // sequence.
            double[][] want = {
                new double[] { -1, -2, -3 }, new double[] { 1, 2, 3 }, new double[] { 1, -2, 3 }, new double[] { -1, -2, 3 },
                new double[] { 1, 2, -3 }, new double[] { -1, 2, -3 }, new double[] { 1, -2, -3 }, new double[] { -1, 2, 3 } };
            for (int i = 0; i < 8; i++)
                Near(want[i], Of(corners[i]));
            // GetBound hands back the box's own Min and Max objects, not copies. A kind outside
            // the enum gives null.
            Assert.Same(box.Min, box.GetBound(BoundingBox.BoundKind.Min));
            Assert.Same(box.Max, box.GetBound(BoundingBox.BoundKind.Max));
            Assert.Null(box.GetBound((BoundingBox.BoundKind)5));
        }

        // ---- Spherical grids ----

        [Theory]
        [InlineData(1, 0, 0, 0, 90, 0)]
        [InlineData(-1, 0, 1, 0, 90, 135)]
        [InlineData(-1, 0, -1, 0, 90, 225)]
        [InlineData(1, 0, -1, 0, 90, 315)]
        [InlineData(0, 0, 2, 0, 90, 90)]
        [InlineData(-2, 0, 0, 0, 90, 180)]
        [InlineData(0, -3, 0, 0, 0, 0)]
        [InlineData(1, 1, 0, 0, 135, 0)]
        // A quarter turn by the third angle, turned back, takes +x to -z.
        [InlineData(1, 0, 0, 90, 90, 270)]
        [InlineData(1e-7, 0, 0, 0, 0, 0)]
        public void ToPolarAngles(double x, double y, double z, double turn, double theta, double phi)
        {
            // From the cases, theta is the angle from -y: (0, -3, 0) gives 0 and (1, 1, 0) gives
            // 135. Phi runs from +x toward +z around y: (0, 0, 2) gives 90 and (1, 0, -1) gives
            // 315. A vector only 1e-7 long gives 0 for both.
            SphericalMath.ToPolarAngles(new[] { x, y, z }, new[] { 0, 0, turn * Deg }, out double t, out double p);
            Assert.Equal(theta * Deg, t, 9);
            Assert.Equal(phi * Deg, p, 9);
        }

        /// <summary>
        /// The samples are 5 degrees apart. Theta 12.5 is 2.5 steps, so rows 2 and 3 with fraction
        /// 0.5. Phi 357.5 is 71.5 steps, so columns 71 and 0, wrapping past the last column. Theta
        /// 180 is row 36 for both rows with fraction 0, and phi 91 gives columns 18 and 19 with
        /// fraction 0.2.
        /// </summary>
        [Theory]
        [InlineData(12.5, 357.5, 2, 3, 0.5, 71, 0, 0.5)]
        [InlineData(180, 91, 36, 36, 0, 18, 19, 0.2)]
        public void GetSampleIndices(double theta, double phi, int r0, int r1, double rf, int c0, int c1, double cf)
        {
            SphericalMath.GetSampleIndices(theta * Deg, phi * Deg, out int row0, out int row1, out double rowFraction, out int column0, out int column1, out double columnFraction);
            Assert.Equal(new[] { r0, r1, c0, c1 }, new[] { row0, row1, column0, column1 });
            Assert.Equal(rf, rowFraction, 4);
            Assert.Equal(cf, columnFraction, 4);
        }

        /// <summary>
        /// At 10-degree steps a full sphere has 19 latitude rows. Longitude 0 keeps every row and
        /// each other longitude drops both poles, so None gives 19 + 35 * 17 = 614 cells. A
        /// hemisphere keeps its equator and drops only the pole, 10 + 35 * 9 = 325. Vertical gives
        /// 19 + 18 * 17 = 325, Horizontal on a hemisphere 10 + 18 * 9 = 172, and Quarter 19 + 9 *
        /// 17 = 172.
        /// </summary>
        [Theory]
        [InlineData(Mode.None, false, 36, 19, 614)]
        [InlineData(Mode.None, true, 36, 10, 325)]
        [InlineData(Mode.Vertical, false, 19, 19, 325)]
        [InlineData(Mode.Horizontal, true, 19, 10, 172)]
        [InlineData(Mode.Quarter, false, 10, 19, 172)]
        [InlineData(Mode.Axial, false, 1, 19, 19)]
        public void GridSpecCounts(Mode mode, bool hemisphere, int longitudes, int latitudes, int cells)
        {
            SphericalMath.GridSpec grid = new SphericalMath.GridSpec(mode, hemisphere, 10, 10);
            Assert.Equal(longitudes, grid.GetLongitudeCount());
            Assert.Equal(latitudes, grid.GetLatitudeCount());
            Assert.Equal(cells, grid.GetCellCount());
            grid.GetIndices(out short[] lat, out short[] lon);
            Assert.Equal(cells, lat.Length);
            // Cells are ordered by longitude, so the last cell belongs to the last longitude.
            Assert.Equal(longitudes - 1, lon[cells - 1]);
        }

        [Fact]
        public void GridSpecIndicesAnglesAndPoles()
        {
            SphericalMath.GridSpec grid = new SphericalMath.GridSpec(Mode.None, false, 10, 10);
            grid.GetIndices(out short[] lat, out short[] lon);
            // Longitude 0 keeps all 19 rows; every other longitude drops both poles.
            Assert.Equal(new short[] { 17, 18, 1, 1 }, new[] { lat[17], lat[18], lat[19], lon[19] });
            // Longitude 1 starts right after longitude 0's 19 cells, at index 19. A pole row at
            // any longitude maps to longitude 0's cell, so (5, 0) is 0 and (5, 18) is 18. The last
            // cell, (35, 17), is 613.
            Assert.Equal(19, grid.GetIndexAt(1, 1));
            Assert.Equal(0, grid.GetIndexAt(5, 0));
            Assert.Equal(18, grid.GetIndexAt(5, 18));
            Assert.Equal(613, grid.GetIndexAt(35, 17));
            grid.GetAngles(out double[] latAngles, out double[] lonAngles);
            // Index 19 is longitude 1 at row 1, so both of its angles are 10 degrees.
            Assert.Equal(10 * Deg, latAngles[19], 12);
            Assert.Equal(10 * Deg, lonAngles[19], 12);
            // On a hemisphere the last row is the equator and is kept for every longitude.
            grid.IsHemisphere = true;
            // Longitude 0 now holds rows 0 to 9 at indices 0 to 9. Longitude 1 starts at 10 with
            // row 1, so its row 9 is 18.
            Assert.Equal(18, grid.GetIndexAt(1, 9));
            // Horizontal grids start their longitudes at 90 degrees.
            grid.Mode = Mode.Horizontal;
            grid.GetAngles(out latAngles, out lonAngles);
            Assert.Equal(90 * Deg, lonAngles[0], 12);
            // On this hemisphere grid index 10 is the first cell of longitude 1, at 90 + 10
            // degrees.
            Assert.Equal(100 * Deg, lonAngles[10], 12);
        }

        /// <summary>
        /// Indices come as two rows at the lower longitude, then the same two rows at the next one.
        /// At 12 and 47 degrees, longitudes 1 and 2 get weights 0.8 and 0.2, and rows 4 and 5 get
        /// 0.3 and 0.7. Longitude 1 starts at 19 with row 1, so its rows 4 and 5 are 22 and 23, and
        /// the products give 0.24, 0.56, 0.06 and 0.14. At 355 degrees the next longitude wraps to
        /// 0, whose rows 4 and 5 are cells 4 and 5.
        /// </summary>
        [Theory]
        [InlineData(Mode.None, 355, 45, 600, 601, 4, 5, 0.25, 0.25, 0.25, 0.25)]
        [InlineData(Mode.None, 12, 47, 22, 23, 39, 40, 0.24, 0.56, 0.06, 0.14)]
        // Quarter folds 205 to 25 degrees, Vertical 335 to 25, Horizontal 5 to 85; Axial uses longitude 0.
        [InlineData(Mode.Quarter, 205, 35, 38, 39, 55, 56, 0.25, 0.25, 0.25, 0.25)]
        [InlineData(Mode.Vertical, 335, 35, 38, 39, 55, 56, 0.25, 0.25, 0.25, 0.25)]
        [InlineData(Mode.Horizontal, 5, 35, 140, 141, 157, 158, 0.25, 0.25, 0.25, 0.25)]
        [InlineData(Mode.Axial, 123, 35, 3, 4, 3, 4, 0.5, 0.5, 0, 0)]
        public void GridSpecInterpolation(Mode mode, double longitude, double latitude, int i0, int i1, int i2, int i3, double w0, double w1, double w2, double w3)
        {
            SphericalMath.GridSpec grid = new SphericalMath.GridSpec(mode, false, 10, 10);
            Assert.Equal(0, grid.GetInterpolation(longitude * Deg, latitude * Deg, out int[] indices, out double[] weights));
            Assert.Equal(new[] { i0, i1, i2, i3 }, indices);
            Near(new[] { w0, w1, w2, w3 }, weights, 1e-9);
            // The four weights sum to one in every row. In the Axial row the second pair repeats
            // the first with zero weight.
            Assert.Equal(1, weights[0] + weights[1] + weights[2] + weights[3], 12);
        }

        [Fact]
        public void GridSpecHemisphereRejectsLowerHalf()
        {
            SphericalMath.GridSpec grid = new SphericalMath.GridSpec(Mode.None, true, 10, 10);
            // Latitude 100 degrees lies below the equator, so a hemisphere grid returns -1 and
            // leaves all four weights at zero.
            Assert.Equal(-1, grid.GetInterpolation(0, 100 * Deg, out int[] indices, out double[] weights));
            Assert.Equal(new double[4], weights);
        }

        [Fact]
        public void GridSpecSerializeDeserializeAndCompare()
        {
            SphericalMath.GridSpec grid = new SphericalMath.GridSpec(Mode.Quarter, true, 15, 7.5);
            BinaryBuffer buffer = new BinaryBuffer();
            grid.Serialize(buffer);
            // A sentinel written after the grid shows that Deserialize stops exactly at the grid's
            // end.
            buffer.WriteInt32(12345);
            byte[] bytes = buffer.ToBytes();
            // size, version, revision, mode code (Quarter is 1 on file), options, two steps
            Assert.Equal(32, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(1, BitConverter.ToInt32(bytes, 8));
            Assert.Equal(1, BitConverter.ToInt32(bytes, 12));
            buffer.SetPosition(0);
            SphericalMath.GridSpec read = new SphericalMath.GridSpec();
            Assert.Equal(0, read.Deserialize(buffer));
            Assert.Equal(12345, buffer.ReadInt32());
            Assert.True(read.IsSameAs(grid));
            // Quarter with 15 and 7.5 degree steps has 7 longitudes and 13 latitude rows. The six
            // longitudes after the first each drop the pole, giving 7 * 13 - 6 = 85.
            Assert.Equal(7 * 13 - 6, read.GetCellCount());
            read.LatitudeStep = 10;
            // Changing a single step makes IsSameAs false, so the steps take part in the
            // comparison.
            Assert.False(read.IsSameAs(grid));
            Assert.True(grid.Clone().IsSameAs(grid));
        }

        [Fact]
        public void GridSpecRunExampleRunsToItsEnd()
        {
            // Passes as long as the example finishes without throwing.
            SphericalMath.GridSpec.RunExample();
        }

        // ---- Lookups ----

        [Theory]
        [InlineData(0.5, 1e-6)]
        [InlineData(-2.0, 1e-6)]
        [InlineData(3.0, 1e-6)]
        // Outside -pi..pi the angle is reduced first and rounded to the 0.01 step.
        [InlineData(7.0, 5e-3)]
        [InlineData(-10.0, 5e-3)]
        public void SineAndCosineTablesLookUp(double angle, double tolerance)
        {
            // Both tables use a 0.01 step and are checked against Math.Sin and Math.Cos at the
            // same angle.
            Assert.Equal(Math.Sin(angle), new SineTable(0.01).Lookup(angle), tolerance);
            Assert.Equal(Math.Cos(angle), new CosineTable(0.01).Lookup(angle), tolerance);
        }

        /// <summary>
        /// Reference values of J1 at 1, 2 and 10. J1 is odd, so negative arguments give the negated
        /// values and 0 gives 0.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 0.4400505857449335)]
        [InlineData(2, 0.5767248077568734)]
        [InlineData(-2, -0.5767248077568734)]
        [InlineData(10, 0.04347274616886144)]
        [InlineData(-10, -0.04347274616886144)]
        public void BesselJ1(double x, double j1)
        {
            Assert.Equal(j1, BesselApproximation.EvaluateBessel(x), 1e-7);
        }
    }
}
