// Stand-in for Thermo's RawFileReader library: the filter enums ThermoAccess reads, named as it names them.
namespace ThermoFisher.CommonCore.Data.FilterEnums;

/// <summary>
/// Unlike the library, this enum lacks the Par, Any, Nl and Ng orders below Ms.
/// </summary>
public enum MSOrderType
{
    Ms = 1, Ms2, Ms3, Ms4, Ms5, Ms6, Ms7, Ms8, Ms9, Ms10
}

public enum MassAnalyzerType
{
    MassAnalyzerITMS, MassAnalyzerTQMS, MassAnalyzerSQMS, MassAnalyzerTOFMS, MassAnalyzerFTMS,
    MassAnalyzerSector, MassAnalyzerAny, MassAnalyzerASTMS
}

public enum IonizationModeType
{
    ElectronImpact, ChemicalIonization, FastAtomBombardment, ElectroSpray, AtmosphericPressureChemicalIonization,
    NanoSpray, ThermoSpray, FieldDesorption, MatrixAssistedLaserDesorptionIonization, GlowDischarge, Any,
    PaperSprayIonization, CardNanoSprayIonization
}

public enum ActivationType
{
    CollisionInducedDissociation, MultiPhotonDissociation, ElectronCaptureDissociation, PulsedQDissociation,
    ElectronTransferDissociation, HigherEnergyCollisionalDissociation, Any, SAactivation, ProtonTransferReaction,
    NegativeProtonTransferReaction, NegativeElectronTransferDissociation
}

public enum PolarityType
{
    Negative, Positive, Any
}

public enum TriState
{
    On, Off, Any
}
