using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DiskCatalog.Models;
using DiskCatalog.Services;
using DiskCatalog.ViewModels;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueueHandler = Microsoft.UI.Dispatching.DispatcherQueueHandler;
using DispatcherTimer = Microsoft.UI.Dispatching.DispatcherQueueTimer;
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
            if (!_isTreeViewMode || FolderTreeView == null || _currentDisk == null) return;

            try
            {
                // Case: root of disk (no specific folder) - select disk node
                if (folderId == null)
                {
                    if (FolderTreeView.RootNodes.Count > 0)
                    {
                        FolderTreeView.SelectedNode = FolderTreeView.RootNodes[0];
                    }
                    return;
                }

                // Build path from root to current folder
                var pathToFolder = new List<long>();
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

                var diskNode = FolderTreeView.RootNodes[0];
                // Ensure at least the root disk node is expanded before navigating children
                diskNode.IsExpanded = true;

                // Lazy load disk node children if needed
                if (_treeNodeData.TryGetValue(diskNode, out var diskData) &&
                    diskNode.Children.Count == 0 && diskData.FileCount > 0)
                {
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
                    foreach (var child in currentNode.Children)
                    {
                        if (_treeNodeData.TryGetValue(child, out var childData) && childData.Id == targetFolderId)
                        {
                            matchingChild = child;
                            break;
                        }
                    }

                    if (matchingChild == null) break;

                    // Expand node
                    matchingChild.IsExpanded = true;

                    // Lazy load children if needed
                    if (matchingChild.HasUnrealizedChildren && _treeNodeData.TryGetValue(matchingChild, out var nodeData))
                    {
                        matchingChild.HasUnrealizedChildren = false;
                        var childFolders = await _db.GetFoldersAsync(nodeData.DiskId, nodeData.Id);
                        foreach (var folder in childFolders)
                        {
                            var childNode = await CreateTreeNodeAsync(folder);
                            matchingChild.Children.Add(childNode);
                        }
                    }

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
            var parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (!string.IsNullOrEmpty(path))
            {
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
                foreach (var item in _breadcrumbPath)
                    item.IsLast = false;
                _breadcrumbPath[_breadcrumbPath.Count - 1].IsLast = true;
            }

            UpdateBreadcrumb();
        }

        // ==================== Status Bar ====================

        private void UpdateStatusBar(IEnumerable<Disk>? disks = null)
        {
            disks ??= (DiskListView.ItemsSource as IEnumerable<Disk>) ?? Array.Empty<Disk>();
            var diskList = disks.ToList();
            var totalDisks = diskList.Count;
            var totalFiles = diskList.Sum(d => d.TotalFiles);
            var totalSize = diskList.Sum(d => d.TotalSize);
            var selectedDisk = DiskListView.SelectedItem as Disk;

            var statusText = $"{totalDisks} {_loc["Status_Disks"]} | {totalFiles:N0} {_loc["Status_Files"]} | {FormatSize(totalSize)}";
            if (selectedDisk != null)
            {
                statusText += $" | {_loc["Status_Selected"]}: {selectedDisk.Name} ({selectedDisk.TotalFiles:N0} {_loc["Status_Files"]})";
            }
            StatusText.Text = statusText;
        }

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
        }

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

                item.Click += OnLanguageMenuItemClick;
                LanguageFlyout.Items.Add(item);
            }
        }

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

        private async void OnAddDiskClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new AddDiskDialog { XamlRoot = Content.XamlRoot };

                var result = await dialog.ShowAsync();
                System.Diagnostics.Debug.WriteLine($"ContentDialog result: {result}");

                // Dialog.Hide() is always called via IsOpen=false, so result could be Cancel too
                // We need to check afterwards
                if (result == ContentDialogResult.Primary)
                {
                    var path = dialog.SelectedFolderPath;

                    System.Diagnostics.Debug.WriteLine($"SelectedFolderPath: '{path}'");

                    if (!string.IsNullOrEmpty(path))
                    {
                        System.Diagnostics.Debug.WriteLine($"Starting scan for: {path}");
                        await ScanDiskAsync(path, dialog.DiskName, dialog.DiskCategory, dialog.DiskNotes, dialog.DiskColor,
                            dialog.GenerateThumbnails, dialog.GenerateAudioPreviews, dialog.GenerateVideoThumbnails, dialog.MediaType, dialog.ThumbnailQuality);
                    }
                    else
                    {
                        ShowInfo("No folder selected!");
                    }
                }
            }
            catch (Exception ex)
            {
                _ = _logger.LogAppErrorAsync($"{LogCategory.AddDisk} - Error in OnAddDiskClick: {ex.Message}", ex.StackTrace);
                System.Diagnostics.Debug.WriteLine($"Error in OnAddDiskClick: {ex.Message}");
                System.Diagnostics.Debug.WriteLine($"Stack: {ex.StackTrace}");
                ShowInfo($"Error: {ex.Message}");
            }
        }

        private void OnDiskItemRightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is Disk disk)
            {
                DiskListView.SelectedItem = disk; // Select disk before showing flyout
            }
        }

        private async void OnRenameDiskClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem item && item.Tag is Disk disk)
            {
                await ShowRenameDiskDialogAsync(disk);
            }
        }

        /// <summary>
        /// Show rename disk dialog for a specific disk
        /// </summary>
        private async Task ShowRenameDiskDialogAsync(Disk disk)
        {
            var dialog = new RenameDiskDialog(disk) { XamlRoot = Content.XamlRoot };

            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                var newName = dialog.NewName;
                if (!string.IsNullOrEmpty(newName) && newName != disk.Name)
                {
                    await _db.RenameDiskAsync(disk.Id, newName);
                    await LoadDisksAsync();
                    NoteActionComplete($"Rename Disk {disk.Name}", $"Renamed to {newName}");

                    // Update current disk if renamed
                    if (_currentDisk?.Id == disk.Id)
                    {
                        _currentDisk.Name = newName;
                    }

                    // Update file list if showing this disk
                    if (FileListView.ItemsSource is ObservableCollection<FileEntry> items)
                    {
                        var fileEntry = items.FirstOrDefault(f => f.Id == disk.Id);
                        if (fileEntry != null)
                        {
                            fileEntry.FileName = newName;
                        }
                    }
                }
            }
        }

        private async void OnEditDiskClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem item && item.Tag is Disk disk)
            {
                await ShowEditDiskDialogAsync(disk);
            }
        }

        /// <summary>
        /// Show edit disk dialog for a specific disk
        /// </summary>
        private async Task ShowEditDiskDialogAsync(Disk disk)
        {
            var dialog = new EditDiskDialog(disk) { XamlRoot = Content.XamlRoot };

            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                disk.Category = dialog.DiskCategory;
                disk.MediaType = dialog.DiskMediaType;
                disk.Color = dialog.DiskColor;
                disk.Notes = dialog.DiskNotes;
                await _db.SaveDiskAsync(disk);
                await LoadDisksAsync();
                NoteActionComplete($"Edit Disk {disk.Name}", $"Updated to type {dialog.DiskMediaType}, color {dialog.DiskColor}");
            }
        }

        private async void OnDeleteDiskClick(object sender, RoutedEventArgs e)
        {
            if (DiskListView.SelectedItem is Disk disk)
            {
                var dialog = new ContentDialog
                {
                    Title = _loc["Dialog_DeleteDisk"],
                    Content = $"{_loc["Dialog_DeleteDiskConfirm"].Replace("{0}", disk.Name)}\n\n{_loc["Msg_ActionCannotBeUndone"]}",
                    PrimaryButtonText = _loc["Btn_Delete"],
                    CloseButtonText = _loc["Btn_Cancel"],
                    XamlRoot = Content.XamlRoot
                };

                var result = await dialog.ShowAsync();
                if (result == ContentDialogResult.Primary)
                {
                    await _db.DeleteDiskAsync(disk.Id);
                    await LoadDisksAsync();
                    _currentDisk = null;
                    ((UIElement)EmptyFileState).Visibility = Visibility.Visible;
                    ((ItemsControl)FileListView).ItemsSource = null;
                    
                    // Clean up disk-specific thumbnail cache directory
                    _thumbnails.CleanupDiskCache(disk.Id);
                    
                    NoteActionComplete($"Delete Disk {disk.Name}");
                }
            }
        }

        // ==================== Async Scanning ====================

        private async Task ScanDiskAsync(string path, string name, string category, string notes, string color,
            bool generateThumbnails = false, bool generateAudioPreviews = false, bool generateVideoThumbnails = false,
            MediaType mediaType = MediaType.ExternalHDD, ThumbnailQuality thumbnailQuality = ThumbnailQuality.Low)
        {
            // Check if it's an audio CD
            if (_scanner.IsAudioCd(path))
            {
                await ScanAudioCdAsync(path, name, category, notes, color, generateAudioPreviews);
                return;
            }

            // Show scan progress
            ((FrameworkElement)ScanOverlay).Visibility = Visibility.Visible;
            Interlocked.Exchange(ref _mainScanFileCount, 0L);
            _mainScanStopwatch.Restart();
            ((ProgressBar)ScanProgressBar).IsIndeterminate = true;
            // Pre-fill phase label so it's visible even before the first progress callback
            ScanPhaseText.Text = _loc["Scan_Counting"];
            ScanProgressText.Text = _loc["Scan_CountingFiles"];
            ScanSpeedText.Text = "";
            ScanCurrentItemText.Text = path;

            // Fire background count (up to 2s; progress bar stays indeterminate).
            // Inject result into ScanStatisticsService so the width formula uses the correct
            // maxFileCount. For 2M+ files count returns 0 - formula falls back to queryMaxCount
            // and keeps evolving as an overestimate, which is harmless.
            var scanCts = new CancellationTokenSource();
            _ = Task.Run(() =>
            {
                long c = _scanner.CountFiles(path, scanCts.Token);
                if (c > 0) _scanStats.InjectValidatedMax(c);
            });

            // Progress handler - ProgressBar/speed on UI thread; status text via rate-limited UpdateScanText.
            // MainScanMaxFileCount kept in sync so the legacy delete-file widening path still works.
            var totalFilesExpected = 0L;
            var progress = new Progress<ScanProgress>(p =>
            {
                MainScanMaxFileCount = _scanStats.MaxFileCount;
                totalFilesExpected = (long)p.TotalFiles;
                Interlocked.Exchange(ref _mainScanFileCount, (long)p.FilesScanned);
                string? phase = null;
                if (p.TotalFiles <= 0)
                {
                    phase = _loc["Scan_Counting"];
                    ((ProgressBar)ScanProgressBar).IsIndeterminate = true;
                    ScanProgressText.Text = _loc["Scan_CountingFiles"];
                    ScanSpeedText.Text = "";
                }
                else
                {
                    ((ProgressBar)ScanProgressBar).IsIndeterminate = false;
                    ScanProgressBar.Minimum = 0;
                    ScanProgressBar.Maximum = p.TotalFiles;
                    ScanProgressBar.Value = p.FilesScanned;
                    ScanProgressText.Text = $"{p.FilesScanned:N0} / {p.TotalFiles:N0}";
                    if (_mainScanStopwatch.Elapsed.TotalSeconds > 0.5)
                    {
                        var fps = p.FilesScanned / _mainScanStopwatch.Elapsed.TotalSeconds;
                        var remaining = p.TotalFiles - p.FilesScanned;
                        var eta = fps > 0 ? TimeSpan.FromSeconds(remaining / fps) : TimeSpan.Zero;
                        ScanSpeedText.Text = $"{fps:F0} /s | ETA: {eta.Minutes}m {eta.Seconds}s";
                    }
                }
                UpdateScanText(p.CurrentFile, phase);
            });
            
            try
            {
                // Thumbnail pre-pass
                if (generateThumbnails && _currentDisk != null)
                {
                    ScanPhaseText.Text = _loc["Scan_GeneratingThumbnails"];
                    ScanCurrentItemText.Text = string.Format(_loc["Scan_PreparingThumbnails"]);

                    var preScanProgress = new Progress<string>(file =>
                    {
                        UpdateScanText(file, _loc["Scan_GeneratingThumbnails"]);
                    });

                    await _scanner.PreGenerateThumbnailsAsync(
                        path,
                        _currentDisk.Id,
                        thumbnailQuality,
                        null,
                        0,
                        preScanProgress,
                        _scanCts.Token);
                }

                // Perform full scan in background thread
                var stats = await Task.Run(async () => await _scanner.ScanDirectoryFullAsync(
                    path, 
                    _currentDisk?.Id ?? 0, 
                    null,
                    generateThumbnails,
                    generateAudioPreviews,
                    generateVideoThumbnails,
                    thumbnailQuality,
                    progress,
                    _scanCts.Token,
                    flushThreshold: 0));

                // Save disk
                var disk = new Disk
                {
                    Name = name,
                    Path = path,
                    Category = category,
                    MediaType = mediaType,
                    TotalFiles = stats.FileCount,
                    TotalSize = stats.TotalSize,
                    FreeSpace = FreeSpaceHelper.GetFreeSpace(path),
                    DateAdded = DateTime.Now,
                    Color = color,
                    Notes = notes
                };
                
                await _scanner.SaveDiskAscAsync(disk);
                await LoadDisksAsync();
                UpdateStatusBar();
                NoteActionComplete($"Scan Disk {disk.Name}", $"{stats.FileCount} files found ({FormatSize(stats.TotalSize)})");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error scanning disk: {ex.Message}");
                await _logger.LogAppErrorAsync($"{LogCategory.Scan} - Error scanning disk", ex.Message);
                ApplyVolumeHealthStateAfterScanFailure(ex);
            }
            finally
            {
                scanCts.Cancel();
                scanCts.Dispose();
                ((FrameworkElement)ScanOverlay).Visibility = Visibility.Collapsed;
                ScanPhaseText.Text = _loc["Scan_Working"];
            }
        }

        private async Task ScanAudioCdAsync(string path, string name, string category, string notes, string color, bool generateAudioPreviews = false)
        {
            var driveLetter = Path.GetPathRoot(path)?.TrimEnd('\\', '/') ?? "";
            var isAudioCD = _db.IsDirectoryAudioCD(path);
            
            if (isAudioCD)
            {
                // Get volume info for notes
                var cdVolInfo = VolumeHelper.GetVolumeInfo(path);
                // Get track count from seek tables to prevent pre-gap track duplication
                var seekTableIndices = _db.ReadAllSeekTablesForDrive(driveLetter);
                var expectedTrackCount = seekTableIndices.Count > 0 
                    ? seekTableIndices.Values.SelectMany(list => list).Max(t => t.TocTrackNumber)
                    : 0;
                
                var disk = new Disk
                {
                    Name = name,
                    Path = path,
                    Category = category,
                    MediaType = MediaType.CDDisc,
                    VolumeLabel = cdVolInfo.AudioLabel ?? "Audio CD",
                    TotalFiles = 0, // Will be updated after scan
                    TotalSize = 0, // Will be updated after scan
                    DateAdded = DateTime.Now,
                    Color = color,
                    Notes = notes,
                    VolumeSerialNumber = cdVolInfo.SerialHex,
                    Cluster = cdVolInfo.ClusterSizeBytes
                };

                await _scanner.SaveDiskAscAsync(disk);
                
                // Save seek tables if available
                if (seekTableIndices.Count > 0)
                {
                    var binding = _db.GetAudioCdBinding(path);
                    var archiveId = binding?.ArchiveId;
                    _db.SaveAudioCdSeekTables(driveLetter.TrimEnd('\\'), seekTableIndices, expectedTrackCount, archiveId);
                }
                
                // Update notes with unique track count
                var trackCountStr = expectedTrackCount > 0 ? $"{expectedTrackCount} tracks" : "unknown";
                disk.Notes = $"{notes}{(string.IsNullOrEmpty(notes) ? "" : "\n")}Audio CD - {trackCountStr}";
                await _db.SaveDiskAsync(disk);

                // Count tracks after save (UpdateCdDiskInfoAsync needs the disk to exist)
                await _db.UpdateCdDiskInfoAsync(path);
                await LoadDisksAsync();
                return;
            }

            ((FrameworkElement)ScanOverlay).Visibility = Visibility.Visible;
            ((ProgressBar)ScanProgressBar).IsIndeterminate = true;
            ScanProgressText.Text = _loc["Msg_ReadingTOC"];

            try
            {
                // Perform full scan in background thread (handles Audio CD TOC + files)
                var stats = await Task.Run(async () => await _scanner.ScanDirectoryFullAsync(
                    path, 
                    0, // disk ID will be set after save
                    null,
                    false,
                    generateAudioPreviews,
                    false,
                    ThumbnailQuality.Low,
                    null,
                    _scanCts.Token));
                
                var cdVolInfo = VolumeHelper.GetVolumeInfo(path);
                var disk = new Disk
                {
                    Name = name,
                    Path = path,
                    Category = category,
                    MediaType = MediaType.CDDisc,
                    VolumeLabel = cdVolInfo.AudioLabel ?? "Audio CD",
                    TotalFiles = stats.AudioTrackCount > 0 ? stats.AudioTrackCount : stats.FileCount,
                    TotalSize = stats.TotalSize,
                    DateAdded = DateTime.Now,
                    Color = color,
                    Notes = notes,
                    VolumeSerialNumber = cdVolInfo.SerialHex,
                    Cluster = cdVolInfo.ClusterSizeBytes
                };
                
                // Update notes with track duration info
                disk.Notes = $"{notes}{(string.IsNullOrEmpty(notes) ? "" : "\n")}Audio CD - {stats.AudioTrackCount} tracks, {FormatSize(stats.TotalSize)}";

                await _scanner.SaveDiskAscAsync(disk);
                await LoadDisksAsync();
                UpdateStatusBar();
                NoteActionComplete($"Scan Audio CD {disk.Name}", $"{stats.AudioTrackCount} tracks, {FormatSize(stats.TotalSize)}");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error scanning CD: {ex.Message}");
                ApplyVolumeHealthStateAfterScanFailure(ex);
            }
            finally
            {
                ((FrameworkElement)ScanOverlay).Visibility = Visibility.Collapsed;
            }
        }

        private void OnCancelScanClick(object sender, RoutedEventArgs e)
        {
            if (_currentScanner != null)
            {
                ((Control)BtnCancelScan).IsEnabled = false;
                ScanProgressText.Text = _loc["Msg_Cancelling"];
                _currentScanner.Cancel();
            }
        }

        private async void OnUpdateDiskClick(object sender, RoutedEventArgs e)
        {
            if (DiskListView.SelectedItem is Disk disk)
            {
                try
                {
                    var driveLetter = System.IO.Path.GetPathRoot(disk.Path)?.TrimEnd('\\') ?? "";
                    var validationResult = _scanner.ValidateVolume(driveLetter);
                    if (!validationResult.Success)
                    {
                        var title = string.IsNullOrWhiteSpace(validationResult.Message)
                            ? "Drive not accessible"
                            : validationResult.Message;
                        var detail = !string.IsNullOrWhiteSpace(validationResult.Detail)
                            ? validationResult.Detail
                            : validationResult.Message;
                        ApplyVolumeHealthState(disk, "ACCESSOWALNY", title);
                        await ShowProfessionalErrorDialogAsync(title, detail ?? "Drive not accessible", "default.ico");
                        NoteActionComplete($"Update Disk {disk.Name}", "Skipped (drive not accessible)");
                        return;
                    }

                    ApplyVolumeHealthState(disk, "SPRAWDZONY POPRAWNIE", "");

                    ((FrameworkElement)ScanOverlay).Visibility = Visibility.Visible;
                    Interlocked.Exchange(ref _mainScanFileCount, 0L);
                    _mainScanStopwatch.Restart();
                    ((ProgressBar)ScanProgressBar).IsIndeterminate = true;
                    // Pre-fill phase label so it's visible even before the first progress callback
                    ScanPhaseText.Text = _loc["Scan_Counting"];

                    // Create cancellation token for update scan
                    Interlocked.Exchange(ref _mainScanFileCount, 0L);
                    _mainScanStopwatch.Restart();
                    var updateScanCts = new CancellationTokenSource();
                    _ = Task.Run(() =>
                    {
                        long c = _scanner.CountFiles(disk.Path, updateScanCts.Token);
                        if (c > 0) _scanStats.InjectValidatedMax(c);
                        // Set MainScanMaxFileCount after injection (MaxFileCount now reflects the real count).
                        DispatcherQueue.TryEnqueue(() => MainScanMaxFileCount = _scanStats.MaxFileCount);
                    });

                    var totalFilesExpected = 0L;
                    var progress = new Progress<ScanProgress>(p =>
                    {
                        MainScanMaxFileCount = _scanStats.MaxFileCount;
                        totalFilesExpected = (long)p.TotalFiles;
                        Interlocked.Exchange(ref _mainScanFileCount, (long)p.FilesScanned);
                        string? phase = null;
                        if (p.TotalFiles <= 0)
                        {
                            phase = _loc["Scan_Counting"];
                            ((ProgressBar)ScanProgressBar).IsIndeterminate = true;
                            ScanProgressText.Text = _loc["Scan_CountingFiles"];
                            ScanSpeedText.Text = "";
                        }
                        else
                        {
                            ((ProgressBar)ScanProgressBar).IsIndeterminate = false;
                            ScanProgressBar.Minimum = 0;
                            ScanProgressBar.Maximum = p.TotalFiles;
                            ScanProgressBar.Value = p.FilesScanned;
                            ScanProgressText.Text = $"{p.FilesScanned:N0} / {p.TotalFiles:N0}";
                            if (_mainScanStopwatch.Elapsed.TotalSeconds > 0.5)
                            {
                                var fps = p.FilesScanned / _mainScanStopwatch.Elapsed.TotalSeconds;
                                var remaining = p.TotalFiles - p.FilesScanned;
                                var eta = fps > 0 ? TimeSpan.FromSeconds(remaining / fps) : TimeSpan.Zero;
                                ScanSpeedText.Text = $"{fps:F0} /s | ETA: {eta.Minutes}m {eta.Seconds}s";
                            }
                        }
                        UpdateScanText(p.CurrentFile, phase);
                    });

                    // Perform update in background thread
                    var stats = await Task.Run(async () => await _scanner.UpdateDiskAsync(
                        disk, progress, _scanCts.Token));
                    ApplyVolumeHealthState(disk, "SPRAWDZONY POPRAWNIE", "");

                    updateScanCts.Cancel();
                    updateScanCts.Dispose();

                    await LoadDisksAsync();

                    // Reload current folder if viewing this disk
                    if (_currentDisk?.Id == disk.Id)
                        await LoadFilesAsync(disk.Id, _currentParentId);

                    NoteActionComplete($"Update Disk {disk.Name}", $"{stats.FileCount} files");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error during update: {ex.Message}");
                    await _logger.LogAppErrorAsync($"{LogCategory.Update} - Error updating disk", ex.Message);
                    ApplyVolumeHealthStateAfterScanFailure(ex);
                }
                finally
                {
                    ((FrameworkElement)ScanOverlay).Visibility = Visibility.Collapsed;
                    ScanPhaseText.Text = _loc["Scan_Working"];
                }
            }
        }

        private async void OnRemoveDiskClick(object sender, RoutedEventArgs e)
        {
            // Remove the disk catalog entirely
            if (DiskListView.SelectedItem is Disk disk)
            {
                var dialog = new ContentDialog
                {
                    Title = _loc["Dialog_RemoveDisk"],
                    Content = $"{_loc["Dialog_RemoveDiskConfirm"].Replace("{0}", disk.Name)}\n\n{_loc["Msg_ActionCannotBeUndone"]}",
                    PrimaryButtonText = _loc["Btn_Remove"],
                    CloseButtonText = _loc["Btn_Cancel"],
                    XamlRoot = Content.XamlRoot
                };

                var result = await dialog.ShowAsync();
                if (result == ContentDialogResult.Primary)
                {
                    // Delete from database
                    await _db.DeleteDiskAsync(disk.Id);
                    
                    // Reload disk list
                    await LoadDisksAsync();
                    
                    NoteActionComplete($"Remove Disk {disk.Name}");
                }
            }
        }

        private async void OnDiskSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDiskItemBackgrounds();
            ShowMediaTypeFilterPanel();
            // Hide search results when a different disk is selected
            ((UIElement)SearchResultsPanel).Visibility = Visibility.Collapsed;
            _searchResults.Clear();

            if (DiskListView.SelectedItem is Disk disk)
            {
                _currentDisk = disk;
                // Set breadcrumb to disk level (show root content, not first subfolder)
                _currentParentId = null;
                _breadcrumbPath.Clear();
                ((UIElement)EmptyFileState).Visibility = Visibility.Collapsed;
                UpdateFileListHeaders();
                await LoadFilesAsync(disk.Id, null);
            }
            else
            {
                ((UIElement)EmptyFileState).Visibility = Visibility.Visible;
                ((ItemsControl)FileListView).ItemsSource = null;
                _currentDisk = null;
                UpdateBreadcrumb();
                UpdateFileListHeaders();
            }

            UpdateStatusBar();
        }

        private void OnDiskListContainerContentChanging(Microsoft.UI.Xaml.Controls.ListViewBase sender,
            Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            // Update selection backgrounds when container content changes (recycling)
            if (args.ItemContainer != null && !args.InRecycleQueue)
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    UpdateDiskItemBackgrounds();
                });
            }
        }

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
            var files = await _db.GetFilesAsync(diskId, parentId);
            _currentParentId = parentId;

            // Apply current sorting
            var sortedFiles = SortFileList(files);

            // Add parent folder entry when navigating into a subfolder
            if (parentId != null)
            {
                // Get grandparent folder ID from breadcrumb
                long? grandparentId = null;
                if (_breadcrumbPath.Count >= 2)
                {
                    grandparentId = _breadcrumbPath[_breadcrumbPath.Count - 2].FolderId;
                }
                var parentEntry = new FileEntry
                {
                    Id = -1,
                    DiskId = diskId,
                    ParentId = grandparentId,
                    FileName = "[. . .]",
                    IsFolder = true,
                    RowIndex = 0
                };
                foreach (var f in sortedFiles) f.RowIndex++;
                sortedFiles.Insert(0, parentEntry);
            }

            // Clear selection before setting new items (prevents stale references
            // from the previous virtualized container causing blank context menus)
            _selectedRowGrid = null;
            _selectedFile = null;
            ((ItemsControl)FileListView).ItemsSource = sortedFiles;
            UpdateBreadcrumb();
            UpdateViewModeVisibility();
        }
    }
}
