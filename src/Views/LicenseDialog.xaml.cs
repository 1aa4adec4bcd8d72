/*
 * Shows a license dialog that reflects the current license state, takes a 16-character key and
 * formats it as the user types, offers a purchase link and shows a localized price. The
 * constructor reads the status once from LicenseService and fills the localized labels. SetupUI
 * then picks one of four Setup* methods, each styling the status area and setting _canContinue,
 * and OnContinueClick turns a false _canContinue into ShouldExit. A successful activation reuses
 * SetupActivatedUI and closes the dialog through a timer. Price loading starts in the constructor,
 * converts the base PLN price through CurrencyService and falls back to PLN on any failure.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

/// <summary>
/// Dialog aktywacji licencji z internacjonalizacją i dynamiczną ceną
/// </summary>
public sealed partial class LicenseDialog : ContentDialog
{
    private readonly LicenseService _licenseService;
    private readonly LocalizationService _loc;
    private readonly CurrencyService _currencyService;
    /// <summary>
    /// Read once in the constructor and never refreshed. After a successful activation the UI is
    /// switched by calling SetupActivatedUI directly, while this value keeps the status read when
    /// the dialog opened.
    /// </summary>
    private readonly LicenseStatus _currentStatus;
    
    // Podstawowa cena w PLN
    private const decimal BasePricePLN = 49m;
    
    /// <summary>
    /// Czy licencja została aktywowana (dialog zamknięty z sukcesem)
    /// </summary>
    public bool IsActivated { get; private set; }
    
    /// <summary>
    /// Czy użytkownik chce zamknąć aplikację (kliknął "Zamknij")
    /// </summary>
    public bool ShouldExit { get; private set; }
    
    /// <summary>
    /// Set by the Setup* methods: false for TrialExpired and Invalid, so the Continue button means
    /// closing the app. It stays true for any status the switch does not handle.
    /// </summary>
    private bool _canContinue = true;
    
    public LicenseDialog(XamlRoot xamlRoot)
    {
        // Named elements exist only after InitializeComponent, so every later step that touches
        // them must come after it.
        InitializeComponent();
        
        // A ContentDialog needs a XamlRoot before it can be shown; the caller supplies the root of
        // its hosting window.
        XamlRoot = xamlRoot;
        
        // Services are resolved from the app container. The license status is then read once and
        // drives SetupUI.
        _licenseService = App.GetService<LicenseService>();
        _loc = App.GetService<LocalizationService>();
        _currencyService = App.GetService<CurrencyService>();
        _currentStatus = _licenseService.GetLicenseStatus();
        
        // Runs before SetupUI because it writes the default Continue label, which the Setup*
        // methods may replace with a close or OK label. Reversing the order would lose that
        // override.
        UpdateLocalizedStrings();
        SetupUI();
        // Not awaited. The method runs synchronously up to its first await, so the PLN case fills
        // the price before the constructor returns. A conversion finishes later and updates the UI
        // through the dispatcher.
        LoadPriceAsync();
    }
    
    private void UpdateLocalizedStrings()
    {
        DialogTitle.Text = _loc["LicenseDialog_Title"];
        ActivateButtonText.Text = _loc["LicenseDialog_Activate"];
        BuyButtonText.Text = _loc["LicenseDialog_BuyLicense"];
        ContinueButtonText.Text = _loc["LicenseDialog_Continue"];
        LicenseKeyPrompt.Text = _loc["LicenseDialog_KeyPrompt"];
        TechnicalExpanderHeader.Text = _loc["LicenseDialog_TechnicalDetails"];
        DeviceIdLabel.Text = _loc["LicenseDialog_DeviceId"];
        CopyButtonText.Text = _loc["LicenseDialog_Copy"];
        FullVersionTitle.Text = _loc["LicenseDialog_FullVersion"];
        OneTimePaymentText.Text = _loc["LicenseDialog_OneTimePayment"];
    }
    
    private void SetupUI()
    {
        // Show hardware ID in technical section
        HardwareIdBox.Text = _licenseService.GetHardwareId();
        
        // Only the four listed statuses are handled; any other value leaves the status area as
        // defined in the markup.
        switch (_currentStatus)
        {
            case LicenseStatus.Trial:
                SetupTrialUI();
                break;
                
            case LicenseStatus.TrialExpired:
                SetupExpiredUI();
                break;
                
            case LicenseStatus.Activated:
                SetupActivatedUI();
                break;
                
            case LicenseStatus.Invalid:
                SetupInvalidUI();
                break;
        }
    }
    
    private void SetupTrialUI()
    {
        // The remaining trial days drive the description, the progress bar value and the bar's
        // color.
        var daysLeft = _licenseService.GetTrialDaysRemaining();
        
        // Status section styling - orange theme
        StatusIconBorder.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 243, 224));
        StatusIcon.Glyph = "\uE823";
        StatusIcon.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 249, 115, 22));
        
        StatusTitle.Text = _loc["LicenseDialog_TrialTitle"];
        StatusDescription.Text = string.Format(_loc["LicenseDialog_TrialDesc"], daysLeft);
        
        // Show progress bar
        TrialProgressGrid.Visibility = Visibility.Visible;
        // With Maximum 30 the bar shows the remaining share: 12 days left fills 12/30 of it.
        TrialProgress.Maximum = 30; // okres próbny: 30 dni (LicenseService)
        TrialProgress.Value = daysLeft;
        TrialDaysText.Text = string.Format(_loc["LicenseDialog_TrialDaysFormat"], daysLeft);
        
        // Color based on urgency
        if (daysLeft <= 7)
        {
            // Seven days or fewer takes this brush and 8 to 14 days takes the next one; above 14
            // the bar keeps its default foreground. For example, 10 days left lands in the second
            // branch.
            TrialProgress.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 244, 67, 54));
        }
        else if (daysLeft <= 14)
        {
            TrialProgress.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 152, 0));
        }
        
        // Written again here so the trial mode gets the Continue label explicitly, alongside
        // _canContinue.
        ContinueButtonText.Text = _loc["LicenseDialog_Continue"];
        _canContinue = true;
    }
    
    private void SetupExpiredUI()
    {
        // Red theme for expired
        StatusIconBorder.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 235, 238));
        StatusIcon.Glyph = "\uE783";
        StatusIcon.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 244, 67, 54));
        
        StatusTitle.Text = _loc["LicenseDialog_ExpiredTitle"];
        StatusDescription.Text = _loc["LicenseDialog_ExpiredDesc"];
        
        // Hide progress bar
        TrialProgressGrid.Visibility = Visibility.Collapsed;
        
        ContinueButtonText.Text = _loc["LicenseDialog_CloseApp"];
        // With continuing blocked, OnContinueClick sets ShouldExit before hiding.
        _canContinue = false;
    }
    
    private void SetupActivatedUI()
    {
        // Green theme for activated
        StatusIconBorder.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 232, 245, 233));
        StatusIcon.Glyph = "\uE8FB"; // Accept icon
        StatusIcon.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 20, 184, 166));
        
        StatusTitle.Text = _loc["LicenseDialog_ActiveTitle"];
        
        // A missing activation date formats as an empty string. The date uses a fixed
        // day.month.year pattern whatever the current language.
        var licenseInfo = _licenseService.GetLicenseInfo();
        StatusDescription.Text = string.Format(
            _loc["LicenseDialog_ActiveDesc"], 
            licenseInfo.ActivationDate?.ToString("dd.MM.yyyy") ?? "");
        
        // Hide trial progress, license key input, activate and buy buttons
        TrialProgressGrid.Visibility = Visibility.Collapsed;
        // This method is also reached from OnActivateClick after success, where hiding the key
        // input and both buttons removes the controls for a second attempt.
        LicenseKeyPanel.Visibility = Visibility.Collapsed;
        ActivateButton.Visibility = Visibility.Collapsed;
        BuyButton.Visibility = Visibility.Collapsed;
        
        // Change continue button to OK
        ContinueButtonText.Text = _loc["Btn_OK"];
        // Resets the flag because activation can follow an Invalid or expired state in the same
        // dialog, where the flag was false.
        _canContinue = true;
    }
    
    private void SetupInvalidUI()
    {
        // Red theme for invalid
        StatusIconBorder.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 235, 238));
        StatusIcon.Glyph = "\uE711";
        StatusIcon.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 244, 67, 54));
        
        StatusTitle.Text = _loc["LicenseDialog_InvalidTitle"];
        StatusDescription.Text = _loc["LicenseDialog_InvalidDesc"];
        
        // Hide trial progress
        TrialProgressGrid.Visibility = Visibility.Collapsed;
        
        ContinueButtonText.Text = _loc["LicenseDialog_CloseApp"];
        _canContinue = false;
    }
    
    /// <summary>
    /// Formatuje tekst klucza do formatu XXXX-XXXX-XXXX-XXXX
    /// </summary>
    private void OnLicenseKeyTextChanged(object sender, Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)
    {
        // Dashes are stripped and letters uppercased, so the key is rebuilt from raw characters on
        // every change, including pasted text that already has dashes.
        var text = LicenseKeyInput.Text.ToUpper().Replace("-", "");
        
        // Auto-format with dashes
        if (text.Length > 0)
        {
            var formatted = "";
            // Keeps at most 16 characters, with a dash before every fourth one: typing abcd12
            // yields ABCD-12.
            for (int i = 0; i < text.Length && i < 16; i++)
            {
                if (i > 0 && i % 4 == 0)
                    formatted += "-";
                formatted += text[i];
            }
            
            // Assigning Text raises TextChanged again. On that pass the text already equals the
            // formatted value, so nothing is reassigned and the handler does not loop.
            if (LicenseKeyInput.Text != formatted)
            {
                var cursorPos = LicenseKeyInput.SelectionStart;
                // Counts the key characters left of the caret, ignoring dashes, so the caret can
                // be put back at the same key character in the reformatted text.
                var keyCharsBeforeCursor = LicenseKeyInput.Text.Substring(0, cursorPos).Replace("-", "").Length;
                LicenseKeyInput.Text = formatted;
                // Adds one dash for each full group of four before the caret, leaving out a group
                // that ends exactly at the caret. So 5 characters gives 5 + 4/4 = 6 (after
                // ABCD-E), 4 gives 4 + 3/4 = 4 (before the dash) and 16 gives 16 + 3 = 19, the
                // full length.
                LicenseKeyInput.SelectionStart = Math.Min(keyCharsBeforeCursor + Math.Max(keyCharsBeforeCursor - 1, 0) / 4, formatted.Length);
            }
        }
        
        // Reset validation message when typing
        ValidationMessage.Visibility = Visibility.Collapsed;
        
        // Enable/disable activate button
        var cleanLength = LicenseKeyInput.Text.Replace("-", "").Length;
        // Activation is possible only with exactly 16 key characters; the dashes added above do
        // not count.
        ActivateButton.IsEnabled = cleanLength == 16;
    }
    
    /// <summary>
    /// Aktywuje licencję
    /// </summary>
    private void OnActivateClick(object sender, RoutedEventArgs e)
    {
        // The key passed to the service keeps its dashes; only surrounding whitespace is removed
        // and letters are uppercased.
        var key = LicenseKeyInput.Text.Trim().ToUpper();
        
        if (_licenseService.ActivateLicense(key))
        {
            // Set before the UI change, so the result is already recorded when the delayed Hide
            // closes the dialog.
            IsActivated = true;
            
            // Show success message
            SetupActivatedUI();
            ValidationMessage.Text = _loc["LicenseDialog_ActivationSuccess"];
            ValidationMessage.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 20, 184, 166));
            ValidationMessage.Visibility = Visibility.Visible;
            
            // Hide dialog after short delay
            var timer = new Microsoft.UI.Xaml.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            // The timer stops itself on its first tick, so Hide runs once, two seconds after
            // success.
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                Hide();
            };
            timer.Start();
        }
        else
        {
            ValidationMessage.Text = _loc["LicenseDialog_ActivationFailed"];
            ValidationMessage.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 244, 67, 54));
            ValidationMessage.Visibility = Visibility.Visible;
        }
    }
    
    /// <summary>
    /// Kupuje licencję - otwiera stronę zakupu w przeglądarce
    /// </summary>
    private async void OnBuyClick(object sender, RoutedEventArgs e)
    {
        // The device identifier and current language go into the purchase link's query string, so
        // the purchase page receives both.
        var hardwareId = _licenseService.GetHardwareId();
        var currentLang = _loc.CurrentLanguage;
        
        // Build purchase URL with hardware ID and language
        var purchaseUrl = $"https://store.example/pages/buy.html?device_id={hardwareId}&lang={currentLang}";
        
        try
        {
            // A false result from the launcher is turned into an exception, so a failed launch and
            // an error both reach the clipboard fallback below.
            if (!await Windows.System.Launcher.LaunchUriAsync(new Uri(purchaseUrl)))
                throw new InvalidOperationException(); // przeglądarka się nie otworzyła
        }
        catch
        {
            // Fallback - copy link to clipboard
            var dataPackage = new DataPackage();
            dataPackage.SetText(purchaseUrl);
            // The link is placed on the clipboard for manual opening, and a notice in the
            // validation area tells the user.
            Clipboard.SetContent(dataPackage);
            ValidationMessage.Text = _loc["LicenseDialog_LinkCopied"];
            ValidationMessage.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 33, 150, 243));
            ValidationMessage.Visibility = Visibility.Visible;
        }
    }
    
    private void OnContinueClick(object sender, RoutedEventArgs e)
    {
        // Pressing Continue while continuing is blocked (expired or invalid) records an exit
        // request; in every case the dialog is then hidden.
        if (!_canContinue)
        {
            // User wants to close app
            ShouldExit = true;
        }
        Hide();
    }
    
    /// <summary>
    /// Kopiuje Hardware ID do schowka
    /// </summary>
    private void OnCopyHardwareId(object sender, RoutedEventArgs e)
    {
        var dataPackage = new DataPackage();
        dataPackage.SetText(HardwareIdBox.Text);
        Clipboard.SetContent(dataPackage);
        
        // Visual feedback
        var originalText = CopyButtonText.Text;
        // The label changes to a confirmation and is restored to the captured text after 1.5
        // seconds by a one-shot timer.
        CopyButtonText.Text = _loc["LicenseDialog_Copied"];
        
        var timer = new Microsoft.UI.Xaml.DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(1.5);
        timer.Tick += (s, args) =>
        {
            timer.Stop();
            CopyButtonText.Text = originalText;
        };
        timer.Start();
    }
    
    /// <summary>
    /// Ładuje cenę w odpowiedniej walucie
    /// </summary>
    private async Task LoadPriceAsync()
    {
        // The target currency follows the UI language. PLN needs no conversion and skips the
        // loading indicator.
        var targetCurrency = _currencyService.GetCurrencyForLanguage(_loc.CurrentLanguage);
        
        if (targetCurrency == "PLN")
        {
            // No conversion needed
            PriceText.Text = _currencyService.FormatPrice(BasePricePLN, "PLN");
            return;
        }
        
        // Show loading indicator
        PriceLoadingRing.Visibility = Visibility.Visible;
        PriceLoadingRing.IsActive = true;
        PriceText.Text = "...";
        
        try
        {
            // The conversion yields an amount, its currency and whether the figure is approximate.
            // The returned currency, not the requested one, is the one that gets formatted.
            var (amount, currency, isLocal, isApproximate) = 
                await _currencyService.ConvertFromPLN(BasePricePLN, targetCurrency);
            
            // Updates go through the dialog's DispatcherQueue so they run on its UI thread,
            // whichever thread the await resumed on.
            DispatcherQueue.TryEnqueue(() =>
            {
                PriceText.Text = _currencyService.FormatPrice(amount, currency, isApproximate);
                
                // Show note if price is approximate
                if (isApproximate || (targetCurrency != "PLN"))
                {
                    PriceNote.Text = _loc["LicenseDialog_PriceNote"];
                    PriceNote.Visibility = Visibility.Visible;
                }
                
                PriceLoadingRing.IsActive = false;
                PriceLoadingRing.Visibility = Visibility.Collapsed;
            });
        }
        catch
        {
            // Any conversion failure falls back to the base PLN price and hides the loading
            // indicator; no price note is shown in this case.
            DispatcherQueue.TryEnqueue(() =>
            {
                PriceText.Text = _currencyService.FormatPrice(BasePricePLN, "PLN");
                PriceLoadingRing.IsActive = false;
                PriceLoadingRing.Visibility = Visibility.Collapsed;
            });
        }
    }
}
