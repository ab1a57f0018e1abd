using System;

namespace Ellerel.Designer.App.Model;

/// <summary>
/// Base contract for all designer-side element representations.
/// Represents metadata about an element in the designer outline, not the element itself.
/// </summary>
public interface IDesignerElement
{
    /// <summary>
    /// Unique identifier for this element within the document.
    /// </summary>
    Guid Id { get; }
    
    /// <summary>
    /// Human-readable name for display in the Document Outline.
    /// </summary>
    string OutlineLabel { get; }
}
