/*
 * Runs a settings dialog. On construction it fills the fixed labels from the localization service,
 * copies the stored settings into the controls, and then paints the licence status card. The save
 * button writes the controls back through the settings service's update callback and switches the
 * current language if it changed. The cancel button only hides the dialog. SettingsSaved and
 * ShouldExitApp are the results it exposes to whoever showed it. Managing the licence hides this
 * dialog, waits for its Closed event, and only then shows a separate licence dialog.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DiskCatalog.Views;

/// <summary>
/// Settings dialog
/// </summary>
public sealed partial class SettingsDialog : ContentDialog
{
    /// <summary>
    /// The indexer maps a resource key to display text and supplies every label, title and button
    /// caption here.
    /// </summary>
    private readonly Services.LocalizationService _loc;
    private readonly Services.SettingsService _settings;
    /// <summary>
    /// Resolved from the application's service container rather than passed in like the other two
    /// services.
    /// </summary>
    private readonly Services.LicenseService _licenseService;

    /// <summary>
    /// Set only when the licence dialog reports ShouldExit; otherwise it stays false.
    /// </summary>
    public bool ShouldExitApp { get; private set; }
    /// <summary>
    /// Becomes true only through the save button, so cancel and licence management leave it false.
    /// </summary>
    public bool SettingsSaved { get; private set; }

    /// <summary>
    /// InitializeComponent must run first, because the named controls used by the three calls below
    /// exist only after it.
    /// </summary>
    public SettingsDialog(Services.LocalizationService loc, Services.SettingsService settings)
    {
        this.InitializeComponent();
        _loc = loc;
        _settings = settings;
        _licenseService = App.GetService<Services.LicenseService>();

        // Update UI with localized strings
        UpdateLocalizedStrings();

        // Load current settings
        LoadSettings();

        // Update license status
        UpdateLicenseStatus();
    }

    /// <summary>
    /// Sets text that never depends on state; the licence card's text is chosen per status in
    /// UpdateLicenseStatus instead.
    /// </summary>
    private void UpdateLocalizedStrings()
    {
        DialogTitle.Text = _loc["Settings_Title"];
        SaveButtonText.Text = _loc["Btn_Save"];
        CancelButtonText.Text = _loc["Btn_Cancel"];

        LanguageLabel.Text = _loc["Settings_Language"];
        LanguageDesc.Text = _loc["Settings_LanguageDesc"];

        ScanningHeader.Text = _loc["Settings_Scanning"];
        ShowHiddenLabel.Text = _loc["Settings_ShowHidden"];
        ShowHiddenDesc.Text = _loc["Settings_ShowHiddenDesc"];
        CalculateHashLabel.Text = _loc["Settings_CalculateHash"];
        CalculateHashDesc.Text = _loc["Settings_CalculateHashDesc"];
        ExcludeFoldersLabel.Text = _loc["Settings_ExcludeFolders"];
        ExcludeFoldersDesc.Text = _loc["Settings_ExcludeFoldersDesc"];
        ExcludeExtensionsLabel.Text = _loc["Settings_ExcludeExtensions"];
        ExcludeExtensionsDesc.Text = _loc["Settings_ExcludeExtensionsDesc"];

        LicenseHeader.Text = _loc["Settings_License"];
    }

    /// <summary>
    /// Clearing the combo items first keeps a repeated load from listing each language twice.
    /// </summary>
    private void LoadSettings()
    {
        var settings = _settings.Settings;

        // Language
        LanguageComboBox.Items.Clear();
        foreach (var langCode in _loc.GetAvailableLanguages())
        {
            var displayName = _loc.GetLanguageDisplayName(langCode);
            var item = new ComboBoxItem
            {
                Content = displayName,
                Tag = langCode
            };
            LanguageComboBox.Items.Add(item);

            // If no available code equals the stored language, nothing is selected, and
            // SaveSettings then falls back to "pl".
            if (langCode == settings.Language)
            {
                LanguageComboBox.SelectedItem = item;
            }
        }

        // Scanning
        ShowHiddenToggle.IsOn = settings.ShowHiddenFiles;
        CalculateHashToggle.IsOn = settings.CalculateHash;
        // Lists are shown comma-separated, e.g. ["bin","obj"] becomes "bin, obj", which
        // SaveSettings splits back into the same two entries.
        ExcludeFoldersTextBox.Text = string.Join(", ", settings.ExcludeFolders);
        ExcludeExtensionsTextBox.Text = string.Join(", ", settings.ExcludeExtensions);
    }

    /// <summary>
    /// Public, so it can be called apart from the save button; it does not set SettingsSaved
    /// itself.
    /// </summary>
    public void SaveSettings()
    {
        _settings.UpdateSettings(s =>
        {
            // The selected item's Tag holds the language code placed there by LoadSettings; no
            // selection yields "pl".
            s.Language = (LanguageComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "pl";
            s.ShowHiddenFiles = ShowHiddenToggle.IsOn;
            s.CalculateHash = CalculateHashToggle.IsOn;
            // Trimming plus dropping empties turns " bin, ,obj " into ["bin","obj"], and an empty
            // box into an empty list.
            s.ExcludeFolders = ExcludeFoldersTextBox.Text
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
            s.ExcludeExtensions = ExcludeExtensionsTextBox.Text
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
        });

        // Apply language change
        var selectedLang = (LanguageComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "pl";
        // The code is read again with the same fallback so the stored and applied languages agree;
        // the setter is skipped when nothing changed.
        if (_loc.CurrentLanguage != selectedLang)
        {
            _loc.CurrentLanguage = selectedLang;
        }
    }

    /// <summary>
    /// Each listed status sets background, icon, title, description, button caption and trial
    /// panel; a status not listed leaves the card as the markup declares it.
    /// </summary>
    private void UpdateLicenseStatus()
    {
        var status = _licenseService.GetLicenseStatus();

        switch (status)
        {
            case Services.LicenseStatus.Trial:
                // The day count drives the description, the bar and its colour: 5 takes the first
                // colour branch, 10 the second, and 20 keeps the bar's existing foreground.
                var daysRemaining = _licenseService.GetTrialDaysRemaining();
                LicenseStatusBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 243, 224));
                LicenseIconBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 249, 115, 22));
                LicenseIcon.Glyph = "\uE823";
                LicenseIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 255, 255));
                LicenseStatusTitle.Text = _loc["Settings_LicenseTrial"];
                LicenseStatusDescription.Text = string.Format(_loc["Settings_LicenseTrialDaysLeft"], daysRemaining);
                ManageLicenseButton.Content = _loc["Settings_LicenseActivate"];
                TrialProgressPanel.Visibility = Visibility.Visible;
                // The bar's Value is the day count itself, so the range set in the markup decides
                // how full it looks.
                TrialProgressBar.Value = daysRemaining;
                TrialDaysText.Text = string.Format(_loc["Settings_TrialDaysFormat"], daysRemaining);
                // Color code based on remaining days
                if (daysRemaining <= 7)
                    TrialProgressBar.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                        Windows.UI.Color.FromArgb(255, 244, 67, 54));
                else if (daysRemaining <= 14)
                    TrialProgressBar.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                        Windows.UI.Color.FromArgb(255, 255, 152, 0));
                break;

            case Services.LicenseStatus.TrialExpired:
                LicenseStatusBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 235, 238));
                LicenseIconBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 244, 67, 54));
                LicenseIcon.Glyph = "\uE783";
                LicenseIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 255, 255));
                LicenseStatusTitle.Text = _loc["Settings_LicenseTrialExpired"];
                LicenseStatusDescription.Text = _loc["Settings_LicenseTrialExpiredDesc"];
                ManageLicenseButton.Content = _loc["Settings_LicenseActivate"];
                // The trial progress panel is shown only in the trial branch.
                TrialProgressPanel.Visibility = Visibility.Collapsed;
                break;

            case Services.LicenseStatus.Activated:
                // ActivationDate may be null; a date formats as day.month.year, and a missing one
                // becomes an empty string in the message.
                var info = _licenseService.GetLicenseInfo();
                LicenseStatusBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 232, 245, 233));
                LicenseIconBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 20, 184, 166));
                LicenseIcon.Glyph = "\uE8FB";
                LicenseIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 255, 255));
                LicenseStatusTitle.Text = _loc["Settings_LicenseActive"];
                LicenseStatusDescription.Text = string.Format(_loc["Settings_LicenseActivatedOn"], 
                    info.ActivationDate?.ToString("dd.MM.yyyy") ?? "");
                ManageLicenseButton.Content = _loc["Settings_LicenseDetails"];
                TrialProgressPanel.Visibility = Visibility.Collapsed;
                break;

            case Services.LicenseStatus.Invalid:
                LicenseStatusBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 235, 238));
                LicenseIconBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 244, 67, 54));
                LicenseIcon.Glyph = "\uE711";
                LicenseIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 255, 255, 255));
                LicenseStatusTitle.Text = _loc["Settings_LicenseInvalid"];
                LicenseStatusDescription.Text = _loc["Settings_LicenseInvalidDesc"];
                // Invalid uses its own button caption, while both trial states share the activate
                // caption.
                ManageLicenseButton.Content = _loc["Settings_LicenseFix"];
                TrialProgressPanel.Visibility = Visibility.Collapsed;
                break;
        }
    }


    /// <summary>
    /// The flag is set before Hide, so it is already true when the dialog closes.
    /// </summary>
    private void OnSaveClick(object sender, RoutedEventArgs e)
    {
        SaveSettings();
        SettingsSaved = true;
        this.Hide();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        this.Hide();
    }

    /// <summary>
    /// An async void event handler: awaits continue after this method has returned to the button's
    /// click dispatch.
    /// </summary>
    private async void OnManageLicenseClick(object sender, RoutedEventArgs e)
    {
        // Close this dialog first
        var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult tolerates repeated Closed events without throwing.
        this.Closed += (s, args) => closed.TrySetResult();
        this.Hide();

        // Open license dialog - need XamlRoot for secondary dialogs
        if (this.XamlRoot != null)
        {
            // The dialog is built with the root captured now, before waiting for this dialog to
            // close.
            var licenseDialog = new LicenseDialog(this.XamlRoot);
            await closed.Task; // only one ContentDialog can be open at a time: wait until this one has closed
            await licenseDialog.ShowAsync();

            // Only after the licence dialog is dismissed is its ShouldExit result checked.
            if (licenseDialog.ShouldExit)
            {
                ShouldExitApp = true;
                Application.Current.Exit(); // the caller read ShouldExitApp when this dialog closed, before the licence dialog
            }
        }
    }
}
