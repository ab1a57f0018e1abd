using Ellerel.Core;
namespace Ellerel.Core { public static class DocumentRenderer { public static byte[] Render(Document d, OutputFormat f) => throw new NotSupportedException(); } }
namespace Ellerel.Companion.Shared { public sealed class Geo { public List<Ellerel.CompanionProtocol.HitboxDto> Hitboxes { get; } = []; } public static class CompanionGeometry { public static Geo Compute(Document d, Dictionary<IElement,int> ids) => new(); } }
namespace Ellerel.Companion { public static class PdfRasterizer { public static IReadOnlyList<Avalonia.Media.Imaging.Bitmap> RasterizePages(byte[] pdf, double scale) => []; } }
