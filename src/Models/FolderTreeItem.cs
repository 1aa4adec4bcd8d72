/*
 * Holds one folder node of a per-disk tree: id, name, path and a child list that HasChildren
 * checks by count.
 */
using System.Collections.Generic;

namespace DiskCatalog.Models;

public class FolderTreeItem
{
    public long Id { get; set; }
    public long DiskId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public List<FolderTreeItem> Children { get; set; } = [];
    public bool IsExpanded { get; set; }
    public bool HasChildren => Children.Count > 0;
}
