using Microsoft.UI.Xaml.Media;

namespace DiskCatalog.Models;

public class Tag
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Color { get; set; } = "#2196F3";
    public string? Icon { get; set; }

    /// <summary>Number of files carrying the tag (GetAllTagsAsync).</summary>
    public int FileCount { get; set; }

    // Display texts, set by TagsDialog from LocalizationService
    public string FileCountText { get; set; } = string.Empty;
    public string DeleteTooltip { get; set; } = string.Empty;

    public SolidColorBrush ColorBrush
    {
        get
        {
            var hex = Color.TrimStart('#');
            return hex.Length == 6 && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var rgb)
                ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb))
                : new SolidColorBrush(Microsoft.UI.Colors.Gray);
        }
    }

    /// <summary>
    /// Returns default tags that are created when the tag list is empty.
    /// </summary>
    public static List<Tag> GetDefaultTags()
    {
        return
        [
            new Tag { Name = "Important", Color = "#F44336" },
            new Tag { Name = "Favorite", Color = "#FFC107" },
            new Tag { Name = "To review", Color = "#2196F3" },
            new Tag { Name = "To delete", Color = "#9E9E9E" },
            new Tag { Name = "Backup", Color = "#4CAF50" }
        ];
    }
}
