// Stand-in for Thermo's RawFileReader library: the data classes ThermoAccess reads. Each one is filled
// from the JSON description of a RAW file (see RawFileReaderFactory).
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoFisher.CommonCore.Data.Business;

public enum Device
{
    None = -1, MS = 0, MSAnalog, Analog, UV, PDA, Other
}

public class FileHeader
{
    public int Revision { get; set; }
    public DateTime CreationDate { get; set; }
    public string WhoCreatedId { get; set; } = "";
    public string WhoCreatedLogon { get; set; } = "";
    public string FileDescription { get; set; } = "";
    public string FileType { get; set; } = "";
    public int NumberOfTimesCalibrated { get; set; }
    public int NumberOfTimesModified { get; set; }
}

public class AutoSamplerInformation
{
    public string TrayName { get; set; } = "";
    public int TrayIndex { get; set; }
    public int VialIndex { get; set; }
    public string TrayShape { get; set; } = "";
}

public class SampleInformation
{
    public string SampleId { get; set; } = "";
    public string SampleType { get; set; } = "";
    public string SampleName { get; set; } = "";
    public double SampleVolume { get; set; }
    public string Vial { get; set; } = "";
    public double InjectionVolume { get; set; }
    public int RowNumber { get; set; }
    public double DilutionFactor { get; set; }
    public string Comment { get; set; } = "";
    public string[] UserText { get; set; } = [];
    public string InstrumentMethodFile { get; set; } = "";
    public string RawFileName { get; set; } = "";
    public string ProcessingMethodFile { get; set; } = "";
}

public class InstrumentData
{
    public string Model { get; set; } = "";
    public string Name { get; set; } = "";
    public string SerialNumber { get; set; } = "";
    public string SoftwareVersion { get; set; } = "";
    public string HardwareVersion { get; set; } = "";
    public string Units { get; set; } = "";
    public string Flags { get; set; } = "";
}

public class RunHeader
{
    public int FirstSpectrum { get; set; }
    public int LastSpectrum { get; set; }
    public int SpectraCount { get; set; }
    public double StartTime { get; set; }
    public double EndTime { get; set; }
    public double LowMass { get; set; }
    public double HighMass { get; set; }
    public double MassResolution { get; set; }
}

public class HeaderItem
{
    public string Label { get; set; } = "";
    public string DataType { get; set; } = "";
}

public class LogEntry
{
    public string[] Labels { get; set; } = [];
    public string[] Values { get; set; } = [];
}

public class Reaction
{
    public double PrecursorMass { get; set; }
    public double IsolationWidth { get; set; }
    public double CollisionEnergy { get; set; }
    public ActivationType ActivationType { get; set; }
}

public class ScanFilter
{
    public MSOrderType MSOrder { get; set; }
    public MassAnalyzerType MassAnalyzer { get; set; }
    public IonizationModeType IonizationMode { get; set; }
    public PolarityType Polarity { get; set; }
    public TriState CompensationVoltage { get; set; } = TriState.Off;
    public double[] CompensationVoltageValues { get; set; } = [];
    public List<Reaction> Reactions { get; set; } = [];
    public string Text { get; set; } = "";

    public int MassCount => Reactions.Count;

    public Reaction GetReaction(int index)
    {
        return Reactions[index];
    }

    public double CompensationVoltageValue(int index)
    {
        return CompensationVoltageValues[index];
    }

    public override string ToString()
    {
        return Text;
    }
}

public class ScanStatistics
{
    public double TIC { get; set; }
    public double BasePeakMass { get; set; }
    public double BasePeakIntensity { get; set; }
    public double LowMass { get; set; }
    public double HighMass { get; set; }
    public bool IsCentroidScan { get; set; }
    public double StartTime { get; set; }
}

public class SegmentedScan
{
    public double[] Positions { get; set; } = [];
    public double[] Intensities { get; set; } = [];
}

public class CentroidStream
{
    public double[] Masses { get; set; } = [];
    public double[] Intensities { get; set; } = [];
    public int Length => Masses.Length;
}

public class NoiseAndBaseline
{
    public float Mass { get; set; }
    public float Noise { get; set; }
    public float Baseline { get; set; }
}

public class AdvancedPacketData
{
    public NoiseAndBaseline[] NoiseData { get; set; } = [];
}
