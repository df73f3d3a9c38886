/*
 * Holds one unit term used by a parameter, as recorded by ParamsManager.AddCvParam, and writes its
 * accession, name and CV id as three strings in that order.
 */
using System;
using ThermoAccess.Serialization;

namespace ThermoAccess.Ontology;

public class CvUnit:ISerializable {
    
    private readonly String _accession;
    private readonly String _name;
    private readonly String _cvId;

    public CvUnit(String accession, String name, String cvId) {
        _accession = accession;
        _name = name;
        _cvId = cvId;
    }

    public void Write(SerializationWriter writer) {
        writer.WriteString(_accession);
        writer.WriteString(_name);
        writer.WriteString(_cvId);
    }

    public void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
