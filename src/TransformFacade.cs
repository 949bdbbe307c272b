/*
 * Forwards block analysis and elementwise array operations to one shared IExtendedBlockProcessor,
 * a VectorMath created when the class initializes. The two instance methods implement
 * IBlockAnalyzer but use the same static engine as the static helpers. As a result, every instance
 * and every static call goes through a single object and any state it keeps.
 */
namespace Acoustics {
public class TransformFacade: IBlockAnalyzer {
 public void Analyze(double[] input, out double[] real, out double[] imaginary) { engine.Analyze(input,out real,out imaginary); }
 public void ProcessBlock(double[] real, double[] imaginary, bool inverse, out double[] output) { engine.ProcessBlock(real,imaginary,inverse,out output); }

 /// <summary>
 /// Goes through the engine's ProcessSamples, filling the double target from the short source.
 /// </summary>
 public static void ConvertFromShorts(short[] source, double[] target) { engine.ProcessSamples(source,target); }
 public static void Copy(double[] source, double[] target) { engine.Copy(source,target); }
 public static void ApplyGain(double factor, double[] target) { engine.ApplyGain(factor,target); }
 public static void Exp(double[] data) { engine.Exp(data); }
 public static void Log(double[] data) { engine.Log(data); }
 public static void Square(double[] data) { engine.Square(data); }
 public static void Sqrt(double[] data) { engine.Sqrt(data); }
 public static void Subtract(double[] source, double[] target) { engine.Subtract(source,target); }
 public static void Add(double[] source, double[] target) { engine.Add(source,target); }
 public static void AddPolar(double[] magnitude, double[] phase, double[] resultMagnitude, double[] resultPhase) { engine.AddPolar(magnitude,phase,resultMagnitude,resultPhase); }
 public static void PolarToCartesian(double[] magnitude, double[] phase, out double[] real, out double[] imaginary) { engine.PolarToCartesian(magnitude,phase,out real,out imaginary); }
 public static void CartesianToPolar(double[] real, double[] imaginary, double[] magnitude, double[] phase) { engine.CartesianToPolar(real,imaginary,magnitude,phase); }
 /// <summary>
 /// Static readonly: created once, shared by all callers, and never replaced.
 /// </summary>
 private static readonly IExtendedBlockProcessor engine = new VectorMath();
}}
