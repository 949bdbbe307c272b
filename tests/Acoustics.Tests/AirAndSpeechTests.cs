/*
 * Pins the acoustic calculations to closed forms worked out inside the tests. They cover air
 * absorption against the standard table, the per-band attenuation cache and its atmosphere
 * setters, speed of sound, the binary round trip of the atmosphere, and the LinkCalculator chain.
 * That chain runs from levels and reverberation to modulation transfer, transmission indices,
 * weighted sums and final scores. Most expected values are recomputed here from the same formula
 * rather than typed in, so a change to any formula shows up as a mismatch.
 */
using System;
using Xunit;
using NComplex = System.Numerics.Complex;

namespace Acoustics.Tests;

public class AirAndSpeechTests
{
    /// <summary>
    /// These seven band weights sum to 1.381 and the six neighbour-pair weights below to 0.381, so
    /// their difference is exactly 1.
    /// </summary>
    private static readonly double[] Alpha = { 0.085, 0.127, 0.230, 0.233, 0.309, 0.224, 0.173 };
    private static readonly double[] Beta = { 0.085, 0.078, 0.065, 0.011, 0.047, 0.095 };
    /// <summary>
    /// Fourteen modulation frequencies in Hz, from 0.63 to 12.5 in third-octave steps. Each one
    /// adds 1/14 of the mean index.
    /// </summary>
    private static readonly double[] Fm = { 0.63, 0.8, 1.0, 1.25, 1.6, 2.0, 2.5, 3.15, 4.0, 5.0, 6.3, 8.0, 10.0, 12.5 };

    // ISO 9613-2 table 2, 20 degrees C, 70 % humidity, 101.325 kPa, in dB/km at the exact
    // midband frequencies.
    [Theory]
    [InlineData(-3, 2.8)]
    [InlineData(0, 5.0)]
    [InlineData(3, 9.0)]
    [InlineData(6, 22.9)]
    [InlineData(9, 76.6)]
    public void AbsorptionMatchesTheStandardTable(int tenthDecade, double dbPerKm)
    {
        // This gives exact midband frequencies rather than nominal ones: -3 gives about 501.2 Hz,
        // 3 about 1995 Hz and 9 about 7943 Hz.
        double f = 1000 * Math.Pow(10, tenthDecade / 10.0);
        // With a first argument of 1000 the static result is compared with dB per km to one
        // decimal. The model instance's AbsorptionAt is compared with a thousandth of that, that
        // is per metre, to four decimals.
        Assert.Equal(dbPerKm, AirAbsorptionModel.ComputeAbsorption(1000, 20, 101325, 70, f), 1);
        var model = new AirAbsorptionModel { Temperature = 20, Humidity = 70, Pressure = 101325 };
        Assert.Equal(dbPerKm / 1000, model.AbsorptionAt(f), 4);
    }

    [Fact]
    public void CacheGivesEachBandAndFollowsTheAtmosphere()
    {
        SpectrumGrid grid = LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Coarse);
        // A default AirAbsorptionModel is checked against 20 degrees, 101300 Pa and 60 % humidity,
        // band by band.
        var cache = new AttenuationCache(new AirAbsorptionModel(), grid);
        for (int i = 0; i < grid.BandCount; i++)
            Assert.Equal(AirAbsorptionModel.ComputeAbsorption(1, 20, 101300, 60, grid.BandFrequency(i)), cache.GetValueAt(i), 15);
        // After the three setters, the value for band 7 must match the new atmosphere, so the
        // setters have to refresh the cached values and not leave them stale.
        cache.Humidity = 20;
        cache.Temperature = 5;
        cache.Pressure = 90000;
        Assert.Equal(AirAbsorptionModel.ComputeAbsorption(1, 5, 90000, 20, grid.BandFrequency(7)), cache.GetValueAt(7), 15);
    }

    [Fact]
    public void SpeedOfSoundFollowsTheTemperatureThereAndBack()
    {
        var cache = new SpeedAwareCache(new AirAbsorptionModel(), LogResolutionFactory.Create());
        // 331.4 * (1 + 20 / 546.3) is about 343.5 m/s; at 0 degrees it is exactly 331.4.
        double at20 = 331.4 * (1 + 20 / 546.3);
        Assert.Equal(at20, cache.SpeedOfSound, 9);
        cache.Temperature = 0;
        Assert.Equal(331.4, cache.SpeedOfSound, 9);
        // Going back to 20 must give the first value again, so the speed is worked out from the
        // temperature and not stepped from the previous value.
        cache.Temperature = 20;
        Assert.Equal(at20, cache.SpeedOfSound, 9);
    }

    [Fact]
    public void AtmosphereSerializesAndDeserializes()
    {
        SpectrumGrid grid = LogResolutionFactory.Create();
        var source = new SpeedAwareCache(new AirAbsorptionModel(), grid) { Temperature = 12, Pressure = 99000, Humidity = 40 };
        var buffer = new BinaryBuffer();
        source.Serialize(buffer);
        // Serializing the atmosphere takes 32 bytes, the size of four doubles.
        Assert.Equal(32L, buffer.GetPosition());
        var reader = new BinaryBuffer();
        reader.FromBytes(buffer.ToBytes());
        // The target starts from the default atmosphere. The band value read before decoding shows
        // that Deserialize also refreshes the per-band cache, not only the three properties.
        var target = new SpeedAwareCache(new AirAbsorptionModel(), grid);
        double before = target.GetValueAt(10);
        // Deserialize is expected to return 0 here, after reading a buffer written by Serialize.
        Assert.Equal(0, target.Deserialize(reader));
        Assert.Equal(12.0, target.Temperature);
        Assert.Equal(99000.0, target.Pressure);
        Assert.Equal(40.0, target.Humidity);
        Assert.Equal(331.4 * (1 + 12 / 546.3), target.SpeedOfSound, 9);
        Assert.NotEqual(before, target.GetValueAt(10));
        Assert.Equal(AirAbsorptionModel.ComputeAbsorption(1, 12, 99000, 40, grid.BandFrequency(10)), target.GetValueAt(10), 15);
    }

    // One talker, direct sound at 10 ms and a reverberant tail (T = 1 s) counted from the
    // start time of 15 ms: the modulation transfer is |D e^{jwd} + R k e^{jwt0}/(k - jw)| / (D + R),
    // reduced by the noise, turned into transmission indices and weighted.
    [Theory]
    [InlineData(LinkCalculator.ComputeMode.Extended)]
    [InlineData(LinkCalculator.ComputeMode.Basic)]
    public void CombinedMarginOfDirectSoundReverberationAndNoise(LinkCalculator.ComputeMode mode)
    {
        double d = 0.010, t0 = 0.015, T = 1.0, V = 60, S = 94, a = 0.1, P = 2.5e7;
        // A level of 70 dB gives energy D = 10^7 and a noise level of 0 dB gives 1. R = 0.9 *
        // 2.5e7 * 1 * 4 / (0.163 * 60) is about 9.20e6.
        double D = 1e7, R = (1 - a) * P * T * 4 / (0.163 * V), noise = 1.0;
        double[] delays = { d }, reverbTimes = new double[21], absorption = new double[21], noiseLevels = new double[21];
        double[,] direct = new double[1, 21], reverb = new double[1, 21];
        for (int b = 0; b < 21; b++)
        {
            direct[0, b] = 70.0;
            reverb[0, b] = P;
            reverbTimes[b] = T;
            absorption[b] = a;
            noiseLevels[b] = 0.0;
        }
        double result = LinkCalculator.ComputeCombinedMargin(delays, direct, reverb, reverbTimes, absorption, V, S, noiseLevels, mode);

        // k = 13.8 / T is the energy decay rate for a 60 dB fall in T seconds. The noise factor 1
        // / (1 + N / (R + D)) is very close to 1 here.
        double k = 13.8 / T, noiseFactor = 1 / (1 + noise / (R + D));
        double mti = 0;
        foreach (double f in Fm)
        {
            double w = 2 * Math.PI * f;
            // The direct part is a delayed impulse and the reverberant part an exponential tail
            // starting at t0. Dividing by D + R below normalises the transfer to 1 at zero
            // frequency.
            NComplex sum = D * NComplex.Exp(new NComplex(0, w * d)) + R * k * NComplex.Exp(new NComplex(0, w * t0)) / new NComplex(k, -w);
            double m = sum.Magnitude / (D + R) * noiseFactor;
            // The apparent signal-to-noise ratio is held to plus or minus 15 dB before being
            // mapped to 0..1.
            double snr = Math.Max(-15, Math.Min(15, 10 * Math.Log10(m / (1 - m))));
            mti += (snr + 15) / 30 / Fm.Length;
        }
        double sumAlpha = 0, sumBeta = 0;
        foreach (double x in Alpha) sumAlpha += x;
        foreach (double x in Beta) sumBeta += x;
        // All seven bands get the same input, so every band has the same index and sqrt(ti * ti) =
        // ti. The Extended sum therefore collapses to mti times (1.381 - 0.381) = mti, which makes
        // both modes expect practically the same value.
        double expected = mode == LinkCalculator.ComputeMode.Extended ? mti * (sumAlpha - sumBeta) : mti;
        Assert.Equal(expected, result, 9);
    }

    [Fact]
    public void AggregateLossWeightsTheTransmissionIndices()
    {
        // The values probe both clamps. 0 and 1 hit them exactly, 0.99999 gives about 50 dB and is
        // held to 15, 0.9 gives 9.54 dB and an index of 0.818, and 0.2 gives -6.02 dB and about
        // 0.299.
        double[] p = { 0.5, 1.0, 0.0, 0.9, 0.5, 0.99999, 0.2 };
        double[,] matrix = new double[7, 14];
        double[] ti = new double[7];
        for (int r = 0; r < 7; r++)
        {
            // Every cell of a row holds the same probability, so averaging the row's indices must
            // give that single value's index.
            for (int c = 0; c < 14; c++) matrix[r, c] = p[r];
            double snr = p[r] <= 0 ? -15 : p[r] >= 1 ? 15 : Math.Max(-15, Math.Min(15, 10 * Math.Log10(p[r] / (1 - p[r]))));
            ti[r] = (snr + 15) / 30;
        }
        double[] averaged;
        LinkCalculator.AverageLogitOverCells(matrix, out averaged);
        for (int r = 0; r < 7; r++) Assert.Equal(ti[r], averaged[r], 9);
        double extended = 0, basic = 0;
        double[] basicWeights = { 0.13, 0.14, 0.11, 0.12, 0.19, 0.17, 0.14 };
        for (int r = 0; r < 7; r++)
        {
            // Extended mode subtracts, for each band except the last, its pair weight times the
            // geometric mean of its index and the next band's.
            extended += Alpha[r] * ti[r] - (r < 6 ? Beta[r] * Math.Sqrt(ti[r] * ti[r + 1]) : 0);
            // The Basic weights sum to 1.00, so equal indices would pass through unchanged.
            basic += basicWeights[r] * ti[r];
        }
        double total;
        LinkCalculator.ComputeAggregateLoss(matrix, LinkCalculator.ComputeMode.Extended, out total);
        Assert.Equal(extended, total, 8);   // -15/14 summed 14 times leaves 6e-17, whose root shows
        LinkCalculator.ComputeAggregateLoss(matrix, LinkCalculator.ComputeMode.Basic, out total);
        Assert.Equal(basic, total, 9);
    }

    [Fact]
    public void LevelsBecomeProbabilitiesAndInterferenceRatios()
    {
        double[] levels = { 50, 60, 80, 20, 100, 97, 12 };
        double[] probability, ratio;
        // A level x in dB becomes q / (1 + q) with q = 10^(x / 10): 0 gives 0.5, 10 gives 10/11
        // and -10 gives 1/11. Only the first three entries are checked.
        LinkCalculator.DbToProbability(new double[] { 0, 10, -10, 3, 0, 0, 0 }, out probability);
        Assert.Equal(0.5, probability[0], 12);
        Assert.Equal(10 / 11.0, probability[1], 12);
        Assert.Equal(1 / 11.0, probability[2], 12);
        LinkCalculator.ComputeInterferenceRatio(levels, out ratio);
        double[] threshold = { 46, 27, 12, 6.5, 7.5, 8, 12 };
        double[] masking = { 0, 0.0001, 0.000316, 0.01, 0, 0.1, 0.1 };   // by the level of the band below
        for (int b = 0; b < 7; b++)
        {
            // Masking in a band scales with the level of the band below. For band 1 that is 0.0001
            // * 10^((50 - 60) / 10) = 1e-5, and band 0 has none.
            double mask = b == 0 ? 0 : masking[b] * Math.Pow(10, (levels[b - 1] - levels[b]) / 10);
            Assert.Equal(1 / (1 + Math.Pow(10, (threshold[b] - levels[b]) / 10) + mask), ratio[b], 12);
        }
    }

    [Fact]
    public void ReverberationFormulasInvertEachOther()
    {
        var atmosphere = new SpeedAwareCache(new AirAbsorptionModel(), LogResolutionFactory.Create()) { Humidity = 50 };
        // The test uses one air attenuation m for both 1000 and 2000 Hz, so the reverberation
        // formulas must give the same air term at either frequency for this atmosphere.
        double m = 0.068096 / 50;
        double eyring = LinkCalculator.EyringReverbTime(1000, 0.2, 60, 94, atmosphere);
        // Eyring: 0.163 V / (m V - S ln(1 - a)). The next line requires EyringAbsorption to give
        // back a = 0.2 from that time.
        Assert.Equal(0.163 * 60 / (m * 60 - 94 * Math.Log(0.8)), eyring, 12);
        Assert.Equal(0.2, LinkCalculator.EyringAbsorption(1000, eyring, 60, 94, atmosphere), 12);
        // In the Sabine form the air term enters as 4 m V beside S a.
        Assert.Equal(0.163 * 60 / (94 * 0.2 + 4 * m * 60), LinkCalculator.SabineReverbTimeWithAir(2000, 0.2, 60, 94, atmosphere), 12);
        double sabine = LinkCalculator.SabineReverbTime(0.1, 60, 94);
        // 0.163 * 60 / (94 * 0.1) = 9.78 / 9.4, about 1.040 s, and SabineAbsorption must give back
        // 0.1.
        Assert.Equal(9.78 / 9.4, sabine, 12);
        Assert.Equal(0.1, LinkCalculator.SabineAbsorption(sabine, 60, 94), 12);
    }

    [Theory]
    [InlineData(0.01, 0.06, 0.01, 1.0, 0.498424)]   // 1 - e^-0.69
    [InlineData(0.0, 0.06, 0.01, 1.0, 0.498424)]    // window cut to start at the delay
    [InlineData(0.02, 0.07, 0.01, 0.5, -1.0)]
    [InlineData(0.0, 0.01, 0.01, 1.0, 0.0)]         // ends at the delay
    [InlineData(0.05, 0.04, 0.01, 1.0, 0.0)]        // start after end
    [InlineData(0.0, 1.0, 0.01, 0.0, 0.0)]          // no reverberation time
    public void ExposureFractionOfTheDecay(double start, double end, double delay, double T, double expected)
    {
        // A negative expectation means the value is computed here from the decay formula. For the
        // third row that is e^-0.276 - e^-1.656, about 0.568.
        if (expected < 0) expected = Math.Exp(-13.8 * (start - delay) / T) - Math.Exp(-13.8 * (end - delay) / T);
        Assert.Equal(expected, LinkCalculator.ComputeExposureFraction(start, end, delay, T), 6);
    }

    [Fact]
    public void StartTimeAndReverberantEnergyLimits()
    {
        Assert.Equal(0.015, LinkCalculator.ComputeStartTime(0.010, 0.010, 60), 12);
        // A direct delay of 0.05 s gives 0.002 * sqrt(60), about 0.0155 s. The first case expects
        // 0.015 and the third, with 0 as last argument, expects 0.026.
        Assert.Equal(0.002 * Math.Sqrt(60), LinkCalculator.ComputeStartTime(0.05, 0.010, 60), 12);
        Assert.Equal(0.026, LinkCalculator.ComputeStartTime(0.05, 0.001, 0), 12);
        Assert.Equal(0.9 * 2 * 1 * 4 / (0.163 * 60), LinkCalculator.ComputeReverberantEnergy(0.1, 2, 1, 60), 12);
        Assert.Equal(0.0, LinkCalculator.ComputeReverberantEnergy(1.0, 2, 1, 60));
        // Absorption 1 or 0, or a volume of 0, each give zero reverberant energy. Otherwise (1 -
        // a) * P * T * 4 / (0.163 V) applies, here about 0.736.
        Assert.Equal(0.0, LinkCalculator.ComputeReverberantEnergy(0.0, 2, 1, 60));
        Assert.Equal(0.0, LinkCalculator.ComputeReverberantEnergy(0.1, 2, 1, 0));
    }

    [Theory]
    [InlineData(0.9482, 1.0)]
    [InlineData(0.2, -1.0)]
    [InlineData(0.99, 1.0)]      // below the lower clamp
    [InlineData(0.05, 100.0)]    // above the upper clamp
    [InlineData(1.0, 0.0)]
    [InlineData(0.0, 100.0)]
    public void LinkQualityFromTheIndex(double index, double expected)
    {
        // Quality is e^((0.9482 - index) / 0.1845) held between 1 and 100. Index 1 is expected to
        // give 0 and index 0 to give 100.
        if (expected < 0) expected = Math.Exp((0.9482 - index) / 0.1845);
        Assert.Equal(expected, LinkCalculator.ComputeLinkQuality(index), 9);
    }

    [Theory]
    [InlineData(1.5, 1.0)]
    [InlineData(0.05, 0.0)]
    [InlineData(0.5, 0.69897000433601886)]
    public void LogScore(double value, double expected)
    {
        // The three cases agree with log10(10 * value) held to 0..1: 0.5 gives log10 5, about
        // 0.699, 0.05 gives -0.30, raised to 0, and 1.5 gives 1.18, lowered to 1.
        Assert.Equal(expected, LinkCalculator.ComputeLogScore(value), 12);
    }
}
