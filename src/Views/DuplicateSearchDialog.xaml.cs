/*
 * Lets the user scope a duplicate search to several whole disks or to one disk with an optional
 * folder, and checks that choice when Search is pressed. The scope toggle swaps the visible panel,
 * and every selection or navigation step ends in UpdateSelectionInfo so the status line matches
 * the fields. Folder browsing keeps the current folder id and path prefix in fields and pushes the
 * previous pair before each descent, so going up restores it. Callers read the result through the
 * public properties.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Xaml.Controls;

namespace DiskCatalog.Views;

/// <summary>
/// Enhanced duplicate search dialog with disk and folder selection
/// </summary>
public sealed partial class DuplicateSearchDialog : ContentDialog
{
    private readonly List<Disk> _disks;
    private readonly DatabaseService _db;
    /// <summary>
    /// Path of the folder currently opened in the browser; empty means the disk root, which the
    /// status text treats as searching the whole disk.
    /// </summary>
    private string _selectedFolderPathPrefix = "";
    private long? _selectedFolderId;
    /// <summary>
    /// Each entry is the folder id and prefix that were current before a double-tap descent, so the
    /// stack depth equals how many levels below the root the browser is.
    /// </summary>
    private readonly Stack<(long? folderId, string? pathPrefix)> _navigationStack = new();
    /// <summary>
    /// Disk picked in the folder-scope combo box; while it is null, OnSearchClick keeps the dialog
    /// open in folder mode.
    /// </summary>
    private long? _selectedDiskIdForFolder;
    
    public List<long> SelectedDiskIds { get; private set; } = new();
    public long? SelectedFolderId => _selectedFolderId;
    public string? SelectedFolderPathPrefix => _selectedFolderPathPrefix;
    public bool SearchInFolder => SearchSpecificFolder.IsChecked == true;

    public DuplicateSearchDialog(List<Disk> disks)
    {
        InitializeComponent();
        _disks = disks;
        _db = App.GetService<DatabaseService>();

        DiskListView.ItemsSource = _disks;
        DiskListView.SelectionChanged += OnSelectionChanged;
        FolderDiskComboBox.ItemsSource = _disks;
        SelectAllCheckBox.IsChecked = true;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateSelectionInfo();
    }

    private void UpdateSelectionInfo()
    {
        if (SearchSpecificFolder.IsChecked == true)
        {
            if (!string.IsNullOrEmpty(_selectedFolderPathPrefix))
            {
                SelectionInfo.Text = $"Szukanie w: {_selectedFolderPathPrefix}";
            }
            else if (_selectedDiskIdForFolder.HasValue)
            {
                SelectionInfo.Text = "Szukanie w całym dysku (wybierz katalog lub kliknij Szukaj)";
            }
            else
            {
                SelectionInfo.Text = "Wybierz dysk z listy";
            }
        }
        else
        {
            var count = DiskListView.SelectedItems.Count;
            // Chooses the noun form by count: 1 gives "dysk", 0 and 2 to 4 give "dyski", 5 and
            // above give "dysków", so 3 selected disks show "Wybrano: 3 dyski".
            SelectionInfo.Text = $"Wybrano: {count} {(count == 1 ? "dysk" : count < 5 ? "dyski" : "dysków")}";
        }
    }

    private void OnSelectAllChecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // The disk list is hidden in folder mode, so checking Select All there leaves its
        // selection alone; unchecking clears it in either mode.
        if (SearchSpecificFolder.IsChecked != true)
        {
            DiskListView.SelectAll();
        }
    }

    private void OnSelectAllUnchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        DiskListView.SelectedItems.Clear();
    }

    private void OnSearchScopeChanged(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Returns early while either panel is still null, which covers the handler running before
        // those named elements have been assigned.
        if (DiskSelectionPanel == null || FolderSelectionPanel == null)
            return;
            
        var isFolderSearch = SearchSpecificFolder.IsChecked == true;
        DiskSelectionPanel.Visibility = isFolderSearch ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        FolderSelectionPanel.Visibility = isFolderSearch ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        SelectAllCheckBox.Visibility = isFolderSearch ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        
        UpdateSelectionInfo();
    }

    private async void OnFolderDiskChanged(object sender, SelectionChangedEventArgs e)
    {
        if (FolderDiskComboBox.SelectedItem is Disk disk)
        {
            // Choosing a disk resets the browser to that disk's root: no folder id, empty prefix,
            // empty history and Go Up disabled.
            _selectedDiskIdForFolder = disk.Id;
            _selectedFolderId = null;
            _selectedFolderPathPrefix = "";
            _navigationStack.Clear();
            SelectedFolderPath.Text = "/";
            GoUpButton.IsEnabled = false;
            await LoadFoldersAsync(disk.Id, null);
            UpdateSelectionInfo();
        }
    }

    private async Task LoadFoldersAsync(long diskId, long? parentId)
    {
        var folders = await _db.GetFoldersAsync(diskId, parentId);
        var items = folders.Select(f => new FolderTreeItem
        {
            Id = f.Id,
            Name = f.FileName,
            Path = f.Path,
            DiskId = diskId
        }).ToList();

        FolderListView.ItemsSource = items;
    }

    private async void OnFolderDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        if (FolderListView.SelectedItem is FolderTreeItem item)
        {
            // Saves the current id and prefix before moving into the tapped folder; descending
            // from the root into one folder pushes (null, "").
            _navigationStack.Push((_selectedFolderId, _selectedFolderPathPrefix));
            _selectedFolderId = item.Id;
            _selectedFolderPathPrefix = item.Path;
            SelectedFolderPath.Text = item.Path;
            GoUpButton.IsEnabled = true;
            await LoadFoldersAsync(item.DiskId, item.Id);
            UpdateSelectionInfo();
        }
    }

    private async void OnGoUpClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_navigationStack.Count == 0 || !_selectedDiskIdForFolder.HasValue)
            return;
        
        var (prevId, prevPath) = _navigationStack.Pop();
        _selectedFolderId = prevId;
        _selectedFolderPathPrefix = prevPath;
        SelectedFolderPath.Text = string.IsNullOrEmpty(prevPath) ? "/" : prevPath;
        // Go Up stays enabled while history remains: after two descents, the first pop leaves one
        // entry and keeps it on, and the second empties the stack, disables it and shows "/" for
        // the empty root prefix.
        GoUpButton.IsEnabled = _navigationStack.Count > 0;
        await LoadFoldersAsync(_selectedDiskIdForFolder.Value, prevId);
        UpdateSelectionInfo();
    }

    private void OnSearchClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        if (SearchSpecificFolder.IsChecked == true)
        {
            if (!_selectedDiskIdForFolder.HasValue)
            {
                // Setting Cancel keeps the dialog open instead of closing with no disk chosen.
                args.Cancel = true;
                return;
            }
            SelectedDiskIds = new List<long> { _selectedDiskIdForFolder.Value };
        }
        else
        {
            if (DiskListView.SelectedItems.Count == 0)
            {
                args.Cancel = true;
                return;
            }
            // The folder id and prefix are not cleared in this mode, so callers should check
            // SearchInFolder before using them.
            SelectedDiskIds = DiskListView.SelectedItems.Cast<Disk>().Select(d => d.Id).ToList();
        }
    }
}
