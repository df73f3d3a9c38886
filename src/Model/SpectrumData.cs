using ThermoAccess.Serialization;

namespace ThermoAccess.Model;

/// <summary>
/// Peaks as parallel m/z and intensity arrays. Fitted spectra add the left and right half-widths at
/// half maximum, and noise is added only on request; each of the two groups is written behind a
/// presence flag.
/// </summary>
public class SpectrumData : ISerializable
{
    private readonly double[] _mzList;
    private readonly float[] _intensityList;

    public float[]? leftHwhmList { get; set; }
    public float[]? rightHwhmList { get; set; }
    public float[]? noiseMzList { get; set; }
    public float[]? noiseList { get; set; }
    public float[]? baselineList { get; set; }

    public SpectrumData(double[] mzList, float[] intensityList)
    {
        _mzList = mzList;
        _intensityList = intensityList;
    }

    public double[] GetPeaksMz()
    {
        return _mzList;
    }

    public float[] GetPeaksIntensity()
    {
        return _intensityList;
    }

    public void Write(SerializationWriter writer)
    {
        writer.Write(_mzList);
        writer.Write(_intensityList);
        var hasHwhm = leftHwhmList != null && rightHwhmList != null;
        writer.WriteBoolean(hasHwhm);
        if (hasHwhm)
        {
            writer.Write(leftHwhmList!);
            writer.Write(rightHwhmList!);
        }
        var hasNoise = noiseMzList != null && noiseList != null && baselineList != null;
        writer.WriteBoolean(hasNoise);
        if (hasNoise)
        {
            writer.Write(noiseMzList!);
            writer.Write(noiseList!);
            writer.Write(baselineList!);
        }
    }

    public void Read(SerializationReader reader)
    {
        throw new NotImplementedException();
    }
}
