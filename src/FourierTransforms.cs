/*
 * Computes the discrete Fourier transform of real samples into non-negative frequency bins, and
 * rebuilds samples from such bins. Analyze and Synthesize size the arrays first. They then take a
 * fast path through FastFourier.RealTransform when the sample count is a power of two, and a
 * direct O(n²) sum otherwise. The fast paths repack between separate real and imaginary arrays and
 * the single packed buffer that RealTransform works on.
 */
using System;

namespace Acoustics
{
	internal static class FourierTransforms
	{

		public static void Analyze(double[] input, out double[] real, out double[] imaginary)
		{
			int length = input.Length;
			// A real signal of n samples has n/2+1 distinct bins: 8 samples give 5 bins, and 7
			// samples give 4.
			int bins = length / 2 + 1;
			real = new double[bins];
			imaginary = new double[bins];
			if (FourierTransforms.IsPowerOfTwo(length))
			{
				FourierTransforms.AnalyzeFast(input, real, imaginary);
				return;
			}
			FourierTransforms.AnalyzeDirect(input, real, imaginary);
		}

		public static void Synthesize(double[] real, double[] imaginary, bool evenLength, out double[] output)
		{
			int bins = real.Length;
			int length;
			// The bin count alone can't tell odd lengths from even ones, so the caller passes it:
			// 5 bins rebuild 8 samples when even and 9 when odd.
			if (!evenLength)
			{
				length = 2 * bins - 1;
			}
			else
			{
				length = 2 * (bins - 1);
			}
			output = new double[length];
			if (FourierTransforms.IsPowerOfTwo(length))
			{
				FourierTransforms.SynthesizeFast(real, imaginary, output);
				return;
			}
			FourierTransforms.SynthesizeDirect(real, imaginary, output);
		}

		private static bool IsPowerOfTwo(int value)
		{
			// The fast path needs at least two samples, so 0 and 1 take the direct path.
			return value > 1 && (value & value - 1) == 0;
		}

		private static void AnalyzeFast(double[] input, double[] real, double[] imaginary)
		{
			int length = input.Length;
			int bins = real.Length;
			double[] buffer = new double[length];
			TransformFacade.Copy(input, buffer);
			FastFourier.RealTransform(buffer, length, false);
			// The buffer is read as packed: the zero bin at index 0 and the top bin at index 1,
			// both purely real, then real and imaginary pairs for bins 1 to n/2-1.
			real[0] = buffer[0];
			imaginary[0] = 0.0;
			real[bins - 1] = buffer[1];
			imaginary[bins - 1] = 0.0;
			for (int i = 1; i < length / 2; i++)
			{
				real[i] = buffer[2 * i];
				// The imaginary part is stored negated relative to the buffer, and SynthesizeFast
				// negates it back when packing.
				imaginary[i] = -buffer[2 * i + 1];
			}
		}

		private static void AnalyzeDirect(double[] input, double[] real, double[] imaginary)
		{
			int bins = real.Length;
			int length = input.Length;
			for (int i = 0; i < bins; i++)
			{
				real[i] = 0.0;
				imaginary[i] = 0.0;
				for (int j = 0; j < length; j++)
				{
					// Each bin sums the input times e^(-2πi·j·k/n), which is why the sine term is
					// subtracted.
					real[i] += input[j] * Math.Cos(6.2831853071795862 * j * i / length);
					imaginary[i] -= input[j] * Math.Sin(6.2831853071795862 * j * i / length);
				}
			}
		}

		private static void SynthesizeFast(double[] real, double[] imaginary, double[] output)
		{
			int bins = real.Length;
			int length = output.Length;
			double[] buffer = new double[length];
			buffer[0] = real[0];
			buffer[1] = real[bins - 1];
			for (int i = 1; i < bins - 1; i++)
			{
				buffer[2 * i] = real[i];
				buffer[2 * i + 1] = -imaginary[i];
			}
			FastFourier.RealTransform(buffer, length, true);
			// The inverse result is divided by half the sample count, for example by 4 for 8
			// samples.
			int scale = length / 2;
			for (int j = 0; j < buffer.Length; j++)
			{
				output[j] = buffer[j] / scale;
			}
		}

		private static void SynthesizeDirect(double[] real, double[] imaginary, double[] output)
		{
			int bins = real.Length;
			int length = output.Length;
			int isEven = (length % 2 == 0) ? 1 : 0;
			for (int i = 0; i < length; i++)
			{
				output[i] = 0.0;
				for (int j = 0; j < bins; j++)
				{
					output[i] += real[j] * Math.Cos(6.2831853071795862 * i * j / length) / length;
					output[i] -= imaginary[j] * Math.Sin(6.2831853071795862 * i * j / length) / length;
					// Every bin except the zero bin also stands for its negative-frequency mirror;
					// the top bin of an even length is its own mirror, so it is counted once.
					if (j > 0 && (j < bins - 1 || isEven == 0))
					{
						// Since j is below bins, this is simply -j; because cosine is even and
						// sine is odd, the mirror adds the same real-cosine and imaginary-sine
						// terms again.
						int mirrored = -j % bins;
						output[i] += real[j] * Math.Cos(6.2831853071795862 * i * mirrored / length) / length;
						output[i] += imaginary[j] * Math.Sin(6.2831853071795862 * i * mirrored / length) / length;
					}
				}
			}
		}
	}
}
