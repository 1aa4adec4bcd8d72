/*
 * Holds computed statistics of one disk for display: totals, the date range of its files, and top
 * lists by extension, folder and file type.
 */
namespace DiskCatalog.Models;

public class DiskStatistics
{
    public long TotalSize { get; set; }
    public int TotalFiles { get; set; }
    public int TotalFolders { get; set; }
    public DateTime? OldestFile { get; set; }
    public DateTime? NewestFile { get; set; }
    public List<ExtensionStats> TopExtensions { get; set; } = [];
    public List<FileEntry> LargestFiles { get; set; } = [];
    public List<FolderStats> LargestFolders { get; set; } = [];
    /// <summary>
    /// Keyed by FileType, so each type has at most one TypeStats entry.
    /// </summary>
    public Dictionary<FileType, TypeStats> FileTypeStats { get; set; } = [];
}

public class ExtensionStats
{
    public string Extension { get; set; } = string.Empty;
    public int FileCount { get; set; }
    public long TotalSize { get; set; }
    /// <summary>
    /// Computed on each read from TotalSize through Disk.FormatSize, so it is not stored and
    /// follows any change to TotalSize.
    /// </summary>
    public string FormattedSize => Disk.FormatSize(TotalSize);
}

public class FolderStats
{
    public string Path { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int FileCount { get; set; }
    public long TotalSize { get; set; }
    public string FormattedSize => Disk.FormatSize(TotalSize);
}

public class TypeStats
{
    public FileType Type { get; set; }
    public int FileCount { get; set; }
    public long TotalSize { get; set; }
    public double Percentage { get; set; }
}
