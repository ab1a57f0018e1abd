/*
 * Turns a designer document into a tree of DesignerTreeNode rows for the outline view, building it
 * anew on each call. Build creates the root and then adds the optional header, each body element
 * and the optional footer, in that order. Each element is sent by type to a builder, and the
 * builders recurse through paragraphs, tables, lists and rows. Every node keeps its parent, so
 * ExpandAncestors can walk upward later. The collapsedIds set carries expansion state across
 * rebuilds: a node starts expanded unless its element's Id is in the set, and the builders only
 * read that set.
 */
using Ellerel.Designer.App.Model;
using System;
using System.Collections.Generic;

namespace Ellerel.Designer.App.ViewModels;

public static class DesignerTreeBuilder
{
    /// <summary>
    /// Key under which the root node's collapsed state is looked up in collapsedIds.
    /// </summary>
    private static readonly Guid RootId = Guid.Empty;

    public static DesignerTreeNode Build(
        DesignerDocument document,
        HashSet<Guid> collapsedIds)
    {
        DesignerTreeNode root = new(document, "Doc", "Document", parent: null)
        {
            IsExpanded = !collapsedIds.Contains(RootId)
        };

        if (document.Header is { } header)
        {
            // The header is a plain paragraph shown as "Page header". Passing that text as
            // labelOverride also sets LabelOverride, so RefreshDisplayText later keeps the label
            // instead of replacing it with the paragraph's OutlineLabel.
            DesignerTreeNode node = BuildParagraph(header, root, collapsedIds, labelOverride: "Page header");
            node.IsExpanded = !collapsedIds.Contains(header.Id);
            root.Children.Add(node);
        }

        foreach (IDesignerElement element in document.Elements)
        {
            DesignerTreeNode node = BuildElement(element, root, collapsedIds);
            root.Children.Add(node);
        }

        if (document.Footer is { } footer)
        {
            DesignerTreeNode node = BuildParagraph(footer, root, collapsedIds, labelOverride: "Page footer");
            node.IsExpanded = !collapsedIds.Contains(footer.Id);
            root.Children.Add(node);
        }

        return root;
    }

    private static DesignerTreeNode BuildElement(IDesignerElement element, DesignerTreeNode parent, HashSet<Guid> collapsedIds)
    {
        // Picks a builder by the element's runtime type, and the first matching arm wins. Any type
        // not listed becomes a leaf with a bullet icon rather than failing.
        DesignerTreeNode node = element switch
        {
            ParagraphNode paragraph => BuildParagraph(paragraph, parent, collapsedIds),
            TableNode table => BuildTable(table, parent, collapsedIds),
            ListNode list => BuildList(list, parent, collapsedIds),
            RowNode row => BuildRow(row, parent, collapsedIds),
            ImageNode => Leaf(element, "Img", parent),
            LineNode => Leaf(element, "-", parent),
            PageBreakNode => Leaf(element, "PB", parent),
            _ => Leaf(element, "•", parent)
        };
        // Expansion is set here, after building, because the builders leave the returned node's
        // own IsExpanded at its default. For example, a table whose Id is in collapsedIds starts
        // collapsed, while its rows keep their own state.
        node.IsExpanded = !collapsedIds.Contains(element.Id);
        return node;
    }

    private static DesignerTreeNode Leaf(IDesignerElement element, string icon, DesignerTreeNode parent) =>
        new(element, icon, element.OutlineLabel, parent);

    private static DesignerTreeNode BuildParagraph(
        ParagraphNode paragraph,
        DesignerTreeNode parent,
        HashSet<Guid> collapsedIds,
        string? labelOverride = null)
    {
        DesignerTreeNode node = new(paragraph, "¶", labelOverride ?? paragraph.OutlineLabel, parent)
        {
            LabelOverride = labelOverride
        };

        // Each run becomes a leaf child. Link runs get the "Link" icon and every other run gets
        // "Aa".
        foreach (IDesignerElement run in paragraph.Runs)
        {
            string runIcon = run is LinkRunNode ? "Link" : "Aa";
            DesignerTreeNode child = new(run, runIcon, run.OutlineLabel, node)
            {
                IsExpanded = !collapsedIds.Contains(run.Id)
            };
            node.Children.Add(child);
        }

        return node;
    }

    private static DesignerTreeNode BuildTable(
        TableNode table,
        DesignerTreeNode parent,
        HashSet<Guid> collapsedIds)
    {
        // Column definitions are added first and rows after them, so every column node comes
        // before every row node under the table.
        DesignerTreeNode node = new(table, "Tbl", table.OutlineLabel, parent);

        foreach (ColumnDefNode column in table.Columns)
        {
            DesignerTreeNode colNode = new(column, "Col", column.OutlineLabel, node)
            {
                IsExpanded = !collapsedIds.Contains(column.Id)
            };
            node.Children.Add(colNode);
        }

        foreach (TableRowNode row in table.Rows)
        {
            DesignerTreeNode rowNode = new(row, "Row", row.OutlineLabel, node)
            {
                IsExpanded = !collapsedIds.Contains(row.Id)
            };

            foreach (TableCellNode cell in row.Cells)
            {
                DesignerTreeNode cellNode = new(cell, "Cell", cell.OutlineLabel, rowNode)
                {
                    IsExpanded = !collapsedIds.Contains(cell.Id)
                };

                // A cell's runs hang directly under the cell with no paragraph node between them.
                // List and row items differ: their content gets its own paragraph node.
                foreach (IDesignerElement run in cell.Content.Runs)
                {
                    string runIcon = run is LinkRunNode ? "Link" : "Aa";
                    DesignerTreeNode childNode = new(run, runIcon, run.OutlineLabel, cellNode)
                    {
                        IsExpanded = !collapsedIds.Contains(run.Id)
                    };

                    cellNode.Children.Add(childNode);
                }

                if (cell.NestedTable is { } nestedTable)
                {
                    // Nested tables recurse with the cell as parent and appear after the cell's
                    // runs. The nested node's expansion is set on the next line because BuildTable
                    // does not set it.
                    DesignerTreeNode nestedNode = BuildTable(nestedTable, cellNode, collapsedIds);
                    nestedNode.IsExpanded = !collapsedIds.Contains(nestedTable.Id);
                    cellNode.Children.Add(nestedNode);
                }

                rowNode.Children.Add(cellNode);
            }

            node.Children.Add(rowNode);
        }

        return node;
    }

    private static DesignerTreeNode BuildList(
        ListNode list,
        DesignerTreeNode parent,
        HashSet<Guid> collapsedIds)
    {
        DesignerTreeNode node = new(list, "List", list.OutlineLabel, parent);

        foreach (ListItemNode item in list.Items)
        {
            DesignerTreeNode itemNode = new(item, "•", item.OutlineLabel, node)
            {
                IsExpanded = !collapsedIds.Contains(item.Id)
            };

            // The item's content paragraph is always its first child. A sub-list, if any, follows
            // it and recurses with the item as parent, so depth in the tree matches list depth.
            itemNode.Children.Add(BuildParagraph(item.Content, itemNode, collapsedIds));

            if (item.SubList is { } subList)
            {
                DesignerTreeNode subNode = BuildList(subList, itemNode, collapsedIds);
                subNode.IsExpanded = !collapsedIds.Contains(subList.Id);
                itemNode.Children.Add(subNode);
            }

            node.Children.Add(itemNode);
        }

        return node;
    }

    private static DesignerTreeNode BuildRow(
        RowNode row,
        DesignerTreeNode parent,
        HashSet<Guid> collapsedIds)
    {
        DesignerTreeNode node = new(row, "Row", row.OutlineLabel, parent);

        foreach (RowItemNode item in row.Items)
        {
            DesignerTreeNode itemNode = new(item, "Item", item.OutlineLabel, node)
            {
                IsExpanded = !collapsedIds.Contains(item.Id)
            };
            // Each row item gets exactly one child: the paragraph built from its content.
            itemNode.Children.Add(BuildParagraph(item.Content, itemNode, collapsedIds));
            node.Children.Add(itemNode);
        }

        return node;
    }
}
