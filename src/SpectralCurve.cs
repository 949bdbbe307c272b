/*
 * Holds one amplitude and one delay per band of a SpectrumGrid, storing amplitudes as floats and
 * delays as integers in thousandths of the value callers pass and receive. Setters and loaders
 * mark the cached minimum and maximum values dirty, and UpdateExtrema recomputes them lazily on
 * the next Max/Min call. A curve can be built from a grid, loaded from double arrays, fitted from
 * a magnitude/phase spectrum, resampled onto another grid, or written and read as a
 * length-prefixed binary record.
 */
using System;

namespace Acoustics {
public class SpectralCurve : IDeserializer, ISerializer {
 private SpectralCurve() { }

 public SpectralCurve(SpectrumGrid source) {
  Initialize(source);
 }

 private void Initialize(SpectrumGrid source) {
  int count = source.BandCount;
  float[] amplitudeValues = new float[count];
  int[] delayValues = new int[count];
  // Zero-filled arrays sized to the grid's band count.
  SetData(source, amplitudeValues, delayValues);
 }

 public SpectrumGrid Axis { get { return grid; } }

 /// <summary>
 /// Returns copies; delays convert back by 0.001, and parameter is always 0.0.
 /// </summary>
 public void Split(out SpectrumGrid axis, out double[] amplitudeValues, out double[] delayValues, out double parameter) {
  SpectrumGrid current = grid;
  double[] copy = new double[amplitudes.Length];
  for (int i = 0; i < amplitudes.Length; i++) { copy[i] = amplitudes[i]; }
  amplitudeValues = copy;
  delayValues = new double[delays.Length];
  for (int j = 0; j < delays.Length; j++) { delayValues[j] = 0.001*delays[j]; }
  axis = current;
  parameter = 0.0;
 }

 public void Load(SpectrumGrid axis, double[] amplitudeValues, double[] delayValues, double parameter) {
  grid = axis;
  amplitudes = new float[amplitudeValues.Length];
  for (int i = 0; i < amplitudes.Length; i++) { amplitudes[i] = (float) MathUtil.Clamp(amplitudeValues[i], float.MinValue, float.MaxValue); }
  delays = new int[delayValues.Length];
  // Values are clamped before the cast, so out-of-range inputs saturate; Math.Round rounds halves
  // to even, so 0.0025 stores 2.
  for (int j = 0; j < delays.Length; j++) { delays[j] = (int) MathUtil.Clamp(Math.Round(1000.0*delayValues[j]), int.MinValue, int.MaxValue); }
  extremaDirty = true;
 }

 /// <summary>
 /// Keeps the caller's arrays by reference, so later edits to them change this curve without
 /// marking the extrema dirty; Clone passes copies so two curves never share storage.
 /// </summary>
 public void SetData(SpectrumGrid axis, float[] amplitudeValues, int[] delayValues) {
  grid = axis;
  amplitudes = amplitudeValues;
  delays = delayValues;
  extremaDirty = true;
 }

 public void FitFromSignal(double[] magnitudes, double[] phase, double resolution) {
  // Replaces the current grid with the Fine preset.
  SpectrumGrid axis = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
  Initialize(axis);
  // Squares and unwraps the caller's arrays in place.
  SignalMath2.Square(magnitudes, 0, magnitudes.Length);
  SignalMath2.UnwrapPhase(phase);
  double lower=0.0, upper=0.0, energy=0.0, delay=0.0;
  int band=0;
  bool exhausted=false;
  for (band=0; band<axis.BandCount; band++) {
   // Once an integration reports exhausted, the remaining bands repeat the last energy and delay;
   // the flag from the phase integration overwrites the one from the magnitude integration.
   if (!exhausted) {
    lower = axis.LowerEdge(band);
    upper = axis.UpperEdge(band);
    energy = SignalMath2.Integrate(magnitudes,resolution,lower,upper,SignalMath2.IntegrationMode.Normalized,out exhausted);
    delay = SignalMath2.Integrate(phase,resolution,lower,upper,SignalMath2.IntegrationMode.Normalized,out exhausted);
   }
   amplitudes[band] = MathUtil.ClampToFloat(Math.Sqrt(energy));
   // Truncates toward zero, unlike Load, which rounds.
   delays[band] = (int) (1000.0*delay);
  }
  extremaDirty = true;
 }

 private void UpdateExtrema() {
  if (!extremaDirty) { return; }
  // Needs at least one band, and indexes delays by the amplitude count, so both arrays must be the
  // same length.
  maxAmplitude = amplitudes[0];
  minAmplitude = amplitudes[0];
  maxDelay = delays[0];
  minDelay = delays[0];
  for (int i=1; i<amplitudes.Length; i++) {
   if (amplitudes[i]>maxAmplitude) { maxAmplitude = amplitudes[i]; }
   if (amplitudes[i]<minAmplitude) { minAmplitude = amplitudes[i]; }
   if (delays[i]>maxDelay) { maxDelay = delays[i]; }
   if (delays[i]<minDelay) { minDelay = delays[i]; }
  }
  extremaDirty = false;
 }

 public SpectralCurve Clone() {
  SpectralCurve copy = new SpectralCurve();
  copy.SetData(grid, (float[]) amplitudes.Clone(), (int[]) delays.Clone());
  return copy;
 }

 public double AmplitudeAt(double position) {
  int index = grid.ClampedIndex(position);
  return amplitudes[index];
 }

 public void SetAmplitudeAt(double position, double value) {
  int index = grid.ClampedIndex(position);
  amplitudes[index] = (float) value;
  extremaDirty = true;
 }

 public double MaxAmplitude() { UpdateExtrema(); return maxAmplitude; }
 public double MinAmplitude() { UpdateExtrema(); return minAmplitude; }

 public double DelayAt(double position) {
  int index = grid.ClampedIndex(position);
  return 0.001*delays[index];
 }

 public void SetDelayAt(double position, double value) {
  int index = grid.ClampedIndex(position);
  delays[index] = (int) (1000.0*value);
  extremaDirty = true;
 }

 public double MaxDelay() { UpdateExtrema(); return 0.001*maxDelay; }
 public double MinDelay() { UpdateExtrema(); return 0.001*minDelay; }

 /// <summary>
 /// Turns the window [center-width/2, center+width/2] into fractional band positions. Each band's
 /// squared amplitude is weighted by its share of the window's frequency span, with the end bands
 /// clipped to the window, and the method returns the root of the sum. Delay is read at center
 /// only.
 /// </summary>
 public void GetBandRms(double center, double width, out double rms, out double delay) {
  SpectrumGrid axis = grid.Clone();
  double start = axis.ToBandPosition(center-0.5*width);
  double end = axis.ToBandPosition(center+0.5*width);
  int first = (int) Math.Round(start);
  int last = (int) Math.Round(end);
  double span = axis.OffsetToFrequency(end)-axis.OffsetToFrequency(start), sum=0.0, amplitude=0.0, centerDelay=0.0;
  int band;
  for (band=first; band<=last; band++) {
   // Out-of-grid bands are skipped, dropping their share; e.g. weights 0.5 and 0.5 with amplitudes
   // 2 and 4 give sqrt(0.5·4+0.5·16)≈3.16.
   if (band>=0 && band<axis.BandCount) {
    double low = axis.LowerEdge(band);
    double high = axis.UpperEdge(band);
    if (band==first) { low = axis.OffsetToFrequency(start); }
    if (band==last) { high = axis.OffsetToFrequency(end); }
    double weight = (high-low)/span;
    double position = axis.PositionToOctave(band);
    amplitude = AmplitudeAt(position);
    sum += weight*amplitude*amplitude;
   }
  }
  rms = Math.Sqrt(sum);
  centerDelay = DelayAt(center);
  delay = centerDelay;
 }

 public SpectralCurve Resample(SpectrumGrid target) {
  double[] levels = new double[target.BandCount], times = new double[target.BandCount];
  SpectralCurve result;
  for (int band=0; band<target.BandCount; band++) {
   double position = target.PositionToOctave(band);
   // The window is one band of the target grid wide.
   GetBandRms(position,1.0/target.BandsPerOctave,out levels[band],out times[band]);
  }
  result = new SpectralCurve(target);
  // Load replaces the zero arrays the constructor allocated and does not use its last argument.
  result.Load(target,levels,times,referenceValue);
  return result;
 }

 public void Serialize(IDataWriter writer) {
  // Layout: a length placeholder that BackPatch fills in (read back as the Int32 record length),
  // tag 0, version 1, grid, flags 0, then counted floats and counted Int32 delays.
  OffsetMarker marker = new OffsetMarker(writer);
  marker.WritePlaceholder();
  short tag = 0; writer.WriteInt16(tag);
  short version = 1; writer.WriteInt16(version);
  grid.Serialize(writer);
  int flags = 0; writer.WriteInt32(flags);
  writer.WriteInt32(amplitudes.Length);
  for (int i=0; i<amplitudes.Length; i++) { writer.WriteSingle(amplitudes[i]); }
  writer.WriteInt32(delays.Length);
  for (int j=0; j<delays.Length; j++) { writer.WriteInt32(delays[j]); }
  marker.BackPatch();
 }

 public int Deserialize(IDataReader reader) {
  long start = reader.GetPosition();
  int length = reader.ReadInt32();
  // A non-positive length returns -1 without moving the reader; every later path seeks to
  // start+length so the caller lands past the record.
  if (length <= 0) { return -1; }
  short tag = reader.ReadInt16(); if (tag<0 || tag>0) { reader.SetPosition(start+length); return -1; }
  short version = reader.ReadInt16();
  // A negative version skips the body but still returns 0.
  if (version >= 0) {
   int flags = 0;
   switch (version) {
    // Version 0 stores a preset code instead of a grid; an unknown code leaves grid unchanged and
    // flags at 0.
    case 0:
     switch(reader.ReadInt32()) {
      case 1: grid = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse); break;
      case 3: grid = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium); break;
      case 24: grid = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine); break;
     }
     break;
    default:
     if (grid.Deserialize(reader)!=0) { reader.SetPosition(start+length); return -1; }
     flags = reader.ReadInt32(); break;
   }
   if (flags==0) {
    int amplitudeCount=reader.ReadInt32();
    // Counts are checked against the bytes left in the record before allocating, rejecting counts
    // that could not fit.
    if (amplitudeCount<0 || amplitudeCount>(start+length-reader.GetPosition())/sizeof(float)) { reader.SetPosition(start+length); return -1; }
    amplitudes = new float[amplitudeCount];
    for (int i=0; i<amplitudeCount; i++) { amplitudes[i] = reader.ReadSingle(); }
    int delayCount=reader.ReadInt32();
    if (delayCount<0 || delayCount>(start+length-reader.GetPosition())/sizeof(int)) { reader.SetPosition(start+length); return -1; }
    delays = new int[delayCount];
    for (int j=0; j<delayCount; j++) { delays[j] = reader.ReadInt32(); }
   }
   extremaDirty = true;
  }
  reader.SetPosition(start+length);
  return 0;
 }

 private SpectrumGrid grid;
 private float[] amplitudes;
 private int[] delays;
 private bool extremaDirty = true;
 private double referenceValue;
 private float minAmplitude, maxAmplitude;
 private int minDelay, maxDelay;
}}
