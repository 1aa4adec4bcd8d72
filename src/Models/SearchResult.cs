namespace DiskCatalog.Models;

public class SearchResult
{
    public FileEntry File { get; set; } = new();
    public string DiskName { get; set; } = string.Empty;

    /// <summary>The row text of the search result lists: name, disk, size and date.</summary>
    public override string ToString() =>
        $"{File.FileName}    [{DiskName}]    {File.FormattedSize}    {File.FormattedModifiedDate}";
}
