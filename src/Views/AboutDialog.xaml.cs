/*
 * Shows an about dialog whose title, close button and text blocks are filled once, at
 * construction, with strings looked up by key in a LocalizationService.
 */
using Microsoft.UI.Xaml.Controls;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

/// <summary>О программе</summary>
public sealed partial class AboutDialog : ContentDialog
{
    private readonly LocalizationService _loc;

    /// <summary>Конструктор</summary>
    public AboutDialog(LocalizationService loc)
    {
        this.InitializeComponent();
        _loc = loc;
        // Must run after InitializeComponent and after _loc is assigned, because it writes to the
        // named XAML elements and reads from the service.
        UpdateLocalizedStrings();
    }

    private void UpdateLocalizedStrings()
    {
        Title = _loc["About.Title"];
        CloseButtonText = _loc["Buttons.Close"];
        AppNameText.Text = _loc["About.AppName"];
        VersionText.Text = _loc["About.Version"];
        DescriptionText.Text = _loc["About.Description"];
        AuthorText.Text = _loc["About.Author"];
        CopyrightText.Text = _loc["About.Copyright"];
        LicenseText.Text = _loc["About.License"];
    }
}
