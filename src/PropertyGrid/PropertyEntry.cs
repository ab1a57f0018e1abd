/*
 * Grid items are described as typed getter and setter delegates, with one sealed subclass for each
 * editor kind and a group kind that only holds children. The static factories build each kind.
 * Leaving the setter null makes an entry read-only. Row view models call Get when they are created
 * and call Set when the user edits.
 */
using System;
using System.Collections.Generic;
using Ellerel.Core;

namespace Ellerel.Designer.App.PropertyGrid;

/// <summary>
/// One editable (or read-only) item shown in the property grid.
/// </summary>
public abstract class PropertyEntry
{
    public abstract bool IsReadOnly { get; }

    public required string Label { get; init; }
    public string? Description { get; init; }

    /// <summary>
    /// The help text becomes Description, and leaving out set gives a read-only entry.
    /// </summary>
    public static TextPropertyEntry Text(string label, Func<string> get, Action<string>? set = null, string? help = null)
        => new() { Label = label, Description = help, Get = get, Set = set };

    public static BoolPropertyEntry Bool(string label, Func<bool> get, Action<bool>? set = null, string? help = null)
        => new() { Label = label, Description = help, Get = get, Set = set };

    /// <summary>
    /// Wraps the typed delegates in object-based ones and records typeof(TEnum), so one non-generic
    /// class serves any enum. A null TEnum? boxes to null, and the setter unboxes null back to an
    /// unset value.
    /// </summary>
    public static EnumPropertyEntry Enum<TEnum>(string label, Func<TEnum?> get, Action<TEnum?>? set = null, bool allowUnset = false, string? help = null)
        where TEnum : struct, System.Enum
        => new()
        {
            Label = label,
            Description = help,
            EnumType = typeof(TEnum),
            AllowUnset = allowUnset,
            Get = () => get(),
            Set = set == null ? null : v => set((TEnum?)v),
        };

    public static NullableBoolPropertyEntry NullableBool(string label, Func<bool?> get, Action<bool?>? set = null, string? help = null)
        => new() { Label = label, Description = help, Get = get, Set = set };

    public static ColorPropertyEntry ColorField(string label, Func<Color?> get, Action<Color?>? set = null, string? help = null)
        => new() { Label = label, Description = help, Get = get, Set = set };

    /// <summary>
    /// Groups hold no value of their own; their Children are listed beneath them in the grid.
    /// </summary>
    public static GroupPropertyEntry Group(string label, IReadOnlyList<PropertyEntry> children, string? help = null)
        => new() { Label = label, Description = help, Children = children };
}

public sealed class TextPropertyEntry : PropertyEntry
{
    public required Func<string> Get { get; init; }
    public Action<string>? Set { get; init; }
    /// <summary>
    /// Read-only exactly when no setter was given; each value kind below follows the same rule.
    /// </summary>
    public override bool IsReadOnly => Set == null;
}

public sealed class BoolPropertyEntry : PropertyEntry
{
    public required Func<bool> Get { get; init; }
    public Action<bool>? Set { get; init; }
    public override bool IsReadOnly => Set == null;
}

public sealed class NullableBoolPropertyEntry : PropertyEntry
{
    public required Func<bool?> Get { get; init; }
    public Action<bool?>? Set { get; init; }
    public override bool IsReadOnly => Set == null;
}

public sealed class EnumPropertyEntry : PropertyEntry
{
    public required Type EnumType { get; init; }
    public required Func<object?> Get { get; init; }
    public Action<object?>? Set { get; init; }
    /// <summary>
    /// When true, the editor's choice list starts with null so the value can be cleared.
    /// </summary>
    public bool AllowUnset { get; init; }
    public override bool IsReadOnly => Set == null;
}

public sealed class ColorPropertyEntry : PropertyEntry
{
    public required Func<Color?> Get { get; init; }
    public Action<Color?>? Set { get; init; }
    public override bool IsReadOnly => Set == null;
}

public sealed class GroupPropertyEntry : PropertyEntry
{
    public required IReadOnlyList<PropertyEntry> Children { get; init; }
    public override bool IsReadOnly => true;
}
