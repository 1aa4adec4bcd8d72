using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace DiskCatalog.Services;

/// <summary>
/// Stan licencji programu.
/// </summary>
public enum LicenseStatus
{
    Trial,
    TrialExpired,
    Activated,
    Invalid
}

/// <summary>
/// Informacje o licencji pokazywane w dialogach.
/// </summary>
public sealed class LicenseInfo
{
    /// <summary>Data aktywacji (czas lokalny); null, gdy licencja nie jest aktywowana.</summary>
    public DateTime? ActivationDate { get; init; }
}

/// <summary>
/// Licencja: 30-dniowy okres próbny od pierwszego uruchomienia i aktywacja kluczem
/// powiązanym z identyfikatorem sprzętu. Stan w pliku license.dat w folderze stanu
/// (domyślnie %LOCALAPPDATA%\DiskCatalog), podpisany HMAC-SHA256 kluczowanym identyfikatorem sprzętu.
/// </summary>
public partial class LicenseService
{
    /// <summary>Długość okresu próbnego w dniach.</summary>
    private const int TrialDays = 30;

    private const string StateFileName = "license.dat";
    private const string DatabaseFileName = "disk_catalog.db";
    private const string SecretMetadataKey = "LicenseSecret";

    // Tolerancja na drobne korekty zegara (NTP) przy sprawdzaniu daty startu z przyszłości.
    private static readonly TimeSpan ClockTolerance = TimeSpan.FromMinutes(10);

    private readonly string _stateFolder;
    private readonly Func<DateTime> _utcNow;
    private readonly Lazy<string> _hardwareId = new(ComputeHardwareId);
    private readonly object _lock = new();

    /// <summary>
    /// Tworzy serwis licencji.
    /// </summary>
    /// <param name="stateFolder">Folder stanu; null - %LOCALAPPDATA%\DiskCatalog.</param>
    public LicenseService(string? stateFolder = null)
        : this(stateFolder, () => DateTime.UtcNow)
    {
    }

    /// <summary>
    /// Konstruktor z zegarem (dla testów: start okresu próbnego w innym dniu niż dziś).
    /// </summary>
    internal LicenseService(string? stateFolder, Func<DateTime> utcNow)
    {
        _stateFolder = stateFolder ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DiskCatalog");
        _utcNow = utcNow;
    }

    private string StatePath => Path.Combine(_stateFolder, StateFileName);

    /// <summary>
    /// Aktualny stan licencji.
    /// </summary>
    public LicenseStatus GetLicenseStatus()
    {
        lock (_lock)
        {
            return Evaluate(LoadOrCreateState());
        }
    }

    /// <summary>
    /// Dni pozostałe do końca okresu próbnego (0, gdy minął lub stan nie jest okresem próbnym).
    /// </summary>
    public int GetTrialDaysRemaining()
    {
        lock (_lock)
        {
            var state = LoadOrCreateState();
            if (Evaluate(state) != LicenseStatus.Trial)
                return 0;

            var elapsedDays = (int)Math.Floor((_utcNow() - state!.TrialStartUtc).TotalDays);
            return Math.Clamp(TrialDays - Math.Max(elapsedDays, 0), 0, TrialDays);
        }
    }

    /// <summary>
    /// Informacje o licencji (data aktywacji tylko dla licencji aktywowanej).
    /// </summary>
    public LicenseInfo GetLicenseInfo()
    {
        lock (_lock)
        {
            var state = LoadOrCreateState();
            return Evaluate(state) == LicenseStatus.Activated
                ? new LicenseInfo { ActivationDate = state!.ActivationDateUtc?.ToLocalTime() }
                : new LicenseInfo();
        }
    }

    /// <summary>
    /// Dostęp do bazy tylko w okresie próbnym i po aktywacji.
    /// </summary>
    public bool IsDatabaseAccessAllowed()
    {
        var status = GetLicenseStatus();
        return status is LicenseStatus.Trial or LicenseStatus.Activated;
    }

    /// <summary>
    /// Identyfikator sprzętu w postaci XXXX-XXXX-XXXX-XXXX (pokazywany i wysyłany do sklepu).
    /// </summary>
    public string GetHardwareId() => _hardwareId.Value;

    /// <summary>
    /// Aktywuje licencję kluczem XXXX-XXXX-XXXX-XXXX; zwraca false, gdy klucz nie pasuje do tego komputera.
    /// </summary>
    public bool ActivateLicense(string key)
    {
        var normalized = (key ?? "").Trim().ToUpperInvariant();
        if (!KeyShape().IsMatch(normalized) || !VerifyKey(normalized))
            return false;

        lock (_lock)
        {
            // Zachowaj start okresu próbnego z poprawnego stanu; przy stanie błędnym - teraz.
            var existing = TryReadState(out var state) && MacMatches(state!) ? state! : null;
            SaveState(new LicenseState
            {
                TrialStartUtc = existing?.TrialStartUtc ?? _utcNow(),
                LicenseKey = normalized,
                ActivationDateUtc = _utcNow(),
                HardwareId = GetHardwareId()
            });
        }
        return true;
    }

    /// <summary>
    /// Ocena stanu: podpis, komputer, klucz, data startu, upływ okresu próbnego.
    /// </summary>
    private LicenseStatus Evaluate(LicenseState? state)
    {
        if (state == null || !MacMatches(state))
            return LicenseStatus.Invalid;

        if (!string.Equals(state.HardwareId, GetHardwareId(), StringComparison.Ordinal))
            return LicenseStatus.Invalid;

        if (!string.IsNullOrEmpty(state.LicenseKey))
            return VerifyKey(state.LicenseKey) && state.ActivationDateUtc != null
                ? LicenseStatus.Activated
                : LicenseStatus.Invalid;

        var now = _utcNow();
        if (state.TrialStartUtc > now + ClockTolerance)
            return LicenseStatus.Invalid;

        return now - state.TrialStartUtc < TimeSpan.FromDays(TrialDays)
            ? LicenseStatus.Trial
            : LicenseStatus.TrialExpired;
    }

    /// <summary>
    /// Wczytuje stan; gdy pliku nie ma, zaczyna okres próbny (od utworzenia bazy, jeśli już istnieje).
    /// Zwraca null, gdy pliku nie da się odczytać ani zapisać.
    /// </summary>
    private LicenseState? LoadOrCreateState()
    {
        if (File.Exists(StatePath))
            return TryReadState(out var state) ? state : null;

        var dbPath = Path.Combine(_stateFolder, DatabaseFileName);
        var trialStart = File.Exists(dbPath) ? File.GetCreationTimeUtc(dbPath) : _utcNow();

        var created = new LicenseState { TrialStartUtc = trialStart, HardwareId = GetHardwareId() };
        try
        {
            SaveState(created);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Okres próbny, którego nie da się zapisać, zaczynałby się przy każdym starcie.
            return null;
        }
        return created;
    }

    private bool TryReadState(out LicenseState? state)
    {
        state = null;
        try
        {
            state = JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(StatePath));
            return state != null;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException or NotSupportedException)
        {
            return false;
        }
    }

    private void SaveState(LicenseState state)
    {
        state.Mac = ComputeMac(state);
        Directory.CreateDirectory(_stateFolder);
        File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
    }

    private bool MacMatches(LicenseState state)
    {
        if (string.IsNullOrEmpty(state.Mac))
            return false;
        try
        {
            return CryptographicOperations.FixedTimeEquals(
                Convert.FromBase64String(state.Mac), Convert.FromBase64String(ComputeMac(state)));
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// HMAC-SHA256 treści stanu, kluczowany identyfikatorem sprzętu tego komputera.
    /// </summary>
    private string ComputeMac(LicenseState state)
    {
        var content = string.Join("|",
            "v1",
            state.TrialStartUtc.Ticks.ToString(CultureInfo.InvariantCulture),
            state.LicenseKey ?? "",
            state.ActivationDateUtc?.Ticks.ToString(CultureInfo.InvariantCulture) ?? "",
            state.HardwareId ?? "");
        var mac = HMACSHA256.HashData(Encoding.UTF8.GetBytes(GetHardwareId()), Encoding.UTF8.GetBytes(content));
        return Convert.ToBase64String(mac);
    }

    /// <summary>
    /// Klucz jest poprawny, gdy równa się HMAC-SHA256(sekret wydawcy, identyfikator sprzętu).
    /// Bez sekretu (każda kompilacja z tego repozytorium) żaden klucz nie przechodzi.
    /// </summary>
    private bool VerifyKey(string key)
    {
        var secret = ReadVendorSecret();
        if (string.IsNullOrEmpty(secret))
            return false;

        var expected = FormatGroups(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(GetHardwareId())));
        return CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(key));
    }

    /// <summary>
    /// Sekret wydawcy z [AssemblyMetadata("LicenseSecret", ...)], dodawany przez kompilację wydania.
    /// </summary>
    private static string? ReadVendorSecret() =>
        typeof(LicenseService).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == SecretMetadataKey)?.Value;

    /// <summary>
    /// Skrót SHA-256 stałych cech komputera (nazwa, liczba procesorów, system, MachineGuid).
    /// </summary>
    private static string ComputeHardwareId()
    {
        var facts = new StringBuilder()
            .Append(Environment.MachineName.ToUpperInvariant()).Append('|')
            .Append(Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture)).Append('|')
            .Append(GetOsPlatformName()).Append('|')
            .Append(ReadMachineGuid() ?? "");
        return FormatGroups(SHA256.HashData(Encoding.UTF8.GetBytes(facts.ToString())));
    }

    private static string GetOsPlatformName() =>
        OperatingSystem.IsWindows() ? "Windows"
        : OperatingSystem.IsLinux() ? "Linux"
        : OperatingSystem.IsMacOS() ? "macOS"
        : RuntimeInformation.OSDescription;

    /// <summary>
    /// HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid (widok 64-bitowy); null poza Windows lub przy błędzie.
    /// </summary>
    private static string? ReadMachineGuid()
    {
        if (!OperatingSystem.IsWindows())
            return null;
        try
        {
            using var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid") as string;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Pierwsze 8 bajtów skrótu jako XXXX-XXXX-XXXX-XXXX (wielkie litery szesnastkowe).
    /// </summary>
    private static string FormatGroups(byte[] hash)
    {
        var hex = Convert.ToHexString(hash, 0, 8);
        return $"{hex[..4]}-{hex[4..8]}-{hex[8..12]}-{hex[12..16]}";
    }

    [GeneratedRegex("^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$")]
    private static partial Regex KeyShape();

    /// <summary>
    /// Zawartość pliku license.dat.
    /// </summary>
    private sealed class LicenseState
    {
        public DateTime TrialStartUtc { get; set; }
        public string? LicenseKey { get; set; }
        public DateTime? ActivationDateUtc { get; set; }
        public string? HardwareId { get; set; }
        public string? Mac { get; set; }
    }
}
