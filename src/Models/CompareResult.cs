namespace DiskCatalog.Models;

/// <summary>
/// Files of two disks compared by name and size (CompareDialog).
/// </summary>
public class CompareResult
{
    public List<FileEntry> OnlyInA { get; } = [];
    public List<FileEntry> OnlyInB { get; } = [];
    public List<FileEntry> Common { get; } = [];

    public int OnlyInACount => OnlyInA.Count;
    public int OnlyInBCount => OnlyInB.Count;
    public int CommonCount => Common.Count;
    public long OnlyInASize => OnlyInA.Sum(f => f.Size);
    public long OnlyInBSize => OnlyInB.Sum(f => f.Size);
    public long CommonSize => Common.Sum(f => f.Size);
}
