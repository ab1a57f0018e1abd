/*
 * Holds the designer model of one table cell: a content paragraph, optional cell and text styles,
 * row and column spans, and an optional nested table. The fields below become observable
 * properties through the MVVM toolkit. Edits inside the paragraph are raised again as a change of
 * Content, so anything listening to the cell sees text edits. The outline label and the property
 * grid read and write these same properties.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>
/// One cell in a <see cref="TableRowNode"/>. The cell does not hold a
/// <see cref="TableRowNode"/> or column back-link.
/// </summary>
public sealed partial class TableCellNode : DesignerElementBase, IInspectable
{
    /// <summary>
    /// Created once with the cell and never replaced, so the handler the constructor attaches stays
    /// valid for the cell's whole life.
    /// </summary>
    public ParagraphNode Content { get; } = new();

    [ObservableProperty]
    private CellStyle? style;

    [ObservableProperty]
    private TextStyle? textStyle;

    /// <summary>
    /// Both spans start at 1, so a new cell covers one column and one row.
    /// </summary>
    [ObservableProperty]
    private int columnSpan = 1;

    [ObservableProperty]
    private int rowSpan = 1;

    [ObservableProperty]
    private TableNode? nestedTable;

    /// <summary>True when this cell holds a nested table and nothing else — no characterwise content and no cell-level text style.</summary>
    public bool IsTableOnly => NestedTable is not null && Content.Runs.Count == 0 && TextStyle is null;

    /// <summary>
    /// For example, text "Total" with a nested table gives "Total + table", and empty text with no
    /// table gives "(empty cell)".
    /// </summary>
    public override string OutlineLabel =>
        (Content.SimpleText.Length > 0 ? Content.SimpleText : "(empty cell)") +
        (NestedTable is null ? "" : " + table");

    public TableCellNode()
    {
        Content.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Content));
    }

    /// <summary>
    /// Each call builds new categories whose lambdas capture this cell, so grid edits write
    /// straight to its properties.
    /// </summary>
    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            Name = "Cell",
            Entries =
            [
                PropertyEntry.Text("Content", () => Content.SimpleText, v => Content.SimpleText = v),
                PropertyEntry.Text("Column span", () => PropertyParsing.Format(ColumnSpan), v => ColumnSpan = PropertyParsing.ParseInt(v, ColumnSpan)),
                PropertyEntry.Text("Row span", () => PropertyParsing.Format(RowSpan), v => RowSpan = PropertyParsing.ParseInt(v, RowSpan)),
            ],
        },
        new PropertyCategory
        {
            Name = "Text style",
            Entries = StyleEditors.TextStyleEntries(() => TextStyle, v => TextStyle = v),
        },
        new PropertyCategory
        {
            Name = "Cell style",
            Entries = StyleEditors.CellStyleEntries(() => Style, v => Style = v),
        },
    ];
}
