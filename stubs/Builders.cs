// Stand-in for Ellerel.Core's fluent builders: each call adds what it is told to the document, in call order.
namespace Ellerel.Core;

public sealed class DocumentBuilder
{
    private readonly Document _document;

    internal DocumentBuilder(Document document) => _document = document;

    public DocumentBuilder Metadata(DocumentMetadata metadata) => Set(() => _document.Metadata = metadata);
    public DocumentBuilder PageSize(PageSize size) => Set(() => _document.PageSize = size);
    public DocumentBuilder Margin(float margin) => Set(() => _document.Margin = margin);
    public DocumentBuilder MinRowHeight(float height) => Set(() => _document.MinRowHeight = height);
    public DocumentBuilder DefaultTextStyle(TextStyle style) => Set(() => _document.DefaultTextStyle = style);

    public DocumentBuilder Watermark(Action<WatermarkBuilder> build)
    {
        var builder = new WatermarkBuilder();
        build(builder);
        return Set(() => _document.Watermark = builder.Value);
    }

    public DocumentBuilder PageBackground(Action<PageBackgroundBuilder> build)
    {
        var builder = new PageBackgroundBuilder();
        build(builder);
        return Set(() => _document.PageBackground = builder.Value);
    }

    public DocumentBuilder Header(Action<HeaderFooterBuilder> build) => Set(() => _document.PageHeader = Band(build));
    public DocumentBuilder Footer(Action<HeaderFooterBuilder> build) => Set(() => _document.PageFooter = Band(build));

    public DocumentBuilder Paragraph(Action<ParagraphBuilder> build) => Add(ParagraphBuilder.Build(new Paragraph(), build));

    public DocumentBuilder Table(Action<TableBuilder> build) => Add(TableBuilder.Build(build));

    public DocumentBuilder List(Action<ListBuilder> build) => Add(ListBuilder.Build(build));

    public DocumentBuilder Image(byte[] data, ImageFit fit = ImageFit.WIDTH, float? width = null, float? height = null, TextAlignment? alignment = null) =>
        Add(new DocImage(data, fit, width, height, alignment));

    public DocumentBuilder Row(Action<DocRowBuilder> build)
    {
        var row = new DocRow();
        build(new DocRowBuilder(row));
        return Add(row);
    }

    public DocumentBuilder Line(float thickness, Color? color = null, float? width = null, TextAlignment? alignment = null, LineStyle style = LineStyle.SOLID) =>
        Add(new DocLine(thickness, color, width, alignment, style));

    public DocumentBuilder PageBreak() => Add(new PageBreak());

    public DocumentBuilder KeepTogether() => Set(() => _document.Blocks[^1].KeepTogether = true);
    public DocumentBuilder KeepWithNext() => Set(() => _document.Blocks[^1].KeepWithNext = true);

    private static Paragraph Band(Action<HeaderFooterBuilder> build)
    {
        var paragraph = new Paragraph();
        build(new HeaderFooterBuilder(paragraph));
        return paragraph;
    }

    private DocumentBuilder Add(Block block) => Set(() => _document.Blocks.Add(block));

    private DocumentBuilder Set(Action set)
    {
        set();
        return this;
    }
}

public sealed class WatermarkBuilder
{
    internal Watermark Value { get; private set; } = new(null, null, Colors.Grey.Medium, 45f, null, null, 0.15f);

    public WatermarkBuilder Text(string text) => Set(Value with { Text = text, Image = null });
    public WatermarkBuilder Color(Color color) => Set(Value with { Color = color });
    public WatermarkBuilder Rotation(float degrees) => Set(Value with { Rotation = degrees });
    public WatermarkBuilder FontSize(float size) => Set(Value with { FontSize = size });
    public WatermarkBuilder FontFamily(string family) => Set(Value with { FontFamily = family });
    public WatermarkBuilder Image(byte[] data) => Set(Value with { Image = data, Text = null });
    public WatermarkBuilder Opacity(float opacity) => Set(Value with { Opacity = opacity });

    private WatermarkBuilder Set(Watermark value)
    {
        Value = value;
        return this;
    }
}

public sealed class PageBackgroundBuilder
{
    internal PageBackground Value { get; private set; } = new(null, null, null, PageBackgroundFit.COVER);

    public PageBackgroundBuilder Color(Color color) => Set(new PageBackground(color, null, null, PageBackgroundFit.COVER));
    public PageBackgroundBuilder LinearGradient(float angle, Color from, Color to) => Set(new PageBackground(null, (angle, from, to), null, PageBackgroundFit.COVER));
    public PageBackgroundBuilder Image(byte[] data, PageBackgroundFit fit = PageBackgroundFit.COVER) => Set(new PageBackground(null, null, data, fit));

    private PageBackgroundBuilder Set(PageBackground value)
    {
        Value = value;
        return this;
    }
}

public sealed class ParagraphBuilder
{
    private readonly Paragraph _paragraph;

    internal ParagraphBuilder(Paragraph paragraph) => _paragraph = paragraph;

    internal static Paragraph Build(Paragraph paragraph, Action<ParagraphBuilder>? build)
    {
        build?.Invoke(new ParagraphBuilder(paragraph));
        return paragraph;
    }

    public ParagraphBuilder Style(ParagraphStyle style)
    {
        _paragraph.Style = style;
        return this;
    }

    public ParagraphBuilder Text(string text, TextStyle? style = null) => Run(text, null, style, false);
    public ParagraphBuilder Span(string text, TextStyle? style = null) => Run(text, null, style, true);
    public ParagraphBuilder Link(string text, string url, TextStyle? style = null) => Run(text, url, style, false);
    public ParagraphBuilder SpanLink(string text, string url, TextStyle? style = null) => Run(text, url, style, true);

    private ParagraphBuilder Run(string text, string? url, TextStyle? style, bool inline)
    {
        _paragraph.Runs.Add(new TextRun(text, url, style, inline));
        return this;
    }
}

public sealed class HeaderFooterBuilder
{
    private readonly ParagraphBuilder _runs;

    internal HeaderFooterBuilder(Paragraph paragraph) => _runs = new ParagraphBuilder(paragraph);

    public HeaderFooterBuilder Text(string text, TextStyle? style = null) => Done(_runs.Text(text, style));
    public HeaderFooterBuilder Span(string text, TextStyle? style = null) => Done(_runs.Span(text, style));
    public HeaderFooterBuilder Link(string text, string url, TextStyle? style = null) => Done(_runs.Link(text, url, style));
    public HeaderFooterBuilder SpanLink(string text, string url, TextStyle? style = null) => Done(_runs.SpanLink(text, url, style));

    private HeaderFooterBuilder Done(ParagraphBuilder _) => this;
}

public sealed class TableBuilder
{
    private readonly Table _table;

    private TableBuilder(Table table) => _table = table;

    internal static Table Build(Action<TableBuilder> build)
    {
        var table = new Table();
        build(new TableBuilder(table));
        return table;
    }

    public TableBuilder Columns(Action<ColumnsBuilder> build)
    {
        build(new ColumnsBuilder(_table));
        return this;
    }

    public TableBuilder Header(Action<RowBuilder> build, TableRowRepeat repeat = TableRowRepeat.NONE) => AddRow(RowKind.HEADER, repeat, build);
    public TableBuilder Footer(Action<RowBuilder> build, TableRowRepeat repeat = TableRowRepeat.NONE) => AddRow(RowKind.FOOTER, repeat, build);
    public TableBuilder Row(Action<RowBuilder> build) => AddRow(RowKind.BODY, TableRowRepeat.NONE, build);

    private TableBuilder AddRow(RowKind kind, TableRowRepeat repeat, Action<RowBuilder> build)
    {
        var row = new TableRow(kind, repeat);
        build(new RowBuilder(row));
        _table.RowList.Add(row);
        return this;
    }
}

public sealed class ColumnsBuilder
{
    private readonly Table _table;

    internal ColumnsBuilder(Table table) => _table = table;

    public ColumnsBuilder FixedColumn(float width) => Add(ColumnKind.FIXED, width);
    public ColumnsBuilder RelativeColumn(float weight = 1) => Add(ColumnKind.RELATIVE, weight);

    private ColumnsBuilder Add(ColumnKind kind, float value)
    {
        _table.ColumnList.Add((kind, value));
        return this;
    }
}

public sealed class RowBuilder
{
    private readonly TableRow _row;

    internal RowBuilder(TableRow row) => _row = row;

    public RowBuilder Cell(Action<ParagraphBuilder> paragraph, CellStyle? style = null, int columnSpan = 1, int rowSpan = 1, TextStyle? textStyle = null) =>
        Add(paragraph, null, style, columnSpan, rowSpan, textStyle);

    public RowBuilder Cell(Action<TableBuilder> table, CellStyle? style = null, int columnSpan = 1, int rowSpan = 1) =>
        Add(null, table, style, columnSpan, rowSpan, null);

    public RowBuilder Cell(Action<ParagraphBuilder> paragraph, Action<TableBuilder> table, CellStyle? style = null, int columnSpan = 1, int rowSpan = 1, TextStyle? textStyle = null) =>
        Add(paragraph, table, style, columnSpan, rowSpan, textStyle);

    private RowBuilder Add(Action<ParagraphBuilder>? paragraph, Action<TableBuilder>? table, CellStyle? style, int columnSpan, int rowSpan, TextStyle? textStyle)
    {
        var cell = new TableCell(style, columnSpan, rowSpan, textStyle);
        ParagraphBuilder.Build(cell.Content, paragraph);
        cell.NestedTable = table is null ? null : TableBuilder.Build(table);
        _row.CellList.Add(cell);
        return this;
    }
}

public sealed class ListBuilder
{
    private readonly DocList _list;

    private ListBuilder(DocList list) => _list = list;

    internal static DocList Build(Action<ListBuilder> build)
    {
        var list = new DocList();
        build(new ListBuilder(list));
        return list;
    }

    public ListBuilder Kind(ListKind kind) => Set(() => _list.Kind = kind);
    public ListBuilder Format(ListNumberFormat format) => Set(() => _list.Format = format);
    public ListBuilder Start(int start) => Set(() => _list.Start = start);
    public ListBuilder IndentWidth(float width) => Set(() => _list.IndentWidth = width);
    public ListBuilder Bullet(string bullet) => Set(() => _list.Bullet = bullet);

    public ListBuilder Item(Action<ParagraphBuilder> content, Action<ListBuilder>? children = null)
    {
        var item = new ListItem { Children = children is null ? null : Build(children) };
        ParagraphBuilder.Build(item.Content, content);
        return Set(() => _list.ItemList.Add(item));
    }

    private ListBuilder Set(Action set)
    {
        set();
        return this;
    }
}

public sealed class DocRowBuilder
{
    private readonly DocRow _row;

    internal DocRowBuilder(DocRow row) => _row = row;

    public DocRowBuilder FixedItem(float width, Action<ParagraphBuilder> content) => Add(DocRowItemSizing.FIXED, width, content);
    public DocRowBuilder RelativeItem(Action<ParagraphBuilder> content, float weight = 1) => Add(DocRowItemSizing.RELATIVE, weight, content);

    private DocRowBuilder Add(DocRowItemSizing sizing, float value, Action<ParagraphBuilder> content)
    {
        var item = new DocRowItem(sizing, value);
        ParagraphBuilder.Build(item.Content, content);
        _row.ItemList.Add(item);
        return this;
    }
}
