using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>One entry of a <see cref="ListNode"/>: a paragraph of inline content, plus an optional nested list.</summary>
public sealed partial class ListItemNode : DesignerElementBase, IInspectable
{
    /// <summary>
    /// Content is get-only, so one subscription here covers its lifetime. It re-raises paragraph
    /// edits as a change to Content on this item.
    /// </summary>
    public ListItemNode()
    {
        Content.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Content));
    }

    /// <summary>
    /// Null when the item has no nested list.
    /// </summary>
    [ObservableProperty] private ListNode? subList;

    /// <summary>
    /// Mirrors the paragraph's label, which is truncated to 60 characters.
    /// </summary>
    public override string OutlineLabel => Content.OutlineLabel;

    /// <summary>The item's paragraph.</summary>
    public ParagraphNode Content { get; } = new();

    public IReadOnlyList<PropertyCategory> GetPropertyCategories() =>
    [
        new()
        {
            Name = "List item",
            Entries =
            [
                PropertyEntry.Text("Text", () => Content.SimpleText, value => Content.SimpleText = value),
            ],
        },
    ];
}
