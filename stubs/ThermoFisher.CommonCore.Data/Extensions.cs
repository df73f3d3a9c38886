// Stand-in for Thermo's RawFileReader library: only the members ThermoAccess calls.
namespace ThermoFisher.CommonCore.Data;

public static class Extensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items)
    {
        return items == null || !items.Any();
    }
}
