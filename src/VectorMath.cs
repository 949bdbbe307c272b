/*
 * Provides the same analysis, resynthesis and vector operations as FftEngine in plain managed
 * code, so either class can serve where IBlockAnalyzer or IExtendedBlockProcessor is expected. The
 * transforms are delegated to FourierTransforms. Every other method loops over arrays, mostly
 * overwriting caller-supplied ones and taking the element count from the destination.
 */
using System;

namespace Acoustics {
    public class VectorMath : IBlockAnalyzer, IExtendedBlockProcessor {
        public void Analyze( double[] samples, out double[] real, out double[] imag ) {
            FourierTransforms.Analyze( samples, out real, out imag );
        }


        public void ProcessBlock( double[] real, double[] imag, bool evenLength, out double[] samples ) {
            FourierTransforms.Synthesize( real, imag, evenLength, out samples );
        }


        public void ProcessSamples( short[] source, double[] destination ) {
            // Array.Copy widens each short to double without scaling, so 32767 becomes 32767.0,
            // and destination.Length sets the count.
            Array.Copy( source, destination, destination.Length );
        }


        public void Copy( double[] source, double[] destination ) {
            Array.Copy( source, destination, destination.Length );
        }


        public void ApplyGain( double factor, double[] values ) {
            int n;
            for (n = 0; n < values.Length; n++) {
                values[n] *= factor;
            }
        }


        public void Exp( double[] values ) {
            int n;
            for (n = 0; n < values.Length; n++) {
                values[n] = Math.Exp( values[n] );
            }
        }


        public void Log( double[] values ) {
            int n;
            for (n = 0; n < values.Length; n++) {
                // Math.Log yields -Infinity for 0 and NaN for negative input; Sqrt below likewise
                // yields NaN for negatives.
                values[n] = Math.Log( values[n] );
            }
        }


        public void Square( double[] values ) {
            int n;
            for (n = 0; n < values.Length; n++) {
                values[n] = values[n] * values[n];
            }
        }


        public void Sqrt( double[] values ) {
            int n;
            for (n = 0; n < values.Length; n++) {
                values[n] = Math.Sqrt( values[n] );
            }
        }


        /// <summary>
        /// Computes destination minus source in place, so source must be at least as long as
        /// destination.
        /// </summary>
        public void Subtract( double[] source, double[] destination ) {
            int n;
            for (n = 0; n < destination.Length; n++) {
                destination[n] -= source[n];
            }
        }


        public void Add( double[] source, double[] destination ) {
            int n;
            for (n = 0; n < destination.Length; n++) {
                destination[n] += source[n];
            }
        }


        /// <summary>
        /// Example: magnitude 1 at phase 0 plus magnitude 1 at π/2 gives (1,0)+(0,1)=(1,1), which
        /// is stored back as magnitude 1.414 and phase 0.785.
        /// </summary>
        public void AddPolar( double[] magnitude, double[] phase, double[] resultMagnitude, double[] resultPhase ) {
            double[] firstReal;
            double[] firstImag;
            double[] secondReal;
            double[] secondImag;
            int n;
            PolarToCartesian( magnitude, phase, out firstReal, out firstImag );
            PolarToCartesian( resultMagnitude, resultPhase, out secondReal, out secondImag );
            // The loop runs over the length of the second array, so the first must be at least as
            // long.
            for (n = 0; n < secondReal.Length; n++) {
                secondReal[n] += firstReal[n];
                secondImag[n] += firstImag[n];
            }
            CartesianToPolar( secondReal, secondImag, resultMagnitude, resultPhase );
        }


        public void PolarToCartesian( double[] magnitude, double[] phase, out double[] real, out double[] imag ) {
            int n;
            real = new double[magnitude.Length];
            imag = new double[magnitude.Length];
            for (n = 0; n < magnitude.Length; n++) {
                real[n] = magnitude[n] * Math.Cos( phase[n] );
                imag[n] = magnitude[n] * Math.Sin( phase[n] );
            }
        }


        public void CartesianToPolar( double[] real, double[] imag, double[] magnitude, double[] phase ) {
            int n;
            for (n = 0; n < real.Length; n++) {
                magnitude[n] = Math.Sqrt( Math.Pow( real[n], 2 ) + Math.Pow( imag[n], 2 ) );
                // Atan2 returns phases in [-π, π]; real 3 with imag 4 gives magnitude 5 and phase
                // about 0.927.
                phase[n] = Math.Atan2( imag[n], real[n] );
            }
        }
    }
}
