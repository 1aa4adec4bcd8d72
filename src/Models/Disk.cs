/*
 * Maps each storage media kind to an icon file name, a fixed Polish label or a localized label,
 * and describes one scanned disk with its size, counts, scan time and notes. Disk builds its
 * display strings from its stored values and calls the helper for its icon path and media label,
 * so the helper's switch arms decide what a disk shows. Sizes become text through FormatSize,
 * which is internal so other code in the assembly can reuse it.
 */
using System;

namespace DiskCatalog.Models;

/// <summary>
/// Helper methods for the MediaType of physical media/storage devices.
/// </summary>
public static class MediaTypeHelper
{
    /// <summary>
    /// Returns the icon file name for a given MediaType.
    /// </summary>
    public static string GetIconFileName(MediaType mediaType)
    {
        // Any value not listed, including Other, falls to a default file name that differs from
        // the InternalHDD one.
        return mediaType switch
        {
            MediaType.InternalHDD => "internal_hdd.png",
            MediaType.ExternalHDD => "external_hdd.png",
            MediaType.SSD => "ssd_drive.png",
            MediaType.USBPendrive => "usb_pendrive.png",
            MediaType.SDCard => "sd_card.png",
            MediaType.CDDisc => "cd_disc.png",
            MediaType.DVDDisc => "dvd_disc.png",
            MediaType.BluRayDisc => "bluray_disc.png",
            MediaType.Smartphone => "smartphone.png",
            MediaType.NetworkDrive => "network_drive.png",
            MediaType.MemoryModule => "memory_module.png",
            _ => "hdd_internal_blue.png"
        };
    }

    /// <summary>
    /// Returns the display name for a given MediaType.
    /// </summary>
    public static string GetDisplayName(MediaType mediaType) => mediaType switch
    {
        MediaType.InternalHDD => "HDD wewnętrzny",
        MediaType.ExternalHDD => "HDD zewnętrzny",
        MediaType.SSD => "Dysk SSD",
        MediaType.USBPendrive => "Pendrive",
        MediaType.SDCard => "Karta SD",
        MediaType.CDDisc => "Płyta CD",
        MediaType.DVDDisc => "Płyta DVD",
        MediaType.BluRayDisc => "Blu-Ray",
        MediaType.Smartphone => "Smartfon",
        MediaType.NetworkDrive => "Dysk sieciowy",
        MediaType.MemoryModule => "Pamięć",
        _ => "Inny",
    };

    /// <summary>
    /// Reads resource keys formed as MediaType_ plus the member name through the service indexer;
    /// unlisted values use the MediaType_Other key.
    /// </summary>
    public static string GetLocalizedDisplayName(MediaType mediaType, DiskCatalog.Services.LocalizationService loc) => mediaType switch
    {
        MediaType.InternalHDD => loc["MediaType_InternalHDD"],
        MediaType.ExternalHDD => loc["MediaType_ExternalHDD"],
        MediaType.SSD => loc["MediaType_SSD"],
        MediaType.USBPendrive => loc["MediaType_USBPendrive"],
        MediaType.SDCard => loc["MediaType_SDCard"],
        MediaType.CDDisc => loc["MediaType_CDDisc"],
        MediaType.DVDDisc => loc["MediaType_DVDDisc"],
        MediaType.BluRayDisc => loc["MediaType_BluRayDisc"],
        MediaType.Smartphone => loc["MediaType_Smartphone"],
        MediaType.NetworkDrive => loc["MediaType_NetworkDrive"],
        MediaType.MemoryModule => loc["MediaType_MemoryModule"],
        _ => loc["MediaType_Other"],
    };

    /// <summary>
    /// Returns a new array of twelve media types in a fixed order with Other last; a type missing
    /// here will not be offered by code that iterates this list.
    /// </summary>
    public static MediaType[] GetAllTypes() => new[]
    {
        MediaType.InternalHDD, MediaType.ExternalHDD, MediaType.SSD,
        MediaType.USBPendrive, MediaType.SDCard, MediaType.CDDisc,
        MediaType.DVDDisc, MediaType.BluRayDisc, MediaType.Smartphone,
        MediaType.NetworkDrive, MediaType.MemoryModule, MediaType.Other
    };
}

/// <summary>
/// The settable properties are plain storage, while the read-only ones below recompute display text
/// on every read, so they follow any later change to the stored values.
/// </summary>
public class Disk
{
    public string Name { get; set; } = string.Empty;
    public string OriginalPath { get; set; } = string.Empty;
    public long Id { get; set; }
    public string VolumeLabel { get; set; }
    public string VolumeSerial { get; set; }
    public long TotalSize { get; set; }
    public int TotalFiles { get; set; }
    public int TotalFolders { get; set; }
    public DateTime? ScanDate { get; set; }
    public int ScanDurationSeconds { get; set; }
    public string Category { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// Both timestamps default to local time at construction, so an object built without setting
    /// them carries the moment it was created.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
    public string Color { get; set; }
    public MediaType MediaType { get; set; }

    // Formatted
    public string FormattedSize => FormatSize(TotalSize);
    /// <summary>
    /// A null ScanDate shows as a single dash; otherwise the fixed pattern gives year-month-day and
    /// 24-hour time to the minute.
    /// </summary>
    public string FormattedScanDate => ScanDate?.ToString("yyyy-MM-dd HH:mm") ?? "-";
    /// <summary>
    /// N0 uses the current culture's group separator and no decimals, so 12345 may show as 12,345.
    /// </summary>
    public string FileCountDisplay => $"{TotalFiles:N0}";
    public string FolderCountDisplay => $"{TotalFolders:N0}";

    /// <summary>
    /// The scanned root path, or the disk name when no path was stored.
    /// </summary>
    public string RootPathOrName => string.IsNullOrEmpty(OriginalPath) ? Name : OriginalPath;

    /// <summary>
    /// Returns the icon path for the media type.
    /// </summary>
    public string MediaTypeIconPath => "ms-appx:///Assets/drivers/" + MediaTypeHelper.GetIconFileName(MediaType);

    /// <summary>
    /// Returns the display name for the media type.
    /// </summary>
    public string MediaTypeDisplayName => MediaTypeHelper.GetDisplayName(MediaType);

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the unit reaches TB, then prints at most
    /// two decimals. Example: 1536 becomes 1.5 after one division, giving "1.5 KB"; 0 skips the
    /// loop and gives "0 B"; values of 1024 TB or more stay in TB; negative input never enters the
    /// loop and prints in B.
    /// </summary>
    internal static string FormatSize(long bytes)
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
