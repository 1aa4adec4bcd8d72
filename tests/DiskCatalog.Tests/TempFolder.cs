/*
 * Gives each test its own uniquely named folder under the system temp directory, offers a helper
 * that writes files at relative paths, and removes the folder on disposal.
 */
namespace DiskCatalog.Tests;

/// <summary>A folder under the system temp path, deleted with the test.</summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "diskcatalog-tests", Guid.NewGuid().ToString("N"));

    public TempFolder() => Directory.CreateDirectory(Path);

    /// <summary>
    /// Creates the parent folders, writes the text (x by default) and returns the full path.
    /// </summary>
    public string File(string relativePath, string content = "x")
    {
        var full = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        System.IO.File.WriteAllText(full, content);
        return full;
    }

    public void Dispose()
    {
        // Clearing the SQLite pools closes pooled connections that still hold database files, so
        // they do not block the delete below.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // An IOException leaves the folder in place instead of failing the test.
        try { Directory.Delete(Path, true); } catch (IOException) { }
    }
}
