/*
 * Exposes SpectrumCore's protected operations publicly. Sum, Difference and Product each run
 * Combine on this instance with other, which is resampled onto this grid when the shapes differ.
 * CopyFrom runs AccumulateLog.
 */
using System;

namespace Acoustics
{
	/*******************************************************************************
	 *
	 * SpectrumBase class
	 *
	 *******************************************************************************/
	public class SpectrumBase : SpectrumCore
	{
		protected SpectrumBase()
		: base()
		{
		}
		public  SpectrumBase(PageMeter.SourceKind kind, QuantizedBuffer.QuantizationSettings settings, SpectrumGrid bands) : base(kind, settings, bands)
		{
		}
		public  void CopyTo(SpectrumBase target)
		{
			base.CopyTo(target);
		}
		public new SpectrumBase Duplicate()
		{
			SpectrumBase result = new SpectrumBase();
			CopyTo(result);
			return result;
		}
		/// <summary>
		/// Data flows out of this instance: AccumulateLog resamples it into source and adds
		/// source's bandwidth term there, leaving this instance unchanged.
		/// </summary>
		public  void CopyFrom(MeterProcessor source)
		{
			base.AccumulateLog(source);
		}

		public void Sum(SpectrumBase other)
		{
			Combine(other, SpectrumCore.CombineOperation.Sum);
		}
		public void Difference(SpectrumBase other)
		{
			Combine(other, SpectrumCore.CombineOperation.Difference);
		}
		public void Product(SpectrumBase other)
		{
			Combine(other, SpectrumCore.CombineOperation.Product);
		}
	}
}
