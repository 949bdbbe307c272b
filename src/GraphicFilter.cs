/*
 * Holds a SplineCurve as a filter response and combines it with the curve produced by the base
 * class. CreateCurve brings the stored curve to the requested grid and subtracts it from the
 * source curve unless the filter is bypassed. IsPassing first asks the base class Classify, and
 * only when that is inconclusive does it treat the filter as passing when offset and every
 * magnitude and phase value are exactly zero. Serialize writes a length-prefixed block marked
 * version 1. Deserialize also accepts version 0 blocks, which hold a FrequencyResponse that is
 * converted into a SplineCurve.
 */
namespace Acoustics
{
    /// <summary>
    /// 以频率曲线描述增益与相位的滤波器.
    /// </summary>
    public class GraphicFilter : UnityFilterBase
    {
        /// <summary>
        /// This field is replaced outright by the Curve setter and by version 0 deserialization, so
        /// references handed out earlier may no longer be the filter's curve.
        /// </summary>
        private SplineCurve curve;

        /// <summary>
        /// 初始化实例.
        /// </summary>
        public GraphicFilter()
        {
            // The default grid uses the Medium resolution preset.
            this.Initialize(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
        }

        /// <summary>
        /// 初始化实例.
        /// </summary>
        /// <param name="grid">频率刻度.</param>
        public GraphicFilter(SpectrumGrid grid)
        {
            this.Initialize(grid);
        }

        /// <summary>
        /// 按频率刻度创建频率曲线.
        /// </summary>
        /// <param name="grid">频率刻度.</param>
        private void Initialize(SpectrumGrid grid)
        {
            this.curve = new SplineCurve(grid);
        }

        /// <summary>
        /// 复制实例.
        /// </summary>
        /// <returns>返回此件拷贝.</returns>
        public GraphicFilter Duplicate()
        {
            // Duplicate starts from a Medium-grid filter, copies the base state, and then replaces
            // the curve with a clone, so the copy keeps this filter's grid rather than the default
            // one.
            GraphicFilter filter = new GraphicFilter();
            this.CopyStateTo(filter);
            filter.Curve = this.curve.Clone();
            return filter;
        }

        /// <summary>
        /// 离散的频率采样点.
        /// </summary>
        public SplineCurve Curve
        {
            get
            {
                return this.curve;
            }
            set
            {
                this.curve = value;
            }
        }

        /// <summary>
        /// 滤波器类型.
        /// </summary>
        public override FilterKind Kind
        {
            get
            {
                return FilterKind.ThirdOctaveSpectrum;
            }
        }

        /// <summary>
        /// 获取处理后的频率曲线.
        /// </summary>
        /// <param name="grid">频率刻度.</param>
        /// <returns>返回处理后的频率曲线.</returns>
        public override SplineCurve CreateCurve(SpectrumGrid grid)
        {
            // When Bypassed is set, the source curve is returned without this filter's curve
            // subtracted.
            SplineCurve result = this.CreateCurveFromSource(grid);
            if (base.Bypassed)
            {
                return result;
            }
            SplineCurve own = this.curve.CreateFrom(grid);
            // The filter's curve is brought to the caller's grid through CreateFrom and then
            // subtracted from the source result.
            result.Subtract(own);
            return result;
        }

        /// <summary>
        /// 判断本滤波器是否不起作用.
        /// </summary>
        /// <param name="check">传给基类判断的参数.</param>
        /// <returns>不起作用返回true, 起作用返回false.</returns>
        public override bool IsPassing(bool check)
        {
            // Classify settles the cases the base class can decide, and any third state falls
            // through to inspecting the curve data.
            UnityFilterBase.IsUnityFilterBaseReturn state = this.Classify(check);
            if (state == UnityFilterBase.IsUnityFilterBaseReturn.Accepted)
            {
                return true;
            }
            if (state == UnityFilterBase.IsUnityFilterBaseReturn.Rejected)
            {
                return false;
            }
            SpectrumGrid grid;
            double[] magnitude;
            double[] phase;
            double offset;
            this.curve.ExportData(out grid, out magnitude, out phase, out offset);
            // The comparisons are exact, so any nonzero offset, magnitude or phase, however small,
            // makes the filter count as active.
            if (offset != 0.0)
            {
                return false;
            }
            for (int i = 0; i < magnitude.Length; i++)
            {
                if (magnitude[i] != 0.0)
                {
                    return false;
                }
                if (phase[i] != 0.0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 继承自<see cref="IDeserializer"/>的读方法.
        /// </summary>
        /// <param name="reader">读接口.</param>
        /// <returns>返回0表示成功. 否则表示意外的接口返回值.</returns>
        public override int Deserialize(IDataReader reader)
        {
            // The block layout is an int32 length, an int16 version, an int16 flag, the base
            // fields, and then the curve data. Successful exits seek to start + length, so any
            // bytes left in the block after the curve are skipped.
            long start = reader.GetPosition();
            int length = reader.ReadInt32();
            if (length <= 0)
            {
                return -1;
            }
            short version = reader.ReadInt16();
            if (version < 0 || version > 1)
            {
                return -1;
            }
            short flag = reader.ReadInt16();
            // A negative flag skips the whole block and reports success, leaving the filter's
            // state unchanged.
            if (flag < 0)
            {
                reader.SetPosition(start + length);
                return 0;
            }
            if (this.ReadFields(reader) != 0)
            {
                return -1;
            }
            // Version 0 data is read into a temporary Medium-grid FrequencyResponse and converted
            // afterward, so a failed read leaves this.curve untouched.
            if (version == 0)
            {
                FrequencyResponse response = new FrequencyResponse(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
                if (response.Deserialize(reader) != 0)
                {
                    reader.SetPosition(start + length);
                    return -1;
                }
                this.curve = new SplineCurve(response);
            }
            else if (this.curve.Deserialize(reader) != 0)
            {
                reader.SetPosition(start + length);
                return -1;
            }
            reader.SetPosition(start + length);
            return 0;
        }

        /// <summary>
        /// 继承自<see cref="ISerializer"/>的写方法.
        /// </summary>
        /// <param name="writer">写接口.</param>
        public override void Serialize(IDataWriter writer)
        {
            // The placeholder stands for the int32 length that Deserialize reads first, and
            // BackPatch must come after every write. The two int16 values are the version (1) and
            // the flag (1 here, 0 in ParametricFilter). Both are non-negative, so Deserialize
            // reads the full block back.
            OffsetMarker marker = new OffsetMarker(writer);
            marker.WritePlaceholder();
            writer.WriteInt16(1);
            writer.WriteInt16(1);
            this.WriteFields(writer);
            this.curve.Serialize(writer);
            marker.BackPatch();
        }

        /// <summary>
        /// 继承自<see cref="IValueSource"/>的返回当前实例的拷贝.
        /// </summary>
        /// <returns>返回当前实例的拷贝.</returns>
        public override object GetValue()
        {
            // A new filter from Duplicate is returned, never this instance.
            return this.Duplicate();
        }
    }
}
