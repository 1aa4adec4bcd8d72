/*
 * Writes one disk's catalog, a chosen folder, a search result list or a duplicate report to a file
 * as CSV, JSON or HTML. Each export builds the whole text in memory and then writes it with a
 * single UTF-8 file write. The disk-based exports walk the stored folder tree through the same
 * child query, starting with a null parent id and recursing into each folder's id. CSV rows and
 * JSON nodes list each folder before its contents, while the HTML export caps both depth and items
 * per folder.
 */
using System.Text;
using System.Text.Json;
using DiskCatalog.Models;

namespace DiskCatalog.Services;

/// <summary>
/// Service for exporting disk catalog data
/// </summary>
public class ExportService
{
    /// <summary>
    /// Source of disk records, statistics and per-parent child lists; every export except the
    /// search and duplicate ones reads through it.
    /// </summary>
    private readonly DatabaseService _db;

    public ExportService(DatabaseService db)
    {
        _db = db;
    }

    /// <summary>
    /// Export disk catalog to CSV format
    /// </summary>
    public async Task ExportToCsvAsync(long diskId, string outputPath)
    {
        // An unknown id returns without creating or overwriting the output file, so callers get no
        // error and no file.
        var disk = await _db.GetDiskByIdAsync(diskId);
        if (disk == null) return;

        var sb = new StringBuilder();
        sb.AppendLine("Path,FileName,Extension,Size,ModifiedDate,IsFolder,Depth");

        // Rows come out depth-first: each folder's row is followed at once by all of its
        // descendants, and only then by its next sibling.
        await ExportFilesToCsvRecursive(diskId, null, sb);

        await File.WriteAllTextAsync(outputPath, sb.ToString(), Encoding.UTF8);
    }

    private async Task ExportFilesToCsvRecursive(long diskId, long? parentId, StringBuilder sb)
    {
        var files = await _db.GetFilesAsync(diskId, parentId);
        
        foreach (var file in files)
        {
            // Path and name are quoted with inner quotes doubled; the date uses the round-trip "O"
            // format, and IsFolder prints as True or False.
            sb.AppendLine($"\"{EscapeCsv(file.Path)}\",\"{EscapeCsv(file.FileName)}\",\"{file.Extension}\",{file.Size},\"{file.ModifiedDate:O}\",{file.IsFolder},{file.Depth}");

            if (file.IsFolder)
            {
                await ExportFilesToCsvRecursive(diskId, file.Id, sb);
            }
        }
    }

    /// <summary>
    /// Doubles each double quote so that a field wrapped in quotes stays one CSV field, e.g. a"b
    /// becomes a""b. Callers add the outer quotes. The value must not be null, since Replace is
    /// called on it.
    /// </summary>
    private static string EscapeCsv(string value)
    {
        return value.Replace("\"", "\"\"");
    }

    /// <summary>
    /// Export disk catalog to JSON format
    /// </summary>
    public async Task ExportToJsonAsync(long diskId, string outputPath)
    {
        var disk = await _db.GetDiskByIdAsync(diskId);
        if (disk == null) return;

        // The disk properties keep their own names (Name, VolumeLabel, ...) as JSON keys, while
        // the file nodes use the lowercase names given in GetAllFilesRecursive.
        var exportData = new
        {
            disk = new
            {
                disk.Name,
                disk.VolumeLabel,
                disk.VolumeSerial,
                disk.OriginalPath,
                disk.TotalSize,
                disk.TotalFiles,
                disk.TotalFolders,
                disk.ScanDate,
                disk.Category
            },
            files = await GetAllFilesRecursive(diskId, null)
        };

        // Serializing a List<object> uses each element's runtime anonymous type, so folder and
        // file nodes keep their different property sets.
        var json = JsonSerializer.Serialize(exportData, new JsonSerializerOptions
        {
            WriteIndented = true
        });

        await File.WriteAllTextAsync(outputPath, json, Encoding.UTF8);
    }

    /// <summary>
    /// Builds a nested tree in which folders carry name, path, isFolder, modifiedDate and a
    /// children list built by recursion, while files carry extension and size instead of children.
    /// An empty folder gets an empty children list.
    /// </summary>
    private async Task<List<object>> GetAllFilesRecursive(long diskId, long? parentId)
    {
        var result = new List<object>();
        var files = await _db.GetFilesAsync(diskId, parentId);

        foreach (var file in files)
        {
            if (file.IsFolder)
            {
                result.Add(new
                {
                    name = file.FileName,
                    path = file.Path,
                    isFolder = file.IsFolder,
                    modifiedDate = file.ModifiedDate,
                    children = await GetAllFilesRecursive(diskId, file.Id)
                });
            }
            else
            {
                result.Add(new
                {
                    name = file.FileName,
                    path = file.Path,
                    extension = file.Extension,
                    size = file.Size,
                    modifiedDate = file.ModifiedDate,
                    isFolder = file.IsFolder
                });
            }
        }

        return result;
    }

    /// <summary>
    /// Export disk catalog to HTML format with tree view
    /// </summary>
    public async Task ExportToHtmlAsync(long diskId, string outputPath)
    {
        // Returns without writing anything when the disk is not found; the statistics are only
        // fetched after this check.
        var disk = await _db.GetDiskByIdAsync(diskId);
        if (disk == null) return;

        var stats = await _db.GetStatisticsAsync(diskId);
        var html = new StringBuilder();

        html.AppendLine("<!DOCTYPE html>");
        html.AppendLine("<html lang=\"en\">");
        html.AppendLine("<head>");
        html.AppendLine("    <meta charset=\"UTF-8\">");
        html.AppendLine("    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
        // The disk name is HTML-encoded here and in the heading, so markup characters in it show
        // as text.
        html.AppendLine($"    <title>Disk Catalog - {HtmlEncode(disk.Name)}</title>");
        html.AppendLine("    <style>");
        html.AppendLine(@"
        * { box-sizing: border-box; margin: 0; padding: 0; }
        body { font-family: 'Segoe UI', Tahoma, sans-serif; background: #1a1a2e; color: #fff; padding: 20px; }
        h1 { color: #e94560; margin-bottom: 20px; }
        h2 { color: #4ecca3; margin: 20px 0 10px; }
        .stats { display: grid; grid-template-columns: repeat(auto-fit, minmax(200px, 1fr)); gap: 15px; margin-bottom: 30px; }
        .stat-card { background: #16213e; padding: 20px; border-radius: 10px; }
        .stat-value { font-size: 24px; font-weight: bold; color: #4ecca3; }
        .stat-label { color: #a0a0a0; font-size: 14px; }
        .tree { background: #16213e; border-radius: 10px; padding: 20px; }
        .tree ul { list-style: none; padding-left: 20px; }
        .tree > ul { padding-left: 0; }
        .tree li { padding: 5px 0; }
        .folder { cursor: pointer; color: #ffc107; }
        .folder:before { content: '📁 '; }
        .folder.open:before { content: '📂 '; }
        .file { color: #fff; }
        .file:before { content: '📄 '; }
        .file.image:before { content: '🖼️ '; }
        .file.video:before { content: '🎬 '; }
        .file.audio:before { content: '🎵 '; }
        .file.archive:before { content: '📦 '; }
        .size { color: #a0a0a0; font-size: 12px; margin-left: 10px; }
        .hidden { display: none; }
        #search { width: 100%; padding: 10px; margin-bottom: 20px; border: none; border-radius: 5px; background: #16213e; color: #fff; font-size: 16px; }
        #search::placeholder { color: #606060; }
        table { width: 100%; border-collapse: collapse; margin-top: 20px; }
        th, td { text-align: left; padding: 10px; border-bottom: 1px solid #0f3460; }
        th { background: #0f3460; color: #4ecca3; }
        tr:hover { background: #1f4068; }
        ");
        html.AppendLine("    </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body>");

        html.AppendLine($"    <h1>📀 {HtmlEncode(disk.Name)}</h1>");

        html.AppendLine("    <div class=\"stats\">");
        html.AppendLine($"        <div class=\"stat-card\"><div class=\"stat-value\">{disk.FormattedSize}</div><div class=\"stat-label\">Total Size</div></div>");
        html.AppendLine($"        <div class=\"stat-card\"><div class=\"stat-value\">{disk.TotalFiles:N0}</div><div class=\"stat-label\">Files</div></div>");
        html.AppendLine($"        <div class=\"stat-card\"><div class=\"stat-value\">{disk.TotalFolders:N0}</div><div class=\"stat-label\">Folders</div></div>");
        html.AppendLine($"        <div class=\"stat-card\"><div class=\"stat-value\">{disk.FormattedScanDate}</div><div class=\"stat-label\">Scan Date</div></div>");
        html.AppendLine("    </div>");

        // The inline script defined at the end of the body runs filterTree on every key release in
        // this box.
        html.AppendLine("    <input type=\"text\" id=\"search\" placeholder=\"Search files...\" onkeyup=\"filterTree()\">");

        // The extension table is left out when there are no extension statistics, and it shows at
        // most the first 10 entries in the order given.
        if (stats.TopExtensions.Count > 0)
        {
            html.AppendLine("    <h2>Top Extensions</h2>");
            html.AppendLine("    <table>");
            html.AppendLine("        <tr><th>Extension</th><th>Count</th><th>Size</th></tr>");
            foreach (var ext in stats.TopExtensions.Take(10))
            {
                html.AppendLine($"        <tr><td>{HtmlEncode(ext.Extension)}</td><td>{ext.FileCount:N0}</td><td>{ext.FormattedSize}</td></tr>");
            }
            html.AppendLine("    </table>");
        }

        html.AppendLine("    <h2>Files</h2>");
        html.AppendLine("    <div class=\"tree\">");
        html.AppendLine("        <ul id=\"file-tree\">");

        // Starts the tree at the root level with depth 0 and appends its list items inside the
        // file-tree list.
        await WriteHtmlTreeRecursive(diskId, null, html, 0);

        html.AppendLine("        </ul>");
        html.AppendLine("    </div>");

        // The click handler toggles the folder span's open class and hides or shows the list that
        // directly follows it. The filter matches against each item's full text, so a folder stays
        // visible and is expanded when any descendant name contains the query. An empty query
        // shows everything again.
        html.AppendLine(@"
    <script>
        document.querySelectorAll('.folder').forEach(folder => {
            folder.addEventListener('click', function(e) {
                e.stopPropagation();
                this.classList.toggle('open');
                const ul = this.nextElementSibling;
                if (ul) ul.classList.toggle('hidden');
            });
        });

        function filterTree() {
            const query = document.getElementById('search').value.toLowerCase();
            document.querySelectorAll('.tree li').forEach(li => {
                const text = li.textContent.toLowerCase();
                li.style.display = query === '' || text.includes(query) ? '' : 'none';
                const ul = li.querySelector(':scope > ul');
                if (ul && query !== '' && text.includes(query)) { ul.classList.remove('hidden'); li.firstElementChild.classList.add('open'); }
            });
        }
    </script>");
        html.AppendLine("</body>");
        html.AppendLine("</html>");

        await File.WriteAllTextAsync(outputPath, html.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// Writes one list item per entry. A folder's children go into a nested list that starts
    /// hidden, which the script's click handler reveals.
    /// </summary>
    private async Task WriteHtmlTreeRecursive(long diskId, long? parentId, StringBuilder sb, int depth)
    {
        // Depths 0 through 10 are written, so 11 levels at most. A folder at depth 10 still gets
        // its empty nested list, because the call at depth 11 returns here.
        if (depth > 10) return;

        var files = await _db.GetFilesAsync(diskId, parentId);

        // Each folder shows at most its first 1000 entries, counting files and subfolders
        // together, in the order the query returns them.
        foreach (var file in files.Take(1000))
        {
            if (file.IsFolder)
            {
                sb.AppendLine($"            <li><span class=\"folder\">{HtmlEncode(file.FileName)}</span>");
                sb.AppendLine($"                <ul class=\"hidden\">");
                await WriteHtmlTreeRecursive(diskId, file.Id, sb, depth + 1);
                sb.AppendLine("                </ul>");
                sb.AppendLine("            </li>");
            }
            else
            {
                // The returned class picks one of the icon rules defined in the style block; an
                // empty class falls back to the plain file icon.
                var cssClass = GetFileClass(file.Extension);
                sb.AppendLine($"            <li><span class=\"file {cssClass}\">{HtmlEncode(file.FileName)}<span class=\"size\">{file.FormattedSize}</span></span></li>");
            }
        }
    }

    /// <summary>
    /// Maps an extension, including its leading dot and ignoring case, to an icon class, e.g.
    /// ".JPG" gives "image". Null, empty or unlisted extensions give "".
    /// </summary>
    private static string GetFileClass(string? extension)
    {
        if (string.IsNullOrEmpty(extension)) return "";

        return extension.ToLowerInvariant() switch
        {
            ".jpg" or ".png" or ".gif" or ".bmp" or ".jpeg" or ".webp" => "image",
            ".mp4" or ".mkv" or ".mov" or ".avi" or ".wmv" => "video",
            ".mp3" or ".aac" or ".wav" or ".ogg" or ".flac" => "audio",
            ".zip" or ".rar" or ".tar" or ".7z" or ".gz" => "archive",
            _ => ""
        };
    }

    private static string HtmlEncode(string value)
    {
        return System.Net.WebUtility.HtmlEncode(value);
    }

    /// <summary>
    /// Export duplicates to HTML report
    /// </summary>
    public async Task ExportDuplicatesToHtmlAsync(List<DuplicateGroup> duplicates, string outputPath)
    {
        // Works only from the given groups and does not read the database.
        var html = new StringBuilder();

        html.AppendLine("<!DOCTYPE html>");
        html.AppendLine("<html lang=\"en\">");
        html.AppendLine("<head>");
        html.AppendLine("    <meta charset=\"UTF-8\">");
        html.AppendLine("    <title>Duplicate Files Report</title>");
        html.AppendLine("    <style>");
        html.AppendLine(@"
        body { font-family: 'Segoe UI', sans-serif; background: #1a1a2e; color: #fff; padding: 20px; }
        h1 { color: #e94560; }
        .summary { background: #16213e; padding: 20px; border-radius: 10px; margin-bottom: 20px; }
        .group { background: #16213e; padding: 15px; margin: 10px 0; border-radius: 10px; border-left: 4px solid #e94560; }
        .filename { font-weight: bold; color: #4ecca3; }
        .size { color: #ffc107; }
        .location { color: #a0a0a0; padding: 5px 0 5px 20px; }
        ");
        html.AppendLine("    </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body>");

        html.AppendLine("    <h1>Duplicate Files Report</h1>");

        // The group count and wasted total cover every group, even though only the first 500
        // groups are listed below.
        var totalWasted = duplicates.Sum(g => g.WastedSpace);
        html.AppendLine($"    <div class=\"summary\">");
        html.AppendLine($"        <p>Found <strong>{duplicates.Count}</strong> duplicate groups</p>");
        html.AppendLine($"        <p>Total wasted space: <strong class=\"size\">{FormatSize(totalWasted)}</strong></p>");
        html.AppendLine($"    </div>");

        foreach (var group in duplicates.Take(500))
        {
            html.AppendLine($"    <div class=\"group\">");
            html.AppendLine($"        <div class=\"filename\">{HtmlEncode(group.FileName)}</div>");
            html.AppendLine($"        <div class=\"size\">{group.FormattedSize} x {group.Count} copies (wasted: {group.FormattedWastedSpace})</div>");
            
            // Each location shows the disk name in brackets, then the stored path, both
            // HTML-encoded.
            foreach (var file in group.Files)
            {
                html.AppendLine($"        <div class=\"location\">[{HtmlEncode(file.DiskName)}] {HtmlEncode(file.Path)}</div>");
            }
            html.AppendLine($"    </div>");
        }

        html.AppendLine("</body>");
        html.AppendLine("</html>");

        await File.WriteAllTextAsync(outputPath, html.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or reaches TB, then prints up to two
    /// decimals, e.g. 1536 becomes "1.5 KB" and 500 stays "500 B". Values of 1024 TB or more stay
    /// in TB.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        int order = 0;
        double size = bytes;

        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }

        return $"{size:0.##} {sizes[order]}";
    }

    /// <summary>
    /// Export a specific folder's contents to CSV format
    /// </summary>
    public async Task ExportFolderToCsvAsync(long diskId, long? folderId, string folderPath, string outputPath, bool includeSubfolders = true)
    {
        var sb = new StringBuilder();
        // Adds a formatted size column plus FileCount and TotalSize to the columns of the
        // whole-disk export, and it leaves out Depth.
        sb.AppendLine("FullPath,FileName,Extension,Size,SizeFormatted,ModifiedDate,IsFolder,FileCount,TotalSize");

        // A null folderId is passed on as the parent id, giving the same top-level start as the
        // whole-disk exports.
        await ExportFolderRecursive(diskId, folderId, folderPath, sb, includeSubfolders);

        await File.WriteAllTextAsync(outputPath, sb.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// With includeSubfolders false, only the direct children of parentId are written.
    /// </summary>
    private async Task ExportFolderRecursive(long diskId, long? parentId, string basePath, StringBuilder sb, bool includeSubfolders)
    {
        var files = await _db.GetFilesAsync(diskId, parentId);

        foreach (var file in files)
        {
            // The path is rebuilt from the caller's base path instead of the stored path, e.g.
            // base "Music" and name "a.mp3" give "Music\a.mp3". An empty base gives just the name.
            var fullPath = string.IsNullOrEmpty(basePath) ? file.FileName : basePath + "\\" + file.FileName;
            // Folders report their TotalSize in both size columns, and files report their own
            // Size.
            var size = file.IsFolder ? FormatSize(file.TotalSize) : FormatSize(file.Size);

            // The date uses minute precision (yyyy-MM-dd HH:mm) instead of the round-trip format
            // of the whole-disk CSV, and a null extension is written as an empty quoted field.
            sb.AppendLine($"\"{EscapeCsv(fullPath)}\",\"{EscapeCsv(file.FileName)}\",\"{file.Extension ?? ""}\",{(file.IsFolder ? file.TotalSize : file.Size)},\"{size}\",\"{file.ModifiedDate:yyyy-MM-dd HH:mm}\",{file.IsFolder},{file.FileCount},{file.TotalSize}");

            if (file.IsFolder && includeSubfolders)
            {
                await ExportFolderRecursive(diskId, file.Id, fullPath, sb, includeSubfolders);
            }
        }
    }

    /// <summary>
    /// Export search results to CSV format
    /// </summary>
    public async Task ExportSearchResultsToCsvAsync(List<FileEntry> files, string outputPath)
    {
        // Rows follow the order of the given list, without recursion into folders.
        var sb = new StringBuilder();
        sb.AppendLine("Path,FileName,Extension,Size,SizeFormatted,ModifiedDate,IsFolder");

        foreach (var file in files)
        {
            var size = file.IsFolder ? FormatSize(file.TotalSize) : FormatSize(file.Size);
            // Same size and date rules as the folder export, but it uses each entry's stored path
            // and has no count or total columns.
            sb.AppendLine($"\"{EscapeCsv(file.Path)}\",\"{EscapeCsv(file.FileName)}\",\"{file.Extension ?? ""}\",{(file.IsFolder ? file.TotalSize : file.Size)},\"{size}\",\"{file.ModifiedDate:yyyy-MM-dd HH:mm}\",{file.IsFolder}");
        }

        await File.WriteAllTextAsync(outputPath, sb.ToString(), Encoding.UTF8);
    }
}
