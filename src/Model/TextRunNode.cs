/*
 * Designer model nodes for document text runs, links, paragraphs, row items, rows and column
 * definitions. Each node is a partial class whose observable properties are generated by the MVVM
 * toolkit, so assigning a property raises change notifications. Each also supplies an outline
 * label, and most supply property-grid categories whose entries read and write the live node
 * through getter and setter lambdas. A paragraph holds an ordered list of runs, and a row item
 * owns one paragraph for its text.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

public sealed partial class TextRunNode : DesignerElementBase, IInspectable
{
    [ObservableProperty]
    public partial string Content { get; set; } = "";

    [ObservableProperty]
    public partial bool IsInline { get; set; }

    [ObservableProperty]
    public partial TextStyle Style { get; set; }

    /// <summary>
    /// An empty string shows a placeholder, so the outline never has a blank entry.
    /// </summary>
    public override string OutlineLabel =>
        Content.Length > 0 ? Content : "(empty text)";

    /// <summary>
    /// The setter lambdas assign through the generated properties, so edits made in the grid raise
    /// the same notifications as edits made in code.
    /// </summary>
    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            Name = "Text",
            Entries =
            [
                PropertyEntry.Text("Content", () => Content, v => Content = v),
                PropertyEntry.Bool("Continue line (Span)", () => IsInline, v => IsInline = v,
                    "Off starts a fresh line (Text); on continues the current line (Span)."),
            ],
        },
        new PropertyCategory { Name = "Style", Entries = StyleEditors.TextStyleEntries(() => Style, v => Style = v) },
    ];
}

public sealed partial class LinkRunNode : DesignerElementBase, IInspectable
{
    [ObservableProperty]
    public partial string Content { get; set; } = "";

    [ObservableProperty]
    public partial string Url { get; set; } = "";

    [ObservableProperty]
    public partial bool IsInline { get; set; }

    [ObservableProperty]
    public partial TextStyle Style { get; set; }

    /// <summary>
    /// No fallback is used here, so a link with empty content and URL is labelled with just the
    /// arrow.
    /// </summary>
    public override string OutlineLabel => Content + " → " + Url;

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            Name = "Link",
            Entries =
            [
                PropertyEntry.Text("Content", () => Content, v => Content = v),
                PropertyEntry.Text("URL", () => Url, v => Url = v),
                PropertyEntry.Bool("Continue line (SpanLink)", () => IsInline, v => IsInline = v,
                    "Off starts a fresh line (Link); on continues the current line (SpanLink)."),
            ],
        },
        new PropertyCategory { Name = "Style", Entries = StyleEditors.TextStyleEntries(() => Style, v => Style = v) },
    ];
}

/// <summary>
/// A paragraph. Edits to <see cref="SimpleText"/> drive its first
/// <see cref="TextRunNode"/>, which is created when there are no runs yet;
/// anything richer is edited by giving it more <see cref="Runs"/>.
/// </summary>
public sealed partial class ParagraphNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    [ObservableProperty]
    public partial bool KeepTogether { get; set; }

    [ObservableProperty]
    public partial bool KeepWithNext { get; set; }

    /// <summary>
    /// Only the pagination flags reach the grid; Style and Runs are not exposed here.
    /// </summary>
    public IReadOnlyList<PropertyCategory> GetPropertyCategories() => [PaginationEntries.Category(this)];

    [ObservableProperty]
    public partial ParagraphStyle Style { get; set; }

    public ObservableCollection<IDesignerElement> Runs { get; } = [];

    public string SimpleText
    {
        // This returns "" when there are no runs or when the first run is not a TextRunNode, such
        // as a LinkRunNode.
        get => Runs.Count > 0 && Runs[0] is TextRunNode t ? t.Content : "";
        set
        {
            // Setting text on an empty paragraph creates its first run, so the value has somewhere
            // to live.
            if (Runs.Count == 0)
            {
                Runs.Add(new TextRunNode());
            }

            // If the first run is a link, the value is not stored, yet the notification below
            // still fires.
            if (Runs[0] is TextRunNode node)
            {
                node.Content = value;
            }

            // SimpleText is not a generated property, so it must raise its own change event; edits
            // made directly on the run notify only the run.
            OnPropertyChanged();
        }
    }

    public override string OutlineLabel
    {
        get
        {
            if (Runs.Count == 0)
            {
                return "(empty paragraph)";
            }

            // Only the first run labels the paragraph; a run of any other type gives the generic
            // word.
            return Runs[0] switch
            {
                TextRunNode t => Truncate(t.Content),
                LinkRunNode l => Truncate(l.Content),
                _ => "Paragraph",
            };
        }
    }

    /// <summary>
    /// Text over 60 characters keeps its first 59 plus an ellipsis, e.g. 75 characters become 60;
    /// text of exactly 60 is left as it is.
    /// </summary>
    private static string Truncate(string value) =>
        value.Length > 60 ? value.Substring(0, 59) + "…" : value;
}

/// <summary>
/// One slot in a row. The item's content is a paragraph whose text is edited
/// through <see cref="ParagraphNode.SimpleText"/>; the sizing and its value
/// show in the outline label.
/// </summary>
public sealed partial class RowItemNode : DesignerElementBase, IInspectable
{
    /// <summary>
    /// Get-only and created with the item, so every row item has a paragraph; the Text entry below
    /// can create that paragraph's first run.
    /// </summary>
    public ParagraphNode Content { get; } = new();

    [ObservableProperty]
    public partial DocRowItemSizing Sizing { get; set; }

    [ObservableProperty]
    public partial float Value { get; set; } = 1f;

    /// <summary>
    /// Any sizing other than FIXED is labelled Relative; "0.#" prints 3 as "3" and 12.5 as "12.5".
    /// </summary>
    public override string OutlineLabel =>
        Sizing == DocRowItemSizing.FIXED ? $"Fixed ({Value:0.#} pt)" : $"Relative (weight {Value:0.#})";

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            Name = "Row item",
            Entries =
            [
                PropertyEntry.Enum<DocRowItemSizing>("Sizing", () => Sizing, v => Sizing = v ?? Sizing),
                PropertyEntry.Text("Value", () => PropertyParsing.Format(Value), v => Value = PropertyParsing.ParseFloat(v, Value), "Points if Fixed, relative weight if Relative."),
                PropertyEntry.Text("Text", () => Content.SimpleText, v => Content.SimpleText = v),
            ],
        },
    ];
}

public sealed partial class RowNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    [ObservableProperty]
    public partial bool KeepTogether { get; set; }

    [ObservableProperty]
    public partial bool KeepWithNext { get; set; }

    /// <summary>
    /// Unlike a paragraph's Runs, this collection only accepts RowItemNode.
    /// </summary>
    public ObservableCollection<RowItemNode> Items { get; } = [];

    public override string OutlineLabel => $"Row ({Items.Count} items)";

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() => [PaginationEntries.Category(this)];
}

public sealed partial class ColumnDefNode : DesignerElementBase, IInspectable
{
    /// <summary>
    /// A new column starts as Relative with a weight of 1.
    /// </summary>
    [ObservableProperty]
    public partial ColumnKind Kind { get; set; } = ColumnKind.RELATIVE;

    [ObservableProperty]
    public partial float Value { get; set; } = 1f;

    /// <summary>
    /// As with row items, every kind other than FIXED is shown as Relative.
    /// </summary>
    public override string OutlineLabel =>
        Kind == ColumnKind.FIXED ? $"Fixed {Value:0.#} pt" : $"Relative {Value:0.#}";

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            Name = "Column",
            Entries =
            [
                PropertyEntry.Enum<ColumnKind>("Kind", () => Kind, v => Kind = v ?? Kind),
                PropertyEntry.Text("Value", () => PropertyParsing.Format(Value), v => Value = PropertyParsing.ParseFloat(v, Value), "Points if Fixed, relative weight if Relative."),
            ],
        },
    ];
}
