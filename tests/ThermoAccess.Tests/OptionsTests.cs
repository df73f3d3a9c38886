/*
 * Checks how the options object turns its comma-separated centroid and fitted level lists into
 * per-level answers, how it recognises DIA mode, and how ToString reports the chosen settings.
 * Each test builds options directly and queries them.
 */
using ThermoAccess.Util;

namespace ThermoAccess.Tests;

public class OptionsTests
{
    [Fact]
    public void FittedLevelsAreRemovedFromCentroidLevels()
    {
        // Level 2 is in both lists, and it comes out as fitted only: a level in the fitted list is
        // not also peak-picked.
        var options = new ThermoAccessOptions { centroid = "1,2", fitted = "2,3" };

        Assert.Equal([true, false, false], new[] { 1, 2, 3 }.Select(options.UsePeakPickingForMs));
        Assert.Equal([false, true, true], new[] { 1, 2, 3 }.Select(options.UseFittedModeForMs));
        // With no list set, every level answers false in both modes.
        Assert.False(new ThermoAccessOptions().UsePeakPickingForMs(1));
        Assert.False(new ThermoAccessOptions().UseFittedModeForMs(1));
    }

    [Fact]
    public void LevelsAreWholeNumbersEmptyPartsAreSkippedAndOtherTextIsRejected()
    {
        // The parentheses, the space and the empty part between the two commas are all tolerated,
        // so only levels 12 and 3 are set and level 1 stays false.
        var options = new ThermoAccessOptions { centroid = "(12,, 3)" };

        Assert.Equal([false, true, true], new[] { 1, 3, 12 }.Select(options.UsePeakPickingForMs));
        // Text that is not a whole number is rejected when a level is queried.
        Assert.Throws<ThermoAccessException>(() => new ThermoAccessOptions { centroid = "1,x" }.UsePeakPickingForMs(1));
    }

    [Theory]
    [InlineData("Dia", true)]
    [InlineData("dda", false)]
    [InlineData(null, false)]
    public void DiaModeIgnoresCase(string? mode, bool isDia)
    {
        // Only "dia" in any letter case counts as DIA mode; "dda" and a null mode both give false.
        Assert.Equal(isDia, new ThermoAccessOptions { acquisitioMode = mode }.IsDiaMode());
    }

    [Fact]
    public void ToStringListsTheChosenOptions()
    {
        var options = new ThermoAccessOptions
        {
            inputFile = "run.raw", acquisitioMode = "dia", skipScans = true, displayMetaData = true, noise = true,
            centroid = "2", fitted = "1", output = "out.mzdb", port = 9000
        };

        // Each chosen option adds one newline-led line. With skipScans set, the "read scans" line
        // is absent, which the default case below shows.
        Assert.Equal("\nParse file: run.raw\nset to DIA mode\nread metadata\nDisplay full metadata\nInclude noise data" +
                     "\nUse peak picking option 2\nCreate fitted spectra for 1\noutput file: out.mzdb\nuse server port: 9000",
            options.ToString());
        // With only the input file set, the output still reports reading both metadata and scans.
        Assert.Equal("\nParse file: run.raw\nread metadata\nread scans", new ThermoAccessOptions { inputFile = "run.raw" }.ToString());
    }
}
