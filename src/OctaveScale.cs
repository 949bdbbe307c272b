/*
 * Maps integer and fractional band positions to frequencies on a logarithmic scale with
 * bandsPerOctave steps per doubling, where position 0 is baseFrequency. Frequencies are also
 * expressed as octaves relative to 1000 Hz. referenceBand, the band nearest 1000 Hz, lets
 * BandCenter read rounded nominal labels from a per-decade ratio table when the division count is
 * 1, 3, 6, 12 or 24. baseOctave and referenceBand are derived from baseFrequency and
 * bandsPerOctave, so the constructor and Deserialize recompute them after setting those two
 * fields, and Serialize writes only those two.
 */
using System;

namespace Acoustics
{
    /// <summary>
    /// 基类.按每倍频程等分的对数频率刻度.
    /// </summary>
    public class OctaveScale : IDeserializer, ISerializer
    {
        /// <summary>
        /// 基频频率.
        /// </summary>
        private double baseFrequency;

        /// <summary>
        /// 基频相对1000Hz的倍频程值.
        /// </summary>
        private double baseOctave;

        /// <summary>
        /// 每倍频程细分数目.
        /// </summary>
        private int bandsPerOctave;

        /// <summary>
        /// 1000Hz所对应的离散点.
        /// </summary>
        private int referenceBand;

        /// <summary>
        /// 每十倍频程80级的标称频率比值表, 数组下标从0起.
        /// </summary>
        private static readonly double[] nominalRatios = new double[]
        {
            1.0,
            1.030,
            1.060,
            1.090,
            1.120,
            1.150,
            1.180,
            1.220,
            1.250,
            1.280,
            1.320,
            1.360,
            1.400,
            1.450,
            1.500,
            1.550,
            1.600,
            1.650,
            1.700,
            1.750,
            1.800,
            1.850,
            1.900,
            1.950,
            2.0,
            2.06,
            2.120,
            2.180,
            2.240,
            2.30,
            2.360,
            2.430,
            2.500,
            2.580,
            2.650,
            2.720,
            2.80,
            2.9,
            3.0,
            3.070,
            3.150,
            3.250,
            3.350,
            3.45,
            3.55,
            3.65,
            3.75,
            3.87,
            4.0,
            4.12,
            4.25,
            4.37,
            4.50,
            4.62,
            4.75,
            4.87,
            5.0,
            5.150,
            5.30,
            5.45,
            5.60,
            5.800,
            6.0,
            6.150,
            6.30,
            6.50,
            6.70,
            6.90,
            7.1,
            7.3,
            7.5,
            7.75,
            8.0,
            8.25,
            8.50,
            8.75,
            9.0,
            9.25,
            9.50,
            9.75
        };

        /// <summary>
        /// 将频率值转为相对1000Hz的倍频程值.
        /// </summary>
        /// <param name="fre">频率值.</param>
        /// <returns>相对于1000Hz的倍频程值.</returns>
        public static double FrequencyToOctave(double fre)
        {
            // This returns log2(fre/1000), so 2000 Hz gives 1 and 500 Hz gives -1. Math.Log yields
            // -∞ for 0 Hz and NaN for negative input.
            return Math.Log(0.001 * fre, 2.0);
        }

        /// <summary>
        /// 将相对1000Hz的倍频程值转为频率值.
        /// </summary>
        /// <param name="dob">相对于1000Hz的倍频程值.</param>
        /// <returns>频率值.</returns>
        public static double OctaveToFrequency(double dob)
        {
            // This is the inverse of FrequencyToOctave: octave -2 gives 250 Hz.
            return 1000.0 * Math.Pow(2.0, dob);
        }

        /// <summary>
        /// 获得离散点的标称频率.
        /// </summary>
        /// <param name="j">离散点.</param>
        /// <param name="reference">1000Hz所对应的离散点.</param>
        /// <param name="divisions">每倍频程细分数目. 为1,3,6,12,24时使用标称频率表.</param>
        /// <returns>标称频率值.</returns>
        public static double IndexToFrequency(int j, int reference, int divisions)
        {
            // For these divisions, 24/divisions is a whole number of 1/24-octave steps, and the
            // code treats 80 such steps as one decade of the table. Any other division count uses
            // the exact power of two rounded to 0.1 Hz.
            if (divisions == 1 || divisions == 3 || divisions == 6 || divisions == 12 || divisions == 24)
            {
                int num = (j - reference) * (24 / divisions); //以1/24倍频程为单位的级数.
                int num2 = (num % 80 + 80) % 80; //十倍频程内的序号 >=0 && < 80. % 可以得到负值.
                // Example with divisions 3 and j - reference = -10: num = -80, num2 = 0, and
                // Math.Floor(-1.0) = -1, so the result is 1.0·1000·0.1 = 100 Hz.
                return OctaveScale.nominalRatios[num2] * 1000.0 * Math.Pow(10.0, Math.Floor(num / 80.0));
            }
            // Example with divisions 10 and j - reference = 5: 1000·2^0.5 rounds to 1414.2 Hz.
            return Math.Round(1000.0 * Math.Pow(2.0, (double)(j - reference) / divisions), 1);
        }

        /// <summary>
        /// 将频率值转为最近的标称频率.
        /// </summary>
        /// <param name="fre">频率值.</param>
        /// <param name="div">每倍频程细分数目.</param>
        /// <returns>标称频率值.</returns>
        public static double FrequencyToIndex(double fre, int div)
        {
            // This returns a nominal frequency, not an index, by rounding to the nearest step
            // counted from 1000 Hz (reference 0) regardless of any instance's base. For example,
            // 1100 Hz with div 3 gives round(3·0.1375) = 0, which is 1000 Hz.
            return OctaveScale.IndexToFrequency((int)Math.Round(div * Math.Log(fre / 1000.0, 2.0)), 0, div);
        }

        /// <summary>
        /// 私有的无参构造.
        /// </summary>
        private OctaveScale()
        {
        }

        /// <summary>
        /// 构造.
        /// </summary>
        /// <param name="fre">基频频率.</param>
        /// <param name="div">每倍频程细分数目.</param>
        public OctaveScale(double fre, int div)
        {
            this.baseFrequency = fre;
            this.baseOctave = FrequencyToOctave(this.baseFrequency);
            // bandsPerOctave has to be set before referenceBand is computed, because
            // FrequencyToBand scales by it. For example, base 31.25 Hz with 3 divisions gives
            // 3·log2(32) = 15.
            this.bandsPerOctave = div;
            // referenceBand is the band nearest 1000 Hz. It must be recomputed whenever the base frequency
            // or divisions change, as Deserialize does.
            this.referenceBand = this.FrequencyToBand(1000.0);
        }




        /// <summary>
        /// 将本对象复制到目标.
        /// </summary>
        /// <param name="target">复制目标.</param>
        public void CopyTo(OctaveScale target)
        {
            // The derived fields are copied as they are, so nothing is recomputed. Unlike Clone,
            // this writes into an existing object.
            target.baseFrequency = this.baseFrequency;
            target.baseOctave = this.baseOctave;
            target.bandsPerOctave = this.bandsPerOctave;
            target.referenceBand = this.referenceBand;
        }

        /// <summary>
        /// 复制本对象.
        /// </summary>
        /// <returns>返回复制出的本对象.</returns>
        public OctaveScale Clone()
        {
            // The constructor recomputes baseOctave and referenceBand, so only the two independent
            // fields are carried over.
            return new OctaveScale(this.baseFrequency, this.bandsPerOctave);
        }

        /// <summary>
        /// 比较两个对象.
        /// </summary>
        /// <param name="obj">比较对象.</param>
        /// <returns>如果相等则返回true, 否则返回false.</returns>
        public bool IsSameScale(OctaveScale obj)
        {
            // Base frequencies within 1e-6 Hz count as equal. The derived fields are not compared
            // because they follow from these two.
            if (Math.Abs(this.baseFrequency - obj.BaseFrequency) > 1E-06)
            {
                return false;
            }
            if (this.bandsPerOctave != obj.BandsPerOctave)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 根据离散点获得频率.
        /// </summary>
        /// <param name="dpi">离散点.</param>
        /// <returns>频率.</returns>
        public double BandFrequency(int dpi)
        {
            return this.OffsetToFrequency(dpi);
        }

        /// <summary>
        /// 根据离散点获得频率.
        /// </summary>
        /// <param name="dsi">离散点(也可为小数).</param>
        /// <returns>频率.</returns>
        public double OffsetToFrequency(double dsi)
        {
            // Fractional positions are allowed. For example, base 125 Hz with 3 per octave at
            // position 1.5 gives 125·2^0.5 ≈ 176.8 Hz.
            return this.baseFrequency * Math.Pow(2.0, dsi / this.bandsPerOctave);
        }

        /// <summary>
        /// 根据离散点获得频带下边界.
        /// </summary>
        /// <param name="dpi">离散点.</param>
        /// <returns>频率.</returns>
        public double LowerEdge(int dpi)
        {
            // Band edges lie half a step either side of the centre. For base 1000 Hz with 3 per
            // octave, band 0 spans about 890.9 Hz to 1122.5 Hz.
            return this.baseFrequency * Math.Pow(2.0, (dpi - 0.5) / this.bandsPerOctave);
        }

        /// <summary>
        /// 根据离散点获得频带上边界.
        /// </summary>
        /// <param name="dpi">离散点.</param>
        /// <returns>频率.</returns>
        public double UpperEdge(int dpi)
        {
            return this.baseFrequency * Math.Pow(2.0, (dpi + 0.5) / this.bandsPerOctave);
        }

        /// <summary>
        /// 根据频率,获得最近的离散点.
        /// </summary>
        /// <param name="fre">频率.</param>
        /// <returns>离散点.</returns>
        public int FrequencyToBand(double fre)
        {
            // Math.Round rounds midpoints to even by default, so a position of exactly 2.5 goes to
            // band 2. No range clamping happens here.
            return (int)Math.Round(this.FrequencyToFractionalBand(fre));
        }

        /// <summary>
        /// 根据倍频程值,获得最近的离散点.
        /// </summary>
        /// <param name="octave">相对1000Hz的倍频程值.</param>
        /// <returns>离散点.</returns>
        public int FrequencyToBandRounded(double octave)
        {
            // The input is an octave value relative to 1000 Hz, not a frequency.
            return (int)Math.Round(this.ToBandPosition(octave));
        }

        /// <summary>
        /// 根据频率,获得离散值(浮点).
        /// </summary>
        /// <param name="fre">频率.</param>
        /// <returns>离散点(浮点).</returns>
        public double FrequencyToFractionalBand(double fre)
        {
            return this.bandsPerOctave * Math.Log(fre / this.baseFrequency, 2.0);
        }

        /// <summary>
        /// 根据相对1000Hz的倍频程值,获得离散值(浮点).
        /// </summary>
        /// <param name="octave">相对1000Hz的倍频程值.</param>
        /// <returns>离散点(浮点).</returns>
        public double ToBandPosition(double octave)
        {
            // This gives the same position as FrequencyToFractionalBand for matching inputs,
            // because baseOctave equals log2(baseFrequency/1000).
            return this.bandsPerOctave * (octave - this.baseOctave);
        }

        /// <summary>
        /// 根据离散值,获得相对1000Hz的倍频程值.
        /// </summary>
        /// <param name="dpi">离散点(也可为小数).</param>
        /// <returns>相对1000Hz的倍频程值.</returns>
        public double PositionToOctave(double dpi)
        {
            return dpi / this.bandsPerOctave + this.baseOctave;
        }

        /// <summary>
        /// 将本刻度上的离散值换算为另一刻度上的离散值.
        /// </summary>
        /// <param name="pos">本刻度上的离散值.</param>
        /// <param name="target">目标刻度.</param>
        /// <returns>目标刻度上的离散值.</returns>
        public double RelativeFrequency(double pos, OctaveScale target)
        {
            // The conversion goes through the shared 1000 Hz octave axis. Position 3 at base 125
            // Hz with 3 per octave is octave -2, which is position -4 at base 1000 Hz with 2 per
            // octave.
            return target.ToBandPosition(this.PositionToOctave(pos));
        }

        /// <summary>
        /// 根据离散点获得标称频率.
        /// </summary>
        /// <param name="dpi">离散点.</param>
        /// <returns>标称频率.</returns>
        public double BandCenter(int dpi)
        {
            // Labels are keyed to referenceBand and come from the nominal table or from 0.1 Hz
            // rounding, so they can differ from the exact BandFrequency.
            return OctaveScale.IndexToFrequency(dpi, this.referenceBand, this.bandsPerOctave);
        }

        /// <summary>
        /// 获得频率最近的标称频率.
        /// </summary>
        /// <param name="fre">频率.</param>
        /// <returns>标称频率.</returns>
        public double SnapToBand(double fre)
        {
            // This snaps to this instance's own band grid, unlike the static FrequencyToIndex,
            // which counts steps from 1000 Hz.
            return this.BandCenter(this.FrequencyToBand(fre));
        }

        /// <summary>
        /// 将离散点的标称频率格式化为文字.
        /// </summary>
        /// <param name="dpi">离散点.</param>
        /// <param name="is_use_hz">true:附加单位Hz. false:不附加单位.</param>
        /// <returns>标称频率的文字.</returns>
        public string FormatBand(int dpi, bool is_use_hz)
        {
            // double.ToString uses the current culture, so the decimal separator in the text can
            // vary.
            string text = this.BandCenter(dpi).ToString();
            if (is_use_hz)
            {
                return text + " Hz";
            }
            return text;
        }

        /// <summary>
        /// 将离散点的标称频率格式化为文字, 可用k表示千.
        /// </summary>
        /// <param name="dpi">离散点.</param>
        /// <param name="is_use_hz">true:附加单位. false:不附加单位.</param>
        /// <param name="is_use_k">true:不小于1000时以k为单位. false:始终以Hz为单位.</param>
        /// <returns>标称频率的文字.</returns>
        public string FormatBandLabel(int dpi, bool is_use_hz, bool is_use_k)
        {
            double num = this.BandCenter(dpi);
            // Values of 1000 Hz and above are divided by 1000 and rounded to three decimals, so
            // 1250 becomes 1.25; lower values stay in Hz.
            if (num >= 1000.0 && is_use_k)
            {
                num = Math.Round(0.001 * num, 3);
                if (is_use_hz)
                {
                    return num.ToString() + " kHz";
                }
                return num.ToString() + "k";
            }
            if (is_use_hz)
            {
                return num.ToString() + " Hz";
            }
            return num.ToString();
        }

        /// <summary>
        /// 基频频率.
        /// </summary>
        public double BaseFrequency
        {
            get
            {
                return this.baseFrequency;
            }
        }

        /// <summary>
        /// 每倍频程细分数目.
        /// </summary>
        public int BandsPerOctave
        {
            get
            {
                return this.bandsPerOctave;
            }
        }

        /// <summary>
        /// 继承自<see cref="IDeserializer"/>的读方法.
        /// </summary>
        /// <param name="rd">读接口.</param>
        /// <returns>返回0表示成功.</returns>
        public int Deserialize(IDataReader rd)
        {
            // The fields are read in the order Serialize writes them, an int32 for divisions and
            // then a double for the base frequency. The derived fields are recomputed, and the
            // method always returns 0.
            this.bandsPerOctave = rd.ReadInt32();
            this.baseFrequency = rd.ReadDouble();
            this.baseOctave = FrequencyToOctave(this.baseFrequency);
            this.referenceBand = this.FrequencyToBand(1000.0);
            return 0;
        }

        /// <summary>
        /// 继承自<see cref="ISerializer"/>的写方法.
        /// </summary>
        /// <param name="wd">写接口.</param>
        public void Serialize(IDataWriter wd)
        {
            // SpectrumGrid appends its band count after these two values.
            wd.WriteInt32(this.bandsPerOctave);
            wd.WriteDouble(this.baseFrequency);
        }
    }
}
