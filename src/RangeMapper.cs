namespace Acoustics
{
    /// <summary>
    /// PUBLIC straight line interpolation class
    /// </summary>
    public class RangeMapper
    {
        private double outputRange;
        private double outputStart;
        private double inputRange;
        private double inputStart;
        private double scale;
        private double inverseScale;

        /// <summary>
        /// constructor
        /// </summary>
        public RangeMapper()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public RangeMapper(double inStart, double inLength, double outStart, double outLength)
        {
            // Argument order: input start, input length, output start, output length.
            Configure(inStart, inLength, outStart, outLength);
        }

        /// <summary>
        /// PUBLIC
        /// Setup the straight line parameters
        /// </summary>
        /// <param name="inStart">start of the input range</param>
        /// <param name="inLength">length of the input range</param>
        /// <param name="outStart">start of the output range</param>
        /// <param name="outLength">length of the output range</param>
        public void Configure(double inStart, double inLength, double outStart, double outLength)
        {
            outputRange = outLength;
            outputStart = outStart;
            inputRange = inLength;
            inputStart = inStart;
            // Both ratios are computed once here. A zero length gives infinity or NaN rather than
            // an exception. Example: an input of 0 over 10 and an output of 100 over 50 give a
            // scale of 5 and an inverse scale of 0.2.
            scale = outputRange / inputRange;
            inverseScale = inputRange / outputRange;
        }

        /// <summary>
        /// PUBLIC
        /// Public method to evaluate interpolated position
        /// </summary>
        /// <param name="aTime"></param>
        public double Map(double aTime)
        {
            // Using the example above, Map(4) = 100 + 5 * 4 = 120.
            return outputStart + scale * (aTime - inputStart);
        }

        /// <summary>
        /// PUBLIC
        /// Public method to evaluate interpolation velocity
        /// </summary>
        /// <param name="aTime"></param>
        public double ScaleForward(double aTime)
        {
            // The start offsets are left out, so this maps a difference or rate rather than a
            // position; with a scale of 5, 2 gives 10.
            return scale * aTime;
        }

        /// <summary>
        /// PUBLIC
        /// Alternative form of interpolation
        /// given a position find a time
        /// </summary>
        /// <param name="aPosition"></param>
        public double MapBack(double aPosition)
        {
            // This is the exact inverse of Map when both lengths are non-zero: MapBack(120) = 0 +
            // 0.2 * 20 = 4.
            return inputStart + inverseScale * (aPosition - outputStart);
        }

        /// <summary>
        /// PUBLIC
        /// Evaluate velocity for above
        /// </summary>
        /// <param name="aPosition"></param>
        public double ScaleBack(double aPosition)
        {
            // This is the offset-free inverse of ScaleForward; with an inverse scale of 0.2, 10
            // gives 2.
            return inverseScale * aPosition;
        }
    }
}
