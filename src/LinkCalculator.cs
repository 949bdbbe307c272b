/*
 * Turns per-band levels, arrival delays, reverberation times and noise levels of a room into one
 * weighted index, and provides room reverberation formulas. The main path is
 * ComputeCombinedMargin. It picks a start time from the delays and turns reverberant powers into
 * energies. It then builds a 7×14 matrix of modulation ratios with ComputeSpectralResponse, scales
 * each row by a signal-to-noise factor from DbToProbability, and reduces the matrix with
 * ComputeAggregateLoss. Rows are octaves formed from 21 bands taken three at a time, and columns
 * are 14 modulation frequencies. All methods are static, and they share only the static weight
 * tables, which the methods here only read.
 */
namespace Acoustics
{
    using System;

    public class LinkCalculator
    {
        /// <summary>
        /// Selects the reducer in ComputeAggregateLoss: Basic uses basicWeights alone, Extended
        /// also subtracts terms for neighbouring rows, and any other value leaves the total at 0.
        /// </summary>
        public enum ComputeMode
        {
            Basic = 0,
            Extended
        }
        /// <summary>
        /// Picks one of four built-in 7-band spectra in ComputeSectorMargin, both as the spectrum
        /// to shape and as the reference array it is weighted by.
        /// </summary>
        internal enum Sector
        {
            First = 0,
            Second,
            Third,
            Fourth
        }

        /// <summary>
        /// One level per octave row, compared with that row's level in ComputeInterferenceRatio; a
        /// level equal to its threshold adds a term of 1 to the ratio's denominator.
        /// </summary>
        private static double[] thresholdLevels = new double[] { 46.0, 27.0, 12.0, 6.5, 7.5, 8.0, 12.0 };

        /// <summary>
        /// Chosen by the previous row's level in 10 dB brackets starting at 46: below 46 there is
        /// no masking, 46 to under 56 takes the first entry, and 96 or more takes the last.
        /// </summary>
        private static double[] maskingFactors = new double[] { 0.0001, 0.000316, 0.003162, 0.01, 0.031622, 0.1 };

        /// <summary>
        /// Seven row weights for Basic mode; they sum to 1.00, so seven equal indices x give a
        /// total of x.
        /// </summary>
        private static double[] basicWeights = new double[] { 0.13, 0.14, 0.11, 0.12, 0.19, 0.17, 0.14 };

        /// <summary>
        /// Row weights for Extended mode; they sum to 1.381 and redundancyWeights sum to 0.381, so
        /// seven equal indices x give 1.381x − 0.381x = x.
        /// </summary>
        private static double[] bandWeights = new double[] { 0.085, 0.127, 0.23, 0.233, 0.309, 0.224, 0.173 };

        /// <summary>
        /// One entry per pair of neighbouring rows, 0–1 up to 5–6, weighting the geometric mean of
        /// that pair's indices.
        /// </summary>
        private static double[] redundancyWeights = new double[] { 0.085, 0.078, 0.065, 0.011, 0.047, 0.095 };

        /// <summary>
        /// Fifteen frequencies for ComputeSpectralResponse; entry 0 is zero and yields the total
        /// energy used as the normaliser, and entries 1–14 become the 14 matrix columns.
        /// </summary>
        private static double[] modulationFrequencies = new double[] { 0.0, 0.63, 0.8, 1.0, 1.25, 1.6, 2.0, 2.5, 3.15, 4.0, 5.0, 6.3, 8.0, 10.0, 12.5 };

        /// <summary>
        /// Maps each level L to 1/(1 + 10^(−L/10)), so 0 gives 0.5, 10 gives 0.909 and −10 gives
        /// 0.091; only the first seven entries are read, so levels needs at least seven.
        /// </summary>
        public static void DbToProbability(double[] levels, out double[] probabilities)
        {
            probabilities = new double[7];
            for (int band = 0; band < probabilities.Length; band++)
            {
                probabilities[band] = 1.0 / (1.0 + Math.Pow(10.0, -levels[band] / 10.0));
            }
        }

        public static void ComputeInterferenceRatio(double[] levels, out double[] ratios)
        {
            ratios = new double[7];
            for (int band = 0; band < ratios.Length; band++)
            {
                // threshold = 10^((T − L)/10): with T 46 and L 46 it is 1, and each 10 dB of level
                // above T divides it by 10.
                double threshold = Math.Pow(10.0, (thresholdLevels[band] - levels[band]) / 10.0);
                double masking = 0.0;
                // The first row has no lower neighbour, so its masking stays 0.
                if (band > 0)
                {
                    double previous = levels[band - 1];
                    if (previous < 46.0)
                    {
                        masking = 0.0;
                    }
                    else if (previous < 56.0)
                    {
                        masking = maskingFactors[0];
                    }
                    else if (previous < 66.0)
                    {
                        masking = maskingFactors[1];
                    }
                    else if (previous < 76.0)
                    {
                        masking = maskingFactors[2];
                    }
                    else if (previous < 86.0)
                    {
                        masking = maskingFactors[3];
                    }
                    else if (previous < 96.0)
                    {
                        masking = maskingFactors[4];
                    }
                    else
                    {
                        masking = maskingFactors[5];
                    }
                    // Scales the bracket factor by how far the previous row sits above this one: a
                    // previous level of 80 selects 0.01, a current level of 80 keeps it at 0.01,
                    // and a current level of 70 raises it to 0.1.
                    masking *= Math.Pow(10.0, (previous - levels[band]) / 10.0);
                }
                // The ratio falls from 1 as threshold and masking grow; threshold 1 with masking 0
                // gives 0.5.
                ratios[band] = 1.0 / (1.0 + threshold + masking);
            }
        }

        /// <summary>
        /// Reduces each row of a 7×14 matrix of values in [0,1] to one index. Each cell becomes
        /// 10·log10(v/(1−v)), clamped to [−15, 15], and the 14 results are averaged and mapped
        /// linearly onto [0,1]. This transform inverts DbToProbability, so a cell made from level L
        /// gives back L when |L| ≤ 15.
        /// </summary>
        public static void AverageLogitOverCells(double[,] values, out double[] results)
        {
            results = new double[7];
            for (int row = 0; row < 7; row++)
            {
                double sum = 0.0;
                for (int column = 0; column < 14; column++)
                {
                    double value = values[row, column];
                    // Exactly 0 or 1, or anything outside that range, would make the logarithm
                    // infinite or undefined, so those values are pinned straight to the clamp
                    // limits.
                    if (value <= 0.0)
                    {
                        value = -15.0;
                    }
                    else if (value >= 1.0)
                    {
                        value = 15.0;
                    }
                    else
                    {
                        value = 10.0 * Math.Log10(value / (1.0 - value));
                        if (value < -15.0)
                        {
                            value = -15.0;
                        }
                        else if (value > 15.0)
                        {
                            value = 15.0;
                        }
                    }
                    sum += value / 14.0;
                }
                // A mean of −15 gives 0, 0 gives 0.5 and 15 gives 1; all cells at 0.909 give a
                // mean of 10 and an index of 25/30 ≈ 0.833.
                results[row] = (sum + 15.0) / 30.0;
            }
        }

        /// <summary>
        /// Rows are reduced to indices first, then weighted by mode; the matrix must be 7×14.
        /// </summary>
        public static void ComputeAggregateLoss(double[,] matrix, LinkCalculator.ComputeMode mode, out double total)
        {
            double[] indices;
            AverageLogitOverCells(matrix, out indices);
            total = 0.0;

            if (mode == LinkCalculator.ComputeMode.Basic)
            {
                for (int band = 0; band < indices.Length; band++)
                {
                    total += indices[band] * basicWeights[band];
                }
            }
            else if (mode == LinkCalculator.ComputeMode.Extended)
            {
                for (int band = 0; band < indices.Length; band++)
                {
                    total += indices[band] * bandWeights[band];
                    // The last row has no upper neighbour, so only six redundancy terms are
                    // subtracted.
                    if (band + 1 < indices.Length)
                    {
                        total -= redundancyWeights[band] * Math.Sqrt(indices[band] * indices[band + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// The result is 0.163·V divided by m·V − S·ln(1−a), with air term m =
        /// 0.068096·(f/1000)²/Humidity; f 1000 and Humidity 50 give m ≈ 0.00136. Only Humidity is
        /// read from atmosphere.
        /// </summary>
        public static double EyringReverbTime(double frequency, double absorption, double volume, double area, ISpeedSource atmosphere)
        {
            double airAbsorption = 0.068096 * Math.Pow(frequency / 1000.0, 2.0) / atmosphere.Humidity;
            return (0.163 * volume / (airAbsorption * volume - area * Math.Log(1.0 - absorption)));
        }

        /// <summary>
        /// Solves the formula in EyringReverbTime for absorption: from m·V − S·ln(1−a) = 0.163·V/T
        /// it gets a = 1 − exp((m·V − 0.163·V/T)/S), so the two methods invert each other.
        /// </summary>
        public static double EyringAbsorption(double frequency, double reverbTime, double volume, double area, ISpeedSource atmosphere)
        {
            double airAbsorption = 0.068096 * Math.Pow(frequency / 1000.0, 2.0) / atmosphere.Humidity;
            return (1.0 - Math.Exp((airAbsorption * volume - 0.163 * volume / reverbTime) / area));
        }

        /// <summary>
        /// Same as SabineReverbTime, with the air term m·V, built as in EyringReverbTime, added to
        /// the absorption area in the denominator.
        /// </summary>
        public static double SabineReverbTimeWithAir(double frequency, double absorption, double volume, double area, ISpeedSource atmosphere)
        {
            double airAbsorption = 0.068096 * Math.Pow(frequency / 1000.0, 2.0) / atmosphere.Humidity;
            return (0.163 * volume / (area * absorption + airAbsorption * volume));
        }

        public static double SabineReverbTime(double absorption, double volume, double area)
        {
            return (0.163 * volume / (area * absorption));
        }

        /// <summary>
        /// Same expression as SabineReverbTime with T and a swapped, so each inverts the other; V
        /// 60, S 94 and T 1.04 give 9.78/97.76 ≈ 0.100.
        /// </summary>
        public static double SabineAbsorption(double reverbTime, double volume, double area)
        {
            return (0.163 * volume / (area * reverbTime));
        }

        /// <summary>
        /// Returns the smallest of three bounds: maxDelay + 0.005, 2·sqrt(V)·0.001 when V &gt; 0,
        /// and meanDelay + 0.025. With the baseline data (maxDelay 0.010495, V 60, mean about
        /// 0.00964) these come to 0.015495, about 0.015492 and about 0.0346, so the room bound
        /// wins.
        /// </summary>
        public static double ComputeStartTime(double maxDelay, double meanDelay, double volume)
        {
            double limit = maxDelay + 0.005;
            if (volume > 0.0)
            {
                double roomLimit = 2.0 * Math.Sqrt(volume) * 0.001;
                if (roomLimit < limit)
                {
                    limit = roomLimit;
                }
            }
            double meanLimit = meanDelay + 0.025;
            if (meanLimit < limit)
            {
                limit = meanLimit;
            }
            return (limit);
        }

        /// <summary>
        /// Share of an energy decaying with constant k = 13.8/T from time delay that falls between
        /// start and end: exp(−k(start−delay)) − exp(−k(end−delay)). One T after the delay the
        /// remainder is exp(−13.8), about 1e−6. A non-positive T, an end at or before the delay, or
        /// an empty interval all return 0.
        /// </summary>
        public static double ComputeExposureFraction(double start, double end, double delay, double reverbTime)
        {
            double fraction = 0.0;
            if (reverbTime <= 0.0)
            {
                return (fraction);
            }
            if (end <= delay)
            {
                return (fraction);
            }
            if (start >= end)
            {
                return (fraction);
            }

            double startDecay;
            // Time before the delay counts as not yet decayed, so the interval is clipped to begin
            // at the delay.
            if (start < delay)
            {
                startDecay = 0.0;
            }
            else
            {
                startDecay = 13.8 * (start - delay) / reverbTime;
            }
            double endDecay = 13.8 * (end - delay) / reverbTime;
            fraction = Math.Exp(-startDecay) - Math.Exp(-endDecay);
            return (fraction);
        }

        /// <summary>
        /// Returns 0 unless 0 &lt; a &lt; 1 and T, P and V are all positive; otherwise
        /// (1−a)·P·T·4/(0.163·V). For example, a 0.5, P 100, T 1 and V 60 give 200/9.78 ≈ 20.4.
        /// </summary>
        public static double ComputeReverberantEnergy(double absorption, double power, double reverbTime, double volume)
        {
            double ratio = 0.0;
            if (absorption >= 1.0 || absorption <= 0.0)
            {
                return (ratio);
            }
            if (reverbTime <= 0.0 || power <= 0.0 || volume <= 0.0)
            {
                return (ratio);
            }

            ratio = (1.0 - absorption) * power * reverbTime * 4.0 / (0.163 * volume);
            return (ratio);
        }

        /// <summary>
        /// Builds the 7×14 modulation matrix. For each row it merges three of the 21 bands, treats
        /// each source as an energy impulse at its delay and the merged reverberant energy as an
        /// exponential decay from startTime. It then takes the complex response at each nonzero
        /// modulation frequency and divides its magnitude by the zero-frequency total. levels needs
        /// one row per delay and 21 columns; with no delays the matrix stays all zero.
        /// </summary>
        public static void ComputeSpectralResponse(double[] delays, double[,] levels, double startTime, double[] reverbTimes, double[] reverbEnergies, out double[,] modulation)
        {
            modulation = new double[7, 14];
            if (delays.Length == 0)
            {
                return;
            }

            // Shares of the three bands merged into one row; they sum to 1.0, so three bands of
            // equal energy merge to that same energy.
            double[] bandShares = new double[] { 0.259921049894873, 0.327480002073326, 0.412598948031801 };

            for (int octave = 0; octave < 7; octave++)
            {
                double[] directEnergies = new double[delays.Length];
                // Row 0 takes bands 0–2 and row 6 takes bands 18–20.
                int centre = 3 * octave + 1;
                double reverbEnergy = 0.0;
                double decayRate = 0.0;

                for (int band = centre - 1; band <= centre + 1; band++)
                {
                    double energy = reverbEnergies[band];
                    double reverbTime = reverbTimes[band];
                    double share = bandShares[band - centre + 1];
                    // A band whose energy or time is not positive adds nothing to the decay, but
                    // its direct levels still count below.
                    if (reverbTime > 0.0 && energy > 0.0)
                    {
                        // With start equal to delay and end at 100 the fraction is 1 −
                        // exp(−13.8·(100 − startTime)/T), effectively 1 for times near a second,
                        // so this adds about share·energy.
                        reverbEnergy += share * energy * ComputeExposureFraction(startTime, 100.0, startTime, reverbTime);
                        // The merged decay constant is the share-weighted sum of 13.8/T; T 1 in
                        // all three bands gives 13.8.
                        decayRate += share * 13.8 / reverbTime;
                    }
                    for (int source = 0; source < delays.Length; source++)
                    {
                        directEnergies[source] += share * Math.Pow(10.0, levels[source, band] / 10.0);
                    }
                }

                double[,] spectrum = new double[2, 16];
                for (int index = 0; index < 15; index++)
                {
                    double omega = 2.0 * Math.PI * modulationFrequencies[index];
                    double cosine = Math.Cos(omega * startTime);
                    double sine = Math.Sin(omega * startTime);
                    // Real and imaginary parts of the transform of E·k·exp(−k(t − t0)) for t ≥ t0,
                    // which is E·k·e^(iωt0)/(k − iω). At ω 0 this reduces to E, so index 0 holds
                    // the total energy.
                    if (reverbEnergy > 0.0)
                    {
                        spectrum[0, index] += reverbEnergy * decayRate * (decayRate * cosine - omega * sine) / (decayRate * decayRate + omega * omega);
                        spectrum[1, index] += reverbEnergy * decayRate * (decayRate * sine + omega * cosine) / (decayRate * decayRate + omega * omega);
                    }
                    for (int source = 0; source < directEnergies.Length; source++)
                    {
                        // An impulse at the source's delay adds its energy rotated by the phase
                        // ω·delay.
                        spectrum[0, index] += Math.Cos(omega * delays[source]) * directEnergies[source];
                        spectrum[1, index] += Math.Sin(omega * delays[source]) * directEnergies[source];
                    }
                }

                // noiseEnergy stays 0 in this method, so each value is the magnitude over
                // spectrum[0,0]; noise is applied later through the row factors in
                // ComputeCombinedMargin.
                double noiseEnergy = 0.0;
                for (int index = 1; index < 15; index++)
                {
                    double value = 0.0;
                    if (spectrum[0, 0] + 2.0 * noiseEnergy > 0.0)
                    {
                        value = Math.Sqrt(spectrum[0, index] * spectrum[0, index] + spectrum[1, index] * spectrum[1, index]) / (spectrum[0, 0] + 2.0 * noiseEnergy);
                    }
                    // Frequency index 1–14 lands in column 0–13; a row without a positive total
                    // stays 0.
                    modulation[octave, index - 1] = value;
                }
            }
        }

        /// <summary>
        /// Each band's gain is 4π·10^((P − L)/10); P 110 and L 10 give about 1.26e11. The output
        /// length follows powerLevels, so losses must be at least as long.
        /// </summary>
        public static void ComputeIsotropicGain(double[] powerLevels, double[] losses, out double[] gains)
        {
            gains = new double[powerLevels.Length];
            for (int band = 0; band < powerLevels.Length; band++)
            {
                gains[band] = 4.0 * Math.PI * Math.Pow(10.0, (powerLevels[band] - losses[band]) / 10.0);
            }
        }

        /// <summary>
        /// Runs the whole pipeline. delays, the rows of directLevels and the rows of reverbPowers
        /// must describe the same sources. The per-band arrays and columns need 21 entries, and the
        /// result comes from ComputeAggregateLoss in the given mode.
        /// </summary>
        public static double ComputeCombinedMargin(double[] delays, double[,] directLevels, double[,] reverbPowers, double[] reverbTimes, double[] absorption, double volume, double area, double[] noiseLevels, LinkCalculator.ComputeMode mode)
        {
            double maxDelay = 0.0;
            double meanDelay = 0.0;
            double weightSum = 0.0;
            for (int source = 0; source < delays.Length; source++)
            {
                if (delays[source] > maxDelay)
                {
                    maxDelay = delays[source];
                }
                // The mean delay is weighted by each source's linear energy in band 10; baseline
                // levels of 98.7 and 95.8 give weights of about 1.95 to 1 and a mean near 0.00964.
                meanDelay += delays[source] * Math.Pow(10.0, directLevels[source, 10] / 10.0);
                weightSum += Math.Pow(10.0, directLevels[source, 10] / 10.0);
            }
            meanDelay /= weightSum;

            double startTime = ComputeStartTime(maxDelay, meanDelay, volume);

            double[] reverbEnergies = new double[reverbTimes.Length];
            for (int band = 0; band < reverbEnergies.Length; band++)
            {
                double power = 0.0;
                for (int source = 0; source < delays.Length; source++)
                {
                    // Reverberant power is summed over sources before becoming energy, so two
                    // identical sources double it.
                    power += reverbPowers[source, band];
                }
                reverbEnergies[band] = ComputeReverberantEnergy(absorption[band], power, reverbTimes[band], volume);
            }

            double[,] modulation;
            ComputeSpectralResponse(delays, directLevels, startTime, reverbTimes, reverbEnergies, out modulation);

            double[] signalToNoise = new double[7];
            for (int octave = 0; octave < 7; octave++)
            {
                double signal = 0.0;
                double noise = 0.0;
                int centre = 3 * octave + 1;
                // Unlike in the modulation step, the three bands are summed here without shares.
                for (int band = centre - 1; band <= centre + 1; band++)
                {
                    signal += reverbEnergies[band];
                    for (int source = 0; source < delays.Length; source++)
                    {
                        signal += Math.Pow(10.0, directLevels[source, band] / 10.0);
                    }
                    noise += Math.Pow(10.0, noiseLevels[band] / 10.0);
                }
                // Row signal-to-noise in dB; with every noise level at 0 dB the row's noise sum is
                // 3.
                signalToNoise[octave] = 10.0 * Math.Log10(signal / noise);
            }

            double[] noiseFactors;
            // Each row's factor, 0.5 at 0 dB and near 1 at high ratios, scales all 14 modulation
            // cells of that row.
            DbToProbability(signalToNoise, out noiseFactors);

            for (int octave = 0; octave < modulation.GetLength(0); octave++)
            {
                for (int index = 0; index < modulation.GetLength(1); index++)
                {
                    modulation[octave, index] *= noiseFactors[octave];
                }
            }

            double result;
            ComputeAggregateLoss(modulation, mode, out result);
            return (result);
        }

        /// <summary>
        /// Maps an index to a value from 1 to 100 through exp((0.9482 − x)/0.1845): 0.5 gives about
        /// 11.4 and 0.9482 gives 1, and anything below about 0.0985 is clamped to 100. An index of
        /// 1 or more returns 0, and 0 or less returns 100.
        /// </summary>
        public static double ComputeLinkQuality(double index)
        {
            if (index >= 1.0)
            {
                return (0.0);
            }
            if (index <= 0.0)
            {
                return (100.0);
            }

            double quality = Math.Exp((0.9482 - index) / 0.1845);
            if (quality < 1.0)
            {
                return (1.0);
            }
            if (quality > 100.0)
            {
                return (100.0);
            }

            return (quality);
        }

        /// <summary>
        /// Uses 1 + log10(v) between 0.1 and 1, so it meets the clamps at both ends: 0.1 gives 0,
        /// 0.5 gives about 0.699 and 1 gives 1.
        /// </summary>
        public static double ComputeLogScore(double value)
        {
            if (value >= 1.0)
            {
                return (1.0);
            }
            if (value <= 0.1)
            {
                return (0.0);
            }

            return (1.0 + Math.Log10(value));
        }

        /// <summary>
        /// Runs the pipeline on fixed data with 21 bands and two sources, absorption from the
        /// Sabine inversion, and Extended mode.
        /// </summary>
        internal static double RunBaselineScenario()
        {
            double[] reverbTimes = new double[] {1.04,1.04,1.04,1.04,1.04,1.04,1.04,1.04,1.04,1.04,1.03,1.03,
                1.02,1.01,0.99,0.97,0.93,0.88,0.81,0.71,0.60};

            double volume = 60.0;
            double area = 94.0;

            double[] noiseLevels = new double[] {90.0,90.0,90.0,95.0,95.0,95.0,100.0,100.0,100.0,100.0,
                100.0,100.0,100.0,100.0,100.0,105.0,105.0,105.0,90.0,90.0,90.0};

            double[] powerLevels = new double[] {110.0,110.0,110.0,110.0,119.8,110.0,109.9,109.9,110.1,
                110.2,110.3,110.4,110.2,110.0,109.8,109.7,110.0,109.9,109.6,109.5,109.4};

            double[] losses = new double[] {1.49,1.46,3.11,4.54,4.7,5.49,6.17,7.59,8.04,10.31,
                11.17,9.50,10.86,14.13,13.95,12.11,11.70,12.78,12.81,13.23,14.52};

            double[] reverbGains;
            // Every source gets the same per-band power, taken from the isotropic gain, so the
            // summed power in ComputeCombinedMargin is twice the gain.
            ComputeIsotropicGain(powerLevels, losses, out reverbGains);

            double[] firstLevels = new double[] {99.3,99.9,100.0,99.6,99.9,99.5,99.5,99.1,98.8,98.3,98.7,99.6,
                98.7,95.9,95.5,97.9,97.9,97.8,99.5,99.9,97.4};

            double[] secondLevels = new double[] {98.0,98.5,98.3,97.7,97.9,97.5,97.2,96.1,95.3,94.7,95.8,97.3,94.7,
                89.5,90.2,92.5,92.8,93.1,94.2,93.1,90.5};

            double[] delays = new double[] {0.009205,0.010495};

            double[,] directLevels = new double[2, 21];
            for (int band = 0; band < 21; band++)
            {
                directLevels[0, band] = firstLevels[band];
                directLevels[1, band] = secondLevels[band];
            }

            double[,] reverbPowers = new double[2, 21];
            for (int source = 0; source < reverbPowers.GetLength(0); source++)
            {
                for (int band = 0; band < 21; band++)
                {
                    reverbPowers[source, band] = reverbGains[band];
                }
            }

            double[] absorption = new double[21];
            for (int band = 0; band < 21; band++)
            {
                // With V 60 and S 94, a time of 1.04 gives absorption of about 0.100 and 0.60
                // gives about 0.173.
                absorption[band] = SabineAbsorption(reverbTimes[band], volume, area);
            }

            double result = ComputeCombinedMargin(delays, directLevels, reverbPowers, reverbTimes, absorption, volume, area, noiseLevels, LinkCalculator.ComputeMode.Extended);

            return (result);
        }

        /// <summary>
        /// Runs the pipeline with one source and noise levels at 0 dB, which is linear 1 per band
        /// and 3 per row. Absorption comes from the Eyring inversion, using each band's frequency
        /// from the grid and the Humidity of the atmosphere object.
        /// </summary>
        internal static double RunAlternateScenario()
        {
            double[] reverbTimes = new double[] {0.18812500775656998,0.18812358300021784,0.18812132138480356,0.18811773140578575,
                0.18811203295068982,0.18810298792602334,0.18808863163051207,0.18806584693164957,0.1880296898109085,
                0.18797232250214632,0.1878813294284963,0.1877370677031673,0.187508520890388,0.18714686598395885,
                0.18657563081736867,0.1856759783779548,0.1842655512332062,0.18207011779958798,0.1786905254933467,
                0.17357603853264744,0.16603241347539996};

            double volume = 128.0;
            double area = 160.0;

            double[] noiseLevels = new double[21];

            double[] powerLevels = new double[] {109.05,108.32,105.14,106.62,108.03,108.29,105.31,102.35,98.79,
                99.08,101.25,98.99,95.96,93.35,94.55,93.74,94.36,92.69,87.39,88.03,87.92};

            double[] losses = new double[] {-0.48,-1.06,-1.98,-2.00,-0.85,-0.46,-1.85,-4.21,-6.40,-4.62,
                -0.81,-2.15,-5.94,-7.86,-6.75,-7.45,-7.04,-9.48,-13.11,-13.15,-12.99};

            double[] reverbGains;
            ComputeIsotropicGain(powerLevels, losses, out reverbGains);

            double[] levels = new double[] {98.07,97.49,95.59,98.10,99.81,99.16,97.06,95.25,93.93,91.15,
                93.74,93.62,91.34,88.31,89.56,87.87,88.10,85.95,83.60,82.63,83.74};

            double[] delays = new double[] {0.011382453227610218};

            double[,] directLevels = new double[1, 21];
            for (int band = 0; band < 21; band++)
            {
                directLevels[0, band] = levels[band];
            }

            double[,] reverbPowers = new double[1, 21];
            for (int source = 0; source < reverbPowers.GetLength(0); source++)
            {
                for (int band = 0; band < 21; band++)
                {
                    reverbPowers[source, band] = reverbGains[band];
                }
            }

            SpectrumGrid grid = LogResolutionFactory.Create();
            SpeedAwareCache atmosphere = new SpeedAwareCache(new AirAbsorptionModel(), grid);

            double[] absorption = new double[21];
            for (int band = 0; band < 21; band++)
            {
                absorption[band] = EyringAbsorption(grid.BandFrequency(band), reverbTimes[band], volume, area, atmosphere);
            }

            double result = ComputeCombinedMargin(delays, directLevels, reverbPowers, reverbTimes, absorption, volume, area, noiseLevels, LinkCalculator.ComputeMode.Extended);

            return (result);
        }

        internal static void ConfigureModel()
        {
            SpeedAwareCache model = new SpeedAwareCache(new AirAbsorptionModel(), LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            model.Humidity = 60.0;
        }

        /// <summary>
        /// Fills row r of a 7×14 matrix with DbToProbability of levels[r] and reduces it. The logit
        /// step inverts that mapping, so each row index is (clamp(L, −15, 15) + 15)/30.
        /// </summary>
        internal static double ComputeWeightedTotal(double[] levels, LinkCalculator.ComputeMode mode)
        {
            double[,] matrix = new double[7, 14];

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(1); column++)
                {
                    matrix[row, column] = 1.0;
                }
            }
            double[] factors;
            DbToProbability(levels, out factors);

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(1); column++)
                {
                    matrix[row, column] *= factors[row];
                }
            }

            double total;
            ComputeAggregateLoss(matrix, mode, out total);

            return (total);
        }

        /// <summary>
        /// Puts the same level in every row; both weight sets reduce seven equal indices to that
        /// index, so level 0 returns 0.5, 9 returns 0.8 and 15 or more returns 1.
        /// </summary>
        internal static double ComputeUniformTotal(double level, LinkCalculator.ComputeMode mode)
        {
            double[] levels = new double[7];

            for (int band = 0; band < levels.GetLength(0); band++)
            {
                levels[band] = level;
            }

            double total = ComputeWeightedTotal(levels, mode);

            return (total);
        }

        internal static void SweepRangeValues()
        {
            for (double value = 20.0; value >= -20.0; value += -1.0)
            {
            }
        }

        internal static void BuildPathMatrix()
        {
            double[] levels = new double[] {132.9,132.9,129.2,123.2,117.2,111.2,105.2};

            double[,] matrix = new double[7, 14];
            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(1); column++)
                {
                    matrix[row, column] = 1.0;
                }
            }

            double[] ratios;
            ComputeInterferenceRatio(levels, out ratios);

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(1); column++)
                {
                    matrix[row, column] *= ratios[row];
                }
            }

            double total;
            ComputeAggregateLoss(matrix, LinkCalculator.ComputeMode.Extended, out total);
        }

        /// <summary>
        /// Works like ComputeWeightedTotal, but each row is filled with the interference ratio of
        /// its level; levels needs seven entries.
        /// </summary>
        internal static double ComputeWeightedMatrixTotal(double[] levels, LinkCalculator.ComputeMode mode)
        {
            double[,] matrix = new double[7, 14];

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(1); column++)
                {
                    matrix[row, column] = 1.0;
                }
            }
            double[] ratios;
            ComputeInterferenceRatio(levels, out ratios);

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(1); column++)
                {
                    matrix[row, column] *= ratios[row];
                }
            }
            double total;
            ComputeAggregateLoss(matrix, mode, out total);

            return (total);
        }

        /// <summary>
        /// Builds four 7-band spectra: First is the ascending ramp, Second is zero, Third is the
        /// ramp plus a fixed shape, and Fourth is level plus offsets. It picks one by sector and
        /// shifts it so that its energy, weighted by the referenceSector's array, totals level dB.
        /// The shifted spectrum is then reduced through ComputeWeightedMatrixTotal.
        /// </summary>
        internal static double ComputeSectorMargin(LinkCalculator.Sector sector, double level, LinkCalculator.Sector referenceSector, LinkCalculator.ComputeMode mode)
        {
            double[] result = new double[7];
            double[] descending = new double[] {0.0,-3.0,-6.0,-9.0,-12.0,-15.0,-18.0};
            double[] flat = new double[7];
            double[] spectrum = new double[] {-16.1,-8.6,-3.2,0.0,1.2,1.0,-1.1};
            double[] offsets = new double[] {2.9,2.9,-0.8,-6.8,-12.8,-18.8,-24.8};
            double[] ascending = new double[] {0.0,3.0,6.0,9.0,12.0,15.0,18.0};

            double[] secondLevels = new double[7];
            double[] firstLevels = new double[7];
            double[] thirdLevels = new double[7];
            double[] fourthLevels = new double[7];

            for (int band = 0; band < ascending.Length; band++)
            {
                // ascending + descending cancels, so the second spectrum is 0 dB in every band.
                secondLevels[band] = ascending[band] + descending[band];
                firstLevels[band] = ascending[band] + flat[band];
                thirdLevels[band] = ascending[band] + spectrum[band];
                fourthLevels[band] = level + offsets[band];
            }

            double[] reference;
            switch (referenceSector)
            {
            case LinkCalculator.Sector.First:
                reference = flat;
                break;
            case LinkCalculator.Sector.Second:
                reference = descending;
                break;
            case LinkCalculator.Sector.Third:
                reference = spectrum;
                break;
            case LinkCalculator.Sector.Fourth:
            default:
                reference = offsets;
                break;
            }

            double correction = 0.0;
            for (int band = 0; band < reference.Length; band++)
            {
                switch (sector)
                {
                case LinkCalculator.Sector.First:
                    correction += Math.Pow(10.0, (reference[band] + firstLevels[band]) / 10.0);
                    break;
                case LinkCalculator.Sector.Second:
                    correction += Math.Pow(10.0, (reference[band] + secondLevels[band]) / 10.0);
                    break;
                case LinkCalculator.Sector.Third:
                    correction += Math.Pow(10.0, (reference[band] + thirdLevels[band]) / 10.0);
                    break;
                case LinkCalculator.Sector.Fourth:
                    correction += Math.Pow(10.0, (reference[band] + fourthLevels[band]) / 10.0);
                    break;
                default:
                    break;
                }
            }
            // correction = level − 10·log10(sum). Sector Second with reference First gives a sum
            // of 7, so every band ends at level − 8.45, which is 51.55 for a level of 60.
            correction = 10.0 * Math.Log10(Math.Pow(10.0, level / 10.0) / correction);

            for (int band = 0; band < result.Length; band++)
            {
                switch (sector)
                {
                case LinkCalculator.Sector.First:
                    result[band] = firstLevels[band] + correction;
                    break;
                case LinkCalculator.Sector.Second:
                    result[band] = secondLevels[band] + correction;
                    break;
                case LinkCalculator.Sector.Third:
                    result[band] = thirdLevels[band] + correction;
                    break;
                case LinkCalculator.Sector.Fourth:
                    result[band] = fourthLevels[band] + correction;
                    break;
                default:
                    break;
                }
            }

            double total = ComputeWeightedMatrixTotal(result, mode);

            return (total);
        }

        internal static void SweepLevels(double start, double end, double step)
        {
            for (double value = start; value <= end; value += step)
            {
            }
        }

        internal static void SweepThresholds(double start, double end, double step)
        {
            for (double value = start; value <= end; value += step)
            {
            }
        }

        internal static void SweepDistances()
        {
            for (double value = 30.0; value <= 120.0; value += 10.0)
            {
            }
        }

        internal static void SweepFrequencies()
        {
            for (double value = 0.0; value <= 130.0; value += 1.0)
            {
            }
        }
    }
}
