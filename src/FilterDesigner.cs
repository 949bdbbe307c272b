/*
 * Converts FourierSignal objects between time and frequency domains and builds filter data from
 * curves. DesignFir resamples a SplineCurve's magnitude and phase onto a uniform FFT bin grid with
 * cubic splines, and it can then inverse-transform the result. BuildPhaseCurve and
 * BuildPhaseResponse forward-transform a signal and pass its magnitude and phase to a SplineCurve
 * or a SplineSurface. ToFrequencyDomain and ToTimeDomain create a new TransformFacade on each call
 * and replace the caller's signal only when the transform returns code 0. Every method reports
 * through a VariableInfo whose Kind is also its return value, and the callers here stop early only
 * when that Kind is ReservedMode.Second.
 */
using System;

namespace Acoustics
{
    /// <summary>
    /// 基于FFT的滤波器曲线设计.
    /// </summary>
    public class FilterDesigner
    {
        /// <summary>
        /// 对处于初始域的信号实施正变换, 成功时以变换结果替换原信号.
        /// </summary>
        /// <param name="signal">读取的信号, 成功时被替换.</param>
        /// <param name="info">输出处理信息.</param>
        /// <returns>返回处理结果.</returns>
        public static ReservedMode ToFrequencyDomain(ref FourierSignal signal, out VariableInfo info)
        {
            // Only signals marked Time are transformed; any other domain returns unchanged with
            // default info.
            FourierSignal.SignalDomain domain = signal.Domain;
            if (domain != FourierSignal.SignalDomain.Time)
            {
                // A signal outside the time domain is left as it is and reported with default
                // info, with no transform attempted.
                info = VariableInfo.CreateDefault();
                return info.Kind;
            }
            FourierSignal result = null;
            TransformFacade facade = new TransformFacade();
            string message = "";
            // ForwardTransform delivers the transformed signal through result and error text
            // through message; any nonzero code takes the failure branch.
            int code = signal.ForwardTransform(facade, out result, ref message);
            if (code != 0)
            {
                // On failure the ref parameter still points at the original signal, and the
                // transform's message is carried in named info.
                info = VariableInfo.CreateNamed(message);
                return info.Kind;
            }
            // This is reached only with code 0, so the caller's reference is swapped to the new
            // object only after a successful transform.
            signal = result;
            info = VariableInfo.CreateDefault();
            return info.Kind;
        }

        /// <summary>
        /// 对处于频率域标记的信号实施逆变换, 成功时以变换结果替换原信号.
        /// </summary>
        /// <param name="signal">读取的信号, 成功时被替换.</param>
        /// <param name="info">输出处理信息.</param>
        /// <returns>返回处理结果.</returns>
        public static ReservedMode ToTimeDomain(ref FourierSignal signal, out VariableInfo info)
        {
            FourierSignal.SignalDomain domain = signal.Domain;
            if (domain != FourierSignal.SignalDomain.Frequency)
            {
                info = VariableInfo.CreateDefault();
                return info.Kind;
            }
            FourierSignal result = null;
            TransformFacade facade = new TransformFacade();
            string message = "";
            // This follows the same flow as ToFrequencyDomain, except that only signals marked
            // Frequency are inverse-transformed.
            int code = signal.InverseTransform(facade, out result, ref message);
            if (code != 0)
            {
                info = VariableInfo.CreateNamed(message);
                return info.Kind;
            }
            signal = result;
            info = VariableInfo.CreateDefault();
            return info.Kind;
        }

        /// <summary>
        /// 根据频率曲线, 按等间隔频率采样生成复数频谱, 可选再实施逆变换.
        /// </summary>
        /// <param name="curve">频率曲线(幅度与相位).</param>
        /// <param name="inverse">为true时对结果实施逆变换.</param>
        /// <param name="length">变换点数.</param>
        /// <param name="sampleRate">采样率.</param>
        /// <param name="out_array">生成的信号.</param>
        /// <param name="info">输出处理信息.</param>
        /// <returns>返回处理结果.</returns>
        public static ReservedMode DesignFir(SplineCurve curve, bool inverse, int length, double sampleRate, out FourierSignal out_array, out VariableInfo info)
        {
            // count is the number of non-negative frequency bins for a real signal of length
            // points. Length 8 gives 8/2+1 = 5 bins and length 7 gives (7+1)/2 = 4 bins.
            bool isEven = length % 2 == 0;
            int count;
            if (isEven)
            {
                count = length / 2 + 1;
            }
            else
            {
                count = (length + 1) / 2;
            }
            SpectrumGrid grid;
            double[] magnitude;
            double[] phase;
            double offset;
            curve.ExportData(out grid, out magnitude, out phase, out offset);
            double[] frequencies = new double[grid.BandCount];
            for (int i = 0; i < grid.BandCount; i++)
            {
                frequencies[i] = grid.BandFrequency(i);
            }
            // The boundary slopes for the spline are finite differences over the first two and the
            // last two bands, so the curve must have at least two bands.
            double startSlope = (magnitude[1] - magnitude[0]) / (grid.BandFrequency(1) - grid.BandFrequency(0));
            double endSlope = (magnitude[grid.BandCount - 1] - magnitude[grid.BandCount - 2]) / (grid.BandFrequency(grid.BandCount - 1) - grid.BandFrequency(grid.BandCount - 2));
            CubicSpline spline = new CubicSpline(grid.BandCount, ref frequencies, ref magnitude, startSlope, endSlope, -200.0, 200.0);
            double[] sampledMagnitude = new double[count];
            // The arguments start at 0 with a step of sampleRate/length, which matches the bin
            // frequency used in the loop below. For example, length 1024 at 48000 Hz gives a
            // 46.875 Hz step and 513 bins ending at 24000 Hz.
            spline.SampleUniform(ref sampledMagnitude, 0.0, sampleRate / length, count);
            // Phase goes through UnwrapPhase before its end slopes and spline are built, and each
            // per-bin result is wrapped back into ±π in the loop below.
            SignalMath2.UnwrapPhase(phase);
            startSlope = (phase[1] - phase[0]) / (grid.BandFrequency(1) - grid.BandFrequency(0));
            endSlope = (phase[grid.BandCount - 1] - phase[grid.BandCount - 2]) / (grid.BandFrequency(grid.BandCount - 1) - grid.BandFrequency(grid.BandCount - 2));
            spline = new CubicSpline(grid.BandCount, ref frequencies, ref phase, startSlope, endSlope, -200.0, 200.0);
            double[] sampledPhase = new double[count];
            spline.SampleUniform(ref sampledPhase, 0.0, sampleRate / length, count);
            double[] real = new double[count];
            double[] imag = new double[count];
            Complex value = new Complex();
            for (int j = 0; j < count; j++)
            {
                // This is the frequency of bin j. At 48000 Hz with length 1024, bin 2 is 93.75 Hz.
                double frequency = j * sampleRate / length;
                // Subtracts a phase linear in frequency, scaled by curve.Delay, then wraps it into
                // ±π.
                double angle = MathUtil.WrapAngle(sampledPhase[j] - curve.Delay * frequency * 2.0 * Math.PI, Math.PI);
                // The sampled magnitude is handed to SetPolarDb as a dB value. The single Complex
                // instance is reused for every bin, and its parts are copied out on each pass.
                value.SetPolarDb(sampledMagnitude[j], MathUtil.WrapAngle(angle, Math.PI));
                real[j] = value.Real;
                imag[j] = value.Imaginary;
            }
            // isEven is stored because count alone is ambiguous: lengths 8 and 9 both give 5 bins.
            out_array = new FourierSignal(FourierSignal.SignalDomain.Frequency, true, real, imag, isEven);
            out_array.SamplingRate = sampleRate;
            // When inverse is set, out_array is replaced by the time-domain result on success. If
            // ToTimeDomain reports ReservedMode.Second, its info is returned and out_array stays
            // the frequency-domain spectrum. Any other result falls through, and info is reset to
            // default.
            if (inverse && ToTimeDomain(ref out_array, out info) == ReservedMode.Second)
            {
                return info.Kind;
            }
            info = VariableInfo.CreateDefault();
            return info.Kind;
        }

        /// <summary>
        /// 对信号实施正变换, 施加增益与延时后生成频率曲线.
        /// </summary>
        /// <param name="signal">读取的信号.</param>
        /// <param name="gain">幅度增益系数.</param>
        /// <param name="delay">延时(秒).</param>
        /// <param name="out_array">生成的频率曲线.</param>
        /// <param name="info">输出处理信息.</param>
        /// <returns>返回处理结果.</returns>
        public static ReservedMode BuildPhaseCurve(FourierSignal signal, double gain, double delay, out SplineCurve out_array, out VariableInfo info)
        {
            // out_array is constructed first so that it is assigned even on the early return,
            // where it is still the freshly built Fine-grid curve.
            out_array = new SplineCurve(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            // signal is passed by value, so the ref swap inside ToFrequencyDomain replaces only
            // this local reference and not the caller's variable. A signal already in the
            // frequency domain is used without a transform.
            ReservedMode mode = ToFrequencyDomain(ref signal, out info);
            if (mode == ReservedMode.Second)
            {
                return info.Kind;
            }
            double[] magnitude;
            double[] phase;
            signal.GetComponents(out magnitude, out phase);
            int count = magnitude.Length;
            // The bin spacing assumes the components run from 0 Hz to Nyquist in count bins. For
            // example, 513 bins at 48000 Hz give 24000/512 = 46.875 Hz.
            double step = signal.SamplingRate / 2.0 / (double)(count - 1);
            // Gain scales the magnitude array before it is handed to ComputeResponse.
            SignalMath2.Multiply(magnitude, gain);
            for (int i = 0; i < phase.Length; i++)
            {
                // This adds a phase of 2π·f·delay at bin frequency f = i·step, which is the
                // opposite sign to the delay term in DesignFir. At 1000 Hz with a delay of 0.001 s
                // the added phase is 2π, which wraps back to about 0.
                phase[i] = MathUtil.WrapAngle(phase[i] + (double)i * step * 2.0 * Math.PI * delay, Math.PI);
            }
            // The boolean is true here and false in BuildPhaseResponse; otherwise both calls pass
            // magnitude, phase and bin step on a Fine grid.
            out_array.ComputeResponse(magnitude, phase, step, true, LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            info = VariableInfo.CreateDefault();
            return info.Kind;
        }

        /// <summary>
        /// 对信号实施正变换, 生成频率响应曲面.
        /// </summary>
        /// <param name="signal">读取的信号.</param>
        /// <param name="out_array">生成的频率响应.</param>
        /// <param name="info">输出处理信息.</param>
        /// <returns>返回处理结果.</returns>
        public static ReservedMode BuildPhaseResponse(FourierSignal signal, out SplineSurface out_array, out VariableInfo info)
        {
            // This follows the BuildPhaseCurve path without gain or delay and fills a
            // SplineSurface instead of a curve.
            out_array = new SplineSurface(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            ReservedMode mode = ToFrequencyDomain(ref signal, out info);
            if (mode == ReservedMode.Second)
            {
                return info.Kind;
            }
            double[] magnitude;
            double[] phase;
            signal.GetComponents(out magnitude, out phase);
            int count = magnitude.Length;
            double step = signal.SamplingRate / 2.0 / (double)(count - 1);
            out_array.ComputeResponse(magnitude, phase, step, false, LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine));
            info = VariableInfo.CreateDefault();
            return info.Kind;
        }
    }
}
