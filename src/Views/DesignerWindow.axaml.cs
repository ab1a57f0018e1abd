/*
 * Code-behind for the designer window. It hands the view model callbacks for picking an image and
 * copying text, and runs outline drag and drop so tree rows can be reordered. It also turns clicks
 * on a page preview into element selection and saves the generated code to a file. The pointer
 * handlers share the drag fields: press records a candidate, move starts the drag once past a
 * threshold, and release or a lifted button clears it. The drop handlers ask the view model
 * whether a move is allowed for feedback and perform it on drop.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Ellerel.Designer.App.Model;
using Ellerel.Designer.App.ViewModels;

namespace Ellerel.Designer.App.Views;

public sealed partial class DesignerWindow : Window
{
    /// <summary>
    /// An in-process format carries the node object itself, so only drags started inside this
    /// application can yield a node.
    /// </summary>
    private static readonly DataFormat<DesignerTreeNode> TreeNodeFormat =
        DataFormat.CreateInProcessFormat<DesignerTreeNode>("ellerel-designer-tree-node");

    public DesignerWindow()
    {
        InitializeComponent();

        // Callbacks are reassigned on every DataContext change so a newly set view model gets them
        // too; any other DataContext type gets nothing.
        DataContextChanged += (_, _) =>
        {
            if (ViewModel is { } viewModel)
            {
                viewModel.ChooseImageAsync = PickImageAsync;
                // The null-conditional call skips copying when the window has no clipboard.
                viewModel.CopyToClipboard = text => Clipboard?.SetTextAsync(text);
            }
        };
    }

    private DesignerViewModel? ViewModel => DataContext as DesignerViewModel;

    // ---- Outline drag & drop --------------------------------------------------

    private DesignerTreeNode? _dragCandidate;
    private PointerPressedEventArgs? _dragTrigger;
    private Point _dragStartPosition;

    private void OnRowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Root nodes, which have no Parent, never become drag candidates.
        if (sender is Control row
            && row.DataContext is DesignerTreeNode node
            && node.Parent is not null)
        {
            _dragCandidate = node;
            // The press event is kept because DoDragDropAsync needs the event that triggered the
            // drag.
            _dragTrigger = e;
            _dragStartPosition = e.GetPosition(row);
        }
    }

    private async void OnRowPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_dragCandidate is not { } node || _dragTrigger is not { } trigger || sender is not Control row)
        {
            return;
        }

        // A move with the left button up means the press ended unseen, so the candidate is
        // dropped.
        if (!e.GetCurrentPoint(row).Properties.IsLeftButtonPressed)
        {
            _dragCandidate = null;
            _dragTrigger = null;
            return;
        }

        var position = e.GetPosition(row);
        // The drag starts only after moving at least 4 units on either axis. From (10,10), a move
        // to (13,12) waits, but (14,10) starts it.
        if (Math.Abs(position.X - _dragStartPosition.X) < 4
            && Math.Abs(position.Y - _dragStartPosition.Y) < 4)
        {
            return;
        }

        // State is cleared before awaiting so moves during the drag cannot start a second one.
        _dragCandidate = null;
        _dragTrigger = null;

        var item = new DataTransferItem();
        item.Set(TreeNodeFormat, node);
        item.SetText(node.DisplayText);
        var transfer = new DataTransfer();
        transfer.Add(item);

        await DragDrop.DoDragDropAsync(trigger, transfer, DragDropEffects.Move);
    }

    private void OnRowPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _dragCandidate = null;
        _dragTrigger = null;
    }

    private void OnRowDragEnter(object? sender, DragEventArgs e) => UpdateDropTarget(sender, e);

    private void OnRowDragOver(object? sender, DragEventArgs e) => UpdateDropTarget(sender, e);

    private void OnRowDragLeave(object? sender, RoutedEventArgs e)
    {
        if (sender is Panel row)
        {
            row.Background = Brushes.Transparent;
        }
    }

    private void OnRowDrop(object? sender, DragEventArgs e)
    {
        if (sender is Panel panel)
        {
            panel.Background = Brushes.Transparent;
        }

        if (ViewModel is not null && GetDraggedNode(e) is { } dragged)
        {
            if (sender is Control row && row.DataContext is DesignerTreeNode target)
            {
                // A drop on the lower half of the row sets lower. With height 20, Y = 12 gives
                // true and Y = 8 gives false.
                var lower = e.GetPosition(row).Y > row.Bounds.Height / 2;
                ViewModel.TryReorder(dragged, target, lower);
            }
        }

        // The drop is marked handled even when no reorder happened.
        e.Handled = true;
    }

    private void UpdateDropTarget(object? sender, DragEventArgs e)
    {
        var canDrop = sender is Control { DataContext: DesignerTreeNode target }
            && GetDraggedNode(e) is { } dragged
            && DesignerViewModel.CanReorder(dragged, target);

        e.DragEffects = canDrop ? DragDropEffects.Move : DragDropEffects.None;

        if (sender is Panel panel)
        {
            panel.TryFindResource("DesignerHoverBrush", out var hoverBrush);
            // If the hover resource is missing or is not a brush, the background becomes null.
            panel.Background = canDrop
                ? hoverBrush as IBrush
                : Brushes.Transparent;
        }

        e.Handled = true;
    }

    private static DesignerTreeNode? GetDraggedNode(DragEventArgs e)
    {
        // Drags carrying no item with the node format return null, which makes the row refuse the
        // drop.
        var item = e.DataTransfer.Items.FirstOrDefault(
            i => i.Formats.Contains(TreeNodeFormat));
        return item?.TryGetRaw(TreeNodeFormat) as DesignerTreeNode;
    }

    // ---- Preview click selection ---------------------------------------------

    private void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (ViewModel is not { } vm || sender is not Control image
            || image.DataContext is not DesignerPageViewModel page)
        {
            return;
        }

        // The position is relative to the preview image. A miss leaves the current selection
        // unchanged.
        var hit = vm.HitTest(page.PageIndex, e.GetPosition(image));
        if (hit is not null)
        {
            vm.SelectedElement = hit;
        }
    }

    // ---- File dialogs ---------------------------------------------------------

    private async Task<(byte[] Data, string FileName)?> PickImageAsync()
    {
        var topLevel = TopLevel.GetTopLevel(this);
        // Null means no image: the window has no top level, or the picker returned no file.
        if (topLevel is null)
        {
            return null;
        }

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Choose an image",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Images") { Patterns = new[] { "*.png", "*.jpg", "*.jpeg" } }
            }
        });

        if (files.Count == 0)
        {
            return null;
        }

        // Only the first chosen file is read, and it is read wholly into memory.
        await using var source = await files[0].OpenReadAsync();
        using var memory = new MemoryStream();
        await source.CopyToAsync(memory);
        return (memory.ToArray(), files[0].Name);
    }

    private async void OnSaveCode(object? sender, RoutedEventArgs e)
    {
        // Nothing is written if there is no view model, no top level, or the save dialog is
        // cancelled.
        if (ViewModel is { } viewModel
            && TopLevel.GetTopLevel(this) is { } topLevel
            && await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Save generated code",
                SuggestedFileName = "Report.cs",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("C# source") { Patterns = new[] { "*.cs" } }
                }
            }) is { } file)
        {
            await using var stream = await file.OpenWriteAsync();
            // The writer is declared after the stream, so it is disposed first, flushing its text
            // before the stream closes.
            await using var writer = new StreamWriter(stream);
            await writer.WriteAsync(viewModel.GeneratedCode);
        }
    }
}
