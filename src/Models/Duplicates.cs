namespace DiskCatalog.Models;

/// <summary>
/// Files with the same name and size, found on one or more disks.
/// </summary>
public class DuplicateGroup
{
    public string FileName { get; set; } = string.Empty;
    public long Size { get; set; }
    public List<DuplicateFile> Files { get; set; } = [];

    public int Count => Files.Count;
    public long WastedSpace => Size * Math.Max(Count - 1, 0);
    public string FormattedSize => Disk.FormatSize(Size);
    public string FormattedWastedSpace => Disk.FormatSize(WastedSpace);

    // Display texts, set by DuplicatesDialog from LocalizationService
    public string CopiesDisplay { get; set; } = string.Empty;
    public string WastesDisplay { get; set; } = string.Empty;
}

/// <summary>
/// One location of a duplicated file.
/// </summary>
public class DuplicateFile
{
    public long DiskId { get; set; }
    public string DiskName { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public DateTime? ModifiedDate { get; set; }

    // Display texts, set by DuplicatesDialog from LocalizationService
    public string GoToFileText { get; set; } = string.Empty;
    public string CopyPathText { get; set; } = string.Empty;
    public string RootFolderText { get; set; } = string.Empty;

    /// <summary>The folder holding the file, or the root-folder text for a file at the top level.</summary>
    public string DisplayPath
    {
        get
        {
            var separator = Path.LastIndexOfAny(['\\', '/']);
            return separator > 0 ? Path[..separator] : RootFolderText;
        }
    }
}
