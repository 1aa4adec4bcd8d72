/*
 * Drives the main window's search-results panel: jumping from a result to its file in the disk
 * browser, copying a result's full path, sorting results, and showing them in the current view
 * mode. Every sort button goes through SortSearchResultsAsync. It either re-queries the database
 * for page 1 when an advanced filter is stored, or reorders the in-memory results. It then calls
 * UpdateSearchResultsView and UpdateSearchPaginationUI, so _searchResults must be set first.
 * Selection carries across rebuilds and view modes through _selectedSearchResult, matched by file
 * Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DiskCatalog.Views
{
    public partial class MainWindow : global::Microsoft.UI.Xaml.Window
    {
        /// <summary>
        /// _selectedSearchResult takes priority and the list view's SelectedItem is the fallback.
        /// If neither is a SearchResult, or the result's DiskId matches no disk in _allDisks, the
        /// click does nothing. The two branches below differ only in the parent id stored and
        /// passed to LoadFilesAsync.
        /// </summary>
        private async void OnGoToFileClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if ((_selectedSearchResult ?? SearchResultsListView.SelectedItem) is DiskCatalog.Models.SearchResult result)
            {
                // Find the disk
                var disk = _allDisks.FirstOrDefault(d => d.Id == result.File.DiskId);
                if (disk != null)
                {
                    // Close search panel
                    SearchResultsPanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    // Select the disk
                    DiskListView.SelectedItem = disk;
                    // _currentDisk and _currentParentId are set before the load is awaited, so the
                    // window's state already names the folder being shown.
                    _currentDisk = disk;
                    // Navigate to the file's parent folder
                    if (result.File.ParentId.HasValue)
                    {
                        _currentParentId = result.File.ParentId;
                        // The target is looked up only after this await, in whatever
                        // FileListView.ItemsSource holds once the load has finished.
                        await LoadFilesAsync(disk.Id, result.File.ParentId);
                        // Select and scroll to the file
                        var targetFile = (FileListView.ItemsSource as IEnumerable<DiskCatalog.Models.FileEntry>)
                            ?.FirstOrDefault(f => f.Id == result.File.Id);
                        // No selection happens if the file is not in the loaded list, or if
                        // ItemsSource is not an IEnumerable<FileEntry>. In that case the ?.
                        // operator yields null.
                        if (targetFile != null)
                        {
                            FileListView.SelectedItem = targetFile;
                            // Selection alone does not bring an off-screen row into view, so it is
                            // scrolled to as well.
                            FileListView.ScrollIntoView(targetFile);
                        }
                    }
                    else
                    {
                        // File is at root level
                        _currentParentId = null;
                        await LoadFilesAsync(disk.Id, null);
                        // Same lookup as the parent-folder branch, here run against the disk's
                        // root listing.
                        var targetFile = (FileListView.ItemsSource as IEnumerable<DiskCatalog.Models.FileEntry>)
                            ?.FirstOrDefault(f => f.Id == result.File.Id);
                        if (targetFile != null)
                        {
                            FileListView.SelectedItem = targetFile;
                            FileListView.ScrollIntoView(targetFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same source for the selected result as OnGoToFileClick, and silently ignores
        /// clicks with nothing selected.
        /// </summary>
        private void OnCopySearchResultPathClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if ((_selectedSearchResult ?? SearchResultsListView.SelectedItem) is DiskCatalog.Models.SearchResult result)
            {
                var disk = _allDisks.FirstOrDefault(d => d.Id == result.File.DiskId);
                // An unknown disk gives an empty root, so only the stored relative path is copied.
                // For example, a root of D:\ and a path of Photos\a.jpg give D:\Photos\a.jpg. By
                // Path.Combine's rules, a rooted file path would replace the disk root.
                string fullPath = System.IO.Path.Combine(
                    disk?.RootPathOrName ?? "",
                    result.File.Path);

                // Clipboard.SetContent replaces whatever the clipboard held with this single text
                // item.
                var clipboardData = new Windows.ApplicationModel.DataTransfer.DataPackage();
                clipboardData.SetText(fullPath);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(clipboardData);
            }
        }

        /// <summary>
        /// Performs the same navigation as OnGoToFileClick, but for a FileEntry passed in directly.
        /// It selects and scrolls after either branch, and does nothing when the file's disk is not
        /// in _allDisks.
        /// </summary>
        private async Task NavigateToFileAsync(DiskCatalog.Models.FileEntry file)
        {
            // Find the disk
            var disk = _allDisks.FirstOrDefault(d => d.Id == file.DiskId);
            if (disk != null)
            {
                // Close search panel
                SearchResultsPanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                // Select the disk
                DiskListView.SelectedItem = disk;
                _currentDisk = disk;
                // Navigate to the file's parent folder
                if (file.ParentId.HasValue)
                {
                    _currentParentId = file.ParentId;
                    await LoadFilesAsync(disk.Id, file.ParentId);
                }
                else
                {
                    // File is at root level
                    _currentParentId = null;
                    await LoadFilesAsync(disk.Id, null);
                }
                // Select and scroll to the file
                var targetFile = (FileListView.ItemsSource as IEnumerable<DiskCatalog.Models.FileEntry>)
                    ?.FirstOrDefault(f => f.Id == file.Id);
                // Null when the loaded folder does not contain the file or ItemsSource is of
                // another type; the folder is then shown with nothing selected.
                if (targetFile != null)
                {
                    FileListView.SelectedItem = targetFile;
                    FileListView.ScrollIntoView(targetFile);
                }
            }
        }

        /// <summary>
        /// Each sort handler passes a fixed column key. The same strings are compared in
        /// SortSearchResultsAsync and sent to AdvancedSearchAsync, so they must stay spelled alike.
        /// </summary>
        private async void OnSearchSortByNameClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await SortSearchResultsAsync("Name");
        }

        private async void OnSearchSortByDiskClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await SortSearchResultsAsync("Disk");
        }

        private async void OnSearchSortBySizeClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await SortSearchResultsAsync("Size");
        }

        private async void OnSearchSortByTypeClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await SortSearchResultsAsync("Type");
        }

        private async void OnSearchSortByDateClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await SortSearchResultsAsync("Date");
        }

        private async Task SortSearchResultsAsync(string column)
        {
            // Clicking the active column flips the direction, and a new column always starts
            // ascending. For example, Name ascending becomes Name descending after a second Name
            // click, and a Size click then gives Size ascending.
            if (_searchSortColumn == column)
                _searchSortAscending = !_searchSortAscending;
            else { _searchSortColumn = column; _searchSortAscending = true; }

            // Update sort icon visibility
            SearchSortNameIcon.Visibility = column == "Name" ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            // Only the active column's icon is visible, so the header shows a single sort
            // indicator.
            SearchSortDiskIcon.Visibility = column == "Disk" ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchSortSizeIcon.Visibility = column == "Size" ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchSortTypeIcon.Visibility = column == "Type" ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchSortDateIcon.Visibility = column == "Date" ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

            // Update all icons with current sort direction
            var sortIcon = _searchSortAscending ? "\uE70E" : "\uE70D";
            // Every icon gets the same glyph, so whichever one is visible shows the current
            // direction. Ascending uses the first glyph and descending the second.
            SearchSortNameIcon.Glyph = sortIcon;
            SearchSortDiskIcon.Glyph = sortIcon;
            SearchSortSizeIcon.Glyph = sortIcon;
            SearchSortTypeIcon.Glyph = sortIcon;
            SearchSortDateIcon.Glyph = sortIcon;

            // Reset to page 1 and re-fetch with new sort
            _searchCurrentPage = 1;
            // A stored filter means the results came from an advanced search. Sorting is then done
            // by the database, starting again at page 1 so the new order begins at its top.
            if (_lastSearchFilter != null)
            {
                var (searchResults, totalCount) = await _db.AdvancedSearchAsync(
                    _lastSearchFilter, _lastSearchDiskIds, _searchCurrentPage, SearchPageSize,
                    _searchSortColumn, _searchSortAscending);

                // Disk names are read fresh from the database rather than from _allDisks. Results
                // whose DiskId has no disk row are labelled "Unknown".
                var allDisks = await _db.GetAllDisksAsync();
                var diskDict = allDisks.ToDictionary(d => d.Id, d => d.Name);

                // New SearchResult objects are built here, so later selection restores compare
                // file Ids rather than object references.
                _searchResults = searchResults.Select(f => new DiskCatalog.Models.SearchResult
                {
                    File = f,
                    DiskName = diskDict.TryGetValue(f.DiskId, out var diskName) ? diskName : "Unknown"
                }).ToList();
                _searchTotalResults = totalCount;
                // The double division avoids integer truncation. With a page size of 50, 120
                // results give ceil(2.4) = 3 pages, and 0 results give 0 pages.
                _searchTotalPages = (int)Math.Ceiling(totalCount / (double)SearchPageSize);
            }
            else
            {
                // Quick search results are a single page: sort them in memory
                Func<DiskCatalog.Models.SearchResult, object> key = column switch
                {
                    "Name" => r => r.File.FileName,
                    "Disk" => r => r.DiskName,
                    "Size" => r => r.File.Size,
                    "Type" => r => r.File.Extension,
                    _ => r => r.File.ModifiedDate
                };
                // Any unrecognised column falls to ModifiedDate. Keys are boxed to object and
                // compared with the default comparer, so null keys sort first when ascending.
                // OrderBy is stable, so ties keep their previous relative order.
                _searchResults = (_searchSortAscending ? _searchResults.OrderBy(key) : _searchResults.OrderByDescending(key)).ToList();
            }

            // Both refresh calls run after either branch, using the replaced _searchResults.
            UpdateSearchResultsView();
            UpdateSearchPaginationUI();
        }

        /// <summary>
        /// Collapses all five result views and then shows just one for _currentViewMode. The switch
        /// has no default, so an unrecognised mode leaves every result view hidden.
        /// </summary>
        private void UpdateSearchResultsView()
        {
            // Hide all views
            SearchResultsListView.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchThumbnailsGridView.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchAudioListView.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchVideoGridView.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            SearchNoMediaPanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

            // Show/hide column headers for list view only
            SearchColumnHeadersBorder.Visibility = _currentViewMode == "List"
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

            // Media type extensions
            var imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".tiff", ".tif", ".ico", ".svg"
            };
            // The sets compare ignoring case, so ".JPG" or ".Mp3" still match. Entries include the
            // leading dot, and a null Extension is treated as "", which matches none of them.
            var audioExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".mp3", ".wav", ".flac", ".aac", ".ogg", ".wma", ".m4a", ".opus", ".aiff"
            };
            var videoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".mpeg", ".mpg", ".3gp"
            };

            switch (_currentViewMode)
            {
                case "List":
                    // List mode shows every result, folders included; only the media views below
                    // filter.
                    SearchResultsListView.ItemsSource = _searchResults;
                    SearchResultsListView.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    // Restore selection and scroll
                    if (_selectedSearchResult != null)
                    {
                        // Matching by File.Id keeps the selection after a re-sort, because the
                        // result objects may have been rebuilt.
                        var selectedRow = _searchResults.FirstOrDefault(r => r.File.Id == _selectedSearchResult.File.Id);
                        if (selectedRow != null)
                        {
                            SearchResultsListView.SelectedItem = selectedRow;
                            SearchResultsListView.ScrollIntoView(selectedRow);
                        }
                    }
                    break;

                case "Thumbnails":
                    // Filter for images only
                    var imageResults = _searchResults.Where(r =>
                        !r.File.IsFolder && imageExtensions.Contains(r.File.Extension ?? "")).ToList();

                    // With no image results, the thumbnail grid stays hidden and a localized
                    // message from _loc is shown in its place.
                    if (imageResults.Count > 0)
                    {
                        SearchThumbnailsGridView.ItemsSource = imageResults;
                        SearchThumbnailsGridView.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                        // Restore selection and scroll
                        if (_selectedSearchResult != null)
                        {
                            // The previous selection is restored only if it survives the image
                            // filter; otherwise nothing is selected.
                            var selectedThumb = imageResults.FirstOrDefault(r => r.File.Id == _selectedSearchResult.File.Id);
                            if (selectedThumb != null)
                            {
                                SearchThumbnailsGridView.SelectedItem = selectedThumb;
                                SearchThumbnailsGridView.ScrollIntoView(selectedThumb);
                            }
                        }
                    }
                    else
                    {
                        SearchNoMediaText.Text = _loc["SearchResults_NoImages"];
                        SearchNoMediaPanel.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    }
                    break;

                case "Audio":
                    // Filter for audio only
                    var audioResults = _searchResults.Where(r =>
                        !r.File.IsFolder && audioExtensions.Contains(r.File.Extension ?? "")).ToList();

                    // With no audio files among the results, the audio list stays hidden and the
                    // no-media message is shown instead.
                    if (audioResults.Count > 0)
                    {
                        SearchAudioListView.ItemsSource = audioResults;
                        SearchAudioListView.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                        // Restore selection and scroll
                        if (_selectedSearchResult != null)
                        {
                            var selectedAudio = audioResults.FirstOrDefault(r => r.File.Id == _selectedSearchResult.File.Id);
                            if (selectedAudio != null)
                            {
                                SearchAudioListView.SelectedItem = selectedAudio;
                                SearchAudioListView.ScrollIntoView(selectedAudio);
                            }
                        }
                    }
                    else
                    {
                        SearchNoMediaText.Text = _loc["SearchResults_NoAudio"];
                        SearchNoMediaPanel.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    }
                    break;

                case "Video":
                    // Filter for videos only
                    var videoResults = _searchResults.Where(r =>
                        !r.File.IsFolder && videoExtensions.Contains(r.File.Extension ?? "")).ToList();

                    // With no video files among the results, the video grid stays hidden and the
                    // no-media message is shown instead.
                    if (videoResults.Count > 0)
                    {
                        SearchVideoGridView.ItemsSource = videoResults;
                        SearchVideoGridView.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                        // Restore selection and scroll
                        if (_selectedSearchResult != null)
                        {
                            // As in the other media views, the selection is restored only when the
                            // selected file is itself a video.
                            var selectedVideo = videoResults.FirstOrDefault(r => r.File.Id == _selectedSearchResult.File.Id);
                            if (selectedVideo != null)
                            {
                                SearchVideoGridView.SelectedItem = selectedVideo;
                                SearchVideoGridView.ScrollIntoView(selectedVideo);
                            }
                        }
                    }
                    else
                    {
                        SearchNoMediaText.Text = _loc["SearchResults_NoVideos"];
                        SearchNoMediaPanel.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    }
                    break;
            }
        }

        }
}
