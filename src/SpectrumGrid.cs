/*
 * Extends OctaveScale with a band count, giving bands 0 to bandCount-1 that start at the base
 * frequency. Index lookups clamp into that range. GetCurve and GetExtendedCurve return band
 * centres and band edges, and each caches its result in a static list keyed by base frequency,
 * divisions and count so that later grids of the same shape reuse the values. Serialization writes
 * the scale fields first and then the band count, and Deserialize reads them in the same order.
 */
using System;
using System.Collections.Generic;

namespace Acoustics
{
    /// <summary>
    /// 带有离散频带数目的对数频率刻度.
    /// </summary>
    public class SpectrumGrid : OctaveScale, IDeserializer, ISerializer
    {
        private int bandCount;

        /// <summary>
        /// 构造离散频带刻度.
        /// </summary>
        /// <param name="fre">基频频率.</param>
        /// <param name="div">每倍频程细分数目.</param>
        /// <param name="size">离散频带数目.</param>
        public SpectrumGrid(double fre, int div, int size)
            :base(fre, div)
        {
            bandCount = size;
        }

        /// <summary>
        /// 将本实例复制到目标.
        /// </summary>
        /// <param name="target">复制目标.</param>
        public void CopyTo(SpectrumGrid target)
        {
            // The cast selects the OctaveScale overload for the scale fields; without it, the call
            // would resolve to this method and recurse.
            this.CopyTo((OctaveScale)target);
            target.bandCount = this.bandCount;
        }

        /// <summary>
        /// 复制实例.
        /// </summary>
        /// <returns>复制产生的实例.</returns>
        public new SpectrumGrid Clone()
        {
            // new hides OctaveScale.Clone rather than overriding it, so calling Clone through an
            // OctaveScale reference returns a plain OctaveScale without the band count.
            return new SpectrumGrid(this.BaseFrequency, this.BandsPerOctave, this.bandCount);
        }

        /// <summary>
        /// 比较刻度与离散点数目是否相同.
        /// </summary>
        /// <param name="obj">比较对象.</param>
        /// <returns>相同则返回true, 否则返回false.</returns>
        public bool HasSameShape(SpectrumGrid obj)
        {
            // Base frequency may differ by up to 1e-6 Hz through IsSameScale, but the band count
            // must match exactly.
            if (!this.IsSameScale(obj))
            {
                return false;
            }
            if (this.bandCount != obj.BandCount)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 离散点总数.
        /// </summary>
        public int BandCount
        {
            get
            {
                return this.bandCount;
            }
        }

        /// <summary>
        /// 根据频率, 获得离散点序号.
        /// </summary>
        /// <param name="fre">频率.</param>
        /// <returns>离散点序号.返回值域: 0到离散点总数减1.</returns>
        public int IndexOfFrequency(double fre)
        {
            // The nearest band is clamped into range. For example, base 100 Hz with 3 per octave
            // and 10 bands maps 5000 Hz to 3·log2(50) ≈ 16.9, which rounds to 17 and is clamped to
            // 9.
            return MathUtil.ClampInt(this.FrequencyToBand(fre), 0, this.bandCount - 1);
        }

        /// <summary>
        /// 根据倍频程值, 获得离散点序号.
        /// </summary>
        /// <param name="octave">相对1000Hz的倍频程值.</param>
        /// <returns>离散点序号.返回值域: 0到离散点总数减1.</returns>
        public int ClampedIndex(double octave)
        {
            // This clamps like IndexOfFrequency, but its input is an octave value relative to 1000
            // Hz.
            int num = this.FrequencyToBandRounded(octave);
            if (num < 0)
            {
                num = 0;
            }
            else if (num > this.bandCount - 1)
            {
                num = this.bandCount - 1;
            }
            return num;
        }

        /// <summary>
        /// 获取全部离散点的频率, 数组下标0至离散点总数减1.
        /// </summary>
        /// <returns>返回全部离散点的频率.</returns>
        public double[] GetCurve()
        {
            double[] array = new double[this.bandCount];
            // The cache match compares base frequency exactly, unlike IsSameScale's tolerance, so
            // nearly equal grids get separate entries.
            for (int i = 0; i < SpectrumGrid.frequencyCache.Count; i++)
            {
                if (SpectrumGrid.frequencyCache[i].BandCount == this.bandCount
                    && SpectrumGrid.frequencyCache[i].BaseFrequency == this.BaseFrequency
                    && SpectrumGrid.frequencyCache[i].BandsPerOctave == this.BandsPerOctave)
                {
                    // A copy is returned, so a caller can modify the array without changing the
                    // cached values.
                    SpectrumGrid.frequencyCache[i].Values.CopyTo(array, 0);
                    return array;
                }
            }
            for (int j = 0; j < this.bandCount; j++)
            {
                array[j] = this.BandFrequency(j);
            }
            SpectrumGrid.BandGain gain = default(SpectrumGrid.BandGain);
            gain.BandCount = this.bandCount;
            gain.BaseFrequency = this.BaseFrequency;
            gain.BandsPerOctave = this.BandsPerOctave;
            gain.Values = new double[array.Length];
            // The cache stores its own copy, so the returned array and the cached entry never
            // share storage.
            array.CopyTo(gain.Values, 0);
            SpectrumGrid.frequencyCache.Add(gain);
            return array;
        }

        /// <summary>
        /// 获取全部离散点的频带边界, 数组下标0至离散点总数.
        /// </summary>
        /// <returns>返回全部频带边界频率.</returns>
        public double[] GetExtendedCurve()
        {
            // There are bandCount + 1 values: each band's lower edge plus the last band's upper
            // edge, so 10 bands give 11 values.
            double[] array = new double[this.bandCount + 1];
            for (int i = 0; i < SpectrumGrid.edgeCache.Count; i++)
            {
                if (SpectrumGrid.edgeCache[i].BandCount == this.bandCount
                    && SpectrumGrid.edgeCache[i].BaseFrequency == this.BaseFrequency
                    && SpectrumGrid.edgeCache[i].BandsPerOctave == this.BandsPerOctave)
                {
                    SpectrumGrid.edgeCache[i].Values.CopyTo(array, 0);
                    return array;
                }
            }
            for (int j = 0; j < this.bandCount; j++)
            {
                array[j] = this.LowerEdge(j);
            }
            // With bandCount 0 this passes -1 to UpperEdge, which equals LowerEdge(0), so that
            // becomes the only value.
            array[this.bandCount] = this.UpperEdge(this.bandCount - 1);
            SpectrumGrid.BandGain gain = default(SpectrumGrid.BandGain);
            gain.BandCount = this.bandCount;
            gain.BaseFrequency = this.BaseFrequency;
            gain.BandsPerOctave = this.BandsPerOctave;
            gain.Values = new double[array.Length];
            array.CopyTo(gain.Values, 0);
            SpectrumGrid.edgeCache.Add(gain);
            return array;
        }

        /// <summary>
        /// 继承自<see cref="IDeserializer"/>的读方法.
        /// </summary>
        /// <param name="rd">源数据.</param>
        /// <returns>返回0表示成功.</returns>
        public new int Deserialize(IDataReader rd)
        {
            // The base result is not checked, and the base Deserialize shown always returns 0. The
            // band count is read after the scale fields.
            base.Deserialize(rd);
            bandCount = rd.ReadInt32();
            return 0;
        }

        /// <summary>
        /// 继承自<see cref="ISerializer"/>的写方法.
        /// </summary>
        /// <param name="wd">写对象.</param>
        public new void Serialize(IDataWriter wd)
        {
            // Because SpectrumGrid re-lists ISerializer, interface calls reach this method, while
            // a call through an OctaveScale-typed variable runs only the base Serialize and omits
            // the band count.
            base.Serialize(wd);
            wd.WriteInt32(this.bandCount);
        }

        /// <summary>
        /// This list is shared by every SpectrumGrid. The code here only appends to it, one entry
        /// per distinct base frequency, divisions and count, and searches it linearly.
        /// </summary>
        private static List<SpectrumGrid.BandGain> frequencyCache = new List<SpectrumGrid.BandGain>();

        /// <summary>
        /// It uses the same scheme as frequencyCache but holds band-edge arrays of length count +
        /// 1.
        /// </summary>
        private static List<SpectrumGrid.BandGain> edgeCache = new List<SpectrumGrid.BandGain>();


        /// <summary>
        /// 缓存已计算的频率数组, 减少重复计算.
        /// </summary>
        private struct BandGain
        {
            /// <summary>
            /// 基频频率.
            /// </summary>
            public double BaseFrequency;

            /// <summary>
            /// 每倍频程细分数目.
            /// </summary>
            public int BandsPerOctave;

            /// <summary>
            /// 离散点数目.
            /// </summary>
            public int BandCount;

            /// <summary>
            /// 缓存的频率数组.
            /// </summary>
            public double[] Values;
        }
    }
}
