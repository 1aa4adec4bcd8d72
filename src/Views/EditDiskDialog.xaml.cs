/*
 * Edits an existing Disk. The constructor only stores the localization service and the disk. Once
 * the dialog's Loaded event fires, it builds the media-type buttons, applies localized text and
 * copies the disk's values into the controls. The caller reads the edited values back through
 * DiskName, SelectedMediaType, Category and Notes, and the dialog itself never writes to the Disk.
 * Media-type selection is tracked through a single highlighted button whose Tag holds its
 * MediaType.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI;
using System;
using System.Collections.Generic;
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

public sealed partial class EditDiskDialog : ContentDialog
{
    private readonly LocalizationService _loc;
    private readonly Disk _disk;
    /// <summary>
    /// The media-type button that is currently highlighted, kept so the next selection can clear
    /// its border and background; it is null until a button is first selected.
    /// </summary>
    private Button? _selectedMediaTypeButton;

    public string DiskName => NameTextBox.Text.Trim();
    /// <summary>
    /// Taken from the disk on load and then changed by each media-type button click; if no button
    /// matches the disk's type, it still keeps the disk's value.
    /// </summary>
    public MediaType SelectedMediaType { get; private set; }
    public string? Category => GetCategory();
    /// <summary>
    /// Whitespace-only notes come back as null rather than an empty string.
    /// </summary>
    public string? Notes => string.IsNullOrWhiteSpace(NotesTextBox.Text) ? null : NotesTextBox.Text.Trim();

    public EditDiskDialog(LocalizationService loc, Disk disk)
    {
        this.InitializeComponent();
        _loc = loc;
        _disk = disk;

        // Until Loaded fires, the controls are not filled and SelectedMediaType holds the enum's
        // default value.
        this.Loaded += OnDialogLoaded;
    }
    
    private void OnDialogLoaded(object sender, RoutedEventArgs e)
    {
        // PopulateMediaTypes must run before LoadDiskData, because LoadDiskData looks for the
        // disk's media type among the buttons it creates; any exception skips the remaining steps
        // and is shown in the error bar instead of propagating.
        try
        {
            PopulateMediaTypes();
            UpdateLocalizedStrings();
            LoadDiskData();
        }
        catch (Exception ex)
        {
            ErrorInfoBar.Message = "Błąd ładowania: " + ex.Message;
            ErrorInfoBar.IsOpen = true;
        }
    }

    private void LoadDiskData()
    {
        // Nazwa
        NameTextBox.Text = _disk.Name;
        
        // Typ nośnika
        SelectedMediaType = _disk.MediaType;
        // Items holds the Button objects themselves, because ItemsSource is set to a list of
        // buttons, so matching on Tag finds the one to highlight.
        foreach (var item in MediaTypeGrid.Items)
        {
            if (item is Button btn && btn.Tag is MediaType mt && mt == _disk.MediaType)
            {
                SelectMediaTypeButton(btn);
                break;
            }
        }
        
        // Kategoria
        if (!string.IsNullOrEmpty(_disk.Category))
        {
            // A stored category that matches no item's Tag is put into the combo box as free text,
            // which GetCategory later returns trimmed.
            bool found = false;
            foreach (var item in CategoryComboBox.Items)
            {
                if (item is ComboBoxItem cbi && cbi.Tag?.ToString() == _disk.Category)
                {
                    CategoryComboBox.SelectedItem = cbi;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                CategoryComboBox.Text = _disk.Category;
            }
        }
        
        // Notatki
        NotesTextBox.Text = _disk.Notes ?? "";

        // Informacyjne
        InfoPath.Text = string.IsNullOrEmpty(_disk.OriginalPath) ? "-" : _disk.OriginalPath;
        InfoSize.Text = _disk.FormattedSize;
        InfoFiles.Text = _disk.TotalFiles.ToString("N0");
        InfoFolders.Text = _disk.TotalFolders.ToString("N0");
        // A disk without a scan date shows "-".
        InfoScanDate.Text = _disk.ScanDate?.ToString("dd.MM.yyyy HH:mm") ?? "-";
    }

    private string? GetCategory()
    {
        // A selected item takes precedence over typed text, and an item with a null Tag yields
        // null even if text was typed; for example, no selection and text "  Archive " returns
        // "Archive".
        if (CategoryComboBox.SelectedItem is ComboBoxItem item)
        {
            return item.Tag?.ToString();
        }
        if (!string.IsNullOrWhiteSpace(CategoryComboBox.Text))
        {
            return CategoryComboBox.Text.Trim();
        }
        return null;
    }

    private void PopulateMediaTypes()
    {
        var buttons = new List<UIElement>();
        
        // Creates one 85×85 button per media type, in the order returned by GetAllTypes, each
        // holding a 40-pixel icon from the app package above a wrapped localized label.
        foreach (var mediaType in MediaTypeHelper.GetAllTypes())
        {
            var iconUri = $"ms-appx:///Assets/drivers/{MediaTypeHelper.GetIconFileName(mediaType)}";
            var displayName = MediaTypeHelper.GetLocalizedDisplayName(mediaType, _loc);
            
            var stack = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 4,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            
            var image = new Microsoft.UI.Xaml.Controls.Image
            {
                Source = new BitmapImage(new Uri(iconUri)),
                Width = 40,
                Height = 40,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            
            var textBlock = new TextBlock
            {
                Text = displayName,
                FontSize = 10,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 80,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            
            stack.Children.Add(image);
            stack.Children.Add(textBlock);

            var button = new Button
            {
                Content = stack,
                Tag = mediaType,
                Width = 85,
                Height = 85,
                Padding = new Thickness(4),
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(2),
                BorderBrush = new SolidColorBrush(Colors.Transparent),
                CornerRadius = new CornerRadius(8)
            };

            // All buttons share one click handler, and the media type travels in Tag.
            button.Click += OnMediaTypeButtonClick;
            
            buttons.Add(button);
        }

        MediaTypeGrid.ItemsSource = buttons;
    }

    private void OnMediaTypeButtonClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            SelectMediaTypeButton(button);
        }
    }

    private void SelectMediaTypeButton(Button button)
    {
        // The previous button is reset with new transparent brushes before the new one gets an
        // opaque border and a background of the same color at alpha 40.
        if (_selectedMediaTypeButton != null)
        {
            _selectedMediaTypeButton.BorderBrush = new SolidColorBrush(Colors.Transparent);
            _selectedMediaTypeButton.Background = new SolidColorBrush(Colors.Transparent);
        }

        _selectedMediaTypeButton = button;
        button.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 78, 204, 163));
        button.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(40, 78, 204, 163));

        // A button without a MediaType Tag is still highlighted but leaves SelectedMediaType
        // unchanged.
        if (button.Tag is MediaType mediaType)
        {
            SelectedMediaType = mediaType;
        }
    }

    /// <summary>
    /// The media-type label and both placeholders reuse the add-disk dialog's keys.
    /// </summary>
    private void UpdateLocalizedStrings()
    {
        Title = _loc["Dialog_EditDisk_Title"];
        PrimaryButtonText = _loc["Btn_Save"];
        CloseButtonText = _loc["Btn_Cancel"];
        LabelName.Text = _loc["Label_DiskName"];
        LabelMediaType.Text = _loc["Dialog_AddDisk_SelectMediaType"];
        LabelCategory.Text = _loc["Label_Category"];
        LabelNotes.Text = _loc["Label_Notes"];
        LabelInfo.Text = _loc["Dialog_EditDisk_Info"];
        
        NameTextBox.PlaceholderText = _loc["Dialog_AddDisk_NamePlaceholder"];
        NotesTextBox.PlaceholderText = _loc["Dialog_AddDisk_NotesPlaceholder"];
    }
}
