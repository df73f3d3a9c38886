/*
 * Refines a monoisotopic m/z using a master scan's peak list. It picks the most intense peak with
 * positive intensity strictly within ±50 ppm and returns that peak's m/z. It returns null when
 * either array is empty or no peak qualifies.
 */
using ThermoAccess.Model;
using ThermoFisher.CommonCore.Data;

namespace ThermoAccess.Util;

public class SpectrumUtils
{
    public static double? ExtractMassFromMasterScan(double monoIsotopicMz, Spectrum masterScan)
    {
        var massesWindow = masterScan.GetData().GetPeaksMz();
        var intWindow = masterScan.GetData().GetPeaksIntensity();

        if (massesWindow.IsNullOrEmpty() || intWindow.IsNullOrEmpty())
        {
            return default;
        }

        double refinedMass = 0;
        float refinedIntensity = 0;

        const double PPM = 50;

        // For 500 m/z, the delta is 0.025, giving a window of 499.975 to 500.025.
        var delta = (monoIsotopicMz * PPM) / 1000000;
        var minMass = monoIsotopicMz - delta;
        var maxMass = monoIsotopicMz + delta;

        for (var i = 0; i < massesWindow.Length; i++)
        {
            var mass = massesWindow[i];
            var intres = intWindow[i];

            if (mass > minMass && mass < maxMass && intres > 0 && intres > refinedIntensity)
            {
                refinedMass = mass;
                refinedIntensity = intres;
            }
        }

        if (refinedMass > 0)
        {
            return refinedMass;
        }

        return default;
    }
}
