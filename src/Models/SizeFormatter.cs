namespace DiskCatalog.Models;

/// <summary>
/// Formats byte counts for display (B, KB, MB, GB, TB).
/// </summary>
public static class SizeFormatter
{
    public static string Format(long bytes)
    {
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
}
