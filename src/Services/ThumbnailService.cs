using DiskCatalog.Models;
using SkiaSharp;

namespace DiskCatalog.Services;

/// <summary>
/// Miniatury obrazów (JPEG, SkiaSharp) zapisywane tam, gdzie szuka ich FileEntry.ThumbnailPath:
/// %LOCALAPPDATA%\DiskCatalog\Thumbnails\{diskId}\{fileId}.jpg.
/// </summary>
public class ThumbnailService
{
    /// <summary>
    /// Rozszerzenia z listy FileEntry, które SkiaSharp umie zdekodować (bez .tif/.tiff: Skia nie ma dekodera TIFF).
    /// </summary>
    private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp"
    };

    private const int JpegQuality = 85;

    private readonly string _thumbnailFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DiskCatalog", "Thumbnails");

    private int _maxSize = GetMaxSize(ThumbnailQuality.Low);

    /// <summary>
    /// Czy z pliku o tym rozszerzeniu da się zrobić miniaturę.
    /// </summary>
    public static bool IsSupportedImage(string? extension) =>
        !string.IsNullOrEmpty(extension) && SupportedExtensions.Contains(extension);

    /// <summary>
    /// Ustawia bok kwadratu, w który mieści się miniatura: Low 128, Medium 256, High 512 px.
    /// </summary>
    public void SetQuality(ThumbnailQuality quality) => _maxSize = GetMaxSize(quality);

    /// <summary>
    /// Zapisuje miniaturę obrazu; zwraca jej ścieżkę albo null, gdy pliku nie da się zdekodować.
    /// </summary>
    public Task<string?> GenerateThumbnailAsync(string imagePath, long diskId, long fileId)
    {
        var maxSize = _maxSize;
        return Task.Run(() => GenerateThumbnail(imagePath, diskId, fileId, maxSize));
    }

    private static int GetMaxSize(ThumbnailQuality quality) => quality switch
    {
        ThumbnailQuality.High => 512,
        ThumbnailQuality.Medium => 256,
        _ => 128
    };

    private string? GenerateThumbnail(string imagePath, long diskId, long fileId, int maxSize)
    {
        try
        {
            using var codec = SKCodec.Create(imagePath);
            if (codec == null) return null;

            // Skala dopasowania do kwadratu maxSize × maxSize, bez powiększania
            var (width, height) = (codec.Info.Width, codec.Info.Height);
            var scale = Math.Min(1f, (float)maxSize / Math.Max(width, height));
            var targetWidth = Math.Max(1, (int)Math.Round(width * scale));
            var targetHeight = Math.Max(1, (int)Math.Round(height * scale));

            // JPEG dekoduje się od razu w mniejszej skali (1/2, 1/4, 1/8), inne formaty w pełnym rozmiarze
            var decodeSize = codec.GetScaledDimensions(scale);
            using var decoded = SKBitmap.Decode(codec, new SKImageInfo(decodeSize.Width, decodeSize.Height));
            if (decoded == null) return null;

            // Białe tło pod przezroczystymi pikselami (JPEG nie ma kanału alfa)
            using var thumbnail = new SKBitmap(targetWidth, targetHeight);
            using (var canvas = new SKCanvas(thumbnail))
            using (var image = SKImage.FromBitmap(decoded))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawImage(image, new SKRect(0, 0, targetWidth, targetHeight),
                    new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            }

            using var data = thumbnail.Encode(SKEncodedImageFormat.Jpeg, JpegQuality);
            if (data == null) return null;

            var diskFolder = Path.Combine(_thumbnailFolder, diskId.ToString());
            Directory.CreateDirectory(diskFolder);
            var thumbnailPath = Path.Combine(diskFolder, $"{fileId}.jpg");

            using (var stream = File.Create(thumbnailPath))
            {
                data.SaveTo(stream);
            }

            return thumbnailPath;
        }
        catch
        {
            return null;
        }
    }
}
