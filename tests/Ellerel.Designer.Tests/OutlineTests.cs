/*
 * These tests drive DesignerViewModel as the window would, through its commands, the actions
 * listed on each outline node, its selection and drag reordering, and then check the document
 * model, the outline's text and the generated code. Node, Act and Has find an outline node by the
 * model object it shows, searching depth-first from TreeRoots[0], and then run or look up one of
 * its actions by its label. Node is called again after every change because the outline is rebuilt
 * and an old node keeps its old text. Each test runs its body through Ui.Run.
 */
using Ellerel.Core;
using Ellerel.Designer.App.Model;
using Ellerel.Designer.App.ViewModels;
using Xunit;

namespace Ellerel.Designer.Tests;

/// <summary>The outline jobs, through <see cref="DesignerViewModel"/> as the window drives it.</summary>
public sealed class OutlineTests
{
    /// <summary>
    /// The match is by reference, so two equal-valued model objects never stand in for each other,
    /// and the first match in child order wins. A target that is not in the outline throws rather
    /// than returning null.
    /// </summary>
    internal static DesignerTreeNode Node(DesignerViewModel vm, object target)
    {
        static DesignerTreeNode? Find(DesignerTreeNode node, object target) =>
            ReferenceEquals(node.Target, target) ? node : node.Children.Select(c => Find(c, target)).FirstOrDefault(n => n is not null);
        return Find(vm.TreeRoots[0], target) ?? throw new InvalidOperationException("not in the outline");
    }

    /// <summary>
    /// Single makes a missing or doubled label fail the test at once. The command gets the action's
    /// own Parameter, as a click in the window would pass it.
    /// </summary>
    internal static void Act(DesignerViewModel vm, object target, string label)
    {
        var action = Node(vm, target).Actions.Single(a => a.Label == label);
        action.Command.Execute(action.Parameter);
    }

    internal static bool Has(DesignerViewModel vm, object target, string label) =>
        Node(vm, target).Actions.Any(a => a.Label == label);

    [Fact]
    public Task ToolbarAndDocumentMenuAddEveryBlockAndSelectIt() => Ui.Run(() =>
    {
        // Replacing ChooseImageAsync gives "Add image…" fixed bytes and a file name without a
        // dialog, and that name shows up later in the node's text.
        var vm = new DesignerViewModel { ChooseImageAsync = () => Task.FromResult<(byte[], string)?>(([1, 2, 3], "logo.png")) };
        vm.AddParagraphCommand.Execute(null);
        vm.AddTableCommand.Execute(null);
        vm.AddListCommand.Execute(null);
        vm.AddRowCommand.Execute(null);
        vm.AddLineCommand.Execute(null);
        vm.AddPageBreakCommand.Execute(null);
        Act(vm, vm.Document, "Add image…");
        Act(vm, vm.Document, "Add paragraph");

        Assert.Equal(
            [typeof(ParagraphNode), typeof(TableNode), typeof(ListNode), typeof(RowNode), typeof(LineNode), typeof(PageBreakNode), typeof(ImageNode), typeof(ParagraphNode)],
            vm.Document.Elements.Select(e => e.GetType()));
        // A table added from the toolbar starts with two columns.
        Assert.Equal(2, ((TableNode)vm.Document.Elements[1]).Columns.Count);
        Assert.Equal("Image (logo.png)", Node(vm, vm.Document.Elements[6]).DisplayText);
        // The block added last becomes the selection.
        Assert.Same(vm.Document.Elements[7], vm.SelectedTarget);
        Assert.Equal(8, vm.TreeRoots[0].Children.Count);
    });

    [Fact]
    public Task ContextActionsBuildTheStructureInsideBlocks() => Ui.Run(() =>
    {
        var vm = new DesignerViewModel();
        vm.AddTableCommand.Execute(null);
        var table = (TableNode)vm.Document.Elements[0];
        // This node is taken before the outline is rebuilt, and its text is checked again at 180.
        var firstOutlineColumn = Node(vm, table.Columns[0]);
        Act(vm, table, "Add body row");
        Act(vm, table, "Add footer row");
        Act(vm, table, "Add column");
        Act(vm, table, "Add header row");
        Act(vm, table, "Add body row");

        // Rows are grouped by kind, whatever order they were added in. Rows that exist before "Add
        // column" keep their 2 cells, and later rows get 3: header 3, first body 2, second body 3,
        // footer 2.
        Assert.Equal([RowKind.HEADER, RowKind.BODY, RowKind.BODY, RowKind.FOOTER], table.Rows.Select(r => r.Kind));
        Assert.Equal([3, 2, 3, 2], table.Rows.Select(r => r.Cells.Count));
        table.Columns[0].Value = 3;
        Assert.Equal("Relative 3", Node(vm, table.Columns[0]).DisplayText);
        Assert.Equal("Relative 1", firstOutlineColumn.DisplayText); // a rebuilt outline lets go of the old one
        // Rows[1] is the first body row, which has 2 cells, so the new cell lands at index 2.
        Act(vm, table.Rows[1], "Add cell");
        var cell = table.Rows[1].Cells[2];
        Act(vm, cell, "Add nested table");
        Assert.NotNull(cell.NestedTable);
        // Once the cell holds a nested table, the action is no longer offered.
        Assert.False(Has(vm, cell, "Add nested table"));

        vm.AddListCommand.Execute(null);
        var list = (ListNode)vm.Document.Elements[1];
        Act(vm, list, "Add item");
        Act(vm, list.Items[0], "Add sub-list");
        Assert.NotNull(list.Items[0].SubList);
        Assert.False(Has(vm, list.Items[0], "Add sub-list"));

        vm.AddRowCommand.Execute(null);
        var row = (RowNode)vm.Document.Elements[2];
        Act(vm, row, "Add item");
        Assert.Single(row.Items);

        Act(vm, list.Items[0].Content, "Add text run");
        Act(vm, list.Items[0].Content, "Add link run");
        Assert.Equal([typeof(TextRunNode), typeof(LinkRunNode)], list.Items[0].Content.Runs.Select(r => r.GetType()));
        // The run added last becomes the selection.
        Assert.Same(list.Items[0].Content.Runs[1], vm.SelectedTarget);
        list.Items[0].Content.SimpleText = "First";
        Assert.Equal("First", Node(vm, list.Items[0]).DisplayText); // the item's label follows its text
    });

    [Fact]
    public Task HeaderAndFooterAreAddedOnceAndDeleteClearsTheSlot() => Ui.Run(() =>
    {
        var vm = new DesignerViewModel();
        vm.AddHeaderCommand.Execute(null);
        var header = vm.Document.Header!;
        vm.AddHeaderCommand.Execute(null);
        Act(vm, vm.Document, "Add page footer");
        vm.AddParagraphCommand.Execute(null);

        // A second "Add page header" keeps the existing header instance.
        Assert.Same(header, vm.Document.Header);
        // The header is listed before the elements and the footer after them, and neither has
        // "Move up".
        Assert.Equal(["Page header", "(empty paragraph)", "Page footer"], vm.TreeRoots[0].Children.Select(n => n.DisplayText));
        Assert.False(Has(vm, vm.Document, "Add page header"));
        Assert.False(Has(vm, vm.Document, "Add page footer"));
        Assert.False(Has(vm, header, "Move up"));

        Act(vm, header, "Delete");
        Assert.Null(vm.Document.Header);
        Assert.True(Has(vm, vm.Document, "Add page header"));
        // Only the paragraph is in Elements, because the header and footer sit in their own slots.
        Assert.Single(vm.Document.Elements);
    });

    [Fact]
    public Task DeleteAndMoveRearrangeSiblings() => Ui.Run(() =>
    {
        var vm = new DesignerViewModel();
        vm.AddParagraphCommand.Execute(null);
        vm.AddLineCommand.Execute(null);
        vm.AddPageBreakCommand.Execute(null);
        var (paragraph, line, pageBreak) = (vm.Document.Elements[0], vm.Document.Elements[1], vm.Document.Elements[2]);

        // Starting from [paragraph, line, pageBreak], moving pageBreak up gives [paragraph,
        // pageBreak, line]. The paragraph, already first, still offers "Move up", but that leaves
        // the order as it is, so the "Move down" that follows gives [pageBreak, paragraph, line].
        Act(vm, pageBreak, "Move up");
        Assert.Equal([paragraph, pageBreak, line], vm.Document.Elements);
        Assert.Same(pageBreak, vm.SelectedTarget);
        Act(vm, paragraph, "Move up");
        Act(vm, paragraph, "Move down");
        Assert.Equal([pageBreak, paragraph, line], vm.Document.Elements);

        // RemoveSelectedCommand acts on SelectedTreeNode, so this sets it first.
        vm.SelectedTreeNode = Node(vm, pageBreak);
        vm.RemoveSelectedCommand.Execute(null);
        Act(vm, line, "Delete");
        Assert.Equal([paragraph], vm.Document.Elements);
        Assert.Single(vm.TreeRoots[0].Children);
    });

    [Fact]
    public Task DragReorderMovesBeforeOrAfterWithinOneParentOnly() => Ui.Run(() =>
    {
        var vm = new DesignerViewModel();
        vm.AddParagraphCommand.Execute(null);
        vm.AddLineCommand.Execute(null);
        vm.AddTableCommand.Execute(null);
        var (a, b, table) = (vm.Document.Elements[0], vm.Document.Elements[1], (TableNode)vm.Document.Elements[2]);
        Act(vm, table, "Add body row");
        DesignerTreeNode N(object target) => Node(vm, target);

        // Starting from [a, b, table], placing table before a gives [table, a, b], and placing it
        // after b brings back [a, b, table].
        Assert.True(vm.TryReorder(N(table), N(a), placeAfter: false));
        Assert.Equal([table, a, b], vm.Document.Elements);
        Assert.True(vm.TryReorder(N(table), N(b), placeAfter: true));
        Assert.Equal([a, b, table], vm.Document.Elements);

        // Moves that would leave the order unchanged (a before b when it is already there, or a
        // onto itself) return false. So do moves between nodes with different parents, such as a
        // row onto a top-level block, and a column onto a row. The last assert shows that refused
        // moves leave Elements as they were.
        Assert.False(vm.TryReorder(N(a), N(b), placeAfter: false));
        Assert.False(vm.TryReorder(N(a), N(a), placeAfter: true));
        Assert.False(DesignerViewModel.CanReorder(N(table.Rows[0]), N(b)));
        Assert.False(vm.TryReorder(N(table.Columns[0]), N(table.Rows[0]), placeAfter: false));
        Assert.Equal([a, b, table], vm.Document.Elements);
    });

    [Fact]
    public Task GeneratedCodeFollowsTheModel() => Ui.Run(async () =>
    {
        var vm = new DesignerViewModel();
        vm.AddTableCommand.Execute(null);
        var table = (TableNode)vm.Document.Elements[0];
        Act(vm, table, "Add header row");
        table.Rows[0].Cells[0].Content.SimpleText = "Name";
        table.Columns[1].Kind = ColumnKind.FIXED;
        table.Columns[1].Value = 80;
        vm.AddLineCommand.Execute(null);
        ((LineNode)vm.Document.Elements[1]).Style = LineStyle.DASHED;

        // GeneratedCode reflects the model only after RefreshCommand has run. The expected text
        // shows the defaults: A4, a margin of 40, a first column of Relative 1, and an empty
        // string for a cell with no text. ReplaceLineEndings keeps the comparison independent of
        // this file's line endings.
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(
            """
            var document = Document.Create(doc => doc
                .PageSize(PageSize.A4)
                .Margin(40f)
                .Table(t => t
                    .Columns(c => c
                        .RelativeColumn(1f)
                        .FixedColumn(80f)
                    )
                    .Header(r => r
                        .Cell("Name")
                        .Cell("")
                    )
                )
                .Line(1f, style: LineStyle.DASHED)
            );

            """.ReplaceLineEndings("\n"),
            vm.GeneratedCode);

        // Once the table is deleted and the code is refreshed, no Table call remains.
        Act(vm, table, "Delete");
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.DoesNotContain(".Table(", vm.GeneratedCode);
    });
}
