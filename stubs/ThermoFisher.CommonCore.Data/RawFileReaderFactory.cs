// Stand-in for Thermo's RawFileReader library. A "RAW file" here is a JSON description of one (see
// stubs/data): the values all come from that file, and the scan range and counts from its scan list.
using System.Text.Json;
using System.Text.Json.Serialization;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business;

public static class RawFileReaderFactory
{
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Never throws: a file that is not a RAW description opens with IsOpen false and IsError true.
    /// </summary>
    public static IRawDataPlus ReadFile(string path)
    {
        try
        {
            var rawFile = JsonSerializer.Deserialize<RawFile>(File.ReadAllText(path), s_jsonOptions)
                          ?? throw new JsonException("empty description");
            rawFile.Open(path);
            return rawFile;
        }
        catch (Exception e)
        {
            return new RawFile { FileError = $"Not a RAW file description: {e.Message}" };
        }
    }
}

public class RawScan
{
    public ScanFilter Filter { get; set; } = new();
    public ScanStatistics Statistics { get; set; } = new();
    public double[] Positions { get; set; } = [];
    public double[] Intensities { get; set; } = [];
    public CentroidStream Centroids { get; set; } = new();
    public NoiseAndBaseline[] Noise { get; set; } = [];
    public string[] Trailer { get; set; } = [];
}

public class RawFile : IRawDataPlus
{
    public bool IsOpen { get; private set; }
    public bool IsError => FileError != null;
    public string? FileError { get; set; }
    public string FileName { get; private set; } = "";
    public string ComputerName { get; set; } = "";
    public string[] UserLabel { get; set; } = [];
    public DateTime CreationDate { get; set; }
    public string CreatorId { get; set; } = "";
    /// <summary>
    /// This stub stores the flag but never reads it, whereas in the library it decides whether
    /// reference and exception peaks come back with scan data.
    /// </summary>
    public bool IncludeReferenceAndExceptionData { get; set; }
    public FileHeader FileHeader { get; set; } = new();
    public AutoSamplerInformation AutoSamplerInformation { get; set; } = new();
    public SampleInformation SampleInformation { get; set; } = new();
    public InstrumentData InstrumentData { get; set; } = new();
    public string[] InstrumentMethods { get; set; } = [];
    public string[] InstrumentNames { get; set; } = [];
    public string[] InstrumentFriendlyNames { get; set; } = [];
    public Device[] Instruments { get; set; } = [];
    public double MassResolution { get; set; }
    public HeaderItem[] TrailerExtraHeader { get; set; } = [];
    public List<RawScan> Scans { get; set; } = [];

    public bool HasInstrumentMethod => InstrumentMethods.Length > 0;
    public int InstrumentMethodsCount => InstrumentMethods.Length;
    public bool HasMsData => Scans.Count > 0;
    public int InstrumentCount => Instruments.Length;
    public RunHeader RunHeaderEx { get; private set; } = new();

    internal void Open(string path)
    {
        FileName = Path.GetFullPath(path);
        var stats = Scans.Select(s => s.Statistics).ToList();
        RunHeaderEx = new RunHeader
        {
            FirstSpectrum = Math.Min(1, Scans.Count),
            LastSpectrum = Scans.Count,
            SpectraCount = Scans.Count,
            StartTime = stats.FirstOrDefault()?.StartTime ?? 0,
            EndTime = stats.LastOrDefault()?.StartTime ?? 0,
            LowMass = stats.Select(s => s.LowMass).DefaultIfEmpty().Min(),
            HighMass = stats.Select(s => s.HighMass).DefaultIfEmpty().Max(),
            MassResolution = MassResolution
        };
        IsOpen = true;
    }

    public string[] GetAllInstrumentFriendlyNamesFromInstrumentMethod() => InstrumentFriendlyNames;
    public string[] GetAllInstrumentNamesFromInstrumentMethod() => InstrumentNames;
    public string GetInstrumentMethod(int index) => InstrumentMethods[index];
    public int GetInstrumentCountOfType(Device type) => Instruments.Count(d => d == type);
    public Device GetInstrumentType(int index) => Instruments[index];
    public InstrumentData GetInstrumentData() => InstrumentData;
    public HeaderItem[] GetTrailerExtraHeaderInformation() => TrailerExtraHeader;

    /// <summary>
    /// A description holds one device's scans, so there is nothing to switch to.
    /// </summary>
    public void SelectInstrument(Device type, int number)
    {
    }

    // Scan numbers run from 1 in the order of the description's scan list.
    private RawScan Scan(int scanNumber) => Scans[scanNumber - 1];

    public ScanFilter GetFilterForScanNumber(int scanNumber) => Scan(scanNumber).Filter;
    public ScanStatistics GetScanStatsForScanNumber(int scanNumber) => Scan(scanNumber).Statistics;

    public SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics? stats) =>
        new() { Positions = Scan(scanNumber).Positions, Intensities = Scan(scanNumber).Intensities };

    /// <summary>
    /// The flag is ignored and the stored stream comes back either way, whereas the library leaves
    /// reference and exception peaks out when it is false.
    /// </summary>
    public CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks) =>
        Scan(scanNumber).Centroids;

    public AdvancedPacketData GetAdvancedPacketData(int scanNumber) => new() { NoiseData = Scan(scanNumber).Noise };

    public LogEntry GetTrailerExtraInformation(int scanNumber) =>
        new() { Labels = TrailerExtraHeader.Select(h => h.Label).ToArray(), Values = Scan(scanNumber).Trailer };

    public void Dispose()
    {
        IsOpen = false;
    }
}
