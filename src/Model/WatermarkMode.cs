/*
 * Enumerates three watermark choices: none, text or an image.
 */
namespace Ellerel.Designer.App.Model;

public enum WatermarkMode
{
    NONE,
    TEXT,
    IMAGE
}
