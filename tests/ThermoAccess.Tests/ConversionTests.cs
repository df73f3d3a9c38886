/*
 * Runs the program through Launcher on the sample DDA RAW description, each run against its own
 * ServerProcess, and checks the text output it leaves behind. Convert builds the argument list and
 * returns the lines, Spectrum turns one scan's line into a field map, and MetaData picks out one
 * metadata list's line by name. The tests pass different options and compare modes, peak counts,
 * precursor values, CV params and metadata against the values of that sample.
 */
namespace ThermoAccess.Tests;

/// <summary>
/// Conversions of the sample DDA run through the stand-in serializer server, read back from the
/// text file the server writes: a line per spectrum, then a line per metadata list.
/// </summary>
public class ConversionTests
{
    /// <summary>
    /// Input, output and server port come first, and the caller's options are spread after them.
    /// The server is disposed when the method returns, after Run has finished. If no output file
    /// appears, Lines is empty, so the content asserts fail instead of the read throwing.
    /// </summary>
    private static (string Output, string[] Lines) Convert(params string[] options)
    {
        using var server = new ServerProcess();
        var mzdb = Path.Combine(Launcher.TempDir(), "out.mzdb");
        var (_, output) = Launcher.Run(["-i", Launcher.Sample("dda_run.raw"), "-o", mzdb, "-p", server.Port.ToString(), .. options]);
        return (output, File.Exists(mzdb) ? File.ReadAllLines(mzdb) : []);
    }

    /// <summary>
    /// Each spectrum line is split on tabs, its tag is dropped, and each field is split at its
    /// first '=' only, so a field such as params=MS:1000511=1,... keeps its value whole. Single
    /// throws unless exactly one line has the requested scan number, and a field with no '=' or a
    /// repeated key throws while the map is built.
    /// </summary>
    private static Dictionary<string, string> Spectrum(string[] lines, int scan)
    {
        return lines.Where(l => l.StartsWith("spectrum\t"))
            .Select(l => l.Split('\t').Skip(1).Select(f => f.Split('=', 2)).ToDictionary(p => p[0], p => p[1]))
            .Single(f => f["scan"] == scan.ToString());
    }

    /// <summary>
    /// The trailing tab keeps one list name from matching another that merely starts with it, and
    /// Single needs exactly one such line.
    /// </summary>
    private static string MetaData(string[] lines, string list) => lines.Single(l => l.StartsWith(list + "\t"));

    [Fact]
    public void EveryScanIsWrittenAsAcquiredThenTheMetadataBesideTheInput()
    {
        // A unique name keeps this copy and its output apart from other files in BinDir. The input
        // is passed as a bare file name with no -o, so the output is looked for as name.mzdb in
        // the same directory.
        var name = $"run_{Guid.NewGuid():N}";
        File.Copy(Launcher.Sample("dda_run.raw"), Path.Combine(Launcher.BinDir, name + ".raw"));
        try
        {
            using (var server = new ServerProcess(Launcher.BinDir))
            {
                Launcher.Run("-i", name + ".raw", "-p", server.Port.ToString());
            }
            var lines = File.ReadAllLines(Path.Combine(Launcher.BinDir, name + ".mzdb"));

            Assert.Equal("mzdb DDA acquisition", lines[0]);
            // With neither -c nor -f given, scans 1 and 4 come out profile and the other four come
            // out centroid.
            Assert.Equal(["profile", "centroid", "centroid", "profile", "centroid", "centroid"],
                Enumerable.Range(1, 6).Select(scan => Spectrum(lines, scan)["mode"]));
            // Scan 1 has 33 peaks in profile, against 3 once it is centroided or fitted in the
            // tests below. Noise is 0 because -n was not passed; with -n it is 3.
            Assert.Equal(["1", "33", "0"], new[] { "id", "peaks", "noise" }.Select(k => Spectrum(lines, 1)[k]));
            Assert.Contains(lines, l => l.StartsWith("userTerms\t"));
            // The file must end with the closing line, so output cut short before that line fails
            // here.
            Assert.Equal("closed", lines[^1]);
        }
        finally
        {
            // This runs even when the conversion or an assert fails. File.Delete does not throw
            // for a missing file, such as an output that was never written.
            File.Delete(Path.Combine(Launcher.BinDir, name + ".raw"));
            File.Delete(Path.Combine(Launcher.BinDir, name + ".mzdb"));
        }
    }

    [Fact]
    public void CentroidLevelsTakeTheCentroidStreamOfProfileScansThatHaveOne()
    {
        // With -c 1,2, scan 1, profile in a default run, is written as centroid with 3 peaks
        // instead of 33. Scan 4, also profile by default, stays profile under the same option, and
        // scan 2 stays centroid.
        var (_, lines) = Convert("-c", "1,2");

        Assert.Equal(["centroid", "3"], new[] { "mode", "peaks" }.Select(k => Spectrum(lines, 1)[k]));
        Assert.Equal("profile", Spectrum(lines, 4)["mode"]);
        Assert.Equal("centroid", Spectrum(lines, 2)["mode"]);
    }

    [Theory]
    [InlineData("1")]
    [InlineData("1", "-c", "1")]
    public void FittedLevelsGetFittedPeaksWithHalfWidths(params string[] fitted)
    {
        // The theory's values are spread after -f, giving -f 1 and -f 1 -c 1. Both must fit scan 1
        // to 3 peaks with a half width of 3, so adding -c 1 does not change the fitted result,
        // while scan 2 keeps centroid with hwhm 0.
        var (_, lines) = Convert(["-f", .. fitted]);

        Assert.Equal(["fitted", "3", "3"], new[] { "mode", "peaks", "hwhm" }.Select(k => Spectrum(lines, 1)[k]));
        Assert.Equal(["centroid", "0"], new[] { "mode", "hwhm" }.Select(k => Spectrum(lines, 2)[k]));
    }

    [Fact]
    public void NoiseIsSentOnRequest()
    {
        // Scan 1 reports 3 noise entries here, against 0 in a run without -n.
        var (_, lines) = Convert("-n");

        Assert.Equal("3", Spectrum(lines, 1)["noise"]);
    }

    [Fact]
    public void DiaRunsAreCreatedAsSwathAcquisitions()
    {
        // Only the header line is checked; a default run writes "mzdb DDA acquisition" there.
        var (_, lines) = Convert("-a", "DIA");

        Assert.Equal("mzdb SWATH acquisition", lines[0]);
    }

    [Theory]
    [InlineData("-m", true, false)]
    [InlineData("-s", false, true)]
    public void SkippedPartsAreNotSent(string skip, bool hasSpectra, bool hasMetaData)
    {
        // With -m the spectra are still written but not the runs list, which serves here as the
        // marker for metadata; with -s it is the reverse. Either way the file still ends with the
        // closing line.
        var (_, lines) = Convert(skip);

        Assert.Equal(hasSpectra, lines.Any(l => l.StartsWith("spectrum\t")));
        Assert.Equal(hasMetaData, lines.Any(l => l.StartsWith("runs\t")));
        Assert.Equal("closed", lines[^1]);
    }

    [Fact]
    public void PrecursorMzIsTheMonoisotopicOrReactionMassRefinedOnTheMasterScan()
    {
        var (_, lines) = Convert();

        // A dash marks a field with no value. Scan 1 is a full MS scan, as its filter string in
        // the next test shows, so it has neither value. Scan 3 has a precursor m/z but no charge,
        // and scan 6 is checked for its m/z only.
        Assert.Equal(["-", "-"], new[] { "precursorMz", "charge" }.Select(k => Spectrum(lines, 1)[k]));
        Assert.Equal(["445.12", "2"], new[] { "precursorMz", "charge" }.Select(k => Spectrum(lines, 2)[k]));
        Assert.Equal(["524.265", "-"], new[] { "precursorMz", "charge" }.Select(k => Spectrum(lines, 3)[k]));
        Assert.Equal(["816.41", "3"], new[] { "precursorMz", "charge" }.Select(k => Spectrum(lines, 5)[k]));
        Assert.Equal("702.3405", Spectrum(lines, 6)["precursorMz"]);
    }

    [Fact]
    public void SpectrumScanAndPrecursorParamsCarryTheirValuesAndUnits()
    {
        var (_, lines) = Convert();

        // Params are comma-separated entries, each an accession with an optional =value and an
        // optional @unit accession, as in MS:1000016=0.51@UO:0000031. Superset allows extra
        // entries, so only the presence of these is checked.
        Assert.Superset(new HashSet<string>
        {
            "MS:1000511=1", "MS:1000579", "MS:1000130", "MS:1000128", "MS:1000504=445.12@MS:1000040",
            "MS:1000505=1000000", "MS:1000528=445.1@MS:1000040", "MS:1000795", "MS:1000016=0.51@UO:0000031",
            "MS:1000512=FTMS + p NSI Full ms [350.0000-1800.0000]", "MS:1000616=1", "MS:1000927=12.5@UO:0000028",
            "MS:1000501=350@MS:1000040", "MS:1000500=1800@MS:1000040"
        }, Spectrum(lines, 1)["params"].Split(',').ToHashSet());
        Assert.Contains("MS:1001581=-45", Spectrum(lines, 4)["params"].Split(','));
        Assert.Superset(new HashSet<string>
        {
            "MS:1000580", "MS:1000127", "MS:1000827=445.12@MS:1000040", "MS:1000828=1@MS:1000040",
            "MS:1000829=1@MS:1000040", "MS:1000744=445.12@MS:1000040", "MS:1000041=2", "MS:1000422",
            "MS:1000045=30@UO:0000266"
        }, Spectrum(lines, 2)["params"].Split(',').ToHashSet());
        // Scan 3 has no charge param, which matches the dash in its charge field, while scan 2
        // carries MS:1000041=2 beside its charge of 2.
        Assert.DoesNotContain(Spectrum(lines, 3)["params"].Split(','), p => p.StartsWith("MS:1000041"));
    }

    [Fact]
    public void MetadataDescribesTheInstrumentRunSampleSoftwaresAndUsedTerms()
    {
        var (_, lines) = Convert();

        // Each metadata line is the list name, then count=N, then one tab-separated item per
        // entry, written as text{params}. Params are split by commas and, for components, entries
        // are split by '|'.
        Assert.Equal("instrumentConfigurations\tcount=1\tQ Exactive Plus Orbitrap{MS:1002634,instrument method 1,instrument method 2;" +
                     "components=source#1{MS:1000398}|analyzer#2{MS:1000079}|analyzer#3{MS:1000264}}",
            MetaData(lines, "instrumentConfigurations"));
        Assert.Equal("runs\tcount=1\tdda_run@2024-03-05T10:15:30{}", MetaData(lines, "runs"));
        Assert.Equal("samples\tcount=1\tHeLa_QC_200ng{MS:1000001=S-0042,MS:1000005=20,vial=RB12,injection volume=2,dilution factor=1.5}",
            MetaData(lines, "samples"));
        Assert.Equal("softwares\tcount=2\tXcalibur 2.9-290033/2.9.0.2926{MS:1000532}\tThermoAccess 1.0.0{MS:1002333=ThermoAccess}",
            MetaData(lines, "softwares"));
        // Only the start of this line, and the start and end of the source file line, are
        // compared, so the rest of those lines may vary.
        Assert.StartsWith("processingMethods\tcount=1\t1 ThermoAccess{MS:1000530,MS:1001885=", MetaData(lines, "processingMethods"));
        // The path part must begin with '/', that is, an absolute path in Unix form.
        Assert.StartsWith("sourceFiles\tcount=1\tdda_run.raw@/", MetaData(lines, "sourceFiles"));
        Assert.EndsWith("stubs/data{MS:1000563,MS:1000768}", MetaData(lines, "sourceFiles"));
        Assert.Equal("cvList\tcount=1\tpsi_ms", MetaData(lines, "cvList"));
        // Skip(2) drops the list name and count, and the unit accessions must follow in exactly
        // this order.
        Assert.Equal(["MS:1000040", "UO:0000031", "UO:0000028", "UO:0000266"], MetaData(lines, "cvUnits").Split('\t').Skip(2));
        Assert.Contains("\tMS:1001581", MetaData(lines, "cvTerms"));
        // User terms are numbered from 1 and cover the five user params seen in the
        // instrumentConfigurations and samples lines above.
        Assert.Equal("userTerms\tcount=5\t1:instrument method 1\t2:instrument method 2\t3:vial\t4:injection volume\t5:dilution factor",
            MetaData(lines, "userTerms"));
    }
}
