using ThermoAccess.Serialization;

namespace ThermoAccess.Model;

public enum DataMode
{
    Profile = 0,
    Centroid = 1,
    Fitted = 2
}

/// <summary>
/// How the peaks of one spectrum were produced, sent after the spectrum itself.
/// </summary>
public class DataEncoding : ISerializable
{
    public DataMode mode { get; set; }

    public DataEncoding(DataMode mode)
    {
        this.mode = mode;
    }

    public void Write(SerializationWriter writer)
    {
        writer.WriteInt32((int)mode);
    }

    public void Read(SerializationReader reader)
    {
        throw new NotImplementedException();
    }
}
