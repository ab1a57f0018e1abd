/*
 * A row view model holding one observable value for each editor kind; only the one that matches
 * the entry's type is used, and IsText and the other flags let the view pick an editor. The
 * constructor loads the value from the entry's getter. After construction, each value change goes
 * out through the entry's setter, and group expansion changes go to the path callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Core;

namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// A single row in the property grid, bound to one <see cref="PropertyEntry"/>.
/// </summary>
public sealed partial class PropertyRowViewModel : ObservableObject, IPropertyGridRow
{
    private readonly Action<string, bool>? _onExpandToggled;
    private readonly string _path;
    /// <summary>
    /// False while the constructor sets the starting values, so loading them neither calls a setter
    /// nor reports a toggle.
    /// </summary>
    private readonly bool _constructed;

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private string _textValue = "";

    [ObservableProperty]
    private bool _boolValue;

    [ObservableProperty]
    private bool? _nullableBoolValue;

    [ObservableProperty]
    private object? _enumValue;

    [ObservableProperty]
    private Color? _colorValue;

    /// <summary>
    /// Choices for a three-state picker, where null stands for unset.
    /// </summary>
    public static IReadOnlyList<bool?> NullableBoolChoices { get; } = [null, true, false];

    public PropertyEntry Entry { get; }
    public int IndentLevel { get; }

    /// <summary>
    /// The left margin starts at 8 and grows by 14 per level: level 1 gives 22 and level 2 gives
    /// 36.
    /// </summary>
    public Avalonia.Thickness LabelIndent => new(8 + IndentLevel * 14, 0, 4, 0);

    public bool IsGroup => Entry is GroupPropertyEntry;
    public bool IsText => Entry is TextPropertyEntry;
    public bool IsBool => Entry is BoolPropertyEntry;
    public bool IsNullableBool => Entry is NullableBoolPropertyEntry;
    public bool IsEnum => Entry is EnumPropertyEntry;
    public bool IsColorField => Entry is ColorPropertyEntry;

    public string GroupChevron => IsExpanded ? "▾" : "▸";

    /// <summary>
    /// Builds a new list from the entry's enum type on every read, in Enum.GetValues order, with
    /// null first when unset is allowed. Rows that are not enums get an empty list.
    /// </summary>
    public IReadOnlyList<object?> EnumChoices
    {
        get
        {
            if (Entry is not EnumPropertyEntry enumEntry)
            {
                return Array.Empty<object?>();
            }
            if (enumEntry.AllowUnset)
            {
                return [null, .. Enum.GetValues(enumEntry.EnumType).Cast<object?>()];
            }
            return [.. Enum.GetValues(enumEntry.EnumType).Cast<object?>()];
        }
    }

    public PropertyRowViewModel(PropertyEntry entry, int indentLevel, string path, bool isExpanded, Action<string, bool>? onExpandToggled)
    {
        Entry = entry;
        IndentLevel = indentLevel;
        _path = path;
        _onExpandToggled = onExpandToggled;
        IsExpanded = isExpanded;

        // Loads only the field for the entry's kind; a group loads nothing.
        switch (entry)
        {
            case TextPropertyEntry text:
                TextValue = text.Get();
                break;
            case BoolPropertyEntry boolEntry:
                BoolValue = boolEntry.Get();
                break;
            case NullableBoolPropertyEntry nullableBool:
                NullableBoolValue = nullableBool.Get();
                break;
            case EnumPropertyEntry enumEntry:
                EnumValue = enumEntry.Get();
                break;
            case ColorPropertyEntry color:
                ColorValue = color.Get();
                break;
        }

        _constructed = true;
    }

    /// <summary>
    /// Raises GroupChevron so the glyph follows the expanded state.
    /// </summary>
    partial void OnIsExpandedChanged(bool value)
    {
        OnPropertyChanged(nameof(GroupChevron));
        if (_constructed)
        {
            _onExpandToggled?.Invoke(_path, value);
        }
    }

    /// <summary>
    /// The toolkit calls this only when the value has actually changed. A read-only entry has a
    /// null Set, so its edits stay inside the row.
    /// </summary>
    partial void OnTextValueChanged(string value)
    {
        if (_constructed && Entry is TextPropertyEntry text)
        {
            text.Set?.Invoke(value);
        }
    }

    partial void OnBoolValueChanged(bool value)
    {
        if (_constructed && Entry is BoolPropertyEntry boolEntry)
        {
            boolEntry.Set?.Invoke(value);
        }
    }

    partial void OnNullableBoolValueChanged(bool? value)
    {
        if (_constructed && Entry is NullableBoolPropertyEntry nullableBool)
        {
            nullableBool.Set?.Invoke(value);
        }
    }

    partial void OnEnumValueChanged(object? value)
    {
        if (_constructed && Entry is EnumPropertyEntry enumEntry)
        {
            enumEntry.Set?.Invoke(value);
        }
    }

    partial void OnColorValueChanged(Color? value)
    {
        if (_constructed && Entry is ColorPropertyEntry color)
        {
            color.Set?.Invoke(value);
        }
    }
}
