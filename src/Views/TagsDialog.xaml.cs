/*
 * Manages tags in a dialog. It lists the tags returned by the database with localized file-count
 * text, lets the user create a tag with a name and a chosen color or delete one, and shows the
 * files carrying the selected tag together with their count and total size. Adding or deleting a
 * tag reloads the whole list through LoadTags. Right-clicking a file row selects it so that the
 * context-menu commands act on that row. Go to file stores the entry in NavigateToFile and hides
 * the dialog, while copy path puts the file's path on the clipboard.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;

namespace DiskCatalog.Views;

public sealed partial class TagsDialog : ContentDialog
{
    private readonly DatabaseService _db;
    private readonly LocalizationService _loc;
    private List<Tag> _tags = new();

    /// <summary>
    /// Null until the go-to-file command sets it, which is the only place it is assigned; the
    /// caller reads it after the dialog closes.
    /// </summary>
    public FileEntry? NavigateToFile { get; private set; }

    public TagsDialog(DatabaseService db, LocalizationService loc)
    {
        this.InitializeComponent();
        _db = db;
        _loc = loc;

        UpdateLocalizedStrings();
        // LoadTags is async void, so the constructor returns before the tag list is filled.
        LoadTags();
    }

    private void UpdateLocalizedStrings()
    {
        Title = _loc["Tags_Title"];
        CloseButtonText = _loc["Btn_Close"];
        AddNewTagLabel.Text = _loc["Tags_AddNew"];
        NewTagNameBox.PlaceholderText = _loc["Tags_NamePlaceholder"];
        ToolTipService.SetToolTip(AddTagButton, _loc["Tags_AddTooltip"]);
        ColorRed.Content = _loc["Tags_ColorRed"];
        ColorGreen.Content = _loc["Tags_ColorGreen"];
        ColorBlue.Content = _loc["Tags_ColorBlue"];
        ColorOrange.Content = _loc["Tags_ColorOrange"];
        ColorPurple.Content = _loc["Tags_ColorPurple"];
        ColorGray.Content = _loc["Tags_ColorGray"];
        FilesHeaderText.Text = _loc["Tags_SelectToSeeFiles"];
        EmptyFilesText.Text = _loc["Tags_SelectFromList"];
        MenuGoToFile.Text = _loc["Tags_GoToFile"];
        MenuCopyPath.Text = _loc["Tags_CopyPath"];
    }

    private async void LoadTags()
    {
        _tags = await _db.GetAllTagsAsync();
        foreach (var t in _tags)
        {
            // A count of exactly one uses the singular string; any other count, such as 0 or 3, is
            // passed into the plural format string.
            t.FileCountText = t.FileCount == 1 ? _loc["Tags_FileCountOne"] : string.Format(_loc["Tags_FileCount"], t.FileCount);
            t.DeleteTooltip = _loc["Tags_DeleteTooltip"];
        }
        // Each reload assigns a new list as the source rather than updating the existing items.
        TagsListView.ItemsSource = _tags;
    }

    private async void OnAddTagClick(object sender, RoutedEventArgs e)
    {
        var name = NewTagNameBox.Text?.Trim();
        if (string.IsNullOrEmpty(name)) return;

        var colorItem = NewTagColorBox.SelectedItem as ComboBoxItem;
        // The selected ComboBoxItem's Tag holds the color string; with no selection or a null Tag,
        // the hex default is used.
        var color = colorItem?.Tag?.ToString() ?? "#2196F3";

        var tag = new Tag { Name = name, Color = color };
        await _db.CreateTagAsync(tag);

        NewTagNameBox.Text = "";
        // Reloading makes the new tag and its count appear; the call is not awaited.
        LoadTags();
    }

    private async void OnDeleteTagClick(object sender, RoutedEventArgs e)
    {
        // The delete button carries the tag's id in its Tag property; other senders or tag types
        // do nothing.
        if (sender is Button btn && btn.Tag is long tagId)
        {
            await _db.DeleteTagAsync(tagId);
            LoadTags();
            // Resets the files pane to its initial prompt, because the deleted tag may have been
            // the one whose files were shown.
            FilesListView.ItemsSource = null;
            FilesHeaderText.Text = _loc["Tags_SelectToSeeFiles"];
            FilesCountText.Text = "";
            EmptyFilesPanel.Visibility = Visibility.Visible;
            EmptyFilesText.Text = _loc["Tags_SelectFromList"];
        }
    }

    private async void OnTagSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The selection can become null, for example after a reload, and in that case the files
        // pane is left unchanged.
        if (TagsListView.SelectedItem is Tag tag)
        {
            await LoadFilesForTag(tag);
        }
    }

    private async Task LoadFilesForTag(Tag tag)
    {
        var files = await _db.GetFilesByTagAsync(tag.Id);
        FilesHeaderText.Text = string.Format(_loc["Tags_FilesWithTag"], tag.Name);

        if (files.Count == 0)
        {
            FilesListView.ItemsSource = null;
            FilesCountText.Text = "";
            EmptyFilesPanel.Visibility = Visibility.Visible;
            EmptyFilesText.Text = _loc["Tags_NoFilesWithTag"];
        }
        else
        {
            var totalSize = files.Sum(f => f.Size);
            FilesCountText.Text = string.Format(_loc["Tags_FilesCount"], files.Count, FormatSize(totalSize));
            FilesListView.ItemsSource = files;
            EmptyFilesPanel.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or TB is reached, then prints up to two
    /// decimals. For example, 1536 becomes "1.5 KB", and 1048576 becomes "1 MB".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes == 0) return "0 B";
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        int order = 0;
        double len = bytes;
        while (len >= 1024 && order < sizes.Length - 1) { order++; len /= 1024; }
        return $"{len:0.##} {sizes[order]}";
    }

    private void OnFileRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // Walks up the visual tree from the tapped element to the first element whose DataContext
        // is a FileEntry. If no such element is found, the selection stays as it was.
        if (e.OriginalSource is DependencyObject source)
        {
            DependencyObject current = source;
            while (current != null)
            {
                if (current is FrameworkElement fe && fe.DataContext is FileEntry entry)
                {
                    FilesListView.SelectedItem = entry;
                    break;
                }
                current = VisualTreeHelper.GetParent(current);
            }
        }
    }

    private void OnGoToFileClick(object sender, RoutedEventArgs e)
    {
        if (FilesListView.SelectedItem is FileEntry file)
        {
            NavigateToFile = file;
            Hide();
        }
    }

    private async void OnCopyPathClick(object sender, RoutedEventArgs e)
    {
        if (FilesListView.SelectedItem is FileEntry file)
        {
            var disk = await _db.GetDiskByIdAsync(file.DiskId);
            // Joins the disk's OriginalPath and the file's relative Path with a backslash, so "D:"
            // and "Docs\a.txt" give "D:\Docs\a.txt". Without a disk, only the relative path is
            // copied.
            var fullPath = disk != null ? $"{disk.OriginalPath}\\{file.Path}" : file.Path;
            
            var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dataPackage.SetText(fullPath);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
        }
    }
}
