/*
 * Packs 16-bit signed samples into a bit stream and restores them. Compress splits the input into
 * blocks and finds the widest two's complement field any value in a block needs. It writes that
 * width minus one as a 4-bit header, then every value in that width, least significant bit first
 * across 16-bit words. Expand, ExpandInline and ExpandBytes walk the same stream and sign-extend
 * each field. Transform and the Process methods wrap this with an optional delta step, and the
 * bit-level code shares the static tables built by the static constructor.
 */
namespace Acoustics
{
  
  public class BitPacker
  {
    static BitPacker()
    {
      // bitValues[k] is the single-bit mask 2^k, indexed by bit positions inside a word.
      bitValues =
        new int[]
        {
          (int) System.Math.Pow(2.0, 0.0),
          (int) System.Math.Pow(2.0, 1.0),
          (int) System.Math.Pow(2.0, 2.0),
          (int) System.Math.Pow(2.0, 3.0),
          (int) System.Math.Pow(2.0, 4.0),
          (int) System.Math.Pow(2.0, 5.0),
          (int) System.Math.Pow(2.0, 6.0),
          (int) System.Math.Pow(2.0, 7.0),
          (int) System.Math.Pow(2.0, 8.0),
          (int) System.Math.Pow(2.0, 9.0),
          (int) System.Math.Pow(2.0, 10.0),
          (int) System.Math.Pow(2.0, 11.0),
          (int) System.Math.Pow(2.0, 12.0),
          (int) System.Math.Pow(2.0, 13.0),
          (int) System.Math.Pow(2.0, 14.0),
          (int) System.Math.Pow(2.0, 15.0),
          (int) System.Math.Pow(2.0, 16.0),
          (int) System.Math.Pow(2.0, 17.0),
          (int) System.Math.Pow(2.0, 18.0),
          (int) System.Math.Pow(2.0, 19.0),
          (int) System.Math.Pow(2.0, 20.0),
          (int) System.Math.Pow(2.0, 21.0),
          (int) System.Math.Pow(2.0, 22.0),
          (int) System.Math.Pow(2.0, 23.0),
          (int) System.Math.Pow(2.0, 24.0),
          (int) System.Math.Pow(2.0, 25.0),
          (int) System.Math.Pow(2.0, 26.0),
          (int) System.Math.Pow(2.0, 27.0),
          (int) System.Math.Pow(2.0, 28.0),
          (int) System.Math.Pow(2.0, 29.0),
          (int) System.Math.Pow(2.0, 30.0),
          (int) System.Math.Pow(2.0, 31.0),
        };
      // highBits[k], for k from 1 to 16, is -(2^(16-k)), whose 16-bit pattern has just the top k
      // bits set; highBits[13] is -8, pattern 0xFFF8. Sign extension of a b-bit field sets or
      // clears highBits[16-b].
      highBits =
        new short[]
        {
          0,
          (short) (-System.Math.Pow(2.0, 15.0)),
          (short) (-System.Math.Pow(2.0, 14.0)),
          (short) (-System.Math.Pow(2.0, 13.0)),
          (short) (-System.Math.Pow(2.0, 12.0)),
          (short) (-System.Math.Pow(2.0, 11.0)),
          (short) (-System.Math.Pow(2.0, 10.0)),
          (short) (-System.Math.Pow(2.0, 9.0)),
          (short) (-System.Math.Pow(2.0, 8.0)),
          (short) (-System.Math.Pow(2.0, 7.0)),
          (short) (-System.Math.Pow(2.0, 6.0)),
          (short) (-System.Math.Pow(2.0, 5.0)),
          (short) (-System.Math.Pow(2.0, 4.0)),
          (short) (-System.Math.Pow(2.0, 3.0)),
          (short) (-System.Math.Pow(2.0, 2.0)),
          (short) (-System.Math.Pow(2.0, 1.0)),
          (short) (-System.Math.Pow(2.0, 0.0))
        };
      logTwo = System.Math.Log(2.0);
    }
    private BitPacker()
    {
    }
    
    /// <summary>
    /// Returns the two's complement width of value, sign bit included, from 2 to 16. Both 0 and -1
    /// are fixed at 2, so no field is ever 1 bit wide.
    /// </summary>
    public static int BitLength(short value)
    {
      if (value == 0) return 2;
      if (value == -1) return 2;
      
      if (value > 0)
      {
        // Value 5 gives floor(log2 5)+2 = 4, field 0101.
        return ((int) System.Math.Floor(System.Math.Log(value) / logTwo)) + 2;
      }
      else
      {
        // A negative v needs the width of |v|-1: -4 gives floor(log2 3)+2 = 3, field 100, and
        // -32768 gives 16. The int cast keeps Math.Abs from overflowing on -32768.
        return ((int) System.Math.Floor(System.Math.Log(System.Math.Abs((int) value) - 1) / logTwo)) + 2;
      }
    }
    /// <summary>
    /// Returns -1 for a set bit and 0 for a clear one, the flag form ApplyBitMask takes. A negative
    /// value is sign-extended to int, so bit 15 tests as set.
    /// </summary>
    public static int TestBit(short value, int bit)
    {
      return ((value & bitValues[bit]) != 0x00) ? -1 : 0;
    }
    public static int ApplyBitMask(ref short word, int bit, int set)
    {
      if (set == 0x00)
      {
        // OR then XOR clears the bit whatever it held; any nonzero set instead sets it.
        word = (short)(word | bitValues[bit]);
        word = (short)(word ^ bitValues[bit]);
      }
      else
      {
        word = (short)(word | bitValues[bit]);
      }
      
      return 0;
    }
    /// <summary>
    /// Stores the width value needs, and a word whose low bitLength bits form its field, with bit
    /// bitLength-1 forced to the sign bit. For -3 (0xFFFD, width 3) the field is 101.
    /// </summary>
    public static int EncodeValue(short value, ref int bitLength, ref int encoded)
    {
      short word = value;
      bitLength = BitLength(value);
      if (bitLength < 0x10)
      {
        ApplyBitMask(ref word, bitLength - 0x01, TestBit(word, 0x0f));
      }
      encoded = word;
      
      return 0;
    }
    /// <summary>
    /// Sign-extends the low bitCount bits of value into word by copying bit bitCount-1 upward; 16
    /// bits pass unchanged. Value 5 (101) with bitCount 3 has bit 2 set, so OR with 0xFFF8 gives
    /// 0xFFFD, which is -3.
    /// </summary>
    public static int BuildBitWord(short value, int bitCount, ref short word)
    {
      word = value;
      if (bitCount < 0x10)
      {
        if ((value & bitValues[bitCount - 0x01]) == 0x00)
        {
          word = (short)((word | highBits[0x10 - bitCount]) ^ highBits[0x10 - bitCount]);
        }
        else
        {
          word = (short)(word | highBits[0x10 - bitCount]);
        }
      }
      
      return 0;
    }
    /// <summary>
    /// Writes the low count bits of value from absolute bit bitOffset on, setting or clearing each
    /// target bit. A field of at most 16 bits spans at most two words, so words must reach
    /// wordIndex+1 when the field crosses a word end.
    /// </summary>
    public static int WriteBits(ref short[] words, short value, int count, int bitOffset)
    {
      // Offset 37 gives bitInWord 5 and wordIndex 2.
      int bitInWord = bitOffset % 0x10;
      int wordIndex = (bitOffset - bitInWord) / 0x10;
      for (int bit = 0x00; bit < count; ++bit)
      {
        int position = bitInWord + bit;
        if (position <= 0x0f)
        {
          ApplyBitMask(ref words[wordIndex], position, TestBit(value, bit));
        }
        else
        {
          // With bitInWord 14 and count 4, value bits 2 and 3 land in bits 0 and 1 of the next
          // word.
          ApplyBitMask(ref words[wordIndex + 0x01], position - 0x10, TestBit(value, bit));
        }
      }
      return 0;
    }
    /// <summary>
    /// Reverse of WriteBits into the low bits of value, which is cleared first since bits are only
    /// ORed in. The field is not sign-extended; Expand does that with BuildBitWord.
    /// </summary>
    public static int ReadBits(ref short[] words, ref short value, int count, int bitOffset)
    {
      int bitInWord = bitOffset % 0x10;
      int wordIndex = (bitOffset - bitInWord) / 0x10;
      value = 0x00;
      for (int bit = 0x00; bit < count; ++bit)
      {
        if (bitInWord + bit > 0x0f)
        {
          if ((words[wordIndex + 0x01] & bitValues[bitInWord + bit - 0x10]) != 0x00)
          {
            value = (short)(value | bitValues[bit]);
          }
        }
        else
        {
          if ((words[wordIndex] & bitValues[bitInWord + bit]) != 0x00)
          {
            value = (short)(value | bitValues[bit]);
          }
        }
      }
      return 0;
    }
    public static void RunSample()
    {
      short value = 0x00;
      short[] words = { -2233, 0x00};
      ReadBits(ref words, ref value, 0x02, 0x00);
    }
    /// <summary>
    /// blockSize must be positive for the block loop to advance, and the reader needs the same
    /// blockSize and the sample count. Empty input gives an empty packed array.
    /// </summary>
    public static void Compress(short[] input, int blockSize, out short[] packed)
    {
      int[] encoded = new int[blockSize];
      int bitOffset = 0x00;
      int inputLength = input.Length;
      // At most 20 bits per sample are written (a 16-bit field plus a header when blockSize is 1),
      // well inside the 32 reserved.
      short[] buffer = new short[0x02 * inputLength];
      int bitLength = 0x00;
      for (int blockStart = 0x00; blockStart < inputLength; blockStart += blockSize)
      {
        // With 10 samples and blockSize 8, the block at 0 gets lastIndex 7 and the block at 8 gets
        // 1, so the second block holds two samples.
        int lastIndex = (blockStart + blockSize) - 0x01 <= (inputLength - 0x01) ? blockSize - 0x01 : inputLength - 0x01 - blockStart;
        short maxLength = 0x00;
        for (int i = 0x00; i <= lastIndex; ++i)
        {
          EncodeValue(input[blockStart + i], ref bitLength, ref encoded[i]);
          if (bitLength > maxLength)
          {
            maxLength = (short) bitLength;
          }
        }
        // Widths 2 to 16 give headers 1 to 15, which fit in 4 bits.
        short header = (short) (maxLength - 0x01);
        WriteBits(ref buffer, header, 0x04, bitOffset);
        bitOffset += 0x04;
        for (int i = 0x00; i <= lastIndex; ++i)
        {
          short value = (short) encoded[i];
          // A narrower value written at the block width still reads back right, since its extra
          // upper bits equal its sign.
          WriteBits(ref buffer, value, maxLength, bitOffset);
          bitOffset += maxLength;
        }
      }
      // Trims the buffer to the words used: 37 bits need ceil(37/16) = 3.
      int wordCount =
        (int) System.Math.Ceiling(((double) bitOffset) / 0x10);
      packed = new short[wordCount];
      for (int i = 0x00; i < wordCount; ++i)
      {
        packed[i] = buffer[i];
      }
    }
    /// <summary>
    /// Restores count samples from a Compress stream made with the same blockSize. bitOffset
    /// carries across blocks because blocks are not word-aligned.
    /// </summary>
    public static void Expand
      (short[] packed, int count, int blockSize, out short[] output)
    {
      short header = 0x00;
      short value = 0x00;
      int bitOffset = 0x00;
      output = new short[count];
      for (int blockStart = 0x00; blockStart < count; blockStart += blockSize)
      {
        int lastIndex = (blockStart + blockSize) - 0x01 > (count - 0x01) ? count - 0x01 - blockStart : blockSize - 0x01;
        ReadBits(ref packed, ref header, 0x04, bitOffset);
        int bitLength = header + 0x01;
        bitOffset += 0x04;
        for (int i = 0x00; i <= lastIndex; ++i)
        {
          ReadBits(ref packed, ref value, bitLength, bitOffset);
          bitOffset += bitLength;
          BuildBitWord(value, bitLength, ref output[blockStart + i]);
        }
      }
    }
    /// <summary>
    /// Same result as Expand, with the ReadBits and BuildBitWord steps written out in place.
    /// </summary>
    public static void ExpandInline(short[] packed, int count, int blockSize, out short[] output)
    {
      short header;
      short value;
      int bitOffset = 0x00;
      output = new short[count];
      for (int blockStart = 0x00; blockStart < count; blockStart += blockSize)
      {
        int lastIndex = (blockStart + blockSize) - 0x01 > (count - 0x01) ? count - 0x01 - blockStart : blockSize - 0x01;
        int headerBit = bitOffset % 0x10;
        int headerWord = (bitOffset - headerBit) / 0x10;
        header = 0x00;
        for (int bit = 0x00; bit < 0x04; ++bit)
        {
          if (headerBit + bit > 0x0f)
          {
            if ((packed[headerWord + 0x01] & bitValues[headerBit + bit - 0x10]) != 0x00)
            {
              header = (short) (header | bitValues[bit]);
            }
          }
          else
          {
            if ((packed[headerWord] & bitValues[headerBit + bit]) != 0x00)
            {
              header = (short) (header | bitValues[bit]);
            }
          }
        }
        int bitLength = header + 0x01;
        bitOffset += 0x04;
        for (int i = 0x00; i <= lastIndex; ++i)
        {
          int valueBit = bitOffset % 0x10;
          int valueWord = (bitOffset - valueBit) / 0x10;
          value = 0x00;
          for (int bit = 0x00; bit < bitLength; ++bit)
          {
            if (valueBit + bit > 0x0f)
            {
              if ((packed[valueWord + 0x01] & bitValues[valueBit + bit - 0x10]) != 0x00)
              {
                value = (short) (value | bitValues[bit]);
              }
            }
            else
            {
              if ((packed[valueWord] & bitValues[valueBit + bit]) != 0x00)
              {
                value = (short) (value | bitValues[bit]);
              }
            }
          }
          bitOffset += bitLength;
          output[blockStart + i] = value;
          // Width 16 fills the word, so no extension is needed.
          if (bitLength < 0x10)
          {
            if (((value & bitValues[bitLength - 0x01])) == 0x00)
            {
              output[blockStart + i] = (short) ((output[blockStart + i] | highBits[0x10 - bitLength]) ^ highBits[0x10 - bitLength]);
            }
            else
            {
              output[blockStart + i] = (short) (output[blockStart + i] | highBits[0x10 - bitLength]);
            }
          }
        }
      }
    }
    /// <summary>
    /// Reads the same stream as ExpandInline from bytes where each 16-bit word is stored low byte first. A
    /// bit at position p past byteIndex is read from byte p/8, and up to 16+8 bit positions are
    /// covered, so a field may span three bytes.
    /// </summary>
    public static void ExpandBytes
      (byte[] bytes, int count, int blockSize, out short[] output)
    {
      short header;
      short value;
      int bitOffset = 0x00;
      // bitInByte and byteIndex track bitOffset as a byte and a bit within it. They start at 0 and
      // are recomputed after the header and after each value, so the next header is read where the
      // last value ended.
      int bitInByte = 0x00;
      int byteIndex = 0x00;
      output = new short[count];
      for (int blockStart = 0x00; blockStart < count; blockStart += blockSize)
      {
        int lastIndex = (blockStart + blockSize) - 0x01 > (count - 0x01) ? count - 0x01 - blockStart : blockSize - 0x01;
        header = 0x00;
        for (int bit = 0x00; bit < 0x04; ++bit)
        {
          int position = bitInByte + bit;
          // With bitInByte 7 and a 16-bit field, field bits 9 to 15 come from the third byte.
          if (position > 0x0f)
          {
            if ((bytes[byteIndex + 0x02] & bitValues[position - 0x10]) != 0x00)
            {
              header = (short) (header | bitValues[bit]);
            }
          }
          else if (position > 0x07)
          {
            if ((bytes[byteIndex + 0x01] & bitValues[position - 0x08]) != 0x00)
            {
              header = (short) (header | bitValues[bit]);
            }
          }
          else
          {
            if ((bytes[byteIndex] & bitValues[position]) != 0x00)
            {
              header = (short) (header | bitValues[bit]);
            }
          }
        }
        int bitLength = header + 0x01;
        bitOffset += 0x04;
        bitInByte = bitOffset % 0x08;
        byteIndex = (bitOffset - bitInByte) / 0x08;
        for (int i = 0x00; i <= lastIndex; ++i)
        {
          value = 0x00;
          for (int bit = 0x00; bit < bitLength; ++bit)
          {
            int position = bitInByte + bit;
            if (position > 0x0f)
            {
              if ((bytes[byteIndex + 0x02] & bitValues[position - 0x10]) != 0x00)
              {
                value = (short) (value | bitValues[bit]);
              }
            }
            else if (position > 0x07)
            {
              if ((bytes[byteIndex + 0x01] & bitValues[position - 0x08]) != 0x00)
              {
                value = (short) (value | bitValues[bit]);
              }
            }
            else
            {
              if ((bytes[byteIndex] & bitValues[position]) != 0x00)
              {
                value = (short) (value | bitValues[bit]);
              }
            }
          }
          bitOffset += bitLength;
          bitInByte = bitOffset % 0x08;
          byteIndex = (bitOffset - bitInByte) / 0x08;
          if (bitLength < 0x10)
          {
            if (((value & bitValues[bitLength - 0x01])) == 0x00)
            {
              value = (short) ((value | highBits[0x10 - bitLength]) ^ highBits[0x10 - bitLength]);
            }
            else
            {
              value = (short) (value | highBits[0x10 - bitLength]);
            }
          }
          output[blockStart + i] = value;
        }
      }
    }
    /// <summary>
    /// Round-trips 5,000,000 generated samples through Compress and ExpandInline in blocks of 8.
    /// </summary>
    public static void BenchmarkShorts()
    {
      int count = 5000000;
      short[] samples = new short[count];
      System.Random random = new System.Random();
      for (int i = 0x00; i < count; ++i)
      {
        // Next(0xffff) returns 0 to 65534, so amplitude runs from -32768 to 32766.
        int amplitude = random.Next(0xffff) - 32768;
        // Evaluated left to right this is (i/count)^2 * amplitude, so early samples are small and
        // need narrow fields; at i = count/2 the scale is 0.25.
        samples[i] = (short) ((double) i / count * i / count * amplitude);
      }
      short[] packed;
      short[] restored;
      Compress(samples, 0x08, out packed);
      ExpandInline(packed, count, 0x08, out restored);
      for (int i = 0x00; i < restored.Length; ++i)
      {
        short restoredValue = restored[i];
        short originalValue = samples[i];
      }
    }
    /// <summary>
    /// Like BenchmarkShorts, but the packed words are split into bytes and read back with
    /// ExpandBytes.
    /// </summary>
    public static void BenchmarkBytes()
    {
      int count = 5000000;
      short[] samples = new short[count];
      System.Random random = new System.Random();
      for (int i = 0x00; i < count; ++i)
      {
        int amplitude = random.Next(0xffff) - 32768;
        samples[i] = (short) ((double) i / count * i / count * amplitude);
      }
      short[] packed;
      Compress(samples, 0x08, out packed);
      byte[] bytes = new byte[0x02 * packed.Length];
      for (int i = 0x00; i < packed.Length; ++i)
      {
        // BitConverter uses machine byte order. On little-endian hardware this gives the
        // low-byte-first layout that ExpandBytes expects.
        byte[] wordBytes = System.BitConverter.GetBytes(packed[i]);
        bytes[0x02 * i] = wordBytes[0x00];
        bytes[0x02 * i + 0x01] = wordBytes[0x01];
      }
      short[] restored;
      ExpandBytes(bytes, count, 0x08, out restored);
      for (int i = 0x00; i < restored.Length; ++i)
      {
        short restoredValue = restored[i];
        short originalValue = samples[i];
      }
    }
    /// <summary>
    /// Replaces each sample from index 1 on with its difference from the previous one. Index 0
    /// keeps the first sample when keepFirst is set and is 0 otherwise; with keepFirst set, an
    /// empty input throws there.
    /// </summary>
    private static void DeltaEncode
      (short[] input, bool keepFirst, out short[] output)
    {
      output = new short[input.Length];
      if (keepFirst)
      {
        output[0x00] = input[0x00];
      }
      for (int i = input.Length - 0x01; i > 0x00; --i)
      {
        int delta = input[i] - input[i - 0x01];
        // The difference spans ±65535, and wrapping by 65536 keeps the cast in range: 32000 after
        // -32000 gives 64000, stored as -1536.
        if (delta > 0x7fff)
        {
          delta -= 0x10000;
        }
        else if (delta < -0x8000)
        {
          delta += 0x10000;
        }
        output[i] = (short) delta;
      }
    }
    /// <summary>
    /// Builds a running sum from input[0], wrapped the same way, which reverses DeltaEncode with
    /// keepFirst set: -32000 plus -1536 is -33536, wrapped back to 32000. input must be non-empty.
    /// </summary>
    private static void DeltaDecode
      (short[] input, out short[] output)
    {
      output = new short[input.Length];
      output[0x00] = input[0x00];
      for (int i = 0x01; i < input.Length; ++i)
      {
        int value = input[i] + output[i - 0x01];
        if (value > 0x7fff)
        {
          value -= 0x10000;
        }
        else if (value < -0x8000)
        {
          value += 0x10000;
        }
        output[i] = (short) value;
      }
    }
    /// <summary>
    /// Round-trips 50,000 samples through the delta pair, with either method applied first and the
    /// other reversing it.
    /// </summary>
    public static void RunDeltaTest()
    {
      int count = 50000;
      short[] samples = new short[count];
      System.Random random = new System.Random();
      for (int i = 0x00; i < count; ++i)
      {
        samples[i] = (short) (random.Next(0xffff) + 32768);
      }
      bool encodeFirst = true;
      short[] restored;
      short[] deltas;
      if (encodeFirst)
      {
        DeltaEncode(samples, true, out deltas);
        DeltaDecode(deltas, out restored);
      }
      else
      {
        short[] sums;
        DeltaDecode(samples, out sums);
        DeltaEncode(sums, true, out restored);
      }
    }
    /// <summary>
    /// Deltas of close neighbouring samples are small and pack into narrower fields. ProcessShorts
    /// or ProcessBytes with the same useDelta and blockSize reverses this.
    /// </summary>
    public static void Transform
      (short[] samples, bool useDelta, int blockSize, out short[] packed)
    {
      short[] source;
      if (useDelta)
      {
        DeltaEncode(samples, true, out source);
      }
      else
      {
        source = samples;
      }
      Compress(source, blockSize, out packed);
    }
    /// <summary>
    /// Expands count samples, then undoes the delta step when useDelta is set.
    /// </summary>
    public static void ProcessShorts
      (short[] packed, int count, bool useDelta, int blockSize, out short[] output)
    {
      ExpandInline(packed, count, blockSize, out output);
      if (useDelta)
      {
        short[] decoded;
        DeltaDecode(output, out decoded);
        output = decoded;
      }
    }
    public static void ProcessBytes
      (byte[] bytes, int count, bool useDelta, int blockSize, out short[] output)
    {
      ExpandBytes(bytes, count, blockSize, out output);
      if (useDelta)
      {
        short[] decoded;
        DeltaDecode(output, out decoded);
        output = decoded;
      }
    }
    /// <summary>
    /// 241 samples make 30 full blocks of 8 plus a final block of one, so each pass covers the
    /// short last block.
    /// </summary>
    public static void RunPaddedTest()
    {
      int iterations = 5320;
      int sampleCount = 241;
      short[] samples = new short[sampleCount];
      System.Random random = new System.Random();
      for (int i = 0x00; i < sampleCount; ++i)
      {
        samples[i] = (short) (random.Next(0xffff) + 32768);
      }
      for (int iteration = 0x00; iteration < iterations; ++iteration)
      {
        short[] first;
        Transform(samples, false, 0x08, out first);
        short[] second;
        Transform(samples, false, 0x08, out second);
      }
    }
    /// <summary>
    /// Returns packed words per sample: 1000 samples in 250 words give 0.25. With no samples and
    /// useDelta false the ratio is 0.0/0, which is NaN.
    /// </summary>
    public static double MeasureRatio
      (
        short[] samples,
        bool useDelta,
        int blockSize,
        bool verify
      )
    {
      short[] packed;
      Transform(samples, useDelta, blockSize, out packed);
      if (verify)
      {
        int count = samples.Length;
        short[] restored;
        ProcessShorts(packed, count, useDelta, blockSize, out restored);
      }
      return ((double) packed.Length) / samples.Length;
    }
    private static int[] bitValues;
    private static short[] highBits;
    private static double logTwo;
  }
}
