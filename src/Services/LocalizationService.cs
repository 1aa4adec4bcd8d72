/*
 * Loads the UI strings of one language from a JSON file in a Strings folder under the
 * application's base directory into a map from key to raw JSON value. The constructor uses the
 * language saved in SettingsService, falling back to Polish when that value is not in the
 * supported list. Setting CurrentLanguage reloads the map and then raises LanguageChanged. Lookups
 * fall back to the key itself, or to an empty array, when a key is missing or holds the wrong JSON
 * kind.
 */
using System.Text.Json;

namespace DiskCatalog.Services;

/// <summary>
/// Teksty interfejsu w języku polskim (domyślny) i angielskim, czytane z plików Strings/{język}.json.
/// </summary>
public class LocalizationService
{
    private static readonly string[] Languages = ["pl", "en"];
    private readonly string _stringsFolder;
    private Dictionary<string, JsonElement> _strings = new();
    private string _currentLanguage = "pl";

    /// <summary>Raised after the language changed; the UI re-reads its strings.</summary>
    public event Action? LanguageChanged;

    public LocalizationService(SettingsService settings)
    {
        _stringsFolder = Path.Combine(AppContext.BaseDirectory, "Strings");
        Load(Languages.Contains(settings.Settings.Language) ? settings.Settings.Language : "pl");
    }

    public string CurrentLanguage
    {
        get => _currentLanguage;
        set
        {
            // Ignores the current language and unknown codes, so neither a reload nor the event
            // happens.
            if (value == _currentLanguage || !Languages.Contains(value)) return;
            // Loads before raising the event so that handlers re-reading strings get the new
            // language.
            Load(value);
            LanguageChanged?.Invoke();
        }
    }

    /// <summary>The text of a key; a missing key shows the key itself.</summary>
    public string this[string key] =>
        _strings.TryGetValue(key, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : key;

    /// <summary>
    /// With arguments, the text is a string.Format template; a missing key formats the key itself.
    /// </summary>
    public string Get(string key, params object[] args) => args.Length == 0 ? this[key] : string.Format(this[key], args);

    public string[] GetArray(string key) =>
        _strings.TryGetValue(key, out var value) && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Select(v => v.GetString() ?? "").ToArray()
            : [];

    public IEnumerable<string> GetAvailableLanguages() => Languages;

    public string GetLanguageDisplayName(string code) => code switch
    {
        "pl" => "Polski",
        "en" => "English",
        _ => code
    };

    private void Load(string language)
    {
        // A missing file throws here, leaving the previous strings and language in place.
        var json = File.ReadAllText(Path.Combine(_stringsFolder, language + ".json"));
        // A JSON null gives an empty map, so every lookup then returns its key.
        _strings = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json) ?? new();
        _currentLanguage = language;
    }
}
