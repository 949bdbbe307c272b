namespace Acoustics {
/// <summary>
/// Method names do not match the engine calls they forward to; behaviour is that of the engine
/// method, not of the facade name.
/// </summary>
public class TransformFacade: IBlockAnalyzer {
 public void Analyze(double[] input, out double[] real, out double[] imaginary) { engine.Analyze(input,out real,out imaginary); }
 public void ProcessBlock(double[] real, double[] imaginary, bool inverse, out double[] output) { engine.ProcessBlock(real,imaginary,inverse,out output); }

 public static void ConvertFromShorts(short[] source, double[] target) { engine.ProcessSamples(source,target); }
 public static void ApplyWindow(double[] source, double[] target) { engine.Copy(source,target); }
 public static void FillScalar(double value, double[] target) { engine.ApplyGain(value,target); }
 public static void NormalizeInPlace(double[] data) { engine.Exp(data); }
 public static void ForwardTransform(double[] data) { engine.Log(data); }
 public static void InverseTransform(double[] data) { engine.Square(data); }
 public static void ZeroFill(double[] data) { engine.Sqrt(data); }
 public static void MultiplyInto(double[] source, double[] target) { engine.Subtract(source,target); }
 public static void ScaleBy(double[] source, double[] target) { engine.Add(source,target); }
 public static void AddSpectra(double[] realA, double[] imaginaryA, double[] realB, double[] imaginaryB) { engine.AddPolar(realA,imaginaryA,realB,imaginaryB); }
 public static void SplitEvenOdd(double[] real, double[] imaginary, out double[] first, out double[] second) { engine.PolarToCartesian(real,imaginary,out first,out second); }
 public static void MultiplySpectra(double[] realA, double[] imaginaryA, double[] realB, double[] imaginaryB) { engine.CartesianToPolar(realA,imaginaryA,realB,imaginaryB); }
 /// <summary>
 /// A single engine instance is shared by all instances and static calls, so any state it keeps is
 /// shared between threads.
 /// </summary>
 private static readonly IExtendedBlockProcessor engine = new VectorMath();
}}
