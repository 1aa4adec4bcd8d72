/*
 * Builds a test catalog in a DatabaseService. AddDiskAsync inserts a disk, creates each ancestor
 * folder of the given paths through the recursive Folder helper, inserts the files under those
 * folders, then writes folder and disk totals. Paths use '/' and Depth counts those separators.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.Tests;

/// <summary>Stores disks with nested folders and files in a DatabaseService the way the scanner does.</summary>
public static class CatalogBuilder
{
    public static async Task<long> AddDiskAsync(DatabaseService db, string name, params (string Path, long Size, DateTime Modified)[] files)
    {
        var diskId = await db.InsertDiskAsync(new Disk { Name = name, OriginalPath = "/media/" + name, MediaType = MediaType.ExternalHDD });
        var folders = new Dictionary<string, FileEntry>();

        // Returns null for an empty path (top level) and reuses a folder already built; otherwise
        // it builds the parent first, so every folder is inserted after its parent.
        FileEntry? Folder(string path)
        {
            if (path.Length == 0) return null;
            if (folders.TryGetValue(path, out var existing)) return existing;
            var parent = Folder(System.IO.Path.GetDirectoryName(path) ?? "");
            var folder = new FileEntry
            {
                DiskId = diskId, ParentId = parent?.Id, Path = path, FileName = System.IO.Path.GetFileName(path),
                IsFolder = true, Depth = path.Count(c => c == '/'), ModifiedDate = new DateTime(2018, 1, 1)
            };
            // Folder is synchronous because it is also called from the Select lambda, so the
            // insert is waited on here.
            db.InsertFilesAsync([folder]).Wait();
            return folders[path] = folder;
        }

        var entries = files.Select(f =>
        {
            var parent = Folder(System.IO.Path.GetDirectoryName(f.Path) ?? "");
            return new FileEntry
            {
                DiskId = diskId, ParentId = parent?.Id, Path = f.Path, FileName = System.IO.Path.GetFileName(f.Path),
                Extension = System.IO.Path.GetExtension(f.Path).ToLowerInvariant(), Size = f.Size, ModifiedDate = f.Modified,
                Depth = f.Path.Count(c => c == '/')
            };
        }).ToList();
        await db.InsertFilesAsync(entries);

        foreach (var (path, folder) in folders)
        {
            // Only files are counted, at any depth: for folder "a", files "a/x" and "a/b/y" both
            // count, giving 2 files.
            var inside = entries.Where(e => e.Path.StartsWith(path + "/")).ToList();
            await db.UpdateFolderStatsAsync(folder.Id, inside.Count, inside.Sum(e => e.Size));
        }

        var disk = (await db.GetDiskByIdAsync(diskId))!;
        disk.TotalFiles = entries.Count;
        disk.TotalFolders = folders.Count;
        disk.TotalSize = entries.Sum(e => e.Size);
        await db.UpdateDiskAsync(disk);
        return diskId;
    }
}
