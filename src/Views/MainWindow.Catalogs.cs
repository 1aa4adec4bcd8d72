/*
 * Runs the main window's catalog-level actions: advanced search, color settings, disk comparison,
 * disk deletion, scan history and catalog export. Each handler opens a dialog attached to the
 * window's XamlRoot. Depending on the result, it updates shared window state such as the current
 * disk, the stored search filter and page, or the file list. Search results come from
 * ExecuteSearchAsync, using the filter and disk ids stored here. Export writes through
 * ExportService to a path chosen in a save picker.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using System.Text.Json;
using Windows.Storage.Pickers;

namespace DiskCatalog.Views;

public sealed partial class MainWindow
{
    #region Catalogs

    private async void OnAdvancedSearchClick(object sender, RoutedEventArgs e)
    {
        // Errors from the dialog or the search are caught here and shown in an error dialog.
        try
        {
            var dialog = new AdvancedSearchDialog(_loc, _db, _currentDisk?.Id);
            dialog.XamlRoot = Content.XamlRoot;
            if (await dialog.ShowAsync() == ContentDialogResult.Primary && dialog.ResultFilter != null)
            {
                var filter = dialog.ResultFilter;
                // A null list puts no disk restriction on the search.
                List<long>? diskIds = null;
                switch (filter.DiskScope)
                {
                    case DiskSearchScope.CurrentDisk:
                        // If CurrentDisk is chosen but the filter carries no DiskId, diskIds stays
                        // null and the search behaves like AllDisks.
                        if (filter.DiskId.HasValue)
                        {
                            diskIds = new List<long> { filter.DiskId.Value };
                        }
                        break;
                    case DiskSearchScope.AllDisks:
                        diskIds = null;
                        break;
                    case DiskSearchScope.SelectedMediaTypes:
                        // Media types are matched by string against the enum's ToString() name. If
                        // the list is null or empty, diskIds stays null and every disk is
                        // searched.
                        if (filter.MediaTypes?.Count > 0)
                        {
                            diskIds = _allDisks
                                .Where(d => filter.MediaTypes.Contains(d.MediaType.ToString()))
                                .Select(d => d.Id)
                                .ToList();
                            // When no disk has a chosen media type, an empty result list is shown
                            // directly. Returning here skips storing the filter, so the previous
                            // filter and page stay in place.
                            if (diskIds.Count == 0)
                            {
                                SearchResultsListView.ItemsSource = new List<SearchResult>();
                                SearchResultsPanel.Visibility = Visibility.Visible;
                                SearchPaginationPanel.Visibility = Visibility.Collapsed;
                                return;
                            }
                        }
                        break;
                }
                // The filter and disk ids are kept so later page changes can rerun the same query,
                // starting again at page 1.
                _lastSearchFilter = filter;
                _lastSearchDiskIds = diskIds;
                _searchCurrentPage = 1;
                await ExecuteSearchAsync(true);
            }
        }
        catch (Exception ex)
        {
            var errorDialog = new ContentDialog
            {
                Title = _loc["Error_SearchTitle"],
                Content = $"{_loc["Error_SearchMessage"]}: {ex.Message}",
                CloseButtonText = _loc["Btn_OK"],
                XamlRoot = Content.XamlRoot
            };
            await errorDialog.ShowAsync();
        }
    }

    private async void OnColorSettingsClick(object sender, RoutedEventArgs e)
    {
        var dialog = new ColorSettingsDialog(_settings) { XamlRoot = Content.XamlRoot };
        await dialog.ShowAsync();
        // The file list is reloaded whatever the dialog returned, so the listed files reflect any
        // color change.
        if (_currentDisk != null)
        {
            await LoadFilesAsync(_currentDisk.Id, _currentParentId);
        }
    }

    private async void OnCompareDisksClick(object sender, RoutedEventArgs e)
    {
        var allDisks = await _db.GetAllDisksAsync();
        // Comparison needs at least two disks. With zero or one, only an informational message is
        // shown.
        if (allDisks.Count < 2)
        {
            var dialog = new ContentDialog
            {
                Title = _loc["Compare_Title"],
                Content = "Need at least 2 disks to compare",
                CloseButtonText = _loc["Btn_OK"],
                XamlRoot = Content.XamlRoot
            };
            await dialog.ShowAsync();
            return;
        }
        var dlg = new CompareDialog(_loc, _db, allDisks);
        dlg.XamlRoot = Content.XamlRoot;
        await dlg.ShowAsync();
    }

    private async void OnDeleteDiskClick(object sender, RoutedEventArgs e)
    {
        // The disk comes from the menu item's Tag. Any other sender does nothing.
        if (sender is MenuFlyoutItem item && item.Tag is Disk disk)
        {
            var dlg = new ContentDialog
            {
                Title = _loc["Dialog_DeleteDisk_Title"],
                Content = string.Format(_loc["Dialog_DeleteDisk_Confirm"], disk.Name),
                PrimaryButtonText = _loc["Btn_Delete"],
                CloseButtonText = _loc["Btn_Cancel"],
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot
            };
            if (await dlg.ShowAsync() == ContentDialogResult.Primary)
            {
                // After deletion the disk list is reloaded. The file view is then cleared even
                // when the deleted disk was not the one being shown.
                await App.GetService<DatabaseService>().DeleteDiskAsync(disk.Id);
                await LoadDisksAsync();
                _currentDisk = null;
                FileListView.ItemsSource = null;
                EmptyFileState.Visibility = Visibility.Visible;
                UpdateStatusBar(null);
            }
        }
    }

    private async void OnScanHistoryClick(object sender, RoutedEventArgs e)
    {
        // The sender's Tag takes priority, falling back to the disk selected in the list. If
        // neither is a Disk, the handler returns silently.
        if (((sender as FrameworkElement)?.Tag ?? DiskListView.SelectedItem) is not Disk disk) return;

        var dialog = new ScanHistoryDialog(_db, disk.Id, disk.Name) { XamlRoot = Content.XamlRoot };
        await dialog.ShowAsync();
    }

    private async void OnExportCatalogClick(object sender, RoutedEventArgs e)
    {
        if (((sender as FrameworkElement)?.Tag ?? DiskListView.SelectedItem) is not Disk disk) return;

        var exportDialog = new ExportDialog(_loc);
        exportDialog.XamlRoot = Content.XamlRoot;
        if (await exportDialog.ShowAsync() == ContentDialogResult.Primary)
        {
            var picker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                SuggestedFileName = disk.Name + "_export"
            };

            // A format other than csv, json or html adds no file type choice, and the later export
            // switch then writes nothing.
            switch (exportDialog.SelectedFormat)
            {
                case "csv": picker.FileTypeChoices.Add("CSV", new List<string> { ".csv" }); break;
                case "json": picker.FileTypeChoices.Add("JSON", new List<string> { ".json" }); break;
                case "html": picker.FileTypeChoices.Add("HTML", new List<string> { ".html" }); break;
            }

            // In a desktop WinUI window, the picker must be tied to the window handle before
            // PickSaveFileAsync is called.
            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

            var file = await picker.PickSaveFileAsync();
            // The file is null when the user cancels the picker.
            if (file != null)
            {
                try
                {
                    var exportService = App.GetService<ExportService>();
                    switch (exportDialog.SelectedFormat)
                    {
                        case "csv": await exportService.ExportToCsvAsync(disk.Id, file.Path); break;
                        case "json": await exportService.ExportToJsonAsync(disk.Id, file.Path); break;
                        case "html": await exportService.ExportToHtmlAsync(disk.Id, file.Path); break;
                    }
                }
                catch (Exception ex)
                {
                    // Only export failures are caught and reported. Errors from the dialog or
                    // picker are outside this try.
                    await ShowMessageAsync(_loc["Error"], ex.Message);
                }
            }
        }
    }
    #endregion
}
