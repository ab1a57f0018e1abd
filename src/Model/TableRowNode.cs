/*
 * Holds the designer model of one table row: an observable list of cells plus observable Kind and
 * Repeat values. The outline label words itself from Kind and the cell count. The property grid
 * edits both enums.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>
/// One row in a <see cref="TableNode"/>. The row does not hold a <see cref="TableNode"/>
/// back-link.
/// </summary>
public sealed partial class TableRowNode : DesignerElementBase, IInspectable
{
    public ObservableCollection<TableCellNode> Cells { get; } = [];

    [ObservableProperty]
    private RowKind kind;

    [ObservableProperty]
    private TableRowRepeat repeat;

    /// <summary>
    /// For example, a HEADER row with 3 cells reads "Header row (3 cells)". Any kind other than
    /// HEADER or FOOTER reads "Row (3 cells)".
    /// </summary>
    public override string OutlineLabel => Kind switch
    {
        RowKind.HEADER => $"Header row ({Cells.Count} cells)",
        RowKind.FOOTER => $"Footer row ({Cells.Count} cells)",
        _ => $"Row ({Cells.Count} cells)",
    };

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            // If the enum editor passes null, the current Kind or Repeat is kept.
            Name = "Row",
            Entries =
            [
                PropertyEntry.Enum<RowKind>("Kind", () => Kind, v => Kind = v ?? Kind),
                PropertyEntry.Enum<TableRowRepeat>("Repeat (header/footer only)", () => Repeat, v => Repeat = v ?? Repeat),
            ],
        },
    ];
}
