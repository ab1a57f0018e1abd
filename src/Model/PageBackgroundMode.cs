/*
 * Enumerates four page background choices: none, a solid color, a gradient or an image.
 */
namespace Ellerel.Designer.App.Model;

public enum PageBackgroundMode
{
    NONE,
    COLOR,
    GRADIENT,
    IMAGE
}
