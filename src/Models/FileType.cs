/*
 * Classifies file extensions into a fixed set of categories. The static constructor fills one
 * shared case-insensitive map before first use, and GetFileType normalizes its input to a leading
 * dot and looks it up. Null, empty and unmapped extensions give Unknown, and Folder is never put
 * in the map, so GetFileType never returns it.
 */
namespace DiskCatalog.Models;

public enum FileType
{
    Unknown,
    Folder,
    Image,
    Video,
    Audio,
    Document,
    Text,
    Archive,
    Code,
    Executable,
    DiskImage,
    Database
}

public static class FileTypeHelper
{
    private static readonly Dictionary<string, FileType> ByExtension = new(StringComparer.OrdinalIgnoreCase);

    static FileTypeHelper()
    {
        Add(FileType.Image, ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg", ".ico", ".raw", ".cr2", ".nef", ".arw", ".tiff", ".tif", ".psd", ".heic");
        Add(FileType.Video, ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".mpeg", ".mpg", ".3gp");
        Add(FileType.Audio, ".mp3", ".wav", ".flac", ".aac", ".ogg", ".m4a", ".wma", ".opus", ".aiff", ".aif", ".cda");
        Add(FileType.Document, ".pdf", ".doc", ".docx", ".odt", ".rtf", ".xls", ".xlsx", ".csv", ".ppt", ".pptx", ".ods", ".odp", ".epub");
        Add(FileType.Text, ".txt", ".md", ".log", ".nfo");
        Add(FileType.Archive, ".zip", ".rar", ".7z", ".tar", ".gz", ".bz2", ".xz", ".cab");
        Add(FileType.Code, ".py", ".js", ".ts", ".html", ".htm", ".css", ".java", ".cpp", ".c", ".h", ".cs", ".json", ".xml", ".yaml", ".yml", ".sql", ".php", ".rb", ".go", ".rs", ".swift");
        Add(FileType.Executable, ".exe", ".msi", ".bat", ".cmd", ".ps1", ".sh", ".com", ".dll");
        Add(FileType.DiskImage, ".iso", ".img", ".vhd", ".vhdx", ".vmdk");
        Add(FileType.Database, ".db", ".sqlite", ".mdb", ".accdb");
    }

    /// <summary>
    /// Uses the indexer, so an extension passed twice is not an error: the later Add call wins.
    /// </summary>
    private static void Add(FileType type, params string[] extensions)
    {
        foreach (var ext in extensions)
            ByExtension[ext] = type;
    }

    /// <summary>Sorts an extension (with or without the dot) into its file type.</summary>
    public static FileType GetFileType(string? extension)
    {
        if (string.IsNullOrEmpty(extension)) return FileType.Unknown;
        // Only the dot is added and nothing is trimmed, so "mp3" and "MP3" become ".mp3" and
        // ".MP3" and map to Audio, while " mp3" stays Unknown.
        var ext = extension.StartsWith('.') ? extension : "." + extension;
        return ByExtension.TryGetValue(ext, out var type) ? type : FileType.Unknown;
    }
}
