/*
 * Runs the built program as a child process for the jobs that never open a server connection. It
 * checks exit codes and log text for usage, metadata display, read-only parsing, skipping parts
 * and unusable input files. Each test gets back the exit code and the combined output from
 * Launcher.Run.
 */
namespace ThermoAccess.Tests;

/// <summary>
/// The jobs that need no serializer server, run as a user runs them.
/// </summary>
public class ProgramJobsTests
{
    [Theory]
    [InlineData("--help")]
    [InlineData("-d")]
    public void UsageIsPrintedWithTheExamplesAndTheExitCodeIsOne(string arg)
    {
        // "-d" given without an input file still fails argument parsing, so both arguments print
        // the usage text and exit with 1.
        var (exitCode, output) = Launcher.Run(arg);

        Assert.Equal(1, exitCode);
        Assert.Contains("Display metadata only", output);
        Assert.Contains("ThermoAccess --centroid 2 --input test.raw --noise", output);
        Assert.Contains("ERROR Parsing Parameters", output);
    }

    [Fact]
    public void DisplayMetadataLogsTheRawFileValuesAndParsesNothing()
    {
        // "-d" displays metadata only, so the log must hold the raw file's values but never the
        // conversion banner.
        var (exitCode, output) = Launcher.Run("-i", Launcher.Sample("dda_run.raw"), "-d", "-m", "-s");

        Assert.Equal(0, exitCode);
        Assert.Contains("Instrument model\tQ Exactive Plus Orbitrap", output);
        Assert.Contains("Sample Name \tHeLa_QC_200ng", output);
        Assert.Contains("Next InstrumentMethods 1 On 1 : \nEASY-nLC 1200 gradient 60 min", output);
        Assert.Contains("Number of scans: 6", output);
        Assert.Contains("Field 4 = Scan Event: storing data of type Int", output);
        Assert.DoesNotContain("Convert Thermo Raw file", output);
    }

    [Fact]
    public void ReadOnlyBuildsEveryScanAndTheMetadataAndCreatesNothing()
    {
        var dir = Launcher.TempDir();
        // The sample is copied into a fresh temporary folder so that any file the run creates next
        // to it would show up in the Single check below.
        File.Copy(Launcher.Sample("dda_run.raw"), Path.Combine(dir, "dda_run.raw"));

        // "-r" reads and builds everything without writing. "-f 1" and "-n" make sure the fitted
        // and noise paths are exercised too.
        var (exitCode, output) = Launcher.Run("-i", Path.Combine(dir, "dda_run.raw"), "-r", "-f", "1", "-n");

        Assert.Equal(0, exitCode);
        Assert.Contains("Write Scans", output);
        Assert.Contains("Create MzdbMetaData", output);
        Assert.DoesNotContain("ERROR", output);
        // No connection attempt shows that read-only mode never reaches the server.
        Assert.DoesNotContain("Connection attempt", output);
        Assert.Single(Directory.GetFiles(dir));
    }

    [Theory]
    [InlineData("-m", "Write Scans", "Create MzdbMetaData")]
    [InlineData("-s", "Create MzdbMetaData", "Write Scans")]
    public void SkippedPartsAreNotParsed(string skip, string done, string skipped)
    {
        // "-m" skips the metadata and "-s" skips the scans. In each case the other part is still
        // built, and the log message of the skipped one never appears.
        var (_, output) = Launcher.Run("-i", Launcher.Sample("dda_run.raw"), "-r", skip);

        Assert.Contains(done, output);
        Assert.DoesNotContain(skipped, output);
    }

    [Theory]
    [InlineData("missing.raw", "The file doesn't exist in the specified location")]
    [InlineData("../../README.md", "Unable to access the RAW file using the RawFileReader class!")]
    [InlineData("empty_run.raw", "No scan found in RAW file, STOP parse process.")]
    public void UnusableRawFilesAreReportedAndNothingIsConnected(string file, string message)
    {
        // Each case fails before any server contact. The cases are a path that does not exist, a
        // text file the reader cannot open, and a raw file with no scans.
        var (exitCode, output) = Launcher.Run("-i", Launcher.Sample(file));

        Assert.Equal(1, exitCode);
        Assert.Contains(message, output);
        Assert.DoesNotContain("Connection attempt", output);
    }
}
