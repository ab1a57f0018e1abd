/*
 * Turns the selected object's categories into a flat, indented list of rows and keeps expansion
 * state by path across rebuilds and selection changes. Selecting an object, or toggling any header
 * or group, clears and regenerates every row, so no row object survives a toggle.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// Flattens the selected object's property categories into grid rows,
/// remembering which categories and groups are expanded.
/// </summary>
public sealed partial class PropertyGridViewModel : ObservableObject
{
    /// <summary>
    /// Keys are either a category name or a slash path such as "Layout/Margin". Entries are kept
    /// when the selection changes, so sections with the same names keep their state.
    /// </summary>
    private readonly Dictionary<string, bool> _expansion = new();

    [ObservableProperty]
    private object? _selected;

    public ObservableCollection<IPropertyGridRow> Rows { get; } = new();

    public void Rebuild()
    {
        Rows.Clear();
        if (Selected is not IInspectable inspectable)
        {
            return;
        }

        foreach (var category in inspectable.GetPropertyCategories())
        {
            // A category with no stored state starts expanded.
            var expanded = _expansion.TryGetValue(category.Name, out var stored) ? stored : true;
            Rows.Add(new CategoryHeaderRow(category.Name, category.Name, expanded, OnToggled));
            if (expanded)
            {
                AppendEntries(category.Entries, 1, category.Name);
            }
        }
    }

    private void AppendEntries(IReadOnlyList<PropertyEntry> entries, int indent, string parentPath)
    {
        foreach (var entry in entries)
        {
            var path = parentPath + "/" + entry.Label;
            if (entry is GroupPropertyEntry group)
            {
                // A group with no stored state starts collapsed, unlike a category.
                var expanded = _expansion.TryGetValue(path, out var stored) && stored;
                Rows.Add(new PropertyRowViewModel(entry, indent, path, expanded, OnToggled));
                if (expanded)
                {
                    AppendEntries(group.Children, indent + 1, path);
                }
            }
            else
            {
                // Non-group rows get no callback because they cannot expand.
                Rows.Add(new PropertyRowViewModel(entry, indent, path, false, null));
            }
        }
    }

    private void OnToggled(string path, bool expanded)
    {
        _expansion[path] = expanded;
        Rebuild();
    }

    partial void OnSelectedChanged(object? value)
    {
        Rebuild();
    }
}
