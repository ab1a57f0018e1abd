// Stand-in for Ellerel's layout engine: one plain layout of a Document into pages, read both by the PDF
// writer (DocumentRenderer) and by the Companion hitboxes (CompanionGeometry), so a click lands on what is
// drawn there. Points, top-left origin. Blocks are never split: one that doesn't fit moves to the next page.
// Text is Helvetica (the PDF base fonts) at 0.5 × size per character, 1.2 × size per line.
// Carried but not drawn: TextStyle.FontFamily, Watermark.FontFamily, ParagraphStyle.Direction,
// TableCell.RowSpan, TableRow.Repeat (header/footer rows are drawn where they stand, once).
using System.Globalization;
using System.Text;
using SkiaSharp;

namespace Ellerel.Core;

/// <summary>An element's box, relative to the fragment (or, once placed, the page) it is in.</summary>
internal readonly record struct Hitbox(IElement Element, float X, float Y, float Width, float Height);

/// <summary>Laid-out content: PDF operators in its own top-left coordinates, its hitboxes, and its height.</summary>
internal sealed class Fragment
{
    public readonly StringBuilder Ops = new();
    public readonly List<Hitbox> Boxes = [];
    public float Height;

    public void Place(Fragment child, float dx, float dy)
    {
        Ops.Append(Invariant($"q 1 0 0 1 {dx} {dy} cm\n")).Append(child.Ops).Append("Q\n");
        Boxes.AddRange(child.Boxes.Select(b => b with { X = b.X + dx, Y = b.Y + dy }));
    }

    public void Fill(Color color, float x, float y, float w, float h) =>
        Ops.Append(Invariant($"{Rgb(color)} rg {x} {y} {w} {h} re f\n"));

    public void Stroke(Color color, float width, LineStyle style, float x1, float y1, float x2, float y2) =>
        Ops.Append(Invariant($"{Rgb(color)} RG {width} w {Dash(style, width)} d {x1} {y1} m {x2} {y2} l S\n"));

    public static string Rgb(Color c) => Invariant($"{(c.Hex >> 16 & 255) / 255f} {(c.Hex >> 8 & 255) / 255f} {(c.Hex & 255) / 255f}");

    private static string Dash(LineStyle style, float width) => style switch
    {
        LineStyle.DASHED => Invariant($"[{3 * width + 2} {2 * width + 1}] 0"),
        LineStyle.DOTTED => Invariant($"[{width} {width + 1}] 0"),
        _ => "[] 0",
    };

    public static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
}

/// <summary>A decoded raster image: RGB samples, and an alpha mask when any pixel is not opaque.</summary>
internal sealed record RasterImage(int PixelWidth, int PixelHeight, byte[] Rgb, byte[]? Alpha)
{
    public static RasterImage Decode(byte[] data)
    {
        using var bitmap = SKBitmap.Decode(data)
            ?? throw new InvalidOperationException("the image data is not a PNG or JPEG image");
        var rgb = new byte[bitmap.Width * bitmap.Height * 3];
        var alpha = new byte[bitmap.Width * bitmap.Height];
        var i = 0;
        foreach (var pixel in bitmap.Pixels)
        {
            (rgb[3 * i], rgb[3 * i + 1], rgb[3 * i + 2], alpha[i++]) = (pixel.Red, pixel.Green, pixel.Blue, pixel.Alpha);
        }
        return new RasterImage(bitmap.Width, bitmap.Height, rgb, alpha.All(a => a == 255) ? null : alpha);
    }
}

internal sealed class Layout
{
    private const float BlockGap = 4;

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Document, Layout> Cache = new();

    private readonly Document _document;
    private readonly TextStyle _defaultStyle;

    public readonly List<Fragment> Pages = [];
    public readonly List<RasterImage> Images = [];
    public readonly List<float> Opacities = [];
    public PageSize Size { get; }
    public (float X0, float Y0, float X1, float Y1, Color From, Color To)? Gradient { get; private set; }

    /// <summary>The page background and watermark, drawn under the content of every page.</summary>
    public string Underlay { get; }

    public static Layout Of(Document document) => Cache.GetValue(document, d => new Layout(d));

    private Layout(Document document)
    {
        _document = document;
        _defaultStyle = document.DefaultTextStyle ?? new TextStyle();
        Size = document.PageSize ?? PageSize.A4;
        var margin = document.Margin ?? 0;
        var (left, top, width, bottom) = (margin, margin, Size.Width - 2 * margin, Size.Height - margin);

        var header = document.PageHeader is { } h ? LayParagraph(h, width, null) : null;
        var footer = document.PageFooter is { } f ? LayParagraph(f, width, null) : null;
        var bodyTop = top + (header is null ? 0 : header.Height + BlockGap);
        var bodyBottom = bottom - (footer is null ? 0 : footer.Height + BlockGap);

        var blocks = document.Elements.Cast<Block>().ToList();
        var fragments = blocks.Select(b => b is PageBreak ? null : LayBlock(b, width)).ToList();
        var y = bodyTop;
        var pageEmpty = true;
        NewPage();
        for (var i = 0; i < blocks.Count; i++)
        {
            if (fragments[i] is not { } fragment)
            {
                NewPage();
                continue;
            }
            var needed = fragment.Height;
            if (blocks[i].KeepWithNext && i + 1 < blocks.Count && fragments[i + 1] is { } next)
            {
                needed += BlockGap + next.Height;
            }
            if (!pageEmpty && y + needed > bodyBottom)
            {
                NewPage();
            }
            Pages[^1].Place(fragment, left, y);
            y += fragment.Height + BlockGap;
            pageEmpty = false;
        }

        foreach (var page in Pages)
        {
            if (header is not null)
            {
                page.Place(header, left, top);
            }
            if (footer is not null)
            {
                page.Place(footer, left, bottom - footer.Height);
            }
        }

        Underlay = LayUnderlay();

        void NewPage()
        {
            Pages.Add(new Fragment());
            (y, pageEmpty) = (bodyTop, true);
        }
    }

    private string LayUnderlay()
    {
        var f = new Fragment();
        var (w, h) = (Size.Width, Size.Height);
        if (_document.PageBackground is { } background)
        {
            if (background.Color is { } color)
            {
                f.Fill(color, 0, 0, w, h);
            }
            else if (background.Gradient is { } g)
            {
                var (dx, dy) = (MathF.Cos(g.Angle * MathF.PI / 180), -MathF.Sin(g.Angle * MathF.PI / 180));
                var half = (MathF.Abs(w * dx) + MathF.Abs(h * dy)) / 2;
                Gradient = (w / 2 - dx * half, h / 2 - dy * half, w / 2 + dx * half, h / 2 + dy * half, g.From, g.To);
                f.Ops.Append("q 0 0 ").Append(Fragment.Invariant($"{w} {h}")).Append(" re W n /Sh0 sh Q\n");
            }
            else if (background.Image is { } data)
            {
                var image = AddImage(data);
                var (iw, ih) = (image.PixelWidth, (float)image.PixelHeight);
                var scale = background.Fit switch
                {
                    PageBackgroundFit.COVER => MathF.Max(w / iw, h / ih),
                    PageBackgroundFit.CONTAIN => MathF.Min(w / iw, h / ih),
                    _ => 0,
                };
                var (sw, sh) = scale == 0 ? (w, h) : (iw * scale, ih * scale);
                f.Ops.Append(Fragment.Invariant($"q 0 0 {w} {h} re W n "));
                DrawImage(f, Images.Count - 1, (w - sw) / 2, (h - sh) / 2, sw, sh);
                f.Ops.Append("Q\n");
            }
        }

        if (_document.Watermark is { } watermark)
        {
            f.Ops.Append($"q /GS{Opacities.Count} gs\n");
            Opacities.Add(watermark.Opacity);
            if (watermark.Text is { } text)
            {
                var diagonal = MathF.Sqrt(w * w + h * h);
                var size = watermark.FontSize ?? 0.8f * diagonal / (0.5f * Math.Max(1, text.Length));
                var textWidth = text.Length * 0.5f * size;
                var (cos, sin) = (MathF.Cos(watermark.Rotation * MathF.PI / 180), MathF.Sin(watermark.Rotation * MathF.PI / 180));
                var x = w / 2 - textWidth / 2 * cos + 0.35f * size * sin;
                var y = h / 2 + textWidth / 2 * sin + 0.35f * size * cos;
                f.Ops.Append(Fragment.Invariant($"BT /F1 {size} Tf {Fragment.Rgb(watermark.Color)} rg {cos} {-sin} {-sin} {-cos} {x} {y} Tm {Pdf.Text(text)} Tj ET\n"));
            }
            else if (watermark.Image is { } data)
            {
                var image = AddImage(data);
                var scale = MathF.Min(1, MathF.Min(w * 0.8f / image.PixelWidth, h * 0.8f / image.PixelHeight));
                var (iw, ih) = (image.PixelWidth * scale, image.PixelHeight * scale);
                DrawImage(f, Images.Count - 1, (w - iw) / 2, (h - ih) / 2, iw, ih);
            }
            f.Ops.Append("Q\n");
        }
        return f.Ops.ToString();
    }

    private RasterImage AddImage(byte[] data)
    {
        var image = RasterImage.Decode(data);
        Images.Add(image);
        return image;
    }

    private static void DrawImage(Fragment f, int index, float x, float y, float w, float h) =>
        f.Ops.Append(Fragment.Invariant($"q {w} 0 0 {-h} {x} {y + h} cm /Im{index} Do Q\n"));

    private Fragment LayBlock(Block block, float width)
    {
        var fragment = block switch
        {
            Paragraph paragraph => LayParagraph(paragraph, width, null),
            Table table => LayTable(table, width),
            DocList list => LayList(list, width),
            DocRow row => LayRow(row, width),
            DocImage image => LayImage(image, width),
            DocLine line => LayLine(line, width),
            _ => throw new NotSupportedException(block.GetType().Name),
        };
        if (block is Table or DocList or DocRow)
        {
            fragment.Boxes.Add(new Hitbox(block, 0, 0, width, fragment.Height));
        }
        return fragment;
    }

    private static TextStyle Merge(TextStyle? top, TextStyle fallback) => top is null ? fallback : new TextStyle(
        top.FontSize ?? fallback.FontSize, top.FontWeight ?? fallback.FontWeight, top.Italic ?? fallback.Italic,
        top.Underline ?? fallback.Underline, top.Color ?? fallback.Color, top.Alignment ?? fallback.Alignment,
        top.FontFamily ?? fallback.FontFamily, top.Strikethrough ?? fallback.Strikethrough, top.Script ?? fallback.Script,
        top.LetterSpacing ?? fallback.LetterSpacing);

    private sealed record Piece(TextRun Run, TextStyle Style, string Text, float Size, float Advance)
    {
        public float X;
        public float Width => Text.Length * Advance;
    }

    /// <summary>Lays out a paragraph's runs at the width, with <paramref name="cellStyle"/> above the default text style.</summary>
    private Fragment LayParagraph(Paragraph paragraph, float width, TextStyle? cellStyle)
    {
        var f = new Fragment();
        var fallback = Merge(cellStyle, _defaultStyle);
        var ps = paragraph.Style ?? new ParagraphStyle();
        var (indentLeft, indentRight) = (ps.IndentLeft ?? 0, ps.IndentRight ?? 0);
        var lines = new List<List<Piece>> { new() };
        var lineWidth = 0f;

        float Available() => width - indentLeft - indentRight - (lines.Count == 1 ? ps.IndentFirstLine ?? 0 : 0);
        void Break() => (lines, lineWidth) = ([.. lines, new List<Piece>()], 0);
        void Add(Piece piece)
        {
            if (lines[^1].LastOrDefault() is { } last && ReferenceEquals(last.Run, piece.Run))
            {
                lines[^1][^1] = last with { Text = last.Text + piece.Text };
            }
            else
            {
                lines[^1].Add(piece);
            }
            lineWidth += piece.Width;
        }

        foreach (var run in paragraph.Children.Cast<TextRun>())
        {
            if (!run.Inline && lines[^1].Count > 0)
            {
                Break();
            }
            var style = Merge(run.Style, fallback);
            var size = (style.FontSize ?? 12) * (style.Script is TextScript.SUPERSCRIPT or TextScript.SUBSCRIPT ? 0.6f : 1);
            var advance = 0.5f * size + (style.LetterSpacing ?? 0);
            foreach (var token in Tokens(run.Text))
            {
                var isSpace = token[0] == ' ';
                if (isSpace && lines[^1].Count == 0)
                {
                    continue;
                }
                if (!isSpace && lineWidth > 0 && lineWidth + token.Length * advance > Available())
                {
                    Break();
                }
                var rest = token;
                while (!isSpace && rest.Length > 1 && rest.Length * advance > Available() - lineWidth)
                {
                    var fit = Math.Max(1, (int)((Available() - lineWidth) / advance));
                    Add(new Piece(run, style, rest[..fit], size, advance));
                    rest = rest[fit..];
                    Break();
                }
                Add(new Piece(run, style, rest, size, advance));
            }
        }

        var y = ps.SpacingBefore ?? 0;
        var spacing = ps.LineSpacing ?? 1;
        var body = new Fragment();
        var pieceBoxes = new List<Hitbox>();
        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            while (line.Count > 0 && line[^1].Text.TrimEnd() is var trimmed && trimmed != line[^1].Text)
            {
                if (trimmed.Length > 0)
                {
                    line[^1] = line[^1] with { Text = trimmed };
                    break;
                }
                line.RemoveAt(line.Count - 1);
            }
            var maxSize = line.Count == 0 ? (fallback.FontSize ?? 12) : line.Max(p => p.Style.FontSize ?? 12);
            var height = 1.2f * maxSize * spacing;
            var baseline = y + 0.1f * maxSize * spacing + 0.8f * maxSize;
            var used = line.Sum(p => p.Width);
            var start = indentLeft + (i == 0 ? ps.IndentFirstLine ?? 0 : 0);
            var room = width - indentRight - start - used;
            var alignment = line.FirstOrDefault()?.Style.Alignment ?? fallback.Alignment ?? TextAlignment.LEFT;
            var x = start + Aligned(alignment, room);
            var gaps = line.Sum(p => p.Text.Count(c => c == ' '));
            var wordSpacing = alignment == TextAlignment.JUSTIFY && i < lines.Count - 1 && gaps > 0 && room > 0 ? room / gaps : 0;
            foreach (var piece in line)
            {
                piece.X = x;
                var pieceWidth = piece.Width + wordSpacing * piece.Text.Count(c => c == ' ');
                DrawText(body, piece, baseline, wordSpacing);
                pieceBoxes.Add(new Hitbox(piece.Run, x, y, pieceWidth, height));
                x += pieceWidth;
            }
            y += height;
        }
        f.Height = y + (ps.SpacingAfter ?? 0);
        if (ps.BackgroundColor is { } background)
        {
            f.Fill(background, 0, 0, width, f.Height);
        }
        f.Place(body, 0, 0);
        // One box per run: the union of its pieces.
        foreach (var group in pieceBoxes.GroupBy(b => b.Element))
        {
            var (x0, y0) = (group.Min(b => b.X), group.Min(b => b.Y));
            f.Boxes.Add(new Hitbox(group.Key, x0, y0, group.Max(b => b.X + b.Width) - x0, group.Max(b => b.Y + b.Height) - y0));
        }
        f.Boxes.Add(new Hitbox(paragraph, 0, 0, width, f.Height));
        return f;
    }

    private static IEnumerable<string> Tokens(string text)
    {
        var start = 0;
        for (var i = 1; i <= text.Length; i++)
        {
            if (i == text.Length || (text[i] == ' ') != (text[i - 1] == ' '))
            {
                yield return text[start..i];
                start = i;
            }
        }
    }

    private static void DrawText(Fragment f, Piece piece, float baseline, float wordSpacing)
    {
        var s = piece.Style;
        var font = 1 + (s.FontWeight == FontWeight.BOLD ? 1 : 0) + (s.Italic == true ? 2 : 0);
        var color = s.Color ?? new Color(0);
        var rise = s.Script switch
        {
            TextScript.SUPERSCRIPT => -0.6f * piece.Size,
            TextScript.SUBSCRIPT => 0.25f * piece.Size,
            _ => 0,
        };
        var y = baseline + rise;
        f.Ops.Append(Fragment.Invariant(
            $"BT /F{font} {piece.Size} Tf {Fragment.Rgb(color)} rg {piece.Advance - 0.5f * piece.Size} Tc {wordSpacing} Tw 1 0 0 -1 {piece.X} {y} Tm {Pdf.Text(piece.Text)} Tj ET\n"));
        var width = piece.Width + wordSpacing * piece.Text.Count(c => c == ' ');
        if (s.Underline == true)
        {
            f.Stroke(color, 0.06f * piece.Size, LineStyle.SOLID, piece.X, y + 0.12f * piece.Size, piece.X + width, y + 0.12f * piece.Size);
        }
        if (s.Strikethrough == true)
        {
            f.Stroke(color, 0.06f * piece.Size, LineStyle.SOLID, piece.X, y - 0.3f * piece.Size, piece.X + width, y - 0.3f * piece.Size);
        }
    }

    private static float[] Share(IReadOnlyList<(bool Fixed, float Value)> parts, float width)
    {
        var rest = Math.Max(0, width - parts.Where(p => p.Fixed).Sum(p => p.Value));
        var weights = parts.Where(p => !p.Fixed).Sum(p => p.Value);
        return [.. parts.Select(p => p.Fixed ? p.Value : weights > 0 ? rest * p.Value / weights : 0)];
    }

    private Fragment LayTable(Table table, float width)
    {
        var f = new Fragment();
        var columns = table.Columns.Count > 0
            ? Share([.. table.Columns.Select(c => (c.Kind == ColumnKind.FIXED, c.Value))], width)
            : Share([.. Enumerable.Repeat((false, 1f), Math.Max(1, table.Rows.Max(r => (int?)r.Cells.Count) ?? 1))], width);
        foreach (var row in table.Rows)
        {
            var cells = new List<(TableCell Cell, float X, float Width, Thickness Padding, Fragment Content)>();
            var column = 0;
            foreach (var cell in row.Cells.TakeWhile(_ => column < columns.Length))
            {
                var span = Math.Clamp(cell.ColumnSpan, 1, columns.Length - column);
                var x = columns.Take(column).Sum();
                var cellWidth = columns.Skip(column).Take(span).Sum();
                column += span;
                var padding = cell.Style?.Padding ?? new Thickness(4, 4, 4, 4);
                var inner = cellWidth - padding.Left - padding.Right;
                var content = new Fragment();
                var textStyle = Merge(cell.TextStyle, new TextStyle(Alignment: cell.Style?.HorizontalAlignment));
                if (cell.Content.Children.Count > 0 || cell.NestedTable is null)
                {
                    var paragraph = LayParagraph(cell.Content, inner, textStyle);
                    content.Place(paragraph, 0, 0);
                    content.Height = paragraph.Height;
                }
                if (cell.NestedTable is { } nested)
                {
                    var nestedFragment = LayTable(nested, inner);
                    nestedFragment.Boxes.Add(new Hitbox(nested, 0, 0, inner, nestedFragment.Height));
                    content.Place(nestedFragment, 0, content.Height);
                    content.Height += nestedFragment.Height;
                }
                content.Height += padding.Top + padding.Bottom;
                cells.Add((cell, x, cellWidth, padding, content));
            }

            var rowHeight = Math.Max(_document.MinRowHeight ?? 24, cells.Count == 0 ? 0 : cells.Max(c => c.Content.Height));
            foreach (var (cell, x, cellWidth, padding, content) in cells)
            {
                if (cell.Style?.BackgroundColor is { } background)
                {
                    f.Fill(background, x, f.Height, cellWidth, rowHeight);
                }
                var offset = cell.Style?.VerticalAlignment switch
                {
                    VerticalAlignment.MIDDLE => (rowHeight - content.Height) / 2,
                    VerticalAlignment.BOTTOM => rowHeight - content.Height,
                    _ => 0,
                };
                f.Place(content, x + padding.Left, f.Height + padding.Top + offset);
                var border = cell.Style?.Border ?? new CellBorder(1);
                var color = border.Color ?? new Color(0);
                var (top, bottom, right) = (f.Height, f.Height + rowHeight, x + cellWidth);
                if (border.Top > 0) f.Stroke(color, border.Top, border.Style, x, top, right, top);
                if (border.Bottom > 0) f.Stroke(color, border.Bottom, border.Style, x, bottom, right, bottom);
                if (border.Left > 0) f.Stroke(color, border.Left, border.Style, x, top, x, bottom);
                if (border.Right > 0) f.Stroke(color, border.Right, border.Style, right, top, right, bottom);
                f.Boxes.Add(new Hitbox(cell, x, top, cellWidth, rowHeight));
            }
            f.Boxes.Add(new Hitbox(row, 0, f.Height, width, rowHeight));
            f.Height += rowHeight;
        }
        return f;
    }

    private Fragment LayList(DocList list, float width)
    {
        var f = new Fragment();
        var indent = list.IndentWidth ?? 24;
        var number = list.Start ?? 1;
        foreach (var item in list.Items)
        {
            var marker = list.Kind == ListKind.UNORDERED ? list.Bullet ?? "•" : Number(number++, list.Format) + ".";
            var top = f.Height;
            var content = LayParagraph(item.Content, width - indent, null);
            var markerStyle = Merge(item.Content.Children.Cast<TextRun>().FirstOrDefault()?.Style, _defaultStyle);
            var markerPiece = new Piece(new TextRun(marker, null, null, false), markerStyle with { Underline = null, Strikethrough = null },
                marker, markerStyle.FontSize ?? 12, 0.5f * (markerStyle.FontSize ?? 12)) { X = 0 };
            DrawText(f, markerPiece, top + (item.Content.Style?.SpacingBefore ?? 0) + 0.9f * markerPiece.Size, 0);
            f.Place(content, indent, top);
            f.Height += content.Height;
            if (item.Children is { } subList)
            {
                var sub = LayList(subList, width - indent);
                sub.Boxes.Add(new Hitbox(subList, 0, 0, width - indent, sub.Height));
                f.Place(sub, indent, f.Height);
                f.Height += sub.Height;
            }
            f.Boxes.Add(new Hitbox(item, 0, top, width, f.Height - top));
        }
        return f;
    }

    private static string Number(int n, ListNumberFormat? format)
    {
        if (format is null or ListNumberFormat.DECIMAL || n < 1)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }
        var letters = "";
        for (; n > 0; n = (n - 1) / 26)
        {
            letters = (char)('a' + (n - 1) % 26) + letters;
        }
        return format == ListNumberFormat.UPPER_ALPHA ? letters.ToUpperInvariant() : letters;
    }

    private Fragment LayRow(DocRow row, float width)
    {
        var f = new Fragment();
        var widths = Share([.. row.Items.Select(i => (i.Sizing == DocRowItemSizing.FIXED, i.Value))], width);
        var x = 0f;
        var placed = new List<(DocRowItem Item, float X, float Width)>();
        for (var i = 0; i < row.Items.Count; i++)
        {
            var content = LayParagraph(row.Items[i].Content, widths[i], null);
            f.Place(content, x, 0);
            f.Height = Math.Max(f.Height, content.Height);
            placed.Add((row.Items[i], x, widths[i]));
            x += widths[i];
        }
        f.Boxes.AddRange(placed.Select(p => new Hitbox(p.Item, p.X, 0, p.Width, f.Height)));
        return f;
    }

    private static float Aligned(TextAlignment? alignment, float room) => alignment switch
    {
        TextAlignment.CENTER => room / 2,
        TextAlignment.RIGHT => room,
        _ => 0,
    };

    private Fragment LayImage(DocImage block, float width)
    {
        var image = AddImage(block.Data);
        var (pw, ph) = ((float)image.PixelWidth, (float)image.PixelHeight);
        var (w, h) = (block.Width, block.Height) switch
        {
            ({ } bw, { } bh) => (Math.Min(bw, bh * pw / ph), Math.Min(bh, bw * ph / pw)),
            ({ } bw, null) => (bw, bw * ph / pw),
            (null, { } bh) => (bh * pw / ph, bh),
            _ when block.Fit == ImageFit.ORIGINAL && pw > width => (width, width * ph / pw),
            _ when block.Fit == ImageFit.ORIGINAL => (pw, ph),
            _ => (width, width * ph / pw),
        };
        var f = new Fragment { Height = h };
        var x = Aligned(block.Alignment, width - w);
        DrawImage(f, Images.Count - 1, x, 0, w, h);
        f.Boxes.Add(new Hitbox(block, x, 0, w, h));
        return f;
    }

    private static Fragment LayLine(DocLine line, float width)
    {
        var f = new Fragment { Height = line.Thickness };
        var w = line.Width ?? width;
        var x = Aligned(line.Alignment, width - w);
        f.Stroke(line.Color ?? new Color(0), line.Thickness, line.Style, x, line.Thickness / 2, x + w, line.Thickness / 2);
        f.Boxes.Add(new Hitbox(line, x, 0, w, line.Thickness));
        return f;
    }
}
