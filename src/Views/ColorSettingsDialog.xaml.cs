/*
 * Lets the user edit eleven text colors held in the settings' color section, each shown as a hex
 * text box beside a preview border. LoadColors copies the stored values into a working dictionary
 * and the text boxes. Edits from a color picker flyout or from typing a hex value update that
 * dictionary and the matching preview. Saving writes every entry back to the settings and persists
 * them, while resetting restores defaults and reloads without closing the dialog. Buttons and text
 * boxes find their entry through a string Tag that must equal one of the dictionary keys.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using DiskCatalog.Services;
using Windows.UI;

namespace DiskCatalog.Views;

public sealed partial class ColorSettingsDialog : ContentDialog
{
    private readonly SettingsService _settings;
    /// <summary>
    /// Working copy keyed by tag. The settings object is only written in OnSaveClick, so edits stay
    /// here until then.
    /// </summary>
    private readonly Dictionary<string, string> _colorValues = new();

    public ColorSettingsDialog(SettingsService settings)
    {
        InitializeComponent();
        _settings = settings;
        // Must run after InitializeComponent, because LoadColors writes to the named hex boxes and
        // preview borders.
        LoadColors();
    }

    private void LoadColors()
    {
        // All eleven keys are filled here, which OnSaveClick relies on when it reads them with the
        // indexer.
        var colors = _settings.Settings.Colors;

        _colorValues["FolderText"] = colors.FolderTextColor;
        _colorValues["FileText"] = colors.FileTextColor;
        _colorValues["ImageText"] = colors.ImageTextColor;
        _colorValues["VideoText"] = colors.VideoTextColor;
        _colorValues["AudioText"] = colors.AudioTextColor;
        _colorValues["DocumentText"] = colors.DocumentTextColor;
        _colorValues["ArchiveText"] = colors.ArchiveTextColor;
        _colorValues["CodeText"] = colors.CodeTextColor;
        _colorValues["ExecutableText"] = colors.ExecutableTextColor;
        _colorValues["DiskImageText"] = colors.DiskImageTextColor;
        _colorValues["DatabaseText"] = colors.DatabaseTextColor;

        FolderTextHexBox.Text = colors.FolderTextColor;
        FileTextHexBox.Text = colors.FileTextColor;
        ImageTextHexBox.Text = colors.ImageTextColor;
        VideoTextHexBox.Text = colors.VideoTextColor;
        AudioTextHexBox.Text = colors.AudioTextColor;
        DocumentTextHexBox.Text = colors.DocumentTextColor;
        ArchiveTextHexBox.Text = colors.ArchiveTextColor;
        CodeTextHexBox.Text = colors.CodeTextColor;
        ExecutableTextHexBox.Text = colors.ExecutableTextColor;
        DiskImageTextHexBox.Text = colors.DiskImageTextColor;
        DatabaseTextHexBox.Text = colors.DatabaseTextColor;

        UpdateAllPreviews();
    }

    private void UpdateAllPreviews()
    {
        // A stored value that fails to parse leaves its preview's background unchanged rather than
        // clearing it.
        foreach (var kvp in _colorValues)
            UpdatePreview(kvp.Key, kvp.Value);
    }

    private void UpdatePreview(string tag, string colorHex)
    {
        var brush = ParseColorBrush(colorHex);
        // Invalid hex is ignored, so the border keeps whatever background it last had.
        if (brush == null)
            return;

        // An unknown tag maps to null and the method does nothing.
        var previewBorder = tag switch
        {
            "FolderText" => FolderTextPreview,
            "FileText" => FileTextPreview,
            "ImageText" => ImageTextPreview,
            "VideoText" => VideoTextPreview,
            "AudioText" => AudioTextPreview,
            "DocumentText" => DocumentTextPreview,
            "ArchiveText" => ArchiveTextPreview,
            "CodeText" => CodeTextPreview,
            "ExecutableText" => ExecutableTextPreview,
            "DiskImageText" => DiskImageTextPreview,
            "DatabaseText" => DatabaseTextPreview,
            _ => null
        };
        if (previewBorder != null)
            previewBorder.Background = brush;
    }

    private void OnColorButtonClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button || button.Tag is not string tag)
            return;

        // An unknown tag falls back to white, and ParseColor also returns white for malformed
        // input.
        var hex = _colorValues.GetValueOrDefault(tag, "#FFFFFF");
        var currentColor = ParseColor(hex);

        // Alpha is disabled because values are stored as #RRGGBB and OnColorPickerColorChanged
        // drops the alpha channel.
        var colorPicker = new ColorPicker
        {
            Color = currentColor,
            IsColorSpectrumVisible = true,
            IsColorPreviewVisible = true,
            IsColorSliderVisible = true,
            IsAlphaEnabled = false,
            IsHexInputVisible = true,
            Width = 300
        };
        // The Tag carries the key to the shared ColorChanged handler. A new picker and flyout are
        // built on every click.
        colorPicker.Tag = tag;
        colorPicker.ColorChanged += OnColorPickerColorChanged;

        var flyout = new Flyout
        {
            Content = colorPicker,
            Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom
        };
        flyout.ShowAt(button);
    }

    private void OnColorPickerColorChanged(ColorPicker sender, ColorChangedEventArgs args)
    {
        if (sender.Tag is not string tag)
            return;

        var color = args.NewColor;
        // Formats as uppercase two-digit hex, for example R=255, G=128, B=0 gives "#FF8000".
        var hex = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        _colorValues[tag] = hex;
        UpdatePreview(tag, hex);
        // Keeps the text box in step with the picker, so the box always shows the value that will
        // be saved.
        UpdateHexTextBox(tag, hex);
    }

    private void UpdateHexTextBox(string tag, string hexColor)
    {
        var textBox = tag switch
        {
            "FolderText" => FolderTextHexBox,
            "FileText" => FileTextHexBox,
            "ImageText" => ImageTextHexBox,
            "VideoText" => VideoTextHexBox,
            "AudioText" => AudioTextHexBox,
            "DocumentText" => DocumentTextHexBox,
            "ArchiveText" => ArchiveTextHexBox,
            "CodeText" => CodeTextHexBox,
            "ExecutableText" => ExecutableTextHexBox,
            "DiskImageText" => DiskImageTextHexBox,
            "DatabaseText" => DatabaseTextHexBox,
            _ => null
        };
        // Skips the write when the box already holds the same text, so an identical value is not
        // assigned again.
        if (textBox != null && textBox.Text != hexColor)
            textBox.Text = hexColor;
    }

    private void OnHexTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox || textBox.Tag is not string tag)
            return;

        var hex = textBox.Text;
        // Only a complete "#RRGGBB" is accepted. Partial input such as "#FF8" is ignored and the
        // dictionary keeps its last valid value.
        if (hex.Length == 7 && hex.StartsWith("#") && ParseColorBrush(hex) != null)
        {
            _colorValues[tag] = hex;
            UpdatePreview(tag, hex);
        }
    }

    private static Microsoft.UI.Xaml.Media.SolidColorBrush? ParseColorBrush(string hex)
    {
        try
        {
            // TrimStart removes every leading '#', so "FF8000" and "#FF8000" both parse. Non-hex
            // digits make Convert.ToByte throw, and the empty catch turns that into null.
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
            {
                var r = Convert.ToByte(hex.Substring(0, 2), 16);
                var g = Convert.ToByte(hex.Substring(2, 2), 16);
                var b = Convert.ToByte(hex.Substring(4, 2), 16);
                // The brush is always fully opaque, with alpha fixed at 255.
                return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, r, g, b));
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Same parsing as ParseColorBrush, but it returns a Color and falls back to opaque white
    /// instead of null.
    /// </summary>
    private static Windows.UI.Color ParseColor(string hex)
    {
        try
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
            {
                var r = Convert.ToByte(hex.Substring(0, 2), 16);
                var g = Convert.ToByte(hex.Substring(2, 2), 16);
                var b = Convert.ToByte(hex.Substring(4, 2), 16);
                return Windows.UI.Color.FromArgb(255, r, g, b);
            }
        }
        catch { }
        return Windows.UI.Color.FromArgb(255, 255, 255, 255);
    }

    private void OnSaveClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Any tag missing from the dictionary would throw here. LoadColors fills all eleven before
        // the dialog can be used.
        _settings.Settings.Colors.FolderTextColor = _colorValues["FolderText"];
        _settings.Settings.Colors.FileTextColor = _colorValues["FileText"];
        _settings.Settings.Colors.ImageTextColor = _colorValues["ImageText"];
        _settings.Settings.Colors.VideoTextColor = _colorValues["VideoText"];
        _settings.Settings.Colors.AudioTextColor = _colorValues["AudioText"];
        _settings.Settings.Colors.DocumentTextColor = _colorValues["DocumentText"];
        _settings.Settings.Colors.ArchiveTextColor = _colorValues["ArchiveText"];
        _settings.Settings.Colors.CodeTextColor = _colorValues["CodeText"];
        _settings.Settings.Colors.ExecutableTextColor = _colorValues["ExecutableText"];
        _settings.Settings.Colors.DiskImageTextColor = _colorValues["DiskImageText"];
        _settings.Settings.Colors.DatabaseTextColor = _colorValues["DatabaseText"];

        // The dialog closes after this handler because args.Cancel is left unset.
        _settings.Save();
    }

    private void OnResetClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the dialog open so the restored defaults appear in the boxes and
        // previews.
        args.Cancel = true;
        // This changes the shared settings object right away without calling Save. LoadColors then
        // rebuilds the working copy from it.
        _settings.Settings.Colors.ResetToDefaults();
        LoadColors();
    }
}
