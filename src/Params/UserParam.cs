/*
 * A user-defined parameter: a UserText that also carries an optional unit accession.
 */
using System;
using ThermoAccess.Serialization;

namespace ThermoAccess.Params;

public  class UserParam : UserText
{
    public String? unitAccession { get; set;}

    public UserParam(String name, String value, String type, String unitAccession) : base (name, type) {
        this.value = value;
        this.unitAccession = unitAccession;
    }

    /// <summary>
    /// Replaces the base layout rather than extending it, and the base Write is not called. The
    /// order is name, flagged value, type, then flagged unit accession.
    /// </summary>
    public override void Write(SerializationWriter writer) {
        writer.WriteString(name);
        bool hasValue = value != null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(value);
        }
        writer.WriteString(type);
        hasValue = unitAccession != null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(unitAccession);
        }
    }

}
