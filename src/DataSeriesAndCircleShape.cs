/*
 * Builds point geometry for shapes that are then rotated and moved in place. DataSeries holds
 * values and lays them out as points around a circle, with each point's distance from the center
 * equal to its value. Each value change sets a dirty flag, so UpdatePoints rebuilds the points
 * only when needed, and Receive rebuilds before rotating. CircleShape computes its vertices and
 * optional markers once at construction. Its Receive then rotates them, and Visit translates them,
 * together with its center, and both Receive methods build an EulerRotation from a Vector3
 * orientation.
 */
using System;
using System.Collections.Generic;

namespace Acoustics
{
	// Series of values laid out around a circle.
	public class DataSeries : IDataSink
	{
		private double[]	values;
		private Point3[]	points;
		/// <summary>
		/// Set by every change to values made through this class and cleared only by UpdatePoints.
		/// Assigning Points directly leaves it unchanged.
		/// </summary>
		private bool		isDirty;

		protected internal DataSeries() : base() { this.isDirty = true; }
		public DataSeries(int count) : base() { this.isDirty = true; this.values = new double[count]; }

		#region Properties and Streaming
		protected internal double[] Values { get { return this.values; } set { this.values = value; this.isDirty = true; } }
		protected internal Point3[] Points { get { return this.points; } set { this.points = value; } }
		#endregion
		#region Manipulation
		public void SetValue(int index, double value)
		{
			this.values[index] = value;
			this.isDirty = true;
		}
		/// <summary>
		/// Allocates a new array and copies each element into it, so changing the copy leaves the
		/// series untouched.
		/// </summary>
		public void CopyValues(out double[] copy) { copy = new double[this.values.Length]; this.values.CopyTo(copy, 0); }
		public double Minimum()
		{
			// Starts from the first element, so an empty array throws IndexOutOfRangeException.
			// Maximum works the same way.
			double minimum = this.values[0];
			for (int i = 0; i < this.values.Length; i++)
				if (this.values[i] < minimum)
					minimum = this.values[i];
			return minimum;
		}
		public double Maximum()
		{
			double maximum = this.values[0];
			for (int i = 0; i < this.values.Length; i++)
				if (this.values[i] > maximum)
					maximum = this.values[i];
			return maximum;
		}
		public void Normalize(double level, double range)
		{
			for (int i = 0; i < this.values.Length; i++)
			{
				// Values below level - range are clamped to that floor, and the span from the
				// floor up to level maps onto 0..1. Example: level 0 and range 60 turn -80 into 0,
				// -30 into 0.5 and 0 into 1. Nothing is clamped at the top, so 10 becomes about
				// 1.17.
				double floor = level - range;
				if (this.values[i] < floor)
					this.values[i] = floor;
				this.values[i] = (this.values[i] - floor)/range;
			}
			this.isDirty = true;
		}
		public void MapRange(double sourceMax, double sourceMin, double targetMax, double targetMin, bool clampHigh, bool clampLow)
		{
			for (int i = 0; i < this.values.Length; i++)
			{
				// Linear map from the source interval onto the target interval. Example: source
				// 0..100 onto target 0..1 turns 50 into 0.5. Equal source bounds make sourceRange zero, and
				// the scale becomes infinite or NaN.
				double sourceRange = sourceMax - sourceMin;
				double targetRange = targetMax - targetMin;
				double scale = targetRange/sourceRange;
				this.values[i] = (this.values[i] - sourceMin)*scale + targetMin;
				// Clamping is optional for each side and is tested after mapping, against the
				// target bounds.
				if (clampHigh && this.values[i] > targetMax)
					this.values[i] = targetMax;
				if (clampLow && this.values[i] < targetMin)
					this.values[i] = targetMin;
			}
			this.isDirty = true;
		}
		#endregion
		#region Rendering
		protected internal void UpdatePoints()
		{
			if (!this.isDirty)
				return;
			// Point i sits at angle i*2π/n in the x-z plane, with x from the sine and z from the
			// cosine, so index 0 lies on the z axis. Example: with 4 values, index 1 has angle π/2
			// and lands at (value, 0, 0), while a negative value lands on the opposite side.
			this.points = new Point3[this.values.Length];
			for (int i = 0; i < this.values.Length; i++)
			{
				this.points[i] = new Point3();
				double angle = (double)i*2*Math.PI/(double)this.values.Length;
				this.points[i][0] = this.values[i]*Math.Sin(angle);
				this.points[i][1] = 0.0;
				this.points[i][2] = this.values[i]*Math.Cos(angle);
			}
			this.isDirty = false;
		}
		public void Receive(Vector3 orientation)
		{
			// Rebuilds first if any value changed, so the rotation is applied to points that match
			// the current values.
			this.UpdatePoints();
			EulerRotation rotation = new EulerRotation(orientation.ToArray());
			for (int i = 0; i < this.values.Length; i++)
				rotation.Rotate(this.points[i].AsArray(), true);
		}
		#endregion
	}
	// A circle or arc with optional marker points.
	public class CircleShape : IDrawingVisitor, IDataSink
	{
		private double radius;
		private int segmentCount;
		private int markerCount;
		private bool isArc;
		private bool filled;
		private Point3 center = new Point3(0.0, 0.0, 0.0);
		private Point3[] vertices;
		private Point3[] markers;

		protected internal CircleShape() : base() { }
		public CircleShape(double radius, int segments) : base() { this.Initialize(radius, segments, false, 0.0, 2.0*Math.PI, 0, false); }
		public CircleShape(double radius, int segments, int markers, bool filled) : base() { this.Initialize(radius, segments, false, 0.0, 0.0, markers, filled); }
		public CircleShape(double radius, int segments, bool isArc, double startAngle, double endAngle, int markers) : base() { this.Initialize(radius, segments, isArc, startAngle, endAngle, markers, false); }
		#region Properties and Streaming
		protected internal double Radius { get { return this.radius; } set { this.radius = value; } }
		protected internal int SegmentCount { get { return this.segmentCount; } set { this.segmentCount = value; } }
		protected internal int MarkerCount { get { return this.markerCount; } set { this.markerCount = value; } }
		protected internal bool IsArc { get { return this.isArc; } set { this.isArc = value; } }
		protected internal bool Filled { get { return this.filled; } set { this.filled = value; } }
		protected internal Point3[] Markers { get { return this.markers; } set { this.markers = value; } }
		protected internal Point3[] Vertices { get { return this.vertices; } set { this.vertices = value; } }
		protected internal Point3 Center { get { return this.center; } set { this.center = value; } }
		#endregion
		#region Initialization
		private void Initialize(double radius, int segments, bool isArc, double startAngle, double endAngle, int markers, bool filled)
		{
			this.radius = radius;
			this.markerCount = markers;
			// There is one more vertex than segments, so the angle runs from start to end
			// inclusive, and on a full circle the last vertex repeats the first at 2π. Example: 4
			// segments give 5 vertices at 0, π/2, π, 3π/2 and 2π.
			this.segmentCount = segments + 1;
			this.isArc = isArc;
			this.filled = filled;
			// A shape that is not an arc ignores the given angles. This is how the constructor
			// that passes 0 and 0 still gets a full circle.
			if (!this.isArc)
			{
				startAngle = 0.0;
				endAngle = 2.0*Math.PI;
			}
			this.vertices = new Point3[this.segmentCount];
			for (int i = 0; i < this.segmentCount; i++)
			{
				// The 2π factors cancel, leaving startAngle plus i/(segmentCount-1) of the span.
				// Vertices take x from the cosine and z from the sine, the reverse of the
				// DataSeries points.
				double angle = startAngle + (double)i/(double)(this.segmentCount - 1)*2.0*Math.PI*(endAngle - startAngle)/(2.0*Math.PI);
				this.vertices[i] = new Point3(this.radius*Math.Cos(angle), 0.0, this.radius*Math.Sin(angle));
			}
			if (this.markerCount > 0)
			{
				this.markers = new Point3[this.markerCount];
				for (int j = 0; j < this.markerCount; j++)
				{
					double markerAngle = startAngle;
					// A single marker sits at startAngle. Otherwise the markers are spread evenly
					// and include both ends, so on a full circle the first and last markers
					// coincide. Example: 4 markers on a full circle fall at 0, 2π/3, 4π/3 and 2π.
					switch (this.markerCount)
					{
					case 1:
						break;
					default:
						markerAngle += (double)j/(double)(this.markerCount - 1)*2.0*Math.PI*(endAngle - startAngle)/(2.0*Math.PI);
						break;
					}
					this.markers[j] = new Point3(this.radius*Math.Cos(markerAngle), 0.0, this.radius*Math.Sin(markerAngle));
				}
			}
		}
		#endregion
		#region Rendering
		public void Receive(Vector3 orientation)
		{
			// The center, vertices and markers all go through the same rotation, so they keep
			// their layout relative to each other.
			EulerRotation rotation = new EulerRotation(orientation.ToArray());
			rotation.Rotate(this.center.AsArray(), true);
			for (int i = 0; i < this.segmentCount; i++)
			{
				rotation.Rotate(this.vertices[i].AsArray(), true);
			}
			if (this.markerCount > 0)
			{
				for (int j = 0; j < this.markerCount; j++)
				{
					rotation.Rotate(this.markers[j].AsArray(), true);
				}
			}
		}
		public void Visit(Point3 offset)
		{
			// Moves the center and every vertex and marker by the same offset. The loops rely on
			// segmentCount and markerCount matching the array lengths, which Initialize sets up.
			this.center += offset;
			for (int i = 0; i < this.segmentCount; i++)
				this.vertices[i] += offset;
			if (this.markerCount > 0)
			{
				for (int j = 0; j < this.markerCount; j++)
				{
					this.markers[j] += offset;
				}
			}
		}
		#endregion
	}
}
