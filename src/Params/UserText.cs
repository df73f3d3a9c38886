/*
 * A named, typed user-defined entry with an optional value, written to the serializer stream.
 */
using System;
using ThermoAccess.Serialization;

namespace ThermoAccess.Params;

public class UserText : ISerializable {

    
    public String name { get; set; }
    public String? value { get; set; }
    public String type { get; set; }

    public UserText(String name, String type) {
        this.name = name;
        this.type = type;
    }

    /// <summary>
    /// The order is name, a flag with the value only when it is non-null, then type. UserParam
    /// overrides this with its own full layout.
    /// </summary>
    public virtual void Write(SerializationWriter writer) {
        writer.WriteString(name);
        bool hasValue = value != null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(value);
        }
        writer.WriteString(type);
    }

    public virtual  void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
