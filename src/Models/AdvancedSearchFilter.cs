namespace DiskCatalog.Models;

public enum DiskSearchScope
{
    CurrentDisk,
    AllDisks,
    SelectedMediaTypes
}

/// <summary>
/// Criteria of the advanced search (AdvancedSearchDialog → DatabaseService.AdvancedSearchAsync).
/// </summary>
public class AdvancedSearchFilter
{
    public string? SearchText { get; set; }
    public long? MinSize { get; set; }
    public long? MaxSize { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public List<string>? Extensions { get; set; }
    public List<long>? TagIds { get; set; }
    public bool FilesOnly { get; set; }
    public bool FoldersOnly { get; set; }
    public DiskSearchScope DiskScope { get; set; } = DiskSearchScope.AllDisks;
    public long? DiskId { get; set; }

    /// <summary>Names of the MediaType values searched with DiskSearchScope.SelectedMediaTypes.</summary>
    public List<string>? MediaTypes { get; set; }
}
