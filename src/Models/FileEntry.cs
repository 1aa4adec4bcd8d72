using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI;

namespace DiskCatalog.Models;

/// <summary>
/// One file or folder from a scanned disk, also used for search results and for synthetic rows. Id
/// -1 is the ".." row, and Id 0 with IsFolder is the virtual drive row.
/// </summary>
public class FileEntry
{
    public long Id { get; set; }
    public long DiskId { get; set; }
    public long? ParentId { get; set; }
    public string Path { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string? Extension { get; set; }
    public long Size { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public DateTime? CreatedDate { get; set; }
    public bool IsFolder { get; set; }
    public int Depth { get; set; }
    public string? FileHash { get; set; }
    public string? Attributes { get; set; }
    /// <summary>
    /// Observable so a bound tree picks up added children. It starts empty, so with lazy loading an
    /// empty collection is read together with HasUnloadedChildren.
    /// </summary>
    public ObservableCollection<FileEntry> Children { get; set; } = [];

    // For folders: total file count and size
    public int FileCount { get; set; }
    /// <summary>
    /// Meant for folders; FormattedSize shows TotalSize for folders and Size for files.
    /// </summary>
    public long TotalSize { get; set; }

    // For showing disk name in search results
    public string? DiskName { get; set; }

    // For lazy loading
    public bool HasUnloadedChildren { get; set; }

    /// <summary>
    /// Row index for alternate row coloring.
    /// </summary>
    public int RowIndex { get; set; }

    /// <summary>
    /// Returns true if this is a special ".." parent navigation entry.
    /// </summary>
    public bool IsParentNavigation => Id == -1;
    /// <summary>
    /// Id -1 is reserved for the ".." row, and every formatted getter below returns an empty string
    /// for it.
    /// </summary>
    public bool IsNotParentNavigation => Id != -1;

    public override string ToString()
    {
        return FileName;
    }

    // Formatted size
    public string FormattedSize
    {
        get
        {
            if (IsParentNavigation) return "";
            if (IsFolder) return FormatSize(TotalSize); // Folder size includes children
            return FormatSize(Size);
        }
    }

    // Formatted sum for folders (total size including children)
    public string FormattedTotalSize => IsParentNavigation ? "" : FormatSize(TotalSize);

    // Folder info (file count)
    public string FolderInfo
    {
        get
        {
            if (IsParentNavigation) return "";
            return IsFolder ? $"{FileCount:N0} plików" : "";
        }
    }

    /// <summary>
    /// For folders: shows file count. For files with a duration: shows duration.
    /// </summary>
    public string FolderInfoOrDuration
    {
        get
        {
            if (IsParentNavigation) return "";
            if (IsFolder) return $"{FileCount:N0} plików";
            // A folder shows its file count even if Attributes carries a duration; a file without
            // a duration shows nothing.
            if (HasDuration) return Duration;
            return "";
        }
    }

    // Formatted modified date (with time)
    public string FormattedModifiedDate
    {
        get
        {
            if (IsParentNavigation) return "";
            return ModifiedDate?.ToString("dd.MM.yyyy HH:mm") ?? "-";
        }
    }

    // Formatted date (date only)
    public string FormattedDate
    {
        get
        {
            if (IsParentNavigation) return "";
            return ModifiedDate?.ToString("dd.MM.yyyy") ?? "-";
        }
    }

    // Formatted time (time only)
    public string FormattedTime
    {
        get
        {
            if (IsParentNavigation) return "";
            return ModifiedDate?.ToString("HH:mm") ?? "";
        }
    }

    // Icon for the file type (MDL2 glyph string for TextBlock fallback)
    public string Icon => GetIcon();

    // File icon path for ImageIcon (items view)
    public string IconPath => GetIconPath();

    // Type description for sorting
    public string TypeDescription => GetTypeDescription();

    /// <summary>
    /// Extension without the dot. e.g. "MP3" instead of ".mp3". Used in details view.
    /// </summary>
    public string ExtensionDisplay => IsFolder ? "" : Extension?.TrimStart('.').ToUpperInvariant() ?? "";

    /// <summary>
    /// Duration from scan attributes (e.g. "05:23"). Empty if not available.
    /// </summary>
    public string Duration => GetDuration();
    /// <summary>
    /// Re-parses Attributes on every access.
    /// </summary>
    public bool HasDuration => !string.IsNullOrEmpty(Duration);

    /// <summary>
    /// Returns the text after "Duration:" up to the next ';' or the end. For example,
    /// "Rozdzielczość:1920x1080;Duration:05:23" → "05:23". The value itself contains ':', so only
    /// ';' ends it.
    /// </summary>
    private string GetDuration()
    {
        if (string.IsNullOrEmpty(Attributes)) return "";
        // Check if entire attributes string IS the duration (no other attributes)
        if (Attributes.StartsWith("Duration:"))
            return Attributes.Substring("Duration:".Length);
        // Check if Duration appears after other attributes (e.g. "Rozdzielczość:1920x1080;Duration:05:23")
        var idx = Attributes.IndexOf("Duration:");
        if (idx >= 0)
        {
            var start = idx + "Duration:".Length;
            var end = Attributes.IndexOf(';', start);
            // Duration is the last pair, so it runs to the end of the string.
            if (end < 0) end = Attributes.Length;
            return Attributes.Substring(start, end - start);
        }
        return "";
    }

    /// <summary>
    /// Returns alternating row background color brush.
    /// </summary>
    public Microsoft.UI.Xaml.Media.SolidColorBrush RowBackground
    {
        get
        {
            // Odd RowIndex gets the light tint and even gets white; a new brush is created on
            // every read.
            if (RowIndex % 2 != 0)
                return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 245, 245, 248));
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
        }
    }

    /// <summary>
    /// Returns the name color brush from user settings based on file type.
    /// </summary>
    public Microsoft.UI.Xaml.Media.SolidColorBrush NameBrush
    {
        get
        {
            // ColorSettings is static and shared by all entries. While it is unset, a default
            // FileTypeColors is built on each read.
            var colors = ColorSettings ?? new FileTypeColors();
            var fileType = EntryType;
            var hex = colors.GetTextColorForType(fileType);
            return ParseColorBrush(hex);
        }
    }

    /// <summary>
    /// Returns FontWeight name for the entry (semi-bold for folders).
    /// </summary>
    public string FolderFontWeightName => IsFolder ? "SemiBold" : "Normal";

    /// <summary>
    /// Accepts only "#RRGGBB" or "RRGGBB". Any other length, non-hex digits or a null string (its
    /// exception is caught) yields opaque white. Alpha is always 255.
    /// </summary>
    private static Microsoft.UI.Xaml.Media.SolidColorBrush ParseColorBrush(string hex)
    {
        try
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
            {
                var r = Convert.ToByte(hex.Substring(0, 2), 16);
                var g = Convert.ToByte(hex.Substring(2, 2), 16);
                var b = Convert.ToByte(hex.Substring(4, 2), 16);
                return new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, r, g, b));
            }
        }
        catch { }
        return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
    }

    private static string FormatSize(long bytes)
    {
        // Same scaling as Disk.FormatSize: 1536 → "1.5 KB", 5368709120 → "5 GB". Values of 1024 TB
        // and above stay in TB.
        if (bytes == 0) return "0 B";
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        int order = 0;
        double size = bytes;
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }
        return $"{size:0.##} {sizes[order]}";
    }

    /// <summary>
    /// One setting for every FileEntry; NameBrush reads it on each access, and null means defaults.
    /// </summary>
    public static FileTypeColors? ColorSettings { get; set; }

    // Cached thumbnail path
    private string? _thumbnailPathCache;
    /// <summary>
    /// The thumbnail and audio preview lookups touch the file system once per instance. A file
    /// created afterwards is not seen by this instance.
    /// </summary>
    private bool _thumbnailPathChecked;
    private string? _audioPreviewPathCache;
    private bool _audioPreviewPathChecked;

    /// <summary>
    /// Returns the path to the thumbnail for image files, or null if no thumbnail exists.
    /// </summary>
    public string? ThumbnailPath
    {
        get
        {
            // The flag lets a null result be cached too, so a missing thumbnail is not probed
            // again.
            if (!_thumbnailPathChecked)
            {
                _thumbnailPathCache = GetThumbnailPath();
                _thumbnailPathChecked = true;
            }
            return _thumbnailPathCache;
        }
    }

    /// <summary>
    /// Returns true if this file has a thumbnail available.
    /// </summary>
    public bool HasThumbnail => ThumbnailPath != null;

    /// <summary>
    /// Returns the path to the audio preview (M4A) if this audio file has a preview.
    /// </summary>
    public string? AudioPreviewPath
    {
        get
        {
            if (!_audioPreviewPathChecked)
            {
                _audioPreviewPathCache = GetAudioPreviewPath();
                _audioPreviewPathChecked = true;
            }
            return _audioPreviewPathCache;
        }
    }

    /// <summary>
    /// Returns true if this file has an audio preview.
    /// </summary>
    public bool HasAudioPreview => AudioPreviewPath != null;
    /// <summary>Inverse of HasAudioPreview.</summary>
    public bool NoAudioPreview => AudioPreviewPath == null;

    /// <summary>
    /// Returns the path to the video thumbnail.
    /// </summary>
    public string? VideoThumbnailPath => GetVideoThumbnailPath();

    /// <summary>
    /// Returns true if this video file has a thumbnail available.
    /// </summary>
    public bool HasVideoThumbnail => VideoThumbnailPath != null;

    /// <summary>
    /// Unified display image path - returns image thumbnail, video thumbnail, or file type icon.
    /// </summary>
    public string DisplayImagePath => ThumbnailPath ?? VideoThumbnailPath ?? IconPath;

    /// <summary>
    /// Returns the FileType based on extension (works for TreeView and ListView).
    /// </summary>
    public FileType EntryType => IsFolder ? FileType.Folder : FileTypeHelper.GetFileType(Extension);

    private string GetIcon()
    {
        // The extension list here is narrower than GetIconPath's, so some extensions get the
        // default glyph here but a specific image there.
        if (IsParentNavigation) return "\uE72B";
        if (IsFolder) return "\uE8B7";
        // Matching is case-insensitive; a null Extension reaches only the default arm.
        return Extension?.ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".webp" or ".svg" or ".ico" => "\uEB9F",
            ".raw" or ".cr2" or ".nef" or ".arw" => "\uE722",
            ".mp4" or ".avi" or ".mkv" or ".mov" or ".wmv" or ".flv" or ".webm" or ".m4v" => "\uE714",
            ".mp3" or ".wav" or ".flac" or ".aac" or ".ogg" or ".m4a" or ".wma" or ".cda" => "\uE8D6",
            ".pdf" => "\uEA90",
            ".doc" or ".docx" or ".odt" or ".rtf" => "\uE8A5",
            ".xls" or ".xlsx" or ".csv" => "\uE80A",
            ".ppt" or ".pptx" => "\uE8A1",
            ".txt" or ".md" => "\uE8A5",
            ".zip" or ".rar" or ".7z" or ".tar" or ".gz" or ".bz2" => "\uE7B8",
            ".py" or ".js" or ".ts" or ".html" or ".css" or ".java" or ".cpp"
                or ".c" or ".h" or ".cs" => "\uE943",
            ".json" or ".xml" or ".yaml" or ".yml" => "\uE8A5",
            ".exe" or ".msi" or ".bat" or ".cmd" or ".ps1" or ".sh" => "\uE756",
            ".iso" or ".img" => "\uE958",
            ".db" or ".sqlite" or ".mdb" => "\uE8F1",
            _ => "\uE8A5"
        };
    }

    private string GetTypeDescription()
    {
        if (IsFolder) return "Folder";
        if (string.IsNullOrEmpty(Extension)) return "File";
        // ".mp3" → "MP3 File"; no extension gives "File".
        return Extension.ToUpperInvariant().TrimStart('.') + " File";
    }

    /// <summary>
    /// The Id 0 drive row must be tested before the general IsFolder case, or it would get the
    /// folder icon.
    /// </summary>
    private string GetIconPath()
    {
        // ".." parent navigation row
        if (IsParentNavigation)
            return "ms-appx:///Assets/folder.png";

        // Virtual drive row (Id=0, IsFolder=true)
        if (Id == 0 && IsFolder)
            return "ms-appx:///Assets/drivers/internal_hdd.png";

        // Regular folder
        if (IsFolder)
            return "ms-appx:///Assets/folder.png";

        // Matching is lower-cased with the leading dot; a null Extension gets the blank file icon.
        var ext = Extension?.ToLowerInvariant();
        return ext switch
        {
            // Images
            ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".webp" or ".svg" or ".ico" or ".raw" or ".cr2" or ".nef" or ".arw" or ".tiff" or ".tif" or ".psd" => "ms-appx:///Assets/image.png",
            // Video
            ".mp4" or ".avi" or ".mkv" or ".mov" or ".wmv" or ".flv" or ".webm" or ".m4v" or ".mpeg" or ".mpg" or ".3gp" => "ms-appx:///Assets/video.png",
            // Audio
            ".mp3" or ".wav" or ".flac" or ".aac" or ".ogg" or ".m4a" or ".wma" or ".opus" or ".aiff" or ".cda" => "ms-appx:///Assets/music.png",
            // Documents
            ".pdf" => "ms-appx:///Assets/pdf.png",
            ".doc" or ".docx" or ".odt" or ".rtf" => "ms-appx:///Assets/word.png",
            ".xls" or ".xlsx" or ".csv" => "ms-appx:///Assets/excel.png",
            ".txt" or ".md" or ".log" => "ms-appx:///Assets/text.png",
            // Archives
            ".zip" or ".rar" or ".7z" or ".tar" or ".gz" or ".bz2" or ".xz" or ".cab" => "ms-appx:///Assets/zip.png",
            // Code
            ".py" or ".js" or ".ts" or ".html" or ".css" or ".java" or ".cpp"
                or ".c" or ".h" or ".cs" or ".json" or ".xml" or ".yaml" or ".yml"
                or ".sql" or ".php" or ".rb" or ".go" or ".rs" or ".swift" => "ms-appx:///Assets/code.png",
            // Executables
            ".exe" or ".msi" or ".bat" or ".cmd" or ".ps1" or ".sh" or ".com" => "ms-appx:///Assets/script.png",
            ".dll" => "ms-appx:///Assets/settings.png",
            // Disk images
            ".iso" or ".img" => "ms-appx:///Assets/iso.png",
            // Database
            ".db" or ".sqlite" or ".mdb" => "ms-appx:///Assets/database.png",
            // Fonts
            ".ttf" or ".otf" or ".woff" or ".woff2" or ".eot" => "ms-appx:///Assets/font.png",
            // Email
            ".eml" or ".msg" or ".pst" => "ms-appx:///Assets/email.png",
            // Link
            ".lnk" or ".url" => "ms-appx:///Assets/link.png",
            // Default
            _ => "ms-appx:///Assets/file_blank.png"
        };
    }

    /// <summary>
    /// Returns the path to the thumbnail for image files.
    /// </summary>
    private string? GetThumbnailPath()
    {
        // Non-positive Ids cover the ".." and virtual drive rows, so no disk lookup is made for
        // them.
        if (IsFolder || Id <= 0 || DiskId <= 0) return null;

        // Matching is case-insensitive. The path built below must agree with whatever writes image
        // thumbnails.
        var imageExts = new HashSet<string> { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp", ".tiff", ".tif" };
        if (Extension == null || !imageExts.Contains(Extension.ToLowerInvariant())) return null;

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Layout is %LOCALAPPDATA%\DiskCatalog\Thumbnails\{DiskId}\{Id}.jpg; for example, disk 3,
        // file 42 → …\Thumbnails\3\42.jpg.
        var thumbnailPath = System.IO.Path.Combine(appData, "DiskCatalog", "Thumbnails", DiskId.ToString(), $"{Id}.jpg");

        if (!System.IO.File.Exists(thumbnailPath)) return null;

        return thumbnailPath;
    }

    /// <summary>
    /// Returns the path to the audio preview (M4A) file.
    /// </summary>
    private string? GetAudioPreviewPath()
    {
        if (IsFolder || Id <= 0 || DiskId <= 0) return null;

        var audioExts = new HashSet<string> { ".mp3", ".wav", ".wma", ".m4a", ".aac", ".ogg", ".flac", ".aiff", ".aif", ".cda" };
        if (Extension == null || !audioExts.Contains(Extension.ToLowerInvariant())) return null;

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Same layout under AudioPreviews with an .m4a name; .aif is accepted here but has no arm
        // in GetIconPath.
        var previewPath = System.IO.Path.Combine(appData, "DiskCatalog", "AudioPreviews", DiskId.ToString(), $"{Id}.m4a");

        if (!System.IO.File.Exists(previewPath)) return null;

        return previewPath;
    }

    private string? GetVideoThumbnailPath()
    {
        if (IsFolder || Id <= 0 || DiskId <= 0) return null;

        // Must stay in step with VideoThumbnailService.SupportedExtensions, or a generated
        // thumbnail for a missing type is never shown.
        var videoExts = new HashSet<string> { ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".mpeg", ".mpg", ".3gp" };
        if (Extension == null || !videoExts.Contains(Extension.ToLowerInvariant())) return null;

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Same path that VideoThumbnailService writes, VideoThumbnails\{DiskId}\{Id}.jpg. Not
        // cached, so every read of VideoThumbnailPath checks the disk.
        var thumbnailPath = System.IO.Path.Combine(appData, "DiskCatalog", "VideoThumbnails", DiskId.ToString(), $"{Id}.jpg");

        if (!System.IO.File.Exists(thumbnailPath)) return null;

        return thumbnailPath;
    }
}
