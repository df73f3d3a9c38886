/*
 * Records one CV term that was actually used in the output (accession, name, optional unit
 * accession, CV id) and writes it to the serializer stream.
 */
using System;
using ThermoAccess.Serialization;

namespace ThermoAccess.Ontology;

/**
 * An Ontology/Unit term mapped to a mzML cvParam 
 */
public class CvTerm : ISerializable
{
    
    private readonly String _accession;
    private readonly String _name;
    private readonly String? _unitAccession;
    private readonly String _cvId;

    public CvTerm(String accession, String name, 
        String? unitAccession, String cvId) {
        _accession = accession;
        _name = name;
        _unitAccession = unitAccession;
        _cvId = cvId;
    }

    /// <summary>
    /// The order is accession, name, a flag, the unit accession only when it is non-null, then the
    /// CV id. An empty unit string still counts as present.
    /// </summary>
    public void Write(SerializationWriter writer) {
        writer.WriteString(_accession);
        writer.WriteString(_name);
        bool hasValue = _unitAccession != null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(_unitAccession);
        }
        writer.WriteString(_cvId);
    }

    public void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
