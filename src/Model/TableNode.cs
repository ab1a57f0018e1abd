using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>
/// A table block. The grid itself is addressed through the Outline tree —
/// columns and rows are children of the table, cells are children of rows.
/// Each node holds an <see cref="ObservableCollection{T}"/> of its children.
/// </summary>
public sealed partial class TableNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    public ObservableCollection<ColumnDefNode> Columns { get; } = [];
    public ObservableCollection<TableRowNode> Rows { get; } = [];

    [ObservableProperty]
    private bool keepTogether;

    [ObservableProperty]
    private bool keepWithNext;

    public override string OutlineLabel => $"Table ({Columns.Count} columns, {Rows.Count} rows)";

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            Name = "Cell style (applies to all cells)",
            Entries = StyleEditors.CellStyleEntries(
                () => AllCells.FirstOrDefault()?.Style,
                style =>
                {
                    // Assigns the same style to every cell present now; rows or cells added later
                    // keep their own style.
                    foreach (var cell in AllCells)
                    {
                        cell.Style = style;
                    }
                }),
        },
        PaginationEntries.Category(this),
    ];

    /// <summary>
    /// Re-evaluated on each access, walking rows in order and then each row's cells.
    /// </summary>
    private IEnumerable<TableCellNode> AllCells => Rows.SelectMany(row => row.Cells);
}
