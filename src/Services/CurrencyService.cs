using System.Globalization;

namespace DiskCatalog.Services;

/// <summary>
/// Ceny w walucie języka interfejsu. Bez sieci: przeliczenie z wbudowanej tabeli przybliżonych kursów.
/// </summary>
public class CurrencyService
{
    // Przybliżone kursy: ile jednostek waluty za 1 PLN.
    private static readonly Dictionary<string, decimal> RatesFromPLN = new(StringComparer.OrdinalIgnoreCase)
    {
        ["PLN"] = 1m,
        ["EUR"] = 0.23m,
        ["USD"] = 0.25m,
        ["GBP"] = 0.20m
    };

    // Zapis ceny w danej walucie: symbol, separatory i położenie symbolu.
    private static readonly Dictionary<string, NumberFormatInfo> Formats = new(StringComparer.OrdinalIgnoreCase)
    {
        ["PLN"] = CreateFormat("zł", ",", "\u00A0", symbolAfter: true),
        ["EUR"] = CreateFormat("€", ".", ",", symbolAfter: false),
        ["USD"] = CreateFormat("$", ".", ",", symbolAfter: false),
        ["GBP"] = CreateFormat("£", ".", ",", symbolAfter: false)
    };

    /// <summary>
    /// Waluta dla kodu języka: PLN dla polskiego, GBP/USD dla en-GB/en-US, w pozostałych EUR.
    /// </summary>
    public string GetCurrencyForLanguage(string code)
    {
        var normalized = (code ?? "").Trim().ToLowerInvariant();
        if (normalized == "pl" || normalized.StartsWith("pl-"))
            return "PLN";
        if (normalized == "en-gb")
            return "GBP";
        if (normalized == "en-us")
            return "USD";
        return "EUR";
    }

    /// <summary>
    /// Przelicza kwotę w PLN na podaną walutę (zaokrąglenie do pełnych jednostek, cena przybliżona).
    /// isLocal: kwota w PLN, walucie sklepu (bez przeliczenia; także dla nieznanej waluty).
    /// </summary>
    public Task<(decimal amount, string currency, bool isLocal, bool isApproximate)> ConvertFromPLN(decimal amount, string currency)
    {
        if (string.IsNullOrEmpty(currency)
            || string.Equals(currency, "PLN", StringComparison.OrdinalIgnoreCase)
            || !RatesFromPLN.TryGetValue(currency, out var rate))
        {
            return Task.FromResult((amount, "PLN", true, false));
        }

        var converted = Math.Round(amount * rate, 0, MidpointRounding.AwayFromZero);
        return Task.FromResult((converted, currency.ToUpperInvariant(), false, true));
    }

    /// <summary>
    /// Formatuje cenę, np. "199,00 zł" albo "≈ €46.00".
    /// </summary>
    public string FormatPrice(decimal amount, string currency, bool isApproximate = false)
    {
        var text = Formats.TryGetValue(currency ?? "", out var format)
            ? amount.ToString("C", format)
            : amount.ToString("N2", CultureInfo.InvariantCulture) + " " + currency;
        return isApproximate ? "≈ " + text : text;
    }

    private static NumberFormatInfo CreateFormat(string symbol, string decimalSeparator, string groupSeparator, bool symbolAfter)
    {
        var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        format.CurrencySymbol = symbol;
        format.CurrencyDecimalSeparator = decimalSeparator;
        format.CurrencyGroupSeparator = groupSeparator;
        format.CurrencyDecimalDigits = 2;
        format.CurrencyPositivePattern = symbolAfter ? 3 : 0; // "n $" albo "$n"
        format.CurrencyNegativePattern = symbolAfter ? 8 : 1; // "-n $" albo "-$n"
        return format;
    }
}
