/*
 * Extends FrequencyResponse2 with cloning, a phase refresh, a write to a meter, and combining
 * methods that pass another buffer and a CombineOperation to the base class's CombineWith or
 * CombineList. ApplyTo runs CorrectDb against a clone and writes that clone to the meter.
 */
namespace Acoustics
{
//-----------------------------------------------------------------------
// Class		CombinableBuffer
// Definition	A multi cell which has coloration.
//-----------------------------------------------------------------------
	public class CombinableBuffer : FrequencyResponse2
	{
		/// <summary>
		/// Used by Clone to make an empty instance that CopyTo then fills.
		/// </summary>
		protected CombinableBuffer ()
		{
		}

		public CombinableBuffer (SpectrumPhasePair.PhaseMode mode  , QuantizedBuffer.QuantizationSettings firstSettings ,  QuantizedBuffer.QuantizationSettings secondSettings, SpectrumGrid grid)
			: base (mode, firstSettings, secondSettings, grid)
		{
		}

		public CombinableBuffer Clone ()
		{
			CombinableBuffer newobj = new CombinableBuffer();
			CopyTo (newobj);
			return newobj;
		}

		public void Refresh() 
		{
			Data.ApplyPhase();
		}

		public void ApplyTo (MeterProcessor meter) 
		{
			// The meter is written from this copy, not from this instance.
			CombinableBuffer temp = this.Clone();

			

			this.CorrectDb (temp);

			
			temp.WriteTo (meter);
		}

		/// <summary>
		/// Combines one colorful multiCell over another.
		/// </summary>
		public void Add (CombinableBuffer other)
		{
			CombineWith(other, FrequencyResponse2.CombineOperation.Add);
		}

		/// <summary>
		/// Fold one colorful multicell over another.
		/// </summary>
		public void AddAll (CombinableBuffer[] others)
		{
			// The whole array goes to a single CombineList call with the Add operation.
			CombineList(others, FrequencyResponse2.CombineOperation.Add);
		}

		public void Subtract (CombinableBuffer other )
		{
			CombineWith(other, FrequencyResponse2.CombineOperation.Multiply);
		}

		public void Multiply (CombinableBuffer other)
		{
			CombineWith(other, FrequencyResponse2.CombineOperation.Divide);
		}
	}
	
}
