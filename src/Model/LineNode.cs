/*
 * Models a horizontal rule with thickness, optional color, width, alignment and line style, plus
 * pagination flags, as toolkit-generated observable properties. GetPropertyCategories exposes them
 * to the property grid alongside the shared pagination category.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>A horizontal line (rule).</summary>
public sealed partial class LineNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    [ObservableProperty] private float thickness = 1;
    [ObservableProperty] private bool keepTogether;
    [ObservableProperty] private bool keepWithNext;
    [ObservableProperty] private Color? color;
    [ObservableProperty] private float? width;
    [ObservableProperty] private TextAlignment? alignment;
    [ObservableProperty] private LineStyle style;

    public override string OutlineLabel => "Horizontal line";

    /// <summary>
    /// The Width setter works as in ImageNode: blank means null, otherwise the value is floored at
    /// 0.1. The Alignment setter stores JUSTIFY as null, so choosing it leaves the line unaligned.
    /// The Style setter keeps the current style when the grid passes null, because Style is not
    /// nullable.
    /// </summary>
    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new()
        {
            Name = "Line",
            Entries =
            [
                PropertyEntry.Text("Thickness", () => PropertyParsing.Format(Thickness), value => Thickness = PropertyParsing.ParseFloat(value, Thickness)),
                PropertyEntry.ColorField("Color", () => Color, value => Color = value),
                PropertyEntry.Text("Width", () => Width is { } w ? PropertyParsing.Format(w) : "",
                    value => Width = string.IsNullOrWhiteSpace(value) ? null : Math.Max(0.1f, PropertyParsing.ParseFloat(value, Width ?? 100f)),
                    "Length in points. Blank spans the full content width."),
                PropertyEntry.Enum("Alignment", () => Alignment, value => Alignment = value == TextAlignment.JUSTIFY ? null : value, allowUnset: true),
                PropertyEntry.Enum("Style", () => (LineStyle?)Style, value => Style = value ?? Style),
            ],
        },
        PaginationEntries.Category(this),
    ];
}
