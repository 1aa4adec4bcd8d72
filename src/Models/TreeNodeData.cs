namespace DiskCatalog.Models;

/// <summary>
/// Data model for TreeView nodes.
/// </summary>
public class TreeNodeData
{
    public string DisplayText { get; set; } = string.Empty;
    public string IconPath { get; set; } = string.Empty;
    public FileEntry? Entry { get; set; }

    /// <summary>
    /// Controls that display the object through ToString show DisplayText.
    /// </summary>
    public override string ToString() => DisplayText;
}
