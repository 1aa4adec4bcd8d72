/*
 * Carries one disk and its entries in a flat, serializable form. CatalogExportService writes an
 * instance to JSON with System.Text.Json and Brotli-compresses it, so the property names here are
 * the keys of the exported file.
 */
namespace DiskCatalog.Models;

/// <summary>
/// A whole disk as exported by the main window's Export button (.dce or .json).
/// </summary>
public class DiskExportData
{
    public string DiskName { get; set; } = string.Empty;
    public string DiskPath { get; set; } = string.Empty;
    public string? VolumeSerial { get; set; }
    public string? Label { get; set; }
    public string? Notes { get; set; }
    public long TotalSize { get; set; }
    public int TotalFiles { get; set; }
    public int TotalFolders { get; set; }
    /// <summary>
    /// Not nullable, so an unset value is written as DateTime's default rather than omitted.
    /// </summary>
    public DateTime ExportDate { get; set; }
    public List<FileExportData> Files { get; set; } = [];
    public List<FolderExportData> Folders { get; set; } = [];
}

/// <summary>
/// One element of DiskExportData.Files; entries with IsFolder set describe folders rather than
/// files.
/// </summary>
public class FileExportData
{
    public string FileName { get; set; } = string.Empty;
    public string? Extension { get; set; }
    public long Size { get; set; }
    public DateTime? Modified { get; set; }
    public bool IsFolder { get; set; }
    public string Path { get; set; } = string.Empty;
    public string RelativePath { get; set; } = string.Empty;
    public int Depth { get; set; }
    public long? ParentId { get; set; }
}

public class FolderExportData
{
    public string FolderName { get; set; } = string.Empty;
    public long? ParentFolder { get; set; }
    public string BasePath { get; set; } = string.Empty;
    public int FileCount { get; set; }
    public long TotalSize { get; set; }
}
