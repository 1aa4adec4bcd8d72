/*
 * Collects search criteria in a content dialog: name text, size range, disk scope or media types,
 * modification dates, file-type extensions, tags and a files/folders mode. It then builds an
 * AdvancedSearchFilter from them, exposed as ResultFilter. The constructor localizes every label,
 * starts an unawaited tag load into TagsFilterControl and wires the scope radio buttons. It also
 * forces the all-disks scope when no current disk id is supplied. OnSearchClick reads each
 * control, leaving a filter property at its default whenever the input is blank, unparsable or
 * unchecked. The caller reads ResultFilter afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

public sealed partial class AdvancedSearchDialog : ContentDialog
{
    private readonly DatabaseService _db;
    private readonly LocalizationService _loc;
    /// <summary>
    /// Null means there is no disk context; the constructor then disables the current-disk option
    /// and OnSearchClick never produces the CurrentDisk scope.
    /// </summary>
    private readonly long? _currentDiskId;

    /// <summary>
    /// Assigned only at the end of OnSearchClick, so it stays null if the dialog closes without
    /// that handler running.
    /// </summary>
    public AdvancedSearchFilter? ResultFilter { get; private set; }

    public AdvancedSearchDialog(LocalizationService loc, DatabaseService db, long? currentDiskId = null)
    {
        this.InitializeComponent();

        _loc = loc;
        _db = db;
        _currentDiskId = currentDiskId;

        UpdateLocalizedStrings();
        // LoadTags is async void and not awaited, so the tag list may be filled after the
        // constructor has returned.
        LoadTags();

        // Connect disk scope radio buttons to show/hide media type checkboxes
        RbCurrentDisk.Checked += OnDiskScopeChanged;
        RbAllDisks.Checked += OnDiskScopeChanged;
        RbSelectedTypes.Checked += OnDiskScopeChanged;

        // Checking RbAllDisks after the handlers are attached raises Checked, so
        // OnDiskScopeChanged runs and collapses the media type checkboxes.
        if (_currentDiskId == null)
        {
            RbAllDisks.IsChecked = true;
            RbCurrentDisk.IsEnabled = false;
        }
    }

    private void UpdateLocalizedStrings()
    {
        Title = _loc["AdvSearch_Title"];
        PrimaryButtonText = _loc["Btn_Search"];
        CloseButtonText = _loc["Btn_Cancel"];

        // File name
        LabelFileName.Text = _loc["AdvSearch_FileName"];
        SearchTextBox.PlaceholderText = _loc["AdvSearch_FileNamePlaceholder"];

        // File size
        LabelFileSize.Text = _loc["AdvSearch_FileSize"];
        MinSizeValue.PlaceholderText = _loc["AdvSearch_SizeFrom"];
        MaxSizeValue.PlaceholderText = _loc["AdvSearch_SizeTo"];
        LabelSizeTo.Text = _loc["AdvSearch_SizeToLabel"];

        // Search on (disk scope + media types)
        LabelSearchOn.Text = _loc["AdvSearch_SearchOn"];
        RbCurrentDisk.Content = _loc["AdvSearch_CurrentDisk"];
        RbAllDisks.Content = _loc["AdvSearch_AllDisks"];
        RbSelectedTypes.Content = _loc["AdvSearch_SelectedTypes"];

        // Media type checkboxes
        ChkInternalHDD.Content = _loc["AdvSearch_MediaType_InternalHDD"];
        ChkExternalHDD.Content = _loc["AdvSearch_MediaType_ExternalHDD"];
        ChkSSD.Content = _loc["AdvSearch_MediaType_SSD"];
        ChkUSB.Content = _loc["AdvSearch_MediaType_USB"];
        ChkSD.Content = _loc["AdvSearch_MediaType_SD"];
        ChkCD.Content = _loc["AdvSearch_MediaType_CD"];
        ChkDVD.Content = _loc["AdvSearch_MediaType_DVD"];
        ChkBluRay.Content = _loc["AdvSearch_MediaType_BluRay"];
        ChkFloppy.Content = _loc["AdvSearch_MediaType_Floppy"];
        ChkNetwork.Content = _loc["AdvSearch_MediaType_Network"];
        ChkOther.Content = _loc["AdvSearch_MediaType_Other"];

        // Modification date
        LabelModDate.Text = _loc["AdvSearch_ModDate"];
        DateFromPicker.PlaceholderText = _loc["AdvSearch_DateFrom"];
        DateToPicker.PlaceholderText = _loc["AdvSearch_DateTo"];
        // The date range separator reuses the key of the size range separator label.
        LabelDateTo.Text = _loc["AdvSearch_SizeToLabel"];
        BtnLastWeek.Content = _loc["AdvSearch_LastWeek"];
        BtnLastMonth.Content = _loc["AdvSearch_LastMonth"];
        BtnLastYear.Content = _loc["AdvSearch_LastYear"];

        // File type
        LabelFileType.Text = _loc["AdvSearch_FileType"];
        ChkImages.Content = _loc["AdvSearch_Images"];
        ChkVideos.Content = _loc["AdvSearch_Videos"];
        ChkAudio.Content = _loc["AdvSearch_Audio"];
        ChkDocuments.Content = _loc["AdvSearch_Documents"];
        ChkArchives.Content = _loc["AdvSearch_Archives"];
        CustomExtensionsBox.PlaceholderText = _loc["AdvSearch_CustomExtPlaceholder"];

        // Tags
        LabelTags.Text = _loc["AdvSearch_Tags"];

        // Show (files/folders)
        LabelShow.Text = _loc["AdvSearch_Show"];
        RbAll.Content = _loc["AdvSearch_ShowAll"];
        RbFilesOnly.Content = _loc["AdvSearch_FilesOnly"];
        RbFoldersOnly.Content = _loc["AdvSearch_FoldersOnly"];
    }

    /// <summary>
    /// Fire-and-forget: ItemsSource is set only when the query completes, and OnSearchClick sees
    /// whatever items exist at that moment.
    /// </summary>
    private async void LoadTags()
    {
        var tags = await _db.GetAllTagsAsync();
        TagsFilterControl.ItemsSource = tags;
    }

    private void OnDiskScopeChanged(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so only an explicit true shows the media type panel.
        MediaTypeCheckboxes.Visibility = RbSelectedTypes.IsChecked == true
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnLastWeekClick(object sender, RoutedEventArgs e)
    {
        // Now is read twice, so both pickers carry the current time of day; OnSearchClick then
        // adds one day to the end date.
        DateFromPicker.Date = DateTimeOffset.Now.AddDays(-7);
        DateToPicker.Date = DateTimeOffset.Now;
    }

    private void OnLastMonthClick(object sender, RoutedEventArgs e)
    {
        DateFromPicker.Date = DateTimeOffset.Now.AddMonths(-1);
        DateToPicker.Date = DateTimeOffset.Now;
    }

    private void OnLastYearClick(object sender, RoutedEventArgs e)
    {
        DateFromPicker.Date = DateTimeOffset.Now.AddYears(-1);
        DateToPicker.Date = DateTimeOffset.Now;
    }

    /// <summary>
    /// Entries are lowercase with a leading dot, the same form custom extensions are normalized to
    /// before merging.
    /// </summary>
    private static readonly List<string> ImageExtensions = [
        ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg", ".ico", ".raw", ".tiff"];
    private static readonly List<string> VideoExtensions = [
        ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v"];
    private static readonly List<string> AudioExtensions = [
        ".mp3", ".wav", ".flac", ".aac", ".ogg", ".m4a", ".wma"];
    private static readonly List<string> DocumentExtensions = [
        ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf"];
    private static readonly List<string> ArchiveExtensions = [
        ".zip", ".rar", ".7z", ".tar", ".gz"];

    private void OnSearchClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var filter = new AdvancedSearchFilter();

        // Search text
        if (!string.IsNullOrWhiteSpace(SearchTextBox.Text))
        {
            filter.SearchText = SearchTextBox.Text.Trim();
        }

        // Size range
        if (!string.IsNullOrWhiteSpace(MinSizeValue.Text) && long.TryParse(MinSizeValue.Text, out var minVal) && minVal > 0)
        {
            var multiplier = GetSizeMultiplier(MinSizeUnit);
            filter.MinSize = minVal * multiplier;
        }
        if (!string.IsNullOrWhiteSpace(MaxSizeValue.Text) && long.TryParse(MaxSizeValue.Text, out var maxVal) && maxVal > 0)
        {
            var multiplier = GetSizeMultiplier(MaxSizeUnit);
            filter.MaxSize = maxVal * multiplier;
        }

        // Disk scope
        if (RbCurrentDisk.IsChecked == true && _currentDiskId != null)
        {
            filter.DiskScope = DiskSearchScope.CurrentDisk;
            filter.DiskId = _currentDiskId;
        }
        else if (RbAllDisks.IsChecked == true)
        {
            filter.DiskScope = DiskSearchScope.AllDisks;
        }
        else if (RbSelectedTypes.IsChecked == true)
        {
            filter.DiskScope = DiskSearchScope.SelectedMediaTypes;
            // This may be an empty list when the scope is chosen but no media type box is ticked.
            filter.MediaTypes = GetSelectedMediaTypes();
        }

        // Modification date
        if (DateFromPicker.Date != null)
        {
            // Takes the DateTime part of the picked value, dropping the offset.
            filter.DateFrom = DateFromPicker.Date.Value.DateTime;
        }
        if (DateToPicker.Date != null)
        {
            // Moves the upper bound one day past the picked value. A value of midnight on the 10th
            // becomes midnight on the 11th, covering the whole picked day.
            filter.DateTo = DateToPicker.Date.Value.DateTime.AddDays(1);
        }

        // File type extensions — combine checkbox selections + custom extensions
        var selectedExtensions = new List<string>();
        if (ChkImages.IsChecked == true) selectedExtensions.AddRange(ImageExtensions);
        if (ChkVideos.IsChecked == true) selectedExtensions.AddRange(VideoExtensions);
        if (ChkAudio.IsChecked == true) selectedExtensions.AddRange(AudioExtensions);
        if (ChkDocuments.IsChecked == true) selectedExtensions.AddRange(DocumentExtensions);
        if (ChkArchives.IsChecked == true) selectedExtensions.AddRange(ArchiveExtensions);

        // Parse custom extensions
        if (!string.IsNullOrWhiteSpace(CustomExtensionsBox.Text))
        {
            // Splits on commas, spaces and semicolons, lowercases the pieces and adds a missing
            // dot. For example, "JPG, .txt;md" yields ".jpg", ".txt" and ".md".
            var customExts = CustomExtensionsBox.Text
                .Split([',', ' ', ';'], StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().ToLowerInvariant())
                .Select(e => e.StartsWith('.') ? e : "." + e)
                .ToList();
            selectedExtensions.AddRange(customExts);
        }

        if (selectedExtensions.Count > 0)
        {
            // Distinct drops repeats, such as ".jpg" coming from both the Images box and the
            // custom text. With nothing selected, Extensions stays unset.
            filter.Extensions = selectedExtensions.Distinct().ToList();
        }

        // Tags
        var tagIds = new List<long>();
        // Tag check state is not bound to the Tag objects, so it is read from each item's
        // generated container in the visual tree. Items with no container yet are skipped.
        foreach (var item in TagsFilterControl.Items)
        {
            if (item is Tag tag)
            {
                var container = TagsFilterControl.ContainerFromItem(item) as ContentPresenter;
                if (container != null)
                {
                    var checkBox = FindChild<CheckBox>(container);
                    if (checkBox?.IsChecked == true)
                    {
                        tagIds.Add(tag.Id);
                    }
                }
            }
        }
        if (tagIds.Count > 0) filter.TagIds = tagIds;

        // When RbAll is checked, both flags are false, meaning files and folders are both
        // returned.
        filter.FilesOnly = RbFilesOnly.IsChecked == true;
        filter.FoldersOnly = RbFoldersOnly.IsChecked == true;

        ResultFilter = filter;
    }

    /// <summary>
    /// Depth-first search over visual children in index order, returning the first descendant of
    /// type T. The parent itself is not tested, and null is returned when nothing matches.
    /// </summary>
    private static T? FindChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (int i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T found) return found;
            var result = FindChild<T>(child);
            if (result != null) return result;
        }
        return null;
    }

    /// <summary>
    /// The selected item's Tag must hold a numeric string, or long.Parse throws. With no selection
    /// or no string Tag, sizes are taken as given, with a multiplier of 1.
    /// </summary>
    private static long GetSizeMultiplier(ComboBox unitCombo)
    {
        if (unitCombo.SelectedItem is ComboBoxItem item && item.Tag is string tag)
        {
            return long.Parse(tag);
        }
        return 1;
    }

    /// <summary>
    /// Maps each ticked box to its stored identifier, which can differ from the control name, as
    /// ChkUSB maps to "USBPendrive". It returns an empty list when none is ticked.
    /// </summary>
    private List<string> GetSelectedMediaTypes()
    {
        var types = new List<string>();
        if (ChkInternalHDD.IsChecked == true) types.Add("InternalHDD");
        if (ChkExternalHDD.IsChecked == true) types.Add("ExternalHDD");
        if (ChkSSD.IsChecked == true) types.Add("SSD");
        if (ChkUSB.IsChecked == true) types.Add("USBPendrive");
        if (ChkSD.IsChecked == true) types.Add("SDCard");
        if (ChkCD.IsChecked == true) types.Add("CDDisc");
        if (ChkDVD.IsChecked == true) types.Add("DVDDisc");
        if (ChkBluRay.IsChecked == true) types.Add("BluRayDisc");
        if (ChkFloppy.IsChecked == true) types.Add("FloppyDisk");
        if (ChkNetwork.IsChecked == true) types.Add("NetworkDrive");
        if (ChkOther.IsChecked == true) types.Add("Other");
        return types;
    }
}
