using CommunityToolkit.Mvvm.ComponentModel;
using Ellerel.Designer.App.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Ellerel.Designer.App.ViewModels;

/// <summary>
/// Parameter is what the command is given; the document-level actions leave it null.
/// </summary>
public sealed record ContextAction(string Label, ICommand Command, object? Parameter = null);

public sealed partial class DesignerTreeNode(object target, string icon, string displayText, DesignerTreeNode? parent) : ObservableObject
{
    /// <summary>
    /// The model object behind this row. Selection is restored after a rebuild by matching this
    /// reference.
    /// </summary>
    public object Target { get; } = target;

    public string Icon { get; } = icon;

    [ObservableProperty]
    private string displayText = displayText;

    public DesignerTreeNode? Parent { get; } = parent;

    public ObservableCollection<DesignerTreeNode> Children { get; } = new();

    [ObservableProperty]
    private bool isExpanded;

    public List<ContextAction> Actions { get; } = new();

    /// <summary>
    /// Explicit row label that overrides the element's default <see cref="IDesignerElement.OutlineLabel"/>.
    /// Used for header/footer paragraphs which wrap a regular <see cref="ParagraphNode"/> but surface with
    /// a header/footer-specific label in the tree. When set, <see cref="RefreshDisplayText"/> leaves the
    /// label untouched.
    /// </summary>
    public string? LabelOverride { get; init; }

    /// <summary>
    /// Makes sure every ancestor of this node in the tree view is expanded so the row is
    /// actually visible.
    /// </summary>
    public void ExpandAncestors()
    {
        // Walks up to the root, expanding each ancestor but not this node itself.
        for (DesignerTreeNode? ancestor = Parent; ancestor is not null; ancestor = ancestor.Parent)
        {
            ancestor.IsExpanded = true;
        }
    }

    public void RefreshDisplayText()
    {
        if (LabelOverride is not null)
        {
            return;
        }

        // A target that isn't an IDesignerElement keeps the text the node was built with.
        if (Target is IDesignerElement element)
        {
            DisplayText = element.OutlineLabel;
        }
    }
}
