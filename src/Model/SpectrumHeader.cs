/*
 * Holds the header of one spectrum and writes it in a fixed order: the scalar fields from id to
 * peaksCount, then the two optional precursor values, then the paramTree and scanList containers,
 * and finally the optional precursor container.
 */
using ThermoAccess.Params;
using ThermoAccess.Serialization;

namespace ThermoAccess.Model;

/// <summary>
/// The precursor m/z, the precursor charge and the precursor params are optional and written behind
/// a presence flag; an MS1 spectrum has none of them.
/// </summary>
public class SpectrumHeader : ISerializable
{
    public long id { get; set; }
    /// <summary>
    /// The RAW scan number, while id is the running spectrum number.
    /// </summary>
    public int initialId { get; set; }
    public int msLevel { get; set; }
    public float time { get; set; }
    public double tic { get; set; }
    public double basePeakMz { get; set; }
    public double basePeakIntensity { get; set; }
    public int peaksCount { get; set; }
    /// <summary>
    /// Null means absent, and then only its flag is written.
    /// </summary>
    public double? precursorMz { get; set; }
    public int? precursorCharge { get; set; }
    public ParamContainer paramTree { get; set; } = new();
    public ParamContainer scanList { get; set; } = new();
    public ParamContainer? precursor { get; set; }

    public void Write(SerializationWriter writer)
    {
        writer.WriteInt64(id);
        writer.WriteInt32(initialId);
        writer.WriteInt32(msLevel);
        writer.WriteFloat(time);
        writer.WriteDouble(tic);
        writer.WriteDouble(basePeakMz);
        writer.WriteDouble(basePeakIntensity);
        writer.WriteInt32(peaksCount);
        writer.WriteBoolean(precursorMz.HasValue);
        if (precursorMz.HasValue)
        {
            writer.WriteDouble(precursorMz.Value);
        }
        writer.WriteBoolean(precursorCharge.HasValue);
        if (precursorCharge.HasValue)
        {
            writer.WriteInt32(precursorCharge.Value);
        }
        paramTree.Write(writer);
        scanList.Write(writer);
        // Only the flag is written when precursor is null; otherwise the container follows the
        // flag.
        writer.WriteBoolean(precursor != null);
        precursor?.Write(writer);
    }

    public void Read(SerializationReader reader)
    {
        throw new NotImplementedException();
    }
}
