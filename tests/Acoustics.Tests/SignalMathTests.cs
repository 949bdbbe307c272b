/*
 * Converts four dB values to linear amplitudes in place with SignalMath and back again, checking
 * that 20 dB gives 10, that -6 dB gives about 0.501, and that the round trip restores the inputs.
 */
using Xunit;

namespace Acoustics.Tests
{
    public class SignalMathTests
    {
        [Fact]
        public void DecibelsToAmplitudesAndBack()
        {
            double[] values = { 0.0, 20.0, -6.0, 40.0 };
            SignalMath.DbToAmplitude(values);
            Assert.Equal(1.0, values[0], 9);
            Assert.Equal(10.0, values[1], 9);
            Assert.Equal(0.501187, values[2], 5);
            Assert.Equal(100.0, values[3], 9);
            SignalMath.AmplitudeToDb(values);
            double[] expected = { 0.0, 20.0, -6.0, 40.0 };
            for (int i = 0; i < values.Length; i++) Assert.Equal(expected[i], values[i], 9);
        }
    }
}
