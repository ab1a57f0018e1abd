/*
 * Represents a list block in the designer, with its items, its kind, optional numbering and marker
 * settings, and the keep flags it exposes through the shared Pagination section.
 * GetPropertyCategories builds property-grid entries whose lambdas read and write this node's
 * properties directly, so each edit goes through the generated change notifications. In the text
 * entries, a blank value clears the setting back to null.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

public sealed partial class ListNode : DesignerElementBase, IInspectable, IPaginationConfigurable
{
    public ObservableCollection<ListItemNode> Items { get; } = new();

    [ObservableProperty] private ListKind kind;
    [ObservableProperty] private bool keepTogether;
    [ObservableProperty] private bool keepWithNext;
    [ObservableProperty] private ListNumberFormat? format;
    [ObservableProperty] private int? start;
    [ObservableProperty] private float? indentWidth;
    [ObservableProperty] private string? bullet;

    /// <summary>
    /// The label is rebuilt on every read, so it follows Items.Count as items are added or removed.
    /// </summary>
    public override string OutlineLabel => $"{Kind} list ({Items.Count} items)";

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new PropertyCategory
        {
            // A null from the Kind editor keeps the current kind. Start accepts only non-negative
            // integers, so "-2" or "abc" clears it. Indent width passes the current width, or 24,
            // to ParseFloat and clamps the result to at least 1, so "0.5" becomes 1.
            Name = "List",
            Entries =
            [
                PropertyEntry.Enum<ListKind>(
                    "Kind",
                    () => Kind,
                    v => Kind = v ?? Kind,
                    allowUnset: false),
                PropertyEntry.Enum<ListNumberFormat>(
                    "Number format",
                    () => Format,
                    v => Format = v,
                    allowUnset: true),
                PropertyEntry.Text(
                    "Start",
                    () => Start?.ToString() ?? "",
                    v => Start = int.TryParse(v, out int n) && n >= 0 ? n : null,
                    "First number of an ordered list. Blank starts at 1."),
                PropertyEntry.Text(
                    "Indent width",
                    () => IndentWidth is float w ? PropertyParsing.Format(w) : "",
                    v => IndentWidth = string.IsNullOrWhiteSpace(v)
                        ? null
                        : Math.Max(1f, PropertyParsing.ParseFloat(v, IndentWidth ?? 24f)),
                    "Marker width in points, added per nesting level. Blank uses 24."),
                PropertyEntry.Text(
                    "Bullet",
                    () => Bullet ?? "",
                    v => Bullet = string.IsNullOrEmpty(v) ? null : v,
                    "Marker text of an unordered list. Blank uses •.")
            ]
        },
        PaginationEntries.Category(this)
    ];
}
