using System.Collections.Generic;

namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// Contract for all designer-side model objects that want to
/// participate in the PropertyGrid.
/// 
/// The object itself is responsible for supplying categories.
/// </summary>
public interface IInspectable
{
    /// <summary>
    /// Returns the full set of categories for this object.
    /// </summary>
    IReadOnlyList<PropertyCategory> GetPropertyCategories();
}
