/*
 * Turns a designer document snapshot into C# source text that rebuilds the same document through a
 * chain of fluent builder calls. Emit writes the opening `Document.Create(doc => doc`, appends
 * document-level settings in a fixed order, then each top-level element, and closes the
 * expression. Elements are dispatched by runtime type, and containers such as tables, lists, rows
 * and cells recurse through body emitters that all write into one shared StringBuilder, with a
 * depth counter that sets indentation. Value formatters turn floats, strings, colours, byte arrays
 * and style records into literal expressions. The Append helpers are the only code that writes
 * call syntax: block helpers open a lambda, let a callback write the inner calls, then close it
 * and can splice a trailing argument before the final parenthesis.
 */
namespace Ellerel.Designer.App;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Ellerel.Core;
using Model;

/// <summary>
/// Emits C# source code that expresses a <see cref="DesignerDocument"/>
/// snapshot using the library's fluent API. Pure text generation: no
/// I/O, no platform dependencies.
/// </summary>
public static class CodeEmitter
{
    /// <summary>
    /// One indentation unit; a call at depth n is prefixed by n copies, so depth 2 gives eight
    /// spaces.
    /// </summary>
    private const string INDENT = "    ";

    /// <summary>
    /// Produces the <c>Document.Create(...)</c> expression for the
    /// given snapshot. The result is a single-line-per-call C#
    /// fragment ready to wrap in a method body.
    /// </summary>
    public static string Emit(DesignerDocument document)
    {
        // A single builder is threaded through every helper, so the emit order below is exactly
        // the order of the calls in the generated chain.
        var sb = new StringBuilder();
        // The expression is left open here; each later AppendCall adds a newline and
        // `.Method(...)` chained onto `doc`, and only the final append closes the `Create(`
        // parenthesis.
        sb.Append("var document = Document.Create(doc => doc");

        // A null result means there is no metadata to set, so no Metadata call is written at all.
        var metadata = document.BuildMetadata();
        if (metadata is not null)
        {
            AppendCall(sb, 1, "Metadata", EmitMetadata(metadata));
        }
        if (document.PageSize is not null)
        {
            // Orientation is folded into the page size expression, so when PageSize is null the
            // Landscape flag produces no output either.
            AppendCall(sb, 1, "PageSize", EmitPageSize(document.PageSize, document.Landscape));
        }
        // Margin has no presence check and is written for every document, even when it holds a
        // default value.
        AppendCall(sb, 1, "Margin", EmitFloat(document.MarginAll));
        if (document.MinRowHeight is { } minHeight)
        {
            // Only a set value is written; a null MinRowHeight leaves the call out of the chain.
            AppendCall(sb, 1, "MinRowHeight", EmitFloat(minHeight));
        }

        if (document.DefaultTextStyle is not null)
        {
            AppendCall(sb, 1, "DefaultTextStyle", EmitTextStyle(document.DefaultTextStyle));
        }
        // Both helpers check their own IsEffective flag and write nothing when the setting is
        // inactive, so no guard is needed here.
        EmitWatermark(sb, document.Watermark);
        EmitPageBackground(sb, document.PageBackground);

        if (document.Header is { } header)
        {
            // The paragraph body sits inside a depth-1 lambda, so its calls are written at depth
            // 2.
            AppendBlockCall(sb, 1, "Header", "p",
                p => EmitParagraphBody(p, 2, header));
        }
        if (document.Footer is { } footer)
        {
            AppendBlockCall(sb, 1, "Footer", "p",
                p => EmitParagraphBody(p, 2, footer));
        }

        // Elements are written in list order, which preserves their order in the document.
        foreach (var element in document.Elements)
        {
            EmitTopLevel(sb, 1, element);
        }

        // The newline puts the closing parenthesis of `Create(` on its own line at column zero,
        // and the semicolon completes the `var document =` statement.
        sb.Append("\n);\n");
        return sb.ToString();
    }

    private static void EmitWatermark(
        StringBuilder sb,
        WatermarkSettings watermark)
    {
        // An inactive watermark emits nothing, not even an empty block.
        if (!watermark.IsEffective)
        {
            return;
        }

        AppendBlockCall(sb, 1, "Watermark", "w", w =>
        {
            // Only TEXT selects the text branch; every other mode falls through to the image
            // branch.
            if (watermark.Mode == WatermarkMode.TEXT)
            {
                AppendCall(w, 2, "Text", EmitString(watermark.Text));
                // Colour, rotation, font size and font family are optional and written only when
                // customised or set, so an all-default text watermark reduces to the Text call.
                if (watermark.HasCustomColor)
                {
                    AppendCall(w, 2, "Color", EmitColor(watermark.Color));
                }
                if (watermark.HasCustomRotation)
                {
                    AppendCall(w, 2, "Rotation", EmitFloat(watermark.Rotation));
                }
                if (watermark.FontSize is { } fontSize)
                {
                    AppendCall(w, 2, "FontSize", EmitFloat(fontSize));
                }
                if (watermark.FontFamily is { } fontFamily)
                {
                    AppendCall(w, 2, "FontFamily", EmitString(fontFamily));
                }
            }
            else
            {
                AppendCall(w, 2, "Image", EmitByteArray(watermark.ImageData));
            }

            // Opacity sits outside the mode branch, so it applies to text and image watermarks
            // alike.
            if (watermark.HasCustomOpacity)
            {
                AppendCall(w, 2, "Opacity", EmitFloat(watermark.Opacity));
            }
        });
    }

    private static void EmitPageBackground(
        StringBuilder sb,
        PageBackgroundSettings background)
    {
        if (!background.IsEffective)
        {
            return;
        }

        AppendBlockCall(sb, 1, "PageBackground", "b", b =>
        {
            // The switch has no default case, so a mode other than these three writes the
            // PageBackground block with no inner calls.
            switch (background.Mode)
            {
                case PageBackgroundMode.COLOR:
                    AppendCall(b, 2, "Color", EmitColor(background.Color));
                    break;
                case PageBackgroundMode.GRADIENT:
                    // Arguments are positional in the order angle, start colour, end colour; for
                    // example 90, Blue, White becomes `.LinearGradient(90f, <from>, <to>)`.
                    AppendCall(b, 2, "LinearGradient",
                        $"{EmitFloat(background.GradientAngle)}, " +
                        $"{EmitColor(background.GradientFrom)}, " +
                        $"{EmitColor(background.GradientTo)}");
                    break;
                case PageBackgroundMode.IMAGE:
                {
                    // COVER is written without a fit argument; any other fit is appended as its
                    // enum member name, such as `PageBackgroundFit.<name>`.
                    if (background.ImageFit == PageBackgroundFit.COVER)
                    {
                        AppendCall(b, 2, "Image",
                            EmitByteArray(background.ImageData));
                    }
                    else
                    {
                        AppendCall(b, 2, "Image",
                            $"{EmitByteArray(background.ImageData)}, " +
                            $"PageBackgroundFit.{background.ImageFit}");
                    }
                    break;
                }
            }
        });
    }

    /// <summary>
    /// Container elements open a block call whose lambda body is written at depth + 1, while leaf
    /// elements such as images, lines and page breaks become single calls at the current depth.
    /// </summary>
    private static void EmitTopLevel(StringBuilder sb, int depth, IDesignerElement element)
    {
        switch (element)
        {
            case ParagraphNode pn:
                AppendBlockCall(sb, depth, "Paragraph", "p",
                    p => EmitParagraphBody(p, depth + 1, pn));
                break;

            case TableNode tn:
                AppendBlockCall(sb, depth, "Table", "t",
                    t => EmitTableBody(t, depth + 1, tn));
                break;

            case ListNode ln:
                AppendBlockCall(sb, depth, "List", "l",
                    l => EmitListBody(l, depth + 1, ln));
                break;

            case ImageNode img:
            {
                // Data and fit are positional and always present; width, height and alignment are
                // added as named arguments only when set, so an image with Width 120 and no height
                // becomes `.Image([...], ImageFit.<fit>, width: 120f)`.
                var args = new List<string> { EmitByteArray(img.Data), $"ImageFit.{img.Fit}" };
                if (img.Width is { } w)
                {
                    args.Add("width: " + EmitFloat(w));
                }
                if (img.Height is { } h)
                {
                    args.Add("height: " + EmitFloat(h));
                }

                if (img.Alignment is { } a)
                {
                    args.Add($"alignment: TextAlignment.{a}");
                }

                AppendCall(sb, depth, "Image", string.Join(", ", args));
                break;
            }

            case RowNode rn:
                AppendBlockCall(sb, depth, "Row", "r",
                    r => EmitRowBody(r, depth + 1, rn));
                break;

            case LineNode lineNode:
            {
                // Thickness is always the first argument and colour, when present, is the second
                // positional one; everything after it is named so that skipping the colour does
                // not shift positions.
                var args = new List<string> { EmitFloat(lineNode.Thickness) };
                if (lineNode.Color is { } lineColor)
                {
                    args.Add(EmitColor(lineColor));
                }
                if (lineNode.Width is { } lineWidth)
                {
                    args.Add("width: " + EmitFloat(lineWidth));
                }

                if (lineNode.Alignment is { } lineAlignment)
                {
                    args.Add($"alignment: TextAlignment.{lineAlignment}");
                }
                // SOLID is omitted, so only non-solid styles add a `style:` argument.
                if (lineNode.Style != LineStyle.SOLID)
                {
                    args.Add($"style: LineStyle.{lineNode.Style}");
                }

                AppendCall(sb, depth, "Line", string.Join(", ", args));
                break;
            }

            case PageBreakNode:
                AppendCall(sb, depth, "PageBreak", "");
                break;

            default:
                // Any element type not matched above stops the whole emit with an exception;
                // nothing for this element has been written at that point.
                throw new NotSupportedException(
                    $"Unknown top-level designer element type: {element.GetType()}");
        }

        // Pagination flags are written as extra chained calls after the element's own call at the
        // same depth, in the order KeepTogether then KeepWithNext.
        if (element is IPaginationConfigurable pageable)
        {
            if (pageable.KeepTogether)
            {
                AppendCall(sb, depth, "KeepTogether", "");
            }

            if (pageable.KeepWithNext)
            {
                AppendCall(sb, depth, "KeepWithNext", "");
            }
        }
    }

    /// <summary>
    /// The paragraph style call comes first, then one call per run in order; runs that are neither
    /// text nor link runs produce no output.
    /// </summary>
    private static void EmitParagraphBody(StringBuilder sb, int depth, ParagraphNode paragraph)
    {
        if (paragraph.Style is not null)
        {
            AppendCall(sb, depth, "Style", EmitParagraphStyle(paragraph.Style));
        }

        foreach (var run in paragraph.Runs)
        {
            if (run is TextRunNode tr)
            {
                // Style is a second positional argument only when present, for example `"Hi", new
                // TextStyle(...)`.
                var args = tr.Style is null
                    ? EmitString(tr.Content)
                    : EmitString(tr.Content) + ", " + EmitTextStyle(tr.Style);

                // The inline flag picks Span over Text, so the same content yields either an
                // inline span or a separate text call.
                AppendCall(sb, depth, tr.IsInline ? "Span" : "Text", args);
            }
            else if (run is LinkRunNode link)
            {
                // Links always carry content then URL; the style, when present, is a third
                // positional argument.
                var args = link.Style is null
                    ? EmitString(link.Content) + ", " + EmitString(link.Url)
                    : $"{EmitString(link.Content)}, {EmitString(link.Url)}, {EmitTextStyle(link.Style)}";
                AppendCall(sb, depth,
                    link.IsInline ? "SpanLink" : "Link", args);
            }
        }
    }

    /// <summary>
    /// Columns are always written first as their own block, and the header, footer and body rows
    /// follow in list order.
    /// </summary>
    private static void EmitTableBody(StringBuilder sb, int depth, TableNode table)
    {
        AppendBlockCall(sb, depth, "Columns", "c", c =>
        {
            foreach (var col in table.Columns)
            {
                // The lambda writes to the captured sb, which is the same builder the block helper
                // passes to its callback, so the column calls land inside the Columns lambda at
                // one level deeper.
                AppendCall(sb, depth + 1,
                    col.Kind == ColumnKind.FIXED ? "FixedColumn" : "RelativeColumn",
                    EmitFloat(col.Value));
            }
        });

        foreach (var row in table.Rows)
        {
            // HEADER and FOOTER map to their own methods; every other kind becomes a plain Row.
            var method = row.Kind switch
            {
                RowKind.HEADER => "Header",
                RowKind.FOOTER => "Footer",
                _ => "Row",
            };

            // Repeat is meaningful only on Header/Footer; ignore otherwise.
            string? trailing = row.Kind != RowKind.BODY && row.Repeat != TableRowRepeat.NONE
                ? $"repeat: TableRowRepeat.{row.Repeat}"
                : null;

            // The repeat argument, when present, is spliced after the row lambda, giving
            // `.Header(r => r ..., repeat: TableRowRepeat.<value>)`.
            AppendBlockCall(sb, depth, method, "r",
                r => EmitRowCells(r, depth + 1, row),
                trailing);
        }
    }

    /// <summary>
    /// For each cell, the named trailing arguments are gathered first in a fixed order (style,
    /// columnSpan, rowSpan, textStyle), and then one of five call shapes is chosen depending on the
    /// nested table and the content runs.
    /// </summary>
    private static void EmitRowCells(StringBuilder sb, int depth, TableRowNode row)
    {
        foreach (var cell in row.Cells)
        {
            var trailing = new List<string>();
            if (cell.Style is not null)
            {
                trailing.Add("style: " + EmitCellStyle(cell.Style));
            }
            // A span of 1 is left out; ColumnSpan 2 adds `columnSpan: 2` and RowSpan 3 adds
            // `rowSpan: 3`.
            if (cell.ColumnSpan != 1)
            {
                trailing.Add($"columnSpan: {cell.ColumnSpan}");
            }
            if (cell.RowSpan != 1)
            {
                trailing.Add($"rowSpan: {cell.RowSpan}");
            }
            if (cell.TextStyle is not null)
            {
                trailing.Add("textStyle: " + EmitTextStyle(cell.TextStyle));
            }

            // A nested table takes precedence over the content-only shapes below, and its trailing
            // text collapses to null when no named arguments were gathered.
            if (cell.NestedTable is { } nested)
            {
                var trailingText = trailing.Count > 0 ? string.Join(", ", trailing) : null;
                // A table-only cell is written with a single table lambda named t.
                if (cell.IsTableOnly)
                {
                    AppendBlockCall(sb, depth, "Cell", "t",
                        t => EmitTableBody(t, depth + 1, nested),
                        trailingText);
                }
                else if (cell.Content.Runs.Count == 0)
                {
                    // With no runs but not table-only, an empty paragraph lambda is written as the
                    // leading argument ahead of the table lambda.
                    AppendBlockCallWithLeadingArg(sb, depth, "Cell",
                        "(ParagraphBuilder p) => { }", "t",
                        t => EmitTableBody(t, depth + 1, nested),
                        trailingText);
                }
                else
                {
                    // With both content and a nested table, the paragraph lambda comes first and
                    // the unlabelled table lambda second.
                    AppendTwoLambdaBlockCall(sb, depth, "Cell", "p",
                        p => EmitParagraphBody(p, depth + 1, cell.Content),
                        null, "t",
                        t => EmitTableBody(t, depth + 1, nested),
                        trailingText);
                }
            }
            else if (cell.Content.Runs.Count == 1
                && cell.Content.Runs[0] is TextRunNode tr
                && !tr.IsInline
                && tr.Style is null)
            {
                // A single non-inline, unstyled text run collapses to the shorthand `.Cell("text",
                // ...)` with the trailing arguments after it.
                AppendCall(sb, depth, "Cell",
                    string.Join(", ", new[] { EmitString(tr.Content) }.Concat(trailing)));
            }
            else if (cell.Content.Runs.Count == 0)
            {
                // An empty cell is written as an empty string literal, so `.Cell("")` is still
                // produced and any style or span arguments are kept.
                AppendCall(sb, depth, "Cell",
                    string.Join(", ", new[] { EmitString("") }.Concat(trailing)));
            }
            else
            {
                // Every remaining case, such as multiple runs, inline runs, styled runs or links,
                // uses the full paragraph lambda.
                AppendBlockCall(sb, depth, "Cell", "p",
                    p => EmitParagraphBody(p, depth + 1, cell.Content),
                    trailing.Count > 0 ? string.Join(", ", trailing) : null);
            }
        }
    }

    /// <summary>
    /// Kind is written for every list; format, start, indent width and bullet are written only when
    /// set, and the items follow.
    /// </summary>
    private static void EmitListBody(StringBuilder sb, int depth, ListNode list)
    {
        AppendCall(sb, depth, "Kind", $"ListKind.{list.Kind}");
        if (list.Format is { } format)
        {
            AppendCall(sb, depth, "Format", $"ListNumberFormat.{format}");
        }
        if (list.Start is { } start)
        {
            // Invariant culture keeps the integer literal free of culture-specific digits or
            // separators.
            AppendCall(sb, depth, "Start", start.ToString(CultureInfo.InvariantCulture));
        }
        if (list.IndentWidth is { } indentWidth)
        {
            AppendCall(sb, depth, "IndentWidth", EmitFloat(indentWidth));
        }
        if (list.Bullet is { } bullet)
        {
            AppendCall(sb, depth, "Bullet", EmitString(bullet));
        }

        foreach (var item in list.Items)
        {
            if (item.SubList is { } subList)
            {
                // An item with a sublist gets its paragraph lambda plus a `children: l => l`
                // lambda, and the sublist is emitted by recursing into this same method one level
                // deeper.
                AppendTwoLambdaBlockCall(sb, depth, "Item", "p",
                    p => EmitParagraphBody(p, depth + 1, item.Content),
                    "children", "l",
                    l => EmitListBody(l, depth + 1, subList));
            }
            else
            {
                AppendBlockCall(sb, depth, "Item", "p",
                    p => EmitParagraphBody(p, depth + 1, item.Content));
            }
        }
    }

    /// <summary>
    /// Fixed items pass their width ahead of the lambda, while relative items pass their weight
    /// after it.
    /// </summary>
    private static void EmitRowBody(StringBuilder sb, int depth, RowNode row)
    {
        foreach (var item in row.Items)
        {
            if (item.Sizing == DocRowItemSizing.FIXED)
            {
                // The fixed width is the leading positional argument, for example `.FixedItem(80f,
                // p => p ...)`.
                AppendBlockCallWithLeadingArg(sb, depth, "FixedItem", EmitFloat(item.Value), "p",
                    p => EmitParagraphBody(p, depth + 1, item.Content));
            }
            else
            {
                // A weight of exactly 1 is omitted; a weight of 2.5 adds `weight: 2.5f` after the
                // lambda.
                var trailing = item.Value == 1f ? null : "weight: " + EmitFloat(item.Value);
                AppendBlockCall(sb, depth, "RelativeItem", "p",
                    p => EmitParagraphBody(p, depth + 1, item.Content),
                    trailing);
            }
        }
    }

    /// <summary>
    /// Only non-null fields become named arguments, so metadata with all fields null yields `new
    /// DocumentMetadata()`.
    /// </summary>
    private static string EmitMetadata(DocumentMetadata metadata)
    {
        var parts = new List<string>();
        if (metadata.Title is not null)
        {
            parts.Add("Title: " + EmitString(metadata.Title));
        }
        if (metadata.Author is not null)
        {
            parts.Add("Author: " + EmitString(metadata.Author));
        }
        if (metadata.Subject is not null)
        {
            parts.Add("Subject: " + EmitString(metadata.Subject));
        }

        return "new DocumentMetadata(" + string.Join(", ", parts) + ")";
    }

    private static string EmitPageSize(PageSize pageSize, bool landscape)
    {
        // Reference equality is used, so only the exact static instances map to named sizes; a
        // separate instance with A4 dimensions is written as `new PageSize(w, h)`.
        var baseExpr = ReferenceEquals(pageSize, PageSize.A3) ? "PageSize.A3"
            : ReferenceEquals(pageSize, PageSize.A4) ? "PageSize.A4"
            : ReferenceEquals(pageSize, PageSize.A5) ? "PageSize.A5"
            : ReferenceEquals(pageSize, PageSize.Letter) ? "PageSize.Letter"
            : ReferenceEquals(pageSize, PageSize.Legal) ? "PageSize.Legal"
            : $"new PageSize({EmitFloat(pageSize.Width)}, {EmitFloat(pageSize.Height)})";
        // Landscape is applied as a method call on the size expression, such as
        // `PageSize.A4.Landscape()`.
        return landscape ? baseExpr + ".Landscape()" : baseExpr;
    }

    /// <summary>
    /// Each non-null property becomes a named argument in a fixed order, and a style with every
    /// property null yields an empty constructor call.
    /// </summary>
    private static string EmitParagraphStyle(ParagraphStyle style)
    {
        var args = new List<string>();
        if (style.SpacingBefore is { } sb)
        {
            args.Add("SpacingBefore: " + EmitFloat(sb));
        }
        if (style.SpacingAfter is { } sa)
        {
            args.Add("SpacingAfter: " + EmitFloat(sa));
        }
        if (style.LineSpacing is { } ls)
        {
            args.Add("LineSpacing: " + EmitFloat(ls));
        }
        if (style.IndentLeft is { } il)
        {
            args.Add("IndentLeft: " + EmitFloat(il));
        }
        if (style.IndentRight is { } ir)
        {
            args.Add("IndentRight: " + EmitFloat(ir));
        }
        if (style.IndentFirstLine is { } ifl)
        {
            args.Add("IndentFirstLine: " + EmitFloat(ifl));
        }
        if (style.BackgroundColor is { } bg)
        {
            args.Add("BackgroundColor: " + EmitColor(bg));
        }
        if (style.Direction is { } dir)
        {
            args.Add($"Direction: TextDirection.{dir}");
        }

        return "new ParagraphStyle(" + string.Join(", ", args) + ")";
    }

    /// <summary>
    /// Like the paragraph style, only properties that are set are written, and booleans are written
    /// as the literals true or false rather than omitted when false.
    /// </summary>
    private static string EmitTextStyle(TextStyle style)
    {
        var args = new List<string>();
        if (style.FontSize is { } fs)
        {
            args.Add("FontSize: " + EmitFloat(fs));
        }
        if (style.FontWeight is { } fw)
        {
            args.Add($"FontWeight: FontWeight.{fw}");
        }
        if (style.Italic is { } it)
        {
            args.Add("Italic: " + (it ? "true" : "false"));
        }
        if (style.Underline is { } un)
        {
            args.Add("Underline: " + (un ? "true" : "false"));
        }
        if (style.Color is { } c)
        {
            args.Add("Color: " + EmitColor(c));
        }
        if (style.Alignment is { } a)
        {
            args.Add($"Alignment: TextAlignment.{a}");
        }
        if (style.FontFamily is { } ff)
        {
            args.Add("FontFamily: " + EmitString(ff));
        }
        if (style.Strikethrough is { } st)
        {
            args.Add("Strikethrough: " + (st ? "true" : "false"));
        }
        if (style.Script is { } sc)
        {
            args.Add($"Script: TextScript.{sc}");
        }
        if (style.LetterSpacing is { } ls)
        {
            args.Add("LetterSpacing: " + EmitFloat(ls));
        }

        return "new TextStyle(" + string.Join(", ", args) + ")";
    }

    /// <summary>
    /// Padding is written in the order Left, Top, Right, Bottom, which matches the four-argument
    /// Thickness constructor as it is called here.
    /// </summary>
    private static string EmitCellStyle(CellStyle style)
    {
        var args = new List<string>();
        if (style.Padding is { } pad)
        {
            args.Add($"Padding: new Thickness({EmitFloat(pad.Left)}, {EmitFloat(pad.Top)}, {EmitFloat(pad.Right)}, {EmitFloat(pad.Bottom)})");
        }
        if (style.Border is { } border)
        {
            // A uniform border is written with the Left width alone; otherwise all four widths are
            // written in the order Left, Top, Right, Bottom.
            var borderArgs = border.IsUniform
                ? EmitFloat(border.Left)
                : $"{EmitFloat(border.Left)}, {EmitFloat(border.Top)}, {EmitFloat(border.Right)}, {EmitFloat(border.Bottom)}";
            var borderExtra = new List<string> { borderArgs };
            if (border.Color is { } bc)
            {
                borderExtra.Add(EmitColor(bc));
            }
            // As with lines, a SOLID border style is omitted and only other styles add a named
            // `style:` argument.
            if (border.Style != LineStyle.SOLID)
            {
                borderExtra.Add($"style: LineStyle.{border.Style}");
            }
            args.Add("Border: new CellBorder(" + string.Join(", ", borderExtra) + ")");
        }
        if (style.BackgroundColor is { } bg)
        {
            args.Add("BackgroundColor: " + EmitColor(bg));
        }
        if (style.HorizontalAlignment is { } h)
        {
            args.Add($"HorizontalAlignment: TextAlignment.{h}");
        }
        if (style.VerticalAlignment is { } v)
        {
            args.Add($"VerticalAlignment: VerticalAlignment.{v}");
        }

        return "new CellStyle(" + string.Join(", ", args) + ")";
    }

    /// <summary>
    /// Lazily-built lookup over every <see cref="Color"/> defined on the
    /// nested Material palettes (<see cref="Colors.Red"/>,
    /// <see cref="Colors.Blue"/>, ...). Maps a colour's hex value back
    /// to the friendly constant path used in the generated source.
    /// </summary>
    /// <remarks>
    /// Discovered via reflection so it automatically tracks any future
    /// additions to <see cref="Colors"/> without needing to extend the
    /// emitter. The first call pays for the reflection sweep; subsequent
    /// lookups are an indexed dictionary hit.
    /// </remarks>
    private static readonly Lazy<Dictionary<uint, string>> MaterialPaletteByHex =
        new(BuildPaletteIndex);

    /// <summary>
    /// Nested palette types are scanned before the top-level fields, so when two constants share a
    /// hex value the palette path keeps the entry.
    /// </summary>
    private static Dictionary<uint, string> BuildPaletteIndex()
    {
        var index = new Dictionary<uint, string>();

        // Nested classes inside Colors represent named primary palettes
        // (Red, Blue, Grey, ...) each carrying shade constants like _500.
        foreach (var nested in typeof(Colors)
            .GetNestedTypes(BindingFlags.Public | BindingFlags.Static))
        {
            foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Only Color-typed fields are indexed, so other static members on the palettes are
                // skipped.
                if (field.FieldType != typeof(Color))
                {
                    continue;
                }

                // A null target is passed because the fields are static.
                var value = (Color)field.GetValue(null)!;
                // First registration wins — shorter, more conventional
                // palette names take precedence on hex collisions.
                index.TryAdd(value.Hex, $"Colors.{nested.Name}.{field.Name}");
            }
        }

        // Top-level Colors statics are fallbacks for shades that do not
        // live inside a named palette (Colors.White is the canonical
        // example). Same first-wins rule keeps palette constants on top.
        foreach (var field in typeof(Colors)
            .GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (field.FieldType != typeof(Color))
            {
                continue;
            }

            var value = (Color)field.GetValue(null)!;
            index.TryAdd(value.Hex, $"Colors.{field.Name}");
        }

        return index;
    }

    /// <summary>
    /// Colour lookup is by Hex value alone, so any Color whose hex matches a constant is written as
    /// that constant's path.
    /// </summary>
    private static string EmitColor(Color color)
    {
        // Named palette hits read like code the user might have hand-
        // written using <see cref="Colors"/>; arbitrary hexes fall back
        // to <see cref="Ellerel.Core.Color.FromHex"/> so the emitter
        // round-trips non-palette colours losslessly.
        if (MaterialPaletteByHex.Value.TryGetValue(color.Hex, out var name))
        {
            return name;
        }

        // Colours not in the index are rebuilt from their string form through FromHex.
        return "Color.FromHex(" + EmitString(color.ToString()) + ")";
    }

    /// <summary>
    /// Every result carries an f suffix so that it is a float literal; for example 12 becomes `12f`
    /// and 0.25 becomes `0.25f`.
    /// </summary>
    private static string EmitFloat(float value)
    {
        // Always emit a decimal literal so the generated source is unambiguously
        // a float and never parses as an integer expression.
        if (value == MathF.Floor(value))
        {
            // Whole values use the "0" custom format, which prints all digits with no decimal
            // point or exponent, so 1e20 becomes `100000000000000000000f`.
            return value.ToString("0", CultureInfo.InvariantCulture) + "f";
        }

        // Fractional values use default invariant formatting, which always uses a dot as the
        // decimal separator.
        return value.ToString(CultureInfo.InvariantCulture) + "f";
    }

    private static string EmitString(string value)
    {
        // The escaped text is wrapped in double quotes to form a regular C# string literal; for
        // example `a"b` becomes `"a\"b"`.
        return "\"" + Escape(value) + "\"";
    }

    private static string Escape(string value)
    {
        // Backslashes are doubled first, so that the backslashes added by the later replacements
        // are not doubled again; control characters other than these three pass through unchanged.
        return value
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\n", "\\n")
            .Replace("\r", "\\r")
            .Replace("\t", "\\t");
    }

    private static string EmitByteArray(byte[] data)
    {
        // An empty array becomes `Array.Empty<byte>()`; otherwise the bytes are written as decimal
        // values in a collection expression, so {1, 255} becomes `[1, 255]`.
        return data.Length == 0
            ? "Array.Empty<byte>()"
            : "[" + string.Join(", ", data) + "]";
    }

    /// <summary>
    /// Each call starts on a new line at the given depth; empty args give a bare call such as
    /// `.PageBreak()`.
    /// </summary>
    private static void AppendCall(StringBuilder sb, int depth, string method, string args)
    {
        sb.Append('\n').Append(string.Concat(Enumerable.Repeat(INDENT, depth)));
        sb.Append('.').Append(method).Append('(').Append(args).Append(')');
    }

    /// <summary>
    /// Writes `.Method(p =&gt; p`, lets the body append its calls at a deeper depth, and then
    /// closes with `)` on its own line at the opening call's indent.
    /// </summary>
    private static void AppendBlockCall(
        StringBuilder sb,
        int depth,
        string method,
        string paramName,
        Action<StringBuilder> body,
        string? trailingArg = null)
    {
        sb.Append('\n').Append(string.Concat(Enumerable.Repeat(INDENT, depth)));
        sb.Append('.').Append(method).Append('(').Append(paramName).Append(" => ").Append(paramName);
        body(sb);
        sb.Append('\n').Append(string.Concat(Enumerable.Repeat(INDENT, depth))).Append(')');
        if (trailingArg is not null)
        {
            // The last character is the parenthesis just written, so removing it reopens the
            // argument list and the trailing argument goes after the lambda, as in `), repeat:
            // ...)`.
            sb.Length--; // strip the closing ')'
            sb.Append(", ").Append(trailingArg).Append(')');
        }
    }

    /// <summary>
    /// Same as AppendBlockCall, but a positional argument such as a fixed width is placed before
    /// the lambda.
    /// </summary>
    private static void AppendBlockCallWithLeadingArg(
        StringBuilder sb,
        int depth,
        string method,
        string leadingArg,
        string paramName,
        Action<StringBuilder> body,
        string? trailingArg = null)
    {
        sb.Append('\n').Append(string.Concat(Enumerable.Repeat(INDENT, depth)));
        sb.Append('.').Append(method).Append('(').Append(leadingArg).Append(", ").Append(paramName).Append(" => ").Append(paramName);
        body(sb);
        sb.Append('\n').Append(string.Concat(Enumerable.Repeat(INDENT, depth))).Append(')');
        if (trailingArg is not null)
        {
            sb.Length--;
            sb.Append(", ").Append(trailingArg).Append(')');
        }
    }

    /// <summary>
    /// Writes two lambda arguments in one call; after the first body, a comma and a new line at the
    /// outer indent start the second lambda, which is labelled as a named argument when
    /// secondArgLabel is set (for example `children:`).
    /// </summary>
    private static void AppendTwoLambdaBlockCall(
        StringBuilder sb,
        int depth,
        string method,
        string firstParamName,
        Action<StringBuilder> firstBody,
        string? secondArgLabel,
        string secondParamName,
        Action<StringBuilder> secondBody,
        string? trailingArg = null)
    {
        var outerIndent = string.Concat(Enumerable.Repeat(INDENT, depth));
        sb.Append('\n').Append(outerIndent);
        sb.Append('.').Append(method).Append('(').Append(firstParamName).Append(" => ").Append(firstParamName);
        firstBody(sb);
        sb.Append(',').Append('\n').Append(outerIndent);
        if (secondArgLabel is not null)
        {
            sb.Append(secondArgLabel).Append(": ");
        }
        sb.Append(secondParamName).Append(" => ").Append(secondParamName);
        secondBody(sb);
        sb.Append('\n').Append(outerIndent).Append(')');
        if (trailingArg is not null)
        {
            // As in the other block helpers, the trailing argument replaces the final parenthesis
            // and then closes the call again.
            sb.Length--;
            sb.Append(", ").Append(trailingArg).Append(')');
        }
    }
}
