/*
 * Assembles the run-level metadata of one RAW file: one instrument configuration, run, sample,
 * processing method and source file, plus two software entries, each given CV and user params
 * through the ParamsManager instance. The caller supplies the ionization and mass analyzer
 * accessions, and each one becomes an instrument component. Once all records exist, the ontology
 * list is set to PSI-MS alone and the used terms, units and user terms are copied from
 * ParamsManager.
 */
using System.Globalization;
using ThermoAccess.Model;
using ThermoAccess.Ontology;
using ThermoFisher.CommonCore.Data.Interfaces;
using static ThermoAccess.Util.PrimitiveUtils;

namespace ThermoAccess.Access;

/// <summary>
/// Builds the run metadata from the RAW file. It must run after the spectra are built, since it
/// declares every term, unit and user term that ParamsManager has seen used.
/// </summary>
public class MzDbMetaDataFactory
{
    private const string XCALIBUR = "Xcalibur";

    private readonly IRawDataPlus _rawFile;
    private readonly ThermoAccessOptions _options;

    public MzDbMetaDataFactory(IRawDataPlus rawFile, ThermoAccessOptions options)
    {
        _rawFile = rawFile;
        _options = options;
    }

    public MzDbMetaData CreateMzDbMetaData(List<string> ionizationTypes, List<string> massAnalyzerTypes)
    {
        var paramsManager = ParamsManager.GetParamsManager();
        var metaData = new MzDbMetaData();
        var instrumentData = _rawFile.GetInstrumentData();
        var sampleInformation = _rawFile.SampleInformation;

        var instrumentConfiguration = new InstrumentConfiguration(instrumentData.Name);
        // The detector accession is looked up from the instrument model and attached to the
        // configuration itself, not to a component.
        paramsManager.AddCvParam(instrumentConfiguration, CVAccessions.GetDetectorAccession(instrumentData.Model));
        // One counter numbers all components, so analyzers continue after the sources: two
        // ionization types and one analyzer give sources 1 and 2 and analyzer 3. Empty lists add
        // no components.
        var order = 1;
        foreach (var ionizationType in ionizationTypes)
        {
            var source = new Component(Component.SOURCE, order++);
            paramsManager.AddCvParam(source, ionizationType);
            instrumentConfiguration.components.Add(source);
        }
        foreach (var massAnalyzerType in massAnalyzerTypes)
        {
            var analyzer = new Component(Component.ANALYZER, order++);
            paramsManager.AddCvParam(analyzer, massAnalyzerType);
            instrumentConfiguration.components.Add(analyzer);
        }
        // Each instrument method text becomes a user text numbered from 1, so method index 0 is
        // named "instrument method 1".
        for (var i = 0; i < _rawFile.InstrumentMethodsCount; i++)
        {
            instrumentConfiguration.userTexts.Add(paramsManager.GetOrCreateUserTextForName(
                "instrument method " + (i + 1), ParamsManager.stringType, _rawFile.GetInstrumentMethod(i)));
        }
        metaData.instrumentConfigurations.Add(instrumentConfiguration);

        var runName = Path.GetFileNameWithoutExtension(_rawFile.FileName);
        // The run name is the file name without its extension, and the creation date uses the
        // culture-independent sortable pattern yyyy-MM-ddTHH:mm:ss.
        metaData.runs.Add(new Run(runName, _rawFile.CreationDate.ToString("s", CultureInfo.InvariantCulture)));

        // A null or empty sample name falls back to the run name.
        var sample = new Sample(string.IsNullOrEmpty(sampleInformation.SampleName) ? runName : sampleInformation.SampleName);
        paramsManager.AddCvParam(sample, CVAccessions.SAMPLE_NBR, sampleInformation.SampleId);
        paramsManager.AddCvParam(sample, CVAccessions.SAMPLE_VOL, ToInvariantString(sampleInformation.SampleVolume));
        // Vial is typed as a string, while injection volume and dilution factor are typed as
        // doubles.
        sample.userParams.Add(paramsManager.GetOrCreateUserParamForName("vial", ParamsManager.stringType,
            sampleInformation.Vial));
        sample.userParams.Add(paramsManager.GetOrCreateUserParamForName("injection volume", ParamsManager.doubleType,
            ToInvariantString(sampleInformation.InjectionVolume)));
        sample.userParams.Add(paramsManager.GetOrCreateUserParamForName("dilution factor", ParamsManager.doubleType,
            ToInvariantString(sampleInformation.DilutionFactor)));
        metaData.samples.Add(sample);

        var xcalibur = new Software(XCALIBUR, instrumentData.SoftwareVersion);
        paramsManager.AddCvParam(xcalibur, CVAccessions.XCALIBUR_SOFT);
        var converter = new Software(ThermoAccess.APP_NAME, ThermoAccess.GetThermoAccessVersion());
        paramsManager.AddCvParam(converter, CVAccessions.GENERIC_CONVERTER_SOFT, ThermoAccess.APP_NAME);
        // List order fixes write order: the acquisition software comes first, then this converter.
        metaData.softwares.Add(xcalibur);
        metaData.softwares.Add(converter);

        var processingMethod = new ProcessingMethod(1, ThermoAccess.APP_NAME);
        paramsManager.AddCvParam(processingMethod, CVAccessions.FILEFORMAT_CONVERSION);
        // The options' text form is recorded as the command-line parameter of the conversion.
        paramsManager.AddCvParam(processingMethod, CVAccessions.CLI_PARAM, _options.ToString());
        metaData.processingMethods.Add(processingMethod);

        var sourceFile = new SourceFile(Path.GetFileName(_rawFile.FileName),
            Path.GetDirectoryName(Path.GetFullPath(_rawFile.FileName)) ?? "");
        paramsManager.AddCvParam(sourceFile, CVAccessions.THERMO_FORMAT);
        paramsManager.AddCvParam(sourceFile, CVAccessions.THERMO_NATIVEID_FORMAT);
        metaData.sourceFiles.Add(sourceFile);

        metaData.cvList.Add(new CvOntology(ParamsManager.PSI_MS_ID, ParamsManager.PSI_MS_NAME,
            ParamsManager.PSI_MS_OBO_VERSION, ParamsManager.PSI_MS_OBO_URI));
        // These lists are read last so that the params added in this method are counted along with
        // those of the spectra.
        metaData.cvTerms = paramsManager.GetUsedCvTerms();
        metaData.cvUnits = paramsManager.GetUsedCvUnits();
        metaData.userTerms = paramsManager.GetUsedUserTerms();
        return metaData;
    }
}
