using System;
using System.Windows.Forms;

namespace Acoustics
{
    /// <summary>Creates spectrum grids at preset logarithmic resolutions.</summary>
    public class LogResolutionFactory
    {
        private LogResolutionFactory()
        {
        }
        /// <summary>Creates a spectrum grid for the given resolution preset.</summary>
        /// <param name="resolution">Sets the resolution.</param>
        public static SpectrumGrid Create(LogResolutionPreset resolution)
        {
            int pointCount;
            int pointsPerOctave;
            int octaveOffset;

            switch (resolution)
            {
                case LogResolutionPreset.Coarse:
                    // With 1 point per octave, 10 points span 9 octaves, from 31.25 Hz to 16000
                    // Hz.
                    pointCount = 10;
                    pointsPerOctave = 1;
                    octaveOffset = 5;
                    break;
                case LogResolutionPreset.Medium:
                    pointCount = 30;
                    pointsPerOctave = 3;
                    octaveOffset = 16;
                    break;
                case LogResolutionPreset.Fine:
                    // With 24 points per octave, 241 points span exactly 10 octaves, from about
                    // 22.1 Hz to about 22.6 kHz.
                    pointCount = 241;
                    pointsPerOctave = 24;
                    octaveOffset = 132;
                    break;
                default:
                    throw new Exception("Not a valid value for ELogResolution!");
            }

            // The start frequency is 1000 Hz moved down by octaveOffset / pointsPerOctave octaves.
            // Coarse gives 1000 * 2^-5 = 31.25 Hz, Medium gives 1000 * 2^(-16/3) ≈ 24.8 Hz, and
            // Fine gives 1000 * 2^-5.5 ≈ 22.1 Hz.
            double startFrequency = 1000.0 * Math.Pow(2.0, ((double)-octaveOffset) / pointsPerOctave);

            return new SpectrumGrid(startFrequency, pointsPerOctave, pointCount);
        }

        /// <summary>Represents valid resolution values for the resolution setting.</summary>
        public enum LogResolutionPreset
        {
            Fine = 0,
            Medium,
            Coarse
        }

        /// <summary>Creates a spectrum grid at the default low resolution</summary>
        public static SpectrumGrid Create()
        {
            // The exponent divides by 9, not by the 3 points per octave, so the start is 1000 *
            // 2^(-10/3) ≈ 99.2 Hz.
            return new SpectrumGrid(1000.0 * Math.Pow(2.0, ((double)(-10 * 3)) / 9), 3, 21);
        }
    }
}
