/*
 * Gives each designer element a new Guid on construction; subclasses supply outline labels.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ellerel.Designer.App.Model;

public abstract class DesignerElementBase : ObservableObject, IDesignerElement
{
    public Guid Id { get; } = Guid.NewGuid();
    public abstract string OutlineLabel { get; }
}
