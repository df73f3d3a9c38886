namespace ThermoAccess.Serialization;

/// <summary>
/// A part of a request to the serializer server, written field by field in a fixed order.
/// </summary>
public interface ISerializable
{
    void Write(SerializationWriter writer);

    void Read(SerializationReader reader);
}
