/*
 * Checks the files ExportService writes for one seeded disk by reading the CSV lines, parsing the
 * JSON tree and searching the HTML text. It also checks that CatalogExportService.CompressToBrotli
 * produces Brotli-compressed JSON that deserializes back into DiskExportData. One file name
 * contains double quotes so that the CSV and HTML escaping can be seen.
 */
using System.IO.Compression;
using System.Text.Json;
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.Tests;

public class ExportServiceTests
{
    [Fact]
    public async Task ADiskIsExportedToCsvJsonAndHtmlAndAFolderToCsv()
    {
        using var temp = new TempFolder();
        using var db = new DatabaseService(Path.Combine(temp.Path, "catalog.db"));
        var diskId = await CatalogBuilder.AddDiskAsync(db, "Photos",
            ("Holidays/beach \"sun\".jpg", 3000, new DateTime(2020, 6, 1)),
            ("Holidays/Sub/sea.png", 1000, new DateTime(2021, 1, 1)),
            ("notes.txt", 500, new DateTime(2019, 1, 1)));
        var export = new ExportService(db);

        var csv = Path.Combine(temp.Path, "disk.csv");
        await export.ExportToCsvAsync(diskId, csv);
        var csvLines = File.ReadAllLines(csv);
        Assert.Equal(6, csvLines.Length);
        // A file row starts with the quoted path, name and extension, followed by the size without
        // quotes.
        Assert.Contains(csvLines, l => l.StartsWith("\"Holidays/Sub/sea.png\",\"sea.png\",\".png\",1000,"));
        // A double quote inside a value is doubled within the surrounding quotes.
        Assert.Contains(csvLines, l => l.Contains("\"beach \"\"sun\"\".jpg\""));

        var json = Path.Combine(temp.Path, "disk.json");
        await export.ExportToJsonAsync(diskId, json);
        using (var doc = JsonDocument.Parse(File.ReadAllText(json)))
        {
            // The disk object keeps its property names as declared, while the file tree uses
            // lower-case name and children and nests each folder's entries beneath it.
            Assert.Equal("Photos", doc.RootElement.GetProperty("disk").GetProperty("Name").GetString());
            var holidays = doc.RootElement.GetProperty("files")[0];
            Assert.Equal("Holidays", holidays.GetProperty("name").GetString());
            // The first child of Holidays is Sub, and the first child of Sub is sea.png.
            Assert.Equal("sea.png", holidays.GetProperty("children")[0].GetProperty("children")[0].GetProperty("name").GetString());
        }

        var html = Path.Combine(temp.Path, "disk.html");
        await export.ExportToHtmlAsync(diskId, html);
        var page = File.ReadAllText(html);
        Assert.Contains("sea.png", page);
        // Names are entity-encoded in the HTML, so the quotes become &quot;.
        Assert.Contains("beach &quot;sun&quot;.jpg", page);
        Assert.Contains("<td>.jpg</td>", page);

        var holidaysId = (await db.GetFilesAsync(diskId))[0].Id;
        var folderCsv = Path.Combine(temp.Path, "folder.csv");
        // The folder export prefixes entries below Holidays with the given base path, joined by
        // backslashes, and leaves out notes.txt, which lies outside the folder.
        await export.ExportFolderToCsvAsync(diskId, holidaysId, "E:\\Holidays", folderCsv);
        var folderLines = File.ReadAllLines(folderCsv);
        Assert.Equal(4, folderLines.Length);
        Assert.StartsWith("\"E:\\Holidays\\Sub\\sea.png\",\"sea.png\"", folderLines[2]);
        Assert.DoesNotContain(folderLines, l => l.Contains("notes.txt"));
    }

    [Fact]
    public void TheCompressedDiskExportIsBrotliCompressedJson()
    {
        var export = new DiskExportData
        {
            DiskName = "Photos",
            Files = [new FileExportData { FileName = "sea.png", Path = "Holidays/sea.png", Size = 1000 }]
        };

        // The compression method is static and needs no database; the test reverses it with a
        // decompressing BrotliStream read straight by JsonSerializer.
        var compressed = CatalogExportService.CompressToBrotli(export);

        using var json = new BrotliStream(new MemoryStream(compressed), CompressionMode.Decompress);
        var read = JsonSerializer.Deserialize<DiskExportData>(json)!;
        Assert.Equal("Photos", read.DiskName);
        Assert.Equal(("Holidays/sea.png", 1000L), (read.Files.Single().Path, read.Files.Single().Size));
    }
}
