using System.Windows.Forms;

namespace Acoustics
{
    /// <summary>
    /// Holds a response in one of two domains and transforms it between them
    /// </summary>
    public class FourierSignal : IModeProvider, IValueSource, IDeserializer, IFilterSettings, ISerializer
    {
        #region Construction

        /// <summary>
        /// Bit 1 of the serialized flags word; the transforms always build their results with
        /// false.
        /// </summary>
        private bool positiveExponent = true;								// True if e+jwt, false if e-jwt
        /// <summary>
        /// Bit 0 of the serialized flags word. The default of false makes a new object a time
        /// response.
        /// </summary>
        private bool isFrequencyDomain = false;								// True when Domain is SignalDomain.Frequency
        /// <summary>
        /// Bit 2 of the serialized flags word. It is carried unchanged into the result of either
        /// transform.
        /// </summary>
        private bool positiveOnly = false;								// True of only positive frequencies
        /// <summary>
        /// Together with the single zero below and the time domain, this default is a one-sample
        /// unit impulse.
        /// </summary>
        private double[] realData = { 1.0 };		// Real or amplitude data
        private double[] imagData = new double[1] { 0 };                        // Imaginary or phase data
        private double samplingRate = 48000.0;		// Sampling rate in Hz

        public enum SignalDomain
        {
            Frequency,
            Time
        }

        /// <summary>Constructor which simply creates a unit impulse.</summary>
        public FourierSignal()
        {
        }

        /// <summary>Constructor</summary>
        /// <param name="type">The domain of the response.</param>
        /// <param name="epjwt">If it is set to true, the complex variable (j component) will have value of "e to the positive j omega t". If set to false, the complext varialbe will have value of "e to the negative j omega t".</param>
        /// <param name="vals">If time response, each succssive value is that of the successive DAC interval, where the new value is held throughout the whole DAC interval. If frequency response, this consists of the power or amplitude of each successive frequency.</param>
        /// <param name="phase">If time response, simply pass null as the value of this parameter. If frequency response, this expresses the phase of each successive binary frequency.</param>
        /// <param name="posfr">Set to true if the array "Vals" and the array "Phase", if it exists, only contain information for the positive frequencies.</param>
        public FourierSignal(SignalDomain type, bool epjwt, double[] vals, double[] phase, bool posfr)
        {
            // The arrays are stored by reference, not copied, so later changes by the caller show
            // through this object.
            SetState(type, epjwt, vals, phase, posfr);
        }

        /// <summary>Return a clone of the present object</summary>
        public FourierSignal Clone()
        {
            FourierSignal ret = new FourierSignal();
            // SetState keeps references, so the clone shares its data arrays with this object;
            // only the flags and sampling rate are independent.
            ret.SetState(Domain, positiveExponent, realData, imagData, positiveOnly);
            // SetState does not touch the sampling rate, so it has to be copied separately.
            ret.SamplingRate = samplingRate;
            return ret;
        }

        /// <summary>
        /// Get the representation of the response present in this object
        /// </summary>
        public ChannelRole Mode
        {
            get
            {
                // Frequency responses report Unspecified and time responses report Primary.
                if (isFrequencyDomain)
                {
                    return ChannelRole.Unspecified;
                }
                else
                {
                    return ChannelRole.Primary;
                }
            }
        }

        /// <summary>Sets the state of the response</summary>
        /// <param name="type">The domain of the response.</param>
        /// <param name="epjwt">If it is set to true, the complex variable (j component) will have value of "e to the positive j omega t". If set to false, the complext varialbe will have value of "e to the negative j omega t".</param>
        /// <param name="vals">If time response, each succssive value is that of the successive DAC interval, where the new value is held throughout the whole DAC interval. If frequency response, this consists of the power or amplitude of each successive frequency.</param>
        /// <param name="phase">If time response, simply pass null as the value of this parameter. If frequency response, this expresses the phase of each successive binary frequency.</param>
        /// <param name="posfr">Set to true if the array "Vals" and the array "Phase", if it exists, only contain information for the positive frequencies.</param>
        public void SetState(SignalDomain type, bool epjwt, double[] vals, double[] phase, bool posfr)
        {
            isFrequencyDomain = (type == SignalDomain.Frequency);
            positiveExponent = epjwt;
            realData = vals;
            imagData = phase;
            positiveOnly = posfr;
        }

        /// <summary>Retrieves the array of real (amplitude) components, the array of imaginary (phase) components and whether only positive frequencies are held.</summary>
        public void GetData(out double[] vals, out double[] phase, out bool posfr)
        {
            vals = realData;
            phase = imagData;
            posfr = positiveOnly;
        }

        /// <summary>
        /// Gets the domain of the response
        /// </summary>
        public SignalDomain Domain
        {
            get
            {
                if (isFrequencyDomain)
                {
                    return SignalDomain.Frequency;
                }
                else
                {
                    return SignalDomain.Time;
                }
            }
        }

        /// <summary>
        /// Get the state of E+/-JWT--true if E+JWT, false if E-JWT
        /// </summary>
        public bool IsPositiveExponent
        {
            get
            {
                return positiveExponent;
            }
        }

        /// <summary>Sets whether response is only all positive frequencies</summary>
        public bool IsCentered
        {
            get
            {
                return positiveOnly;
            }
            set
            {
                positiveOnly = value;
            }
        }

        /// <summary>Gets or sets the sampling rate in Hz</summary>
        public double SamplingRate
        {
            get
            {
                return (samplingRate);
            }
            set
            {
                samplingRate = value;
            }
        }

        /// <summary>Take the Fourier Transform of this object</summary>
        /// <param name="analyzer">The analyzer to use</param>
        /// <param name="result">The output is set to the result of the Fourier Transform</param>
        /// <param name="error">Sets this string to the error that occurs, if one occurs</param>
        public int ForwardTransform(IBlockAnalyzer analyzer, out FourierSignal result, ref string error)
        {
            result = null;

            // The transform runs only on a time response, and its output is labelled as a
            // frequency response.
            if (isFrequencyDomain)
            {
                error = "Trying to Fourier-transform a frequency response!";
                return -1;
            }
            else
            {
                double[] real, imag;
                bool bposonly;

                GetData(out real, out imag, out bposonly);

                double[] rval, ival;
                try
                {
                    // Only the real array goes to the analyzer; the imaginary array is not passed
                    // in.
                    analyzer.Analyze(real, out rval, out ival);
                }
                catch
                {
                    // Any exception from the analyzer becomes a -1 return with a message, so
                    // callers must check the return value rather than catch.
                    error = "Could not run Fourier transform! (Intel NSP DLLs missing?)";
                    return -1;
                }
                // The result inherits the positive-only flag and the sampling rate, but always
                // uses e-jwt.
                result = new FourierSignal(SignalDomain.Frequency, false, rval, ival, bposonly);
                result.SamplingRate = SamplingRate;
            }

            return 0;
        }

        /// <summary>Take the inverse Fourier Transform of this object</summary>
        /// <param name="analyzer">The analyzer to use</param>
        /// <param name="result">The output is set to the result of the IFT</param>
        /// <param name="error">Sets this string to the error that occurs, if one occurs</param>
        public int InverseTransform(IBlockAnalyzer analyzer, out FourierSignal result, ref string error)
        {
            result = null;

            // This runs only on a frequency response, and its output is labelled as a time
            // response.
            if (!isFrequencyDomain)
            {
                error = "Trying to inverse Fourier-transform a time response!";
                return -1;
            }
            else
            {
                double[] real, imag;
                bool bposonly;

                GetData(out real, out imag, out bposonly);

                double[] rval;
                try
                {
                    analyzer.ProcessBlock(real, imag, bposonly, out rval);
                }
                catch
                {
                    error = "Could not run inverse Fourier transform! (Intel NSP DLLs missing?)";
                    return -1;
                }
                // No imaginary array is produced, so the result holds null phase data.
                result = new FourierSignal(SignalDomain.Time, false, rval, null, bposonly);
                result.SamplingRate = SamplingRate;
            }

            return 0;
        }

        /// <summary>Get the real (amplitude) and imaginary (phase) components of the spectrum.</summary>
        public void GetData(out double[] real, out double[] imag)
        {
            real = null;
            imag = null;

            bool bpo;
            GetData(out real, out imag, out bpo);
        }

        /// <summary>Converts each pair of components through a complex value.</summary>
        public void GetComponents(out double[] first, out double[] second)
        {
            first = null;
            second = null;

            double[] real,
            imag;
            int i,
            lenr;
            // One Complex instance is reused for every sample, so only its two output members are
            // read on each pass.
            Complex Cv = new Complex(0.0, 0.0);

            GetData(out real, out imag);

            // The output length follows the real array, so the imaginary array must be at least as
            // long and must not be null.
            lenr = real.Length;
            first = new double[lenr];
            second = new double[lenr];

            for (i = 0; i < lenr; ++i)
            {
                Cv.Set(real[i], imag[i]);
                first[i] = Cv.Magnitude;
                second[i] = Cv.Angle;
            }
        }

        public void Serialize(IDataWriter writer)
        {
            // The size field is written as a placeholder first and patched at the end, so readers
            // can skip the whole block by its length.
            OffsetMarker marker = new OffsetMarker(writer);
            marker.WritePlaceholder();
            short version = 0;
            short subVersion = 0;
            int flags;
            writer.WriteInt16(version);
            writer.WriteInt16(subVersion);
            // The flag layout is bit 0 frequency domain, bit 1 e+jwt, bit 2 positive only;
            // Deserialize decodes the same bits.
            flags = (isFrequencyDomain ? (1 << 0) : 0) | (positiveExponent ? (1 << 1) : 0) | (positiveOnly ? (1 << 2) : 0);
            writer.WriteInt32(flags);
            if (realData != null)
            {
                writer.WriteInt32(realData.Length);
                uint index;
                for (index = 0; index < realData.Length; ++index)
                {
                    writer.WriteDouble(realData[index]);
                }
            }
            else
            {
                // A null array is written as a count of 0, and a count of 0 reads back as null, so
                // an empty array round-trips as null.
                writer.WriteInt32(0);
            }
            if (imagData != null)
            {
                writer.WriteInt32(imagData.Length);
                for (int i = 0; i < imagData.Length; ++i)
                {
                    writer.WriteDouble(imagData[i]);
                }
            }
            else
            {
                writer.WriteInt32(0);
            }
            // The sampling rate comes last, after both arrays, and Deserialize reads it in the
            // same order.
            writer.WriteDouble(samplingRate);
            marker.BackPatch();
        }

        public int Deserialize(IDataReader reader)
        {
            long start = reader.GetPosition();
            int size = reader.ReadInt32();
            // A size of zero or less cannot be used to skip the block, so the reader is left where
            // it stands.
            if (size <= 0)
            {
                return -1;
            }

            short version, subVersion;

            version = reader.ReadInt16();
            // Only version 0 is understood; any other version skips the block and fails, leaving
            // every field unchanged.
            if (version < 0 || version > 0)
            {
                reader.SetPosition(start + size);
                return -1;
            }
            subVersion = reader.ReadInt16();
            // A negative subversion skips the block but still reports success, with no field
            // changed.
            if (subVersion < 0)
            {
                reader.SetPosition(start + size);
                return 0;
            }
            int flags = reader.ReadInt32();

            isFrequencyDomain = ((flags & (1 << 0)) != 0);
            positiveExponent = ((flags & (1 << 1)) != 0);
            positiveOnly = ((flags & (1 << 2)) != 0);

            int realCount = reader.ReadInt32();
            if (realCount > 0)
            {
                realData = new double[realCount];
                int i = 0;
                while (i < realCount)
                {
                    realData[i] = reader.ReadDouble();
                    ++i;
                }
            }
            else
            {
                realData = null;
            }
            int imagCount = reader.ReadInt32();
            if (imagCount > 0)
            {
                imagData = new double[imagCount];
                int i = 0;
                while (i < imagCount)
                {
                    imagData[i] = reader.ReadDouble();
                    ++i;
                }
            }
            else
            {
                imagData = null;
            }
            samplingRate = reader.ReadDouble();
            // Seeking to start + size skips any trailing fields written by a later subversion.
            reader.SetPosition(start + size);
            return 0;
        }

        object IValueSource.GetValue()
        {
            // A clone is returned, but it shares its arrays with this object.
            return Clone();
        }
        #endregion
    }
}
