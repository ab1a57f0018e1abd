/*
 * Models a raster image element in the designer: the raw image bytes, with sizing, fit, alignment
 * and pagination flags held as observable fields that the MVVM toolkit turns into change-notifying
 * properties. The property grid reads and edits them through the categories built by
 * GetPropertyCategories. That method pairs an image category with the shared pagination category.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>A raster image element.</summary>
public sealed partial class ImageNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    [ObservableProperty] private byte[] data = [];
    [ObservableProperty] private bool keepTogether;
    [ObservableProperty] private bool keepWithNext;
    [ObservableProperty] private ImageFit fit;
    [ObservableProperty] private float? width;
    [ObservableProperty] private float? height;
    [ObservableProperty] private TextAlignment? alignment;
    [ObservableProperty] private string? fileName;

    /// <summary>
    /// Shows the file name when one is set, otherwise the byte count with group separators, so a
    /// pasted 12345-byte image reads "Image (12,345 bytes)" in an English culture.
    /// </summary>
    public override string OutlineLabel => "Image (" + (FileName ?? $"{Data.Length:N0} bytes") + ")";

    /// <summary>
    /// Fit stays non-nullable, so a null from the grid keeps the current Fit. A blank Width or
    /// Height clears it to null. Other text goes through ParseFloat with the current value, or 100
    /// when unset, as its second argument. The result is then raised to at least 0.1, so a parsed 0
    /// is stored as 0.1.
    /// </summary>
    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new()
        {
            Name = "Image",
            Entries =
            [
                PropertyEntry.Text("Source file", () => FileName ?? "(pasted)"),
                PropertyEntry.Text("Size", () => $"{Data.Length:N0} bytes"),
                PropertyEntry.Enum("Fit", () => (ImageFit?)Fit, value => Fit = value ?? Fit),
                PropertyEntry.Text("Width", () => Width is { } w ? PropertyParsing.Format(w) : "",
                    value => Width = string.IsNullOrWhiteSpace(value) ? null : Math.Max(0.1f, PropertyParsing.ParseFloat(value, Width ?? 100f)),
                    "Fixed width in points; with Height: contain-in-box. Blank uses Fit."),
                PropertyEntry.Text("Height", () => Height is { } h ? PropertyParsing.Format(h) : "",
                    value => Height = string.IsNullOrWhiteSpace(value) ? null : Math.Max(0.1f, PropertyParsing.ParseFloat(value, Height ?? 100f)),
                    "Fixed height in points; with Width: contain-in-box. Blank uses Fit."),
                PropertyEntry.Enum("Alignment", () => Alignment, value => Alignment = value, allowUnset: true),
            ],
        },
        PaginationEntries.Category(this),
    ];
}
