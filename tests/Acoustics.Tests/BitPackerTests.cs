/*
 * Tests BitPacker's block packing of 16-bit samples. Transform packs, ProcessShorts decodes the
 * packed words and ProcessBytes decodes them as low-byte-first bytes, with the same delta flag and
 * block size on both sides. Each block starts with a 4-bit header holding the width minus one,
 * followed by its values in two's complement of that width from the low bit upward. The tests
 * check round trips, exact bit layout, bit widths, wrapping deltas and the word ratio.
 */
using System;
using Xunit;

namespace Acoustics.Tests;

public class BitPackerTests
{
    private static short[] Samples(int n)
    {
        // Seeding with n makes the samples the same on every run.
        var random = new Random(n);
        short[] x = new short[n];
        // The arithmetic shift by i % 15 keeps the sign and spreads the values over widths from 16
        // bits down to 2.
        for (int i = 0; i < n; i++) x[i] = (short)(random.Next(-32768, 32768) >> (i % 15));
        // Both extremes of short are planted so the full 16-bit width, and the largest deltas, are
        // always exercised.
        x[n / 2] = short.MinValue;
        x[n / 3] = short.MaxValue;
        return x;
    }

    private static byte[] LowByteFirst(short[] words)
    {
        byte[] bytes = new byte[2 * words.Length];
        for (int i = 0; i < words.Length; i++)
        {
            // The bytes are written low byte first, the order ProcessBytes is fed here.
            bytes[2 * i] = (byte)(words[i] & 0xff);
            bytes[2 * i + 1] = (byte)((words[i] >> 8) & 0xff);
        }
        return bytes;
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(3, true)]
    [InlineData(8, false)]
    [InlineData(8, true)]
    [InlineData(64, false)]
    [InlineData(500, true)]
    public void TransformThenBothDecodersRestoreTheSamples(int blockSize, bool useDelta)
    {
        short[] samples = Samples(237);
        short[] packed, fromShorts, fromBytes;
        BitPacker.Transform(samples, useDelta, blockSize, out packed);
        // 237 samples leave a partial last block for block sizes 8 and 64, and the size 500 is
        // longer than the whole input.
        BitPacker.ProcessShorts(packed, samples.Length, useDelta, blockSize, out fromShorts);
        BitPacker.ProcessBytes(LowByteFirst(packed), samples.Length, useDelta, blockSize, out fromBytes);
        Assert.Equal(samples, fromShorts);
        Assert.Equal(samples, fromBytes);
    }

    [Fact]
    public void BlockHeaderAndValuesAreLaidOutFromTheLowBit()
    {
        // Widths 2, 2, 3: header 3-1 = 0010 in bits 0-3, then 001, 110 and 011 in three bits each.
        short[] packed;
        BitPacker.Transform(new short[] { 1, -2, 3 }, false, 4, out packed);
        Assert.Equal(new short[] { (short)(2 | 1 << 4 | 6 << 7 | 3 << 10) }, packed);
        // With deltas: 1, -3, 5 need 4 bits.
        BitPacker.Transform(new short[] { 1, -2, 3 }, true, 4, out packed);
        Assert.Equal(new short[] { (short)(3 | 1 << 4 | 0xd << 8 | 5 << 12) }, packed);
    }

    [Theory]
    [InlineData(0, 2)]
    [InlineData(-1, 2)]
    [InlineData(5, 4)]
    [InlineData(-5, 4)]
    [InlineData(-8, 4)]
    [InlineData(8, 5)]
    [InlineData(-9, 5)]
    [InlineData(32767, 16)]
    [InlineData(-32768, 16)]
    public void BitLengthCountsTheSignBit(short value, int bits)
    {
        // The width includes the sign bit and is at least 2: 5 is 0101 and -8 is 1000 in 4 bits,
        // while 8 and -9 need 5.
        Assert.Equal(bits, BitPacker.BitLength(value));
    }

    [Fact]
    public void DeltasAcrossTheShortRangeWrapAndRestore()
    {
        // Deltas such as -32768 - 32767 = -65535 do not fit a short. They must wrap modulo 2^16
        // and still decode to the original samples.
        short[] samples = { 32767, -32768, 32767, 0, -32768 };
        short[] packed, restored;
        BitPacker.Transform(samples, true, 2, out packed);
        BitPacker.ProcessShorts(packed, samples.Length, true, 2, out restored);
        Assert.Equal(samples, restored);
    }

    [Fact]
    public void MeasureRatioCountsPackedWordsPerSample()
    {
        // 1000..1063 in blocks of 8: three blocks of 11 bits and five of 12 give 776 bits,
        // 49 words; with deltas the first block needs 11 bits and the rest 2, 232 bits, 15 words.
        short[] ramp = new short[64];
        for (int i = 0; i < ramp.Length; i++) ramp[i] = (short)(1000 + i);
        Assert.Equal(49.0 / 64, BitPacker.MeasureRatio(ramp, false, 8, true), 12);
        Assert.Equal(15.0 / 64, BitPacker.MeasureRatio(ramp, true, 8, false), 12);
    }

    [Fact]
    public void OwnTestMethodsRunToTheirEnd()
    {
        // These built-in runs pass as long as none of them throws.
        BitPacker.RunSample();
        BitPacker.RunDeltaTest();
        BitPacker.RunPaddedTest();
        BitPacker.BenchmarkShorts();
        BitPacker.BenchmarkBytes();
    }
}
