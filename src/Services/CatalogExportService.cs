using System.IO.Compression;
using System.Text.Json;
using DiskCatalog.Models;

namespace DiskCatalog.Services;

/// <summary>
/// The compressed disk export (.dce): the export data as JSON, Brotli-compressed.
/// </summary>
public static class CatalogExportService
{
    public static byte[] CompressToBrotli(DiskExportData exportData)
    {
        using var output = new MemoryStream();
        using (var brotli = new BrotliStream(output, CompressionLevel.Optimal))
        {
            JsonSerializer.Serialize(brotli, exportData);
        }
        return output.ToArray();
    }
}
