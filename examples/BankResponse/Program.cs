/*
 * Loads one filter-bank file, evaluates the bank on the medium log-resolution grid and writes one
 * formatted line per band to standard output, with errors going to standard error. It returns 0 on
 * success, 1 when the file cannot be read or decoded, and 2 when not exactly one argument is
 * given.
 */
using System;
using System.Globalization;
using Acoustics;

namespace BankResponse
{
    /// <summary>
    /// Reads a filter-bank text file and prints the bank's total response on the 1/3-octave grid:
    /// one line per band with centre frequency (Hz), level (dB) and phase (degrees).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: BankResponse <filter-bank file>");
                // Exit code 2 marks a usage error, so it stays apart from the read failures below,
                // which return 1.
                return 2;
            }
            UnityFilterSet bank;
            VariableInfo info;
            try
            {
                // Any result other than ReservedMode.First counts as a failure. The message in
                // info.Label has its carriage returns turned into the platform's line breaks
                // before printing.
                if (FilterFileCodec.ReadFilterBankFile(args[0], out bank, out info) != ReservedMode.First)
                {
                    Console.Error.WriteLine(info.Label.Replace("\r", Environment.NewLine).Trim());
                    return 1;
                }
            }
            catch (System.IO.IOException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            // The curve is evaluated on the grid made here, and ExportData hands back that grid in
            // bands, so the loop below walks the same band count as levels and phases.
            SplineCurve curve = bank.CreateCurve(LogResolutionFactory.Create(LogResolutionFactory.LogResolutionPreset.Medium));
            SpectrumGrid bands;
            double[] levels, phases;
            double delay;
            curve.ExportData(out bands, out levels, out phases, out delay);
            for (int i = 0; i < bands.BandCount; i++)
            {
                // The invariant culture keeps the decimal point a dot on any locale. Phases come
                // out in radians and are printed in degrees, so pi/2 prints as 90.0.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,10:F1} Hz {1,8:F2} dB {2,8:F1} deg",
                    bands.BandFrequency(i), levels[i], phases[i] * 180.0 / Math.PI));
            }
            return 0;
        }
    }
}
