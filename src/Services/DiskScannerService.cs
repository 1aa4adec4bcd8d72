/*
 * Catalogs a drive or folder into the database. ScanAsync writes or updates a Disk row, walks the
 * tree on a background thread through the recursive ScanDirectory, and saves FileEntry rows in
 * batches. It can then produce image thumbnails, audio previews and video frames for the saved
 * entries, and it records statistics, scan history and a diff against the previous file list.
 * ScanAudioCdAsync follows the same outline for an audio CD, turning each track into a root-level
 * .cda entry. Both methods share the _cts and _currentScanDiskId fields, which tie Cancel() and
 * the rollback in the catch blocks to the running scan. A rescan keeps the old rows until the new
 * ones are in, then removes them by file id; on failure the new rows go and the old Disk record is
 * written back.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using DiskCatalog.Models;
using Microsoft.Win32;

namespace DiskCatalog.Services;

/// <summary>
/// Mutable progress state for one scan. The same instance is passed to every ProgressChanged call,
/// so a handler sees it keep changing after the call returns; the counters are incremented under
/// the scanner's _lock.
/// </summary>
public class ScanProgress
{
    public int FilesScanned { get; set; }
    public int FoldersScanned { get; set; }
    /// <summary>
    /// Sum of file sizes as read by GetSafeSize, so files whose length can't be read add 0.
    /// </summary>
    public long BytesScanned { get; set; }
    /// <summary>
    /// Holds the relative path of the last folder found, a CD track name, or a status text while a
    /// generation phase runs.
    /// </summary>
    public string CurrentPath { get; set; } = string.Empty;
    public int ThumbnailsGenerated { get; set; }
    /// <summary>
    /// Set once when the thumbnail phase starts; ThumbnailsGenerated counts only non-null results,
    /// so it can end below this total.
    /// </summary>
    public int TotalImagesToProcess { get; set; }
    /// <summary>
    /// True only while the thumbnail loop runs, then reset to false.
    /// </summary>
    public bool IsGeneratingThumbnails { get; set; }

    // Audio
    public int AudioPreviewsGenerated { get; set; }
    /// <summary>
    /// Set once at the start of the audio phase, from the queued file count or the CD track count.
    /// </summary>
    public int TotalAudioToProcess { get; set; }
    public bool IsGeneratingAudioPreviews { get; set; }

    // Video
    public int VideoThumbnailsGenerated { get; set; }
    /// <summary>
    /// Set only when the video phase actually runs, which also needs the video service to be
    /// available.
    /// </summary>
    public int TotalVideosToProcess { get; set; }
    public bool IsGeneratingVideoThumbnails { get; set; }
}

/// <summary>
/// Outcome returned by both scan methods, which catch their exceptions instead of throwing.
/// Cancellation gives Success false with WasCancelled true; other failures, or a disc that isn't an
/// audio CD, give Success false with ErrorMessage set.
/// </summary>
public class ScanResult
{
    public bool Success { get; set; }
    public bool WasCancelled { get; set; }
    public int TotalFiles { get; set; }
    public int TotalFolders { get; set; }
    public long TotalSize { get; set; }
    /// <summary>
    /// Whole seconds, truncated: 59.9 s becomes 59.
    /// </summary>
    public int DurationSeconds { get; set; }
    public int ThumbnailsGenerated { get; set; }
    public int AudioPreviewsGenerated { get; set; }
    public int VideoThumbnailsGenerated { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Per-entry messages from the directory walk; copied in only when ScanAsync succeeds, and left
    /// empty by the CD scan.
    /// </summary>
    public List<string> Errors { get; set; } = new();
}

public class DiskScannerService
{
    private readonly DatabaseService _db;
    private readonly AppSettings _settings;
    private readonly ThumbnailService _thumbnailService;
    private readonly AudioPreviewService _audioPreviewService;
    private readonly VideoThumbnailService _videoThumbnailService;
    private readonly AudioCdService _audioCdService;
    /// <summary>
    /// Replaced at the start of every scan by a source linked to the caller's token, so Cancel()
    /// reaches only the latest scan; before the first scan it is null and Cancel() does nothing.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Set once the Disk row for the scan is written, and cleared after old files are deleted and
    /// in finally; the catch blocks roll back only while it has a value.
    /// </summary>
    private long? _currentScanDiskId;
    /// <summary>
    /// Guards the increments of the shared ScanProgress counters.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// During the directory walk this is raised on the thread-pool thread running ScanDirectory, so
    /// handlers can't assume the caller's thread.
    /// </summary>
    public event Action<ScanProgress>? ProgressChanged;

    /// <summary>
    /// When false, videos are still queued during the scan but the video phase is skipped.
    /// </summary>
    public bool IsVideoThumbnailAvailable => _videoThumbnailService.IsVideoThumbnailAvailable;

    /// <summary>
    /// Only the database and settings are injected; the media helper services are created here, one
    /// set per scanner.
    /// </summary>
    public DiskScannerService(DatabaseService db, AppSettings settings)
    {
        _db = db;
        _settings = settings;
        _thumbnailService = new ThumbnailService();
        _audioPreviewService = new AudioPreviewService();
        _videoThumbnailService = new VideoThumbnailService();
        _audioCdService = new AudioCdService();
    }

    public bool IsAudioCd(string path) => AudioCdService.IsAudioCd(path);

    public AudioCdInfo? GetAudioCdInfo(string path) => _audioCdService.GetAudioCdInfo(path);

    /// <summary>
    /// Scans path into the catalog under diskName, which is the key for finding an earlier scan; a
    /// matching name turns this into a rescan of that Disk row. Media generation runs only for the
    /// kinds whose flag is set.
    /// </summary>
    public async Task<ScanResult> ScanAsync(
        string path,
        string diskName,
        string? category = null,
        string? notes = null,
        string? color = null,
        bool generateThumbnails = false,
        bool generateAudioPreviews = false,
        bool generateVideoThumbnails = false,
        MediaType mediaType = MediaType.ExternalHDD,
        ThumbnailQuality thumbnailQuality = ThumbnailQuality.Low,
        CancellationToken cancellationToken = default)
    {
        // Utwórz połączony token anulowania (użytkownik + metoda Cancel())
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        var result = new ScanResult();
        var stopwatch = Stopwatch.StartNew();
        var progress = new ScanProgress();
        var errors = new List<string>();
        // Decides later whether a failure deletes the whole Disk row or restores the earlier scan.
        bool isNewDisk = false;
        Disk? existingDisk = null;
        // Highest file id in the whole table before this scan; rows of this disk at or below it
        // are the old scan, rows above it are the new one.
        long previousMaxFileId = 0;

        try
        {
            // Get volume label and serial
            var (volumeLabel, volumeSerial) = GetVolumeInfo(path);

            // Sprawdź czy dysk już istnieje
            existingDisk = await _db.GetDiskByNameAsync(diskName);
            // previousFiles, read just below, stays null for a new disk, and that later skips the
            // change diff.
            isNewDisk = existingDisk == null;

            // Pliki z poprzedniego skanu - do historii zmian
            var previousFiles = existingDisk != null ? await _db.GetAllFilePathsForDiskAsync(existingDisk.Id) : null;

            if (existingDisk != null)
            {
                // Stare dane zostają do udanego końca skanu (usuwane niżej)
                previousMaxFileId = await _db.GetMaxFileIdAsync();
            }

            // Zapisz dysk
            var disk = new Disk
            {
                Id = existingDisk?.Id ?? 0,
                Name = diskName,
                VolumeLabel = volumeLabel,
                VolumeSerial = volumeSerial,
                OriginalPath = path,
                Category = category,
                Notes = notes,
                Color = color,
                MediaType = mediaType,
                ScanDate = DateTime.Now
            };

            long diskId;

            // The existing row keeps its id and is overwritten now with the new metadata, so old
            // and new file rows share one DiskId until cleanup; rollback writes existingDisk back.
            if (existingDisk != null)
            {
                disk.Id = existingDisk.Id;
                await _db.UpdateDiskAsync(disk);
                diskId = existingDisk.Id;
            }
            else
            {
                // A new disk gets its id from the insert, and all file rows of this scan point to
                // it.
                diskId = await _db.InsertDiskAsync(disk);
                disk.Id = diskId;
            }

            // Store diskId for cleanup on cancellation
            _currentScanDiskId = diskId;

            // Scan directory
            var basePath = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Buffer shared with ScanDirectory. It is flushed every 5000 entries, so after the
            // walk it holds only the entries not yet inserted.
            var files = new List<FileEntry>();
            // Filled during the walk with relative folder path mapped to the folder's id.
            var folderIdMap = new Dictionary<string, long>(); // path -> folderId

            var imagesToProcess = new List<(string FilePath, long FileEntryId)>();
            var audioToProcess = new List<(string FilePath, long FileEntryId)>();
            var videosToProcess = new List<(string FilePath, long FileEntryId)>();
            // When false, no media list is filled, neither here nor in ScanDirectory.
            bool collectMedia = generateThumbnails || generateAudioPreviews || generateVideoThumbnails;

            // Run scanning on background thread
            await Task.Run(() =>
            {
                // ScanDirectory blocks on database calls with Wait, so running it through Task.Run
                // keeps the caller's thread free; if the token is already cancelled, awaiting the
                // task throws OperationCanceledException.
                ScanDirectory(
                    path, basePath, diskId, null, 0, files, folderIdMap, progress, errors,
                    collectMedia, generateThumbnails, generateAudioPreviews, generateVideoThumbnails,
                    imagesToProcess, audioToProcess, videosToProcess, _cts.Token);
            }, _cts.Token);

            // ScanDirectory returns normally when cancelled, so this turns cancellation into the
            // exception that reaches the rollback catch.
            _cts.Token.ThrowIfCancellationRequested();

            // Save files in batches
            if (files.Count > 0)
            {
                // Inserts only the leftover entries; earlier batches were inserted and queued for
                // media inside ScanDirectory and then cleared, so each file is queued once.
                await _db.InsertFilesAsync(files);

                if (collectMedia)
                {
                    foreach (var file in files)
                    {
                        // Only entries that hold a positive id after the insert are queued,
                        // because generated media are keyed by that id.
                        if (file.Id > 0)
                        {
                            var fullPath = Path.Combine(basePath, file.Path);

                            // The else-if chain puts a file into the first enabled category whose
                            // extension check accepts it, and into no other.
                            if (generateThumbnails && ThumbnailService.IsSupportedImage(file.Extension))
                                imagesToProcess.Add((fullPath, file.Id));
                            else if (generateAudioPreviews && AudioPreviewService.IsSupportedAudio(file.Extension))
                                audioToProcess.Add((fullPath, file.Id));
                            else if (generateVideoThumbnails && VideoThumbnailService.IsSupportedVideo(file.Extension))
                                videosToProcess.Add((fullPath, file.Id));
                        }
                    }
                }
            }

            // Generate thumbnails
            if (generateThumbnails && imagesToProcess.Count > 0)
            {
                // Quality is applied to the thumbnail service before the loop, so it affects every
                // image of this phase.
                _thumbnailService.SetQuality(thumbnailQuality);
                progress.IsGeneratingThumbnails = true;
                progress.TotalImagesToProcess = imagesToProcess.Count;
                progress.CurrentPath = "Generowanie miniatur...";
                ProgressChanged?.Invoke(progress);

                foreach (var (filePath, fileEntryId) in imagesToProcess)
                {
                    // Cancellation here breaks the loop without throwing, so the later phases end
                    // at once and the method still deletes old data, saves statistics and returns
                    // Success true.
                    if (_cts.Token.IsCancellationRequested) break;

                    try
                    {
                        // A failure on one image is caught and ignored; the loop goes on, and
                        // progress is still raised for that file.
                        var thumbnailPath = await _thumbnailService.GenerateThumbnailAsync(
                            filePath, diskId, fileEntryId);

                        if (thumbnailPath != null)
                        {
                            lock (_lock)
                            {
                                progress.ThumbnailsGenerated++;
                            }
                        }
                    }
                    catch { }

                    // Raised once per image, whether or not a thumbnail came out.
                    ProgressChanged?.Invoke(progress);
                }

                progress.IsGeneratingThumbnails = false;
            }

            // Generate audio previews
            if (generateAudioPreviews && audioToProcess.Count > 0)
            {
                // Same pattern as the thumbnail phase: set totals, raise progress, process each
                // file, count only non-null results.
                progress.IsGeneratingAudioPreviews = true;
                progress.TotalAudioToProcess = audioToProcess.Count;
                progress.CurrentPath = "Generowanie podglądów audio...";
                ProgressChanged?.Invoke(progress);

                foreach (var (filePath, fileEntryId) in audioToProcess)
                {
                    if (_cts.Token.IsCancellationRequested) break;

                    try
                    {
                        var previewPath = await _audioPreviewService.GeneratePreviewAsync(
                            filePath, diskId, fileEntryId);

                        if (previewPath != null)
                        {
                            lock (_lock)
                            {
                                progress.AudioPreviewsGenerated++;
                            }
                        }
                    }
                    catch { }

                    ProgressChanged?.Invoke(progress);
                }

                progress.IsGeneratingAudioPreviews = false;
            }

            // Generate video thumbnails
            if (generateVideoThumbnails && videosToProcess.Count > 0 && _videoThumbnailService.IsVideoThumbnailAvailable)
            {
                // Runs only when the video service reports it can produce frames.
                progress.IsGeneratingVideoThumbnails = true;
                progress.TotalVideosToProcess = videosToProcess.Count;
                progress.CurrentPath = "Generowanie klatek wideo...";
                ProgressChanged?.Invoke(progress);

                foreach (var (filePath, fileEntryId) in videosToProcess)
                {
                    if (_cts.Token.IsCancellationRequested) break;

                    try
                    {
                        var thumbnailPath = await _videoThumbnailService.GenerateThumbnailAsync(
                            filePath, diskId, fileEntryId);

                        if (thumbnailPath != null)
                        {
                            lock (_lock)
                            {
                                progress.VideoThumbnailsGenerated++;
                            }
                        }
                    }
                    catch { }

                    ProgressChanged?.Invoke(progress);
                }

                progress.IsGeneratingVideoThumbnails = false;
            }

            // Usuń stare dane
            if (existingDisk != null)
            {
                // Commits the rescan by deleting this disk's rows with ids up to the boundary.
                // With previousMaxFileId 1200, old rows 1..1200 go and new rows from 1201 stay.
                await _db.DeleteFilesForDiskAsync(existingDisk.Id, upToFileId: previousMaxFileId);
                _currentScanDiskId = null; // stare pliki usunięte: błąd odtąd nie cofa nowego skanu
            }

            // Update disk statistics
            disk.TotalFiles = progress.FilesScanned;
            // Totals come from the walk counters: files and folders are counted apart, and bytes
            // count files only.
            disk.TotalFolders = progress.FoldersScanned;
            disk.TotalSize = progress.BytesScanned;
            // Measured before history and VACUUM, while result.DurationSeconds is taken after them
            // and can be larger.
            disk.ScanDurationSeconds = (int)stopwatch.Elapsed.TotalSeconds;
            await _db.UpdateDiskAsync(disk);

            // Zapisz historię skanu i zmiany względem poprzedniego skanu
            var historyId = await _db.SaveScanHistoryAsync(diskId, disk.TotalFiles, disk.TotalFolders, disk.TotalSize, disk.ScanDurationSeconds);
            if (previousFiles != null)
            {
                // Compares the snapshot taken before the scan with a fresh read, which by now
                // holds only the new rows because the old ones were deleted.
                await _db.SaveScanChangesAsync(historyId, GetScanChanges(previousFiles, await _db.GetAllFilePathsForDiskAsync(diskId)));
            }

            // Optimize database
            await _db.VacuumAsync();

            stopwatch.Stop();

            result.Success = true;
            result.TotalFiles = progress.FilesScanned;
            result.TotalFolders = progress.FoldersScanned;
            result.TotalSize = progress.BytesScanned;
            result.ThumbnailsGenerated = progress.ThumbnailsGenerated;
            result.AudioPreviewsGenerated = progress.AudioPreviewsGenerated;
            result.VideoThumbnailsGenerated = progress.VideoThumbnailsGenerated;
            result.DurationSeconds = (int)stopwatch.Elapsed.TotalSeconds;
            result.Errors = errors;
        }
        catch (OperationCanceledException)
        {
            // Reached from the ThrowIfCancellationRequested check or from the Task.Run await;
            // cancelling during media generation does not land here.
            result.Success = false;
            result.WasCancelled = true;
            result.ErrorMessage = "Scan cancelled";

            // Wyczyść niekompletny dysk przy anulowaniu (przy ponownym skanie zostaje poprzedni)
            if (_currentScanDiskId.HasValue)
            {
                // _currentScanDiskId has a value only after the Disk row was written and before
                // old rows were deleted, so existingDisk is set whenever the restore branch runs.
                try
                {
                    // A new disk is removed whole; a rescan drops its new rows and writes back the
                    // old Disk record. Cleanup errors are swallowed so the result is still
                    // returned.
                    if (isNewDisk)
                        await _db.DeleteDiskAsync(_currentScanDiskId.Value);
                    else
                        await RestorePreviousScanAsync(existingDisk!, previousMaxFileId);
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            result.Success = false;
            // Other failures follow the same rollback rule as cancellation but keep the exception
            // message.
            result.ErrorMessage = ex.Message;

            // Wyczyść niekompletny dysk przy innych błędach
            if (isNewDisk && _currentScanDiskId.HasValue)
            {
                try
                {
                    await _db.DeleteDiskAsync(_currentScanDiskId.Value);
                }
                catch { }
            }
            else if (_currentScanDiskId.HasValue)
            {
                try
                {
                    await RestorePreviousScanAsync(existingDisk!, previousMaxFileId);
                }
                catch { }
            }
        }
        finally
        {
            // Cleared in every case so a later scan or error can't act on this scan's disk.
            _currentScanDiskId = null;
        }

        return result;
    }

    /// <summary>
    /// Po nieudanym ponownym skanie usuwa nowe pliki i przywraca dysk z poprzedniego skanu.
    /// </summary>
    private async Task RestorePreviousScanAsync(Disk existingDisk, long previousMaxFileId)
    {
        // Deletes only rows above the boundary, which are the rows of the failed scan, and leaves
        // the earlier scan's rows in place; the update then undoes the metadata written at the
        // start.
        await _db.DeleteFilesForDiskAsync(existingDisk.Id, afterFileId: previousMaxFileId);
        await _db.UpdateDiskAsync(existingDisk);
    }

    /// <summary>
    /// Recursive walk of one directory. It returns the number and total size of files in this
    /// directory and all below it, and folders are not counted. Folders are inserted at once to get
    /// ids; files are buffered in the shared list and inserted in batches of 5000.
    /// </summary>
    private (int fileCount, long totalSize) ScanDirectory(
        string currentPath,
        string basePath,
        long diskId,
        long? parentId,
        int depth,
        List<FileEntry> files,
        Dictionary<string, long> folderIdMap,
        ScanProgress progress,
        List<string> errors,
        bool collectMedia,
        bool generateThumbnails,
        bool generateAudioPreviews,
        bool generateVideoThumbnails,
        List<(string FilePath, long FileEntryId)> imagesToProcess,
        List<(string FilePath, long FileEntryId)> audioToProcess,
        List<(string FilePath, long FileEntryId)> videosToProcess,
        CancellationToken ct)
    {
        // Running totals for this subtree; they are also what is returned after cancellation or an
        // error.
        int dirFileCount = 0;
        long dirTotalSize = 0;

        // A cancelled walk returns zeros here, and the caller checks the token again afterwards.
        if (ct.IsCancellationRequested)
            return (0, 0);

        try
        {
            // First, collect entries and insert folders to get IDs
            var entriesToProcess = new List<(string Path, FileEntry Entry)>();

            // An exception thrown by the enumeration itself, such as access denied on currentPath,
            // goes to the outer catch and ends this directory.
            foreach (var entryPath in Directory.EnumerateFileSystemEntries(currentPath))
            {
                if (ct.IsCancellationRequested)
                    return (dirFileCount, dirTotalSize);

                try
                {
                    var name = Path.GetFileName(entryPath);
                    bool isDir = Directory.Exists(entryPath);

                    // An excluded folder is never added to entriesToProcess, so its whole subtree
                    // is skipped.
                    if (ShouldExclude(name, isDir))
                        continue;

                    // Stored paths are relative to the scan root, so the catalog doesn't depend on
                    // the drive letter used at scan time.
                    var relativePath = GetRelativePath(entryPath, basePath);

                    if (isDir)
                    {
                        var dirInfo = new DirectoryInfo(entryPath);
                        var folderEntry = new FileEntry
                        {
                            DiskId = diskId,
                            ParentId = parentId,
                            Path = relativePath,
                            FileName = name,
                            IsFolder = true,
                            Depth = depth,
                            CreatedDate = GetSafeDate(() => dirInfo.CreationTime),
                            ModifiedDate = GetSafeDate(() => dirInfo.LastWriteTime),
                            Attributes = GetAttributesString(dirInfo.Attributes)
                        };

                        // Insert folder immediately to get its ID
                        _db.InsertFilesAsync(new List<FileEntry> { folderEntry }).Wait(ct);
                        // The id read after the insert is later passed as parentId to the
                        // recursive call, so children link to this folder row.
                        folderIdMap[relativePath] = folderEntry.Id;

                        // Recursion waits until the whole listing of this directory is read, so
                        // all sibling folders have ids before any child is processed.
                        entriesToProcess.Add((entryPath, folderEntry));

                        lock (_lock)
                        {
                            progress.FoldersScanned++;
                            progress.CurrentPath = relativePath;
                        }
                        // Raised for every folder, while files raise progress only every 100th.
                        ProgressChanged?.Invoke(progress);
                    }
                    else
                    {
                        var fileInfo = new FileInfo(entryPath);
                        // Lowercased with its dot, such as ".JPG" becoming ".jpg"; a name without
                        // an extension gives an empty string, stored as null.
                        var extension = Path.GetExtension(name).ToLowerInvariant();
                        // An unreadable length counts as 0 bytes in every total.
                        var size = GetSafeSize(fileInfo);

                        var fileEntry = new FileEntry
                        {
                            DiskId = diskId,
                            ParentId = parentId,
                            Path = relativePath,
                            FileName = name,
                            Extension = string.IsNullOrEmpty(extension) ? null : extension,
                            Size = size,
                            IsFolder = false,
                            Depth = depth,
                            CreatedDate = GetSafeDate(() => fileInfo.CreationTime),
                            ModifiedDate = GetSafeDate(() => fileInfo.LastWriteTime),
                            Attributes = GetAttributesString(fileInfo.Attributes)
                        };

                        // Files are only buffered here; their ParentId already refers to an
                        // inserted folder row.
                        files.Add(fileEntry);
                        dirFileCount++;
                        dirTotalSize += size;

                        lock (_lock)
                        {
                            progress.FilesScanned++;
                            progress.BytesScanned += size;
                        }

                        // FilesScanned is read outside the lock; with 250 files, events fire at
                        // 100 and 200.
                        if (progress.FilesScanned % 100 == 0)
                        {
                            ProgressChanged?.Invoke(progress);
                        }
                    }

                    // Batch insert every 5000 files
                    if (files.Count >= 5000)
                    {
                        // ToList passes a new list holding the same FileEntry objects, so any ids
                        // the insert sets on them are read back through files in the loop below.
                        _db.InsertFilesAsync(files.ToList()).Wait(ct);

                        if (collectMedia)
                        {
                            foreach (var file in files)
                            {
                                if (file.Id > 0)
                                {
                                    var fullPath = Path.Combine(basePath, file.Path);

                                    if (generateThumbnails && ThumbnailService.IsSupportedImage(file.Extension))
                                        imagesToProcess.Add((fullPath, file.Id));
                                    else if (generateAudioPreviews && AudioPreviewService.IsSupportedAudio(file.Extension))
                                        audioToProcess.Add((fullPath, file.Id));
                                    else if (generateVideoThumbnails && VideoThumbnailService.IsSupportedVideo(file.Extension))
                                        videosToProcess.Add((fullPath, file.Id));
                                }
                            }
                        }
                        // Cleared after media queuing so flushed entries are neither inserted nor
                        // queued again by the final flush in ScanAsync.
                        files.Clear();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Per-entry errors are recorded and the loop goes on with the next entry.
                    errors.Add($"Access denied: {entryPath}");
                }
                catch (PathTooLongException)
                {
                    errors.Add($"Path too long: {entryPath}");
                }
                catch (Exception ex)
                {
                    errors.Add($"Error scanning {entryPath}: {ex.Message}");
                }
            }

            // Now recursively scan subdirectories
            foreach (var (subPath, folderEntry) in entriesToProcess)
            {
                if (ct.IsCancellationRequested)
                    return (dirFileCount, dirTotalSize);

                // Subfolders are walked one level deeper with this folder's id as parent, all
                // sharing the same buffer, lists and token.
                var (subCount, subSize) = ScanDirectory(
                    subPath, basePath, diskId, folderEntry.Id, depth + 1,
                    files, folderIdMap, progress, errors,
                    collectMedia, generateThumbnails, generateAudioPreviews, generateVideoThumbnails,
                    imagesToProcess, audioToProcess, videosToProcess, ct);

                // Update folder with aggregated stats
                _db.UpdateFolderStatsAsync(folderEntry.Id, subCount, subSize).Wait(ct);

                // Totals add up subtree results. If folder A holds 2 files and subfolder B holds
                // 3, A's stats are 5 files, and A's parent adds 5 too.
                dirFileCount += subCount;
                dirTotalSize += subSize;
            }
        }
        catch (UnauthorizedAccessException)
        {
            // A directory that can't be listed adds one error and returns what it counted so far.
            errors.Add($"Access denied: {currentPath}");
        }
        catch (Exception ex)
        {
            errors.Add($"Error scanning directory {currentPath}: {ex.Message}");
        }

        return (dirFileCount, dirTotalSize);
    }

    /// <summary>
    /// Pliki dodane, usunięte i zmienione (inny rozmiar lub data) od poprzedniego skanu.
    /// </summary>
    private static List<ScanChange> GetScanChanges(
        Dictionary<string, (long size, DateTime? modifiedDate)> before,
        Dictionary<string, (long size, DateTime? modifiedDate)> after)
    {
        // Builds one change record; FileName is taken from the relative path.
        static ScanChange Change(string type, string path, long size) =>
            new() { ChangeType = type, FilePath = path, FileName = Path.GetFileName(path), FileSize = size };

        var changes = new List<ScanChange>();
        // The tuple comparison covers size and modified date together. Same size with a new date
        // gives Modified, a path missing from before gives Added, and each carries the new size.
        foreach (var (path, file) in after)
        {
            if (!before.TryGetValue(path, out var old))
                changes.Add(Change(ScanChange.Added, path, file.size));
            else if (old != file)
                changes.Add(Change(ScanChange.Modified, path, file.size));
        }
        // Paths present only before are Removed and keep their old size.
        foreach (var (path, file) in before.Where(f => !after.ContainsKey(f.Key)))
            changes.Add(Change(ScanChange.Removed, path, file.size));
        return changes;
    }

    /// <summary>
    /// Separators are trimmed before comparing. With base "D:\" and entry "D:\Photos\a.jpg", base
    /// becomes "D:" and the result is "Photos\a.jpg"; an entry equal to the base gives its own file
    /// name.
    /// </summary>
    private static string GetRelativePath(string fullPath, string basePath)
    {
        var normalizedFull = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var normalizedBase = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // Case-insensitive match, so "d:\photos" under base "D:\Photos" is still treated as inside
        // the base.
        if (normalizedFull.StartsWith(normalizedBase, StringComparison.OrdinalIgnoreCase))
        {
            var relative = normalizedFull[normalizedBase.Length..].TrimStart(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // If empty (file in root), return just filename
            return string.IsNullOrEmpty(relative) ? Path.GetFileName(normalizedFull) : relative;
        }

        // Fallback: return just filename
        return Path.GetFileName(fullPath);
    }

    /// <summary>
    /// Folders are checked against ExcludeFolders, files against ExcludeExtensions. Then any name
    /// starting with a dot is dropped when ShowHiddenFiles is off; the Hidden attribute plays no
    /// part here.
    /// </summary>
    private bool ShouldExclude(string name, bool isFolder)
    {
        // Check ignored folders
        if (isFolder)
        {
            if (_settings.ExcludeFolders.Contains(name, StringComparer.OrdinalIgnoreCase))
                return true;
        }
        else
        {
            // Check extensions
            var ext = Path.GetExtension(name).ToLowerInvariant();
            // ext is lowercased with its dot, so the setting must list entries like ".tmp" to
            // match.
            if (_settings.ExcludeExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase))
                return true;
        }

        // Check hidden files
        if (!_settings.ShowHiddenFiles && name.StartsWith('.'))
            return true;

        return false;
    }

    /// <summary>
    /// Any exception from the getter yields null, so an unreadable timestamp is stored as a missing
    /// date.
    /// </summary>
    private static DateTime? GetSafeDate(Func<DateTime> getter)
    {
        try
        {
            return getter();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Any exception reading the length yields 0.
    /// </summary>
    private static long GetSafeSize(FileInfo fileInfo)
    {
        try
        {
            return fileInfo.Length;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Letters always come in H, S, R, A order: Hidden with ReadOnly gives "HR", Archive alone
    /// gives "A", and no listed flag gives null.
    /// </summary>
    private static string? GetAttributesString(FileAttributes attrs)
    {
        var parts = new List<string>();
        if (attrs.HasFlag(FileAttributes.Hidden)) parts.Add("H");
        if (attrs.HasFlag(FileAttributes.System)) parts.Add("S");
        if (attrs.HasFlag(FileAttributes.ReadOnly)) parts.Add("R");
        if (attrs.HasFlag(FileAttributes.Archive)) parts.Add("A");

        return parts.Count > 0 ? string.Join("", parts) : null;
    }

    /// <summary>
    /// Label comes from DriveInfo; the serial is read only on Windows and stays null elsewhere. Any
    /// exception, or a path without a root, returns both as null.
    /// </summary>
    private static (string? label, string? serial) GetVolumeInfo(string path)
    {
        try
        {
            var root = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root))
                return (null, null);

            var drive = new DriveInfo(root);
            var label = drive.VolumeLabel;

            // Try to get serial number via Windows API
            string? serial = null;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                serial = GetWindowsVolumeSerial(root);
            }

            return (label, serial);
        }
        catch
        {
            return (null, null);
        }
    }

    /// <summary>
    /// Native volume query; CharSet.Unicode makes the string buffers wide-character.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool GetVolumeInformation(
        string? lpRootPathName,
        System.Text.StringBuilder? lpVolumeNameBuffer,
        int nVolumeNameSize,
        out uint lpVolumeSerialNumber,
        out uint lpMaximumComponentLength,
        out uint lpFileSystemFlags,
        System.Text.StringBuilder? lpFileSystemNameBuffer,
        int nFileSystemNameSize);

    private static string? GetWindowsVolumeSerial(string root)
    {
        try
        {
            // 256-character buffers whose capacities are passed as the sizes; only the serial
            // number is used from the call.
            var volumeName = new System.Text.StringBuilder(256);
            var fsName = new System.Text.StringBuilder(256);

            if (GetVolumeInformation(root, volumeName, volumeName.Capacity, out var serialNumber, out _, out _, fsName, fsName.Capacity))
            {
                // Formats the serial as 8 uppercase hex digits with zero padding: 255 becomes
                // "000000FF".
                return serialNumber.ToString("X8");
            }
        }
        catch { }

        // Also returned when the native call reports failure.
        return null;
    }

    public void Cancel()
    {
        // Cancels the linked source of the latest scan; the running scan sees it at its next token
        // check.
        _cts?.Cancel();
    }

    /// <summary>
    /// Catalogs an audio CD as one flat list of track entries under diskName, with the same rescan
    /// and rollback rules as ScanAsync. No change diff is saved for CDs.
    /// </summary>
    public async Task<ScanResult> ScanAudioCdAsync(
        string path,
        string diskName,
        string? category = null,
        string? notes = null,
        string? color = null,
        bool generateAudioPreviews = false,
        CancellationToken cancellationToken = default)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        var result = new ScanResult();
        var stopwatch = Stopwatch.StartNew();
        var progress = new ScanProgress();
        bool isNewDisk = false;
        Disk? existingDisk = null;
        long previousMaxFileId = 0;

        try
        {
            // Get Audio CD info
            var cdInfo = _audioCdService.GetAudioCdInfo(path);
            // Returns before any database write, so no rollback is needed and _currentScanDiskId
            // stays unset.
            if (cdInfo == null || !cdInfo.IsAudioCd)
            {
                result.Success = false;
                result.ErrorMessage = "Not an Audio CD or cannot read disc";
                return result;
            }

            // Check if disk already exists
            existingDisk = await _db.GetDiskByNameAsync(diskName);
            isNewDisk = existingDisk == null;

            if (existingDisk != null)
            {
                previousMaxFileId = await _db.GetMaxFileIdAsync();
            }

            // Create disk entry
            var disk = new Disk
            {
                Id = existingDisk?.Id ?? 0,
                Name = diskName,
                VolumeLabel = $"Audio CD ({cdInfo.TrackCount} tracks)",
                VolumeSerial = null,
                OriginalPath = path,
                Category = category,
                Notes = notes,
                Color = color,
                MediaType = MediaType.CDDisc,
                ScanDate = DateTime.Now
            };

            long diskId;
            if (existingDisk != null)
            {
                disk.Id = existingDisk.Id;
                await _db.UpdateDiskAsync(disk);
                diskId = existingDisk.Id;
            }
            else
            {
                diskId = await _db.InsertDiskAsync(disk);
                disk.Id = diskId;
            }

            // From here a failure rolls back this disk, as in ScanAsync.
            _currentScanDiskId = diskId;

            // Convert tracks to FileEntry
            var files = new List<FileEntry>();
            long totalSize = 0;

            progress.CurrentPath = "Odczytywanie płyty Audio CD...";
            ProgressChanged?.Invoke(progress);

            // Each track becomes one root entry; cancellation breaks the loop and the check after
            // it throws.
            foreach (var track in cdInfo.Tracks)
            {
                if (_cts.Token.IsCancellationRequested) break;

                // Tracks carry no dates, so both dates are the scan time. Attributes holds the
                // track length, such as "Duration:03:05" for 3 min 5 s.
                var fileEntry = new FileEntry
                {
                    DiskId = diskId,
                    ParentId = null,
                    Path = track.FileName,
                    FileName = track.FileName,
                    Extension = ".cda",
                    Size = track.SizeBytes,
                    IsFolder = false,
                    Depth = 0,
                    CreatedDate = DateTime.Now,
                    ModifiedDate = DateTime.Now,
                    Attributes = $"Duration:{track.Duration:mm\\:ss}"
                };

                files.Add(fileEntry);
                totalSize += track.SizeBytes;

                lock (_lock)
                {
                    progress.FilesScanned++;
                    progress.BytesScanned += track.SizeBytes;
                    progress.CurrentPath = track.FileName;
                }
                ProgressChanged?.Invoke(progress);
            }

            // Turns a cancelled track loop into the exception that triggers rollback.
            _cts.Token.ThrowIfCancellationRequested();

            // Save files
            if (files.Count > 0)
            {
                // All tracks are inserted at once, with no batching.
                await _db.InsertFilesAsync(files);
            }

            // Generate WAV previews if enabled
            if (generateAudioPreviews && files.Count > 0)
            {
                progress.IsGeneratingAudioPreviews = true;
                progress.TotalAudioToProcess = files.Count;
                progress.CurrentPath = "Generowanie podglądów audio z CD...";
                ProgressChanged?.Invoke(progress);

                // files[i] was built from cdInfo.Tracks[i] in order, and the track loop can end
                // early only through the exception above, so both lists have the same length here.
                for (int i = 0; i < files.Count; i++)
                {
                    if (_cts.Token.IsCancellationRequested) break;

                    var file = files[i];
                    int trackNumber = cdInfo.Tracks[i].TrackNumber;

                    try
                    {
                        // Reads the track by number from the disc at path and keys the preview by
                        // the entry's id.
                        var previewPath = await _audioCdService.GenerateTrackPreviewAsync(
                            path, trackNumber, diskId, file.Id);

                        if (previewPath != null)
                        {
                            lock (_lock)
                            {
                                progress.AudioPreviewsGenerated++;
                            }
                        }
                    }
                    catch { }

                    ProgressChanged?.Invoke(progress);
                }

                progress.IsGeneratingAudioPreviews = false;
            }

            // Commits the rescan the same way as ScanAsync, deleting old rows up to the boundary.
            if (existingDisk != null)
            {
                await _db.DeleteFilesForDiskAsync(existingDisk.Id, upToFileId: previousMaxFileId);
                _currentScanDiskId = null; // stare pliki usunięte: błąd odtąd nie cofa nowego skanu
            }

            // Update disk statistics
            disk.TotalFiles = files.Count;
            disk.TotalFolders = 0;
            disk.TotalSize = totalSize;
            disk.ScanDurationSeconds = (int)stopwatch.Elapsed.TotalSeconds;
            await _db.UpdateDiskAsync(disk);
            // Only a history row is saved, with no comparison against the previous track list.
            await _db.SaveScanHistoryAsync(diskId, disk.TotalFiles, disk.TotalFolders, disk.TotalSize, disk.ScanDurationSeconds);

            await _db.VacuumAsync();

            stopwatch.Stop();

            result.Success = true;
            result.TotalFiles = files.Count;
            result.TotalFolders = 0;
            result.TotalSize = totalSize;
            result.AudioPreviewsGenerated = progress.AudioPreviewsGenerated;
            result.DurationSeconds = (int)stopwatch.Elapsed.TotalSeconds;
        }
        catch (OperationCanceledException)
        {
            result.Success = false;
            result.WasCancelled = true;
            result.ErrorMessage = "Scan cancelled";

            if (_currentScanDiskId.HasValue)
            {
                try
                {
                    if (isNewDisk)
                        await _db.DeleteDiskAsync(_currentScanDiskId.Value);
                    else
                        await RestorePreviousScanAsync(existingDisk!, previousMaxFileId);
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorMessage = ex.Message;

            if (isNewDisk && _currentScanDiskId.HasValue)
            {
                try
                {
                    await _db.DeleteDiskAsync(_currentScanDiskId.Value);
                }
                catch { }
            }
            else if (_currentScanDiskId.HasValue)
            {
                try
                {
                    await RestorePreviousScanAsync(existingDisk!, previousMaxFileId);
                }
                catch { }
            }
        }
        finally
        {
            _currentScanDiskId = null;
        }

        return result;
    }
}
