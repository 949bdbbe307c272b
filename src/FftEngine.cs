/*
 * Performs spectral analysis, resynthesis and elementwise vector math by marshaling managed arrays
 * to native routines in nsp.dll, each call passing the first element of an array plus a length.
 * Analyze turns real samples into the non-redundant half of their spectrum. ProcessBlock expands
 * such a half spectrum to full length and returns the real part of its transform. Both use the
 * native FFT when the length is a power of two and otherwise fall back to the native general DFT,
 * packing values into ComplexPoint pairs for it. Most other methods overwrite caller-supplied
 * arrays, so every array must be non-empty and at least as long as the length passed.
 */
using System;
using System.Runtime.InteropServices;

namespace Acoustics {
    public class FftEngine : IBlockAnalyzer, IExtendedBlockProcessor {
        public void Analyze( double[] samples, out double[] real, out double[] imag ) {
            int n;
            int order;
            n = samples.Length;
            // Integer base-2 logarithm via floor: n=8 gives 3, and n=6 gives floor(2.58)=2. The
            // following test compares 2^order with n, so only exact powers of two take the FFT
            // branch.
            order = (int)Math.Floor( Math.Log10( n ) / Math.Log10( 2 ) );
            if (n == (int)Math.Pow( 2, order )) {
                double[] realOut;
                double[] imagOut;
                double[] imagIn;
                int index, half;
                // Analyze passes flag value 1 to the native transforms, while ProcessBlock passes
                // 2 to the same routines.
                int flags = 1;
                realOut = new double[n];
                imagOut = new double[n];
                // The imaginary input stays all zeros because the samples are real.
                imagIn = new double[n];
                NspZrFftNip( ref samples[0], ref imagIn[0], ref realOut[0], ref imagOut[0], order, flags );
                // Only bins 0 through n/2 are kept, because for real input the upper bins mirror
                // the lower ones as complex conjugates. n=8 keeps 5 bins; here the odd case arises
                // only for n=1, which keeps 1.
                if (n % 2 == 0)
                    half = n / 2 + 1;
                else
                    half = ( n + 1 ) / 2;
                real = new double[half];
                imag = new double[half];
                for (index = 0; index < half; index++) {
                    real[index] = realOut[index];
                    imag[index] = imagOut[index];
                }
            }
            else {
                // Non-power-of-two lengths go through the general DFT, which takes interleaved
                // real/imaginary pairs, so the samples are packed into ComplexPoint values with
                // zero imaginary parts.
                FftEngine.ComplexPoint[]  input = new FftEngine.ComplexPoint[n];
                FftEngine.ComplexPoint[] output = new FftEngine.ComplexPoint[n];
                int index;
                for (index = 0; index < n; index++) {
                    input[index].Real = samples[index];
                    input[index].Imag = 0;
                }
                NspZDft( ref input[0], ref output[0], n, 1 );
                // This uses the same half-spectrum size as the FFT branch and reuses order to hold
                // it: n=6 keeps 4 bins, and n=5 keeps 3.
                if (n % 2 == 0)
                    order = n / 2 + 1;
                else
                    order = ( n + 1 ) / 2;
                real = new double[order];
                imag = new double[order];
                for (index = 0; index < order; index++) {
                    real[index] = output[index].Real;
                    imag[index] = output[index].Imag;
                }
            }
        }


        /// <summary>
        /// Expands a half spectrum shaped like the output of Analyze to full length and transforms
        /// it into real samples. evenLength must match the parity of the block length wanted,
        /// because bin count alone cannot tell them apart: 8 and 9 samples both yield 5 bins.
        /// </summary>
        public void ProcessBlock( double[] real, double[] imag, bool evenLength, out double[] samples ) {
            int size;
            int n;
            n = real.Length;
            // Worked example: 5 bins give size 8 when evenLength is true and 9 when it is false.
            if (evenLength)
                size = 2 * ( n - 1 );
            else
                size = 2 * n - 1;
            int order,flags;
            order = (int)Math.Floor( Math.Log10( size ) / Math.Log10( 2 ) );
            flags = 2;
            if (size == (int)Math.Pow( 2, order )) {
                double[] r;
                double[] i, imagOut;
                int index;
                r = new double[size];
                i = new double[size];
                // Bin k>0 is also written to slot size-k with its imaginary part negated, which
                // restores conjugate symmetry. With size 8 and 5 bins, bins 1..3 fill slots 7..5,
                // and bin 4 maps onto itself, so that slot ends up holding the negated imaginary
                // part.
                for (index = 0; index < n; index++) {
                    r[index] = real[index];
                    i[index] = imag[index];
                    if (index > 0) {
                        r[size - index] = real[index];
                        i[size - index] = -imag[index];
                    }
                }
                samples = new double[size];
                imagOut = new double[size];
                // Only the real output becomes samples; imagOut is discarded.
                NspZrFftNip( ref r[0], ref i[0], ref samples[0], ref imagOut[0], order, flags );
            }
            else {
                // The general DFT path applies the same mirroring into interleaved ComplexPoint
                // pairs. For size 9 and 5 bins, bins 1..4 fill slots 8..5 with no overlap.
                FftEngine.ComplexPoint[]  output = new FftEngine.ComplexPoint[size];
                FftEngine.ComplexPoint[] input = new FftEngine.ComplexPoint[size];
                int index;
                for (index = 0; index < n; index++) {
                    input[index].Real = real[index];
                    input[index].Imag = imag[index];
                    if (index > 0) {
                        input[size - index].Real = real[index];
                        input[size - index].Imag = -imag[index];
                    }
                }
                NspZDft( ref input[0], ref output[0], size, flags );
                samples = new double[size];
                // Only the real part of each output point is kept as a sample.
                for (index = 0; index < size; index++) {
                    samples[index] = output[index].Real;
                }
            }
        }


        /// <summary>
        /// Converts as many 16-bit integers as destination holds. The word size argument 16 matches
        /// short, and source must hold at least that many values.
        /// </summary>
        public void ProcessSamples( short[] source, double[] destination ) {
            NspDbIntToFloat( ref source[0], ref destination[0], destination.Length, 16, 0 );
        }


        public void Copy( double[] source, double[] destination ) {
            NspDbCopy( ref source[0], ref destination[0], destination.Length );
        }


        public void ApplyGain( double factor, double[] values ) {
            NspDbMpy1( factor, ref values[0], values.Length );
        }


        /// <summary>
        /// Exp, Log, Square and Sqrt each overwrite values in place with the native result over
        /// values.Length elements.
        /// </summary>
        public void Exp( double[] values ) {
            NspDbExp1( ref values[0], values.Length );
        }


        public void Log( double[] values ) {
            NspDbLn1( ref values[0], values.Length );
        }


        public void Square( double[] values ) {
            NspDbSqr1( ref values[0], values.Length );
        }


        public void Sqrt( double[] values ) {
            NspDbSqrt1( ref values[0], values.Length );
        }


        /// <summary>
        /// Subtract and Add take their count from destination, so source must be at least as long.
        /// </summary>
        public void Subtract( double[] source, double[] destination ) {
            NspDbSub2( ref source[0], ref destination[0], destination.Length );
        }


        public void Add( double[] source, double[] destination ) {
            NspDbAdd2( ref source[0], ref destination[0], destination.Length );
        }


        /// <summary>
        /// Both phasor sets are converted to ComplexPoint form, the first is added into the second,
        /// and the sum is converted back, overwriting resultMagnitude and resultPhase. The count
        /// comes from resultMagnitude, so magnitude and phase must be at least that long.
        /// </summary>
        public void AddPolar( double[] magnitude, double[] phase, double[] resultMagnitude, double[] resultPhase ) {
            FftEngine.ComplexPoint[] first;
            FftEngine.ComplexPoint[] second;
            first = new FftEngine.ComplexPoint[magnitude.Length];
            NspZbPolarToCart( ref magnitude[0], ref phase[0], ref first[0], magnitude.Length );
            second = new FftEngine.ComplexPoint[resultMagnitude.Length];
            NspZbPolarToCart( ref resultMagnitude[0], ref resultPhase[0], ref second[0], resultMagnitude.Length );
            NspZbAdd2( ref first[0], ref second[0], second.Length );
            NspZbCartToPolar( ref second[0], ref resultMagnitude[0], ref resultPhase[0], resultMagnitude.Length );
        }


        /// <summary>
        /// Unlike CartesianToPolar, this method allocates its outputs, sized from magnitude; phase
        /// must be at least as long.
        /// </summary>
        public void PolarToCartesian( double[] magnitude, double[] phase, out double[] real, out double[] imag ) {
            real = new double[magnitude.Length];
            imag = new double[magnitude.Length];
            NspDbrPolarToCart( ref magnitude[0], ref phase[0], ref real[0], ref imag[0], magnitude.Length );
        }


        /// <summary>
        /// Fills caller-supplied magnitude and phase arrays, which must be at least as long as
        /// real.
        /// </summary>
        public void CartesianToPolar( double[] real, double[] imag, double[] magnitude, double[] phase ) {
            NspDbrCartToPolar( ref real[0], ref imag[0], ref magnitude[0], ref phase[0], real.Length );
        }


        /// <summary>
        /// Each import takes a ref to the first element of an array, so native code works directly
        /// on the contiguous array storage for the stated length.
        /// </summary>
        [DllImport( "nsp.dll", EntryPoint = "nspzrFftNip" )]
        private static extern void NspZrFftNip( ref double realIn, ref double imagIn, ref double realOut, ref double imagOut, int order, int flags );
        [DllImport( "nsp.dll", EntryPoint = "nspzDft" )]
        private static extern void NspZDft( ref FftEngine.ComplexPoint input, ref FftEngine.ComplexPoint output, int length, int flags );
        [DllImport( "nsp.dll", EntryPoint = "nspdbIntToFloat" )]
        private static extern void NspDbIntToFloat( ref short source, ref double destination, int length, int wordSize, int flags );
        [DllImport( "nsp.dll", EntryPoint = "nspdbCopy" )]
        private static extern void NspDbCopy( ref double source, ref double destination, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbMpy1" )]
        private static extern void NspDbMpy1( double factor, ref double values, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbExp1" )]
        private static extern void NspDbExp1( ref double values, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbLn1" )]
        private static extern void NspDbLn1( ref double values, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbSqr1" )]
        private static extern void NspDbSqr1( ref double values, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbSqrt1" )]
        private static extern void NspDbSqrt1( ref double values, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbSub2" )]
        private static extern void NspDbSub2( ref double source, ref double destination, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbAdd2" )]
        private static extern void NspDbAdd2( ref double source, ref double destination, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspzbPolarToCart" )]
        private static extern void NspZbPolarToCart( ref double magnitude, ref double phase, ref FftEngine.ComplexPoint destination, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspzbAdd2" )]
        private static extern void NspZbAdd2( ref FftEngine.ComplexPoint source, ref FftEngine.ComplexPoint destination, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspzbCartToPolar" )]
        private static extern void NspZbCartToPolar( ref FftEngine.ComplexPoint source, ref double magnitude, ref double phase, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbrPolarToCart" )]
        private static extern void NspDbrPolarToCart( ref double magnitude, ref double phase, ref double real, ref double imag, int length );
        [DllImport( "nsp.dll", EntryPoint = "nspdbrCartToPolar" )]
        private static extern void NspDbrCartToPolar( ref double real, ref double imag, ref double magnitude, ref double phase, int length );
        /// <summary>
        /// Holds two doubles in declaration order, Real then Imag. Arrays of this struct reach
        /// native code as consecutive pairs, so reordering or adding fields would change what it
        /// reads.
        /// </summary>
        private struct ComplexPoint {
            public double Real;
            public double Imag;
        }
    }
}
