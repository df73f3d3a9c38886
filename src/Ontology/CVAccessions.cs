/*
 * Holds the controlled-vocabulary accession strings used to describe Thermo raw data, and maps
 * Thermo enum values or instrument names to those accessions. The enum mappers are plain switches,
 * each with a generic fallback accession for any unlisted value. The instrument lookup depends on
 * ParamsManager having already loaded the ontology CSV, because it searches the loaded children of
 * the Thermo instrument-model term. If nothing is loaded, it falls through to fixed fallbacks.
 */
using log4net;
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoAccess.Ontology;

public static class CVAccessions
{
    
    /// <summary>
    /// Logger used only for the debug trace in GetDetectorAccession.
    /// </summary>
    private static readonly ILog s_log = LogManager.GetLogger(typeof(ThermoAccess));

    //===============  CV & Unit accessions =================

    public const string THERMO_INSTR_MODELS = "MS:1000494"; 
    public const string Q_EXACTIVE_INSTR_MODEL = "MS:1001911"; 
    /// <summary>
    /// These two are returned by GetDetectorAccession only when no loaded term name matches the
    /// instrument name, either exactly or after stripping the LTQ_ prefix.
    /// </summary>
    public const string Q_EXACTIVE_HF_INSTR_MODEL = "MS:1002523"; 
    public const string Q_EXACTIVE_PLUS_INSTR_MODEL = "MS:1002634";


    public const string XCALIBUR_SOFT = "MS:1000532";
    public const string GENERIC_CONVERTER_SOFT = "MS:1002333"; 
    
    public const string FILEFORMAT_CONVERSION = "MS:1000530";

    public const string CLI_PARAM = "MS:1001885";
    public const string SAMPLE_NBR = "MS:1000001";
    public const string SAMPLE_VOL = "MS:1000005";

    public const string MS1_SPECTRUM = "MS:1000579";
    public const string MSN_SPECTRUM = "MS:1000580";

    public const string ION_CHROMATO = "MS:1000810";
    public const string THERMO_FORMAT = "MS:1000563";
    public const string THERMO_NATIVEID_FORMAT = "MS:1000768";

    public const string NANOSPRAY =  "MS:1000398";
    public const string GENERIC_IONIZATION = "MS:1000008"; // Renamed to "ionization type"

    public const string FOURIER_TRANSFORM_MAT = "MS:1000079";
    public const string ION_TRAP = "MS:1000264";

    public const string MAGNETIC_SECTOR_MAT = "MS:1000080";
    public const string TOF_MAT = "MS:1000084";
    public const string QUAD_MAT = "MS:1000081";
    public const string GENERIC_MAT = "MS:1000443";

    // Activation
    public const string CID_ACTIVATION_TYPE = "MS:1000133"; // collision-induced dissociation
    public const string HCD_ACTIVATION_TYPE = "MS:1000422";
    public const string ETD_ACTIVATION_TYPE = "MS:1000598";
    public const string ECD_ACTIVATION_TYPE = "MS:1000250";
    public const string PQD_ACTIVATION_TYPE = "MS:1000599";
    public const string GENERIC_ACTIVATION_TYPE = "MS:1000044";
    public const string COLLISION_ENERGY = "MS:1000045";

    // Scan parameters
    public const string SCAN_MS_LEVEL = "MS:1000511";
    /// <summary>
    /// SCAN_MS1_LEVEL holds the same accession as MS1_SPECTRUM, and SCAN_MSN_LEVEL the same as
    /// MSN_SPECTRUM.
    /// </summary>
    public const string SCAN_MS1_LEVEL = "MS:1000579";
    public const string SCAN_MSN_LEVEL = "MS:1000580";
    public const string SCAN_POSITIVE = "MS:1000130";
    public const string SCAN_NEGATIVE = "MS:1000129";
    public const string SCAN_PROFILE = "MS:1000128";
    public const string SCAN_CENTROID = "MS:1000127";
    public const string SCAN_BASE_PEAK_MASS = "MS:1000504";
    public const string SCAN_BASE_PEAK_INTENSITY = "MS:1000505";
    public const string SCAN_TIC = "MS:1000285";
    public const string SCAN_LOWEST_MASS = "MS:1000528";
    public const string SCAN_HIGHEST_MASS = "MS:1000527";
    public const string SCAN_NO_COMBINATION = "MS:1000795";
    public const string SCAN_START_TIME = "MS:1000016";
    public const string SCAN_FILTER_TEXT = "MS:1000512";
    public const string SCAN_EVENT_CFG = "MS:1000616";
    public const string SCAN_ION_INJECTION_TIME = "MS:1000927";
    public const string SCAN_WINDOW_UPPER_LIMIT = "MS:1000500";
    public const string SCAN_WINDOW_LOWER_LIMIT = "MS:1000501";

    // FAIMSz 
    public const string SCAN_FAIMS_COMPOSENTION_COLTAGE = "MS:1001581"; // FAIMS compensation voltage
    
    // Isolation Window
    public const string IW_TARGET_MASS = "MS:1000827"; // isolation window target m/z
    public const string IW_LOWER_OFFSET = "MS:1000828"; // isolation window lower offset
    public const string IW_UPPER_OFFSET = "MS:1000829"; // isolation window upper offset

    // Selected Ion
    public const string SEL_ION_MASS = "MS:1000744";
    public const string SEL_ION_CHARGE = "MS:1000041";
    public const string SEL_ION_INTENSITY = "MS:1000042";

    // UNITS
    public const string UNIT_MINUTE = "UO:0000031";
    /// <summary>
    /// A unit accession passed to ParamsManager.AddCvParam must also be among the loaded
    /// definitions, or that call adds nothing. UNIT_MOZ carries the MS prefix while the others
    /// carry UO.
    /// </summary>
    public const string UNIT_SECOND = "UO:0000010";
    public const string UNIT_MILLISECOND = "UO:0000028";
    public const string UNIT_MOZ = "MS:1000040";
    public const string UNIT_EV = "UO:0000266";
    
    

    // ========== Utils

    /**
     * Get the corresponding CV accession for ionization type
     */
    public static string GetIonizationTypeAccession(IonizationModeType ionType) 
    {
        // Only nanospray gets a specific term; every other IonizationModeType value maps to the
        // generic ionization term.
        switch (ionType) 
        {
            case IonizationModeType.NanoSpray : 
                return NANOSPRAY;
            default:
                return GENERIC_IONIZATION;
        }
    }

    /**
     * Get the corresponding CV accession for mass analyser
     */
    public static string GetMassAnalyzerTypeAccession(MassAnalyzerType massAnalyzerType) 
    {
        // Triple and single quadrupole share the quadrupole term, and TOF and ASTMS share the
        // time-of-flight term. Any unlisted analyzer value gets the generic mass analyzer term.
        switch (massAnalyzerType) 
        {
            case MassAnalyzerType.MassAnalyzerITMS:
                return ION_TRAP;
            case MassAnalyzerType.MassAnalyzerTQMS :
            case MassAnalyzerType.MassAnalyzerSQMS :
                return QUAD_MAT;
            case MassAnalyzerType.MassAnalyzerTOFMS :
            case MassAnalyzerType.MassAnalyzerASTMS :
                return TOF_MAT;
            case MassAnalyzerType.MassAnalyzerFTMS :
                return FOURIER_TRANSFORM_MAT;
            case MassAnalyzerType.MassAnalyzerSector :
                return MAGNETIC_SECTOR_MAT;
            default :
                return GENERIC_MAT;
        }
    }

    /**
     * Get the corresponding CV for Detector 
     */
    public static string GetDetectorAccession(string instrName) 
    {
        
        // Requires the ontology CSV to be loaded. GetAllCvChild scans every loaded definition for
        // an IsA link to the Thermo model term, so an empty manager yields no candidates and the
        // method drops to the fixed fallbacks below.
        CvParamDef[] instrumentModel = ParamsManager.GetParamsManager().GetAllCvChild(CVAccessions.THERMO_INSTR_MODELS);
        // Both sides are normalised to upper case with spaces turned into underscores; for example
        // "Orbitrap Velos" becomes ORBITRAP_VELOS. A null instrName throws here.
        string consistInstrName = instrName.ToUpper().Replace(" ", "_"); 
        s_log.Debug(" -- Search Detector for "+consistInstrName);
        string alternateMatch = "";
        foreach(CvParamDef instrumentDef in instrumentModel) 
        {
            string cvInstrName = instrumentDef.termName.ToUpper().Replace(" ", "_");

            // A CV name such as LTQ_ORBITRAP_VELOS also yields ORBITRAP_VELOS as a secondary key.
            // Names without that prefix get an empty secondary key.
            string consistCvInstrName = cvInstrName.StartsWith("LTQ_") ? cvInstrName.Substring(4) : "";

            // An exact match returns at once, even if an LTQ-stripped match was seen earlier in
            // the loop.
            if (cvInstrName.Equals(consistInstrName)) {
                return instrumentDef.identifier;
            } 
            if (consistCvInstrName.Equals(consistInstrName)) {
                // Scanning continues after this; if several stripped names match, the last one
                // seen is used.
                alternateMatch = instrumentDef.identifier;
            }
        }

        // if a consist cv name has been found and not returned, an alternate match is possible
        if(!string.IsNullOrEmpty(alternateMatch)) {
            return alternateMatch;
        }

        // Fixed fallbacks for two normalised instrument names that no loaded term name matched.
        if ("Q_EXACTIVE_HF_ORBITRAP".Equals(consistInstrName)) {
            return CVAccessions.Q_EXACTIVE_HF_INSTR_MODEL;
        }

        if ("Q_EXACTIVE_PLUS_ORBITRAP".Equals(consistInstrName)) {
            return CVAccessions.Q_EXACTIVE_PLUS_INSTR_MODEL;
        }
        
        // Last resort: the Thermo instrument-model parent term itself.
        return CVAccessions.THERMO_INSTR_MODELS;
    }

    /**
     * Get CV Accession for Activation tpe 
     */
    public static string GetActivationTypeAccession(ActivationType thermoType)
    {
        // Five Thermo activation types have specific terms; every other ActivationType value maps
        // to the generic activation term.
        switch (thermoType) 
        {
            case  ActivationType.CollisionInducedDissociation :
                return  CVAccessions.CID_ACTIVATION_TYPE;
            case ActivationType.ElectronTransferDissociation:
                return CVAccessions.ETD_ACTIVATION_TYPE;
            case ActivationType.HigherEnergyCollisionalDissociation:
                return CVAccessions.HCD_ACTIVATION_TYPE;
            case ActivationType.ElectronCaptureDissociation:
                return CVAccessions.ECD_ACTIVATION_TYPE;
            case ActivationType.PulsedQDissociation:
                return CVAccessions.PQD_ACTIVATION_TYPE;
            default :
                return CVAccessions.GENERIC_ACTIVATION_TYPE;
        }
    }
}
