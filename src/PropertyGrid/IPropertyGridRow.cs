namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// Marker for a row of the property grid: a category header or a property row.
/// </summary>
public interface IPropertyGridRow
{
}
