/*
 * Turns the editor's model into an engine Document by replaying each node through the engine's
 * builder callbacks, then walks the built element tree alongside the model to map each runtime
 * element back to the node it came from. Build sets the document-wide settings first: metadata,
 * page size, margin, row height, text style, watermark, background and the header and footer
 * bands. It then sends each top-level node through RealizeTopLevel, whose per-kind helpers recurse
 * into nested tables, sub-lists and row items. Pairing runs only after Document.Create returns and
 * matches the two trees purely by position, level by level, stopping at the shorter side each
 * time.
 */
using Ellerel.Core;
using Ellerel.Designer.App.Model;

namespace Ellerel.Designer.App;

/// <summary>
/// Realizes the editor's <see cref="DesignerDocument"/> model into a live Ellerel
/// <see cref="Document"/> and records the canvas pairing.
///
/// <para>The engine's fluent builder (<see cref="DocumentBuilder"/>) is the single
/// realization path. Every block the user can place in the editor — paragraph, table,
/// list, image, row, line, page break — has a builder analog. Because the canvas is
/// built one-to-one from the nodes, the runtime→node pairing is an order-preserving
/// walk over the built element tree.</para>
/// </summary>
public static class DesignerDocumentBuilder
{
    /// <summary>
    /// Builds the engine document and the canvas pairing from one designer model.
    /// Page-break nodes surface as real <see cref="PageBreak"/> elements. Returns the
    /// document alongside the element → node pairing the canvas uses to create
    /// per-block factories.
    /// </summary>
    public static (Document Document, Dictionary<IElement, IDesignerElement> Pairs) Build(
        DesignerDocument designerDocument)
    {
        // Snapshotted once so that realization and the index-based pairing below walk exactly the
        // same sequence; pairing built element i with node i means nothing unless both loops saw
        // the same order.
        var topLevelOrder = designerDocument.Elements.ToList();

        // One full realization of the designer model into the engine builder.
        var document = Document.Create(doc =>
        {
            // Null metadata skips the call entirely rather than passing null to the builder.
            var metadata = designerDocument.BuildMetadata();
            if (metadata is not null)
            {
                doc.Metadata(metadata);
            }

            // Page size, minimum row height and default text style follow the same rule: a null
            // model value means no builder call at all.
            var effectivePageSize = designerDocument.EffectivePageSize;
            if (effectivePageSize is not null)
            {
                doc.PageSize(effectivePageSize);
            }

            // Margin is the one page setting applied unconditionally, unlike the optional settings
            // around it.
            doc.Margin(designerDocument.MarginAll);

            if (designerDocument.MinRowHeight is { } minRowHeight)
            {
                doc.MinRowHeight(minRowHeight);
            }

            if (designerDocument.DefaultTextStyle is { } defaultTextStyle)
            {
                doc.DefaultTextStyle(defaultTextStyle);
            }

            // Both helpers check IsEffective themselves and return without touching the builder
            // when the setting is off.
            RealizeWatermark(doc, designerDocument.Watermark);
            RealizePageBackground(doc, designerDocument.PageBackground);

            // Header/footer bands are authored as paragraph nodes and realize through
            // the header/footer builder.
            if (designerDocument.Header is { } header)
            {
                // Only the band paragraph's runs are replayed; unlike RealizeParagraph, the
                // paragraph's own Style is not applied here.
                doc.Header(builder => RealizeBandParagraph(builder, header));
            }

            if (designerDocument.Footer is { } footer)
            {
                doc.Footer(builder => RealizeBandParagraph(builder, footer));
            }

            foreach (var child in topLevelOrder)
            {
                RealizeTopLevel(doc, child);
            }
        }, generateBookmarks: false);

        // Keys are compared by reference, so two runtime elements that are equal by value still
        // get separate entries; the identity of each built instance is what the canvas looks up.
        var pairs = new Dictionary<IElement, IDesignerElement>(ReferenceEqualityComparer.Instance);
        // Built element i is paired with node i. The loop stops at the shorter list, so surplus
        // entries on either side stay unpaired; for example, 5 nodes against 4 built elements
        // leave the fifth node without a runtime partner.
        for (var i = 0; i < topLevelOrder.Count && i < document.Elements.Count; i++)
        {
            PairUp(document.Elements[i], topLevelOrder[i], pairs);
        }

        // Header and footer are not part of document.Elements, so they are paired separately, and
        // only when both the engine band and the model node exist.
        if (document.PageHeader is { } pinnedHeader && designerDocument.Header is { } headerNode)
        {
            PairUp(pinnedHeader, headerNode, pairs);
        }

        if (document.PageFooter is { } pinnedFooter && designerDocument.Footer is { } footerNode)
        {
            PairUp(pinnedFooter, footerNode, pairs);
        }

        return (document, pairs);
    }

    /// <summary>
    /// Does nothing unless the watermark is effective; otherwise it configures either a text or an
    /// image watermark and then the opacity shared by both.
    /// </summary>
    private static void RealizeWatermark(
        DocumentBuilder doc,
        WatermarkSettings watermark)
    {
        if (!watermark.IsEffective)
        {
            return;
        }

        doc.Watermark(w =>
        {
            // Any mode other than TEXT is treated as an image watermark and uses ImageData.
            if (watermark.Mode == WatermarkMode.TEXT)
            {
                w.Text(watermark.Text);
                // Color/rotation/font are editor-only refinements: set only when the
                // user picked a value so other hosts keep the builder's defaults.
                if (watermark.HasCustomColor)
                {
                    w.Color(watermark.Color);
                }

                if (watermark.HasCustomRotation)
                {
                    w.Rotation(watermark.Rotation);
                }

                // Font size and family use null to mean "unset", whereas color and rotation rely
                // on separate HasCustom flags.
                if (watermark.FontSize is { } fontSize)
                {
                    w.FontSize(fontSize);
                }

                if (watermark.FontFamily is { } fontFamily)
                {
                    w.FontFamily(fontFamily);
                }
            }
            else
            {
                w.Image(watermark.ImageData);
            }

            // Only an explicit value overrides the builder's default opacity.
            if (watermark.HasCustomOpacity)
            {
                w.Opacity(watermark.Opacity);
            }
        });
    }

    /// <summary>
    /// Configures one of three background modes. A mode outside COLOR, GRADIENT and IMAGE still
    /// produces the PageBackground call but sets nothing inside it.
    /// </summary>
    private static void RealizePageBackground(
        DocumentBuilder doc,
        PageBackgroundSettings background)
    {
        if (!background.IsEffective)
        {
            return;
        }

        doc.PageBackground(b =>
        {
            switch (background.Mode)
            {
                case PageBackgroundMode.COLOR:
                    b.Color(background.Color);
                    break;

                case PageBackgroundMode.GRADIENT:
                    b.LinearGradient(
                        background.GradientAngle,
                        background.GradientFrom,
                        background.GradientTo);
                    break;

                case PageBackgroundMode.IMAGE:
                    b.Image(background.ImageData, background.ImageFit);
                    break;
            }
        });
    }

    /// <summary>
    /// Issues exactly one builder call per node kind; a node of any other kind throws
    /// NotSupportedException from inside the Document.Create callback.
    /// </summary>
    private static void RealizeTopLevel(
        DocumentBuilder doc,
        IDesignerElement element)
    {
        switch (element)
        {
            case ParagraphNode paragraph:
                doc.Paragraph(p => RealizeParagraph(p, paragraph));
                break;

            case TableNode table:
                doc.Table(t => RealizeTable(t, table));
                break;

            case ListNode list:
                doc.List(l => RealizeList(l, list));
                break;

            case ImageNode image:
                doc.Image(image.Data, image.Fit, image.Width, image.Height, image.Alignment);
                break;

            case RowNode row:
                doc.Row(r => RealizeRow(r, row));
                break;

            case LineNode line:
                doc.Line(line.Thickness, line.Color, line.Width, line.Alignment, line.Style);
                break;

            case PageBreakNode:
                doc.PageBreak();
                break;

            default:
                throw new NotSupportedException(
                    $"Unknown top-level designer element type: {element.GetType()}");
        }

        // The keep flags are issued only after the element's own builder call, and only for nodes
        // implementing IPaginationConfigurable; when both are set, KeepTogether goes first.
        if (element is IPaginationConfigurable paginated)
        {
            if (paginated.KeepTogether)
            {
                doc.KeepTogether();
            }

            if (paginated.KeepWithNext)
            {
                doc.KeepWithNext();
            }
        }
    }

    /// <summary>
    /// Uses the same run dispatch as RealizeParagraph, but against the header/footer builder. Each
    /// inline-pattern case must come before its plain type case, because the plain case matches
    /// every run of that type and would make the inline case unreachable.
    /// </summary>
    private static void RealizeBandParagraph(
        HeaderFooterBuilder builder,
        ParagraphNode paragraph)
    {
        foreach (var run in paragraph.Runs)
        {
            switch (run)
            {
                // For example, a TextRunNode with IsInline true becomes a Span, while the same
                // node with IsInline false falls through to Text.
                case TextRunNode { IsInline: true } text:
                    builder.Span(text.Content, text.Style);
                    break;

                case TextRunNode text:
                    builder.Text(text.Content, text.Style);
                    break;

                case LinkRunNode { IsInline: true } link:
                    builder.SpanLink(link.Content, link.Url, link.Style);
                    break;

                case LinkRunNode link:
                    builder.Link(link.Content, link.Url, link.Style);
                    break;

                default:
                    throw new NotSupportedException(
                        $"Unknown paragraph run type: {run.GetType()}");
            }
        }
    }

    /// <summary>
    /// The paragraph style is applied before any run is added, and only when one is set.
    /// </summary>
    private static void RealizeParagraph(
        ParagraphBuilder builder,
        ParagraphNode paragraph)
    {
        if (paragraph.Style is { } style)
        {
            builder.Style(style);
        }

        // Runs are added in model order, which PairChildren later relies on when it matches
        // paragraph children to runs by index.
        foreach (var run in paragraph.Runs)
        {
            switch (run)
            {
                case TextRunNode { IsInline: true } text:
                    builder.Span(text.Content, text.Style);
                    break;

                case TextRunNode text:
                    builder.Text(text.Content, text.Style);
                    break;

                case LinkRunNode { IsInline: true } link:
                    builder.SpanLink(link.Content, link.Url, link.Style);
                    break;

                case LinkRunNode link:
                    builder.Link(link.Content, link.Url, link.Style);
                    break;

                default:
                    throw new NotSupportedException(
                        $"Unknown paragraph run type: {run.GetType()}");
            }
        }
    }

    /// <summary>
    /// Declares all columns before adding any row.
    /// </summary>
    private static void RealizeTable(
        TableBuilder builder,
        TableNode table)
    {
        builder.Columns(columns =>
        {
            foreach (var column in table.Columns)
            {
                // Any kind other than FIXED becomes a relative column. For example, columns FIXED
                // 100, RELATIVE 1, RELATIVE 2 produce one fixed column followed by two relative
                // columns with weights 1 and 2.
                if (column.Kind == ColumnKind.FIXED)
                {
                    columns.FixedColumn(column.Value);
                }
                else
                {
                    columns.RelativeColumn(column.Value);
                }
            }
        });

        foreach (var row in table.Rows)
        {
            // Any row kind other than HEADER or FOOTER is added as an ordinary body row.
            switch (row.Kind)
            {
                // Header and footer rows go through Header()/Footer() (not Row()) so the
                // engine knows their role and repeats them when the node asks for it.
                case RowKind.HEADER:
                    builder.Header(r => RealizeRowCells(r, row), row.Repeat);
                    break;

                case RowKind.FOOTER:
                    builder.Footer(r => RealizeRowCells(r, row), row.Repeat);
                    break;

                default:
                    builder.Row(r => RealizeRowCells(r, row));
                    break;
            }
        }
    }

    /// <summary>
    /// Cell inflation shared by body, header and footer rows: each authored cell lands as
    /// a paragraph cell, a table-only cell, or a paragraph cell with a nested table,
    /// depending on its <see cref="TableCellNode.NestedTable"/> and
    /// <see cref="TableCellNode.IsTableOnly"/>.
    /// </summary>
    private static void RealizeRowCells(
        RowBuilder r,
        TableRowNode row)
    {
        foreach (var cell in row.Cells)
        {
            // IsTableOnly is consulted only when a nested table exists; a cell without one always
            // becomes a paragraph cell.
            if (cell.NestedTable is { } nested)
            {
                if (cell.IsTableOnly)
                {
                    // This table-only overload takes neither the cell's Content nor its TextStyle.
                    r.Cell(
                        t => RealizeTable(t, nested),
                        cell.Style,
                        cell.ColumnSpan,
                        cell.RowSpan);
                }
                else
                {
                    r.Cell(
                        p => RealizeParagraph(p, cell.Content),
                        t => RealizeTable(t, nested),
                        cell.Style,
                        cell.ColumnSpan,
                        cell.RowSpan,
                        cell.TextStyle);
                }
            }
            else
            {
                r.Cell(
                    p => RealizeParagraph(p, cell.Content),
                    cell.Style,
                    cell.ColumnSpan,
                    cell.RowSpan,
                    cell.TextStyle);
            }
        }
    }

    /// <summary>
    /// Kind is always set. Format, start, indent width and bullet are set only when non-null, and
    /// each item recurses into its own sub-list.
    /// </summary>
    private static void RealizeList(
        ListBuilder builder,
        ListNode list)
    {
        builder.Kind(list.Kind);

        if (list.Format is { } format)
        {
            builder.Format(format);
        }

        if (list.Start is { } start)
        {
            builder.Start(start);
        }

        if (list.IndentWidth is { } indentWidth)
        {
            builder.IndentWidth(indentWidth);
        }

        if (list.Bullet is { } bullet)
        {
            builder.Bullet(bullet);
        }

        foreach (var item in list.Items)
        {
            // The sub-list configurator is a recursive lambda when the item has a SubList and null
            // otherwise, so nesting depth follows the model's depth.
            builder.Item(
                p => RealizeParagraph(p, item.Content),
                item.SubList is { } sub
                    ? l => RealizeList(l, sub)
                    : null);
        }
    }

    private static void RealizeRow(
        DocRowBuilder builder,
        RowNode row)
    {
        foreach (var item in row.Items)
        {
            // Any sizing other than FIXED becomes a relative item. Note the argument order: the
            // value comes first for FixedItem and last for RelativeItem.
            if (item.Sizing == DocRowItemSizing.FIXED)
            {
                builder.FixedItem(
                    item.Value,
                    p => RealizeParagraph(p, item.Content));
            }
            else
            {
                builder.RelativeItem(
                    p => RealizeParagraph(p, item.Content),
                    item.Value);
            }
        }
    }

    /// <summary>
    /// Records element → node, then descends according to the runtime element's type. When the
    /// node's type does not match, the top-level entry stays but descent stops. Images, lines and
    /// page breaks map only themselves.
    /// </summary>
    private static void PairUp(
        IElement element,
        IDesignerElement designerElement,
        Dictionary<IElement, IDesignerElement> map)
    {
        // Uses the indexer, so an element visited twice overwrites its entry instead of throwing.
        map[element] = designerElement;

        switch (element)
        {
            case Paragraph paragraph:
                if (designerElement is not ParagraphNode pNode)
                {
                    return;
                }

                PairChildren(paragraph.Children, pNode.Runs, map);
                break;

            case Table table:
                if (designerElement is not TableNode tNode)
                {
                    return;
                }

                // Rows and then cells are matched by position, each level stopping at the shorter
                // count. For example, 3 built rows against 2 row nodes pairs only rows 0 and 1.
                for (var r = 0; r < table.Rows.Count && r < tNode.Rows.Count; r++)
                {
                    var row = table.Rows[r];
                    var rowNode = tNode.Rows[r];
                    map[row] = rowNode;

                    for (var c = 0; c < row.Cells.Count && c < rowNode.Cells.Count; c++)
                    {
                        map[row.Cells[c]] = rowNode.Cells[c];
                        // The runs of a cell's content paragraph are paired directly, but the
                        // content paragraph itself gets no entry, unlike list and row items below.
                        PairChildren(row.Cells[c].Content.Children, rowNode.Cells[c].Content.Runs, map);
                        // Nested tables are paired recursively only when both the built cell and
                        // the node cell carry one.
                        if (row.Cells[c].NestedTable is { } nested &&
                            rowNode.Cells[c].NestedTable is { } nestedNode)
                        {
                            PairUp(nested, nestedNode, map);
                        }
                    }
                }

                break;

            case DocList list:
                if (designerElement is not ListNode lNode)
                {
                    return;
                }

                for (var i = 0; i < list.Items.Count && i < lNode.Items.Count; i++)
                {
                    var item = list.Items[i];
                    var itemNode = lNode.Items[i];
                    map[item] = itemNode;
                    // A list item's content paragraph goes through PairUp, so it gets its own
                    // entry as well as its runs.
                    PairUp(item.Content, itemNode.Content, map);
                    // Sub-lists recurse only when both sides have one.
                    if (item.Children is { } subList && itemNode.SubList is { } subNode)
                    {
                        PairUp(subList, subNode, map);
                    }
                }

                break;

            case DocRow row:
                if (designerElement is not RowNode rNode)
                {
                    return;
                }

                for (var i = 0; i < row.Items.Count && i < rNode.Items.Count; i++)
                {
                    var item = row.Items[i];
                    var itemNode = rNode.Items[i];
                    map[item] = itemNode;
                    // Row items are paired like list items: the item itself, then its content
                    // paragraph and its runs.
                    PairUp(item.Content, itemNode.Content, map);
                }

                break;
        }
    }

    /// <summary>
    /// Flat positional pairing with no recursion; extra entries on either side are ignored.
    /// </summary>
    private static void PairChildren(
        IReadOnlyList<IElement> children,
        IReadOnlyList<IDesignerElement> designerChildren,
        Dictionary<IElement, IDesignerElement> map)
    {
        for (var i = 0; i < children.Count && i < designerChildren.Count; i++)
        {
            map[children[i]] = designerChildren[i];
        }
    }
}
