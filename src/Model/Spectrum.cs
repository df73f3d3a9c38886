using ThermoAccess.Serialization;

namespace ThermoAccess.Model;

/// <summary>
/// One scan as sent to the serializer server: its header, then its peaks.
/// </summary>
public class Spectrum : ISerializable
{
    private readonly SpectrumHeader _header;
    private readonly SpectrumData _data;

    public Spectrum(SpectrumHeader header, SpectrumData data)
    {
        _header = header;
        _data = data;
    }

    public SpectrumHeader GetHeader()
    {
        return _header;
    }

    public SpectrumData GetData()
    {
        return _data;
    }

    public void Write(SerializationWriter writer)
    {
        _header.Write(writer);
        _data.Write(writer);
    }

    public void Read(SerializationReader reader)
    {
        throw new NotImplementedException();
    }
}
