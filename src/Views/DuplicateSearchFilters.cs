namespace DiskCatalog.Views;

/// <summary>
/// Filters of the duplicate search (DuplicatesDialog → DatabaseService.FindDuplicatesWithFiltersAsync).
/// </summary>
public class DuplicateSearchFilters
{
    public List<long>? DiskIds { get; set; }
    public string? NameContains { get; set; }

    /// <summary>Image, Video, Audio, Document, Archive, Code or Executable; null for all.</summary>
    public string? FileType { get; set; }

    public long? MinSize { get; set; }
    public long? MaxSize { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}

/// <summary>
/// A progress report of the duplicate search.
/// </summary>
public class DuplicateSearchProgress
{
    public string Stage { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
    public int Percentage { get; set; }
}
