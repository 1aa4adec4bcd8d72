/*
 * Toolbar and context-menu handlers of the main window, each showing one or more ContentDialogs
 * and calling the database or a service. Deleting a disk asks for confirmation, deletes it behind
 * a progress dialog, then resets the shared browsing state (current disk, parent folder id,
 * breadcrumb path, file list). Export writes either a selected folder's subtree or the current
 * folder to a CSV file chosen by the user. The other handlers open the duplicate-finder, help, tag
 * and settings dialogs and act on what those dialogs report after closing.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DiskCatalog.Models;
using DiskCatalog.Services;
using DiskCatalog.Views;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    private async void DeleteDisk_Click(object sender, RoutedEventArgs e)
    {
        // The handler does nothing unless the selected list item is a Disk.
        if (DiskListView.SelectedItem is not Disk disk) return;

        var confirm = new ContentDialog
        {
            Title = _loc["Menu_RemoveDisk"],
            Content = _loc.Get("Msg_ConfirmDelete", disk.Name),
            PrimaryButtonText = _loc["Btn_Delete"],
            CloseButtonText = _loc["Btn_Cancel"],
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = Content.XamlRoot
        };
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;

        // The name is captured once and reused in the progress and success messages.
        var diskName = disk.Name;
        var progressPanel = new StackPanel
        {
            Spacing = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children =
            {
                new ProgressRing { IsActive = true, Width = 48, Height = 48 },
                new TextBlock { Text = $"Usuwanie dysku \"{diskName}\"...", HorizontalAlignment = HorizontalAlignment.Center }
            }
        };
        var progressDialog = new ContentDialog
        {
            Title = "Usuwanie dysku",
            Content = progressPanel,
            XamlRoot = Content.XamlRoot
        };
        // The progress dialog is shown without awaiting, so deletion runs while it is open. It is
        // hidden on both the success and failure paths before another dialog opens, because WinUI
        // allows only one open ContentDialog at a time.
        _ = progressDialog.ShowAsync();

        try
        {
            await _db.DeleteDiskAsync(disk.Id);
            // After the disk list reloads, the file list, current disk, folder id and breadcrumb
            // are cleared so none of them refers to the deleted disk, and the empty-state panel is
            // shown.
            await LoadDisksAsync();
            FileListView.ItemsSource = null;
            _currentDisk = null;
            _currentParentId = null;
            _breadcrumbPath.Clear();
            UpdateBreadcrumb();
            EmptyFileState.Visibility = Visibility.Visible;

            progressDialog.Hide();
            var successDialog = new ContentDialog
            {
                Title = "Dysk usunięty",
                Content = $"Dysk \"{diskName}\" został pomyślnie usunięty.",
                CloseButtonText = "OK",
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot
            };
            await successDialog.ShowAsync();
        }
        catch (Exception ex)
        {
            progressDialog.Hide();
            var errorDialog = new ContentDialog
            {
                Title = "Błąd",
                Content = $"Nie udało się usunąć dysku: {ex.Message}",
                CloseButtonText = "OK",
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot
            };
            await errorDialog.ShowAsync();
        }
    }

    private async void FileContextMenu_Export_Click(object sender, RoutedEventArgs e)
    {
        // Export needs an open disk.
        if (_currentDisk == null) return;

        // Decide target: if a folder is selected in list, export its subtree; otherwise export the current folder.
        var selected = FileListView.SelectedItem as FileEntry;
        if (selected?.IsParentNavigation == true) selected = null; // ".." stands for the current folder
        // For example, a selected folder with Id 7 exports subtree 7 under that folder's Path. A
        // selected file, the ".." entry or no selection exports the current folder
        // (_currentParentId) with an empty path.
        long? targetFolderId = selected?.IsFolder == true ? selected.Id : _currentParentId;
        string targetPath = selected?.IsFolder == true ? selected.Path : "";

        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
        };
        // The suggestion uses the selected item's name even when that item is a file, otherwise
        // the disk name, plus "_export".
        picker.SuggestedFileName = (selected?.FileName ?? _currentDisk.Name) + "_export";
        picker.FileTypeChoices.Add("CSV", new List<string> { ".csv" });

        // In a desktop WinUI app the picker must be tied to the window handle before it is shown.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSaveFileAsync();
        // A null file means the user cancelled the picker.
        if (file == null) return;

        try
        {
            var exportService = App.GetService<ExportService>();
            await exportService.ExportFolderToCsvAsync(_currentDisk.Id, targetFolderId, targetPath, file.Path, includeSubfolders: true);

            var dialog = new ContentDialog
            {
                Title = "Eksport",
                Content = $"Wyeksportowano do: {file.Name}",
                CloseButtonText = "OK",
                XamlRoot = this.Content.XamlRoot
            };
            await dialog.ShowAsync();
        }
        catch (Exception ex)
        {
            var dialog = new ContentDialog
            {
                Title = "Błąd eksportu",
                Content = $"Nie udało się wyeksportować: {ex.Message}",
                CloseButtonText = "OK",
                XamlRoot = this.Content.XamlRoot
            };
            await dialog.ShowAsync();
        }
    }

    private async void DuplicateFinder_Click(object sender, RoutedEventArgs e)
    {
        // The dialog is only opened when at least one disk exists.
        var disks = await _db.GetAllDisksAsync();
        if (disks.Count == 0)
        {
            var noDisks = new ContentDialog
            {
                Title = "Szukaj duplikatów",
                Content = "Brak dysków do przeszukania. Najpierw dodaj dyski.",
                CloseButtonText = _loc["Btn_OK"],
                XamlRoot = this.Content.XamlRoot
            };
            await noDisks.ShowAsync();
            return;
        }

        var dialog = new DuplicatesDialog(_loc, _db, disks) { XamlRoot = this.Content.XamlRoot };
        // The dialog raises NavigateToFileRequested, and OnNavigateToDuplicateFile handles it.
        dialog.NavigateToFileRequested += OnNavigateToDuplicateFile;
        await dialog.ShowAsync();
    }

    private async void OnHelpButtonClick(object sender, RoutedEventArgs e)
    {
        var dlg = new HelpDialog(_loc) { XamlRoot = this.Content.XamlRoot };
        await dlg.ShowAsync();
    }

    private async void TagManage_Click(object sender, RoutedEventArgs e)
    {
        // Default tags are ensured before the dialog is constructed.
        await _db.EnsureDefaultTagsAsync();
        var dlg = new TagsDialog(_db, _loc) { XamlRoot = this.Content.XamlRoot };
        await dlg.ShowAsync();
        // NavigateToFile is read after the dialog closes; when the dialog set it, the window
        // navigates to that file.
        if (dlg.NavigateToFile != null)
        {
            await NavigateToFileAsync(dlg.NavigateToFile);
        }
    }

    private async void Settings_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new SettingsDialog(_loc, _settings) { XamlRoot = this.Content.XamlRoot };
        if (await dlg.ShowAsync() == ContentDialogResult.Primary)
        {
            // Settings are saved only when the primary button was chosen.
            dlg.SaveSettings();
        }
        // The exit request is checked whichever button closed the dialog.
        if (dlg.ShouldExitApp)
        {
            Application.Current.Exit();
        }
    }
}
