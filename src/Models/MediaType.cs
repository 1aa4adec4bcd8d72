namespace DiskCatalog.Models;

/// <summary>
/// Rodzaj nośnika; zapisywany w bazie jako liczba (kolumna media_type, domyślnie 0).
/// </summary>
public enum MediaType
{
    Unknown = 0,
    InternalHDD,
    ExternalHDD,
    SSD,
    USBPendrive,
    SDCard,
    CDDisc,
    DVDDisc,
    BluRayDisc,
    Smartphone,
    NetworkDrive,
    MemoryModule,
    Other
}

/// <summary>
/// Size of the generated image thumbnails.
/// </summary>
public enum ThumbnailQuality
{
    Low,
    Medium,
    High
}
