/*
 * Holds the designer's document-level state (the element list, metadata, page setup, default text
 * style, header, footer, watermark and page background) and raises change notifications whenever
 * any of it is set. GetPropertyCategories exposes that state to the property grid as getter and
 * setter lambdas over these same properties, and its setters normalize input before assigning.
 * EffectivePageSize and BuildMetadata derive the values actually handed on: the first turns the
 * page size when Landscape is set, and the second returns null unless at least one metadata field
 * is non-empty, turning empty fields into null.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

public sealed partial class DesignerDocument : ObservableObject, IInspectable
{
    /// <summary>
    /// Get-only, so the list itself is never replaced; changes arrive as CollectionChanged events
    /// rather than property-change notifications.
    /// </summary>
    public ObservableCollection<IDesignerElement> Elements { get; } = new();

    /// <summary>
    /// The toolkit generates a public MetadataTitle property from this field; Author and Subject
    /// below follow the same pattern.
    /// </summary>
    [ObservableProperty] private string? _metadataTitle;
    [ObservableProperty] private string? _metadataAuthor;
    [ObservableProperty] private string? _metadataSubject;

    /// <summary>
    /// Defaults to A4; null is a valid value that the page-size editor offers as Blank.
    /// </summary>
    public PageSize? PageSize { get; set => SetProperty(ref field, value); } = PageSize.A4;

    [ObservableProperty] private bool _landscape;
    /// <summary>
    /// Uniform margin in points, applied to every side.
    /// </summary>
    [ObservableProperty] private float _marginAll = 40f;

    private float? _minRowHeight;
    /// <summary>
    /// Null keeps the 24pt default, and the grid setter never stores less than 0.1.
    /// </summary>
    public float? MinRowHeight { get => _minRowHeight; set => SetProperty(ref _minRowHeight, value); }

    private TextStyle? _defaultTextStyle;
    public TextStyle? DefaultTextStyle { get => _defaultTextStyle; set => SetProperty(ref _defaultTextStyle, value); }

    private ParagraphNode? _header;
    /// <summary>
    /// SetProperty raises a notification only when a different value is assigned.
    /// </summary>
    public ParagraphNode? Header { get => _header; set => SetProperty(ref _header, value); }

    private ParagraphNode? _footer;
    public ParagraphNode? Footer { get => _footer; set => SetProperty(ref _footer, value); }

    public DesignerDocument()
    {
        // Watermark/PageBackground are never replaced — relay their change events.
        Watermark.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Watermark));
        PageBackground.PropertyChanged += (_, _) => OnPropertyChanged(nameof(PageBackground));
    }

    /// <summary>
    /// Property initializers run before the constructor body, so both objects already exist when
    /// the constructor subscribes to them.
    /// </summary>
    public WatermarkSettings Watermark { get; } = new();
    public PageBackgroundSettings PageBackground { get; } = new();

    /// <summary>
    /// Example: A4 with Landscape true yields A4.Landscape(); a null PageSize stays null whatever
    /// Landscape says.
    /// </summary>
    public PageSize? EffectivePageSize => PageSize is { } size ? (Landscape ? size.Landscape() : size) : null;

    public DocumentMetadata? BuildMetadata() =>
        !string.IsNullOrEmpty(MetadataTitle) || !string.IsNullOrEmpty(MetadataAuthor) || !string.IsNullOrEmpty(MetadataSubject)
            ? new DocumentMetadata(
                string.IsNullOrEmpty(MetadataTitle) ? null : MetadataTitle,
                string.IsNullOrEmpty(MetadataAuthor) ? null : MetadataAuthor,
                string.IsNullOrEmpty(MetadataSubject) ? null : MetadataSubject)
            : null;

    // The "Page size" editor uses a closed preset list (Blank + A4/A3/A5/Letter/Legal).
    private enum PageSizePreset { A3, A4, A5, LETTER, LEGAL }

    /// <summary>
    /// Any non-null size that matches none of A3, A5, Letter or Legal maps to A4, including A4
    /// itself.
    /// </summary>
    private static PageSizePreset? ToPreset(PageSize? size) =>
        size is null ? null :
        size == PageSize.A3 ? PageSizePreset.A3 :
        size == PageSize.A5 ? PageSizePreset.A5 :
        size == PageSize.Letter ? PageSizePreset.LETTER :
        size == PageSize.Legal ? PageSizePreset.LEGAL : PageSizePreset.A4;

    /// <summary>
    /// Inverse of ToPreset for the five presets; A4 comes from the default arm.
    /// </summary>
    private static PageSize FromPreset(PageSizePreset preset) => preset switch
    {
        PageSizePreset.A3 => PageSize.A3,
        PageSizePreset.A5 => PageSize.A5,
        PageSizePreset.LETTER => PageSize.Letter,
        PageSizePreset.LEGAL => PageSize.Legal,
        _ => PageSize.A4
    };

    /// <summary>
    /// Builds a new list on each call. The lambdas capture this instance, so grid edits go through
    /// the property setters and raise their notifications. Numeric setters pass the current value
    /// as ParseFloat's fallback. Opacity is clamped to 0.01–1 ("5" becomes 1, "0" becomes 0.01),
    /// and a font size is at least 1. Watermark text drops CR and turns LF into a space, so
    /// "a\r\nb" becomes "a b". Enum setters map null to the enum's default, null colors fall back
    /// to fixed colors, and the two image-file entries have no setter.
    /// </summary>
    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            // Whitespace-only input is stored as null and null is shown as "", so clearing all
            // three fields makes BuildMetadata return null.
            Name = "Metadata",
            Entries =
            [
                PropertyEntry.Text("Title", () => MetadataTitle ?? "", v => MetadataTitle = string.IsNullOrWhiteSpace(v) ? null : v),
                PropertyEntry.Text("Author", () => MetadataAuthor ?? "", v => MetadataAuthor = string.IsNullOrWhiteSpace(v) ? null : v),
                PropertyEntry.Text("Subject", () => MetadataSubject ?? "", v => MetadataSubject = string.IsNullOrWhiteSpace(v) ? null : v)
            ]
        },
        new PropertyCategory
        {
            Name = "Page",
            Entries =
            [
                PropertyEntry.Enum<PageSizePreset>("Page size", () => ToPreset(PageSize), v => PageSize = v is null ? null : FromPreset(v.Value), allowUnset: true,
                    help: "Blank uses the renderer's default page size."),
                PropertyEntry.Bool("Landscape", () => Landscape, v => Landscape = v),
                PropertyEntry.Text("Margin", () => PropertyParsing.Format(MarginAll), v => MarginAll = PropertyParsing.ParseFloat(v, MarginAll),
                    "Uniform page margin, in points."),
                PropertyEntry.Text("Min row height", () => MinRowHeight is { } h ? PropertyParsing.Format(h) : "",
                    v => MinRowHeight = string.IsNullOrWhiteSpace(v) ? null : Math.Max(0.1f, PropertyParsing.ParseFloat(v, MinRowHeight ?? 24f)),
                    "Minimum table row height, in points. Blank keeps the 24pt default.")
            ]
        },
        new PropertyCategory
        {
            Name = "Default text style",
            Entries = StyleEditors.TextStyleEntries(() => DefaultTextStyle, v => DefaultTextStyle = v)
        },
        new PropertyCategory
        {
            Name = "Watermark",
            Entries =
            [
                PropertyEntry.Enum<WatermarkMode>("Mode", () => Watermark.Mode, v => Watermark.Mode = v.GetValueOrDefault(), allowUnset: false),
                PropertyEntry.Text("Text", () => Watermark.Text, v => Watermark.Text = v.Replace("\r", "").Replace("\n", " "), "Text watermarks only."),
                PropertyEntry.ColorField("Color", () => Watermark.Color, v => Watermark.Color = v ?? Colors.Grey.Medium, help: "Text watermarks only. Opacity is the separate knob below."),
                PropertyEntry.Text("Opacity", () => PropertyParsing.Format(Watermark.Opacity), v => Watermark.Opacity = Math.Clamp(PropertyParsing.ParseFloat(v, Watermark.Opacity), 0.01f, 1f), "0–1; the default is 0.15."),
                PropertyEntry.Text("Rotation", () => PropertyParsing.Format(Watermark.Rotation), v => Watermark.Rotation = PropertyParsing.ParseFloat(v, Watermark.Rotation), "Degrees counter-clockwise. Text watermarks only; the default is 45."),
                PropertyEntry.Text("Font size", () => Watermark.FontSize is { } f ? PropertyParsing.Format(f) : "", v => Watermark.FontSize = string.IsNullOrWhiteSpace(v) ? null : Math.Max(1f, PropertyParsing.ParseFloat(v, Watermark.FontSize ?? 96f)), "Text watermarks only. Blank auto-fits the page diagonal."),
                PropertyEntry.Text("Font family", () => Watermark.FontFamily ?? "", v => Watermark.FontFamily = string.IsNullOrWhiteSpace(v) ? null : v, "Text watermarks only."),
                PropertyEntry.Text("Image file", () => Watermark.ImageFileName ?? "(none)", help: "Pick via right-click on the Document node → Choose watermark image…"),
            ]
        },
        new PropertyCategory
        {
            Name = "Page background",
            Entries =
            [
                PropertyEntry.Enum<PageBackgroundMode>("Mode", () => PageBackground.Mode, v => PageBackground.Mode = v.GetValueOrDefault(), allowUnset: false),
                PropertyEntry.ColorField("Color", () => PageBackground.Color, v => PageBackground.Color = v ?? Colors.White, help: "Color mode only."),
                PropertyEntry.Text("Gradient angle", () => PropertyParsing.Format(PageBackground.GradientAngle), v => PageBackground.GradientAngle = PropertyParsing.ParseFloat(v, PageBackground.GradientAngle), "Degrees counter-clockwise from left→right; 90 is bottom→top."),
                PropertyEntry.ColorField("Gradient from", () => PageBackground.GradientFrom, v => PageBackground.GradientFrom = v ?? Colors.White),
                PropertyEntry.ColorField("Gradient to", () => PageBackground.GradientTo, v => PageBackground.GradientTo = v ?? Colors.Grey.Lighten2),
                PropertyEntry.Enum<PageBackgroundFit>("Image fit", () => PageBackground.ImageFit, v => PageBackground.ImageFit = v.GetValueOrDefault(), allowUnset: false, help: "Image mode only."),
                PropertyEntry.Text("Image file", () => PageBackground.ImageFileName ?? "(none)", help: "Pick via right-click on the Document node → Choose page background image…"),
            ]
        }
    ];
}
