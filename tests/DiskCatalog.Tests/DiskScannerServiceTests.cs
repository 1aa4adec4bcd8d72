/*
 * Runs DiskScannerService over real folders built in one temporary folder and keeps the catalogue
 * in another, then checks what the scan stored through DatabaseService. The shared settings
 * exclude a folder named skipme and the .tmp extension, and one test changes them on the same
 * object before building a second scanner. The tests cover totals and progress, exclusions and
 * hidden files, a cancelled scan that leaves the catalogue as it was, thumbnail size, and a rescan
 * that records added, removed and modified files in the scan history.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using SkiaSharp;

namespace DiskCatalog.Tests;

public sealed class DiskScannerServiceTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly TempFolder _disk = new();
    private readonly DatabaseService _db;
    private readonly AppSettings _settings = new() { ExcludeFolders = ["skipme"], ExcludeExtensions = [".tmp"] };

    public DiskScannerServiceTests() => _db = new DatabaseService(Path.Combine(_temp.Path, "catalog.db"));

    public void Dispose()
    {
        // Disposing the service first releases the database file before both folders are deleted.
        _db.Dispose();
        _temp.Dispose();
        _disk.Dispose();
    }

    [Fact]
    public async Task AScanStoresEveryFolderAndFileWithTotalsAndReportsProgress()
    {
        // Sizes are the content lengths, 5 + 10 + 3 = 18 bytes, spread over two folders, docs and
        // docs/deep.
        _disk.File("a.txt", "12345");
        _disk.File("docs/b.pdf", "1234567890");
        _disk.File("docs/deep/c.md", "123");
        var scanner = new DiskScannerService(_db, _settings);
        var reports = 0;
        scanner.ProgressChanged += _ => reports++;

        var result = await scanner.ScanAsync(_disk.Path, "Disk1");

        Assert.True(result.Success);
        Assert.Equal((3, 2, 18L), (result.TotalFiles, result.TotalFolders, result.TotalSize));
        Assert.True(reports > 0);
        var disk = (await _db.GetDiskByNameAsync("Disk1"))!;
        Assert.Equal((3, 2, 18L, _disk.Path), (disk.TotalFiles, disk.TotalFolders, disk.TotalSize, disk.OriginalPath));
        var docs = (await _db.GetFilesAsync(disk.Id)).Single(f => f.IsFolder);
        // docs counts its nested file too: b.pdf (10) plus deep/c.md (3) gives 2 files and 13
        // bytes.
        Assert.Equal((2, 13L), (docs.FileCount, docs.TotalSize));
        var inDocs = await _db.GetFilesAsync(disk.Id, docs.Id);
        Assert.Equal(["deep", "b.pdf"], inDocs.Select(f => f.FileName));
        // Stored paths are relative to the scanned root and joined with the platform's separator.
        Assert.Equal(Path.Combine("docs", "b.pdf"), inDocs[1].Path);
        // A file one folder below the root has Depth 1, and the stored extension keeps its dot.
        Assert.Equal((".pdf", 10L, 1), (inDocs[1].Extension, inDocs[1].Size, inDocs[1].Depth));
        // The stored date equals File.GetLastWriteTime, which returns local time.
        Assert.Equal(File.GetLastWriteTime(Path.Combine(_disk.Path, "docs", "b.pdf")), inDocs[1].ModifiedDate);
        Assert.Single(await _db.GetScanHistoryAsync(disk.Id));
    }

    [Fact]
    public async Task ExcludedFoldersExtensionsAndHiddenFilesAreLeftOut()
    {
        _disk.File("keep.txt");
        _disk.File("skipme/inside.txt");
        _disk.File("junk.TMP");
        _disk.File(".hidden");

        // Only keep.txt survives: skipme is excluded as a folder, junk.TMP by the .tmp rule
        // regardless of case, and the dot-named file as hidden.
        var result = await new DiskScannerService(_db, _settings).ScanAsync(_disk.Path, "Disk1");
        var names = (await _db.GetAllFilesForDiskAsync((await _db.GetDiskByNameAsync("Disk1"))!.Id, false)).Select(f => f.FileName);
        Assert.Equal(["keep.txt"], names);

        // Changing the shared settings object and building a new scanner brings .hidden back,
        // which gives 2 files.
        _settings.ShowHiddenFiles = true;
        await new DiskScannerService(_db, _settings).ScanAsync(_disk.Path, "Disk2");
        Assert.Equal(2, (await _db.GetDiskByNameAsync("Disk2"))!.TotalFiles);
    }

    [Fact]
    public async Task ACancelledScanReportsItAndLeavesNoHalfDisk()
    {
        // Fifty folders give the scan enough work that the cancel arrives part of the way through.
        for (var i = 0; i < 50; i++) _disk.File($"f{i}/x.txt");
        var scanner = new DiskScannerService(_db, _settings);
        // Cancel is called from inside the progress handler once three folders have been scanned.
        scanner.ProgressChanged += p => { if (p.FoldersScanned >= 3) scanner.Cancel(); };

        var result = await scanner.ScanAsync(_disk.Path, "Disk1");

        Assert.True(result.WasCancelled);
        Assert.False(result.Success);
        // Neither a disk nor any file entry remains from the partial scan.
        Assert.Empty(await _db.GetAllDisksAsync());
        Assert.Empty(await _db.SearchAsync("x"));
    }

    [Fact]
    public async Task ImageThumbnailsAreWrittenWhereFileEntryFindsThemInTheQualitySize()
    {
        // An 800x600 PNG is encoded and written, and the using blocks free the bitmap and the
        // encoded data before the scan starts.
        using (var bitmap = new SKBitmap(800, 600))
        using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
        {
            Directory.CreateDirectory(Path.Combine(_disk.Path, "pics"));
            File.WriteAllBytes(Path.Combine(_disk.Path, "pics", "photo.png"), data.ToArray());
        }
        _disk.File("readme.txt");

        var result = await new DiskScannerService(_db, _settings).ScanAsync(
            _disk.Path, "Disk1", generateThumbnails: true, thumbnailQuality: ThumbnailQuality.Low);

        // Only the image gets a thumbnail; readme.txt keeps a null thumbnail path.
        Assert.Equal(1, result.ThumbnailsGenerated);
        var files = await _db.GetAllFilesForDiskAsync((await _db.GetDiskByNameAsync("Disk1"))!.Id);
        Assert.Null(files.Single(f => f.FileName == "readme.txt").ThumbnailPath);
        var thumbnail = files.Single(f => f.FileName == "photo.png").ThumbnailPath;
        Assert.NotNull(thumbnail);
        using var decoded = SKBitmap.Decode(thumbnail);
        // Low quality scales the 800x600 image down to 128x96, which keeps the 4:3 ratio.
        Assert.Equal((128, 96), (decoded.Width, decoded.Height));
    }

    [Fact]
    public async Task ARescanRecordsHistoryWithAddedRemovedAndChangedFiles()
    {
        _disk.File("same.txt", "same");
        _disk.File("gone.txt", "bye");
        _disk.File("sub/changed.txt", "v1");
        var scanner = new DiskScannerService(_db, _settings);
        await scanner.ScanAsync(_disk.Path, "Disk1");

        File.Delete(Path.Combine(_disk.Path, "gone.txt"));
        // Rewriting changed.txt changes its size from 2 bytes to 9.
        _disk.File("sub/changed.txt", "version 2");
        _disk.File("new.txt", "hello");
        // Scanning again under the same name updates Disk1 and compares the result with the
        // catalogue from the first scan.
        await scanner.ScanAsync(_disk.Path, "Disk1");

        var disk = (await _db.GetDiskByNameAsync("Disk1"))!;
        var history = await _db.GetScanHistoryAsync(disk.Id);
        // History lists the newest scan first. history[0] is the rescan with same, changed and
        // new, and history[1] is the first scan, which had no earlier catalogue to compare with
        // and so has no changes.
        Assert.Equal(2, history.Count);
        Assert.Equal(3, history[0].TotalFiles);
        Assert.Empty(await _db.GetScanChangesAsync(history[1].Id));
        var changes = (await _db.GetScanChangesAsync(history[0].Id)).Select(c => (c.ChangeType, c.FileName)).OrderBy(c => c.FileName);
        Assert.Equal([(ScanChange.Modified, "changed.txt"), (ScanChange.Removed, "gone.txt"), (ScanChange.Added, "new.txt")], changes);

        // A rescan that does not finish keeps the catalogue of the last one
        scanner.ProgressChanged += _ => scanner.Cancel();
        // The handler added above stays attached to the reused scanner and cancels at the first
        // progress report of this third scan.
        Assert.True((await scanner.ScanAsync(_disk.Path, "Disk1")).WasCancelled);
        Assert.Equal(3, (await _db.GetDiskByNameAsync("Disk1"))!.TotalFiles);
        Assert.Equal(["changed.txt", "new.txt", "same.txt", "sub"], (await _db.GetAllFilesForDiskAsync(disk.Id, false)).Select(f => f.FileName).Order());
        // The cancelled scan adds no history entry.
        Assert.Equal(2, (await _db.GetScanHistoryAsync(disk.Id)).Count);
    }

    [Fact]
    public async Task APathThatIsNoAudioCdIsScannedAsAFolder()
    {
        _disk.File("track.mp3");
        var scanner = new DiskScannerService(_db, _settings);

        // A plain folder is neither an audio CD nor a CD drive, so the audio CD scan fails without
        // storing a disk.
        Assert.False(scanner.IsAudioCd(_disk.Path));
        Assert.False(AudioCdService.IsCdDrive(_disk.Path));
        var cdResult = await scanner.ScanAudioCdAsync(_disk.Path, "CD");
        Assert.False(cdResult.Success);
        Assert.Empty(await _db.GetAllDisksAsync());

        Assert.True((await scanner.ScanAsync(_disk.Path, "CD")).Success);
        // The ordinary scan of the same folder succeeds and stores the disk with the ExternalHDD
        // media type.
        Assert.Equal(MediaType.ExternalHDD, (await _db.GetDiskByNameAsync("CD"))!.MediaType);
    }
}
