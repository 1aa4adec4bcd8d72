/*
 * A text note attached to one catalog entry through FileId, with timestamps.
 */
namespace DiskCatalog.Models;

public class FolderNote
{
    public long Id { get; set; }
    public long FileId { get; set; }
    public string Note { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
