/*
 * Collects scan options in a dialog. On construction it fills its labels and buttons with
 * localized strings, and its read-only properties expose the current checkbox and radio-button
 * states. Its own Scan and Cancel handlers set ShouldScan before hiding the dialog, so a caller
 * shows it and afterwards reads ShouldScan and the option properties.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DiskCatalog.Services;
using DiskCatalog.Models;

namespace DiskCatalog.Views;

public sealed partial class ScanOptionsDialog : ContentDialog
{
    private readonly LocalizationService _loc;

    // UI Properties
    public bool GenerateThumbnails => ThumbnailCheckBox.IsChecked == true;
    public bool GenerateAudioPreviews => AudioCheckBox.IsChecked == true;
    public bool GenerateVideoThumbnails => VideoCheckBox.IsChecked == true;
    /// <summary>
    /// Only OnScanClick sets this to true, so closing the dialog any other way leaves it false and
    /// reads as no scan.
    /// </summary>
    public bool ShouldScan { get; private set; } = false;
    
    public ThumbnailQuality SelectedQuality
    {
        get
        {
            if (QualityHigh.IsChecked == true) return ThumbnailQuality.High;
            if (QualityMedium.IsChecked == true) return ThumbnailQuality.Medium;
            // Falls back to Low whenever neither High nor Medium is checked, including when no
            // quality button is selected at all.
            return ThumbnailQuality.Low;
        }
    }

    public ScanOptionsDialog(LocalizationService loc)
    {
        this.InitializeComponent();
        _loc = loc;
        
        // Localize
        UpdateLocalizedStrings();
        
        // Set defaults
        VideoCheckBox.IsChecked = true;
    }

    private void UpdateLocalizedStrings()
    {
        // Titles
        DialogTitle.Text = _loc["Dialog_ScanOptions_Title"];
        SubtitleText.Text = _loc["Dialog_ScanOptions_Subtitle"];
        
        // Buttons
        ScanButtonText.Text = _loc["Btn_Scan"];
        CancelButtonText.Text = _loc["Btn_Cancel"];
        
        // Thumbnails
        LabelThumbnails.Text = _loc["Dialog_AddDisk_Thumbnails"];
        LabelThumbnailsDesc.Text = _loc["Dialog_AddDisk_ThumbnailsDesc"];
        
        // Quality
        LabelQuality.Text = _loc["Dialog_AddDisk_Quality"];
        QualityLow.Content = _loc["Dialog_AddDisk_QualityLow"];
        QualityMedium.Content = _loc["Dialog_AddDisk_QualityMedium"];
        QualityHigh.Content = _loc["Dialog_AddDisk_QualityHigh"];
        
        // Audio
        LabelAudio.Text = _loc["Dialog_AddDisk_Audio"];
        LabelAudioDesc.Text = _loc["Dialog_AddDisk_AudioDesc"];
        
        // Video
        LabelVideo.Text = _loc["Dialog_AddDisk_Video"];
        LabelVideoDesc.Text = _loc["Dialog_AddDisk_VideoDesc"];
        
        // Info
        InfoTitle.Text = _loc["Dialog_ScanOptions_InfoTitle"];
        InfoMessage.Text = _loc["Dialog_ScanOptions_InfoMessage"];
    }
    
    private void OnThumbnailCheckedChanged(object sender, RoutedEventArgs e)
    {
        // The handler can run before QualityPanel has been created, for example while
        // InitializeComponent is still loading the markup, so it returns early then.
        if (QualityPanel == null) return;
        // Hiding the panel does not clear the radio buttons, so SelectedQuality still returns a
        // value while thumbnails are off.
        QualityPanel.Visibility = ThumbnailCheckBox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnScanClick(object sender, RoutedEventArgs e)
    {
        ShouldScan = true;
        // Hide ends the dialog without a ContentDialog button result, so callers must rely on
        // ShouldScan rather than on the value ShowAsync returns.
        Hide();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        ShouldScan = false;
        Hide();
    }
}
