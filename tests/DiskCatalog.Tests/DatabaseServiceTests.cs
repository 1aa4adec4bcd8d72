/*
 * Exercises DatabaseService against a catalogue file created fresh in a temporary folder for each
 * test. Disks are seeded through CatalogBuilder from tuples of relative path, size and modified
 * date. The Photos and Backup sets share beach_2020.jpg (3000 bytes) and notes.txt (500 bytes)
 * under different folders and dates, which the search and duplicate tests rely on. Each test reads
 * the catalogue back through one area of the service: browsing, quick and advanced search,
 * duplicates, statistics, tags, folder notes, scan history, disk edits and the empty catalogue.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using DiskCatalog.Views;

namespace DiskCatalog.Tests;

public sealed class DatabaseServiceTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder and an empty
    /// catalogue file.
    /// </summary>
    private readonly TempFolder _temp = new();
    private readonly DatabaseService _db;

    public DatabaseServiceTests() => _db = new DatabaseService(Path.Combine(_temp.Path, "catalog.db"));

    public void Dispose()
    {
        // The service is disposed before the folder so that its database file is released and the
        // folder can be deleted.
        _db.Dispose();
        _temp.Dispose();
    }

    /// <summary>
    /// Photos holds beach_2020.jpg under Holidays, sea.png one level deeper in Holidays/Sub, and
    /// notes.txt at the root; the folders come from the paths.
    /// </summary>
    private Task<long> AddPhotosAsync() => CatalogBuilder.AddDiskAsync(_db, "Photos",
        ("Holidays/beach_2020.jpg", 3000, new DateTime(2020, 6, 1)),
        ("Holidays/Sub/sea.png", 1000, new DateTime(2021, 1, 1)),
        ("notes.txt", 500, new DateTime(2019, 1, 1)));

    /// <summary>
    /// Backup repeats beach_2020.jpg and notes.txt at its root with the same sizes but other dates,
    /// and adds the 10000-byte big.iso, which has no twin.
    /// </summary>
    private Task<long> AddBackupAsync() => CatalogBuilder.AddDiskAsync(_db, "Backup",
        ("beach_2020.jpg", 3000, new DateTime(2022, 2, 2)),
        ("notes.txt", 500, new DateTime(2022, 3, 3)),
        ("big.iso", 10000, new DateTime(2023, 3, 3)));

    [Fact]
    public async Task BrowseReadsTheDiskBackFolderByFolderWithCountsAndSizes()
    {
        var diskId = await AddPhotosAsync();

        // With no parent id the call returns the disk's top-level entries.
        var root = await _db.GetFilesAsync(diskId);
        Assert.Equal(["Holidays", "notes.txt"], root.Select(f => f.FileName));
        var holidays = root[0];
        Assert.True(holidays.IsFolder);
        // Folder counts and sizes include nested files: beach_2020.jpg (3000) plus Sub/sea.png
        // (1000) gives 2 files and 4000 bytes.
        Assert.Equal((2, 4000L), (holidays.FileCount, holidays.TotalSize));

        // Passing the folder's id lists only its direct children, so sea.png stays inside Sub and
        // is not listed here.
        var inside = await _db.GetFilesAsync(diskId, holidays.Id);
        Assert.Equal(["Sub", "beach_2020.jpg"], inside.Select(f => f.FileName));
        Assert.Equal(holidays.Id, inside[1].ParentId);
        Assert.Equal(new DateTime(2020, 6, 1), inside[1].ModifiedDate);
        // The folder listing and the subfolder count both see only Sub, the one direct subfolder,
        // and leave out the file.
        Assert.Equal(["Sub"], (await _db.GetFoldersAsync(diskId, holidays.Id)).Select(f => f.FileName));
        Assert.Equal(1, await _db.GetSubfolderCountAsync(diskId, holidays.Id));
        Assert.Equal("Photos", (await _db.GetAllDisksAsync()).Single().Name);
    }

    [Fact]
    public async Task QuickSearchFindsAFileByPartOfItsNameWithItsDisk()
    {
        await AddPhotosAsync();
        await AddBackupAsync();

        // The fragment matches inside the name, and each hit carries the name of the disk it is
        // on.
        var results = await _db.SearchAsync("bea");

        Assert.Equal(["Backup", "Photos"], results.Select(r => r.DiskName).OrderBy(n => n));
        Assert.All(results, r => Assert.Equal("beach_2020.jpg", r.File.FileName));
        // Passing a disk id restricts the same query to that disk, which leaves one of the two
        // copies.
        Assert.Single(await _db.SearchAsync("bea", results[0].File.DiskId));
    }

    [Fact]
    public async Task QuickSearchTakesQuotesAndOperatorsAsText()
    {
        await CatalogBuilder.AddDiskAsync(_db, "Docs",
            ("say \"hi\" AND bye.txt", 1, DateTime.Today), ("NOT this-one.txt", 1, DateTime.Today));

        // Each query must match as plain text: the quotes, AND, NOT and the hyphen are not treated
        // as search syntax, and OR, which appears in neither name, finds nothing.
        Assert.Single(await _db.SearchAsync("\"hi\""));
        Assert.Single(await _db.SearchAsync("AND"));
        Assert.Single(await _db.SearchAsync("NOT this-one"));
        Assert.Empty(await _db.SearchAsync("OR"));
    }

    [Fact]
    public async Task AdvancedSearchFiltersBySizeExtensionDateAndTagOnePageAtATimeInTheChosenOrder()
    {
        var photos = await AddPhotosAsync();
        await AddBackupAsync();

        // Size bounds are inclusive. sea.png at 1000 and both 3000-byte copies pass, while the
        // 500-byte notes.txt files and the 10000-byte big.iso do not, so the total is 3.
        var bySize = new AdvancedSearchFilter { MinSize = 1000, MaxSize = 3000, FilesOnly = true };
        // The arguments after the filter are disk ids (null for all), page number, page size, sort
        // column and direction. With size and false the largest come first, so page 1 holds both
        // 3000-byte files and page 2 holds the rest.
        var (page1, total) = await _db.AdvancedSearchAsync(bySize, null, 1, 2, "size", false);
        var (page2, _) = await _db.AdvancedSearchAsync(bySize, null, 2, 2, "size", false);
        Assert.Equal(3, total);
        Assert.Equal([3000L, 3000L], page1.Select(f => f.Size));
        Assert.Equal(["sea.png"], page2.Select(f => f.FileName));

        // A page past the end is empty, but the total still counts every match; this call uses the
        // default sort.
        var (pastTheEnd, stillTotal) = await _db.AdvancedSearchAsync(bySize, null, 3, 2);
        Assert.Empty(pastTheEnd);
        Assert.Equal(3, stillTotal);

        // Extension matching ignores case and does not need the dot, and the disk list limits the
        // search to Photos.
        var (jpgOnPhotos, _) = await _db.AdvancedSearchAsync(new AdvancedSearchFilter { Extensions = ["JPG"] }, [photos]);
        Assert.Equal(["Holidays/beach_2020.jpg"], jpgOnPhotos.Select(f => f.Path));

        // Date bounds are inclusive, so sea.png, dated exactly 2021-01-01, is kept; with date and
        // true the oldest file comes first.
        var (newer, _) = await _db.AdvancedSearchAsync(
            new AdvancedSearchFilter { DateFrom = new DateTime(2021, 1, 1), DateTo = new DateTime(2022, 12, 31), FilesOnly = true },
            null, 1, 10, "date", true);
        Assert.Equal(["sea.png", "beach_2020.jpg", "notes.txt"], newer.Select(f => f.FileName));

        var tagId = await _db.CreateTagAsync(new Tag { Name = "Keep" });
        // newer[2] is the Backup copy of notes.txt, dated 2022-03-03.
        await _db.AddTagToFileAsync(newer[2].Id, tagId);
        var (tagged, taggedCount) = await _db.AdvancedSearchAsync(new AdvancedSearchFilter { TagIds = [tagId] });
        // A filter holding only the tag returns just the files that carry it.
        Assert.Equal((1, newer[2].Id), (taggedCount, tagged.Single().Id));
    }

    [Fact]
    public async Task DuplicatesAreFoundAcrossDisksWithFiltersAndProgress()
    {
        var photos = await AddPhotosAsync();
        var backup = await AddBackupAsync();

        // Copies are grouped across disks even though their folders and dates differ; sea.png and
        // big.iso have no twin, so they form no group.
        var all = await _db.FindDuplicatesAsync();
        Assert.Equal(["beach_2020.jpg", "notes.txt"], all.Select(g => g.FileName));
        // With two copies of 3000 bytes each, the expected wasted space is 3000 bytes.
        Assert.Equal(3000, all[0].WastedSpace);
        Assert.Equal(["Backup", "Photos"], all[0].Files.Select(f => f.DiskName).OrderBy(n => n));

        var progress = new List<DuplicateSearchProgress>();
        // Only beach_2020.jpg passes the Image type and the 1000-byte minimum, because notes.txt
        // is text and only 500 bytes. The callback receives each progress report, and the last one
        // reads 100 percent.
        var images = await _db.FindDuplicatesWithFiltersAsync(
            new DuplicateSearchFilters { DiskIds = [photos, backup], FileType = "Image", MinSize = 1000 }, progress.Add);
        Assert.Equal("beach_2020.jpg", images.Single().FileName);
        Assert.Equal(100, progress.Last().Percentage);

        // Limited to Photos alone, no file has a second copy, and a name filter that matches
        // nothing leaves no groups.
        Assert.Empty(await _db.FindDuplicatesWithFiltersAsync(new DuplicateSearchFilters { DiskIds = [photos] }));
        Assert.Empty(await _db.FindDuplicatesWithFiltersAsync(new DuplicateSearchFilters { NameContains = "zzz" }));
    }

    [Fact]
    public async Task DuplicatesDateToTakesInItsWholeDay()
    {
        // From is noon and To is midnight of the same day. Read literally, neither the 10:00 copy
        // nor the 23:00 copy would fall in range, so the single group shows that From drops to the
        // start of the day and To reaches its end.
        var day = new DateTime(2022, 5, 1);
        await CatalogBuilder.AddDiskAsync(_db, "A", ("song.mp3", 700, day.AddHours(10)));
        await CatalogBuilder.AddDiskAsync(_db, "B", ("song.mp3", 700, day.AddHours(23)));

        // the date picker may carry a time of day: both bounds are whole days
        Assert.Single(await _db.FindDuplicatesWithFiltersAsync(new DuplicateSearchFilters { DateFrom = day.AddHours(12), DateTo = day }));
        // A To of 30 April excludes both copies dated 1 May, so no group remains.
        Assert.Empty(await _db.FindDuplicatesWithFiltersAsync(new DuplicateSearchFilters { DateTo = day.AddDays(-1) }));
    }

    [Fact]
    public async Task StatisticsOfADiskListLargestFilesFoldersExtensionsTypesAndDates()
    {
        var diskId = await AddPhotosAsync();

        var stats = await _db.GetStatisticsAsync(diskId);

        // Photos has 3 files, 2 folders (Holidays and Sub) and 3000 + 1000 + 500 = 4500 bytes.
        Assert.Equal((3, 2, 4500L), (stats.TotalFiles, stats.TotalFolders, stats.TotalSize));
        Assert.Equal("beach_2020.jpg", stats.LargestFiles[0].FileName);
        // Folders rank by size: Holidays at 4000 bytes comes ahead of Sub at 1000.
        Assert.Equal(["Holidays", "Sub"], stats.LargestFolders.Select(f => f.Name));
        Assert.Equal([".jpg", ".png", ".txt"], stats.TopExtensions.Select(e => e.Extension));
        // The image total adds the jpg and the png: 3000 + 1000 = 4000.
        Assert.Equal(4000, stats.FileTypeStats[FileType.Image].TotalSize);
        Assert.Equal(1, stats.FileTypeStats[FileType.Text].FileCount);
        Assert.Equal(new DateTime(2018, 1, 1), stats.OldestFile);
        Assert.Equal(new DateTime(2021, 1, 1), stats.NewestFile);
    }

    [Fact]
    public async Task TagsAreAddedToFilesFoundByTagAndDeleted()
    {
        var diskId = await AddPhotosAsync();
        var files = await _db.GetAllFilesForDiskAsync(diskId);
        // The default tags are created from Tag.GetDefaultTags, so the stored count matches that
        // list.
        await _db.EnsureDefaultTagsAsync();
        var tags = await _db.GetAllTagsAsync();
        Assert.Equal(Tag.GetDefaultTags().Count, tags.Count);

        var tag = tags[0];
        await _db.AddTagToFileAsync(files[0].Id, tag.Id);
        await _db.AddTagToFileAsync(files[1].Id, tag.Id);
        // Removing the link from files[1] leaves only files[0] tagged. The next three checks read
        // this back by tag, by file and by the tag's file count.
        await _db.RemoveTagFromFileAsync(files[1].Id, tag.Id);

        Assert.Equal([files[0].Id], (await _db.GetFilesByTagAsync(tag.Id, diskId)).Select(f => f.Id));
        Assert.Equal(tag.Name, (await _db.GetTagsForFileAsync(files[0].Id)).Single().Name);
        Assert.Equal(1, (await _db.GetAllTagsAsync()).Single(t => t.Id == tag.Id).FileCount);

        // Deleting a tag also drops it from the files that carried it.
        await _db.DeleteTagAsync(tag.Id);
        Assert.DoesNotContain(await _db.GetAllTagsAsync(), t => t.Id == tag.Id);
        Assert.Empty(await _db.GetTagsForFileAsync(files[0].Id));
    }

    [Fact]
    public async Task AFolderNoteIsSavedChangedReadAndRemovedWhenEmptied()
    {
        var diskId = await AddPhotosAsync();
        var folder = (await _db.GetFilesAsync(diskId))[0];

        await _db.SetFolderNoteAsync(folder.Id, "first");
        // A second save replaces the first note instead of adding another.
        await _db.SetFolderNoteAsync(folder.Id, "second");

        Assert.Equal("second", (await _db.GetFolderNoteAsync(folder.Id))!.Note);
        // The per-disk read returns the notes keyed by folder id.
        Assert.Equal("second", (await _db.GetAllFolderNotesForDiskAsync(diskId))[folder.Id]);

        // Saving a note made only of whitespace removes it, so reading it back gives null.
        await _db.SetFolderNoteAsync(folder.Id, " ");
        Assert.Null(await _db.GetFolderNoteAsync(folder.Id));
    }

    [Fact]
    public async Task ScanHistoryAndItsChangesAreSavedAndRead()
    {
        var diskId = await AddPhotosAsync();

        // The arguments are disk id, file count, folder count, total size and duration in seconds,
        // and they are checked field by field below.
        var historyId = await _db.SaveScanHistoryAsync(diskId, 3, 2, 4500, 7);
        await _db.SaveScanChangesAsync(historyId,
        [
            new ScanChange { ChangeType = ScanChange.Removed, FilePath = "old.txt", FileName = "old.txt", FileSize = 5 },
            new ScanChange { ChangeType = ScanChange.Added, FilePath = "notes.txt", FileName = "notes.txt", FileSize = 500 }
        ]);

        var entry = (await _db.GetScanHistoryAsync(diskId)).Single();
        Assert.Equal((historyId, 3, 2, 4500L, 7), (entry.Id, entry.TotalFiles, entry.TotalFolders, entry.TotalSize, entry.DurationSeconds));
        var changes = await _db.GetScanChangesAsync(historyId);
        // Changes saved as Removed then Added come back as Added then Removed, so the read order
        // is not the insertion order.
        Assert.Equal([ScanChange.Added, ScanChange.Removed], changes.Select(c => c.ChangeType));
        Assert.Equal(500, changes[0].FileSize);
        // The path map gives each stored relative path its size and modified date; it reflects the
        // seeded catalogue, not the saved changes.
        Assert.Equal((500L, new DateTime(2019, 1, 1)), (await _db.GetAllFilePathsForDiskAsync(diskId))["notes.txt"]);
    }

    [Fact]
    public async Task ADiskIsRenamedThenDeletedWithItsFiles()
    {
        var diskId = await AddPhotosAsync();
        var other = await AddBackupAsync();
        var disk = (await _db.GetDiskByIdAsync(diskId))!;

        disk.Name = "Photos 2020";
        // After the update, the disk is found under its new name with the same id.
        await _db.UpdateDiskAsync(disk);
        Assert.Equal(diskId, (await _db.GetDiskByNameAsync("Photos 2020"))!.Id);

        // Deleting Photos removes its files from the listing and from search, while Backup keeps
        // its three files.
        await _db.DeleteDiskAsync(diskId);

        Assert.Null(await _db.GetDiskByIdAsync(diskId));
        // With false the listing also includes folders, as the rescan test shows, so no entry of
        // either kind remains.
        Assert.Empty(await _db.GetAllFilesForDiskAsync(diskId, false));
        Assert.Empty(await _db.SearchAsync("sea"));
        Assert.Equal(3, (await _db.GetAllFilesForDiskAsync(other)).Count);
    }

    [Fact]
    public async Task AnEmptyCatalogueAnswersWithEmptyResults()
    {
        Assert.Empty(await _db.GetAllDisksAsync());
        Assert.Empty(await _db.SearchAsync("anything"));
        Assert.Empty(await _db.FindDuplicatesAsync());
        var (files, total) = await _db.AdvancedSearchAsync(new AdvancedSearchFilter());
        Assert.Equal(0, total);
        Assert.Empty(files);
        // Statistics for a disk that does not exist come back with zero totals and no oldest date
        // rather than an error.
        var stats = await _db.GetStatisticsAsync(1);
        Assert.Equal((0, 0L, null), (stats.TotalFiles, stats.TotalSize, stats.OldestFile));
    }
}
