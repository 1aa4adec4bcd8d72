/*
 * Manages the left panel of the main window: it loads the disk catalog from the database, filters
 * it by media type, switches between the disk list and a folder tree, and opens folders picked in
 * the tree. LoadDisksAsync fills _allDisks, and ApplyMediaTypeFilter projects it into DiskListView
 * according to _currentMediaTypeFilter. The tree is built lazily: LoadFolderTreeAsync creates a
 * root node for _currentDisk, CreateTreeNodeAsync builds each folder node and records it in
 * _treeNodeEntries, and OnFolderTreeExpanding uses that map to fetch children on demand. Invoking
 * or double-tapping a node sets _currentDisk and _currentParentId, then loads that folder's files
 * and rebuilds the breadcrumb.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Windows.UI;
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Breadcrumb segments for the folder shown in the file list; opening a disk root from the tree
    /// clears it.
    /// </summary>
    private readonly List<BreadcrumbItem> _breadcrumbPath = new List<BreadcrumbItem>();
    private string _currentSortColumn = "FileName";
    private bool _sortAscending = true;
    private List<Disk> _allDisks = new List<Disk>();
    /// <summary>
    /// "All" means no filtering; any other value is compared against MediaType enum names and
    /// against the filter buttons' Tag strings.
    /// </summary>
    private string _currentMediaTypeFilter = "All";
    private List<SearchResult> _searchResults = new List<SearchResult>();
    private string _searchSortColumn = "";
    private bool _searchSortAscending = true;
    private int _searchCurrentPage = 1;
    private int _searchTotalPages = 1;
    /// <summary>
    /// Links each tree node to the FileEntry it stands for, so expand and open handlers can find
    /// the disk and folder ids; the disk root maps to a synthetic entry with Id 0, and the map is
    /// cleared on every tree reload.
    /// </summary>
    private readonly Dictionary<TreeViewNode, FileEntry> _treeNodeEntries = new Dictionary<TreeViewNode, FileEntry>();
    private string _currentViewMode = "List";

    // ====================================================================
    // EVENT HANDLERS
    // ====================================================================

    // Inicijalizuje instance servisa, registruje handlere za zatvaranje prozora (AppWindow.Closing), uključuje osluškivanje
    // promene jezika i vrši startno učitavanje diskova kao i sinhronizaciju traka naslova i ažuriranje drop-down izbornika jezika.
    public MainWindow()
    {
        InitializeComponent();

        // AppWindow initialization
        var hWnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
        // The AppWindow is reached through the native window handle, because resizing and the
        // Closing event are exposed there rather than on Window.
        var windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
        _appWindow = AppWindow.GetFromWindowId(windowId);

        // Initial client size of 1300 by 800.
        _appWindow.Resize(new Windows.Graphics.SizeInt32(1300, 800));
        _appWindow.Closing += MainWindow_Closing;

        _loc = App.GetService<LocalizationService>();
        _settings = App.GetService<SettingsService>();
        _db = App.GetService<DatabaseService>();

        // Subscribing here makes UpdateLocalizedStrings run again whenever the language changes.
        _loc.LanguageChanged += UpdateLocalizedStrings;

        Title = _loc["AppTitle"];

        Activated += OnWindowActivated;

        // Started without awaiting, so the remaining setup runs before the disk list is filled and
        // the list appears once the query completes.
        _ = LoadDisksAsync();
        UpdateLocalizedStrings();
        PopulateLanguageMenu();
        UpdateBreadcrumb();
    }

    /// <summary>
    /// Reloads every disk and reapplies the current filter, so a chosen media type survives a
    /// reload.
    /// </summary>
    private async System.Threading.Tasks.Task LoadDisksAsync()
    {
        _allDisks = await _db.GetAllDisksAsync();
        ApplyMediaTypeFilter();
    }

    private void ApplyMediaTypeFilter()
    {
        List<Disk> filteredDisks;

        // A filter string that is neither "All" nor a valid MediaType name falls back to showing
        // every disk.
        if (_currentMediaTypeFilter == "All")
        {
            filteredDisks = _allDisks;
        }
        else
        {
            if (Enum.TryParse<MediaType>(_currentMediaTypeFilter, out var mediaType))
            {
                filteredDisks = _allDisks.Where(d => d.MediaType == mediaType).ToList();
            }
            else
            {
                filteredDisks = _allDisks;
            }
        }
        DiskListView.ItemsSource = filteredDisks;

        // Emptiness is judged on the whole catalog, not on the filtered list, so a filter that
        // matches no disk still leaves the filter panel visible for choosing another one.
        bool isEmpty = _allDisks.Count == 0;

        EmptyDiskStatePanel.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
        MediaTypeFilterPanel.Visibility = isEmpty ? Visibility.Collapsed : Visibility.Visible;

        // The status bar receives the filtered list, so its figures follow the active filter.
        UpdateStatusBar(filteredDisks);
    }

    private void OnMediaTypeFilterClick(object sender, RoutedEventArgs e)
    {
        // Buttons without a string Tag are ignored; the Tag is the filter value passed to
        // ApplyMediaTypeFilter.
        if (sender is Button btn && btn.Tag is string filter)
        {
            _currentMediaTypeFilter = filter;
            ApplyMediaTypeFilter();
            UpdateMediaTypeFilterButtonStyles();
        }
    }

    private void UpdateMediaTypeFilterButtonStyles()
    {
        var allFilterButtons = new[] { FilterAll, FilterInternalHDD, FilterExternalHDD, FilterSSD, FilterUSBPendrive,
                                       FilterSDCard, FilterCDDisc, FilterDVDDisc, FilterBluRayDisc, FilterSmartphone,
                                       FilterNetworkDrive, FilterMemoryModule, FilterOther };

        foreach (var btn in allFilterButtons)
        {
            // A button counts as selected only when its Tag equals the current filter exactly; it
            // then gets a 2-pixel blue border and a light blue background, while all others become
            // borderless and transparent.
            bool isSelected = btn.Tag is string tag && tag == _currentMediaTypeFilter;
            btn.BorderThickness = new Thickness(isSelected ? 2 : 0);
            btn.BorderBrush = isSelected ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 120, 212)) : null;
            btn.Background = isSelected
                ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 232, 244, 253))
                : new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }
    }
    /// <summary>
    /// Showing the filter panel hides the file preview, so any playing audio is stopped as well.
    /// </summary>
    private void ShowMediaTypeFilterPanel()
    {
        MediaTypeFilterPanel.Visibility = Visibility.Visible;
        FilePreviewPanel.Visibility = Visibility.Collapsed;

        // Stop audio playback when switching panels
        StopAudio();
    }

    private void ShowFilePreviewPanel()
    {
        MediaTypeFilterPanel.Visibility = Visibility.Collapsed;
        FilePreviewPanel.Visibility = Visibility.Visible;
    }

    // Klik na naslov liste diskova prikazuje panel filtera po tipu medija.
    private void OnDiskHeaderClick(object sender, RoutedEventArgs e)
    {
        ShowMediaTypeFilterPanel();
    }

    private void OnViewDisksClick(object sender, RoutedEventArgs e)
    {
        // Already in disk mode, so nothing is restyled or reset.
        if (!_isTreeViewMode) return;
        
        _isTreeViewMode = false;
        UpdateLeftPanelViewMode();
        ShowMediaTypeFilterPanel();
    }

    // Postavlja levi blok u prikaz stabla direktorijuma (TreeView mod) putem aktiviranja dugmeta za filtriranje pogleda.
    private async void OnViewTreeClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Returns early so the tree is not rebuilt when tree mode is already active.
            if (_isTreeViewMode) return;
            
            // The flag is set first because UpdateLeftPanelViewMode reads it to decide which
            // button looks active.
            _isTreeViewMode = true;
            UpdateLeftPanelViewMode();

            // The tree is rebuilt on every switch into tree mode, so it always reflects the disk
            // selected at that moment.
            await LoadFolderTreeAsync();
        }
        catch (Exception ex)
        {
        }
    }

    // Ažurira izgled dugmadi levog panela (diskovi / stablo) i boju naslova liste prema aktivnom režimu.
    private void UpdateLeftPanelViewMode()
    {
        try
        {
            // In tree mode the tree button is drawn solid blue with white header text and icon,
            // and the disks button becomes transparent with a grey border; the else branch applies
            // the mirror image.
            if (_isTreeViewMode)
            {
                if (BtnViewDisks != null)
                {
                    BtnViewDisks.Background = new SolidColorBrush(Colors.Transparent);
                    BtnViewDisks.BorderThickness = new Thickness(1);
                    BtnViewDisks.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 192, 192, 192));
                    // The Resources entries override the brushes the button template uses for its
                    // normal, pointer-over and pressed states; setting Background alone would be
                    // replaced by the theme brushes on hover or press.
                    BtnViewDisks.Resources["ButtonBackground"] = new SolidColorBrush(Colors.Transparent);
                    BtnViewDisks.Resources["ButtonBackgroundPointerOver"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 232, 232, 232));
                    BtnViewDisks.Resources["ButtonBackgroundPressed"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 216, 216, 216));
                    BtnViewDisks.Resources["ButtonBorderBrush"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 192, 192, 192));
                    BtnViewDisks.Resources["ButtonBorderBrushPointerOver"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 160, 160, 160));
                    BtnViewDisks.Resources["ButtonBorderBrushPressed"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 144, 144, 144));
                }
                
                if (DiskListHeader != null)
                {
                    DiskListHeader.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 0, 0));
                }
                
                if (DisksIconGlyph != null)
                {
                    DisksIconGlyph.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 0, 0));
                }

                if (BtnViewTree != null)
                {
                    BtnViewTree.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 120, 212));
                    BtnViewTree.BorderThickness = new Thickness(0);
                    BtnViewTree.Resources["ButtonBackground"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 120, 212));
                    BtnViewTree.Resources["ButtonBackgroundPointerOver"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 16, 132, 216));
                    BtnViewTree.Resources["ButtonBackgroundPressed"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 108, 189));
                    BtnViewTree.Resources["ButtonBorderBrush"] = new SolidColorBrush(Colors.Transparent);
                    BtnViewTree.Resources["ButtonBorderBrushPointerOver"] = new SolidColorBrush(Colors.Transparent);
                    BtnViewTree.Resources["ButtonBorderBrushPressed"] = new SolidColorBrush(Colors.Transparent);
                }
                
                if (TreeViewHeader != null)
                {
                    TreeViewHeader.Foreground = new SolidColorBrush(Colors.White);
                }
                
                if (TreeIconGlyph != null)
                {
                    TreeIconGlyph.Foreground = new SolidColorBrush(Colors.White);
                }
                
                // Besides styling, the two modes swap which control is visible: the disk list or
                // the folder tree panel.
                if (DiskListView != null)
                {
                    DiskListView.Visibility = Visibility.Collapsed;
                }
                
                if (FolderTreePanel != null)
                {
                    FolderTreePanel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (BtnViewDisks != null)
                {
                    BtnViewDisks.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 120, 212));
                    BtnViewDisks.BorderThickness = new Thickness(0);
                    BtnViewDisks.Resources["ButtonBackground"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 120, 212));
                    BtnViewDisks.Resources["ButtonBackgroundPointerOver"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 16, 132, 216));
                    BtnViewDisks.Resources["ButtonBackgroundPressed"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 108, 189));
                    BtnViewDisks.Resources["ButtonBorderBrush"] = new SolidColorBrush(Colors.Transparent);
                    BtnViewDisks.Resources["ButtonBorderBrushPointerOver"] = new SolidColorBrush(Colors.Transparent);
                    BtnViewDisks.Resources["ButtonBorderBrushPressed"] = new SolidColorBrush(Colors.Transparent);
                }
                
                if (DiskListHeader != null)
                {
                    DiskListHeader.Foreground = new SolidColorBrush(Colors.White);
                }
                
                if (DisksIconGlyph != null)
                {
                    DisksIconGlyph.Foreground = new SolidColorBrush(Colors.White);
                }

                if (BtnViewTree != null)
                {
                    BtnViewTree.Background = new SolidColorBrush(Colors.Transparent);
                    BtnViewTree.BorderThickness = new Thickness(1);
                    BtnViewTree.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 192, 192, 192));
                    BtnViewTree.Resources["ButtonBackground"] = new SolidColorBrush(Colors.Transparent);
                    BtnViewTree.Resources["ButtonBackgroundPointerOver"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 232, 232, 232));
                    BtnViewTree.Resources["ButtonBackgroundPressed"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 216, 216, 216));
                    BtnViewTree.Resources["ButtonBorderBrush"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 192, 192, 192));
                    BtnViewTree.Resources["ButtonBorderBrushPointerOver"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 160, 160, 160));
                    BtnViewTree.Resources["ButtonBorderBrushPressed"] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 144, 144, 144));
                }
                
                if (TreeViewHeader != null)
                {
                    TreeViewHeader.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 0, 0));
                }
                
                if (TreeIconGlyph != null)
                {
                    TreeIconGlyph.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 0, 0));
                }
                
                if (DiskListView != null)
                {
                    DiskListView.Visibility = Visibility.Visible;
                }
                
                if (FolderTreePanel != null)
                {
                    FolderTreePanel.Visibility = Visibility.Collapsed;
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    // Asinhrono puni `FolderTreeView` korenskim čvorom izabranog diska; bez izabranog diska prikazuje TreeEmptyState.
    private async Task LoadFolderTreeAsync()
    {
        try
        {
            // The node map is cleared together with the root nodes so no entry is kept for a node
            // that no longer exists.
            _treeNodeEntries.Clear();
            
            if (FolderTreeView != null)
                FolderTreeView.RootNodes.Clear();
            
            // Without a selected disk there is nothing to root the tree at, so only the
            // empty-state panel is shown.
            if (_currentDisk == null)
            {
                if (TreeEmptyState != null)
                    TreeEmptyState.Visibility = Visibility.Visible;
                if (FolderTreeView != null)
                    FolderTreeView.Visibility = Visibility.Collapsed;
                return;
            }
            
            if (TreeEmptyState != null)
                TreeEmptyState.Visibility = Visibility.Collapsed;
            if (FolderTreeView != null)
                FolderTreeView.Visibility = Visibility.Visible;

            var disk = _currentDisk;
            // A null parent id asks for the disk's top-level folders.
            var subfolderCount = await _db.GetSubfolderCountAsync(disk.Id, null);

            // Id 0 marks this synthetic entry as the disk root; the expand and open handlers map
            // it back to a null parent id.
            var diskEntry = new FileEntry
            {
                Id = 0,
                DiskId = disk.Id,
                FileName = $"[{disk.Name}]",
                IsFolder = true,
                FileCount = subfolderCount,
                TotalSize = disk.TotalSize,
                DiskName = disk.Name
            };

            // For example, a disk named Backup with 3 top-level folders is shown as "[Backup]
            // (3)", and with none as "[Backup]".
            var diskDisplayText = subfolderCount > 0 ? $"[{disk.Name}] ({subfolderCount})" : $"[{disk.Name}]";
            var diskNodeData = new TreeNodeData
            {
                Entry = diskEntry,
                DisplayText = diskDisplayText,
                IconPath = disk.MediaTypeIconPath
            };

            var diskNode = new TreeViewNode
            {
                Content = diskNodeData,
                HasUnrealizedChildren = subfolderCount > 0,
                IsExpanded = true
            };

            _treeNodeEntries[diskNode] = diskEntry;
            FolderTreeView?.RootNodes.Add(diskNode);

            if (subfolderCount > 0)
            {
                // The root's children are loaded right away because the node starts expanded;
                // clearing the flag first keeps the Expanding handler from loading them a second
                // time.
                diskNode.HasUnrealizedChildren = false;
                var topFolders = await _db.GetFoldersAsync(disk.Id, null);
                foreach (var folder in topFolders)
                {
                    // Each child costs its own count query inside CreateTreeNodeAsync, so a disk
                    // with many top-level folders issues one query per folder.
                    var folderNode = await CreateTreeNodeAsync(folder);
                    diskNode.Children.Add(folderNode);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure while building the tree leaves the empty-state panel showing instead of
            // a partial tree.
            if (TreeEmptyState != null)
                TreeEmptyState.Visibility = Visibility.Visible;
            if (FolderTreeView != null)
                FolderTreeView.Visibility = Visibility.Collapsed;
        }
    }

    // Asinhrono kreira TreeViewNode za dati folder: tekst sa brojem podfoldera i oznaku da ih ima za učitavanje.
    private async Task<TreeViewNode> CreateTreeNodeAsync(FileEntry folder)
    {
        // The count decides both the label suffix and whether the node shows an expand arrow; for
        // example, a folder Photos with 12 subfolders becomes "Photos (12)" with children still to
        // load.
        var subfolderCount = await _db.GetSubfolderCountAsync(folder.DiskId, folder.Id);
        var displayText = subfolderCount > 0 ? $"{folder.FileName} ({subfolderCount})" : folder.FileName;
        
        var nodeData = new TreeNodeData
        {
            Entry = folder,
            DisplayText = displayText,
            IconPath = "ms-appx:///Assets/folder.png"
        };

        var node = new TreeViewNode
        {
            Content = nodeData,
            HasUnrealizedChildren = subfolderCount > 0
        };

        // Registering the node lets OnFolderTreeExpanding and the open handlers find its folder
        // later.
        _treeNodeEntries[node] = folder;
        return node;
    }

    private async void OnFolderTreeExpanding(TreeView sender, TreeViewExpandingEventArgs args)
    {
        try
        {
            // Only nodes whose children have not been fetched are loaded; already loaded nodes
            // just expand.
            if (args.Node.HasUnrealizedChildren)
            {
                // Cleared before the first await, so a second expand event during loading does not
                // fetch the same children again.
                args.Node.HasUnrealizedChildren = false;
                
                if (_treeNodeEntries.TryGetValue(args.Node, out var folder))
                {
                    // The disk root carries Id 0, which is turned into a null parent to request
                    // top-level folders.
                    var parentId = folder.Id == 0 ? (long?)null : folder.Id;
                    var subfolders = await _db.GetFoldersAsync(folder.DiskId, parentId);
                    foreach (var sub in subfolders)
                    {
                        var subNode = await CreateTreeNodeAsync(sub);
                        args.Node.Children.Add(subNode);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // On failure, children added so far are removed and the flag is restored, so the next
            // expand retries from scratch.
            args.Node.Children.Clear();
            args.Node.HasUnrealizedChildren = true;
            await ShowMessageAsync(_loc["Error"], ex.Message);
        }
    }

    // Dvostruki klik na čvor učitava fajlove njegovog foldera u desni panel (`LoadFilesAsync`).
    private async void OnFolderTreeDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        // The current location is saved so it can be restored if loading the chosen folder fails.
        var previousDisk = _currentDisk;
        var previousParentId = _currentParentId;
        try
        {
            var selectedNode = FolderTreeView.SelectedNode;
            if (selectedNode == null) return;

            if (!_treeNodeEntries.TryGetValue(selectedNode, out var entry)) return;

            // The disk is looked up in the loaded catalog by the entry's DiskId; if it is not
            // there, nothing changes.
            var disk = _allDisks.FirstOrDefault(d => d.Id == entry.DiskId);
            if (disk == null) return;

            _currentDisk = disk;

            // The root entry opens the disk's top level and resets the breadcrumb to an empty
            // path.
            if (entry.Id == 0)
            {
                // Disk root node (entry.Id == 0)
                _currentParentId = null;
                _breadcrumbPath.Clear();
                await LoadFilesAsync(disk.Id, null);
                UpdateBreadcrumb();
            }
            else
            {
                _currentParentId = entry.Id;
                await LoadFilesAsync(disk.Id, entry.Id);
                // For a folder, the breadcrumb is rebuilt from the entry's stored Path rather than
                // from the tree's node chain.
                UpdateBreadcrumbFromPath(entry.Path);
            }
        }
        catch (Exception ex)
        {
            _currentDisk = previousDisk;
            _currentParentId = previousParentId;
            await ShowMessageAsync(_loc["Error"], ex.Message);
        }
    }

    /// <summary>
    /// A single click behaves like a double-click: the node is selected first because the
    /// double-tap handler reads FolderTreeView.SelectedNode.
    /// </summary>
    private void OnFolderTreeItemInvoked(TreeView sender, TreeViewItemInvokedEventArgs args)
    {
        // Clicking a node opens the folder, like a double-click
        if (args.InvokedItem is TreeViewNode node)
        {
            FolderTreeView.SelectedNode = node;
            // The event args are passed as null because the double-tap handler never reads them;
            // being async void, the call is not awaited.
            OnFolderTreeDoubleTapped(sender, null!);
        }
    }
}
