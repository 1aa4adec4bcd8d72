/*
 * Checks the services used throughout the app. These are LocalizationService lookups, formatting,
 * string arrays and language switching, SettingsService saving and reloading through a folder, and
 * the helpers that map file extensions to types, categories and descriptions. Each test points its
 * services at its own temporary folder so that saved settings do not leak into other tests.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.Tests;

public class FoundationTests
{
    [Fact]
    public void LanguageSwitchChangesTextsAndRaisesLanguageChanged()
    {
        using var temp = new TempFolder();
        var loc = new LocalizationService(new SettingsService(temp.Path));
        var raised = 0;
        loc.LanguageChanged += () => raised++;

        // With no saved settings, the starting language is Polish.
        Assert.Equal("pl", loc.CurrentLanguage);
        Assert.Equal("Katalog Dysków", loc["AppTitle"]);

        loc.CurrentLanguage = "en";

        Assert.Equal("Disk Catalog", loc["AppTitle"]);
        // Switching the language raises LanguageChanged exactly once.
        Assert.Equal(1, raised);
        // A key with no translation comes back unchanged.
        Assert.Equal("No.Such.Key", loc["No.Such.Key"]);
    }

    [Fact]
    public void GetFormatsItsArguments()
    {
        using var temp = new TempFolder();
        var loc = new LocalizationService(new SettingsService(temp.Path)) { CurrentLanguage = "en" };

        // Get fills the translated pattern's placeholders with the arguments in order.
        Assert.Equal("Scan complete: 12 files, 3 folders", loc.Get("Msg_ScanComplete", 12, 3));
    }

    [Fact]
    public void GetArrayReadsTheHelpStepsOfTheCurrentLanguage()
    {
        using var temp = new TempFolder();
        var loc = new LocalizationService(new SettingsService(temp.Path));
        var polish = loc.GetArray("Help.AddDisk.Steps");

        loc.CurrentLanguage = "en";
        var english = loc.GetArray("Help.AddDisk.Steps");

        Assert.NotEmpty(english);
        Assert.Equal(polish.Length, english.Length);
        // Both languages hold the same number of steps, but the texts differ.
        Assert.NotEqual(polish, english);
        // Asking for an array under a key that holds a plain string returns an empty array.
        Assert.Empty(loc.GetArray("AppTitle"));
    }

    [Fact]
    public void SettingsSavedByOneServiceAreReadByANewOneAndPickTheStartLanguage()
    {
        using var temp = new TempFolder();
        // UpdateSettings applies the change and writes it to the folder, and the second service
        // below reads it back.
        new SettingsService(temp.Path).UpdateSettings(s =>
        {
            s.Language = "en";
            s.ShowHiddenFiles = true;
            s.ExcludeExtensions = [".tmp"];
            s.Colors.ImageTextColor = "#123456";
        });

        var settings = new SettingsService(temp.Path);

        Assert.Equal("en", settings.Settings.Language);
        Assert.True(settings.Settings.ShowHiddenFiles);
        Assert.Equal([".tmp"], settings.Settings.ExcludeExtensions);
        Assert.Equal("#123456", settings.Settings.Colors.GetTextColorForType(FileType.Image));
        // A LocalizationService built on these settings starts in the saved language.
        Assert.Equal("en", new LocalizationService(settings).CurrentLanguage);
    }

    [Fact]
    public void FileTypeInfoIsLocalisedForKnownAndGenericForUnknownExtensions()
    {
        using var temp = new TempFolder();
        // Localization is a static property, so this English instance stays set for any later code
        // in the same run.
        FileTypeDescriptionService.Localization = new LocalizationService(new SettingsService(temp.Path)) { CurrentLanguage = "en" };

        var jpg = FileTypeDescriptionService.GetFileTypeInfo("JPG");
        var unknown = FileTypeDescriptionService.GetFileTypeInfo(".qqq");

        Assert.Equal(("Image", "JPEG image"), (jpg.Category, jpg.Description));
        // The lookup ignores case and does not need the dot; an unknown extension gets the generic
        // File category and its upper-cased extension in the description.
        Assert.Equal(("File", "QQQ file"), (unknown.Category, unknown.Description));
    }

    [Theory]
    [InlineData(".JPG", FileType.Image)]
    [InlineData("mkv", FileType.Video)]
    [InlineData(".flac", FileType.Audio)]
    [InlineData(".pdf", FileType.Document)]
    [InlineData(".7z", FileType.Archive)]
    [InlineData(".cs", FileType.Code)]
    [InlineData(".exe", FileType.Executable)]
    [InlineData(".iso", FileType.DiskImage)]
    [InlineData(".xyz", FileType.Unknown)]
    [InlineData(null, FileType.Unknown)]
    public void FileTypeHelperSortsExtensionsIntoTheirType(string? extension, FileType expected)
    {
        // Case and the leading dot do not matter, and a null or unlisted extension gives Unknown.
        Assert.Equal(expected, FileTypeHelper.GetFileType(extension));
    }
}
