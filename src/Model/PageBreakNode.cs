namespace Ellerel.Designer.App.Model;

/// <summary>A forced page break.</summary>
public sealed class PageBreakNode : DesignerElementBase
{
    /// <summary>
    /// Fixed text, since a page break carries no content to summarize.
    /// </summary>
    public override string OutlineLabel => "Page break";
}
