/*
 * Holds one controlled-vocabulary parameter as attached to a ParamContainer: the term's CV,
 * accession and name, plus an optional value and an optional unit description. It writes all of
 * this to the serializer stream.
 */
using System;
using ThermoAccess.Serialization;

namespace ThermoAccess.Params;

public  class CvParam : ISerializable {
    public String cvReference { get; set; }
    public String? accession { get; set; }
    public String? name { get; set; }
    public String? value { get; set; }
    public String? unitCvRef { get; set; }
    public String? unitAccession { get; set; }
    public String? unitName { get; set; }

    public CvParam(String cvReference, String accession, String name)
    {
        this.accession = accession;
        this.name = name;
        this.cvReference = cvReference;
    }

    /// <summary>
    /// The three strings are always written first. Then value, unit CV reference, unit accession
    /// and unit name each write a boolean and, only when non-null, the string. A reader must check
    /// each flag in this order.
    /// </summary>
    public void Write(SerializationWriter writer) {
        writer.WriteString(cvReference);
        writer.WriteString(accession);
        writer.WriteString(name);
        bool hasValue = value!=null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(value);
        }
        hasValue = unitCvRef!=null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(unitCvRef);
        }
        hasValue = unitAccession!=null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(unitAccession);
        }
        hasValue = unitName!=null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(unitName);
        }
    }

    public void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
