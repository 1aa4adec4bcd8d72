/*
 * Drives the main window's disk list, folder tree, breadcrumb, status bar and localized control
 * text. Selecting a disk sets _currentDisk, resets _currentParentId and the breadcrumb, and hides
 * search results. It then loads the disk's root entries through LoadFilesAsync, which sorts them,
 * adds a synthetic parent row inside subfolders and refreshes the breadcrumb and view mode.
 * SyncTreeWithCurrentFolderAsync follows database parent links to expand and select the tree node
 * for a folder, loading child folders on demand. Language choice goes through the localization
 * object and is saved in settings, and UpdateLocalizedStrings reapplies every label, tooltip and
 * menu text.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DiskCatalog.Models;
using DiskCatalog.Services;
using DiskCatalog.ViewModels;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueueHandler = Microsoft.UI.Dispatching.DispatcherQueueHandler;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;
using Rect = Windows.Foundation.Rect;

namespace DiskCatalog.Views
{
    /// <summary>
    /// Main window with tree on left and file list on right
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        // ==================== TreeView Mode ====================

        /// <summary>
        /// Synchronize TreeView with the current folder in file list
        /// Expands tree and selects the matching node
        /// </summary>
        private async Task SyncTreeWithCurrentFolderAsync(long? folderId)
        {
            // Does nothing unless tree mode is on, the tree control exists and a disk is current,
            // so the tree selection stays as it was.
            if (!_isTreeViewMode || FolderTreeView == null || _currentDisk == null) return;

            // Failures in the database lookups or node creation are only written to debug output,
            // so a failed sync can leave the tree partly expanded without the caller seeing an
            // error.
            try
            {
                // Case: root of disk (no specific folder) - select disk node
                if (folderId == null)
                {
                    // A null folder id means the disk root, which is the first root node when one
                    // exists.
                    if (FolderTreeView.RootNodes.Count > 0)
                    {
                        FolderTreeView.SelectedNode = FolderTreeView.RootNodes[0];
                    }
                    return;
                }

                // Build path from root to current folder
                var pathToFolder = new List<long>();
                // Walks up the ParentId links, inserting each id at the front, so the list ends up
                // ordered from the top-level folder down. For example, folder 42 whose parent is
                // 7, whose parent is null, gives [7, 42]. This costs one query per ancestor, and a
                // missing record stops the walk with its id still in the list.
                long? id = folderId;

                // Get path by querying database
                while (id != null)
                {
                    pathToFolder.Insert(0, id.Value);
                    var folder = await _db.GetFileByIdAsync(id.Value);
                    id = folder?.ParentId;
                }

                // Start from root disk node
                if (FolderTreeView.RootNodes.Count == 0) return;

                // Only the first root node is used, and it is treated as the node for the current
                // disk.
                var diskNode = FolderTreeView.RootNodes[0];
                // Ensure at least the root disk node is expanded before navigating children
                diskNode.IsExpanded = true;

                // Lazy load disk node children if needed
                if (_treeNodeEntries.TryGetValue(diskNode, out var diskData) &&
                    diskNode.Children.Count == 0 && diskData.FileCount > 0)
                {
                    // Top-level folders load only when the disk node has no children yet and its
                    // entry reports files, so repeated syncs do not add duplicate children. A null
                    // parent id asks for folders directly under the disk.
                    var rootFolders = await _db.GetFoldersAsync(_currentDisk.Id, null);
                    foreach (var folder in rootFolders)
                    {
                        var folderNode = await CreateTreeNodeAsync(folder);
                        diskNode.Children.Add(folderNode);
                    }
                }

                var currentNode = diskNode;

                // Navigate through path expanding nodes
                foreach (var targetFolderId in pathToFolder)
                {
                    TreeViewNode? matchingChild = null;
                    // Children are matched by the folder Id stored in _treeNodeEntries with a
                    // linear scan. Nodes without an entry are skipped.
                    foreach (var child in currentNode.Children)
                    {
                        if (_treeNodeEntries.TryGetValue(child, out var childData) && childData.Id == targetFolderId)
                        {
                            matchingChild = child;
                            break;
                        }
                    }

                    // When a path step has no matching child, the walk stops and the deepest node
                    // reached so far is selected.
                    if (matchingChild == null) break;

                    // Expand node
                    matchingChild.IsExpanded = true;

                    // Lazy load children if needed
                    if (matchingChild.HasUnrealizedChildren && _treeNodeEntries.TryGetValue(matchingChild, out var nodeData))
                    {
                        // The flag is cleared before the awaited query, so later checks of
                        // HasUnrealizedChildren treat this node as already loaded and do not fetch
                        // its folders again.
                        matchingChild.HasUnrealizedChildren = false;
                        var childFolders = await _db.GetFoldersAsync(nodeData.DiskId, nodeData.Id);
                        foreach (var folder in childFolders)
                        {
                            var childNode = await CreateTreeNodeAsync(folder);
                            matchingChild.Children.Add(childNode);
                        }
                    }

                    // The matched node becomes the parent searched for the next id in the path.
                    currentNode = matchingChild;
                }

                // Select found node
                FolderTreeView.SelectedNode = currentNode;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error syncing tree: {ex.Message}");
            }
        }

        // ==================== Breadcrumb ====================

        private void UpdateBreadcrumbFromPath(string path)
        {
            // The breadcrumb is rebuilt from scratch on every call. Its root item falls back to
            // "Root" when no disk is current.
            _breadcrumbPath.Clear();

            // Add root (disk)
            _breadcrumbPath.Add(new BreadcrumbItem
            {
                FolderId = null,
                Name = _currentDisk?.Name ?? "Root",
                IsLast = false
            });

            // Parse path parts - for now just show disk name
            // Full path resolution requires additional DB queries
            if (!string.IsNullOrEmpty(path))
            {
                // Only the last path segment is added, tied to _currentParentId, so the breadcrumb
                // holds at most two items. "Photos/2020" adds "2020". A path ending in a separator
                // gives an empty name and only the root item remains.
                var folderName = Path.GetFileName(path);
                if (!string.IsNullOrEmpty(folderName))
                {
                    _breadcrumbPath.Add(new BreadcrumbItem
                    {
                        FolderId = _currentParentId,
                        Name = folderName,
                        IsLast = true
                    });
                }
            }

            // Last item is current folder
            if (_breadcrumbPath.Count > 0)
            {
                // Resets every item and marks only the final one, so the root alone becomes last
                // when no folder item was added.
                foreach (var item in _breadcrumbPath)
                    item.IsLast = false;
                _breadcrumbPath[_breadcrumbPath.Count - 1].IsLast = true;
            }

            // Pushes the rebuilt list to the visible breadcrumb.
            UpdateBreadcrumb();
        }

        // ==================== Status Bar ====================

        private void UpdateStatusBar(IEnumerable<Disk>? disks = null)
        {
            // With no argument, totals come from the disk list's current ItemsSource when it is an
            // IEnumerable<Disk>. Otherwise an empty array is used and every total is zero.
            disks ??= (DiskListView.ItemsSource as IEnumerable<Disk>) ?? Array.Empty<Disk>();
            // Materialized once so the count and the two sums do not enumerate the source three
            // times.
            var diskList = disks.ToList();
            var totalDisks = diskList.Count;
            var totalFiles = diskList.Sum(d => d.TotalFiles);
            var totalSize = diskList.Sum(d => d.TotalSize);
            var selectedDisk = DiskListView.SelectedItem as Disk;

            // N0 formats with the current culture's grouping, so 3 disks with 12345 files reads
            // like "3 … | 12,345 … | size" in an English culture.
            var statusText = $"{totalDisks} {_loc["Status_Disks"]} | {totalFiles:N0} {_loc["Status_Files"]} | {FormatSize(totalSize)}";
            // The selected disk's name and file count are appended only while a disk is selected.
            if (selectedDisk != null)
            {
                statusText += $" | {_loc["Status_Selected"]}: {selectedDisk.Name} ({selectedDisk.TotalFiles:N0} {_loc["Status_Files"]})";
            }
            StatusText.Text = statusText;
        }

        /// <summary>
        /// The count column becomes a duration column only for CD media whose volume label starts
        /// with "Audio CD", ignoring case. Any other disk, or no disk, shows the file count header.
        /// </summary>
        private void UpdateFileListHeaders()
        {
            // Change header text based on disk type
            if (_currentDisk != null && _currentDisk.MediaType == MediaType.CDDisc &&
                !string.IsNullOrEmpty(_currentDisk.VolumeLabel) && _currentDisk.VolumeLabel.StartsWith("Audio CD", StringComparison.OrdinalIgnoreCase))
            {
                SortByFileCountText.Text = _loc["Header_Duration"];
            }
            else
            {
                SortByFileCountText.Text = _loc["Header_FileCount"];
            }
        }

        /// <summary>
        /// Reassigns every visible string from the current language, including tooltips and context
        /// menus, then refreshes the dependent displays. It must run again after each language
        /// change for controls to show the new text.
        /// </summary>
        private void UpdateLocalizedStrings()
        {
            // Window title
            Title = _loc["AppTitle"];

            // Headers
            DiskListHeader.Text = _loc["Label_Disks"];
            TreeViewHeader.Text = _loc["Label_Tree"];
            TreeSelectDiskText.Text = _loc["Label_TreeSelectDisk"];
            SearchBox.PlaceholderText = _loc["Label_SearchPlaceholder"];

            // Buttons
            ToolbarDiskHeader.Text = _loc["Toolbar_Disk"];
            ToolbarToolsHeader.Text = _loc["Toolbar_Tools"];
            ToolbarViewHeader.Text = _loc["Toolbar_View"];
            ToolbarSettingsHeader.Text = _loc["Toolbar_Settings"];

            ToolTipService.SetToolTip(BtnAdd, _loc["Tooltip_AddDisk"]);
            ToolTipService.SetToolTip(BtnUpdate, _loc["Tooltip_UpdateDisk"]);
            ToolTipService.SetToolTip(BtnExport, _loc["Tooltip_Export"]);
            ToolTipService.SetToolTip(BtnStatistics, _loc["Tooltip_Statistics"]);
            ToolTipService.SetToolTip(BtnDelete, _loc["Tooltip_DeleteDisk"]);
            ToolTipService.SetToolTip(BtnAdvancedSearch, _loc["Tooltip_AdvancedSearch"]);
            ToolTipService.SetToolTip(BtnCompareDisks, _loc["Tooltip_CompareDisks"]);
            ToolTipService.SetToolTip(BtnFindDuplicates, _loc["Tooltip_FindDuplicates"]);
            ToolTipService.SetToolTip(BtnManageTags, _loc["Tooltip_ManageTags"]);
            ToolTipService.SetToolTip(BtnRefresh, _loc["Tooltip_Refresh"]);
            ToolTipService.SetToolTip(ViewModeList, _loc["Tooltip_ViewList"]);
            ToolTipService.SetToolTip(ViewModeThumbnails, _loc["Tooltip_ViewThumbnails"]);
            ToolTipService.SetToolTip(ViewModeAudio, _loc["Tooltip_ViewAudio"]);
            ToolTipService.SetToolTip(ViewModeVideo, _loc["Tooltip_ViewVideo"]);
            ToolTipService.SetToolTip(BtnSettings, _loc["Tooltip_Settings"]);
            ToolTipService.SetToolTip(BtnHelp, _loc["Tooltip_Help"]);
            ToolTipService.SetToolTip(EmptyStateAddButton, _loc["Tooltip_ClickToAddDisk"]);
            ToolTipService.SetToolTip(BtnCloseSearchResults, _loc["Tooltip_CloseResults"]);
            ToolTipService.SetToolTip(BtnCancelScan, _loc["Tooltip_CancelScan"]);
            BtnMore.Content = _loc["Menu_More"];
            MenuScanHistory.Text = _loc["Menu_ScanHistory"];
            MenuColorSettings.Text = _loc["Menu_ColorSettings"];
            MenuAbout.Text = _loc["Menu_About"];
            MenuExit.Text = _loc["Menu_Exit"];

            // Media type filter panel
            FilterByMediaTypeText.Text = _loc["Label_FilterByMediaType"];
            FilterAllText.Text = _loc["MediaType_All"];
            FilterInternalHDDText.Text = _loc["MediaType_HDD_Internal"];
            FilterExternalHDDText.Text = _loc["MediaType_HDD_External"];
            FilterSSDText.Text = _loc["MediaType_SSD"];
            FilterPendriveText.Text = _loc["MediaType_Pendrive"];
            FilterSDText.Text = _loc["MediaType_SD"];
            FilterCDText.Text = _loc["MediaType_CD"];
            FilterDVDText.Text = _loc["MediaType_DVD"];
            FilterBluRayText.Text = _loc["MediaType_BluRay"];
            FilterSmartphoneText.Text = _loc["MediaType_Smartphone"];
            FilterNetworkText.Text = _loc["MediaType_Network"];
            FilterMemoryText.Text = _loc["MediaType_MemoryModule"];
            FilterOtherText.Text = _loc["MediaType_Other"];

            // Sorting headers
            SortByNameText.Text = _loc["Label_Name"];
            SortByTypeText.Text = _loc["Label_Type"];
            // The value set here is replaced by UpdateFileListHeaders further down, which picks
            // between duration and file count.
            SortByFileCountText.Text = _loc["Label_FilesCount"];
            SortBySizeText.Text = _loc["Label_Size"];
            SortByDateText.Text = _loc["Label_Date"];

            // Empty states
            EmptyDiskText.Text = _loc["Msg_NoDisks"];
            SelectDiskText.Text = _loc["Label_SelectDisk"];

            // Scan overlay
            CancelScanText.Text = _loc["Btn_Cancel"];

            // Search results sorting headers
            SearchSortNameText.Text = _loc["Label_Name"];
            SearchSortDiskText.Text = _loc["Label_Disk"];
            SearchSortSizeText.Text = _loc["Label_Size"];
            SearchSortTypeText.Text = _loc["Label_Type"];
            SearchSortDateText.Text = _loc["Label_Date"];

            // Update language button
            BtnLanguage.Content = _loc.CurrentLanguage.ToUpper();

            // Update language menu
            PopulateLanguageMenu();

            // Thumbnail context menu
            CtxAddTag.Text = _loc["Context_AddTag"];
            CtxAddNote.Text = _loc["Context_AddNote"];
            CtxExportFolder.Text = _loc["Context_ExportFolder"];
            CtxCopyPath.Text = _loc["Context_CopyPath"];

            // Thumbnail view context menu (separate)
            ThumbnailCtxGoToFile.Text = _loc["Context_GoToFile"];
            ThumbnailCtxCopyPath.Text = _loc["Context_CopyPath"];

            // Audio view context menu
            AudioCtxGoToFile.Text = _loc["Context_GoToFile"];
            AudioCtxCopyPath.Text = _loc["Context_CopyPath"];

            // Video view context menu
            VideoCtxGoToFile.Text = _loc["Context_GoToFile"];
            VideoCtxCopyPath.Text = _loc["Context_CopyPath"];

            // Search results context menu
            SearchCtxGoToFile.Text = _loc["Context_GoToFileOnDisk"];
            SearchCtxCopyPath.Text = _loc["Context_CopyPath"];

            // Update status bar
            UpdateStatusBar();

            // Update breadcrumb if there are items
            UpdateBreadcrumb();
            // Must stay after the sort header assignments, or the audio CD duration header would
            // be overwritten by the generic file count label.
            UpdateFileListHeaders();
            SearchResultsHeader.Text = _loc["Search_Results"];
        }

        /// <summary>
        /// Clears and rebuilds the flyout, making one item per available language. Each item's Tag
        /// holds the language code that the click handler reads.
        /// </summary>
        private void PopulateLanguageMenu()
        {
            LanguageFlyout.Items.Clear();

            foreach (var lang in _loc.GetAvailableLanguages())
            {
                var item = new MenuFlyoutItem
                {
                    Text = _loc.GetLanguageDisplayName(lang),
                    Tag = lang
                };

                // Mark current language with checkmark
                if (lang == _loc.CurrentLanguage)
                {
                    item.Icon = new FontIcon { Glyph = "\uE73E" }; // Checkmark
                }

                // Handlers are attached only to the new items, and the old items are dropped by
                // the Clear above.
                item.Click += OnLanguageMenuItemClick;
                LanguageFlyout.Items.Add(item);
            }
        }

        /// <summary>
        /// Ignores clicks on the language already active. Otherwise it switches the localization
        /// language, saves it in settings and rebuilds the menu so the checkmark moves.
        /// </summary>
        private void OnLanguageMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem item && item.Tag is string langCode)
            {
                if (_loc.CurrentLanguage != langCode)
                {
                    _loc.CurrentLanguage = langCode;
                    _settings.UpdateSettings(s => s.Language = langCode);

                    // Update language menu to show checkmark on new selection
                    PopulateLanguageMenu();
                }
            }
        }

        /// <summary>
        /// Selecting the right-tapped disk first makes handlers that read
        /// DiskListView.SelectedItem, such as OnRemoveDiskClick, act on the disk under the pointer.
        /// </summary>
        private void OnDiskItemRightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is Disk disk)
            {
                DiskListView.SelectedItem = disk; // Select disk before showing flyout
            }
        }

        /// <summary>
        /// The disk comes from the menu item's Tag. A missing or non-disk Tag does nothing.
        /// </summary>
        private async void OnRenameDiskClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem item && item.Tag is Disk disk)
            {
                await RenameDiskAsync(disk);
            }
        }

        /// <summary>
        /// The disk is taken from the menu item's Tag, the same way as in rename.
        /// </summary>
        private async void OnEditDiskClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem item && item.Tag is Disk disk)
            {
                await EditDiskAsync(disk);
            }
        }

        // ==================== Async Scanning ====================

        private void OnCancelScanClick(object sender, RoutedEventArgs e)
        {
            // A click with no active scanner is ignored. The button is disabled and a cancelling
            // message shown so cancel cannot be requested twice while the scanner stops. Nothing
            // here re-enables the button.
            if (_currentScanner != null)
            {
                BtnCancelScan.IsEnabled = false;
                ScanProgressText.Text = _loc["Msg_Cancelling"];
                _currentScanner.Cancel();
            }
        }

        private async void OnRemoveDiskClick(object sender, RoutedEventArgs e)
        {
            // Remove the disk catalog entirely
            if (DiskListView.SelectedItem is Disk disk)
            {
                // The disk name is put in by replacing the literal "{0}" in the localized text,
                // not through string.Format.
                var dialog = new ContentDialog
                {
                    Title = _loc["Dialog_RemoveDisk"],
                    Content = $"{_loc["Dialog_RemoveDiskConfirm"].Replace("{0}", disk.Name)}\n\n{_loc["Msg_ActionCannotBeUndone"]}",
                    PrimaryButtonText = _loc["Btn_Remove"],
                    CloseButtonText = _loc["Btn_Cancel"],
                    XamlRoot = Content.XamlRoot
                };

                // Only the primary button deletes. Closing the dialog or choosing cancel leaves
                // the catalog unchanged.
                var result = await dialog.ShowAsync();
                if (result == ContentDialogResult.Primary)
                {
                    // Delete from database
                    await _db.DeleteDiskAsync(disk.Id);
                    
                    // Reload disk list
                    await LoadDisksAsync();
                }
            }
        }

        /// <summary>
        /// Any change of disk selection hides and clears search results and repaints item
        /// backgrounds before the file list is reloaded.
        /// </summary>
        private async void OnDiskSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDiskItemBackgrounds();
            ShowMediaTypeFilterPanel();
            // Hide search results when a different disk is selected
            SearchResultsPanel.Visibility = Visibility.Collapsed;
            _searchResults.Clear();

            if (DiskListView.SelectedItem is Disk disk)
            {
                _currentDisk = disk;
                // Set breadcrumb to disk level (show root content, not first subfolder)
                _currentParentId = null;
                _breadcrumbPath.Clear();
                EmptyFileState.Visibility = Visibility.Collapsed;
                UpdateFileListHeaders();
                await LoadFilesAsync(disk.Id, null);
            }
            else
            {
                // With nothing selected, the empty-state panel shows, the file list is cleared and
                // _currentDisk becomes null so the tree sync and headers fall back.
                EmptyFileState.Visibility = Visibility.Visible;
                FileListView.ItemsSource = null;
                _currentDisk = null;
                UpdateBreadcrumb();
                UpdateFileListHeaders();
            }

            // Runs on both branches, so the selected-disk suffix appears or disappears with the
            // selection.
            UpdateStatusBar();
        }

        private void OnDiskListContainerContentChanging(Microsoft.UI.Xaml.Controls.ListViewBase sender,
            Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            // Update selection backgrounds when container content changes (recycling)
            if (args.ItemContainer != null && !args.InRecycleQueue)
            {
                // Defers the repaint through the dispatcher queue so it runs after the container
                // is prepared. Every realized container queues a full pass over all items.
                DispatcherQueue.TryEnqueue(() =>
                {
                    UpdateDiskItemBackgrounds();
                });
            }
        }

        /// <summary>
        /// Colors each realized disk item by whether its index equals SelectedIndex.
        /// ContainerFromIndex gives null for virtualized items, which are skipped until their
        /// container appears.
        /// </summary>
        private void UpdateDiskItemBackgrounds()
        {
            var itemCount = DiskListView.Items.Count;
            for (int i = 0; i < itemCount; i++)
            {
                var container = DiskListView.ContainerFromIndex(i) as ListViewItem;
                if (container != null)
                {
                    var border = FindChildByName<Border>(container, "DiskItemBorder");
                    if (border != null)
                    {
                        var isSelected = DiskListView.SelectedIndex == i;
                        border.Background = new SolidColorBrush(isSelected
                            ? Windows.UI.Color.FromArgb(255, 220, 235, 252)  // #DCEBFC
                            : Windows.UI.Color.FromArgb(255, 245, 245, 245)); // #F5F5F5
                        border.BorderBrush = new SolidColorBrush(isSelected
                            ? Windows.UI.Color.FromArgb(255, 0, 120, 212) // #0078D4
                            : Windows.UI.Color.FromArgb(255, 224, 224, 224)); // #E0E0E0
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first recursive search of the visual tree that returns the first element of type T
        /// with the given Name, or null if none matches.
        /// </summary>
        private static T? FindChildByName<T>(Microsoft.UI.Xaml.DependencyObject parent, string name) where T : Microsoft.UI.Xaml.FrameworkElement
        {
            var childCount = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T found && found.Name == name)
                    return found;

                var result = FindChildByName<T>(child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        // ==================== Data Loading ====================

        private async Task LoadFilesAsync(long diskId, long? parentId)
        {
            // _currentParentId is updated only after the query completes.
            var files = await _db.GetFilesAsync(diskId, parentId);
            _currentParentId = parentId;

            // Apply current sorting
            var sortedFiles = SortFileList(files);

            // Add parent folder entry when navigating into a subfolder
            if (parentId != null)
            {
                // Get grandparent folder ID from breadcrumb
                long? grandparentId = null;
                // The grandparent comes from the second-to-last breadcrumb item, for example the
                // root's null FolderId when the breadcrumb is [root, folder]. With fewer than two
                // items it stays null.
                if (_breadcrumbPath.Count >= 2)
                {
                    grandparentId = _breadcrumbPath[_breadcrumbPath.Count - 2].FolderId;
                }
                // Id -1 marks a synthetic "go up" row whose ParentId carries the folder to return
                // to.
                var parentEntry = new FileEntry
                {
                    Id = -1,
                    DiskId = diskId,
                    ParentId = grandparentId,
                    FileName = "[. . .]",
                    IsFolder = true,
                    RowIndex = 0
                };
                // Existing rows shift down by one so the synthetic row alone holds RowIndex 0.
                foreach (var f in sortedFiles) f.RowIndex++;
                sortedFiles.Insert(0, parentEntry);
            }

            // Clear selection before setting new items (prevents stale references
            // from the previous virtualized container causing blank context menus)
            _selectedRowGrid = null;
            // Selection state is cleared before the list is replaced, as the comment above
            // explains.
            _selectedFile = null;
            FileListView.ItemsSource = sortedFiles;
            // The breadcrumb and view-mode panels refresh after the new items are set.
            UpdateBreadcrumb();
            UpdateViewModeVisibility();
        }
    }
}
