using System;


namespace Acoustics
{
//------------------------------------------------------------------------
//	QuantizedBuffer
//	A Multi-type Vector Class.
//		QuantizedBuffer is a container for either float,short, int or double number arrays.  What type is used is selected
//		at construction time.  Values are scaled by a value range and are either clamped to a minimum and maximum
//		or wrapped around the maximum, as specified at construction time.
//------------------------------------------------------------------------
	public class QuantizedBuffer :  IValueSource, IDeserializer, ISerializer   // IValueSource for dump.
	{
		//Public Methods.


		public QuantizedBuffer() {
			// Double storage with scale 1.0 and limits at the extremes of double, so values pass
			// through unclamped and unscaled.
			Allocate ( new QuantizedBuffer.QuantizationSettings(ElementKind.Double,1.0,Double.MinValue,Double.MaxValue), 0);
		}
		//		This constructor is where the array is allocated and set to the type being requested.
		public QuantizedBuffer ( QuantizationSettings settings, int length ) {
			Allocate (settings,length);
		}
		/**
		 * <P>Set the arrays pointed to by all the contained object to the length required.</P>
		 * @param settings		-	The settings that store information about the vector.
		 * @param length		-	The logical length that this object will store. 
		 */
		private void Allocate ( QuantizationSettings settings, int length ) {
			// Only the array and range pair for the chosen Format are allocated; the others stay
			// null, so every later switch must go by Format.
			mVectorInfo = settings;
			switch ( mVectorInfo.Format ) {
			case ElementKind.Short:
				mShorts = new short [ length ];
				mShortRange = new short [ 2 ];
				break;
			case ElementKind.Int:
				mInts = new int [ length ];
				mIntRange = new int [ 2 ];
				break;
			case ElementKind.Float:
				mFloats = new float [ length ];
				mFloatRange = new float [ 2 ];
				break;
			case ElementKind.Double:
				mDoubles = new double [ length ];
				mDoubleRange = new double [ 2 ];
				break;
			default:
				break;
			}
		}

		/**
		 * <P>Copies this instance into the given one, setting non-reference fields equal and allocating new arrays.</P>
		 * @param target		-	The array that is being copied to.
		 */
		public void CopyTo ( QuantizedBuffer target ) {
			// Settings are cloned, so later changes to either instance's settings do not reach the
			// other.
			target.mVectorInfo = mVectorInfo.Clone();
			
			switch ( mVectorInfo.Format ) {
			case ElementKind.Short:
				target.mShorts = (short [] )mShorts.Clone();

				// The range pair is fresh and empty, so target.mRangeDirty is set below to force a
				// recompute before any min or max is read.
				target.mShortRange = new short [ 2 ];
				break;
			case ElementKind.Int:
				target.mInts = (int [] )mInts.Clone();

				target.mIntRange = new int [ 2 ];
				break;
			case ElementKind.Float:
				target.mFloats = (float [] )mFloats.Clone();
				target.mFloatRange = new float [ 2 ];
				break;
			case ElementKind.Double:
				target.mDoubles = SignalMath2.Clone (mDoubles);
				target.mDoubleRange = new double [ 2 ];
				break;
			default:
				break;
			}
			
			target.mRangeDirty = true;


		}

		/**
		 * <P>Returns a copy of an instance</P>
		 */
		public QuantizedBuffer Duplicate()
		{
			QuantizedBuffer newarr = new QuantizedBuffer();
			CopyTo(newarr);
			return newarr;
		}

		/**
		 * <P>Get Multivector information accessor.</P>
		 */
		public QuantizedBuffer.QuantizationSettings GetSettings()
		{
			// Returns a copy, so changing the result does not alter this buffer's format, scale or
			// limits.
			return mVectorInfo.Clone();
		}

		/**
		 * <P>Read only accessor for the logical length of the object.</P>
		 */
		public int Length
		{
			get {
				switch (mVectorInfo.Format)
				{
					case ElementKind.Short:
						// Length is the physical size of the array for the current Format, so it
						// follows any reallocation done by SetValues or Deserialize.
						return mShorts.Length;
					case ElementKind.Int:
						return mInts.Length;
					case ElementKind.Float:
						return mFloats.Length;
					case ElementKind.Double:
						return mDoubles.Length;
				}

				return 0;
			}
		}

		/**
		 * <P>Accessor for retrieving a scaled value.</P>
		 * @param index 	- 		The index of the element desired.
		 * @return 					- 	The scaled value as a double.
		 */
		public double GetValue(int index)
		{
			switch (mVectorInfo.Format)
			{
				// Stored values are in scaled units; with ValueRange 0.01 a stored short 250 reads
				// as 2.5.
				case ElementKind.Short:  return mVectorInfo.ValueRange * mShorts[index];
				case ElementKind.Int:  return mVectorInfo.ValueRange * mInts[index];
				case ElementKind.Float: return mVectorInfo.ValueRange * mFloats[index];
				case ElementKind.Double: return mVectorInfo.ValueRange * mDoubles[index];
			}
			
			return 0.0;
		}

		/**
		 * <P>Place the scaled float values in the specified parameter</P>
		 * @param vector 		- 	The array to place the values in
		 */
		public void ToScaledArray(out double[] vector)
		{
			if (mVectorInfo.Format == ElementKind.Double)
			{
				vector = SignalMath2.Clone(mDoubles);

				// Scaling is skipped at 1.0 because multiplying by 1.0 would leave the clone
				// unchanged.
				if (mVectorInfo.ValueRange != 1.0) 
					TransformFacade.ApplyGain (mVectorInfo.ValueRange, vector);
				return;
			}

			// Create array of type double
			vector = new double[this.Length];
			// Copy array into vector.
			ReadScaled(vector);
		}

		/**
		 * <P>Place the scaled float values in the specified parameter</P>
		 * @param vector 		- 	The array to place the values in
		 */
		public void ReadScaled(double[] vector)
		{
			int index;
			switch (mVectorInfo.Format)
			{
				case ElementKind.Short:
					if (mVectorInfo.ValueRange == 1.0)
						TransformFacade.ConvertFromShorts (mShorts, vector);
					else
					{
						for (index = 0; index < mShorts.Length; index++)
							vector[index] = mVectorInfo.ValueRange * mShorts[index];
					}
					return;
				case ElementKind.Int:
					for (index = 0; index < mInts.Length; index++)
						vector[index] = mVectorInfo.ValueRange * mInts[index];
					return;
				case ElementKind.Float:
				{
					for (index = 0; index < mFloats.Length; index++)
						vector[index] = mVectorInfo.ValueRange * mFloats[index];
					break;
				}
				case ElementKind.Double:
				{
					// The Double branch writes into the caller's array, which must be at least
					// Length long.
					mDoubles.CopyTo(vector, 0);

					if (mVectorInfo.ValueRange != 1.0) 
						TransformFacade.ApplyGain (mVectorInfo.ValueRange, vector);
					return;
				}
				default:
					// This only clears the local parameter; the caller's array is left as it was.
					vector = null;
					break;
			}
		
		}
		private double ConstrainValue (double value)
		{
			if (mVectorInfo.IsCyclic) {
				// Cyclic values are wrapped once they reach either limit; values strictly inside
				// the limits are kept unchanged.
				if (value >= mVectorInfo.Maximum  || value <=  mVectorInfo.Minimum)
					value = MathUtil.WrapAngle (value, mVectorInfo.Maximum);
			} else {
				if (value < mVectorInfo.Minimum ) {
					value = mVectorInfo.Minimum;
				} else if (value > mVectorInfo.Maximum ) {
					value = mVectorInfo.Maximum;
				}
			}
			return value;
		}
		/**
		 * <P>Accessor for placing a array of floats into the buffer</P>
		 * @param values 		- 	an array to place in array.
		 */
		public void SetValues(double[] values)
		{
			double invscl = 0;
			// With ValueRange 0.01 the inverse is 100, so 2.5 is stored as 250; a ValueRange of 0
			// makes this infinite.
			invscl = 1.0 / mVectorInfo.ValueRange;

			switch (mVectorInfo.Format)
			{
				case ElementKind.Short:
				{
					// The array is resized only when the length differs; otherwise it is reused
					// and overwritten in place.
					if (mShorts.Length != values.Length)
						mShorts = new short[values.Length];

					for (int i = 0; i < mShorts.Length;i++)
					{
						double val = values[i];

						if (!mVectorInfo.IsCyclic) {
							if (val < mVectorInfo.Minimum ) val = mVectorInfo.Minimum ;
							else if (val > mVectorInfo.Maximum ) val = mVectorInfo.Maximum ;
						} else {
							if (val >= mVectorInfo.Maximum  || val <= mVectorInfo.Minimum )
								val -= 2 * mVectorInfo.Maximum  * System.Math.Round (val/(2*mVectorInfo.Maximum));
						}
						// Rounds to the nearest step; a scaled value outside the short range is
						// held at its edge.
						mShorts[i] = (short)System.Math.Round(MathUtil.Clamp(invscl*val, short.MinValue, short.MaxValue));
					}
				}
					break;
				case ElementKind.Int:
				{
					// Int and Float always allocate a new array, even when the length is
					// unchanged.
					mInts = new int[values.Length];

					for (int i = 0; i < mInts.Length;i++)
						mInts[i] = (int)System.Math.Round(MathUtil.Clamp(invscl*ConstrainValue(values[i]), int.MinValue, int.MaxValue));
				}
					break;
				case ElementKind.Float:
				{
					mFloats = new float[values.Length];

					for (int i = 0; i < mFloats.Length;i++)
						mFloats[i] = (float)(invscl*ConstrainValue (values[i]));
				}
					break;
				case ElementKind.Double:
				{
					if (mDoubles.Length != values.Length)
						mDoubles = new double[values.Length];
					
					double min = mVectorInfo.Minimum ;
					double max = mVectorInfo.Maximum ;
					
					if ( ! mVectorInfo.IsCyclic ) {
						for (int i = 0; i < mDoubles.Length;i++)
						{
							double val = values[i];
							if (val < min ) val = min ;
							else if (val > max ) val = max ;
							mDoubles[i] = invscl * val;
						}
					} else {
						double range = 2*max ;
						// The reciprocal is computed once so the loop multiplies instead of
						// dividing for each element.
						double 	rangeinv = 1.0 / (2*max );

						for (int i = 0; i < mDoubles.Length;i++)
						{
							double val = values[i];
							if (val >= max  || val <= min )
								val -= range*System.Math.Round (val * rangeinv);
							mDoubles[i] = invscl*val;
						}
					}
				}
					break;
				default:
					break;
			}
				
			// Any write makes the cached min and max stale.
			mRangeDirty = true;
		}

		/**
		 * <P>The private method to calculate the mins and max values for the array.</P>
		 */
		private void ComputeRange()
		{
			// The cache is reused until a write marks it dirty, so min and max are not rescanned
			// on every call.
			if (mRangeDirty != true)
				return;
			
			switch (mVectorInfo.Format)
			{
				case ElementKind.Short:
				{
					// Seeding from element 0 means an empty buffer cannot produce a range here.
					mShortRange[0] = mShorts[0];
					mShortRange[1] = mShorts[0];
			
					for (int i = 1; i < mShorts.Length; i++)
					{
						if (mShorts[i] > mShortRange[1])
							mShortRange[1] = mShorts[i];
						if (mShorts[i] < mShortRange[0])
							mShortRange[0] = mShorts[i];
						}
				}
					break;
				case ElementKind.Int:
				{
					mIntRange[0] = mInts[0];
					mIntRange[1] = mInts[0];
			
					for (int i = 1; i < mInts.Length; i++)
					{
						if (mInts[i] > mIntRange[1])
							mIntRange[1] = mInts[i];
						if (mInts[i] < mIntRange[0])
							mIntRange[0] = mInts[i];
						}
				}
					break;
				case ElementKind.Float:
				{
					mFloatRange[0] = mFloats[0];
					mFloatRange[1] = mFloats[0];
			
					for (int i = 1; i < mFloats.Length; i++)
					{
						if (mFloats[i] > mFloatRange[1])
							mFloatRange[1] = mFloats[i];
						if (mFloats[i] < mFloatRange[0])
							mFloatRange[0] = mFloats[i];
					}
				}
					break;
				
				case ElementKind.Double:
				{
					mDoubleRange[0] = mDoubles[0];
					mDoubleRange[1] = mDoubles[0];
			
					for (int i = 1; i < mDoubles.Length; i++)
					{
						if (mDoubles[i] > mDoubleRange[1])
							mDoubleRange[1] = mDoubles[i];
						if (mDoubles[i] < mDoubleRange[0])
							mDoubleRange[0] = mDoubles[i];
					}
				}
					break;
				default:
					break;
			}

			mRangeDirty = false;
		}

		/**
		 * <P>Accessor to MinMax pair, Max being index 1</P>
		 * @return		-	The maximum value in the array scaled by value range.
		 */
		public double GetMaximum()
		{
			// The cached range is in stored units and is scaled on return, like GetValue. An empty
			// buffer has no range and gives 0.0, like an unknown format.
			if (Length == 0)
				return 0.0;
			ComputeRange();

			switch (mVectorInfo.Format)
			{
				case ElementKind.Short:
					return mVectorInfo.ValueRange * mShortRange[1];
				case ElementKind.Int:
					return mVectorInfo.ValueRange * mIntRange[1];
				case ElementKind.Float:
					return mVectorInfo.ValueRange * mFloatRange[1];
				case ElementKind.Double:
					return mVectorInfo.ValueRange * mDoubleRange[1];
			}

			return 0.0;
		}

		/**
		 * <P>Accessor to MinMax pair, Min being index 0</P>
		 * @return		-	The minimum value in the array scaled by value range.
		 */
		public double GetMinimum()
		{
			if (Length == 0)
				return 0.0;
			ComputeRange();

			switch (mVectorInfo.Format)
			{
				case ElementKind.Short:
					return mVectorInfo.ValueRange * mShortRange[0];
				case ElementKind.Int:
					return mVectorInfo.ValueRange * mIntRange[0];
				case ElementKind.Float:
					return mVectorInfo.ValueRange * mFloatRange[0];
				case ElementKind.Double:
					return mVectorInfo.ValueRange * mDoubleRange[0];
			}

			return 0.0;
		}

		/**
		 * <P>Offsets the array by constant. unit is in range units.</P>
		 * @param offset		- The amount to offset by.
		 */
		public void Offset (double offset)
		{
			if (offset == 0.0)
				return;

			double[] fptr;

			// Works in scaled units and goes back through SetValues, so the result is clamped or
			// wrapped and requantized.
			ToScaledArray (out fptr);
			for (int i = 0; i < fptr.Length; i++)
				fptr[i] += offset;
			SetValues(fptr);
		}

		/**
		 * <P>Scales each element in the array by a constant and keeps 
		 * the results within the limits of the array.</P> 
		 * @param factor		- The amount to scale by.
		 */
		public void Scale (double factor)
		{
			// The check against 1.0 skips the work, since scaling by one changes nothing.
			if (factor == 1.0f)
				return;

			switch (mVectorInfo.Format)
			{
				case ElementKind.Double: {
					// DOUBLE
					for (int k=0; k< mDoubles.Length; k++)
					{
						// Doubles are scaled in place so no temporary array is needed; other
						// formats take the slower path through SetValues.
						double resval = mDoubles[k]*mVectorInfo.ValueRange*factor;

						if (!mVectorInfo.IsCyclic) {
							if (resval < mVectorInfo.Minimum ) resval = mVectorInfo.Minimum ;
							else if (resval > mVectorInfo.Maximum ) resval = mVectorInfo.Maximum ;
						} else {
							if (resval >= mVectorInfo.Maximum  || resval <= mVectorInfo.Minimum )
								resval -= 2 * mVectorInfo.Maximum  * System.Math.Round (resval/(2*mVectorInfo.Maximum));
						}
						
						mDoubles[k] = 1.0/mVectorInfo.ValueRange * resval;
					}
				}
					break;
				default:
				{
					double[] fptr;
					ToScaledArray (out fptr);

					for (int i = 0; i < fptr.Length; i++)
						fptr[i] *= factor;

					SetValues (fptr);
				}
					break;
			}
			mRangeDirty = true;
		}

		/**
		 * <P>Saving routine for the buffer.</P>
		 */
		public void Serialize(IDataWriter dest)
		{
			// The placeholder reserves room for the block size, and BackPatch fills it in after
			// the payload, so reading starts from a size word.
			OffsetMarker marker = new OffsetMarker(dest);

			marker.WritePlaceholder();		// Begin file block.
			{
				// These two zero shorts are the header that Deserialize checks: the first must be
				// 0, and a negative second ends the read with no data.
				dest.WriteInt16(0);
				dest.WriteInt16(0);

				int simple_type = 0;	// Don't compress.

				switch (mVectorInfo.Format)
				{
					case ElementKind.Short:
						// Code 1 marks packed shorts, so a reader must read the packed count
						// before the payload.
						simple_type = 1;		// For readability.

						dest.WriteInt32(simple_type);
						dest.WriteInt32(mShorts.Length);

						short[] cptr;
						// The stored length comes first, because the packed count can differ from
						// it and unpacking needs the original length.
						BitPacker.Transform(mShorts, true, 8, out cptr);

						dest.WriteInt32(cptr.Length);
						for (int i = 0; i < cptr.Length; i++)
							dest.WriteInt16(cptr[i]);
						break;
					case ElementKind.Int:
						dest.WriteInt32(simple_type);
						dest.WriteInt32(mInts.Length);

						for (int i = 0; i < mInts.Length; i++)
							dest.WriteInt32(mInts[i]);
						break;
					case ElementKind.Float:
						dest.WriteInt32(simple_type);
						dest.WriteInt32(mFloats.Length);

						for (int i = 0; i < mFloats.Length; i++)
							dest.WriteSingle(mFloats[i]);
						break;
					case ElementKind.Double:
					{
						dest.WriteInt32(simple_type);
						dest.WriteInt32(mDoubles.Length);

						for (int i = 0; i < mDoubles.Length; i++)
							dest.WriteDouble(mDoubles[i]);
					}
						break;
					default:
						break;
				}
			}

			marker.BackPatch();		// End file block terminator.
		}

		/**
		 * <P>Loading for the buffer.</P>
		 */
		public int Deserialize(IDataReader reader)
		{
			long file_marker = reader.GetPosition();
			// Every exit below seeks to file_marker + blocksize, so a rejected or unknown block is
			// still skipped whole.
			int blocksize = reader.ReadInt32();	// Make sure we get a size first.

			if (blocksize <= 0)		// No block return error.
				return -1;
		
			int i;

			if (reader.ReadInt16() != 0)
			{
				reader.SetPosition (file_marker+blocksize);
				return (-1);
			}
			short simp_type = reader.ReadInt16();
			
			// A negative second header short means the block holds no data; the current contents
			// are kept and only the cache is marked dirty.
			if (simp_type < 0)
			{
				mRangeDirty = true;
				reader.SetPosition (file_marker + blocksize);
				return (0);
			}

			int simple_type;

			simple_type = reader.ReadInt32();

			int length = reader.ReadInt32();

			if (length < 0)
			{
				reader.SetPosition (file_marker + blocksize);
				return (-1);
			}
			
			// The layout is chosen by this buffer's Format, not by anything in the stream, so
			// reader and writer must use the same settings.
			switch (mVectorInfo.Format)
			{
				case ElementKind.Short:
					switch (simple_type)
					{
						case 0:
							// Rejects counts whose payload could not fit in the declared block
							// before allocating, so a corrupt count cannot trigger a huge
							// allocation.
							if (!FitsInBlock(length, sizeof(short), blocksize))
							{
								reader.SetPosition (file_marker + blocksize);
								return (-1);
							}
							mShorts = new short[length];
							for ( i = 0; i < length; i++)
								mShorts[i] = reader.ReadInt16();
							break;
						case 1:
						{
							int plength = reader.ReadInt32();
							if (!FitsInBlock(plength, sizeof(short), blocksize))
							{
								reader.SetPosition (file_marker + blocksize);
								return (-1);
							}
							// Each packed element takes two bytes, so the byte count is twice
							// plength.
							byte[] pvector = reader.ReadBytes( 2*plength );
							
							BitPacker.ProcessBytes(pvector, length, true, 8, out mShorts);
						}
							break;
						// An unknown type code leaves the existing shorts in place and still
						// returns 0.
						default:
							break;
					}
					break;
				case ElementKind.Int:
					if (!FitsInBlock(length, sizeof(int), blocksize))
					{
						reader.SetPosition (file_marker + blocksize);
						return (-1);
					}
					mInts = new int[length];
					for (i = 0; i < length; i++)
						mInts[i] = reader.ReadInt32();
					break;
				case ElementKind.Float:
					if (!FitsInBlock(length, sizeof(float), blocksize))
					{
						reader.SetPosition (file_marker + blocksize);
						return (-1);
					}
					mFloats = new float[length];
					for (i = 0; i < length; i++)
						mFloats[i] = reader.ReadSingle();
					break;
				case ElementKind.Double:
					if (!FitsInBlock(length, sizeof(double), blocksize))
					{
						reader.SetPosition (file_marker + blocksize);
						return (-1);
					}
					mDoubles = new double[length];
					for (i = 0; i < length; i++)
						mDoubles[i] = reader.ReadDouble();
					break;
				default:
					break;
			}
			mRangeDirty = true;
			
			reader.SetPosition (file_marker + blocksize);
			return (0);
		}

		private static bool FitsInBlock(long count, int elementSize, int blocksize)
		{
			// The multiply is done in long, so a large count cannot overflow before the
			// comparison.
			return count >= 0 && count * elementSize <= blocksize;
		}


		#region IValueSource Members

		object IValueSource.GetValue()
		{
			// A dump receives a copy, so it cannot change this buffer.
			return Duplicate();
		}

		#endregion

		//Private fields

		// 	Pointers will all point to storage arrays below.
		//	Pointers give easy access to inheriting and other classes.
		
		private QuantizationSettings mVectorInfo;			//	This object contains the type, min and max for arrays.
		private short[] mShorts;			
		private int[] mInts;
		private float[] mFloats;
		private double[] mDoubles;
		private short[] mShortRange;
		private int[] mIntRange;
		private float[] mFloatRange;
		private double[] mDoubleRange;
		private bool mRangeDirty = true;	// The max and mins must be recomputed.
		#region Nested Types.

		public class QuantizationSettings
		{

			////////////Constructors
			public QuantizationSettings()
			{
				Initialize ( ElementKind.Double , 1.0, double.MinValue, double.MaxValue, false);
			}

			public QuantizationSettings( ElementKind kind)
			{
				Initialize (kind, 1.0 , double.MinValue , double.MaxValue, false);
			}

			public QuantizationSettings( ElementKind kind, double range)
			{
				Initialize ( kind, range , double.MinValue , double.MaxValue, false);
			}

			public QuantizationSettings( ElementKind kind , double range , double minimum , double maximum)
			{
				Initialize (kind,range,minimum,maximum, false);
			}

			public QuantizationSettings (ElementKind kind, double range, double limit, bool cyclic)
			{
				// Symmetric limits of -limit to limit; the cyclic wrap depends on this because it
				// wraps on a span of 2*Maximum centred on zero.
				Initialize (kind, range, -limit, limit, cyclic);
			}

			////////////////////Functions///////////////////////

			private void Initialize ( ElementKind kind , double range , double minimum , double maximum , bool cyclic)
			{
				Format = kind;
				ValueRange = range;
				Minimum  = minimum;
				Maximum  = maximum;
				IsCyclic  = cyclic;
			}



			public void CopyTo ( QuantizationSettings target)
			{
				target.Format = Format;
				target.ValueRange = ValueRange;
				target.Minimum   = Minimum ;
				target.Maximum = Maximum ;
				target.IsCyclic = IsCyclic ;
			}

			public QuantizationSettings Clone()
			{
				// The default constructor only provides an instance; CopyTo then overwrites every
				// field.
				QuantizationSettings newobj = new QuantizationSettings();
				CopyTo(newobj);
				return newobj;
			}

		
			public ElementKind Format	{	get	{	return mFormat;}	set {	mFormat = value;}	}
			public double ValueRange	{	get	{	return mValueRange;}	set {	mValueRange = value;}	}
			public double Minimum 	{	get	{	return mMinimum;}	set {	mMinimum = value;}	}
			public double Maximum	{	get	{	return mMaximum;}	set {	mMaximum = value;}	}
			public bool IsCyclic		{	get	{	return mIsCyclic;}	set {	mIsCyclic = value;}	}

			private ElementKind mFormat;
			private double mValueRange;
			private double mMinimum;
			private double mMaximum;
			private bool mIsCyclic;

		}

		public enum ElementKind : int
		{
			Short=0,
			Int=1,
			Float=2,
			Double=3
		};

		#endregion

	};

}
