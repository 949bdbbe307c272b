/*
 * Declares the filter option enums, block-processing interfaces and an IIR filter channel that
 * wraps a FilterDesign. The channel evaluates the design's complex response at each grid band and
 * turns it into dB magnitudes and phases on a curve. It reads and writes itself as a
 * length-prefixed record that holds the base fields followed by the design.
 */
using System;


namespace Acoustics {
	/// <summary>
	/// Each option enum carries a TextKey for the setting as a whole, and each member a TextKey and
	/// a display Label.
	/// </summary>
	[TextKey("Kind of Filter")]
	public enum FilterKind {
		[TextKey("IIR Filter"), Label("IIR Filter")]
		IirFilter,
		[TextKey("1/3rd Spectrum"), Label("1/3rd Spectrum")]
		ThirdOctaveSpectrum,
		[TextKey("FIR Filter"), Label("FIR Filter")]
		FirFilter }
	[TextKey("Shape")]
	public enum FilterShape {
		[TextKey("Butterworth"), Label("Butterworth")]
		Butterworth,
		[Label("Chebyshev I"), TextKey("Chebyshev I")]
		ChebyshevI,
		[TextKey("Chebyshev II"), Label("Chebyshev II")]
		ChebyshevII,
		[Label("Bessel"), TextKey("Bessel")]
		Bessel,
		[Label("Linkwitz-Riley"), TextKey("Linkwitz-Riley")]
		LinkwitzRiley,
		[TextKey("Sallen-Key"), Label("Sallen-Key")]
		SallenKey }
	[TextKey("Type")]
	public enum FilterType {
		[Label("Low-Pass"), TextKey("Low-Pass")]
		LowPass,
		[Label("High-Pass"), TextKey("High-Pass")]
		HighPass,
		[TextKey("All-Pass"), Label("All-Pass")]
		AllPass,
		[Label("Peak"), TextKey("Peak")]
		Peak,
		[Label("Peak Sym"), TextKey("Peak Sym")]
		PeakSymmetric,
		[TextKey("Low-Shelf"), Label("Low-Shelf")]
		LowShelf,
		[Label("High-Shelf"), TextKey("High-Shelf")]
		HighShelf }
	[TextKey("Alignment")]
	public enum FilterAlignment {
		[Label("None"), TextKey("None")]
		None,
		[Label("-3dB"), TextKey("-3dB")]
		Db3,
		[TextKey("-6dB"), Label("-6dB")]
		Db6,
		/// <summary>
		/// Here the Label is shorter than the TextKey.
		/// </summary>
		[Label("Phase"), TextKey("Phase-Matched")]
		PhaseMatched }
	public enum ChannelRole {
		Unspecified,
		Primary,
		Secondary }
	public interface IModeProvider {
		ChannelRole Mode { get; } }
	public interface IBlockAnalyzer {
		void Analyze(double[] input, out double[] first, out double[] second);
		void ProcessBlock(double[] input, double[] reference, bool flag, out double[] output); }
	public interface IExtendedBlockProcessor: IBlockAnalyzer {
		void ProcessSamples(short[] input, double[] output);
		void Copy(double[] input, double[] output);
		void ApplyGain(double gain, double[] samples);
		void Exp(double[] samples);
		void Log(double[] samples);
		void Square(double[] samples);
		void Sqrt(double[] samples);
		void Subtract(double[] target, double[] source);
		void Add(double[] target, double[] source);
		void AddPolar(double[] inputA, double[] inputB, double[] inputC, double[] inputD);
		void PolarToCartesian(double[] first, double[] second, out double[] firstOut, out double[] secondOut);
		void CartesianToPolar(double[] inputA, double[] inputB, double[] inputC, double[] inputD); }
	public class ShapedFilterChannel: UnityFilterBase, IValueSource, IDisplayable, IDeserializer, IFilterState, IFilterSettings, ISerializer {
		private FilterDesign design;
		public ShapedFilterChannel() => design=new FilterDesign();
		/// <summary>
		/// Copies the base state, then gives the copy a design from CopyDesign in place of the one
		/// its constructor made.
		/// </summary>
		public ShapedFilterChannel Clone() {
			ShapedFilterChannel copy=new ShapedFilterChannel();
			CopyStateTo(copy);
			copy.Design=design.CopyDesign();
			return copy; }
		public FilterDesign Design {
			get => design;
			set => design=value; }
		public override FilterKind Kind => FilterKind.IirFilter;
		/// <summary>
		/// Starts from the base curve and returns it as is when bypassed. Otherwise each band
		/// frequency goes through the design, and each response value's PowerDb and Angle are
		/// written onto the curve with a cloned grid.
		/// </summary>
		public override SplineCurve CreateCurve(SpectrumGrid grid) {
			SplineCurve curve=CreateCurveFromSource(grid);
			var unity=Bypassed;
			if (unity) return curve;
			double[] frequencies=new double[grid.BandCount];
			for (var i=0; i<frequencies.Length; i++) frequencies[i]=grid.BandFrequency(i);
			design.ComputeResponse(frequencies, out Complex[] response);
			double[] magnitudes=new double[frequencies.Length], phases=new double[frequencies.Length];
			for (var i=0; i<frequencies.Length; i++) {
				magnitudes[i]=response[i].PowerDb;
				phases[i]=response[i].Angle; }
			curve.ApplyData(grid.Clone(), magnitudes, phases, 0);
			return curve; }
		/// <summary>
		/// Classify settles most cases; any result other than Accepted or Rejected defers to the
		/// design's IsAttenuationFree.
		/// </summary>
		public override bool IsPassing(bool strict) {
			var result=Classify(strict);
			switch (result) {
				case UnityFilterBase.IsUnityFilterBaseReturn.Accepted: return true;
				case UnityFilterBase.IsUnityFilterBaseReturn.Rejected: return false;
				default: return design.IsAttenuationFree(); } }
		/// <summary>
		/// Reads Int32 length, Int16 version (only 0 passes) and Int16 flag, then base fields and
		/// design when flag is non-negative; a negative flag skips the body. Length counts from the
		/// position before the length field: start 100, length 40 resumes at 140. Returns -1 on a
		/// non-positive length, a nonzero version or a failed read.
		/// </summary>
		public override int Deserialize(IDataReader reader) {
			var start=reader.GetPosition();
			var length=reader.ReadInt32();
			if (length<=0) return -1;
			var version=reader.ReadInt16();
			if (version<0||version>0) return -1;
			var flag=reader.ReadInt16();
			if (flag>=0) {
				if (ReadFields(reader)!=0) return -1;
				if (design.Deserialize(reader)!=0) {
					reader.SetPosition(start+length);
					return -1; } }
			reader.SetPosition(start+length);
			return 0; }
		/// <summary>
		/// Writes the layout Deserialize reads: a length placeholder, version 0, flag 0, base
		/// fields and design. BackPatch comes last, after all content is written.
		/// </summary>
		public override void Serialize(IDataWriter writer) {
			var marker=new OffsetMarker(writer);
			marker.WritePlaceholder();
			writer.WriteInt16(0);
			writer.WriteInt16(0);
			WriteFields(writer);
			design.Serialize(writer);
			marker.BackPatch(); }
		/// <summary>
		/// Returns a new channel from Clone, not this instance.
		/// </summary>
		public override object GetValue() => Clone();
		}
}
