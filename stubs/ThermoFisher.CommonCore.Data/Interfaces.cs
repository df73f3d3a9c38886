// Stand-in for Thermo's RawFileReader library: the interfaces ThermoAccess names, with the members it calls.
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces;

/// <summary>
/// Empty here, whereas the library's thread manager hands out per-thread IRawDataPlus accessors
/// through CreateThreadAccessor.
/// </summary>
public interface IRawFileThreadManager : IDisposable
{
}

public interface IRawDataPlus : IDisposable
{
    bool IsOpen { get; }
    bool IsError { get; }
    string? FileError { get; }
    string FileName { get; }
    string ComputerName { get; }
    string[] UserLabel { get; }
    DateTime CreationDate { get; }
    string CreatorId { get; }
    bool HasInstrumentMethod { get; }
    int InstrumentMethodsCount { get; }
    bool HasMsData { get; }
    int InstrumentCount { get; }
    bool IncludeReferenceAndExceptionData { get; set; }
    FileHeader FileHeader { get; }
    AutoSamplerInformation AutoSamplerInformation { get; }
    SampleInformation SampleInformation { get; }
    RunHeader RunHeaderEx { get; }

    string[] GetAllInstrumentFriendlyNamesFromInstrumentMethod();
    string[] GetAllInstrumentNamesFromInstrumentMethod();
    string GetInstrumentMethod(int index);
    int GetInstrumentCountOfType(Device type);
    Device GetInstrumentType(int index);
    void SelectInstrument(Device type, int number);
    InstrumentData GetInstrumentData();
    HeaderItem[] GetTrailerExtraHeaderInformation();

    ScanFilter GetFilterForScanNumber(int scanNumber);
    ScanStatistics GetScanStatsForScanNumber(int scanNumber);
    SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics? stats);
    CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks);
    AdvancedPacketData GetAdvancedPacketData(int scanNumber);
    LogEntry GetTrailerExtraInformation(int scanNumber);
}
