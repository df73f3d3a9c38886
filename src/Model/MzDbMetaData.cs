/*
 * Defines the run metadata records and how each one is written. MzDbMetaData writes its ten lists
 * through WriteSerializableList. The other classes extend ParamContainer, write their own fields,
 * and end with base.Write so that their params follow. Each record's write order is part of the
 * format, so reordering fields or lists changes what a reader decodes.
 */
using ThermoAccess.Ontology;
using ThermoAccess.Params;
using ThermoAccess.Serialization;

namespace ThermoAccess.Model;

/// <summary>
/// Run metadata sent once after the spectra. Each list is written as its count followed by its
/// items, in the order of the properties below.
/// </summary>
public class MzDbMetaData : ISerializable
{
    public List<InstrumentConfiguration> instrumentConfigurations { get; set; } = new();
    public List<Run> runs { get; set; } = new();
    public List<Sample> samples { get; set; } = new();
    public List<Software> softwares { get; set; } = new();
    public List<ProcessingMethod> processingMethods { get; set; } = new();
    public List<SourceFile> sourceFiles { get; set; } = new();
    /// <summary>
    /// The last four lists are filled by MzDbMetaDataFactory: cvList gets a single ontology, and
    /// the other three are replaced by the used terms, units and user terms from ParamsManager.
    /// </summary>
    public List<CvOntology> cvList { get; set; } = new();
    public List<CvTerm> cvTerms { get; set; } = new();
    public List<CvUnit> cvUnits { get; set; } = new();
    public List<UserTerm> userTerms { get; set; } = new();

    public void Write(SerializationWriter writer)
    {
        writer.WriteSerializableList(instrumentConfigurations);
        writer.WriteSerializableList(runs);
        writer.WriteSerializableList(samples);
        writer.WriteSerializableList(softwares);
        writer.WriteSerializableList(processingMethods);
        writer.WriteSerializableList(sourceFiles);
        writer.WriteSerializableList(cvList);
        writer.WriteSerializableList(cvTerms);
        writer.WriteSerializableList(cvUnits);
        writer.WriteSerializableList(userTerms);
    }

    public void Read(SerializationReader reader)
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// The parts below write their own fields first, then their params.
/// </summary>
public class InstrumentConfiguration : ParamContainer
{
    public string name { get; set; }
    public List<Component> components { get; set; } = new();

    public InstrumentConfiguration(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Components are written nested inside the configuration, each with its own params, before the
    /// configuration's own params.
    /// </summary>
    public override void Write(SerializationWriter writer)
    {
        writer.WriteString(name);
        writer.WriteSerializableList(components);
        base.Write(writer);
    }
}

public class Component : ParamContainer
{
    public const string SOURCE = "source";
    public const string ANALYZER = "analyzer";

    public string type { get; set; }
    /// <summary>
    /// Position among the configuration's components, numbered from 1 by MzDbMetaDataFactory with
    /// sources before analyzers.
    /// </summary>
    public int order { get; set; }

    public Component(string type, int order)
    {
        this.type = type;
        this.order = order;
    }

    public override void Write(SerializationWriter writer)
    {
        writer.WriteString(type);
        writer.WriteInt32(order);
        base.Write(writer);
    }
}

public class Run : ParamContainer
{
    public string name { get; set; }
    /// <summary>
    /// Kept as text already formatted by the caller, so it is written as given.
    /// </summary>
    public string startTimestamp { get; set; }

    public Run(string name, string startTimestamp)
    {
        this.name = name;
        this.startTimestamp = startTimestamp;
    }

    public override void Write(SerializationWriter writer)
    {
        writer.WriteString(name);
        writer.WriteString(startTimestamp);
        base.Write(writer);
    }
}

public class Sample : ParamContainer
{
    public string name { get; set; }

    public Sample(string name)
    {
        this.name = name;
    }

    public override void Write(SerializationWriter writer)
    {
        writer.WriteString(name);
        base.Write(writer);
    }
}

public class Software : ParamContainer
{
    public string name { get; set; }
    public string version { get; set; }

    public Software(string name, string version)
    {
        this.name = name;
        this.version = version;
    }

    public override void Write(SerializationWriter writer)
    {
        writer.WriteString(name);
        writer.WriteString(version);
        base.Write(writer);
    }
}

public class ProcessingMethod : ParamContainer
{
    /// <summary>
    /// MzDbMetaDataFactory creates a single method, numbered 1.
    /// </summary>
    public int number { get; set; }
    public string softwareName { get; set; }

    public ProcessingMethod(int number, string softwareName)
    {
        this.number = number;
        this.softwareName = softwareName;
    }

    public override void Write(SerializationWriter writer)
    {
        writer.WriteInt32(number);
        writer.WriteString(softwareName);
        base.Write(writer);
    }
}

public class SourceFile : ParamContainer
{
    public string name { get; set; }
    /// <summary>
    /// The directory holding the file, separate from the file name; MzDbMetaDataFactory sets an
    /// empty string when GetDirectoryName returns null.
    /// </summary>
    public string location { get; set; }

    public SourceFile(string name, string location)
    {
        this.name = name;
        this.location = location;
    }

    public override void Write(SerializationWriter writer)
    {
        writer.WriteString(name);
        writer.WriteString(location);
        base.Write(writer);
    }
}
