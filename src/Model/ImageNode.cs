using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>A raster image element.</summary>
public sealed partial class ImageNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    public ImageNode()
    {
    }

    [ObservableProperty] private byte[] data = [];
    [ObservableProperty] private bool keepTogether;
    [ObservableProperty] private bool keepWithNext;
    [ObservableProperty] private ImageFit fit;
    [ObservableProperty] private float? width;
    [ObservableProperty] private float? height;
    [ObservableProperty] private TextAlignment? alignment;
    [ObservableProperty] private string? fileName;

    public override string OutlineLabel => "Image (" + (FileName ?? $"{Data.Length:N0} bytes") + ")";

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
                PropertyEntry.Text("Width", () => this.Width is { } wi ? PropertyParsing.Format(wi) : "",
                    value => Width = string.IsNullOrWhiteSpace(value) ? null : Math.Max(0.1f, PropertyParsing.ParseFloat(value, this.Width ?? 100f)),
                    "Fixed width in points; with Height: contain-in-box. Blank uses Fit."),
                PropertyEntry.Text("Height", () => this.Height is { } he ? PropertyParsing.Format(he) : "",
                    value => Height = string.IsNullOrWhiteSpace(value) ? null : Math.Max(0.1f, PropertyParsing.ParseFloat(value, this.Height ?? 100f)),
                    "Fixed height in points; with Width: contain-in-box. Blank uses Fit."),
                PropertyEntry.Enum("Alignment", () => Alignment, value => Alignment = value, allowUnset: true),
            ],
        },
        PaginationEntries.Category(this),
    ];
}
