/*
 * Supplies value converters for property bindings and a control that draws selection highlights.
 * The converters are reached through their static Instance fields. SelectionOverlay draws whatever
 * list of rectangles is bound to its Highlights property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ellerel.Designer.App.Views;

public sealed class NullableChoiceDisplayConverter : IValueConverter
{
    public static readonly NullableChoiceDisplayConverter Instance = new();

    /// <summary>
    /// A null value shows as "(default)"; any other value shows its ToString text.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value?.ToString() ?? "(default)";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A colour as "#RRGGBB"; blank is unset, and text that is no colour leaves the value as it was.</summary>
public sealed class ColorHexConverter : IValueConverter
{
    public static readonly ColorHexConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value?.ToString() ?? "";

    /// <summary>
    /// Text is trimmed before matching, so " 1a2B3c " becomes Color.FromHex("1a2B3c"). "#12345" has
    /// only five digits, so DoNothing leaves the bound source unchanged.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not string text || string.IsNullOrWhiteSpace(text) ? null
        : System.Text.RegularExpressions.Regex.IsMatch(text.Trim(), "^#?[0-9A-Fa-f]{6}$") ? Ellerel.Core.Color.FromHex(text.Trim())
        : BindingOperations.DoNothing;
}

public sealed class CountIsZeroConverter : IValueConverter
{
    public static readonly CountIsZeroConverter Instance = new();

    /// <summary>
    /// Returns true only for a boxed int equal to zero; null or any other type gives false.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is int count && count == 0;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

internal sealed class SelectionOverlay : Control
{
    public static readonly StyledProperty<IReadOnlyList<Rect>?> HighlightsProperty =
        AvaloniaProperty.Register<SelectionOverlay, IReadOnlyList<Rect>?>(nameof(Highlights));

    private static readonly IBrush SelectionFill = new SolidColorBrush(Color.FromArgb(64, 45, 125, 246));
    private static readonly IPen SelectionPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 30, 92, 200)), 1.5);

    static SelectionOverlay()
    {
        // Assigning a new list to Highlights causes a redraw. Changing the contents of a list that
        // is already assigned raises no property change, so it does not.
        AffectsRender<SelectionOverlay>(HighlightsProperty);
    }

    public IReadOnlyList<Rect>? Highlights
    {
        get => GetValue(HighlightsProperty);
        set => SetValue(HighlightsProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        IReadOnlyList<Rect>? highlights = Highlights;
        if (highlights is null || highlights.Count == 0)
        {
            return;
        }

        foreach (Rect highlight in highlights)
        {
            // Each rectangle is filled with the translucent brush and outlined with the 1.5-wide
            // pen, in the overlay's own coordinates.
            context.DrawRectangle(SelectionFill, SelectionPen, highlight);
        }
    }
}
