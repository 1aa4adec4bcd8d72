namespace DiskCatalog.Services;

/// <summary>
/// Category, description and a suggested application of a file type (FileTypeDescriptionService).
/// </summary>
public record FileTypeInfo(string Category, string Description, string? Application = null);
