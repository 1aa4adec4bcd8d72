using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;

namespace DiskCatalog.Services;

/// <summary>
/// Krótkie podglądy audio (M4A/AAC) zapisywane tam, gdzie szuka ich FileEntry.AudioPreviewPath:
/// %LOCALAPPDATA%\DiskCatalog\AudioPreviews\{diskId}\{fileId}.m4a.
/// Podgląd trwa 30 s: od 30. sekundy, gdy utwór ma co najmniej minutę, inaczej od początku.
/// Kodowanie robi Windows (Windows.Media.Transcoding); na innych systemach podglądu nie ma (null).
/// </summary>
public class AudioPreviewService
{
    /// <summary>
    /// Formaty, które dekoduje Media Foundation w Windows (.ogg wymaga Web Media Extensions).
    /// .cda to tylko skróty do ścieżek płyty (podglądy ścieżek robi AudioCdService), a AIFF Windows nie dekoduje.
    /// </summary>
    private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".mp3", ".wav", ".wma", ".m4a", ".aac", ".flac", ".ogg"
    };

    internal static readonly TimeSpan PreviewLength = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Czy dla pliku o tym rozszerzeniu robi się podgląd.
    /// </summary>
    public static bool IsSupportedAudio(string? extension) =>
        !string.IsNullOrEmpty(extension) && SupportedExtensions.Contains(extension);

    /// <summary>
    /// Zapisuje 30-sekundowy podgląd M4A; zwraca jego ścieżkę albo null (błąd, format nieobsługiwany, nie Windows).
    /// </summary>
    public Task<string?> GeneratePreviewAsync(string audioPath, long diskId, long fileId) =>
        OperatingSystem.IsWindows()
            ? TranscodeToPreviewAsync(audioPath, diskId, fileId, trim: true)
            : Task.FromResult<string?>(null);

    /// <summary>
    /// Koduje plik audio do M4A w miejscu podglądu; z trim: true bierze 30 s jak w opisie klasy. Tylko Windows.
    /// </summary>
    internal static async Task<string?> TranscodeToPreviewAsync(string sourcePath, long diskId, long fileId, bool trim)
    {
        var previewFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DiskCatalog", "AudioPreviews", diskId.ToString());
        var previewPath = Path.Combine(previewFolder, $"{fileId}.m4a");

        try
        {
            var source = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(sourcePath));
            var transcoder = new MediaTranscoder();

            if (trim)
            {
                var duration = (await source.Properties.GetMusicPropertiesAsync()).Duration;
                var start = duration >= 2 * PreviewLength ? PreviewLength : TimeSpan.Zero;
                transcoder.TrimStartTime = start;
                // TrimStopTime: chwila końca liczona od początku pliku
                if (duration == TimeSpan.Zero || duration > start + PreviewLength)
                    transcoder.TrimStopTime = start + PreviewLength;
            }

            Directory.CreateDirectory(previewFolder);
            var folder = await StorageFolder.GetFolderFromPathAsync(previewFolder);
            var target = await folder.CreateFileAsync(Path.GetFileName(previewPath), CreationCollisionOption.ReplaceExisting);

            var profile = MediaEncodingProfile.CreateM4a(AudioEncodingQuality.Medium);
            var prepared = await transcoder.PrepareFileTranscodeAsync(source, target, profile);
            if (!prepared.CanTranscode)
            {
                File.Delete(previewPath);
                return null;
            }

            await prepared.TranscodeAsync();
            return previewPath;
        }
        catch
        {
            try { File.Delete(previewPath); } catch { }
            return null;
        }
    }
}
