using Ellerel.Designer.App.PropertyGrid;

namespace Ellerel.Designer.App.Model;

/// <summary>
/// Shared layout-policy property entries for content blocks that carry
/// <see cref="IPaginationConfigurable"/>.
/// </summary>
public static class PaginationEntries
{
    /// <summary>The "Pagination" section for a content-block node.</summary>
    public static PropertyCategory Category(IPaginationConfigurable node) => new()
    {
        Name = "Pagination",
        Entries =
        [
            PropertyEntry.Bool(
                "Keep together",
                () => node.KeepTogether,
                v => node.KeepTogether = v,
                "Do not split this block across pages when it fits on one page."),
            PropertyEntry.Bool(
                "Keep with next",
                () => node.KeepWithNext,
                v => node.KeepWithNext = v,
                "Keep this block on the same page as the start of the next block.")
        ]
    };
}
