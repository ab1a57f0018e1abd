/*
 * Exercises the designer's preview through DesignerViewModel on Avalonia's headless platform. Each
 * test builds a document with the view model's commands and awaits RefreshCommand to render pages.
 * It then checks the status text, the page images, and which model node HitTest returns for a page
 * index and a point. The Text helper adds a run through the outline's "Add text run" action and
 * sets its content, so a test holds the node it later expects a click to find.
 */
using Avalonia;
using Ellerel.Designer.App.Model;
using Ellerel.Designer.App.ViewModels;
using Xunit;

namespace Ellerel.Designer.Tests;

/// <summary>The preview jobs, through <see cref="DesignerViewModel"/> on Avalonia's headless platform with Skia.</summary>
public sealed class PreviewTests
{
    /// <summary>
    /// Relies on the outline action appending the new run, so the last entry of Runs is the run
    /// just added.
    /// </summary>
    private static TextRunNode Text(DesignerViewModel vm, ParagraphNode paragraph, string text)
    {
        OutlineTests.Act(vm, paragraph, "Add text run");
        var run = (TextRunNode)paragraph.Runs[^1];
        run.Content = text;
        return run;
    }

    [Fact]
    public Task ADocumentRendersToItsPagesWithTheHeaderOnEach() => Ui.Run(async () =>
    {
        var vm = new DesignerViewModel();
        vm.AddHeaderCommand.Execute(null);
        var header = Text(vm, vm.Document.Header!, "Acme");
        vm.AddParagraphCommand.Execute(null);
        Text(vm, (ParagraphNode)vm.Document.Elements[0], "First page");
        // Pages are only filled by a render, so each check of Pages or HitTest follows an awaited
        // refresh.
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Single(vm.Pages);

        vm.AddPageBreakCommand.Execute(null);
        vm.AddParagraphCommand.Execute(null);
        var second = Text(vm, (ParagraphNode)vm.Document.Elements[2], "Second page");
        await vm.RefreshCommand.ExecuteAsync(null);

        Assert.Equal("2 page(s) - click an element in the preview to select it.", vm.Status);
        // Every page image is 892 by 1263 pixels while its display width is 595, so the bitmap is
        // drawn at about 1.5 times the displayed size.
        Assert.All(vm.Pages, page => Assert.Equal((892, 1263), (page.Image!.PixelSize.Width, page.Image.PixelSize.Height)));
        Assert.Equal(595, vm.Pages[1].DisplayWidth, 0);
        // Points are in page display units: the header found at y 45 on the second page shows it
        // repeats there, and y 63 lands on that page's paragraph.
        Assert.Same(header, vm.HitTest(1, new Point(45, 45)));
        Assert.Same(second, vm.HitTest(1, new Point(45, 63)));
    });

    [Fact]
    public Task AClickSelectsTheSmallestElementUnderItOnThatPageOnly() => Ui.Run(async () =>
    {
        var vm = new DesignerViewModel();
        vm.AddTableCommand.Execute(null);
        var table = (TableNode)vm.Document.Elements[0];
        OutlineTests.Act(vm, table, "Add body row");
        table.Rows[0].Cells[1].Content.SimpleText = "Total";
        await vm.RefreshCommand.ExecuteAsync(null);

        // The second of two equal columns starts at 40 + 515 / 2; its text at 4 pt padding.
        vm.SelectedElement = vm.HitTest(0, new Point(305, 50));
        // Assigning the hit to SelectedElement moves the tree selection to the run inside the
        // cell, the innermost node under the point.
        Assert.Same(table.Rows[0].Cells[1].Content.Runs[0], vm.SelectedTreeNode?.Target);
        Assert.Same(table.Rows[0].Cells[0], vm.HitTest(0, new Point(100, 50))); // over its empty content, which has no node
        // The point is below the table and hits nothing.
        Assert.Null(vm.HitTest(0, new Point(300, 400)));
        // The same point as the first hit returns null on index 1, because this document renders
        // to a single page.
        Assert.Null(vm.HitTest(1, new Point(305, 50)));
    });

    [Fact]
    public Task SelectingANodeOutlinesItAndItsDescendants() => Ui.Run(async () =>
    {
        var vm = new DesignerViewModel();
        vm.AddTableCommand.Execute(null);
        var table = (TableNode)vm.Document.Elements[0];
        OutlineTests.Act(vm, table, "Add header row");
        table.Rows[0].Cells[0].Content.SimpleText = "Name";
        vm.AddParagraphCommand.Execute(null);
        await vm.RefreshCommand.ExecuteAsync(null);

        vm.SelectedTreeNode = OutlineTests.Node(vm, table);
        var highlights = vm.Pages[0].Highlights;
        Assert.Equal(5, highlights.Count); // table, row, two cells, one run
        // The table's own outline, starting at the 40 pt margin and 515 wide.
        Assert.Contains(new Rect(40, 40, 515, 24), highlights);
        vm.SelectedTreeNode = OutlineTests.Node(vm, table.Columns[0]);
        // The test expects a column node to have no drawn region, so selecting it leaves no
        // outlines.
        Assert.Empty(vm.Pages[0].Highlights);
    });

    [Fact]
    public Task AFailedRenderSaysWhyAndTheDesignerGoesOn() => Ui.Run(async () =>
    {
        var vm = new DesignerViewModel();
        // Three bytes are not a decodable image, so the render fails and only the status reports
        // it.
        vm.AddImage([1, 2, 3], "broken.png");
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.StartsWith("Failed to render: ", vm.Status);

        // The removal is expected to take out the new image, so the next render succeeds.
        vm.RemoveSelectedCommand.Execute(null);
        vm.AddLineCommand.Execute(null);
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal("1 page(s) - click an element in the preview to select it.", vm.Status);
        // A y of 40.5 falls on the line drawn at the top margin.
        Assert.IsType<LineNode>(vm.HitTest(0, new Point(300, 40.5)));
    });
}
