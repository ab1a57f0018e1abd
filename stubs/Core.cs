// Stand-in for Ellerel.Core (the Ellerel document library is this product's own and can't be had here):
// the value types, styles, enums and element tree that the designer builds, with only the members it calls.
namespace Ellerel.Core;

public readonly record struct Color(uint Hex)
{
    public static Color FromHex(string hex) =>
        new(Convert.ToUInt32(hex.TrimStart('#'), 16) & 0xFFFFFF);

    public override string ToString() => $"#{Hex:X6}";
}

public static class Colors
{
    public static readonly Color White = new(0xFFFFFF);

    public static class Grey
    {
        public static readonly Color Medium = new(0x9E9E9E);
        public static readonly Color Lighten2 = new(0xE0E0E0);
    }
}

/// <summary>A page size in points.</summary>
public sealed record PageSize(float Width, float Height)
{
    public static readonly PageSize A3 = new(842, 1191);
    public static readonly PageSize A4 = new(595, 842);
    public static readonly PageSize A5 = new(420, 595);
    public static readonly PageSize Letter = new(612, 792);
    public static readonly PageSize Legal = new(612, 1008);

    public PageSize Landscape() => new(Height, Width);
}

public sealed record DocumentMetadata(string? Title = null, string? Author = null, string? Subject = null);

public sealed record TextStyle(
    float? FontSize = null,
    FontWeight? FontWeight = null,
    bool? Italic = null,
    bool? Underline = null,
    Color? Color = null,
    TextAlignment? Alignment = null,
    string? FontFamily = null,
    bool? Strikethrough = null,
    TextScript? Script = null,
    float? LetterSpacing = null);

public sealed record ParagraphStyle(
    float? SpacingBefore = null,
    float? SpacingAfter = null,
    float? LineSpacing = null,
    float? IndentLeft = null,
    float? IndentRight = null,
    float? IndentFirstLine = null,
    Color? BackgroundColor = null,
    TextDirection? Direction = null);

public sealed record CellStyle(
    Thickness? Padding = null,
    CellBorder? Border = null,
    Color? BackgroundColor = null,
    TextAlignment? HorizontalAlignment = null,
    VerticalAlignment? VerticalAlignment = null);

public readonly record struct Thickness(float Left, float Top, float Right, float Bottom)
{
    public static Thickness Zero => default;
}

public sealed record CellBorder
{
    public CellBorder(float width, Color? color = null, LineStyle style = LineStyle.SOLID)
        : this(width, width, width, width, color, style)
    {
    }

    public CellBorder(float left, float top, float right, float bottom, Color? color = null, LineStyle style = LineStyle.SOLID)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
        Color = color;
        Style = style;
    }

    public float Left { get; init; }
    public float Top { get; init; }
    public float Right { get; init; }
    public float Bottom { get; init; }
    public Color? Color { get; init; }
    public LineStyle Style { get; init; }
    public bool IsUniform => Left == Top && Top == Right && Right == Bottom;
}

public enum FontWeight { NORMAL, BOLD }
public enum TextScript { NORMAL, SUPERSCRIPT, SUBSCRIPT }
public enum TextAlignment { LEFT, CENTER, RIGHT, JUSTIFY }
public enum VerticalAlignment { TOP, MIDDLE, BOTTOM }
public enum LineStyle { SOLID, DASHED, DOTTED }
public enum ImageFit { WIDTH, ORIGINAL }
public enum PageBackgroundFit { COVER, CONTAIN, STRETCH }
public enum ListKind { UNORDERED, ORDERED }
public enum ListNumberFormat { DECIMAL, LOWER_ALPHA, UPPER_ALPHA }
public enum RowKind { BODY, HEADER, FOOTER }
public enum TableRowRepeat { NONE, EVERY_PAGE }
public enum DocRowItemSizing { RELATIVE, FIXED }
public enum ColumnKind { RELATIVE, FIXED }
public enum TextDirection { LTR, RTL }
public enum OutputFormat { PDF }

/// <summary>Any node of a built document.</summary>
public interface IElement
{
}

/// <summary>A top-level block; the pagination flags are set by KeepTogether/KeepWithNext.</summary>
public abstract class Block : IElement
{
    public bool KeepTogether { get; internal set; }
    public bool KeepWithNext { get; internal set; }
}

/// <summary>One run of a paragraph: Text/Span, or Link/SpanLink when <see cref="Url"/> is set.</summary>
public sealed class TextRun(string text, string? url, TextStyle? style, bool inline) : IElement
{
    public string Text { get; } = text;
    public string? Url { get; } = url;
    public TextStyle? Style { get; } = style;
    public bool Inline { get; } = inline;
}

public sealed class Paragraph : Block
{
    internal readonly List<IElement> Runs = [];
    public ParagraphStyle? Style { get; internal set; }
    public IReadOnlyList<IElement> Children => Runs;
}

public sealed class Table : Block
{
    internal readonly List<(ColumnKind Kind, float Value)> ColumnList = [];
    internal readonly List<TableRow> RowList = [];
    public IReadOnlyList<(ColumnKind Kind, float Value)> Columns => ColumnList;
    public IReadOnlyList<TableRow> Rows => RowList;
}

public sealed class TableRow(RowKind kind, TableRowRepeat repeat) : IElement
{
    internal readonly List<TableCell> CellList = [];
    public RowKind Kind { get; } = kind;
    public TableRowRepeat Repeat { get; } = repeat;
    public IReadOnlyList<TableCell> Cells => CellList;
}

public sealed class TableCell(CellStyle? style, int columnSpan, int rowSpan, TextStyle? textStyle) : IElement
{
    public Paragraph Content { get; } = new();
    public Table? NestedTable { get; internal set; }
    public CellStyle? Style { get; } = style;
    public int ColumnSpan { get; } = columnSpan;
    public int RowSpan { get; } = rowSpan;
    public TextStyle? TextStyle { get; } = textStyle;
}

public sealed class DocList : Block
{
    internal readonly List<ListItem> ItemList = [];
    public ListKind Kind { get; internal set; }
    public ListNumberFormat? Format { get; internal set; }
    public int? Start { get; internal set; }
    public float? IndentWidth { get; internal set; }
    public string? Bullet { get; internal set; }
    public IReadOnlyList<ListItem> Items => ItemList;
}

public sealed class ListItem : IElement
{
    public Paragraph Content { get; } = new();
    public DocList? Children { get; internal set; }
}

public sealed class DocRow : Block
{
    internal readonly List<DocRowItem> ItemList = [];
    public IReadOnlyList<DocRowItem> Items => ItemList;
}

public sealed class DocRowItem(DocRowItemSizing sizing, float value) : IElement
{
    public DocRowItemSizing Sizing { get; } = sizing;
    public float Value { get; } = value;
    public Paragraph Content { get; } = new();
}

public sealed class DocImage(byte[] data, ImageFit fit, float? width, float? height, TextAlignment? alignment) : Block
{
    public byte[] Data { get; } = data;
    public ImageFit Fit { get; } = fit;
    public float? Width { get; } = width;
    public float? Height { get; } = height;
    public TextAlignment? Alignment { get; } = alignment;
}

public sealed class DocLine(float thickness, Color? color, float? width, TextAlignment? alignment, LineStyle style) : Block
{
    public float Thickness { get; } = thickness;
    public Color? Color { get; } = color;
    public float? Width { get; } = width;
    public TextAlignment? Alignment { get; } = alignment;
    public LineStyle Style { get; } = style;
}

public sealed class PageBreak : Block
{
}

public sealed record Watermark(
    string? Text, byte[]? Image, Color Color, float Rotation, float? FontSize, string? FontFamily, float Opacity);

public sealed record PageBackground(
    Color? Color, (float Angle, Color From, Color To)? Gradient, byte[]? Image, PageBackgroundFit Fit);

public sealed class Document
{
    internal readonly List<Block> Blocks = [];

    public IReadOnlyList<IElement> Elements => Blocks;
    public Paragraph? PageHeader { get; internal set; }
    public Paragraph? PageFooter { get; internal set; }
    public DocumentMetadata? Metadata { get; internal set; }
    public PageSize? PageSize { get; internal set; }
    public float? Margin { get; internal set; }
    public float? MinRowHeight { get; internal set; }
    public TextStyle? DefaultTextStyle { get; internal set; }
    public Watermark? Watermark { get; internal set; }
    public PageBackground? PageBackground { get; internal set; }
    public bool GenerateBookmarks { get; private init; }

    public static Document Create(Action<DocumentBuilder> build, bool generateBookmarks = true)
    {
        var document = new Document { GenerateBookmarks = generateBookmarks };
        build(new DocumentBuilder(document));
        return document;
    }
}
