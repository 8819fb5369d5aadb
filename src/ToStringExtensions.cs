using System.Globalization;

/// <summary>
/// Returns cached strings for small non negative numbers to avoid creating garbage.
/// </summary>
internal static class ToStringExtensions
{
    private const int _top = 9;
    private static string[] _cache = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

    public static string ToStringLookupNatural(this int value)
    {
        // Values from 0 to 9 return shared cached strings. Anything else allocates a new string
        // using the invariant culture.
        if (value >= 0 && value <= _top)
        {
            return _cache[value];
        }
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
