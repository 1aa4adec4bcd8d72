namespace DiskCatalog.Models;

/// <summary>
/// One scan of a disk (table scan_history).
/// </summary>
public class ScanHistoryEntry
{
    public long Id { get; set; }
    public long DiskId { get; set; }
    public DateTime ScanDate { get; set; }
    public int TotalFiles { get; set; }
    public int TotalFolders { get; set; }
    public long TotalSize { get; set; }
    public int DurationSeconds { get; set; }

    public string FormattedDate => ScanDate.ToString("yyyy-MM-dd HH:mm");
}

/// <summary>
/// A file added, removed or modified since the previous scan (table scan_changes).
/// </summary>
public class ScanChange
{
    public const string Added = "added";
    public const string Removed = "removed";
    public const string Modified = "modified";

    public long Id { get; set; }
    public long ScanHistoryId { get; set; }
    public string ChangeType { get; set; } = Added;
    public string FilePath { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public long FileSize { get; set; }
}
