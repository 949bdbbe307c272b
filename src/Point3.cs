using System;

namespace Acoustics
{
	/// <summary>
	/// Three-component vector.
	/// </summary>
	public class Point3 : IDeserializer, ISerializer
	{
		/// <summary>
		/// Always length 3: it is created here and never replaced, so the constructors and Set only
		/// write into it.
		/// </summary>
		private double[] m_vec = new double[3];

		// Initialise the vector to the zero vector.
		public Point3()
		{
		}
		/// <summary>
		/// Constructor from an array.
		/// </summary>
		/// <param name="values"> 3 element array [double[]].</param>
		public Point3(double [] values)
		{
			// Copies the first three elements. Extra elements are ignored, and a shorter array
			// throws IndexOutOfRangeException.
			m_vec[0] = values[0];
			m_vec[1] = values[1];
			m_vec[2] = values[2];
		}		
		/// <summary>
		/// Constructor from x, y and z components.
		/// </summary>
		/// <param name="x">x component [double].</param>
		/// <param name="y">y component [double].</param>
		/// <param name="z">z component [double].</param>
		public Point3(double x, double y, double z)
		{
			m_vec[0] = x;
			m_vec[1] = y;
			m_vec[2] = z;
		}		

		/// <summary>
		/// Copy function.
		/// </summary>
		/// <returns> A copy of the Point3 object.</returns>
		public  Point3 Clone()
		{
			// The array constructor copies element by element, so the clone does not share m_vec
			// with this object.
			return(new Point3(m_vec));
		}

		/// <summary>
		/// Indexing function.
		/// </summary>
		/// <param name="iIndex"> Vector element index [int].</param> 
		/// <returns> Component of the vector at the index specified [double].</returns>
		public double this[int iIndex]
		{
			// Indices outside 0..2 throw IndexOutOfRangeException, unlike Complex, which maps
			// every nonzero index to its imaginary part.
			get{return m_vec[iIndex];}
			set{m_vec[iIndex] = value;}
		}

		/// <summary>
		/// Operator + overload for vector addition.
		/// </summary>
		/// <param name="cVec1"> Vector 1 [Point3].</param>
		/// <param name="cVec2"> Vector 2 [Point3].</param>
		/// <returns> Resulting vector [Point3].</returns>
		public static Point3 operator+ (Point3 cVec1, Point3 cVec2)
		{
			return new Point3(cVec1[0] + cVec2[0], cVec1[1] + cVec2[1], cVec1[2] + cVec2[2]);
		}

		/// <summary>
		/// Operator - overload for subtraction.
		/// </summary>
		/// <param name="cVec1"> Vector 1 [Point3].</param>
		/// <param name="cVec2"> Vector 2 [Point3].</param>
		/// <returns> Resulting vector [Point3].</returns>
		public static Point3 operator- (Point3 cVec1, Point3 cVec2)
		{
			return new Point3(cVec1[0] - cVec2[0], cVec1[1] - cVec2[1], cVec1[2] - cVec2[2]);
		}
		
		/// <summary>
		/// Operator == overload for vector equality.
		/// </summary>
		/// <param name="cVec1"> Vector 1 [Point3].</param>
		/// <param name="cVec2"> Vector 2 [Point3].</param>
		/// <returns> Result [bool].</returns>
		/// <example> a = b == c, where b and c are variables of type Point3.</example>
		public static bool operator== (Point3 cVec1, Point3 cVec2)
		{
			// Exact comparison of all three components; a NaN component never compares equal.
			if(cVec1[0] == cVec2[0] && cVec1[1] == cVec2[1] && cVec1[2] == cVec2[2])
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Operator != overload for vector inequality.
		/// </summary>
		/// <param name="cVec1"> Vector 1 [Point3].</param>
		/// <param name="cVec2"> Vector 2 [Point3].</param>
		/// <returns> Result [bool].</returns>
		/// <example> a = b != c, where b and c are variables of type Point3.</example>
		public static bool operator!= (Point3 cVec1, Point3 cVec2)
		{
			return !(cVec1 == cVec2);
		}

		/// <summary>
		/// Operator overload for multiplication of a vector by a scalar factor.
		/// </summary>
		/// <param name="cVec1"> Vector [Point3].</param>
		/// <param name="dFactor"> Scalar factor [double].</param>
		/// <returns> Vector result of multiplication [Point3].</returns>
		public static Point3 operator*(Point3 cVec1, double dFactor)
		{
			// Only vector * scalar is declared here; no scalar-first overload exists in this
			// class.
			return new Point3(cVec1[0] * dFactor, cVec1[1] * dFactor, cVec1[2] * dFactor);
		}

		/// <summary>
		/// Returns the euclidean norm of the vector quantity.
		/// </summary>
		/// <returns> Euclidean norm of the vector [double].</returns>
		public double Length
		{
			// (1, 2, 2) gives 3.
			get{return System.Math.Sqrt(m_vec[0] *m_vec[0] + m_vec[1] *m_vec[1] + m_vec[2] *m_vec[2]);}
		}

		/// <summary>
		/// Assigns the parameter elements to the components of the Point3 object.
		/// </summary>
		/// <param name="x"> x - component [double].</param>
		/// <param name="y"> y - component [double].</param>
		/// <param name="z"> z - component [double].</param>
		public void Set(double x, double y, double z)
		{
			m_vec[0] = x;
			m_vec[1] = y;
			m_vec[2] = z;
		}	

		/// <summary>
		/// Returns a copy of the vector as an array of doubles.
		/// </summary>
		/// <returns> Vector components [double * 3].</returns>
		public double[] ToArray()
		{
			return (new double[]{ m_vec[0], m_vec[1], m_vec[2] });
		}

		/// <summary>
		/// Returns the underlying array of the vector.
		/// </summary>
		/// <returns> Vector components [double * 3].</returns>  
		public double[] AsArray()
		{
			// Returns the live backing array, not a copy. Writes through it change this point and
			// are seen by every holder; ToArray gives an independent copy.
			return m_vec;
		}    
	
		/// <summary>
		/// Reads the vector components from a data reader.
		/// </summary>
		/// <param name="reader"> Data source [IDataReader].</param>
		/// <returns> 0.</returns>
		public int Deserialize(IDataReader reader)
		{
            // Components are read in x, y, z order, which must match Serialize. Always returns 0.
            // If a read throws partway, the earlier components are already overwritten.
            m_vec[0] = reader.ReadDouble();
            m_vec[1] = reader.ReadDouble();
            m_vec[2] = reader.ReadDouble();
            return 0;
		}

		/// <summary>
		/// Writes the vector components to a data writer.
		/// </summary>
		/// <param name="writer"> Data target [IDataWriter].</param>
		public void Serialize(IDataWriter writer)
		{
			writer.WriteDouble(m_vec[0]);
			writer.WriteDouble(m_vec[1]);
			writer.WriteDouble(m_vec[2]);
		}
	}
}
