/*
 * A named list of entries that forms one collapsible section of the grid.
 */
using System.Collections.Generic;

namespace Ellerel.Designer.App.PropertyGrid;

public sealed class PropertyCategory
{
    public required string Name { get; init; }
    public required IReadOnlyList<PropertyEntry> Entries { get; init; }
}
