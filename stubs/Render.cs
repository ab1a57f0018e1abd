// Stand-in for Ellerel's PDF renderer: writes the pages of the stand-in layout (Layout.cs) as a plain PDF 1.4
// file: the four Helvetica base fonts (WinAnsi, other characters "?", every advance 0.5 em as the layout
// measures), images as Flate-compressed RGB with an alpha mask, and the metadata in the Info dictionary.
using System.IO.Compression;
using System.Text;

namespace Ellerel.Core;

public static class DocumentRenderer
{
    public static byte[] Render(Document document, OutputFormat format) => Pdf.Write(document, Layout.Of(document));
}

internal static class Pdf
{
    private static readonly Encoding WinAnsi = CodePagesEncodingProvider.Instance.GetEncoding(
        1252, new EncoderReplacementFallback("?"), DecoderFallback.ReplacementFallback)!;

    private static readonly string[] Fonts = ["Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique"];

    /// <summary>A PDF string of the text in WinAnsi bytes, escaped to ASCII.</summary>
    public static string Text(string text)
    {
        var sb = new StringBuilder("(");
        foreach (var b in WinAnsi.GetBytes(text))
        {
            sb.Append(b is < 32 or > 126 ? $"\\{Convert.ToString(b, 8).PadLeft(3, '0')}" : b is (byte)'(' or (byte)')' or (byte)'\\' ? $"\\{(char)b}" : (char)b);
        }
        return sb.Append(')').ToString();
    }

    private static string Info(string text) =>
        "<FEFF" + Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(text)) + ">";

    public static byte[] Write(Document document, Layout layout)
    {
        var objects = new List<byte[]>();
        int Add(string dictionary, byte[]? stream = null)
        {
            objects.Add(stream is null
                ? Encoding.ASCII.GetBytes(dictionary)
                : [.. Encoding.ASCII.GetBytes($"{dictionary[..^2]} /Length {stream.Length} >>\nstream\n"), .. stream, .. "\nendstream"u8]);
            return objects.Count;
        }

        Add("<< /Type /Catalog /Pages 2 0 R >>");
        Add("");
        Add("");
        var widths = string.Join(" ", Enumerable.Repeat("500", 224));
        var fonts = Fonts.Select((name, i) =>
            $"/F{i + 1} {Add($"<< /Type /Font /Subtype /Type1 /BaseFont /{name} /Encoding /WinAnsiEncoding /FirstChar 32 /LastChar 255 /Widths [{widths}] >>")} 0 R");
        var fontList = string.Join(" ", fonts.ToList());
        var images = layout.Images.Select((image, i) =>
        {
            var mask = image.Alpha is { } alpha
                ? $" /SMask {Add($"<< /Type /XObject /Subtype /Image /Width {image.PixelWidth} /Height {image.PixelHeight} /ColorSpace /DeviceGray /BitsPerComponent 8 /Filter /FlateDecode >>", Deflate(alpha))} 0 R"
                : "";
            return $"/Im{i} {Add($"<< /Type /XObject /Subtype /Image /Width {image.PixelWidth} /Height {image.PixelHeight} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode{mask} >>", Deflate(image.Rgb))} 0 R";
        }).ToList();
        var states = layout.Opacities.Select((opacity, i) => Fragment.Invariant($"/GS{i} << /ca {opacity} /CA {opacity} >>"));
        var shading = layout.Gradient is { } g
            ? Fragment.Invariant($"/Shading << /Sh0 << /ShadingType 2 /ColorSpace /DeviceRGB /Coords [{g.X0} {g.Y0} {g.X1} {g.Y1}] /Function << /FunctionType 2 /Domain [0 1] /C0 [{Fragment.Rgb(g.From)}] /C1 [{Fragment.Rgb(g.To)}] /N 1 >> /Extend [true true] >> >>")
            : "";
        objects[2] = Encoding.ASCII.GetBytes(
            $"<< /Font << {fontList} >> /XObject << {string.Join(" ", images)} >> /ExtGState << {string.Join(" ", states)} >> {shading} >>");

        var (width, height) = (layout.Size.Width, layout.Size.Height);
        var kids = layout.Pages.Select(page =>
        {
            var content = Encoding.ASCII.GetBytes(Fragment.Invariant($"1 0 0 -1 0 {height} cm\n") + layout.Underlay + page.Ops);
            var contents = Add("<< >>", content);
            return $"{Add(Fragment.Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width} {height}] /Resources 3 0 R /Contents {contents} 0 R >>"))} 0 R";
        }).ToList();
        objects[1] = Encoding.ASCII.GetBytes($"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>");

        var metadata = document.Metadata;
        var info = Add("<< " + string.Concat(
            new[] { ("Title", metadata?.Title), ("Author", metadata?.Author), ("Subject", metadata?.Subject), ("Producer", "Ellerel (stand-in)") }
                .Where(p => p.Item2 is not null)
                .Select(p => $"/{p.Item1} {Info(p.Item2!)} ")) + ">>");

        using var output = new MemoryStream();
        output.Write("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n"u8);
        var offsets = new List<long>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(output.Position);
            output.Write(Encoding.ASCII.GetBytes($"{i + 1} 0 obj\n"));
            output.Write(objects[i]);
            output.Write("\nendobj\n"u8);
        }
        var xref = output.Position;
        var table = new StringBuilder($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            table.Append($"{offset:D10} 00000 n \n");
        }
        table.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Info {info} 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        output.Write(Encoding.ASCII.GetBytes(table.ToString()));
        return output.ToArray();
    }

    private static byte[] Deflate(byte[] data)
    {
        using var output = new MemoryStream();
        using (var zlib = new ZLibStream(output, CompressionLevel.Fastest))
        {
            zlib.Write(data);
        }
        return output.ToArray();
    }
}
