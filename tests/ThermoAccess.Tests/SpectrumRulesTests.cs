/*
 * Checks how PeakUtils.CreatePeaks turns a profile fragment into one peak with an apex mass, an
 * apex intensity and two half widths at half maximum. It also checks how SpectrumUtils refines a
 * mass from the most intense nearby peak in a master scan. The expected numbers are worked by hand
 * from the input arrays.
 */
using ThermoAccess.Model;
using ThermoAccess.Util;

namespace ThermoAccess.Tests;

public class PeakUtilsTests
{
    [Fact]
    public void AGaussianProfileGivesItsRefinedApexAndHalfWidths()
    {
        // Eleven masses from 99.99 to 100.09 in steps of 0.01 sample a Gaussian centred at 100.043
        // with sigma 0.01.
        var masses = Enumerable.Range(0, 11).Select(i => 99.99 + i * 0.01).ToArray();
        var intensities = masses.Select(m => 1000 * Math.Exp(-Math.Pow(m - 100.043, 2) / (2 * 0.01 * 0.01))).ToArray();

        var peak = Assert.Single(PeakUtils.CreatePeaks(intensities, masses));

        // The apex mass is refined off the sample grid to 100.043, but the apex intensity stays
        // the sampled value at index 5 (100.04).
        Assert.Equal(100.043, peak.apexMoZ, 9);
        Assert.Equal(intensities[5], peak.apexIntensity);
        // For a Gaussian the half width is sigma·√(2·ln 2), which is 0.01·1.1774 ≈ 0.0118.
        Assert.Equal(0.0118, peak.leftHwhm, 0.001);
        Assert.Equal(0.0118, peak.rightHwhm, 0.001);
    }

    [Fact]
    public void AnApexAtTheEdgeIsMeasuredOnItsOnlySide()
    {
        var peak = Assert.Single(PeakUtils.CreatePeaks([100, 80, 40, 10], [10.0, 10.1, 10.2, 10.3]));

        Assert.Equal(10.0, peak.apexMoZ);
        // Half of 100 is 50, which is crossed between 80 at 10.1 and 40 at 10.2. That gives 10.1 +
        // 0.1·30/40 = 10.175, a right width of 0.175, which is then mirrored to the left side.
        Assert.Equal(0.175, peak.rightHwhm, 9);
        Assert.Equal(peak.rightHwhm, peak.leftHwhm);
    }

    [Fact]
    public void AZeroNeighbourKeepsTheSampledApexAndMeasuresBothHalfWidths()
    {
        var peak = Assert.Single(PeakUtils.CreatePeaks([0, 100, 40, 10], [10.0, 10.1, 10.2, 10.3]));

        // The zero neighbour keeps 10.1 as the apex. On the left, 50 lies halfway from 0 to 100,
        // giving 0.05. On the right, 10.1 + 0.1·(100−50)/(100−40) gives 0.1·50/60.
        Assert.Equal([10.1, 0.05, 0.1 * 50 / 60], new[] { peak.apexMoZ, peak.leftHwhm, peak.rightHwhm }, new RoundedComparer());
    }

    [Fact]
    public void ShortFragmentsGetASimpleSymmetricHalfWidth()
    {
        var twoPoints = Assert.Single(PeakUtils.CreatePeaks([50, 100], [20.0, 20.1]));
        var apexFirst = Assert.Single(PeakUtils.CreatePeaks([100, 50], [30.0, 30.1]));

        // Two points give the spacing 0.1 on both sides. With the apex first, both sides get
        // 0.001.
        Assert.Equal([20.1, 0.1, 0.1], new[] { twoPoints.apexMoZ, twoPoints.leftHwhm, twoPoints.rightHwhm }, new RoundedComparer());
        Assert.Equal([30.0, 0.001, 0.001], new[] { apexFirst.apexMoZ, apexFirst.leftHwhm, apexFirst.rightHwhm }, new RoundedComparer());
    }

    [Fact]
    public void WithoutAHalfMaximumCrossingTheSpanIsUsedAndAZeroSpanThrows()
    {
        var peak = Assert.Single(PeakUtils.CreatePeaks([90, 100, 90], [5.0, 5.1, 5.2]));

        // The intensity never falls to 50, so the distance to each edge, 0.1, is used. With all
        // masses equal that distance is 0, and the call throws.
        Assert.Equal(0.1, peak.leftHwhm, 9);
        Assert.Equal(0.1, peak.rightHwhm, 9);
        Assert.Throws<ThermoAccessException>(() => PeakUtils.CreatePeaks([90, 100, 90], [5.0, 5.0, 5.0]));
    }

    [Fact]
    public void ArraysOfDifferentLengthAreRejected()
    {
        Assert.Throws<ThermoAccessException>(() => PeakUtils.CreatePeaks([1, 2, 1], [1.0, 2.0]));
    }

    /// <summary>
    /// GetHashCode returns 0 for every value, so equality is decided only by the 1e-9 tolerance in
    /// Equals.
    /// </summary>
    private class RoundedComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-9;
        public int GetHashCode(double value) => 0;
    }
}

public class SpectrumUtilsTests
{
    /// <summary>
    /// Builds a spectrum with an empty header from just the given masses and intensities.
    /// </summary>
    private static Spectrum Master(double[] mz, float[] intensities) => new(new SpectrumHeader(), new SpectrumData(mz, intensities));

    [Fact]
    public void TheMostIntensePeakWithin50PpmRefinesTheMass()
    {
        // 50 ppm of 500 is ±0.025, so 499.97 and 500.03 fall outside the window. Of 499.99 (100)
        // and 500.01 (300), the more intense one wins, even though 499.97 has 900.
        var master = Master([499.97, 499.99, 500.01, 500.03], [900, 100, 300, 50]);

        Assert.Equal(500.01, SpectrumUtils.ExtractMassFromMasterScan(500, master));
        // No peak near 600, or no peak at all, gives null.
        Assert.Null(SpectrumUtils.ExtractMassFromMasterScan(600, master));
        Assert.Null(SpectrumUtils.ExtractMassFromMasterScan(500, Master([], [])));
    }
}
