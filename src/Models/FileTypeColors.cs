/*
 * Stores one hex color string per file category, with defaults in the property initializers, and
 * maps a FileType to the color its name is drawn in.
 */
namespace DiskCatalog.Models;

/// <summary>
/// Kolory nazw plików według typu (edytowane w ColorSettingsDialog, pokazywane przez FileEntry.NameBrush).
/// </summary>
public class FileTypeColors
{
    public string FolderTextColor { get; set; } = "#1F4E79";
    public string FileTextColor { get; set; } = "#202020";
    public string ImageTextColor { get; set; } = "#8E44AD";
    public string VideoTextColor { get; set; } = "#C0392B";
    public string AudioTextColor { get; set; } = "#2471A3";
    public string DocumentTextColor { get; set; } = "#1E8449";
    public string ArchiveTextColor { get; set; } = "#B9770E";
    public string CodeTextColor { get; set; } = "#117A65";
    public string ExecutableTextColor { get; set; } = "#A04000";
    public string DiskImageTextColor { get; set; } = "#5D6D7E";
    public string DatabaseTextColor { get; set; } = "#6C3483";

    /// <summary>
    /// Copies every public property from a fresh instance by reflection, so a new color property is
    /// reset without editing this method, but it must keep a public setter or SetValue throws.
    /// </summary>
    public void ResetToDefaults()
    {
        var defaults = new FileTypeColors();
        foreach (var property in typeof(FileTypeColors).GetProperties())
            property.SetValue(this, property.GetValue(defaults));
    }

    /// <summary>
    /// Document and Text share DocumentTextColor; Unknown and any value not listed fall back to
    /// FileTextColor.
    /// </summary>
    public string GetTextColorForType(FileType type) => type switch
    {
        FileType.Folder => FolderTextColor,
        FileType.Image => ImageTextColor,
        FileType.Video => VideoTextColor,
        FileType.Audio => AudioTextColor,
        FileType.Document or FileType.Text => DocumentTextColor,
        FileType.Archive => ArchiveTextColor,
        FileType.Code => CodeTextColor,
        FileType.Executable => ExecutableTextColor,
        FileType.DiskImage => DiskImageTextColor,
        FileType.Database => DatabaseTextColor,
        _ => FileTextColor
    };
}
