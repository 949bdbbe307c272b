/*
 * Wraps SpectrumCore so each call picks its CombineOperation: Sum for another processor,
 * Difference for Combine(SpectrumBase) and Apply, Product for AppendResult and ApplyCombine. Apply
 * and ApplyCombine first build a SpectrumBase from Meter's source, its settings and a clone of
 * Data, let the buffer write into it, then combine it back.
 */
using System;
using System.Linq;

namespace Acoustics
{
    public class MeterProcessor : SpectrumCore
    {
        protected MeterProcessor() { }
        public MeterProcessor(PageMeter.SourceKind kind, QuantizedBuffer.QuantizationSettings settings, SpectrumGrid grid) : base(kind, settings, grid) { }
        public void Accumulate(MeterProcessor other) { CopyTo(other); }
        /// <summary>
        /// The protected constructor leaves y empty, and Accumulate then fills it from this
        /// instance.
        /// </summary>
        public MeterProcessor Copy() { MeterProcessor y = new MeterProcessor(); Accumulate(y); return y; }
        public void Accumulate(SpectrumBase item) { SubtractLog(item); }
        public void Combine(MeterProcessor other) { Combine(other, SpectrumCore.CombineOperation.Sum); }
        /// <summary>
        /// Combine(y) binds to the SpectrumBase overload, so the buffer's result is applied with
        /// Difference.
        /// </summary>
        public void Apply(CombinableBuffer buffer) { SpectrumBase y = new SpectrumBase(Meter.Source, Meter.Values.GetSettings(), Data.Clone()); buffer.WriteTo(y); Combine(y); }
        public void Combine(SpectrumBase item) { Combine(item, SpectrumCore.CombineOperation.Difference); }
        public void AccumulateInto(MeterProcessor target, SpectrumBase item)
        {
            // The copy is taken before Accumulate(item) runs below, so target receives item as it
            // was passed in.
            SpectrumBase copy = item.Duplicate();
            target.Accumulate(copy);
            Accumulate(item);
            item.Product(copy);
        }
        public void ApplyCombine(CombinableBuffer buffer)
        {
            SpectrumBase y = new SpectrumBase(Meter.Source, Meter.Values.GetSettings(), Data.Clone());
            buffer.WriteTo(y);
            AppendResult(y);
        }
        public void AppendResult(SpectrumBase item) { Combine(item, SpectrumCore.CombineOperation.Product); }
        /// <summary>
        /// Calculates the total power of all bands in dB.
        /// </summary>
        /// <returns>total power in dB</returns>
        public double TotalPowerDb()
        {
            double total;
            SpectrumGrid grid;
            double[] values;
            ExportLinear(out grid, out values);
            total = 0.0;
            for (int ii = 0; ii < grid.BandCount; ii++)
            {
                // Each dB level becomes linear power, so two bands at 0 dB sum to 2 and
                // 10·log10(2) gives about 3.01 dB. Zero bands leave the total at 0, and Log10(0)
                // returns negative infinity.
                total += Math.Pow(10.0, 0.1 * values[ii]);
            }
            total = 10.0 * Math.Log10(total);
            return total;
        }
    }
}
