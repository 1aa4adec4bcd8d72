/*
 * Shows the tags attached to one file and lets the user attach or detach them, writing each change
 * through DatabaseService. LoadTags fetches every tag and the file's current tags, derives the
 * not-yet-assigned set from them, and binds both lists along with the empty-state notices. It runs
 * once from the constructor and again after each add or remove, so the display is rebuilt from the
 * database rather than edited in place. Each add or remove button is expected to carry its tag id
 * as a long in its Tag property.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DiskCatalog.Views;

public sealed partial class FileTagsDialog : ContentDialog
{
    private readonly DatabaseService _db;
    private readonly LocalizationService _loc;
    private readonly long _fileId;
    private List<Tag> _allTags = new();
    private List<Tag> _assignedTags = new();

    public FileTagsDialog(DatabaseService db, LocalizationService loc, long fileId, string fileName)
    {
        InitializeComponent();
        _db = db;
        _loc = loc;
        _fileId = fileId;

        FileNameText.Text = fileName;

        UpdateLocalizedStrings();
        LoadTags();
    }

    private void UpdateLocalizedStrings()
    {
        Title = _loc["FileTags_Title"];
        PrimaryButtonText = _loc["Btn_Close"];
        AssignedTagsLabel.Text = _loc["FileTags_AssignedTags"];
        NoTagsText.Text = _loc["FileTags_NoTags"];
        AddTagLabel.Text = _loc["FileTags_AddTag"];
        AllTagsAssignedText.Text = _loc["FileTags_AllAssigned"];
    }

    private async void LoadTags()
    {
        _allTags = await _db.GetAllTagsAsync();
        _assignedTags = await _db.GetTagsForFileAsync(_fileId);

        // Available tags are all tags minus assigned ids: for example all ids 1, 2, 3 with 2
        // assigned leaves 1 and 3 available.
        var assignedIds = _assignedTags.Select(t => t.Id).ToHashSet();
        var availableTags = _allTags.Where(t => !assignedIds.Contains(t.Id)).ToList();

        AssignedTagsControl.ItemsSource = _assignedTags;
        AvailableTagsControl.ItemsSource = availableTags;

        NoTagsText.Visibility = _assignedTags.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // The all-assigned notice appears only when tags exist and none remain; with zero tags
        // defined it stays hidden.
        AllTagsAssignedText.Visibility = availableTags.Count == 0 && _allTags.Count > 0
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void OnAddTagClick(object sender, RoutedEventArgs e)
    {
        // Clicks from a button whose Tag is not a long are ignored.
        if (sender is Button btn && btn.Tag is long tagId)
        {
            await _db.AddTagToFileAsync(_fileId, tagId);
            LoadTags();
        }
    }

    private async void OnRemoveTagClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is long tagId)
        {
            await _db.RemoveTagFromFileAsync(_fileId, tagId);
            LoadTags();
        }
    }
}
