/*
 * Keeps one AppSettings instance, read once at construction from settings.json in the given folder
 * or in a DiskCatalog folder under local application data, which is created first. A missing file
 * or a JSON null yields defaults. UpdateSettings applies a change to that shared instance and
 * writes the whole object back as indented JSON.
 */
using System.Text.Json;
using DiskCatalog.Models;

namespace DiskCatalog.Services;

/// <summary>
/// Ustawienia aplikacji zapisywane jako JSON obok bazy danych (%LOCALAPPDATA%\DiskCatalog\settings.json).
/// </summary>
public class AppSettings
{
    public string Language { get; set; } = "pl";
    public bool ShowHiddenFiles { get; set; }
    public bool CalculateHash { get; set; }
    /// <summary>
    /// A file that lists ExcludeFolders replaces these defaults instead of adding to them.
    /// </summary>
    public List<string> ExcludeFolders { get; set; } = ["$RECYCLE.BIN", "System Volume Information"];
    public List<string> ExcludeExtensions { get; set; } = [];
    public FileTypeColors Colors { get; set; } = new();
}

public class SettingsService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string _settingsPath;

    public AppSettings Settings { get; }

    public SettingsService(string? settingsFolder = null)
    {
        var folder = settingsFolder ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DiskCatalog");
        Directory.CreateDirectory(folder);
        _settingsPath = Path.Combine(folder, "settings.json");

        // Properties absent from the file keep their initializer defaults; malformed JSON throws
        // from the constructor.
        Settings = File.Exists(_settingsPath)
            ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_settingsPath)) ?? new AppSettings()
            : new AppSettings();
    }

    public void Save() => File.WriteAllText(_settingsPath, JsonSerializer.Serialize(Settings, JsonOptions));

    public void UpdateSettings(Action<AppSettings> update)
    {
        // Changes made directly on Settings reach the file only on the next Save.
        update(Settings);
        Save();
    }
}
