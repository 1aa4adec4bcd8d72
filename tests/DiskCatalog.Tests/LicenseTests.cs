/*
 * Checks the trial and activation rules of LicenseService and the pricing of CurrencyService. The
 * optional second constructor argument supplies the current time, so one instance can start a
 * trial in the past or the future. A fresh instance on the real clock then judges that trial from
 * the state left in license.dat in the same folder. The cases are a fresh trial, expiry after 30
 * days, a trial dated from an existing database file, refused keys, a future start, an edited
 * state file, and conversion of a price in złoty.
 */
using System.Text.Json.Nodes;
using DiskCatalog.Services;

namespace DiskCatalog.Tests;

public class LicenseTests
{
    [Fact]
    public void FirstRunIsATrialWithAllItsDaysAndAStableHardwareId()
    {
        using var temp = new TempFolder();
        var license = new LicenseService(temp.Path);

        Assert.Equal(LicenseStatus.Trial, license.GetLicenseStatus());
        // A new trial reports all 30 days.
        Assert.Equal(30, license.GetTrialDaysRemaining());
        Assert.True(license.IsDatabaseAccessAllowed());
        Assert.Null(license.GetLicenseInfo().ActivationDate);
        // The hardware id is four groups of four upper-case hex digits, and a second instance
        // produces the same id.
        Assert.Matches("^[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", license.GetHardwareId());
        Assert.Equal(license.GetHardwareId(), new LicenseService(temp.Path).GetHardwareId());
    }

    [Fact]
    public void TrialStartedMoreThan30DaysAgoIsExpiredAndRefusesTheDatabase()
    {
        using var temp = new TempFolder();
        // Calling GetLicenseStatus with the clock set 31 days back records the trial start that
        // the next instance reads.
        new LicenseService(temp.Path, () => DateTime.UtcNow.AddDays(-31)).GetLicenseStatus();

        var license = new LicenseService(temp.Path);

        Assert.Equal(LicenseStatus.TrialExpired, license.GetLicenseStatus());
        // One day past the 30-day limit leaves no days and denies database access.
        Assert.Equal(0, license.GetTrialDaysRemaining());
        Assert.False(license.IsDatabaseAccessAllowed());
    }

    [Fact]
    public void WithoutStateFileTheTrialStartsWhenTheDatabaseWasCreated()
    {
        using var temp = new TempFolder();
        // Only the database file exists. With no state file the trial start comes from this file,
        // so a clock set 31 days ahead finds the trial expired.
        temp.File("disk_catalog.db");

        // Plik stanu usunięty po 31 dniach: okres próbny nie zaczyna się od nowa.
        var license = new LicenseService(temp.Path, () => DateTime.UtcNow.AddDays(31));

        Assert.Equal(LicenseStatus.TrialExpired, license.GetLicenseStatus());
    }

    [Theory]
    [InlineData("ABCD-1234-EFGH-5678")]
    [InlineData("0000-0000-0000-0000")]
    [InlineData("not a key")]
    public void KeyThatDoesNotVerifyIsRefusedAndStatusIsUnchanged(string key)
    {
        using var temp = new TempFolder();
        var license = new LicenseService(temp.Path);

        // Each of these keys fails verification, and the failed activation leaves the trial as it
        // was.
        Assert.False(license.ActivateLicense(key));
        Assert.Equal(LicenseStatus.Trial, license.GetLicenseStatus());
        Assert.Equal(30, license.GetTrialDaysRemaining());
        Assert.Null(license.GetLicenseInfo().ActivationDate);
    }

    [Fact]
    public void TrialStartInTheFutureIsInvalid()
    {
        using var temp = new TempFolder();
        // A clock set 5 days ahead records a start date that the next instance, on the real clock,
        // sees as lying in the future, so the status is Invalid.
        new LicenseService(temp.Path, () => DateTime.UtcNow.AddDays(5)).GetLicenseStatus();

        var license = new LicenseService(temp.Path);

        Assert.Equal(LicenseStatus.Invalid, license.GetLicenseStatus());
        Assert.False(license.IsDatabaseAccessAllowed());
    }

    [Fact]
    public void EditedStateFileIsInvalid()
    {
        using var temp = new TempFolder();
        new LicenseService(temp.Path, () => DateTime.UtcNow.AddDays(-31)).GetLicenseStatus();
        var statePath = Path.Combine(temp.Path, "license.dat");

        // Wygasły okres próbny "odnowiony" edycją daty w pliku.
        var state = JsonNode.Parse(File.ReadAllText(statePath))!;
        // The state file is JSON with a TrialStartUtc field, and resetting that field to now must
        // not restart the trial.
        state["TrialStartUtc"] = DateTime.UtcNow;
        File.WriteAllText(statePath, state.ToJsonString());

        var license = new LicenseService(temp.Path);
        // The edit is detected, so the status is Invalid, with no database access and no days
        // left.
        Assert.Equal(LicenseStatus.Invalid, license.GetLicenseStatus());
        Assert.False(license.IsDatabaseAccessAllowed());
        Assert.Equal(0, license.GetTrialDaysRemaining());
    }

    [Fact]
    public async Task PolishPriceIsInZlotyAndEnglishIsConvertedAndApproximate()
    {
        var currency = new CurrencyService();

        Assert.Equal("PLN", currency.GetCurrencyForLanguage("pl"));
        // Polish prices use a comma as the decimal separator and a trailing zł.
        Assert.Equal("49,00 zł", currency.FormatPrice(49m, "PLN"));

        var target = currency.GetCurrencyForLanguage("en");
        Assert.Equal("EUR", target);
        // The result gives the amount, its currency code, whether that is the local currency and
        // whether the amount is approximate; for EUR it is not local and it is approximate.
        var (amount, code, isLocal, isApproximate) = await currency.ConvertFromPLN(49m, target);
        Assert.Equal("EUR", code);
        Assert.False(isLocal);
        Assert.True(isApproximate);
        // The range allows any plausible rate instead of pinning an exact amount.
        Assert.InRange(amount, 9m, 14m);
        // An approximate price starts with ≈ and the euro sign, and the expected text shows the
        // amount rounded to whole units followed by .00.
        Assert.Equal($"≈ €{amount:0}.00", currency.FormatPrice(amount, code, isApproximate));
    }
}
