/*
 * Hold the watermark and page-background choices as observable objects, so that bound views see
 * each change through the generated properties. Each class has an IsEffective check that is true
 * only when the chosen mode has something to draw. WatermarkSettings also reports which of its
 * color, opacity and rotation differ from their initial values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;

namespace Ellerel.Designer.App.Model;

public sealed partial class WatermarkSettings : ObservableObject
{
    [ObservableProperty] private WatermarkMode mode;
    [ObservableProperty] private string text = "DRAFT";
    [ObservableProperty] private Color color = Colors.Grey.Medium;
    [ObservableProperty] private float opacity = 0.15f;
    [ObservableProperty] private float rotation = 45f;
    [ObservableProperty] private float? fontSize;
    [ObservableProperty] private string? fontFamily;
    [ObservableProperty] private byte[]? imageData;
    [ObservableProperty] private string? imageFileName;

    /// <summary>
    /// A text mark needs non-empty text, and an image mark needs at least one byte of image data;
    /// any other mode yields false.
    /// </summary>
    public bool IsEffective => Mode switch
    {
        WatermarkMode.TEXT  => Text.Length > 0,
        WatermarkMode.IMAGE => ImageData is { Length: > 0 },
        _ => false,
    };

    public bool HasCustomColor    => Color    != Colors.Grey.Medium;
    /// <summary>
    /// These compare against the same literals as the field initializers, so a changed default must
    /// be changed in both places; an exact float compare means a value set back to 0.15 counts as
    /// not custom.
    /// </summary>
    public bool HasCustomOpacity  => Opacity  != 0.15f;
    public bool HasCustomRotation => Rotation != 45f;
}

public sealed partial class PageBackgroundSettings : ObservableObject
{
    [ObservableProperty] private PageBackgroundMode mode;
    [ObservableProperty] private Color color = Colors.White;
    [ObservableProperty] private Color gradientFrom = Colors.White;
    [ObservableProperty] private Color gradientTo = Colors.Grey.Lighten2;
    [ObservableProperty] private float gradientAngle;
    [ObservableProperty] private byte[]? imageData;
    [ObservableProperty] private string? imageFileName;
    [ObservableProperty] private PageBackgroundFit imageFit;

    public bool IsEffective => Mode switch
    {
        PageBackgroundMode.COLOR    => true,
        PageBackgroundMode.GRADIENT => true,
        PageBackgroundMode.IMAGE    => ImageData is { Length: > 0 },
        _ => false,
    };
}
