using System.Globalization;

namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// Shared float/int ↔ string conversion for the property-editor's numeric text fields.
/// Invariant culture so a value typed in one locale round-trips in another.
/// </summary>
internal static class PropertyParsing
{
    /// <summary>
    /// Rounds to at most two decimals: 3.14159 shows "3.14", 2.5 shows "2.5", 4 shows "4".
    /// </summary>
    public static string Format(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    public static string Format(float? value) => value.HasValue ? Format(value.Value) : "";
    public static string Format(int value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// NumberStyles.Float accepts exponents ("1e3" gives 1000) but not thousands separators.
    /// </summary>
    public static float ParseFloat(string text, float fallback)
        => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
    /// <summary>
    /// Blank and unparsable text both yield null.
    /// </summary>
    public static float? ParseFloatOrNull(string text)
        => string.IsNullOrWhiteSpace(text)
            ? null
            : float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
    public static int ParseInt(string text, int fallback)
        => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
}
