/*
 * Describes one controlled vocabulary (id, full name, version, URI) and writes it to the binary
 * serializer stream.
 */
using System;
using ThermoAccess.Serialization;

namespace ThermoAccess.Ontology;

/**
 * Store Ontologies CV  
 * eg.  MS CV = http://psidev.cvs.sourceforge.net/viewvc/psidev/psi/psi-ms/mzML/controlledVocabulary/psi-ms.obo
 */
public class CvOntology:ISerializable {
    
    private readonly String _cvId;
    private readonly String _cvFullName;
    private readonly String _cvVersion;
    private readonly String _cvURI;

    public CvOntology(String cvId, String cvFullName, String cvVersion, String cvUri) {
        _cvId = cvId;
        _cvFullName = cvFullName;
        _cvVersion = cvVersion;
        _cvURI = cvUri;
    }

    /// <summary>
    /// The field order is fixed: id, full name, a flag, the version only when the flag is true,
    /// then the URI. A null version and an empty version both write false, so the reader sees no
    /// version in either case.
    /// </summary>
    public void Write(SerializationWriter writer) {
        writer.WriteString(_cvId);
        writer.WriteString( _cvFullName);
        bool hasValue = !string.IsNullOrEmpty(_cvVersion);
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(_cvVersion);
        }
        writer.WriteString(_cvURI);
    }

    public void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
