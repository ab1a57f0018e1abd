/*
 * Drives a document designer that keeps an editable DesignerDocument, mirrors it as a single-root
 * tree of DesignerTreeNode objects with per-node context actions, and renders it to page bitmaps
 * for a preview. Structural edits (add, remove, move, drag reorder) change the model, rebuild the
 * tree at once and schedule a debounced render, while property edits on elements only schedule the
 * render. A render emits code, builds a core document, renders it to PDF, rasterizes the pages off
 * the UI thread and records hitboxes mapped back to designer elements. A generation counter makes
 * a render drop its results when a newer render has started since. Tree selection,
 * SelectedElement, preview hit-testing and highlight rectangles stay in step through the selection
 * change hooks, and the host supplies ChooseImageAsync and CopyToClipboard and calls Dispose to
 * stop the timer and release handlers and bitmaps.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Ellerel.CompanionProtocol;
using Ellerel.Core;
using Ellerel.Designer.App.Model;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Ellerel.Companion;
using Ellerel.Companion.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Ellerel.Designer.App.ViewModels;

public sealed partial class DesignerViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Rasterization scale: each PDF point becomes 1.5 bitmap pixels, and the display sizes divide
    /// by it again, so a page 612 points wide becomes a 918-pixel bitmap shown 612 units wide.
    /// </summary>
    private const double PIXELS_PER_POINT = 1.5;
    /// <summary>
    /// Quiet period after the last edit before a render starts; each new edit restarts it.
    /// </summary>
    private static readonly TimeSpan RebuildDebounce = TimeSpan.FromMilliseconds(250);

    // Invalidates stale Task.Run renders so an older rebuild can't overwrite a newer one.
    private int _rebuildGeneration;
    // Coalesces per-keystroke edits into a single debounced rebuild.
    private readonly DispatcherTimer _rebuildTimer;

    /// <summary>
    /// The model being designed; the tree, the generated code and the preview are all derived from
    /// it.
    /// </summary>
    public DesignerDocument Document { get; } = new();

    /// <summary>
    /// One view model per rendered page, replaced as a whole by each render that is not superseded.
    /// </summary>
    public ObservableCollection<DesignerPageViewModel> Pages { get; } = new();
    /// <summary>
    /// Holds exactly one root node after each RebuildTree; lookups start from TreeRoots[0].
    /// </summary>
    public ObservableCollection<DesignerTreeNode> TreeRoots { get; } = new();

    [ObservableProperty]
    private DesignerTreeNode? selectedTreeNode;

    /// <summary>
    /// Computed from the selected node, so OnSelectedTreeNodeChanged raises its change notification
    /// by hand.
    /// </summary>
    public object? SelectedTarget => SelectedTreeNode?.Target;

    /// <summary>
    /// Mirrors the selected node's target when that target is an element; setting it from outside
    /// moves the tree selection to match.
    /// </summary>
    [ObservableProperty]
    private IDesignerElement? selectedElement;

    [ObservableProperty]
    private string generatedCode = "";

    [ObservableProperty]
    private string status = "New design - add an element to get started.";

    [ObservableProperty]
    private bool isCodePanelVisible = true;

    /// <summary>
    /// Host-supplied; CopyCode does nothing while it is null.
    /// </summary>
    public Action<string>? CopyToClipboard { get; set; }

    /// <summary>
    /// Hitboxes from the latest completed render; HitTest compares preview positions with them
    /// directly, which is why pages are displayed at one unit per point.
    /// </summary>
    private List<HitboxDto> _hitboxes = new();
    /// <summary>
    /// Maps the integer element ids carried by hitboxes back to designer elements; ids whose core
    /// element has no designer counterpart are left out.
    /// </summary>
    private Dictionary<int, IDesignerElement> _elementIdToNode = new();

    /// <summary>
    /// Builds only the tree; the first render waits for an edit or an explicit refresh, so the
    /// preview starts empty.
    /// </summary>
    public DesignerViewModel()
    {
        _rebuildTimer = new DispatcherTimer { Interval = RebuildDebounce };
        _rebuildTimer.Tick += (_, _) =>
        {
            // Stopping first makes each debounce fire once instead of repeating every interval.
            _rebuildTimer.Stop();
            // Not awaited; RebuildAsync catches its own exceptions and reports them through
            // Status.
            _ = RebuildAsync();
        };
        // Only the top-level collection is watched; nested collections and the header/footer slots
        // rely on the explicit OnStructureChanged calls in each command.
        Document.Elements.CollectionChanged += OnElementsChanged;
        RebuildTree();
    }

    /// <summary>
    /// Ids of elements whose nodes the user collapsed, kept here because every rebuild recreates
    /// the nodes; all non-element targets share the Guid.Empty entry.
    /// </summary>
    private readonly HashSet<Guid> _collapsedNodeIds = new();
    // Handlers the current tree put on the model elements; a rebuild takes them off before it adds its own.
    private readonly List<(INotifyPropertyChanged Element, PropertyChangedEventHandler Handler)> _elementHandlers = new();

    private void OnElementsChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        OnStructureChanged();

    // Add/remove/clear - the tree and the render both change.
    private void OnStructureChanged()
    {
        RebuildTree();
        ScheduleRebuild();
    }

    // Property edit - only the render changes.
    private void ScheduleRebuild()
    {
        // Restarting the timer pushes the render back: keystrokes 100 ms apart yield one render
        // 250 ms after the last of them.
        _rebuildTimer.Stop();
        _rebuildTimer.Start();
    }

    /// <summary>
    /// Discards and recreates every tree node, so the selection is carried over by the identity of
    /// the target object, not of the node.
    /// </summary>
    private void RebuildTree()
    {
        var previousTarget = SelectedTreeNode?.Target;
        // Elements outlive the tree, so the old tree's handlers must come off first; otherwise
        // each rebuild would stack another refresh-and-render handler on every element.
        DetachElementHandlers();

        var root = DesignerTreeBuilder.Build(Document, _collapsedNodeIds);
        AttachNodeTracking(root);
        AttachContextActions(root);

        TreeRoots.Clear();
        TreeRoots.Add(root);

        // If the previous target was removed, no node matches and the selection becomes null,
        // which in turn clears SelectedElement and the highlights.
        SelectedTreeNode = previousTarget is null
            ? null
            : FindNode(root, n => ReferenceEquals(n.Target, previousTarget));
        SelectedTreeNode?.ExpandAncestors();
    }

    private void AttachNodeTracking(DesignerTreeNode node)
    {
        // This handler sits on the node itself, which the next rebuild drops from TreeRoots, so
        // only the element handlers below are recorded for detaching.
        node.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(DesignerTreeNode.IsExpanded))
            {
                return;
            }
            // Non-element targets map to Guid.Empty, so collapsing any one of them shares a single
            // set entry.
            var id = (node.Target as IDesignerElement)?.Id ?? Guid.Empty;
            if (node.IsExpanded)
            {
                _collapsedNodeIds.Remove(id);
            }
            else
            {
                _collapsedNodeIds.Add(id);
            }
        };

        // An element edit refreshes this node's label and schedules a render without rebuilding
        // the tree; the pair is recorded so DetachElementHandlers can remove exactly this handler.
        if (node.Target is INotifyPropertyChanged inpc)
        {
            PropertyChangedEventHandler handler = (_, _) =>
            {
                node.RefreshDisplayText();
                ScheduleRebuild();
            };
            inpc.PropertyChanged += handler;
            _elementHandlers.Add((inpc, handler));
        }
        foreach (var child in node.Children)
        {
            AttachNodeTracking(child);
        }
    }

    private void DetachElementHandlers()
    {
        foreach (var (element, handler) in _elementHandlers)
        {
            element.PropertyChanged -= handler;
        }
        _elementHandlers.Clear();
    }

    /// <summary>
    /// Document-level add actions carry no node because they always add to Document.Elements; the
    /// header and footer actions appear only while that slot is empty.
    /// </summary>
    private void AttachContextActions(DesignerTreeNode node)
    {
        node.Actions.Clear();
        switch (node.Target)
        {
            case DesignerDocument doc:
                node.Actions.Add(new ContextAction("Add paragraph", AddParagraphCommand));
                node.Actions.Add(new ContextAction("Add table", AddTableCommand));
                node.Actions.Add(new ContextAction("Add list", AddListCommand));
                node.Actions.Add(new ContextAction("Add row", AddRowCommand));
                node.Actions.Add(new ContextAction("Add line", AddLineCommand));
                node.Actions.Add(new ContextAction("Add page break", AddPageBreakCommand));
                node.Actions.Add(new ContextAction("Add image…", AddImageCommand));
                if (doc.Header is null) node.Actions.Add(new ContextAction("Add page header", AddHeaderCommand));
                if (doc.Footer is null) node.Actions.Add(new ContextAction("Add page footer", AddFooterCommand));
                node.Actions.Add(new ContextAction("Choose watermark image…", ChooseWatermarkImageCommand));
                node.Actions.Add(new ContextAction("Choose page background image…", ChooseBackgroundImageCommand));
                break;
            case ParagraphNode:
                node.Actions.Add(new ContextAction("Add text run", AddTextRunCommand, node));
                node.Actions.Add(new ContextAction("Add link run", AddLinkRunCommand, node));
                break;
            case TableNode:
                node.Actions.Add(new ContextAction("Add column", AddColumnCommand, node));
                node.Actions.Add(new ContextAction("Add header row", AddHeaderRowCommand, node));
                node.Actions.Add(new ContextAction("Add body row", AddBodyRowCommand, node));
                node.Actions.Add(new ContextAction("Add footer row", AddFooterRowCommand, node));
                break;
            case TableRowNode:
                node.Actions.Add(new ContextAction("Add cell", AddCellCommand, node));
                break;
            case ListNode:
                node.Actions.Add(new ContextAction("Add item", AddListItemCommand, node));
                break;
            // Sub-list and nested table are single slots, so their add action is offered only
            // while the slot is empty, matching the guards in AddSubList and AddNestedTable.
            case ListItemNode li when li.SubList is null:
                node.Actions.Add(new ContextAction("Add sub-list", AddSubListCommand, node));
                break;
            case TableCellNode cell when cell.NestedTable is null:
                node.Actions.Add(new ContextAction("Add nested table", AddNestedTableCommand, node));
                break;
            case RowNode:
                node.Actions.Add(new ContextAction("Add item", AddRowItemCommand, node));
                break;
            case ImageNode:
                node.Actions.Add(new ContextAction("Replace image file…", ReplaceImageCommand, node));
                break;
        }

        // The root has no parent, so it can be neither moved nor deleted.
        if (node.Parent is not null)
        {
            // Header and footer paragraphs, a list item's sub-list and a cell's nested table live
            // in properties rather than collections, so they can be deleted but have no position
            // to move within.
            var isReplaceableSlot = node.Parent.Target is DesignerDocument doc &&
                                    node.Target is ParagraphNode para &&
                                    (ReferenceEquals(doc.Header, para) || ReferenceEquals(doc.Footer, para)) ||
                                    node.Parent.Target is ListItemNode li &&
                                    node.Target is ListNode sub &&
                                    ReferenceEquals(li.SubList, sub) ||
                                    node.Parent.Target is TableCellNode cell &&
                                    node.Target is TableNode nested &&
                                    ReferenceEquals(cell.NestedTable, nested);
            if (!isReplaceableSlot)
            {
                node.Actions.Add(new ContextAction("Move up", MoveNodeUpCommand, node));
                node.Actions.Add(new ContextAction("Move down", MoveNodeDownCommand, node));
            }
            node.Actions.Add(new ContextAction("Delete", RemoveNodeCommand, node));
        }

        foreach (var child in node.Children)
        {
            AttachContextActions(child);
        }
    }

    /// <summary>
    /// Depth-first search, parent before children; returns the first match, or null for an empty
    /// tree.
    /// </summary>
    private static DesignerTreeNode? FindNode(DesignerTreeNode? root, Func<DesignerTreeNode, bool> predicate)
    {
        if (root is null)
        {
            return null;
        }
        if (predicate(root))
        {
            return root;
        }
        foreach (var child in root.Children)
        {
            var found = FindNode(child, predicate);
            if (found is not null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Called after OnStructureChanged so the lookup sees nodes for newly added targets; leaves the
    /// selection null if nothing matches.
    /// </summary>
    private void SelectTarget(object target) =>
        SelectedTreeNode = FindNode(TreeRoots.Count > 0 ? TreeRoots[0] : null, n => ReferenceEquals(n.Target, target));

    [RelayCommand]
    private void AddParagraph()
    {
        var paragraph = new ParagraphNode();
        Document.Elements.Add(paragraph);
        OnStructureChanged();
        SelectTarget(paragraph);
    }

    [RelayCommand]
    private void AddTable()
    {
        // New tables start with two columns, so rows added later get two cells each.
        var table = new TableNode();
        table.Columns.Add(new ColumnDefNode());
        table.Columns.Add(new ColumnDefNode());
        Document.Elements.Add(table);
        OnStructureChanged();
        SelectTarget(table);
    }

    [RelayCommand]
    private void AddList()
    {
        var list = new ListNode();
        Document.Elements.Add(list);
        OnStructureChanged();
        SelectTarget(list);
    }

    [RelayCommand]
    private void AddRow()
    {
        var row = new RowNode();
        Document.Elements.Add(row);
        OnStructureChanged();
        SelectTarget(row);
    }

    [RelayCommand]
    private void AddLine()
    {
        var line = new LineNode();
        Document.Elements.Add(line);
        OnStructureChanged();
        SelectTarget(line);
    }

    [RelayCommand]
    private void AddPageBreak()
    {
        var pageBreak = new PageBreakNode();
        Document.Elements.Add(pageBreak);
        OnStructureChanged();
        SelectTarget(pageBreak);
    }

    [RelayCommand]
    private void AddHeader()
    {
        // There is a single header slot; an existing header is left untouched.
        if (Document.Header is not null)
        {
            return;
        }
        var paragraph = new ParagraphNode();
        Document.Header = paragraph;
        OnStructureChanged();
        SelectTarget(paragraph);
    }

    [RelayCommand]
    private void AddFooter()
    {
        if (Document.Footer is not null)
        {
            return;
        }
        var paragraph = new ParagraphNode();
        Document.Footer = paragraph;
        OnStructureChanged();
        SelectTarget(paragraph);
    }

    /// <summary>
    /// Entry point for hosts that already hold the image bytes; the command overload below obtains
    /// them through ChooseImageAsync.
    /// </summary>
    public void AddImage(byte[] data, string fileName)
    {
        var image = new ImageNode { Data = data, FileName = fileName };
        Document.Elements.Add(image);
        OnStructureChanged();
        SelectTarget(image);
    }

    /// <summary>
    /// Host-supplied file picker; a null result means nothing was chosen and leaves the document
    /// unchanged, and every command that needs it returns early while it is unset.
    /// </summary>
    public Func<Task<(byte[] Data, string FileName)?>>? ChooseImageAsync { get; set; }

    [RelayCommand]
    private async Task AddImage()
    {
        if (ChooseImageAsync is null)
        {
            return;
        }
        var chosen = await ChooseImageAsync();
        if (chosen is { } value)
        {
            AddImage(value.Data, value.FileName);
        }
    }

    [RelayCommand]
    private async Task ReplaceImage(DesignerTreeNode? node)
    {
        if (node?.Target is not ImageNode image || ChooseImageAsync is null)
        {
            return;
        }
        var chosen = await ChooseImageAsync();
        // Only the image's data and name change, not the tree structure, so no OnStructureChanged
        // is called here.
        if (chosen is { } value)
        {
            image.Data = value.Data;
            image.FileName = value.FileName;
        }
    }

    [RelayCommand]
    private void AddTextRun(DesignerTreeNode? node)
    {
        if (node?.Target is ParagraphNode paragraph)
        {
            var run = new TextRunNode();
            paragraph.Runs.Add(run);
            OnStructureChanged();
            SelectTarget(run);
        }
    }

    [RelayCommand]
    private void AddLinkRun(DesignerTreeNode? node)
    {
        if (node?.Target is ParagraphNode paragraph)
        {
            var link = new LinkRunNode();
            paragraph.Runs.Add(link);
            OnStructureChanged();
            SelectTarget(link);
        }
    }

    [RelayCommand]
    private void AddColumn(DesignerTreeNode? node)
    {
        if (node?.Target is TableNode table)
        {
            var column = new ColumnDefNode();
            table.Columns.Add(column);
            OnStructureChanged();
            SelectTarget(column);
        }
    }

    [RelayCommand]
    private void AddHeaderRow(DesignerTreeNode? node) => AddTableRow(node, RowKind.HEADER);

    [RelayCommand]
    private void AddBodyRow(DesignerTreeNode? node) => AddTableRow(node, RowKind.BODY);

    [RelayCommand]
    private void AddFooterRow(DesignerTreeNode? node) => AddTableRow(node, RowKind.FOOTER);

    // HEADER rows are grouped above BODY rows, FOOTER rows below; a new row goes at the end of its group
    // so the panel stays in valid group order.
    private void AddTableRow(DesignerTreeNode? node, RowKind kind)
    {
        if (node?.Target is not TableNode table)
        {
            return;
        }
        // Each new row gets one empty cell per current column, so a three-column table gets a
        // three-cell row.
        var row = new TableRowNode { Kind = kind };
        for (int i = 0; i < table.Columns.Count; i++)
        {
            row.Cells.Add(new TableCellNode());
        }
        table.Rows.Insert(InsertIndexForRowKind(table, kind), row);
        OnStructureChanged();
        SelectTarget(row);
    }

    /// <summary>
    /// Example: for rows H,H,B,B,B,F a header row goes at 2 (after both headers), a body row at 5
    /// (the count of non-footer rows) and a footer row at 6 (the end).
    /// </summary>
    private static int InsertIndexForRowKind(TableNode table, RowKind kind) => kind switch
    {
        RowKind.HEADER => table.Rows.Count(r => r.Kind == RowKind.HEADER),
        RowKind.FOOTER => table.Rows.Count,
        _ => table.Rows.Count(r => r.Kind != RowKind.FOOTER),
    };

    [RelayCommand]
    private void AddCell(DesignerTreeNode? node)
    {
        if (node?.Target is TableRowNode row)
        {
            var cell = new TableCellNode();
            row.Cells.Add(cell);
            OnStructureChanged();
            SelectTarget(cell);
        }
    }

    [RelayCommand]
    private void AddListItem(DesignerTreeNode? node)
    {
        if (node?.Target is ListNode list)
        {
            var item = new ListItemNode();
            list.Items.Add(item);
            OnStructureChanged();
            SelectTarget(item);
        }
    }

    [RelayCommand]
    private void AddSubList(DesignerTreeNode? node)
    {
        if (node?.Target is ListItemNode item && item.SubList is null)
        {
            var list = new ListNode();
            item.SubList = list;
            OnStructureChanged();
            SelectTarget(list);
        }
    }

    [RelayCommand]
    private void AddNestedTable(DesignerTreeNode? node)
    {
        if (node?.Target is TableCellNode cell && cell.NestedTable is null)
        {
            var table = new TableNode();
            table.Columns.Add(new ColumnDefNode());
            table.Columns.Add(new ColumnDefNode());
            cell.NestedTable = table;
            OnStructureChanged();
            SelectTarget(table);
        }
    }

    [RelayCommand]
    private async Task ChooseWatermarkImage()
    {
        if (ChooseImageAsync is null)
        {
            return;
        }
        var chosen = await ChooseImageAsync();
        if (chosen is { } value)
        {
            Document.Watermark.ImageData = value.Data;
            Document.Watermark.ImageFileName = value.FileName;
            Document.Watermark.Mode = WatermarkMode.IMAGE;
        }
    }

    [RelayCommand]
    private async Task ChooseBackgroundImage()
    {
        if (ChooseImageAsync is null)
        {
            return;
        }
        var chosen = await ChooseImageAsync();
        if (chosen is { } value)
        {
            Document.PageBackground.ImageData = value.Data;
            Document.PageBackground.ImageFileName = value.FileName;
            Document.PageBackground.Mode = PageBackgroundMode.IMAGE;
        }
    }

    [RelayCommand]
    private void AddRowItem(DesignerTreeNode? node)
    {
        if (node?.Target is RowNode row)
        {
            var item = new RowItemNode();
            row.Items.Add(item);
            OnStructureChanged();
            SelectTarget(item);
        }
    }

    [RelayCommand]
    private void RemoveNode(DesignerTreeNode? node)
    {
        // Null nodes and the root (no parent) are ignored; a non-null parent implies the node
        // itself is non-null, which makes the null-forgiving operators below hold.
        var parent = node?.Parent?.Target;
        // TryRemove returns false for pairings it does not handle, leaving tree and render
        // untouched.
        if (parent is not null && TryRemove(parent, node!.Target!))
        {
            OnStructureChanged();
        }
    }

    [RelayCommand]
    private void MoveNodeUp(DesignerTreeNode? node) => MoveNode(node, -1);

    [RelayCommand]
    private void MoveNodeDown(DesignerTreeNode? node) => MoveNode(node, 1);

    private void MoveNode(DesignerTreeNode? node, int delta)
    {
        var parent = node?.Parent?.Target;
        if (parent is not null && MoveWithin(parent, node!.Target!, delta))
        {
            OnStructureChanged();
            // The tree was rebuilt, so the moved element is reselected by identity to keep the
            // selection on it.
            SelectTarget(node.Target!);
        }
    }

    /// <summary>
    /// Removes the child from whichever slot or collection of the parent holds it and reports
    /// whether anything changed.
    /// </summary>
    private static bool TryRemove(object parent, object child)
    {
        switch ((parent, child))
        {
            // This case must precede the generic element case so header and footer paragraphs
            // clear their slot instead of being searched for in Elements.
            case (DesignerDocument doc, ParagraphNode para):
                if (ReferenceEquals(doc.Header, para))
                    return Clear(() => doc.Header = null);
                if (ReferenceEquals(doc.Footer, para))
                    return Clear(() => doc.Footer = null);
                return doc.Elements.Remove(para);
            case (DesignerDocument doc, IDesignerElement element):
                return doc.Elements.Remove(element);

            case (ParagraphNode paragraph, IDesignerElement run):
                return paragraph.Runs.Remove(run);

            case (TableNode table, ColumnDefNode column):
                return table.Columns.Remove(column);
            case (TableNode table, TableRowNode row):
                return table.Rows.Remove(row);

            case (ListNode list, ListItemNode item):
                return list.Items.Remove(item);
            // The guard clears only the item's current sub-list; any other pairing falls through
            // to default and returns false.
            case (ListItemNode item, ListNode subList) when ReferenceEquals(item.SubList, subList):
                return Clear(() => item.SubList = null);

            case (TableCellNode cell, TableNode nested) when ReferenceEquals(cell.NestedTable, nested):
                return Clear(() => cell.NestedTable = null);
            case (TableRowNode row, TableCellNode cell):
                return row.Cells.Remove(cell);

            case (RowNode row, RowItemNode item):
                return row.Items.Remove(item);

            default:
                return false;
        }
    }

    /// <summary>
    /// Lets a slot-clearing assignment act as a true-returning expression inside TryRemove's
    /// switch.
    /// </summary>
    private static bool Clear(Action clear)
    {
        clear();
        return true;
    }

    // Moves the child one slot up (-1) / down (+1) within its owning parent's collection.
    private static bool MoveWithin(object parent, object child, int delta) => (parent, child) switch
    {
        (DesignerDocument doc, IDesignerElement element) =>
            MoveInList(doc.Elements, element, delta),
        (ParagraphNode paragraph, IDesignerElement run) =>
            MoveInList(paragraph.Runs, run, delta),
        (TableNode table, ColumnDefNode column) =>
            MoveInList(table.Columns, column, delta),
        // A row moves only within its header/body/footer group.
        (TableNode table, TableRowNode row) when table.Rows.ElementAtOrDefault(table.Rows.IndexOf(row) + delta)?.Kind == row.Kind =>
            MoveInList(table.Rows, row, delta),
        (TableRowNode row, TableCellNode cell) =>
            MoveInList(row.Cells, cell, delta),
        (ListNode list, ListItemNode item) =>
            MoveInList(list.Items, item, delta),
        (RowNode row, RowItemNode item) =>
            MoveInList(row.Items, item, delta),
        _ => false,
    };

    /// <summary>
    /// Example: for [A,B,C], moving C by +1 gives newIdx 3, past the end, so false and no rebuild;
    /// moving C by -1 gives [A,C,B].
    /// </summary>
    private static bool MoveInList<T>(ObservableCollection<T> list, T item, int delta)
    {
        int idx = list.IndexOf(item);
        int newIdx = idx + delta;
        if (idx < 0 || newIdx < 0 || newIdx >= list.Count)
        {
            return false;
        }
        list.Move(idx, newIdx);
        return true;
    }

    /// <summary>
    /// Moves <paramref name="source"/> to the drop position over <paramref name="target"/> - directly
    /// before it, or directly after when <paramref name="placeAfter"/> is true - within their shared
    /// parent collection. Returns false when either node has no parent collection, the two nodes don't
    /// share one (or live under different parents, or are table rows of different groups), or the move would land in place (a no-op, so no
    /// rebuild/selection churn for a drop back onto itself or onto its immediate neighbour on the same
    /// side).
    /// </summary>
    public bool TryReorder(DesignerTreeNode source, DesignerTreeNode target, bool placeAfter)
    {
        // A null result from the shared-list lookup also fails this type pattern, so non-sharing
        // nodes return false here.
        if (GetSharedOwningList(source, target) is not System.Collections.IList items)
        {
            return false;
        }

        // Indices come from the live model collection, not from the tree's child order.
        int from = items.IndexOf(source.Target);
        int to = items.IndexOf(target.Target);
        if (from < 0 || to < 0 || from == to)
        {
            return false;
        }

        // Example: items [A,B,C,D], dragging A (0) after C (2) gives insertAt 3, shifted to 2;
        // removing A and inserting at 2 yields [B,C,A,D].
        int insertAt = placeAfter ? to + 1 : to;
        if (from < insertAt)
        {
            // Removing the source first shifts everything after it down one slot, so the insert index
            // must shift down by one too, or the move lands one slot later than the drop indicator.
            insertAt--;
        }
        // Example: dragging B (1) before C (2) gives insertAt 2, shifted to 1, which equals from,
        // so nothing moves.
        if (insertAt == from)
        {
            return false;
        }

        // Removal and insertion go through the non-generic IList, so the same code serves every
        // collection type GetOwningList returns.
        var child = items[from];
        items.RemoveAt(from);
        items.Insert(insertAt, child);
        OnStructureChanged();
        SelectTarget(source.Target!);
        return true;
    }

    /// <summary>
    /// True when <paramref name="source"/> and <paramref name="target"/> share a parent collection (table rows also their group),
    /// the same check <see cref="TryReorder"/> starts with, but without mutating anything.
    /// </summary>
    public static bool CanReorder(DesignerTreeNode source, DesignerTreeNode target) =>
        GetSharedOwningList(source, target) is not null;

    // The single collection both nodes live in (under the same parent, and table rows in the same group),
    // or null if they don't share one.
    private static System.Collections.IList? GetSharedOwningList(DesignerTreeNode source, DesignerTreeNode target)
    {
        // Rejects a drop onto itself, moves of the root, moves across parents, and moves between
        // rows of different header/body/footer groups, so a reorder never breaks group order.
        if (ReferenceEquals(source, target) || source.Parent is null || !ReferenceEquals(source.Parent, target.Parent) ||
            source.Target is TableRowNode sourceRow && target.Target is TableRowNode targetRow && sourceRow.Kind != targetRow.Kind)
        {
            return null;
        }

        var parent = source.Parent.Target;
        var list = GetOwningList(parent, source.Target);
        // Both children must resolve to the same collection instance; for the document, a header
        // paragraph fails this because it is not in Elements.
        return list is not null && ReferenceEquals(list, GetOwningList(parent, target.Target)) ? list : null;
    }

    // The collection a child node lives in for a given parent, or null if the child doesn't belong to
    // that collection type. Every list variant is an IList.
    private static System.Collections.IList? GetOwningList(object parent, object child) => (parent, child) switch
    {
        (DesignerDocument doc, IDesignerElement e) when doc.Elements.Contains(e) => doc.Elements,
        (ParagraphNode paragraph, IDesignerElement run) when paragraph.Runs.Contains(run) => paragraph.Runs,
        (TableNode table, ColumnDefNode) => table.Columns,
        (TableNode table, TableRowNode) => table.Rows,
        (TableRowNode row, TableCellNode) => row.Cells,
        (ListNode list, ListItemNode) => list.Items,
        (RowNode row, RowItemNode) => row.Items,
        _ => null,
    };

    /// <summary>
    /// Same removal path as the tree's Delete action; nothing happens with no selection or with the
    /// root selected.
    /// </summary>
    [RelayCommand]
    private void RemoveSelected() => RemoveNode(SelectedTreeNode);

    /// <summary>
    /// Copies the code from the last render, which may lag behind edits still inside the debounce
    /// window.
    /// </summary>
    [RelayCommand]
    private void CopyCode() => CopyToClipboard?.Invoke(GeneratedCode);

    /// <summary>
    /// Renders at once and, through RebuildAsync, cancels any pending debounced render.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync() => await RebuildAsync();

    private async Task RebuildAsync()
    {
        // Stopping the timer keeps a pending debounce from starting a second, redundant render.
        _rebuildTimer.Stop();
        // Each render takes a new generation; only the most recent one may publish pages and
        // hitboxes.
        int generation = ++_rebuildGeneration;
        Status = "Rendering…";
        try
        {
            // Everything up to the rasterization runs on the calling UI thread; only rasterization
            // moves to Task.Run.
            GeneratedCode = CodeEmitter.Emit(Document);
            var (core, designerMap) = DesignerDocumentBuilder.Build(Document);
            var pdfBytes = DocumentRenderer.Render(core, OutputFormat.PDF);
            // The element-id map produced here links core elements to the integer ids that the
            // geometry's hitboxes carry.
            var (_, elementIds) = ElementTreeBuilder.Build(core);
            var geometry = CompanionGeometry.Compute(core, elementIds);
            // The await resumes on the UI dispatcher context the render started on, so Pages and
            // the other bound properties can be changed directly afterwards.
            var pageBitmaps = await Task.Run(() => PdfRasterizer.RasterizePages(pdfBytes, scale: PIXELS_PER_POINT));
            // A newer rebuild was requested while we rasterized - drop these bitmaps instead of clobbering it.
            if (generation != _rebuildGeneration)
            {
                // Stale bitmaps are never shown, so disposing them here is their only release.
                foreach (var disposable in pageBitmaps)
                {
                    disposable.Dispose();
                }
                return;
            }

            // Old page bitmaps are disposed before their page models are dropped; the new bitmaps
            // belong to the new page models until the next render or Dispose.
            foreach (var page in Pages)
            {
                page.Image?.Dispose();
            }
            Pages.Clear();
            for (int i = 0; i < pageBitmaps.Count; i++)
            {
                var bitmap = pageBitmaps[i];
                // The index given here is the same page index hitboxes use in UpdateHighlights and
                // HitTest.
                Pages.Add(new DesignerPageViewModel(i)
                {
                    Image = bitmap,
                    DisplayWidth = bitmap.PixelSize.Width / PIXELS_PER_POINT,
                    DisplayHeight = bitmap.PixelSize.Height / PIXELS_PER_POINT,
                });
            }

            // ToList takes a fresh list, so later hit tests read this render's snapshot.
            _hitboxes = geometry.Hitboxes.ToList();
            // Example: if elementIds gives a core paragraph id 7 and designerMap maps that
            // paragraph to its ParagraphNode, id 7 maps to that node; core elements absent from
            // designerMap get no entry.
            _elementIdToNode = elementIds
                .Where(kv => designerMap.ContainsKey(kv.Key))
                .ToDictionary(kv => kv.Value, kv => designerMap[kv.Key]);

            // Highlights are recomputed because the hitboxes changed even when the selection did
            // not.
            UpdateHighlights();
            Status = $"{Pages.Count} page(s) - click an element in the preview to select it.";
        }
        catch (Exception ex)
        {
            // Pages, hitboxes and the id map keep their previous values; GeneratedCode keeps
            // whatever the last successful Emit produced.
            Status = $"Failed to render: {ex.Message}";
        }
    }

    /// <summary>
    /// Runs only when the node actually changes; setting SelectedElement here re-enters
    /// OnSelectedElementChanged, whose identity check ends the loop.
    /// </summary>
    partial void OnSelectedTreeNodeChanged(DesignerTreeNode? value)
    {
        OnPropertyChanged(nameof(SelectedTarget));
        SelectedElement = value?.Target as IDesignerElement;
        UpdateHighlights();
    }

    partial void OnSelectedElementChanged(IDesignerElement? value)
    {
        // When SelectedElement is set from elsewhere, the tree follows it.
        if (value is not null && !ReferenceEquals(SelectedTreeNode?.Target, value))
        {
            // A target with no node triggers one tree rebuild before the second lookup; if it
            // still has no node, the tree selection becomes null.
            if (FindNode(TreeRoots.Count > 0 ? TreeRoots[0] : null, n => ReferenceEquals(n.Target, value)) is null)
            {
                RebuildTree(); // a run that an edit made (ParagraphNode.SimpleText) has no node yet
            }
            SelectedTreeNode = FindNode(TreeRoots.Count > 0 ? TreeRoots[0] : null, n => ReferenceEquals(n.Target, value));
            SelectedTreeNode?.ExpandAncestors();
        }
    }

    /// <summary>
    /// Returns the smallest-area hitbox on that page containing the point, so nested elements win
    /// over their containers: a 50x10 run inside a 200x40 paragraph is returned rather than the
    /// paragraph. Edges count as inside, and on equal areas the first hitbox found is kept.
    /// </summary>
    public IDesignerElement? HitTest(int pageIndex, Point positionDips)
    {
        var x = (float)positionDips.X;
        var y = (float)positionDips.Y;
        HitboxDto? best = null;
        foreach (var hitbox in _hitboxes)
        {
            // Hitboxes without a designer element are skipped before the size comparison, so they
            // cannot shadow a selectable element.
            if (hitbox.PageIndex != pageIndex || !_elementIdToNode.ContainsKey(hitbox.ElementId))
            {
                continue;
            }
            var withinX = x >= hitbox.X && x <= hitbox.X + hitbox.Width;
            var withinY = y >= hitbox.Y && y <= hitbox.Y + hitbox.Height;
            if (!withinX || !withinY)
            {
                continue;
            }
            if (best is null || hitbox.Width * hitbox.Height < best.Width * best.Height)
            {
                best = hitbox;
            }
        }
        if (best is null)
        {
            return null;
        }
        return _elementIdToNode.TryGetValue(best.ElementId, out var node) ? node : null;
    }

    /// <summary>
    /// Outlines every rendered area that belongs to the selected node or any of its descendants, so
    /// selecting a table outlines all its rows and cells; with no selection, every page's
    /// highlights are cleared.
    /// </summary>
    private void UpdateHighlights()
    {
        if (Pages.Count == 0)
        {
            // Initial ctor call runs RebuildTree before any rebuild has created per-page VMs.
            return;
        }
        var subtree = CollectSubtreeTargets(SelectedTreeNode);
        var perPage = Pages.Select(_ => new List<Rect>()).ToArray();
        if (subtree.Count > 0)
        {
            foreach (var hitbox in _hitboxes)
            {
                // The bounds check keeps a hitbox whose page index has no page model from indexing
                // past perPage.
                if (hitbox.PageIndex < perPage.Length &&
                    _elementIdToNode.TryGetValue(hitbox.ElementId, out var target) &&
                    subtree.Contains(target))
                {
                    perPage[hitbox.PageIndex].Add(new Rect(hitbox.X, hitbox.Y, hitbox.Width, hitbox.Height));
                }
            }
        }
        for (int i = 0; i < Pages.Count; i++)
        {
            Pages[i].Highlights = perPage[i];
        }
    }

    /// <summary>
    /// Includes the node itself; only targets that are IDesignerElement are collected, since
    /// hitboxes map only to those.
    /// </summary>
    private static HashSet<IDesignerElement> CollectSubtreeTargets(DesignerTreeNode? node)
    {
        var targets = new HashSet<IDesignerElement>();
        void Walk(DesignerTreeNode? n)
        {
            if (n is null)
            {
                return;
            }
            if (n.Target is IDesignerElement e)
            {
                targets.Add(e);
            }
            foreach (var child in n.Children)
            {
                Walk(child);
            }
        }
        Walk(node);
        return targets;
    }

    /// <summary>
    /// Bumping the generation makes any render still rasterizing discard its bitmaps when it
    /// resumes; the current page bitmaps are disposed here.
    /// </summary>
    public void Dispose()
    {
        _rebuildTimer.Stop();
        Document.Elements.CollectionChanged -= OnElementsChanged;
        DetachElementHandlers();
        _rebuildGeneration++;
        foreach (var page in Pages)
        {
            page.Image?.Dispose();
        }
    }
}
