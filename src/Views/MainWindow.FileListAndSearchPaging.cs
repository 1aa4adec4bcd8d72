/*
 * Serves the main window's paged search results and its sortable file list. A search runs again
 * from the stored filter and disk ids each time the page changes, and the query result drives the
 * count text, the pager buttons and the result views. The file list is re-sorted in memory, with
 * folders kept ahead of files and the ".." row pinned to the top. Each row gets its background by
 * hand from its RowIndex, and one tracked Grid holds the selection colour until another row is
 * selected or the container is recycled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DiskCatalog.Models;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Threading.Tasks;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Does nothing until a filter has been stored, so it can run only after a search has been
    /// started. The page handlers pass false, so the chosen sort column and direction survive
    /// paging, while a new search clears them along with the selected result.
    /// </summary>
    private async Task ExecuteSearchAsync(bool resetSort = true)
    {
        if (_lastSearchFilter == null)
            return;

        // Сбрасываем сортировку только при новом поиске (например, оператор/отметка), но не при листании страниц
        if (resetSort)
        {
            _searchSortColumn = "";
            _searchSortAscending = true;
            _selectedSearchResult = null;
        }

        // With no column chosen, results come back ordered by file name.
        var sortColumn = string.IsNullOrEmpty(_searchSortColumn) ? "filename" : _searchSortColumn;
        var (results, totalCount) = await _db.AdvancedSearchAsync(_lastSearchFilter, _lastSearchDiskIds, _searchCurrentPage, SearchPageSize, sortColumn, _searchSortAscending);

        _searchTotalResults = totalCount;
        // For example, with a page size of 100, 250 results give Math.Ceiling(2.5) = 3 pages. With
        // zero results the count is 0, so it is raised to 1 and the pager reads "page 1 of 1".
        _searchTotalPages = (int)Math.Ceiling(totalCount / (double)SearchPageSize);
        if (_searchTotalPages == 0) _searchTotalPages = 1;

        // Maps each known disk id to its name so every row can show its disk. A result whose disk
        // is not in _allDisks gets an empty name.
        var diskDict = _allDisks.ToDictionary(d => d.Id, d => d.Name);
        _searchResults = results.Select(f => new SearchResult
        {
            File = f,
            DiskName = diskDict.GetValueOrDefault(f.DiskId, "")
        }).ToList();

        SearchResultsCount.Text = $"({_searchTotalResults} {_loc["Search_TotalResults"]})";

        // Called after _searchResults is replaced, because the pager sums the sizes of the current
        // page.
        UpdateSearchPaginationUI();

        SearchResultsPanel.Visibility = Visibility.Visible;
        EmptyFileState.Visibility = Visibility.Collapsed;

        UpdateSearchResultsView();
    }

    /// <summary>
    /// The pager panel shows only when there is more than one page. The size text covers only the
    /// rows on this page, not the whole result set.
    /// </summary>
    private void UpdateSearchPaginationUI()
    {
        SearchPaginationPanel.Visibility = _searchTotalPages > 1 ? Visibility.Visible : Visibility.Collapsed;
        SearchCurrentPageText.Text = _searchCurrentPage.ToString();
        SearchPaginationInfo.Text = $"{_loc["Search_Page"]} {_searchCurrentPage} {_loc["Of"]} {_searchTotalPages} ({_searchTotalResults} {_loc["Search_TotalResults"]})";

        var totalPageSize = _searchResults.Sum(r => r.File.Size);
        SearchTotalSizeText.Text = $"{_loc["Search_PageSize"]}: {FormatSize(totalPageSize)}";

        // These enable rules match the guards in the four page handlers, so a disabled button and
        // its handler agree.
        BtnSearchFirstPage.IsEnabled = _searchCurrentPage > 1;
        BtnSearchPrevPage.IsEnabled = _searchCurrentPage > 1;
        BtnSearchNextPage.IsEnabled = _searchCurrentPage < _searchTotalPages;
        BtnSearchLastPage.IsEnabled = _searchCurrentPage < _searchTotalPages;
    }

    /// <summary>
    /// Each page handler moves _searchCurrentPage inside the range from 1 to _searchTotalPages and
    /// reloads without resetting the sort.
    /// </summary>
    private async void OnSearchFirstPageClick(object sender, RoutedEventArgs e)
    {
        if (_searchCurrentPage > 1)
        {
            _searchCurrentPage = 1;
            await ExecuteSearchAsync(false);
        }
    }

    private async void OnSearchPrevPageClick(object sender, RoutedEventArgs e)
    {
        if (_searchCurrentPage > 1)
        {
            _searchCurrentPage--;
            await ExecuteSearchAsync(false);
        }
    }

    private async void OnSearchNextPageClick(object sender, RoutedEventArgs e)
    {
        if (_searchCurrentPage < _searchTotalPages)
        {
            _searchCurrentPage++;
            await ExecuteSearchAsync(false);
        }
    }

    private async void OnSearchLastPageClick(object sender, RoutedEventArgs e)
    {
        if (_searchCurrentPage < _searchTotalPages)
        {
            _searchCurrentPage = _searchTotalPages;
            await ExecuteSearchAsync(false);
        }
    }

    private void OnCopyPathClick(object sender, RoutedEventArgs e)
    {
        // Does nothing when no row is selected or no disk is open. The path is the disk's stored
        // root joined with a backslash to the entry's relative path.
        if (FileListView.SelectedItem is FileEntry selected && _currentDisk != null)
        {
            var path = _currentDisk.OriginalPath + "\\" + selected.Path;
            var dp = new DataPackage();
            dp.SetText(path);
            Clipboard.SetContent(dp);
        }
    }

    /// <summary>
    /// The right-tapped element is often a text block or border inside the row, so the loop walks
    /// up the visual tree to the first element whose DataContext is a FileEntry. That entry becomes
    /// the selection, so commands run from the menu act on the clicked row.
    /// </summary>
    private void OnFileRightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        if (e.OriginalSource is DependencyObject originalSource)
        {
            var current = originalSource;
            while (current != null)
            {
                if (current is FrameworkElement fe)
                {
                    if (fe.DataContext is FileEntry file)
                    {
                        FileListView.SelectedItem = file;
                        return;
                    }
                }
                current = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(current);
            }
        }
    }

    /// <summary>
    /// Walks up from the child's parent, not the child itself, and returns the first ancestor of
    /// type T, or null at the root.
    /// </summary>
    private static T? FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        var current = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(child);
        while (current != null)
        {
            if (current is T typed) return typed;
            current = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(current);
        }
        return null;
    }

    private void OnSortByNameClick(object sender, RoutedEventArgs e)
    {
        ApplySorting("FileName");
    }

    private void OnSortByTypeClick(object sender, RoutedEventArgs e)
    {
        ApplySorting("Extension");
    }

    private void OnSortByFileCountClick(object sender, RoutedEventArgs e)
    {
        ApplySorting("FileCount");
    }

    private void OnSortBySizeClick(object sender, RoutedEventArgs e)
    {
        ApplySorting("Size");
    }

    private void OnSortByDateClick(object sender, RoutedEventArgs e)
    {
        ApplySorting("ModifiedDate");
    }

    /// <summary>
    /// Clicking the current column flips the direction, and clicking a new column starts it
    /// ascending. The indicator icons change even when the list is not a List&lt;FileEntry&gt;.
    /// </summary>
    private void ApplySorting(string column)
    {
        if (_currentSortColumn == column)
        {
            _sortAscending = !_sortAscending;
        }
        else
        {
            _currentSortColumn = column;
            _sortAscending = true;
        }

        UpdateSortIndicators();

        if (FileListView.ItemsSource is List<FileEntry> files)
        {
            var sorted = SortFileList(files);
            // Sorting puts folders first, so the ".." entry can land below other folders. When it
            // does, a copy is inserted at 0, which shifts the original to parentRow + 1, and that
            // is what gets removed. For example, with ".." at index 3, it is inserted at 0, the
            // old one is now at 4, and RemoveAt(4) drops it.
            var parentRow = sorted.FindIndex(f => f.IsParentNavigation);
            if (parentRow > 0)
            {
                // The ".." row stays on top
                sorted.Insert(0, sorted[parentRow]);
                sorted.RemoveAt(parentRow + 1);
                // SortFileList has already numbered the rows, but moving the ".." row shifts them,
                // so they are numbered again to keep the alternating backgrounds right.
                for (int i = 0; i < sorted.Count; i++) sorted[i].RowIndex = i;
            }
            FileListView.ItemsSource = sorted;
        }
    }

    /// <summary>
    /// Hides all five arrows and then shows only the one for the active column. The glyph for that
    /// arrow depends on the direction.
    /// </summary>
    private void UpdateSortIndicators()
    {
        SortByNameIcon.Visibility = Visibility.Collapsed;
        SortByTypeIcon.Visibility = Visibility.Collapsed;
        SortByFileCountIcon.Visibility = Visibility.Collapsed;
        SortBySizeIcon.Visibility = Visibility.Collapsed;
        SortByDateIcon.Visibility = Visibility.Collapsed;

        FontIcon? currentIcon = _currentSortColumn switch
        {
            "FileName" => SortByNameIcon,
            "Extension" => SortByTypeIcon,
            "FileCount" => SortByFileCountIcon,
            "Size" => SortBySizeIcon,
            "ModifiedDate" => SortByDateIcon,
            _ => null
        };

        if (currentIcon != null)
        {
            currentIcon.Visibility = Visibility.Visible;
            currentIcon.Glyph = _sortAscending ? "\uE70D" : "\uE70E";
        }
    }

    /// <summary>
    /// Every branch first orders folders ahead of files, because OrderByDescending puts true before
    /// false, and only then applies the chosen key. Name and extension compare ignoring case, and a
    /// null extension counts as empty. An unknown column falls back to name ascending.
    /// </summary>
    private List<FileEntry> SortFileList(List<FileEntry> files)
    {
        var sorted = _currentSortColumn switch
        {
            "FileName" => _sortAscending
                ? files.OrderByDescending(f => f.IsFolder).ThenBy(f => f.FileName, StringComparer.OrdinalIgnoreCase)
                : files.OrderByDescending(f => f.IsFolder).ThenByDescending(f => f.FileName, StringComparer.OrdinalIgnoreCase),
            "Extension" => _sortAscending
                ? files.OrderByDescending(f => f.IsFolder).ThenBy(f => f.Extension ?? "", StringComparer.OrdinalIgnoreCase)
                : files.OrderByDescending(f => f.IsFolder).ThenByDescending(f => f.Extension ?? "", StringComparer.OrdinalIgnoreCase),
            "FileCount" => _sortAscending
                ? files.OrderByDescending(f => f.IsFolder).ThenBy(f => f.FileCount)
                : files.OrderByDescending(f => f.IsFolder).ThenByDescending(f => f.FileCount),
            "Size" => _sortAscending
                ? files.OrderByDescending(f => f.IsFolder).ThenBy(f => f.IsFolder ? f.TotalSize : f.Size)
                : files.OrderByDescending(f => f.IsFolder).ThenByDescending(f => f.IsFolder ? f.TotalSize : f.Size),
            "ModifiedDate" => _sortAscending
                ? files.OrderByDescending(f => f.IsFolder).ThenBy(f => f.ModifiedDate)
                : files.OrderByDescending(f => f.IsFolder).ThenByDescending(f => f.ModifiedDate),
            _ => files.OrderByDescending(f => f.IsFolder).ThenBy(f => f.FileName, StringComparer.OrdinalIgnoreCase)
        };

        var list = sorted.ToList();
        // Writes each row's position into RowIndex, which the row templates and
        // GetAlternatingBrush use to pick the background.
        for (int i = 0; i < list.Count; i++) list[i].RowIndex = i;
        return list;
    }

    private void OnFileListContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // A recycled row gets its own background back; re-mark the selected row
        if (!args.InRecycleQueue)
            DispatcherQueue.TryEnqueue(UpdateSelectedRowBackground);
    }

    private void OnFileRowPointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // The selected row keeps its selection brush, so hover never covers it.
        if (sender is Grid grid && grid != _selectedRowGrid)
        {
            grid.Background = _hoverBrush;
        }
    }

    private void OnFileRowPointerExited(object sender, PointerRoutedEventArgs e)
    {
        if (sender is Grid grid)
        {
            // Rows that carry no int Tag keep whatever background the hover gave them.
            if (grid.Tag is int rowIndex && grid != _selectedRowGrid)
            {
                grid.Background = GetAlternatingBrush(rowIndex);
            }
        }
    }

    /// <summary>
    /// First restores the previously highlighted Grid to its striped brush. Then it finds the first
    /// Grid inside the selected item's container by a depth-first search and paints it. If the
    /// selected item has no realized container, no row is highlighted until
    /// ContainerContentChanging runs this method again.
    /// </summary>
    private void UpdateSelectedRowBackground()
    {
        if (_selectedRowGrid != null)
        {
            if (_selectedRowGrid.Tag is int rowIdx)
            {
                _selectedRowGrid.Background = GetAlternatingBrush(rowIdx);
                _selectedRowGrid = null;
            }
        }

        var selectedFile = FileListView.SelectedItem as FileEntry;
        if (selectedFile != null)
        {
            var container = FileListView.ContainerFromItem(selectedFile) as ListViewItem;
            if (container != null)
            {
                _selectedRowGrid = FindChildByType<Grid>(container);
                if (_selectedRowGrid != null)
                {
                    _selectedRowGrid.Background = _selectedBrush;
                }
            }
        }
    }

    /// <summary>
    /// Odd rows get the tinted brush and even rows get the white brush. A new brush is created on
    /// each call.
    /// </summary>
    private static Microsoft.UI.Xaml.Media.SolidColorBrush GetAlternatingBrush(int rowIndex)
    {
        if (rowIndex % 2 != 0)
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 245, 245, 248));
        return new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
    }

    /// <summary>
    /// Depth-first and pre-order, so the first matching descendant in child order is returned, or
    /// null if there is none.
    /// </summary>
    private static T? FindChildByType<T>(Microsoft.UI.Xaml.DependencyObject parent) where T : Microsoft.UI.Xaml.DependencyObject
    {
        int childCount = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childCount; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T targetChild) return targetChild;
            var result = FindChildByType<T>(child);
            if (result != null) return result;
        }
        return null;
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the unit reaches TB. For example, 1536
    /// becomes 1.5 KB, and 0 stays "0 B", since the "0.##" format drops trailing zeros.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        int i = 0;
        double size = bytes;
        while (size >= 1024 && i < sizes.Length - 1) { i++; size /= 1024; }
        return $"{size:0.##} {sizes[i]}";
    }

    private void OnCloseSearchResultsClick(object sender, RoutedEventArgs e)
    {
        SearchResultsPanel.Visibility = Visibility.Collapsed;
        SearchPaginationPanel.Visibility = Visibility.Collapsed;
        // Сбрасываем состояние листинга результатов
        _searchResults.Clear();
        // Clearing the filter makes ExecuteSearchAsync return at once until a new search stores
        // one.
        _lastSearchFilter = null;
        _lastSearchDiskIds = null;
        _searchCurrentPage = 1;
        _searchTotalPages = 1;
        _searchTotalResults = 0;

        // The empty-state panel comes back only when no disk is open behind the results.
        if (_currentDisk == null)
        {
            EmptyFileState.Visibility = Visibility.Visible;
        }
    }

    private void OnSearchResultRightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        // Only the element actually hit is checked, not its ancestors. A tap on an inner element
        // without a SearchResult DataContext leaves the selection as it is.
        if (e.OriginalSource is FrameworkElement fe)
        {
            if (fe.DataContext is SearchResult result)
            {
                SearchResultsListView.SelectedItem = result;
                _selectedSearchResult = result;
            }
        }
    }

    /// <summary>
    /// The list, thumbnail, audio and video views all write the same field, so the most recent
    /// selection in any view wins. Clearing a selection leaves the field unchanged.
    /// </summary>
    private void OnSearchResultSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SearchResultsListView.SelectedItem is SearchResult searchRes)
        {
            _selectedSearchResult = searchRes;
        }
    }

    private void OnSearchThumbnailSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SearchThumbnailsGridView.SelectedItem is SearchResult searchRes)
        {
            _selectedSearchResult = searchRes;
        }
    }

    private void OnSearchAudioSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SearchAudioListView.SelectedItem is SearchResult searchRes)
        {
            _selectedSearchResult = searchRes;
        }
    }

    private void OnSearchVideoSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SearchVideoGridView.SelectedItem is SearchResult searchRes)
        {
            _selectedSearchResult = searchRes;
        }
    }

    private void OnSearchAudioDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // A double tap plays only entries that have an audio preview.
        if (SearchAudioListView.SelectedItem is SearchResult searchRes && searchRes.File.HasAudioPreview)
        {
            PlayAudioPreview(searchRes.File);
        }
    }

    private void OnPlaySearchAudioClick(object sender, RoutedEventArgs e)
    {
        // The play button carries its FileEntry in Tag, so it works without that row being
        // selected.
        if (sender is Button btn && btn.Tag is FileEntry file)
        {
            PlayAudioPreview(file);
        }
    }
}
