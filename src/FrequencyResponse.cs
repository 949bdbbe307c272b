/*
 * Holds a frequency response as per-band levels and phases stored as 16-bit integers on a
 * SpectrumGrid, with a delay kept apart from the phase. Values enter through Load, SetRaw,
 * ApplyDelay or Deserialize and leave through Export, the per-frequency getters or Serialize. Most
 * whole-curve operations (Connect, UnwrapPhases, Resample, GetTotalPowerDb) go through Export to
 * doubles, work on those, and store back with Load. Levels are kept in hundredths of a dB and
 * phases in thousandths of a radian. Min and max values are cached and recomputed lazily, so Load,
 * SetRaw, ApplyDelay, OffsetMagnitudes and a successful Deserialize set extremesDirty.
 */
namespace Acoustics
{
    public class FrequencyResponse : IModeProvider, IDeserializer, ISerializer
    {
        private SpectrumGrid grid;
        /// <summary>
        /// Band levels in hundredths of a dB, one per grid band; Load clamps levels to ±200 dB so
        /// they fit a short as ±20000.
        /// </summary>
        private short[] magnitudes;
        /// <summary>
        /// Band phases in thousandths of a radian, e.g. π is stored as 3142.
        /// </summary>
        private short[] phases;
        /// <summary>
        /// Delay held apart from the phase array; ApplyDelay fits it from the linear part of the
        /// phase, and Connect combines it separately from the band values.
        /// </summary>
        private double delay;

        /// <summary>
        /// Cached extremes of the stored integers, valid only while extremesDirty is false.
        /// </summary>
        private short minMagnitude, maxMagnitude, minPhase, maxPhase;
        /// <summary>
        /// Starts true so the first extreme query scans the arrays.
        /// </summary>
        private bool extremesDirty = true;
        /// <summary>
        /// Leaves every field unset; Clone uses it and fills it through SetRaw at once.
        /// </summary>
        private FrequencyResponse()
        { }
        public FrequencyResponse(SpectrumGrid frequencies)
        {
            Initialize(frequencies);
        }

        /// <summary>
        /// Starts the response on the given grid with all levels 0 dB, all phases 0 and no delay.
        /// </summary>
        private void Initialize(SpectrumGrid frequencies)
        {
            int count = frequencies.BandCount;
            short[] levels = new short[count];
            short[] angles = new short[count];
            SetRaw(frequencies, levels, angles, 0);
        }
        /// <summary>
        /// Returns the grid object itself, not a copy.
        /// </summary>
        public SpectrumGrid Frequencies
        {
            get
            {
                return grid;
            }
        }
        public ChannelRole Mode
        {
            get { return ChannelRole.Secondary; }
        }
        /// <summary>
        /// Returns a cloned grid and newly allocated double arrays scaled back to dB and radians,
        /// so callers may change them without touching this object. E.g. a stored magnitude 346
        /// comes out as 3.46 dB, a stored phase -1571 as -1.571 rad.
        /// </summary>
        public void Export(out SpectrumGrid frequencies, out double[] levels, out double[] angles, out double shift)
        {
            SpectrumGrid copy = grid.Clone();
            double[] levelValues = new double[magnitudes.Length];
            double[] angleValues = new double[phases.Length];
            TransformFacade.ConvertFromShorts(magnitudes, levelValues);
            TransformFacade.ApplyGain(0.01, levelValues);
            levels = levelValues;
            angles = angleValues;
            TransformFacade.ConvertFromShorts(phases, angleValues);
            TransformFacade.ApplyGain(0.001, angleValues);
            frequencies = copy;
            shift = delay;
        }
        /// <summary>
        /// Stores the grid reference as given and quantizes the arrays: levels are clamped to ±200
        /// dB and rounded to hundredths, phases outside ±π go through MathUtil.WrapAngle and are
        /// rounded to thousandths. The loop runs over levels.Length, so angles needs at least that
        /// many entries. E.g. 250 dB is stored as 20000 and 3.456 dB as 346.
        /// </summary>
        public void Load(SpectrumGrid frequencies, double[] levels, double[] angles, double shift)
        {
            grid = frequencies;
            short[] levelValues = new short[levels.Length];
            short[] angleValues = new short[angles.Length];
            magnitudes = levelValues;
            phases = angleValues;
            for (int i = 0; i < magnitudes.Length; i++)
            {
                double level = levels[i] < -200 ? -200 : levels[i];
                if (level > 200)
                    level = 200;
                magnitudes[i] = (short)System.Math.Round(100 * level);
                double angle = angles[i];
                if (angle > System.Math.PI || angle < -System.Math.PI)
                    angle = MathUtil.WrapAngle(angles[i], System.Math.PI);
                phases[i] = (short)System.Math.Round(1000 * angle);
            }
            delay = shift;
            extremesDirty = true;
        }

        /// <summary>
        /// Selects how Connect combines two responses.
        /// </summary>
        private enum ConnectMode
        {
            Cascade, Parallel, Series
        }
        /// <summary>
        /// Takes the given grid and arrays as they are, with no copy or range check; callers pass
        /// arrays already in the stored integer units.
        /// </summary>
        private void SetRaw(SpectrumGrid frequencies, short[] levels, short[] angles, double shift)
        {
            grid = frequencies;
            magnitudes = levels;
            phases = angles;
            delay = shift;
            extremesDirty = true;
        }
        /// <summary>
        /// Fits y = intercept + slope·x by least squares, weighting each point by 1/sigma² when
        /// weighted is nonzero and equally otherwise. The slope uses x centred on its weighted
        /// mean, so sumSq is a sum of squared deviations; all x equal gives sumSq 0 and a
        /// non-finite slope.
        /// </summary>
        private void LinearFit(double[] x, double[] y, int count, double[] sigma, int weighted,
            out double intercept, out double slope, out double interceptError, out double slopeError, out double chiSquare, out double quality)
        {
            double sumX = 0, sumY = 0, term = 0, meanX;
            double sumSq = 0, weightSum = 0;
            int i;
            slope = 0;
            if (weighted != 0)
                for (i = 0; i < count; i++)
                {
                    term = 1.0f / (sigma[i] * sigma[i]);
                    weightSum += term;
                    sumX += x[i] * term;
                    sumY += y[i] * term;
                }
            else
            {
                for (i = 0; i < count; i++)
                {
                    sumX += x[i];
                    sumY += y[i];
                }
                // Unweighted, each point weighs 1, so the weight total is the point count.
                weightSum = count;
            }
            meanX = sumX / weightSum;
            if (weighted != 0)
                for (i = 0; i < count; i++)
                {
                    term = (x[i] - meanX) / sigma[i];
                    sumSq += (term) * (term);
                    slope += (term) * y[i] / sigma[i];
                }
            else
                for (i = 0; i < count; i++)
                {
                    term = (x[i] - meanX);
                    sumSq += (term) * (term);
                    slope += (x[i] - meanX) * y[i];
                }
            slope /= sumSq;
            /*  The regression coefficient b has an estimated standard error given by
                sb = sqrt[ (1/(n-2)) * sum(ei*ei)/sum(Xi-MeanX)^2],
                where ei are the residuals  (Y-intercept-b*X) and the Xi-MeanX are the differences 
                between the X values and their mean         */

            intercept = (sumY - sumX * slope) / weightSum;
            interceptError = System.Math.Sqrt((1 + sumX * sumX / (weightSum * sumSq)) / weightSum);
            // These errors take sigma as the true point error; the unweighted branch rescales them
            // below by the residual spread.
            slopeError = System.Math.Sqrt(1 / sumSq);
            chiSquare = 0;
            quality = 1;
            if (weighted == 0)
            {
                for (i = 0; i < count; i++)
                {
                    chiSquare += (y[i] - intercept - slope * x[i]) * (y[i] - intercept - slope * x[i]);
                }
                // Residual standard deviation with n-2 degrees of freedom for the two fitted
                // parameters, so this branch needs count greater than 2.
                double deviation = System.Math.Sqrt(chiSquare / (count - 2));
                interceptError *= deviation;
                slopeError *= deviation;
            }
            else
            {
                for (i = 0; i < count; i++)
                {
                    chiSquare += (y[i] - intercept - slope * x[i]) / sigma[i] * ((y[i] - intercept - slope * x[i]) / sigma[i]);
                }

                if (count > 2)
                    quality = 0;
            }
        }
        /// <summary>
        /// Fits a straight line to the unwrapped phase against bin index and turns its slope into a
        /// delay. Each bin's sigma is 1/amplitude clamped to [1e-9, 1e9], so strong bins dominate
        /// and a zero bin gets sigma 1e9 instead of infinity. The slope is in radians per bin;
        /// dividing by 2π·step gives time, and the sign flips because a delay τ shows as phase
        /// -2π·f·τ. E.g. slope -0.02π with step 10 gives 0.001.
        /// </summary>
        private double EstimateDelay(double[] amplitudes, double[] angles, double step)
        {
            double[] indices = new double[angles.Length];
            double[] sigma = new double[angles.Length];
            for (int i = 0; i < angles.Length; i++)
            {
                sigma[i] = MathUtil.Clamp(1.0 / amplitudes[i], 1e-9, 1e9);
                indices[i] = i;
            }
            LinearFit(indices, angles, angles.Length, sigma, 1, out double intercept, out double slope, out double interceptError, out double slopeError, out double chiSquare, out double quality);
            double shift = slope / (2 * System.Math.PI * step);
            return -shift;
        }

        /// <summary>
        /// Calculate band levels and phases from a linear spectrum, taking its linear phase as delay.
        /// </summary>
        /// <param name="amplitudes">Amplitude in natural values (not dB).</param>
        /// <param name="angles">Phase of function.</param>
        /// <param name="step">Frequency step of the spectrum.</param>
        public void ApplyDelay(double[] amplitudes, double[] angles, double step)
        {
            // The result always lands on the Fine logarithmic grid; Initialize replaces the old
            // grid and arrays, so earlier content is lost.
            SpectrumGrid target = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
            Initialize(target);
            // Unwrapping first makes the phase continuous so the linear fit sees the full slope.
            SignalMath2.UnwrapPhase(angles);
            // Squares the caller's amplitude array in place, so both the fit weights and the band
            // integrals below work on powers.
            SignalMath2.Square(amplitudes, 0, amplitudes.Length);
            double shift = EstimateDelay(amplitudes, angles, step);
            SpectrumGrid bands = target;
            // Removes the fitted linear phase: adding 2π·f·τ with f = i·step cancels the -2π·f·τ
            // term, leaving the residual phase while τ is kept in delay.
            for (int i = 0; i < angles.Length; i++)
            {
                angles[i] = MathUtil.WrapAngle(angles[i], System.Math.PI);
                angles[i] = MathUtil.WrapAngle(angles[i] + i * step * 2 * System.Math.PI * shift, System.Math.PI);
            }
            delay = shift;
            // Unwrap again so the band integrals average a continuous phase rather than one that
            // jumps at ±π.
            SignalMath2.UnwrapPhase(angles);
            double low = 0, high = 0, power = 0, angle = 0;
            int ipt = 0;
            bool err = false;
            // bands and target are the same grid and ipt follows i, so each Fine-grid band gets
            // exactly one stored value.
            for (int i = 0; i < target.BandCount; i++)
            {
                // Once Integrate reports an error, later bands skip integrating and repeat the
                // last power and angle.
                if (!err)
                {
                    low = bands.LowerEdge(ipt);
                    high = bands.UpperEdge(ipt);
                    power = SignalMath2.Integrate(amplitudes, step, low, high, SignalMath2.IntegrationMode.Normalized, out err);
                    angle = SignalMath2.Integrate(angles, step, low, high, SignalMath2.IntegrationMode.Normalized, out err);
                }
                // Power becomes hundredths of a dB: 1000·log10(p) equals 100·(10·log10 p). Powers
                // outside 1e-20..1e20 are pinned to ±20000, the ±200 dB range Load also keeps.
                // E.g. p = 100 stores 2000, read back as 20 dB.
                if (power < 1e-20)
                    magnitudes[ipt] = -20000;
                else
                if (power > 1e20)
                    magnitudes[ipt] = 20000;
                else
                    magnitudes[ipt] = (short)System.Math.Round(1000 * System.Math.Log10(power));
                phases[ipt] = (short)System.Math.Round(1000 * MathUtil.WrapAngle(angle, System.Math.PI));
                ipt++;
            }
            extremesDirty = true;
        }
        /// <summary>
        /// Rescans only when a change has marked the cache dirty; seeds from index 0, so it needs
        /// at least one band, and phases at least as long as magnitudes.
        /// </summary>
        private void UpdateExtremes()
        {
            if (!extremesDirty)
                return;
            maxMagnitude = minMagnitude = magnitudes[0];
            maxPhase = minPhase = phases[0];
            for (int i = 1; i < magnitudes.Length; i++)
            {
                if (magnitudes[i] > maxMagnitude)
                    maxMagnitude = magnitudes[i];
                if (magnitudes[i] < minMagnitude)
                    minMagnitude = magnitudes[i];
                if (phases[i] > maxPhase)
                    maxPhase = phases[i];
                if (phases[i] < minPhase)
                    minPhase = phases[i];
            }
            extremesDirty = false;
        }
        /// <summary>
        /// Deep copy: grid and both arrays are cloned, so copy and original can change
        /// independently.
        /// </summary>
        public FrequencyResponse Clone()
        {
            FrequencyResponse copy = new FrequencyResponse();
            copy.SetRaw(grid.Clone(), (short[])magnitudes.Clone(), (short[])phases.Clone(), delay);
            return copy;
        }
        public double Delay
        {
            get
            {
                return delay;
            }
        }
        /// <summary>
        /// Picks the band with grid.ClampedIndex and scales the stored integers back to dB and
        /// radians, with no interpolation between bands.
        /// </summary>
        public void GetValues(double frequency, out double level, out double angle)
        {
            int index = grid.ClampedIndex(frequency);
            level = 0.01 * magnitudes[index];
            angle = 0.001 * phases[index];
        }
        public double GetMagnitude(double frequency)
        {
            int index = grid.ClampedIndex(frequency);
            return 0.01 * magnitudes[index];
        }
        /// <summary>
        /// Reads the lazy cache, which rescans only after a change.
        /// </summary>
        public double GetMaxMagnitude()
        {
            UpdateExtremes();
            return 0.01 * maxMagnitude;
        }
        public double GetMinMagnitude()
        {
            UpdateExtremes();
            return 0.01 * minMagnitude;
        }
        /// <summary>
        /// Adds the offset, rounded to hundredths of a dB, to every stored level; e.g. 1.234 dB
        /// adds 123 to each entry.
        /// </summary>
        public void OffsetMagnitudes(double offset)
        {
            short step = (short)System.Math.Round(100 * offset);
            for (int i = 0; i < magnitudes.Length; i++)
            {
                magnitudes[i] += step;
            }
            extremesDirty = true;
        }
        public double GetPhase(double frequency)
        {
            int index = grid.ClampedIndex(frequency);
            return 0.001 * phases[index];
        }
        public double GetMaxPhase()
        {
            UpdateExtremes();
            return 0.001 * maxPhase;
        }
        public double GetMinPhase()
        {
            UpdateExtremes();
            return 0.001 * minPhase;
        }
        /// <summary>
        /// Changes only the delay; levels and phases stay as they are.
        /// </summary>
        public void AddOffset(double offset)
        {
            delay += offset;
            extremesDirty = true;
        }

        /// <summary>
        /// Adds π to every phase and passes it through MathUtil.WrapAngle, via an Export/Load round
        /// trip that also requantizes levels and phases.
        /// </summary>
        public void UnwrapPhases()
        {
            SpectrumGrid frequencies;//frequency grid
            double shift;//delay
            double[] levels, angles;
            Export(out frequencies, out levels, out angles, out shift);
            for (int i = 0; i < frequencies.BandCount; i++)
            {
                angles[i] = MathUtil.WrapAngle(angles[i] + System.Math.PI, System.Math.PI);
            }
            Load(frequencies, levels, angles, shift);
        }
        /// <summary>
        /// Combines other into this response on this object's grid. If the grid shapes differ,
        /// other is first resampled onto a clone of this grid so both arrays line up band by band;
        /// the result is written back with Load.
        /// </summary>
        private void Connect(FrequencyResponse other, ConnectMode mode)
        {
            SpectrumGrid frequencies;
            double shift;
            double[] angles, levels;
            double otherShift;
            double[] otherLevels, otherAngles;
            Export(out frequencies, out levels, out angles, out shift);
            if (!grid.HasSameShape(other.Frequencies))
            {
                FrequencyResponse resampled = other.Resample(grid.Clone());
                other = resampled;
            }
            other.Export(out frequencies, out otherLevels, out otherAngles, out otherShift);
            switch (mode)
            {
                // Cascade works on linear values: each phase array is adjusted through Subtract by
                // 2π times its own lag beyond the shared delay times the grid curve, levels go
                // from dB to amplitude as exp(L·ln10/20) = 10^(L/20), AddPolar combines the pairs,
                // and log times 20/ln10 returns dB. The smaller delay is kept as the shared one;
                // e.g. delays 2 and 5 give common 2, otherLag 3, ownLag 0.
                case ConnectMode.Cascade:
                    double common = 0, ownLag = 0, otherLag = 0;
                    if (shift < otherShift)
                    {
                        common = shift;
                        otherLag = otherShift - shift;
                    }
                    else
                    {
                        common = otherShift;
                        ownLag = shift - otherShift;
                    }
                    double[] ownCurve = grid.GetCurve();
                    double[] otherCurve = new double[ownCurve.Length];
                    ownCurve.CopyTo(otherCurve, 0);
                    TransformFacade.ApplyGain(2 * System.Math.PI * ownLag, ownCurve);
                    TransformFacade.Subtract(ownCurve, angles);
                    TransformFacade.ApplyGain(2 * System.Math.PI * otherLag, otherCurve);
                    TransformFacade.Subtract(otherCurve, otherAngles);
                    TransformFacade.ApplyGain(0.05 * System.Math.Log(10.0), levels);
                    TransformFacade.Exp(levels);
                    TransformFacade.ApplyGain(0.05 * System.Math.Log(10.0), otherLevels);
                    TransformFacade.Exp(otherLevels);
                    TransformFacade.AddPolar(otherLevels, otherAngles, levels, angles);
                    TransformFacade.Log(levels);
                    TransformFacade.ApplyGain(20 / System.Math.Log(10.0), levels);
                    shift = common;
                    break;
                // Adds levels in dB, phases and delays, which in linear terms multiplies the
                // magnitudes.
                case ConnectMode.Parallel:
                    TransformFacade.Add(otherLevels, levels);
                    TransformFacade.Add(otherAngles, angles);
                    shift += otherShift;
                    break;
                // Subtract counterpart of the Parallel branch, with other's delay taken off this
                // one's.
                case ConnectMode.Series:
                    TransformFacade.Subtract(otherLevels, levels);
                    TransformFacade.Subtract(otherAngles, angles);
                    shift -= otherShift;
                    break;
            }
            Load(grid, levels, angles, shift);
        }
        public void Cascade(FrequencyResponse other)
        {
            Connect(other, ConnectMode.Cascade);
        }
        public void Parallel(FrequencyResponse other)
        {
            Connect(other, ConnectMode.Parallel);
        }
        public void Series(FrequencyResponse other)
        {
            Connect(other, ConnectMode.Series);
        }
        /// <summary>
        /// Returns a clone when the shapes match. Otherwise levels are interpolated by a cubic
        /// spline over octave positions, with limits -200 and 200, and sampled uniformly from the
        /// target's first octave position in steps of one target band. Phases take the nearest
        /// source band via RelativeFrequency, rounded and clamped into the array.
        /// </summary>
        public FrequencyResponse Resample(SpectrumGrid target)
        {
            if (target.HasSameShape(grid))
                return Clone();
            FrequencyResponse result = new FrequencyResponse(target.Clone());
            double[] levels, angles;
            double shift;
            SpectrumGrid source;
            Export(out source, out levels, out angles, out shift);
            double[] octaves = new double[source.BandCount];
            for (int k = 0; k < source.BandCount; k++)
            {
                octaves[k] = source.PositionToOctave(k);
            }
            double startSlope, endSlope;
            // Level difference per band times bands per octave gives dB per octave, matching the
            // spline's octave axis, so at least two source bands are needed. E.g. levels 0 and 0.5
            // at 6 bands per octave give 3 dB per octave.
            startSlope = (levels[1] - levels[0]) * grid.BandsPerOctave;
            endSlope = (levels[source.BandCount - 1] - levels[source.BandCount - 2]) * grid.BandsPerOctave;
            CubicSpline spline;
            double[] resampledLevels = new double[target.BandCount];
            spline = new CubicSpline(source.BandCount, ref octaves, ref levels, startSlope, endSlope, -200, 200);
            spline.SampleUniform(ref resampledLevels, target.PositionToOctave(0), target.PositionToOctave(1) - target.PositionToOctave(0), target.BandCount);
            double[] resampledAngles = new double[target.BandCount];
            for (int k = 0; k < target.BandCount; k++)
            {
                int m = (int)System.Math.Round(target.RelativeFrequency(k, grid));
                if (m < 0)
                    m = 0;
                if (m > angles.Length - 1)
                    m = angles.Length - 1;
                resampledAngles[k] = angles[m];
            }
            result.Load(target, resampledLevels, resampledAngles, shift);
            return result;
        }
        /// <summary>
        /// Builds a Medium-grid response with zero levels and random phases in [-π, π) and
        /// resamples it to the Fine grid; the result is not checked or returned.
        /// </summary>
        public static void RandomTest()
        {
            SpectrumGrid source = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium);
            SpectrumGrid target = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Fine);
            FrequencyResponse response = new FrequencyResponse(source);
            FrequencyResponse resampled = new FrequencyResponse(target);
            System.Random random = new System.Random();
            double[] levels = new double[source.BandCount];
            double[] angles = new double[source.BandCount];
            int h = 0;
            while (h < source.BandCount)
            {
                angles[h] = (random.NextDouble() * System.Math.PI * 2 - System.Math.PI);
                h++;
            }
            response.Load(source, levels, angles, 0);
            resampled = response.Resample(target);
        }

        /// <summary>
        /// Averages power over the span center ± width/2. The edges become fractional band
        /// positions; each band from the rounded first to the rounded last that lies on the grid
        /// adds its power 10^(L/10), weighted by its share of the span, with the end bands cut at
        /// the span edges. Off-grid bands are skipped, and a span with none on the grid gives
        /// log10(0), negative infinity. The phase is read at center, not averaged.
        /// </summary>
        public void IntegrateNoise(double center, double width, out double level, out double angle)
        {
            SpectrumGrid bands = grid.Clone();
            double start = bands.ToBandPosition(center - 0.5 * width);
            int first = (int)System.Math.Round(start);
            double end = bands.ToBandPosition(center + 0.5 * width);
            int last = (int)System.Math.Round(end);
            double span = bands.OffsetToFrequency(end) - bands.OffsetToFrequency(start);
            double sum = 0, bandLevel = 0, bandAngle = 0;
            for (int j = first; j <= last; j++)
            {

                if (j >= 0 && j < bands.BandCount)
                {
                    double low = bands.LowerEdge(j);
                    double high = bands.UpperEdge(j);
                    if (j == first)
                        low = bands.OffsetToFrequency(start);
                    if (j == last)
                        high = bands.OffsetToFrequency(end);
                    // E.g. a band covering a quarter of the span contributes a quarter of its
                    // power.
                    double weight = (high - low) / span;
                    double octave = bands.PositionToOctave(j);
                    bandLevel = GetMagnitude(octave);
                    sum += weight * System.Math.Pow(10, bandLevel * 0.1);
                }
            }
            level = 10 * System.Math.Log10(sum);
            bandAngle = GetPhase(center);
            angle = bandAngle;
        }
        /// <summary>
        /// Builds a response on target: each target band takes this response's average power over
        /// one target band width (1/BandsPerOctave) around its octave position, and the phase at
        /// that centre; the delay carries over unchanged.
        /// </summary>
        public FrequencyResponse CreateFromGrid(SpectrumGrid target)
        {
            double[] levels = new double[target.BandCount];
            double[] angles = new double[target.BandCount];
            for (int i = 0; i < target.BandCount; i++)
            {
                // The local function captures the loop variable i, so each call writes into the
                // current band's slots.
                void integrate(double center = 0)
                {
                    IntegrateNoise(center, 1.0 / target.BandsPerOctave, out levels[i], out angles[i]);
                }
                integrate(target.PositionToOctave(i));
            }
            FrequencyResponse result = new FrequencyResponse(target);
            result.Load(target, levels, angles, delay);

            return result;
        }
        /// <summary>
        /// Runs CreateFromGrid, then adds 10·log10 of each band's width to its level, e.g. a band
        /// 100 wide gains 20 dB; Load then clamps to ±200 dB.
        /// </summary>
        public FrequencyResponse CreateWithNoise(SpectrumGrid target)
        {
            FrequencyResponse result = CreateFromGrid(target);
            void addBandwidth(FrequencyResponse response)
            {
                SpectrumGrid bands;
                double[] levels, angles;
                double shift;
                response.Export(out bands, out levels, out angles, out shift);
                for (int i = 0; i < bands.BandCount; i++)
                {
                    levels[i] += 10 * System.Math.Log10(bands.UpperEdge(i) - bands.LowerEdge(i));
                }
                result.Load(bands, levels, angles, shift);
            }
            addBandwidth(result);
            return result;
        }

        /// <summary>
        /// Sums band powers 10^(L/10) and returns the total in dB, e.g. two bands at 0 dB give
        /// 10·log10(2) ≈ 3.01 dB; reading through Export leaves the stored state unchanged.
        /// </summary>
        public double GetTotalPowerDb()
        {
            SpectrumGrid bands;
            double shift;
            double[] levels, angles;
            this.Export(out bands, out levels, out angles, out shift);
            double total = 0;
            for (int i = 0; i < bands.BandCount; i++)
            {
                total += System.Math.Pow(10, levels[i] * 0.1);
            }
            total = 10 * System.Math.Log10(total);
            return total;
        }

        /// <summary>
        /// Writes a size-prefixed record: the marker reserves the size slot and BackPatch fills it
        /// once everything is written. The layout is version 1, a reserved zero, the grid, array
        /// type 1, then for magnitudes and then phases the element count, the packed length and the
        /// packed shorts, and last the delay; Deserialize reads them in this order.
        /// </summary>
        public void Serialize(IDataWriter writer)
        {
            OffsetMarker marker = new OffsetMarker(writer);
            marker.WritePlaceholder();
            writer.WriteInt16(1);//version
            writer.WriteInt16(0);
            grid.Serialize(writer);
            writer.WriteInt32(1);//Array type - arrays are equally divided into blocks. 
            //For compression integer and float arrays have block size equal to 8.
            writer.WriteInt32(magnitudes.Length);
            short[] packedMagnitudes;
            BitPacker.Transform(magnitudes, true, 8, out packedMagnitudes);
            writer.WriteInt32(packedMagnitudes.Length);
            foreach (short value in packedMagnitudes)
            {
                writer.WriteInt16(value);
            }
            writer.WriteInt32(phases.Length);
            short[] packedPhases;
            BitPacker.Transform(phases, true, 8, out packedPhases);
            writer.WriteInt32(packedPhases.Length);
            foreach (short value in packedPhases)
            {
                writer.WriteInt16(value);
            }
            writer.WriteDouble(delay);
            marker.BackPatch();
        }
        /// <summary>
        /// Reads one record in the Serialize layout and returns 0 on success or -1 on rejection.
        /// Every exit after a positive size is read seeks to start + size, so the reader ends after
        /// the record even when content is skipped. grid must already be set, as by the public
        /// constructor, since the grid reads itself in place.
        /// </summary>
        public int Deserialize(IDataReader reader)
        {
            long start = reader.GetPosition();
            int size = reader.ReadInt32();
            // A size of zero or less is rejected without seeking, since there is no record length
            // to skip.
            if (size <= 0)
                return -1;

            short version = reader.ReadInt16();
            // Versions 0 and 1 are accepted and read with the same layout.
            if (version < 0 || version > 1)
            {
                reader.SetPosition(start + size);
                return -1;
            }
            short reserved = reader.ReadInt16();
            // A negative reserved field skips the record but reports success, leaving the current
            // values untouched.
            if (reserved < 0)
            {
                reader.SetPosition(start + size);
                return 0;
            }

            if (grid.Deserialize(reader) != 0)
            {
                reader.SetPosition(start + size);
                return -1;
            }
            int arrayType = reader.ReadInt32();
            switch (arrayType)
            {
                // Array type 0 holds raw shorts; each count is checked against the bytes left in
                // the record before allocating.
                case 0:
                    int magnitudeCount = reader.ReadInt32();
                    if (!FitsInRecord(magnitudeCount, reader, start + size))
                    {
                        reader.SetPosition(start + size);
                        return -1;
                    }
                    magnitudes = new short[magnitudeCount];
                    for (int i = 0; i < magnitudeCount; i++)
                    {
                        magnitudes[i] = reader.ReadInt16();
                    }
                    int phaseCount = reader.ReadInt32();
                    if (!FitsInRecord(phaseCount, reader, start + size))
                    {
                        reader.SetPosition(start + size);
                        return -1;
                    }
                    phases = new short[phaseCount];
                    for (int i = 0; i < phaseCount; i++)
                    {
                        phases[i] = reader.ReadInt16();
                    }
                    delay = reader.ReadDouble();
                    break;
                // Array type 1 holds BitPacker blocks of 8; unpacked counts are also capped at the
                // grid's band count, and each packed length is checked against the record before
                // ReadBytes.
                case 1:
                    {
                        magnitudeCount = reader.ReadInt32();
                        int packedMagnitudeCount = reader.ReadInt32();
                        if (magnitudeCount < 0 || magnitudeCount > grid.BandCount || !FitsInRecord(packedMagnitudeCount, reader, start + size))
                        {
                            reader.SetPosition(start + size);
                            return -1;
                        }
                        byte[] packedMagnitudes = reader.ReadBytes(2 * packedMagnitudeCount);
                        BitPacker.ProcessBytes(packedMagnitudes, magnitudeCount, true, 8, out magnitudes);

                        phaseCount = reader.ReadInt32();
                        int packedPhaseCount = reader.ReadInt32();
                        if (phaseCount < 0 || phaseCount > grid.BandCount || !FitsInRecord(packedPhaseCount, reader, start + size))
                        {
                            reader.SetPosition(start + size);
                            return -1;
                        }
                        byte[] packedPhases = reader.ReadBytes(2 * packedPhaseCount);
                        BitPacker.ProcessBytes(packedPhases, phaseCount, true, 8, out phases);

                        delay = reader.ReadDouble();
                        break;
                    }
                default:
                    reader.SetPosition(start + size);
                    return -1;
            }
            // Reached only on success; marks the new arrays for an extreme rescan.
            extremesDirty = true;
            reader.SetPosition(start + size);

            return 0;
        }
        /// <summary>
        /// Checks that shortCount 16-bit values fit between the reader position and recordEnd. The
        /// 2L multiply runs in long, so a count near int.MaxValue cannot wrap into a small or
        /// negative byte count.
        /// </summary>
        private static bool FitsInRecord(int shortCount, IDataReader reader, long recordEnd)
        {
            return shortCount >= 0 && 2L * shortCount <= recordEnd - reader.GetPosition();
        }
    }
}
