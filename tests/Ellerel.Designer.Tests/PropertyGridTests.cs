/*
 * Drives PropertyGridViewModel as its control would. Setting Selected builds Rows of category
 * headers and property rows. Tests write editor values (text, bool, nullable bool, enum and color)
 * and then read the changes back from the model node. Row finds the first property row with a
 * label and Header finds the single category header with a name. Child rows of groups such as
 * Padding and Border appear only once the group is expanded, and collapse state survives a new
 * selection.
 */
using System.Globalization;
using Ellerel.Core;
using Ellerel.Designer.App.Model;
using Ellerel.Designer.App.PropertyGrid;
using Ellerel.Designer.App.ViewModels;
using Xunit;

namespace Ellerel.Designer.Tests;

/// <summary>The property grid jobs, through <see cref="PropertyGridViewModel"/> as PropertyGridControl drives it.</summary>
public sealed class PropertyGridTests
{
    /// <summary>
    /// First throws when no visible row has the label, which is the case for a child row of a
    /// collapsed group.
    /// </summary>
    private static PropertyRowViewModel Row(PropertyGridViewModel grid, string label) =>
        grid.Rows.OfType<PropertyRowViewModel>().First(r => r.Entry.Label == label);

    /// <summary>
    /// Single throws when the category is missing or appears twice.
    /// </summary>
    private static CategoryHeaderRow Header(PropertyGridViewModel grid, string name) =>
        grid.Rows.OfType<CategoryHeaderRow>().Single(r => r.Name == name);

    [Fact]
    public void EachEditorKindSetsTheModel()
    {
        var run = new TextRunNode();
        var grid = new PropertyGridViewModel { Selected = run };
        Row(grid, "Content").TextValue = "Total";
        Row(grid, "Continue line (Span)").BoolValue = true;
        Row(grid, "Italic").NullableBoolValue = false;
        Row(grid, "Font weight").EnumValue = FontWeight.BOLD;
        Row(grid, "Color").ColorValue = Color.FromHex("#C62828");

        Assert.Equal("Total", run.Content);
        Assert.True(run.IsInline);
        // The color written as "#C62828" equals one built from "C62828", so FromHex is expected to
        // accept both forms. Fields not written keep their defaults.
        Assert.Equal(new TextStyle(FontWeight: FontWeight.BOLD, Italic: false, Color: Color.FromHex("C62828")), run.Style);

        var list = new ListNode { Format = ListNumberFormat.UPPER_ALPHA };
        grid.Selected = list;
        Assert.Equal([ListKind.UNORDERED, ListKind.ORDERED], Row(grid, "Kind").EnumChoices);
        // A nullable enum offers null first, so the format can be cleared.
        Assert.Equal([null, ListNumberFormat.DECIMAL, ListNumberFormat.LOWER_ALPHA, ListNumberFormat.UPPER_ALPHA], Row(grid, "Number format").EnumChoices);
        Row(grid, "Kind").EnumValue = ListKind.ORDERED;
        Row(grid, "Number format").EnumValue = null;
        Assert.Equal((ListKind.ORDERED, (ListNumberFormat?)null), (list.Kind, list.Format));

        var cell = new TableCellNode();
        grid.Selected = cell;
        // Left is a child of Padding and is absent until that group is expanded.
        Assert.DoesNotContain(grid.Rows, r => r is PropertyRowViewModel { Entry.Label: "Left" });
        Row(grid, "Padding").IsExpanded = true;
        Row(grid, "Left").TextValue = "6";
        // The cell starts without a style; writing Left creates one, setting only that side, so
        // Left becomes 6 and the other sides stay 0.
        Assert.Equal(new Thickness(6, 0, 0, 0), cell.Style!.Padding);
    }

    [Fact]
    public void CollapsedCategoriesAndOpenGroupsStayAcrossRebuildsAndSelections()
    {
        var grid = new PropertyGridViewModel { Selected = new TableCellNode() };
        Header(grid, "Text style").IsExpanded = false;
        Row(grid, "Border").IsExpanded = true;
        // A new node is selected, yet collapse and expansion state carries over, so that state
        // belongs to the grid rather than the node.
        grid.Selected = new TableCellNode();

        Assert.False(Header(grid, "Text style").IsExpanded);
        Assert.DoesNotContain(grid.Rows, r => r is PropertyRowViewModel { Entry.Label: "Font size" });
        Assert.Contains(grid.Rows, r => r is PropertyRowViewModel { Entry.Label: "Top" });
        Assert.DoesNotContain(grid.Rows, r => r is PropertyRowViewModel { Entry.Label: "Background color", IndentLevel: 2 });
    }

    [Fact]
    public Task TheDocumentNodeReachesTheGridWithItsSettings() => Ui.Run(async () =>
    {
        var vm = new DesignerViewModel();
        vm.SelectedTreeNode = vm.TreeRoots[0];
        // The first tree root's target is the document itself, so the grid shows document-level
        // categories.
        var grid = new PropertyGridViewModel { Selected = vm.SelectedTarget };

        Assert.Equal(["Metadata", "Page", "Default text style", "Watermark", "Page background"],
            grid.Rows.OfType<CategoryHeaderRow>().Select(h => h.Name));
        Row(grid, "Title").TextValue = "Quarterly \"report\"";
        await vm.RefreshCommand.ExecuteAsync(null);
        // Quotes in the title come out escaped in the generated C# string literal.
        Assert.Contains(".Metadata(new DocumentMetadata(Title: \"Quarterly \\\"report\\\"\"))", vm.GeneratedCode);
    });

    [Fact]
    public void EditorRulesParseInvariantKeepBadInputClampAndKeepOtherStyleFields()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE, "12.5" would read as 125 with current-culture parsing, so the asserted 12.5
        // proves invariant parsing.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var document = new DesignerDocument();
            var grid = new PropertyGridViewModel { Selected = document };
            Row(grid, "Margin").TextValue = "12.5";
            Assert.Equal(12.5f, document.MarginAll);
            Row(grid, "Margin").TextValue = "abc";
            // Text that does not parse leaves the previous value in place.
            Assert.Equal(12.5f, document.MarginAll);

            Row(grid, "Opacity").TextValue = "5";
            // Opacity is clamped to the range 0.01 to 1: 5 becomes 1 and 0 becomes 0.01.
            Assert.Equal(1f, document.Watermark.Opacity);
            Row(grid, "Opacity").TextValue = "0";
            Assert.Equal(0.01f, document.Watermark.Opacity);

            Row(grid, "Underline").NullableBoolValue = true;
            Row(grid, "Font size").TextValue = "14";
            Row(grid, "Font size").TextValue = "";
            // The empty text cleared the font size set just before, leaving only Underline in the
            // style.
            Assert.Equal(new TextStyle(Underline: true), document.DefaultTextStyle);
        }
        finally
        {
            // Restores the culture so later tests on this thread parse as before.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
