namespace ThermoAccess.Util;

public static class PrimitiveUtils
{
    /// <summary>
    /// Returns null instead of throwing when the text is not a valid integer.
    /// </summary>
    public static int? ToInt(string s)
    {
        if (int.TryParse(s, out var v))
        {
            return v;
        }

        return null;
    }
     
    /// <summary>
    /// Returns null when the text does not parse. The parse uses the current culture's number
    /// format.
    /// </summary>
    public static double? ToDouble(string s)
    {
        if (double.TryParse(s, out var v))
        {
            return v;
        }

        return null;
    }

    /// <summary>
    /// Formats a number the same way whatever the current culture, as param values are written.
    /// </summary>
    public static string ToInvariantString(double value)
    {
        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
