// Stand-in for Ellerel's Companion tools (Ellerel.CompanionProtocol, Ellerel.Companion.Shared, Ellerel.Companion),
// which are this product's own and can't be had here.
using Ellerel.Core;

namespace Ellerel.CompanionProtocol
{
    /// <summary>An element's drawn box on one page, in points from the page's top-left corner.</summary>
    public sealed record HitboxDto(int ElementId, int PageIndex, float X, float Y, float Width, float Height);
}

namespace Ellerel.Companion.Shared
{
    public static class ElementTreeBuilder
    {
        /// <summary>Numbers every element of the document, depth first, from 0.</summary>
        public static (IReadOnlyList<IElement> Elements, Dictionary<IElement, int> Ids) Build(Document document)
        {
            var elements = new List<IElement>();
            var ids = new Dictionary<IElement, int>(ReferenceEqualityComparer.Instance);

            void Visit(IElement? element)
            {
                if (element is null)
                {
                    return;
                }
                ids[element] = elements.Count;
                elements.Add(element);
                foreach (var child in Children(element))
                {
                    Visit(child);
                }
            }

            Visit(document.PageHeader);
            foreach (var block in document.Elements)
            {
                Visit(block);
            }
            Visit(document.PageFooter);
            return (elements, ids);
        }

        private static IEnumerable<IElement?> Children(IElement element) => element switch
        {
            Paragraph paragraph => paragraph.Children,
            Table table => table.Rows,
            TableRow row => row.Cells,
            TableCell cell => [cell.Content, cell.NestedTable],
            DocList list => list.Items,
            ListItem item => [item.Content, item.Children],
            DocRow row => row.Items,
            DocRowItem item => [item.Content],
            _ => [],
        };
    }
}

namespace Ellerel.Companion.Shared
{
    using Ellerel.CompanionProtocol;

    public sealed record PageGeometry(IReadOnlyList<HitboxDto> Hitboxes);

    public static class CompanionGeometry
    {
        /// <summary>One box per numbered element per page it is drawn on, from the layout the renderer draws.</summary>
        public static PageGeometry Compute(Document document, IReadOnlyDictionary<IElement, int> ids) =>
            new([.. Layout.Of(document).Pages.SelectMany((page, index) => page.Boxes
                .Where(box => ids.ContainsKey(box.Element))
                .Select(box => new HitboxDto(ids[box.Element], index, box.X, box.Y, box.Width, box.Height)))]);
    }
}

namespace Ellerel.Companion
{
    using Avalonia.Media.Imaging;
    using PDFtoImage;
    using SkiaSharp;

    public static class PdfRasterizer
    {
        /// <summary>One bitmap per page at 72 × <paramref name="scale"/> dpi, rendered by PDFium through PDFtoImage.</summary>
        public static IReadOnlyList<Bitmap> RasterizePages(byte[] pdf, double scale) =>
            [.. Conversion.ToImages(pdf, options: new RenderOptions(Dpi: (int)Math.Round(72 * scale), WithAnnotations: true)).Select(ToBitmap)];

        private static Bitmap ToBitmap(SKBitmap page)
        {
            using (page)
            using (var png = page.Encode(SKEncodedImageFormat.Png, 100))
            {
                return new Bitmap(png.AsStream());
            }
        }
    }
}
