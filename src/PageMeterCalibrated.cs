/*
 * A MeterProcessor preset to SourceKind.On and fixed Short quantization settings, reporting
 * ChannelRole.Secondary as its mode. The FrequencyResponse constructor exports the response but
 * imports only its grid and values, so phases and max are dropped.
 */
namespace Acoustics
{
    public class PageMeterCalibrated : MeterProcessor, IModeProvider
    {
        /// <summary>
        /// Used only by Clone, which fills it through CopyTo.
        /// </summary>
        private PageMeterCalibrated() { }
        public PageMeterCalibrated(SpectrumGrid grid) : base(defaultKind, defaultSettings, grid) { }
        public PageMeterCalibrated(FrequencyResponse response) : base(defaultKind, defaultSettings, response.Frequencies) { SpectrumGrid grid; double max; double[] values; double[] phases; response.Export(out grid, out values, out phases, out max); Import(grid, values); }
        static PageMeter.SourceKind defaultKind = PageMeter.SourceKind.On;
        static QuantizedBuffer.QuantizationSettings defaultSettings = new QuantizedBuffer.QuantizationSettings(QuantizedBuffer.ElementKind.Short, 0.01, -200.0, 200.0);

        /// <summary>
        /// Delegates to Accumulate(MeterProcessor), so data flows from this instance into target.
        /// </summary>
        public void CopyTo(PageMeterCalibrated target) { Accumulate(target); }
        public PageMeterCalibrated Clone() { PageMeterCalibrated y = new PageMeterCalibrated(); CopyTo(y); return y; }


        public PageMeterCalibrated FromSource(SpectrumGrid grid) { var z = new PageMeterCalibrated(grid); AccumulateDb(z); return z; }

        public ChannelRole Mode { get { return ChannelRole.Secondary; } }


    }
}
