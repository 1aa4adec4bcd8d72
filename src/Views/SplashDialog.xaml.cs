/*
 * Shows a license splash dialog. The constructor fills its labels from the localization service,
 * then reads the license status from a license service taken from the app's service container to
 * decide what the trial panel shows. Continue closes the dialog. Buy opens a purchase page in the
 * browser with this device's hardware id and the current language in the query string.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DiskCatalog.Services;
using Windows.System;

namespace DiskCatalog.Views;

public sealed partial class SplashDialog : ContentDialog
{
    private readonly LocalizationService _loc;
    private readonly LicenseService _licenseService;

    public SplashDialog(LocalizationService loc)
    {
        InitializeComponent();
        _loc = loc;
        // The license service is resolved from App.GetService, not passed in, so callers supply
        // only the localization service.
        _licenseService = App.GetService<LicenseService>();
        UpdateLocalizedStrings();
        // Runs after the fixed labels are set and changes only the elements that depend on the
        // license status.
        UpdateTrialInfo();
    }

    private void UpdateLocalizedStrings()
    {
        LicenseLabelText.Text = _loc["Splash.License"];
        AuthorLabelText.Text = _loc["Splash.LicenseLabel"];
        ContinueText.Text = _loc["Splash.Continue"];
        BuyButtonText.Text = _loc["Splash.Buy"];
        CopyrightText.Text = _loc["Splash.Copyright"];
        TrialLabelText.Text = _loc["Splash.TrialDays"];
    }
    
    private void UpdateTrialInfo()
    {
        var status = _licenseService.GetLicenseStatus();
        
        // A status matched by no case leaves the panel and texts as the XAML defines them.
        switch (status)
        {
            case LicenseStatus.Trial:
                var daysRemaining = _licenseService.GetTrialDaysRemaining();
                LicenseTypeText.Text = _loc["License.Trial"];
                TrialInfoPanel.Visibility = Visibility.Visible;
                TrialDaysText.Text = string.Format(_loc["License.DaysRemaining"], daysRemaining);
                TrialProgressBar.Maximum = 30; // okres próbny: 30 dni (LicenseService)
                // The bar shows the days left against the maximum, so 10 remaining days with a
                // maximum of 30 fills one third.
                TrialProgressBar.Value = daysRemaining;
                
                // Изменяем цвет прогресса в зависимости от оставшихся дней
                if (daysRemaining <= 7)
                {
                    // At 7 or fewer days the bar turns red, from 8 to 14 orange, and above 14 it
                    // keeps its default brush.
                    TrialProgressBar.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                        Windows.UI.Color.FromArgb(255, 244, 67, 54)); // Красный
                }
                else if (daysRemaining <= 14)
                {
                    TrialProgressBar.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                        Windows.UI.Color.FromArgb(255, 255, 152, 0)); // Оранжевый
                }
                break;
                
            case LicenseStatus.Activated:
                LicenseTypeText.Text = _loc["License.Lifetime"];
                TrialInfoPanel.Visibility = Visibility.Collapsed;
                break;
                
            case LicenseStatus.TrialExpired:
                LicenseTypeText.Text = _loc["License.Expired"];
                TrialInfoPanel.Visibility = Visibility.Visible;
                TrialDaysText.Text = _loc["License.TrialEnded"];
                // Value 0 empties the bar; Maximum is not set in this case, so it keeps its XAML
                // value.
                TrialProgressBar.Value = 0;
                TrialProgressBar.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(255, 244, 67, 54)); // Красный
                break;
        }
    }

    private void OnContinueClick(object sender, RoutedEventArgs e)
    {
        Hide();
    }

    private async void OnBuyClick(object sender, RoutedEventArgs e)
    {
        // The page receives the device id so it can link the purchase to this machine.
        var hardwareId = _licenseService.GetHardwareId();
        var lang = _loc.CurrentLanguage;
        var url = $"https://shop.example/pages/buy.html?device_id={hardwareId}&lang={lang}";
        await Launcher.LaunchUriAsync(new Uri(url));
    }
}
