/*
 * Converts the scans of the RAW file into spectra one by one, in ascending scan number, and sends
 * each one to the serializer, followed by its data encoding. For each scan it reads the filter,
 * statistics and trailer, chooses the peak data and mode in CreateSpectrumData, then builds the
 * header with its CV params. For MSn scans the header also gets a precursor whose m/z may be
 * refined against an earlier spectrum. Two dictionaries carry spectra from scan to scan for that
 * refinement, so scans must be handled in order. The distinct ionization and analyzer accessions
 * seen are kept for the caller to read once WriteSpectra has run.
 */
using log4net;
using ThermoAccess.Model;
using ThermoAccess.Ontology;
using ThermoAccess.Params;
using ThermoAccess.Serialization;
using ThermoAccess.Util;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using static ThermoAccess.Util.PrimitiveUtils;

namespace ThermoAccess.Access;

/// <summary>
/// Reads every scan of the selected MS device, builds its spectrum and sends it to the serializer
/// server, collecting on the way the ionization and mass analyzer types that the run metadata
/// declares. In read-only mode every spectrum is built and nothing is sent.
/// </summary>
public class SpectrumWriter
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(SpectrumWriter));

    /// <summary>
    /// Trailer labels are matched exactly, trailing colon included; only the values are trimmed.
    /// </summary>
    private const string CHARGE_STATE = "Charge State:";
    private const string MONOISOTOPIC_MZ = "Monoisotopic M/Z:";
    private const string ION_INJECTION_TIME = "Ion Injection Time (ms):";
    private const string MASTER_SCAN_NUMBER = "Master Scan Number:";
    private const string SCAN_EVENT = "Scan Event:";

    private readonly ServerSerializer _serializer;
    private readonly IRawDataPlus _rawFile;
    private readonly ThermoAccessOptions _options;
    /// <summary>
    /// Both lists hold accessions in first-seen order without duplicates.
    /// </summary>
    private readonly List<string> _ionizationTypes = new();
    private readonly List<string> _massAnalyzerTypes = new();

    // Spectra where a precursor m/z is refined: those of the current MS1 cycle by scan number, and
    // the last one of each MS level.
    private readonly Dictionary<int, Spectrum> _cycleSpectra = new();
    /// <summary>
    /// Unlike the cycle dictionary, this one is never cleared; each scan overwrites the entry for
    /// its level.
    /// </summary>
    private readonly Dictionary<int, Spectrum> _lastSpectrumByLevel = new();

    public SpectrumWriter(ServerSerializer serializer, IRawDataPlus rawFile, ThermoAccessOptions options)
    {
        _serializer = serializer;
        _rawFile = rawFile;
        _options = options;
    }

    /// <summary>
    /// Returns the live list, which is complete only after WriteSpectra has returned.
    /// </summary>
    public List<string> GetIonizationTypes()
    {
        return _ionizationTypes;
    }

    public List<string> GetMassAnalyzerTypes()
    {
        return _massAnalyzerTypes;
    }

    /// <summary>
    /// Returns 0 when every spectrum was accepted; stops at the first "KO:" reply and returns 1.
    /// </summary>
    public int WriteSpectra()
    {
        // Ids are pre-incremented, so they run 1, 2, 3 in scan order whatever the first scan
        // number is: a run starting at scan 5 gives scan 5 the id 1.
        long spectrumId = 0;
        for (var scanNumber = _rawFile.RunHeaderEx.FirstSpectrum; scanNumber <= _rawFile.RunHeaderEx.LastSpectrum; scanNumber++)
        {
            var filter = _rawFile.GetFilterForScanNumber(scanNumber);
            var stats = _rawFile.GetScanStatsForScanNumber(scanNumber);
            var trailer = _rawFile.GetTrailerExtraInformation(scanNumber);
            // The filter's MS order is used as the level; level 1 is what resets the cycle below
            // and selects the MS1 term in the header.
            var msLevel = (int)filter.MSOrder;
            AddDistinct(_ionizationTypes, CVAccessions.GetIonizationTypeAccession(filter.IonizationMode));
            AddDistinct(_massAnalyzerTypes, CVAccessions.GetMassAnalyzerTypeAccession(filter.MassAnalyzer));

            var data = CreateSpectrumData(scanNumber, msLevel, stats, out var mode);
            var header = CreateSpectrumHeader(++spectrumId, scanNumber, msLevel, filter, stats, trailer, data, mode);
            var spectrum = new Spectrum(header, data);
            // The cycle is cleared before the MS1 spectrum is stored, so each MS1 opens its own
            // cycle. Both stores come after the header is built, so a scan is never its own
            // master.
            if (msLevel == 1)
            {
                _cycleSpectra.Clear();
            }
            _cycleSpectra[scanNumber] = spectrum;
            _lastSpectrumByLevel[msLevel] = spectrum;

            // Read-only mode still builds every spectrum and collects the types, so the metadata
            // built afterwards stays complete.
            if (_options.readOnly)
            {
                continue;
            }
            var result = _serializer.WriteSpectrum(spectrum, new DataEncoding(mode));
            // The first rejected spectrum ends the loop: later scans are not read and their types
            // are not collected.
            if (result.StartsWith(ServerSerializer.ERROR_MSG_PREFIX))
            {
                s_log.Error($"Unable to write spectrum of scan {scanNumber}: {result}");
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// A profile scan is fitted for a fitted level, and replaced by its centroid stream for a
    /// centroid level when it has one; otherwise the scan is kept as acquired, a centroid scan
    /// taking its centroid stream when it has one.
    /// </summary>
    private SpectrumData CreateSpectrumData(int scanNumber, int msLevel, ScanStatistics stats, out DataMode mode)
    {
        SpectrumData data;
        // Fitted levels are never centroid levels, so the stream is read only where it may be used.
        var centroids = stats.IsCentroidScan || _options.UsePeakPickingForMs(msLevel)
            ? _rawFile.GetCentroidStream(scanNumber, false)
            : null;
        // A centroid scan is never fitted, even at a fitted level.
        if (!stats.IsCentroidScan && _options.UseFittedModeForMs(msLevel))
        {
            var scan = _rawFile.GetSegmentedScanFromScanNumber(scanNumber, stats);
            // Each detected peak yields its apex m/z, its apex intensity and its two half-widths,
            // kept as four parallel arrays in peak order.
            var peaks = PeakUtils.CreatePeaks(scan.Intensities, scan.Positions);
            data = new SpectrumData(peaks.Select(p => p.apexMoZ).ToArray(),
                peaks.Select(p => (float)p.apexIntensity).ToArray())
            {
                leftHwhmList = peaks.Select(p => (float)p.leftHwhm).ToArray(),
                rightHwhmList = peaks.Select(p => (float)p.rightHwhm).ToArray()
            };
            mode = DataMode.Fitted;
        }
        else if (centroids is { Length: > 0 })
        {
            data = new SpectrumData(centroids.Masses, centroids.Intensities.Select(i => (float)i).ToArray());
            mode = DataMode.Centroid;
        }
        else
        {
            var scan = _rawFile.GetSegmentedScanFromScanNumber(scanNumber, stats);
            data = new SpectrumData(scan.Positions, scan.Intensities.Select(i => (float)i).ToArray());
            mode = stats.IsCentroidScan ? DataMode.Centroid : DataMode.Profile;
        }

        if (_options.noise)
        {
            // Missing noise data becomes empty arrays, so the noise group is still marked present
            // and is written as three empty arrays.
            var noiseData = _rawFile.GetAdvancedPacketData(scanNumber).NoiseData ?? [];
            data.noiseMzList = noiseData.Select(n => n.Mass).ToArray();
            data.noiseList = noiseData.Select(n => n.Noise).ToArray();
            data.baselineList = noiseData.Select(n => n.Baseline).ToArray();
        }

        return data;
    }

    private SpectrumHeader CreateSpectrumHeader(long id, int scanNumber, int msLevel, ScanFilter filter,
        ScanStatistics stats, LogEntry trailer, SpectrumData data, DataMode mode)
    {
        var paramsManager = ParamsManager.GetParamsManager();
        // The peak count and the m/z limits come from the chosen data, not from the scan
        // statistics, so a fitted spectrum reports its fitted peak count.
        var mzList = data.GetPeaksMz();
        var header = new SpectrumHeader
        {
            id = id, initialId = scanNumber, msLevel = msLevel, time = (float)stats.StartTime, tic = stats.TIC,
            basePeakMz = stats.BasePeakMass, basePeakIntensity = stats.BasePeakIntensity, peaksCount = mzList.Length
        };

        var spectrumParams = header.paramTree;
        paramsManager.AddCvParam(spectrumParams, CVAccessions.SCAN_MS_LEVEL, msLevel.ToString());
        paramsManager.AddCvParam(spectrumParams, msLevel == 1 ? CVAccessions.MS1_SPECTRUM : CVAccessions.MSN_SPECTRUM);
        paramsManager.AddCvParam(spectrumParams,
            filter.Polarity == PolarityType.Negative ? CVAccessions.SCAN_NEGATIVE : CVAccessions.SCAN_POSITIVE);
        // Only Profile mode gets the profile term; Fitted data is declared as centroid.
        paramsManager.AddCvParam(spectrumParams,
            mode == DataMode.Profile ? CVAccessions.SCAN_PROFILE : CVAccessions.SCAN_CENTROID);
        paramsManager.AddCvParam(spectrumParams, CVAccessions.SCAN_BASE_PEAK_MASS, ToInvariantString(stats.BasePeakMass), CVAccessions.UNIT_MOZ);
        paramsManager.AddCvParam(spectrumParams, CVAccessions.SCAN_BASE_PEAK_INTENSITY, ToInvariantString(stats.BasePeakIntensity));
        paramsManager.AddCvParam(spectrumParams, CVAccessions.SCAN_TIC, ToInvariantString(stats.TIC));
        // Lowest and highest m/z are the first and last entries of the m/z array, and both are
        // left out for a spectrum without peaks.
        if (mzList.Length > 0)
        {
            paramsManager.AddCvParam(spectrumParams, CVAccessions.SCAN_LOWEST_MASS, ToInvariantString(mzList.First()), CVAccessions.UNIT_MOZ);
            paramsManager.AddCvParam(spectrumParams, CVAccessions.SCAN_HIGHEST_MASS, ToInvariantString(mzList.Last()), CVAccessions.UNIT_MOZ);
        }

        var scanList = header.scanList;
        paramsManager.AddCvParam(scanList, CVAccessions.SCAN_NO_COMBINATION);
        paramsManager.AddCvParam(scanList, CVAccessions.SCAN_START_TIME, ToInvariantString(stats.StartTime), CVAccessions.UNIT_MINUTE);
        paramsManager.AddCvParam(scanList, CVAccessions.SCAN_FILTER_TEXT, filter.ToString());
        var scanEvent = GetTrailerValue(trailer, SCAN_EVENT);
        // The scan event is added only when the trailer holds a non-empty value, and the injection
        // time only when its value parses as a number.
        if (scanEvent.Length > 0)
        {
            paramsManager.AddCvParam(scanList, CVAccessions.SCAN_EVENT_CFG, scanEvent);
        }
        var injectionTime = PrimitiveUtils.ToDouble(GetTrailerValue(trailer, ION_INJECTION_TIME));
        if (injectionTime.HasValue)
        {
            paramsManager.AddCvParam(scanList, CVAccessions.SCAN_ION_INJECTION_TIME, ToInvariantString(injectionTime.Value),
                CVAccessions.UNIT_MILLISECOND);
        }
        paramsManager.AddCvParam(scanList, CVAccessions.SCAN_WINDOW_LOWER_LIMIT, ToInvariantString(stats.LowMass), CVAccessions.UNIT_MOZ);
        paramsManager.AddCvParam(scanList, CVAccessions.SCAN_WINDOW_UPPER_LIMIT, ToInvariantString(stats.HighMass), CVAccessions.UNIT_MOZ);
        // The compensation voltage is added only when the filter has it on, and only its first
        // value is used.
        if (filter.CompensationVoltage == TriState.On)
        {
            paramsManager.AddCvParam(scanList, CVAccessions.SCAN_FAIMS_COMPOSENTION_COLTAGE,
                ToInvariantString(filter.CompensationVoltageValue(0)));
        }

        // The precursor comes from the filter's last reaction, so an MS3 filter with two reactions
        // uses the second. MS1 spectra and filters without reactions get no precursor, so the
        // optional header fields stay empty.
        if (msLevel > 1 && filter.MassCount > 0)
        {
            AddPrecursor(header, filter.GetReaction(filter.MassCount - 1), trailer);
        }

        return header;
    }

    private void AddPrecursor(SpectrumHeader header, Reaction reaction, LogEntry trailer)
    {
        var paramsManager = ParamsManager.GetParamsManager();
        // A missing or unparsable charge becomes 0, which leaves out both the header charge and
        // the selected-ion charge.
        var charge = PrimitiveUtils.ToInt(GetTrailerValue(trailer, CHARGE_STATE)) ?? 0;
        var precursorMz = GetPrecursorMz(header.msLevel, reaction, trailer);
        header.precursorMz = precursorMz;
        if (charge > 0)
        {
            header.precursorCharge = charge;
        }

        var precursor = header.precursor = new ParamContainer();
        // The isolation window is symmetric around the target: a width of 1.6 gives lower and
        // upper offsets of 0.8 each.
        var halfIsolationWidth = ToInvariantString(reaction.IsolationWidth / 2);
        paramsManager.AddCvParam(precursor, CVAccessions.IW_TARGET_MASS, ToInvariantString(reaction.PrecursorMass), CVAccessions.UNIT_MOZ);
        paramsManager.AddCvParam(precursor, CVAccessions.IW_LOWER_OFFSET, halfIsolationWidth, CVAccessions.UNIT_MOZ);
        paramsManager.AddCvParam(precursor, CVAccessions.IW_UPPER_OFFSET, halfIsolationWidth, CVAccessions.UNIT_MOZ);
        // The target mass stays the reaction's precursor mass, while the selected ion mass is the
        // possibly refined value that is also stored in the header.
        paramsManager.AddCvParam(precursor, CVAccessions.SEL_ION_MASS, ToInvariantString(precursorMz), CVAccessions.UNIT_MOZ);
        if (charge > 0)
        {
            paramsManager.AddCvParam(precursor, CVAccessions.SEL_ION_CHARGE, charge.ToString());
        }
        paramsManager.AddCvParam(precursor, CVAccessions.GetActivationTypeAccession(reaction.ActivationType));
        paramsManager.AddCvParam(precursor, CVAccessions.COLLISION_ENERGY, ToInvariantString(reaction.CollisionEnergy), CVAccessions.UNIT_EV);
    }

    /// <summary>
    /// The trailer's monoisotopic m/z when set, else the reaction's precursor mass, refined against
    /// the spectrum of the master scan (or of the last scan one level up) when a peak lies close.
    /// </summary>
    private double GetPrecursorMz(int msLevel, Reaction reaction, LogEntry trailer)
    {
        // A missing, unparsable, zero or negative monoisotopic m/z falls back to the reaction's
        // precursor mass.
        var precursorMz = PrimitiveUtils.ToDouble(GetTrailerValue(trailer, MONOISOTOPIC_MZ)) ?? 0;
        if (precursorMz <= 0)
        {
            precursorMz = reaction.PrecursorMass;
        }

        var masterScanNumber = PrimitiveUtils.ToInt(GetTrailerValue(trailer, MASTER_SCAN_NUMBER)) ?? 0;
        // The master scan is looked for only in the current MS1 cycle. A missing master number,
        // read as 0, or a master from an earlier cycle falls back to the last spectrum one level
        // up.
        if (!_cycleSpectra.TryGetValue(masterScanNumber, out var masterSpectrum))
        {
            _lastSpectrumByLevel.TryGetValue(msLevel - 1, out masterSpectrum);
        }

        // When no spectrum is found, as for an MSn scan before any scan of the level above, the
        // m/z is returned unrefined. A null from ExtractMassFromMasterScan also keeps the m/z
        // unrefined.
        return masterSpectrum == null
            ? precursorMz
            : SpectrumUtils.ExtractMassFromMasterScan(precursorMz, masterSpectrum) ?? precursorMz;
    }

    private static string GetTrailerValue(LogEntry trailer, string label)
    {
        // The first matching label wins. A missing label, or a label without a matching value,
        // gives an empty string, which callers treat as absent.
        var index = Array.IndexOf(trailer.Labels, label);
        return index >= 0 && index < trailer.Values.Length ? trailer.Values[index].Trim() : "";
    }

    private static void AddDistinct(List<string> list, string value)
    {
        if (!list.Contains(value))
        {
            list.Add(value);
        }
    }
}
