/*
 * Header row for one property category: the expanded flag drives the chevron glyph and, once
 * construction is done, each change is sent with the row's path to a callback, which in the grid
 * view model stores the state and rebuilds all rows.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// Collapsible header row for a property category.
/// </summary>
public sealed partial class CategoryHeaderRow : ObservableObject, IPropertyGridRow
{
    private readonly Action<string, bool> _onToggled;
    private readonly string _path;
    /// <summary>
    /// Stays false while the constructor assigns IsExpanded, so setting the starting value does not
    /// call the toggle callback.
    /// </summary>
    private readonly bool _constructed;

    [ObservableProperty]
    private bool _isExpanded;

    public string Name { get; }

    public string Chevron => IsExpanded ? "▾" : "▸";

    public CategoryHeaderRow(string name, string path, bool isExpanded, Action<string, bool> onToggled)
    {
        Name = name;
        _path = path;
        _onToggled = onToggled;
        IsExpanded = isExpanded;
        _constructed = true;
    }

    partial void OnIsExpandedChanged(bool value)
    {
        OnPropertyChanged(nameof(Chevron));
        if (_constructed)
        {
            _onToggled(_path, value);
        }
    }
}
