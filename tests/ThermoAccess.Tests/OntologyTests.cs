/*
 * Exercises the shared ParamsManager and CVAccessions against the ontology that Launcher loads. It
 * covers CV params with units, the rejection of unknown accessions, user terms cached by name with
 * their serialized order, the rule against a second load, and the mapping of model names and
 * Thermo enum values to accessions. CvParamDef's parent parsing is tested on hand-built
 * definitions.
 */
using ThermoAccess.Ontology;
using ThermoAccess.Params;
using ThermoAccess.Serialization;
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoAccess.Tests;

/// <summary>
/// Rules resting on the shipped ontology, loaded once into the process-wide ParamsManager.
/// </summary>
public class OntologyTests
{
    private readonly ParamsManager _paramsManager = ParamsManager.GetParamsManager();

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every one of them.
    /// </summary>
    public OntologyTests()
    {
        Launcher.LoadOntology();
    }

    [Fact]
    public void ATermTakesItsValueAndUnitFromTheOntology()
    {
        var container = new ParamContainer();

        // Only the accession, value and unit accession are passed in; the name and both CV
        // references come from the ontology.
        Assert.True(_paramsManager.AddCvParam(container, CVAccessions.SCAN_START_TIME, "1.5", CVAccessions.UNIT_MINUTE));

        var param = Assert.Single(container.cvParams);
        // The stored fields are joined in this order: CV reference, name, value, unit CV
        // reference, unit accession and unit name.
        Assert.Equal("MS scan start time 1.5 UO UO:0000031 minute", string.Join(' ',
            param.cvReference, param.name, param.value, param.unitCvRef, param.unitAccession, param.unitName));
    }

    [Fact]
    public void UnknownTermsAndUnitsAddNothing()
    {
        var container = new ParamContainer();

        // An unknown unit rejects the whole param, not just the unit, and an unknown accession is
        // rejected even with no value or unit; neither call leaves anything in the container.
        Assert.False(_paramsManager.AddCvParam(container, CVAccessions.SCAN_START_TIME, "1", "UO:9999999"));
        Assert.False(_paramsManager.AddCvParam(container, "MS:9999999"));
        Assert.False(container.HasParam());
    }

    [Fact]
    public void UserTermsAreCachedByNameAndNumberedTextsFirst()
    {
        // This param is created before the text, yet it is read back second below with id 2, after
        // the text's id 1.
        var param = _paramsManager.GetOrCreateUserParamForName("test param", ParamsManager.doubleType, "1");
        var text = _paramsManager.GetOrCreateUserTextForName("test text", ParamsManager.stringType, "");

        // The same name returns the cached object, and the new value "2" replaces "1" on it.
        Assert.Same(param, _paramsManager.GetOrCreateUserParamForName("test param", ParamsManager.doubleType, "2"));
        Assert.Equal("2", param.value);
        // The text holds no value even though it was created with an empty string.
        Assert.Null(text.value);
        var stream = new MemoryStream();
        var writer = new SerializationWriter(stream);
        // The list is written as an Int32 count, then for each term an Int64 id, the name, a
        // further string and a bool. Rewinding the MemoryStream puts the reader back at the count.
        writer.WriteSerializableList(_paramsManager.GetUsedUserTerms());
        writer.Flush();
        stream.Position = 0;
        var reader = new SerializationReader(stream);
        // The count of 2 and the ids 1 and 2 assume no other user terms were created in this
        // shared manager beforehand.
        Assert.Equal(2, reader.ReadInt32());
        Assert.Equal([1L, 2L], new[] { ReadUserTerm(reader, "test text"), ReadUserTerm(reader, "test param") });
    }

    /// <summary>
    /// Reads one term in the written order, so it must be called once per term in list order. The
    /// second string is read only to move past it.
    /// </summary>
    private static long ReadUserTerm(SerializationReader reader, string name)
    {
        var id = reader.ReadInt64();
        Assert.Equal(name, reader.ReadString());
        reader.ReadString();
        Assert.False(reader.ReadBoolean());
        return id;
    }

    [Fact]
    public void LoadingTheOntologyTwiceThrows()
    {
        // The constructor has already loaded the ontology, so loading the CSV again must throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() =>
            _paramsManager.LoadOboCsvFile(Path.Combine(Launcher.BinDir, "Ontology/psi-ms.csv")));
    }

    [Theory]
    [InlineData("q exactive", CVAccessions.Q_EXACTIVE_INSTR_MODEL)]
    [InlineData("Orbitrap Velos", "MS:1001742")]
    [InlineData("Q Exactive HF Orbitrap", CVAccessions.Q_EXACTIVE_HF_INSTR_MODEL)]
    [InlineData("Q Exactive Plus Orbitrap", CVAccessions.Q_EXACTIVE_PLUS_INSTR_MODEL)]
    [InlineData("Unknown Orbitrap", CVAccessions.THERMO_INSTR_MODELS)]
    public void DetectorModelsAreFoundByNameAlternateNameOrKnownAlias(string model, string accession)
    {
        // The lower-case "q exactive" still matches, and "Unknown Orbitrap", which has no entry of
        // its own, gives the generic Thermo models term.
        Assert.Equal(accession, CVAccessions.GetDetectorAccession(model));
    }

    [Fact]
    public void UnmappedThermoTypesFallBackToTheGenericTerms()
    {
        // ElectroSpray, MassAnalyzerAny and MultiPhotonDissociation get the generic terms, while
        // MassAnalyzerASTMS maps to the TOF term.
        Assert.Equal(CVAccessions.GENERIC_IONIZATION, CVAccessions.GetIonizationTypeAccession(IonizationModeType.ElectroSpray));
        Assert.Equal(CVAccessions.GENERIC_MAT, CVAccessions.GetMassAnalyzerTypeAccession(MassAnalyzerType.MassAnalyzerAny));
        Assert.Equal(CVAccessions.TOF_MAT, CVAccessions.GetMassAnalyzerTypeAccession(MassAnalyzerType.MassAnalyzerASTMS));
        Assert.Equal(CVAccessions.GENERIC_ACTIVATION_TYPE,
            CVAccessions.GetActivationTypeAccession(ActivationType.MultiPhotonDissociation));
    }

    [Fact]
    public void OnlyIsARelationsMakeAParentAndParentListsMustAlign()
    {
        // Types, names and IDs are parallel semicolon lists. MS:1 pairs with IsA and so counts as
        // a parent, while MS:2 pairs with PartOf and does not.
        var def = new CvParamDef
        {
            identifier = "MS:1000133", parentTermTypes = "IsA;PartOf", parentTermNames = "a;b", parentTermIDs = "MS:1;MS:2"
        };
        // One type and one name stand against two IDs, so the lists do not line up and any
        // IsChildOf call must throw.
        var misaligned = new CvParamDef
        {
            identifier = "MS:1000133", parentTermTypes = "IsA", parentTermNames = "a", parentTermIDs = "MS:1;MS:2"
        };

        Assert.Equal([true, false], new[] { "MS:1", "MS:2" }.Select(def.IsChildOf));
        // The CV reference is the part of the identifier before the colon, and an identifier with
        // no colon throws ArgumentException.
        Assert.Equal("MS", def.GetCvReference());
        Assert.ThrowsAny<Exception>(() => misaligned.IsChildOf("MS:1"));
        Assert.Throws<ArgumentException>(() => new CvParamDef { identifier = "MS1000133" }.GetCvReference());
    }
}
