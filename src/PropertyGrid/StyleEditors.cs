/*
 * Builds the property-grid rows that edit a text style and a table cell style. Each row pairs a
 * reader that pulls the current value through the supplied getter with a writer. The writer copies
 * the whole style record with a `with` expression, changes one field, and hands the copy to the
 * setter. Every edit starts from a fresh read of the getter, so each row builds on earlier edits.
 * Cell padding and border are nested records edited the same way one level down.
 */
using System;
using System.Collections.Generic;
using Ellerel.Core;

namespace Ellerel.Designer.App.PropertyGrid;

internal static class StyleEditors
{
    public static IReadOnlyList<PropertyEntry> TextStyleEntries(Func<TextStyle?> get, Action<TextStyle> set)
    {
        // Falls back to a new TextStyle when the getter returns null, so the first edit on an
        // unset style creates one.
        TextStyle current() => get() ?? new TextStyle();
        // Read, change and write happen in one step. For example, ticking Italic on a null style
        // calls set with new TextStyle() whose Italic is true.
        void apply(Func<TextStyle, TextStyle> mutate) => set(mutate(current()));
        // Readers use get()?. rather than current(), so an unset style shows empty values instead
        // of a default instance's values. Font family turns blank or whitespace input into null.
        return
        [
            PropertyEntry.Text("Font size",
                () => PropertyParsing.Format(get()?.FontSize),
                v => apply(s => s with { FontSize = PropertyParsing.ParseFloatOrNull(v) }),
                help: "Point size. Blank inherits the fallback style."),
            PropertyEntry.Enum<FontWeight>("Font weight",
                () => get()?.FontWeight,
                v => apply(s => s with { FontWeight = v })),
            PropertyEntry.NullableBool("Italic",
                () => get()?.Italic,
                v => apply(s => s with { Italic = v })),
            PropertyEntry.NullableBool("Underline",
                () => get()?.Underline,
                v => apply(s => s with { Underline = v })),
            PropertyEntry.NullableBool("Strikethrough",
                () => get()?.Strikethrough,
                v => apply(s => s with { Strikethrough = v })),
            PropertyEntry.Enum<TextScript>("Script",
                () => get()?.Script,
                v => apply(s => s with { Script = v })),
            PropertyEntry.Text("Letter spacing",
                () => PropertyParsing.Format(get()?.LetterSpacing),
                v => apply(s => s with { LetterSpacing = PropertyParsing.ParseFloatOrNull(v) }),
                help: "Extra points after every glyph; negative tightens. Blank inherits."),
            PropertyEntry.ColorField("Color",
                () => get()?.Color,
                v => apply(s => s with { Color = v })),
            PropertyEntry.Enum<TextAlignment>("Alignment",
                () => get()?.Alignment,
                v => apply(s => s with { Alignment = v })),
            PropertyEntry.Text("Font family",
                () => get()?.FontFamily ?? "",
                v => apply(s => s with { FontFamily = string.IsNullOrWhiteSpace(v) ? null : v }),
                help: "System font family name. Blank inherits."),
        ];
    }

    /// <summary>
    /// Padding sides pass 0 and border sides pass 1 as the parse's second argument, matching the
    /// values their readers show when nothing is set.
    /// </summary>
    public static IReadOnlyList<PropertyEntry> CellStyleEntries(Func<CellStyle?> get, Action<CellStyle> set)
    {
        // Mirrors the text-style helpers. A null cell style becomes a fresh CellStyle before the
        // change is applied.
        CellStyle current() => get() ?? new CellStyle();
        void apply(Func<CellStyle, CellStyle> mutate) => set(mutate(current()));
        // A missing style or padding reads as Thickness.Zero. Editing Left on unset padding
        // therefore stores a Thickness with that Left and zero on the other three sides.
        Thickness padding() => get()?.Padding ?? Thickness.Zero;
        void applyPadding(Func<Thickness, Thickness> mutate) => apply(s => s with { Padding = mutate(padding()) });
        // An unset border starts from new CellBorder(1, null), so editing one side keeps that
        // default's other values. The side readers mirror it by showing 1 when unset.
        CellBorder border() => get()?.Border ?? new CellBorder(1, null);
        // Nesting inside apply means a border edit rebuilds both the border record and the cell
        // style, and the whole CellStyle reaches set.
        void applyBorder(Func<CellBorder, CellBorder> mutate) => apply(s => s with { Border = mutate(border()) });

        // The border Style row maps a null choice to default(LineStyle), and its reader shows that
        // same default, so it never reads as unset.
        return
        [
            PropertyEntry.Group("Padding",
            [
                PropertyEntry.Text("Left", () => PropertyParsing.Format(padding().Left), v => applyPadding(t => t with { Left = PropertyParsing.ParseFloat(v, 0) })),
                PropertyEntry.Text("Top", () => PropertyParsing.Format(padding().Top), v => applyPadding(t => t with { Top = PropertyParsing.ParseFloat(v, 0) })),
                PropertyEntry.Text("Right", () => PropertyParsing.Format(padding().Right), v => applyPadding(t => t with { Right = PropertyParsing.ParseFloat(v, 0) })),
                PropertyEntry.Text("Bottom", () => PropertyParsing.Format(padding().Bottom), v => applyPadding(t => t with { Bottom = PropertyParsing.ParseFloat(v, 0) })),
            ], help: "The default is used when unset."),
            PropertyEntry.Group("Border",
            [
                PropertyEntry.Text("Left", () => PropertyParsing.Format(get()?.Border?.Left ?? 1f), v => applyBorder(b => b with { Left = PropertyParsing.ParseFloat(v, 1) })),
                PropertyEntry.Text("Top", () => PropertyParsing.Format(get()?.Border?.Top ?? 1f), v => applyBorder(b => b with { Top = PropertyParsing.ParseFloat(v, 1) })),
                PropertyEntry.Text("Right", () => PropertyParsing.Format(get()?.Border?.Right ?? 1f), v => applyBorder(b => b with { Right = PropertyParsing.ParseFloat(v, 1) })),
                PropertyEntry.Text("Bottom", () => PropertyParsing.Format(get()?.Border?.Bottom ?? 1f), v => applyBorder(b => b with { Bottom = PropertyParsing.ParseFloat(v, 1) })),
                PropertyEntry.ColorField("Color", () => get()?.Border?.Color, v => applyBorder(b => b with { Color = v }), help: "Sides with width 0 are not drawn."),
                PropertyEntry.Enum<LineStyle>("Style", () => get()?.Border?.Style ?? default(LineStyle), v => applyBorder(b => b with { Style = v ?? default(LineStyle) }), false),
            ]),
            PropertyEntry.ColorField("Background color",
                () => get()?.BackgroundColor,
                v => apply(s => s with { BackgroundColor = v })),
            PropertyEntry.Enum<TextAlignment>("Horizontal alignment",
                () => get()?.HorizontalAlignment,
                v => apply(s => s with { HorizontalAlignment = v })),
            PropertyEntry.Enum<VerticalAlignment>("Vertical alignment",
                () => get()?.VerticalAlignment,
                v => apply(s => s with { VerticalAlignment = v })),
        ];
    }
}
