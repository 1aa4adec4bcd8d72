/*
 * Switches the file pane between a detailed list and three media layouts (image thumbnails, audio
 * previews, video frames). It keeps the preview panel and one lazily created MediaPlayer in step
 * with the selected item, and handles the export, refresh, about, help and exit menu commands. The
 * fields _currentViewMode, _selectedFile, _currentDisk, _currentParentId and _breadcrumbPath carry
 * state between handlers: the selection handlers write _selectedFile, and UpdateViewModeVisibility
 * reads it to reselect the same entry after a layout change. Every media layout is built from
 * FileListView.ItemsSource, so the list must be loaded before a media layout can show anything.
 * Export reads the whole disk from the database and writes indented JSON or compressed .dce bytes,
 * depending on the file type chosen in the save picker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using WinRT.Interop;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    #region View Mode Handling

    /// <summary>
    /// Applies the active or inactive brush to a view-mode toggle button. It also writes the
    /// pointer-over and pressed keys into the button's own Resources, which keeps the border colour
    /// unchanged while the button is hovered or clicked. Setting BorderBrush alone would be
    /// replaced by the template's visual states as soon as the pointer enters the button.
    /// </summary>
    private void UpdateViewModeButtonStyle(Button button, bool isActive, SolidColorBrush activeBrush, SolidColorBrush inactiveBrush)
    {
        var brush = isActive ? activeBrush : inactiveBrush;
        button.BorderBrush = brush;
        // Also override template resource brushes that take precedence
        button.Resources["ButtonBorderBrush"] = brush;
        button.Resources["ButtonBorderBrushPointerOver"] = brush;
        button.Resources["ButtonBorderBrushPressed"] = brush;
    }

    /// <summary>
    /// Rebuilds the visible layout for _currentViewMode. Everything is collapsed first and then
    /// only the views for the current mode are shown again, so a previous layout never stays
    /// visible after a switch. In the three media modes, folders and the parent [..] entry go to
    /// FoldersListView at the top, and only the matching files go to the grid or list below it. The
    /// empty-state message appears only when both would be empty, so a directory that holds only
    /// folders shows just the folders. An unrecognised mode value leaves every view collapsed.
    /// </summary>
    private void UpdateViewModeVisibility()
    {
        // The media views have no source of their own; every layout is derived from the items
        // currently in the list's source.
        var items = FileListView.ItemsSource as IEnumerable<FileEntry>;
        // With no loaded item source the method returns before collapsing anything, so the views
        // keep whatever visibility they already had.
        if (items == null) return;

        // Hide all views by default
        FileListView.Visibility = Visibility.Collapsed;
        FoldersListView.Visibility = Visibility.Collapsed;
        ThumbnailsGridView.Visibility = Visibility.Collapsed;
        AudioListView.Visibility = Visibility.Collapsed;
        VideoGridView.Visibility = Visibility.Collapsed;
        NoMediaMessage.Visibility = Visibility.Collapsed;
        // Column headers belong to the detailed list only; every media mode hides them.
        ColumnHeadersBorder.Visibility = _currentViewMode == "List" ? Visibility.Visible : Visibility.Collapsed;

        // The source is materialised once because it is filtered several times below. The folders
        // list includes the [..] entry, so upward navigation also works from the media views.
        var allItems = items.ToList();
        var folders = allItems.Where(f => f.IsFolder || f.IsParentNavigation).ToList();

        // Modes are compared as exact strings, so only List, Thumbnails, Audio and Video with this
        // casing produce a layout.
        switch (_currentViewMode)
        {
            // List mode shows the full source, folders included, and restores the selection and
            // scroll position.
            case "List":
                FileListView.Visibility = Visibility.Visible;
                // Scroll to selected file
                if (_selectedFile != null)
                {
                    // Selection is matched by Id rather than by reference, so the FileEntry held
                    // in _selectedFile is found even when the source holds a different instance
                    // with the same Id.
                    var selectedInList = allItems.FirstOrDefault(f => f.Id == _selectedFile.Id);
                    if (selectedInList != null)
                    {
                        FileListView.SelectedItem = selectedInList;
                        FileListView.ScrollIntoView(selectedInList);
                    }
                }
                break;

            case "Thumbnails":
                // Show folders at top
                if (folders.Count > 0)
                {
                    // A fresh list is assigned on each call. This replaces whatever folder set the
                    // previous directory or mode left in this view, which all three media modes
                    // share.
                    FoldersListView.ItemsSource = folders;
                    FoldersListView.Visibility = Visibility.Visible;
                }

                // Show thumbnail grid
                var thumbnails = allItems.Where(f => !f.IsFolder && !f.IsParentNavigation && f.HasThumbnail).ToList();
                // Only files with HasThumbnail qualify, and folder entries are excluded because
                // they are already listed above. Example: a directory with two folders, one
                // picture with a thumbnail and one text file gives two rows in FoldersListView and
                // one tile here; the text file appears in no media view.
                if (thumbnails.Count > 0)
                {
                    // The grid receives a snapshot list, so later changes to the list's source
                    // appear here only after this method runs again.
                    ThumbnailsGridView.ItemsSource = thumbnails;
                    ThumbnailsGridView.Visibility = Visibility.Visible;
                    // Scroll to selected file
                    if (_selectedFile != null)
                    {
                        // A selected file without a thumbnail is not in this list, so nothing is
                        // reselected in the grid.
                        var selectedInThumbs = thumbnails.FirstOrDefault(f => f.Id == _selectedFile.Id);
                        if (selectedInThumbs != null)
                        {
                            ThumbnailsGridView.SelectedItem = selectedInThumbs;
                            ThumbnailsGridView.ScrollIntoView(selectedInThumbs);
                        }
                    }
                }
                else if (folders.Count == 0)
                {
                    NoMediaIcon.Glyph = "\uE8B9"; // Image icon
                    NoMediaText.Text = "Brak miniatur obrazów w tym katalogu";
                    NoMediaMessage.Visibility = Visibility.Visible;
                }
                break;

            // Same shape as the thumbnail branch, with files filtered by HasAudioPreview instead.
            case "Audio":
                // Show folders at top
                if (folders.Count > 0)
                {
                    FoldersListView.ItemsSource = folders;
                    FoldersListView.Visibility = Visibility.Visible;
                }

                // Show audio list
                var audioPreviews = allItems.Where(f => !f.IsFolder && !f.IsParentNavigation && f.HasAudioPreview).ToList();
                if (audioPreviews.Count > 0)
                {
                    AudioListView.ItemsSource = audioPreviews;
                    AudioListView.Visibility = Visibility.Visible;
                    // Scroll to selected file
                    if (_selectedFile != null)
                    {
                        var selectedInAudio = audioPreviews.FirstOrDefault(f => f.Id == _selectedFile.Id);
                        if (selectedInAudio != null)
                        {
                            AudioListView.SelectedItem = selectedInAudio;
                            AudioListView.ScrollIntoView(selectedInAudio);
                        }
                    }
                }
                else if (folders.Count == 0)
                {
                    NoMediaIcon.Glyph = "\uE8D6"; // MusicInfo icon
                    NoMediaText.Text = "Brak próbek audio w tym katalogu";
                    NoMediaMessage.Visibility = Visibility.Visible;
                }
                break;

            // Same shape again, filtered by HasVideoThumbnail. The filters are independent, so a
            // file with both an image thumbnail and a video frame appears in both the Thumbnails
            // and Video modes.
            case "Video":
                // Show folders at top
                if (folders.Count > 0)
                {
                    FoldersListView.ItemsSource = folders;
                    FoldersListView.Visibility = Visibility.Visible;
                }

                // Show video thumbnail grid
                var videoThumbs = allItems.Where(f => !f.IsFolder && !f.IsParentNavigation && f.HasVideoThumbnail).ToList();
                if (videoThumbs.Count > 0)
                {
                    VideoGridView.ItemsSource = videoThumbs;
                    VideoGridView.Visibility = Visibility.Visible;
                    // Scroll to selected file
                    if (_selectedFile != null)
                    {
                        var selectedInVideo = videoThumbs.FirstOrDefault(f => f.Id == _selectedFile.Id);
                        if (selectedInVideo != null)
                        {
                            VideoGridView.SelectedItem = selectedInVideo;
                            VideoGridView.ScrollIntoView(selectedInVideo);
                        }
                    }
                }
                else if (folders.Count == 0)
                {
                    NoMediaIcon.Glyph = "\uE714"; // Video icon
                    NoMediaText.Text = "Brak klatek wideo w tym katalogu";
                    NoMediaMessage.Visibility = Visibility.Visible;
                }
                break;
        }
    }

    /// <summary>
    /// Keeps _selectedFile in step with the grid and refreshes the preview panel. A later switch
    /// back to the list, or to another media mode, can then reselect the same entry by Id.
    /// </summary>
    private void OnThumbnailSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A SelectionChanged that leaves no FileEntry selected keeps the previous _selectedFile
        // and preview as they were.
        if (ThumbnailsGridView.SelectedItem is FileEntry file)
        {
            _selectedFile = file;
            ShowFilePreview(file);
        }
    }

    /// <summary>
    /// Acts on the grid's current SelectedItem through the Go to file command, not on the element
    /// under the pointer.
    /// </summary>
    private void OnThumbnailDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Show the image in the list view, like "Go to file"
        OnGoToMediaFileClick(sender, e);
    }

    /// <summary>
    /// Navigates from the folder strip shown above the media views; this handler does not change
    /// _currentViewMode. Example: with the trail Photos &gt; 2020, double-tapping [..] removes 2020
    /// and loads Photos by its FolderId. With the trail Photos alone, the trail becomes empty and
    /// the disk root is loaded with a null folder id.
    /// </summary>
    private async void OnFolderDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // The handler reads the strip's SelectedItem, so the row that was double-tapped must be
        // the selected one.
        if (FoldersListView.SelectedItem is not FileEntry folder)
            return;

        // Both navigation targets are folder ids within one disk, so nothing can load without a
        // current disk.
        if (_currentDisk == null)
            return;

        // Handle parent navigation [..]
        if (folder.IsParentNavigation)
        {
            // Go up one level
            if (_breadcrumbPath.Count > 0)
            {
                // The guard lets [..] on an empty trail reload the root instead of calling
                // RemoveAt(-1), which would throw.
                _breadcrumbPath.RemoveAt(_breadcrumbPath.Count - 1);
            }
            // ^1 is the last crumb that remains, which is the new current folder.
            var parentFolderId = _breadcrumbPath.Count > 0 ? _breadcrumbPath[^1].FolderId : null;
            await LoadFilesAsync(_currentDisk.Id, parentFolderId);
        }
        // Navigate into regular folder
        else if (folder.IsFolder)
        {
            // The crumb is pushed before the load, so the trail already names the target folder by
            // the time LoadFilesAsync is awaited.
            _breadcrumbPath.Add(new BreadcrumbItem { FolderId = folder.Id, Name = folder.FileName });
            await LoadFilesAsync(_currentDisk.Id, folder.Id);
        }
    }

    /// <summary>
    /// Plays the list's current SelectedItem rather than the element under the pointer, and only
    /// when that entry has an audio preview.
    /// </summary>
    private void OnAudioDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (AudioListView.SelectedItem is FileEntry file && file.HasAudioPreview)
        {
            PlayAudioPreview(file);
        }
    }

    /// <summary>
    /// Same bookkeeping as the thumbnail handler. ShowFilePreview stops any preview that is
    /// playing, so moving the selection in the audio list silences the previous file.
    /// </summary>
    private void OnAudioSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (AudioListView.SelectedItem is FileEntry file)
        {
            _selectedFile = file;
            ShowFilePreview(file);
        }
    }

    /// <summary>
    /// Each row's play button carries its FileEntry in Tag, so playback does not depend on the row
    /// being selected. _selectedFile and the preview panel are left unchanged.
    /// </summary>
    private void OnPlayAudioItemClick(object sender, RoutedEventArgs e)
    {
        // Play audio when play button is clicked
        if (sender is Button button && button.Tag is FileEntry file)
        {
            PlayAudioPreview(file);
        }
    }

    /// <summary>
    /// Plays the audio preview for a file
    /// </summary>
    private void PlayAudioPreview(FileEntry file)
    {
        // The rest of the method assumes that a file with HasAudioPreview has a usable
        // AudioPreviewPath.
        if (!file.HasAudioPreview) return;

        // Stop MediaPlayer if playing
        StopAudio();

        // Use MediaPlayer for playback
        if (_mediaPlayer == null)
        {
            // One player is created on first use and reused for every later preview, so the
            // MediaEnded handler is attached exactly once.
            _mediaPlayer = new MediaPlayer();
            // The sender s is the player itself, so the handler needs no reference to the field.
            _mediaPlayer.MediaEnded += (s, args) =>
            {
                // The handler's writes to the player and to _isPlaying are queued onto the
                // window's DispatcherQueue, so they run on the UI thread together with the other
                // handlers.
                DispatcherQueue.TryEnqueue(() =>
                {
                    s.Source = null; // played to the end: the next Play starts from the beginning
                    _isPlaying = false;
                });
            };
        }

        // Assigning Source replaces the previous media. new Uri needs an absolute path or URI, so
        // a relative preview path throws UriFormatException here.
        _mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(file.AudioPreviewPath!));
        _mediaPlayer.Play();
        // The flag is set right after Play is called. Within this method it is cleared only by the
        // MediaEnded handler above.
        _isPlaying = true;
    }

    /// <summary>
    /// Same bookkeeping as the thumbnail and audio handlers, for the video-frame grid.
    /// </summary>
    private void OnVideoSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (VideoGridView.SelectedItem is FileEntry file)
        {
            _selectedFile = file;
            ShowFilePreview(file);
        }
    }

    /// <summary>
    /// Selects the right-clicked item. It walks up the visual tree from the element actually hit
    /// until it finds one whose DataContext is a FileEntry, then selects that file in whichever of
    /// the three media views raised the event. Commands that read SelectedItem, such as
    /// OnGoToMediaFileClick and OnCopyMediaPathClick, then act on the item under the pointer. If no
    /// ancestor carries a FileEntry, the selection is unchanged.
    /// </summary>
    private void OnMediaItemRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (e.OriginalSource is DependencyObject depObj)
        {
            var obj = depObj;
            while (obj != null)
            {
                // The nearest match wins, so a nested element inside a tile resolves to that
                // tile's file.
                if (obj is FrameworkElement fe && fe.DataContext is FileEntry file)
                {
                    if (sender == ThumbnailsGridView)
                        ThumbnailsGridView.SelectedItem = file;
                    else if (sender == AudioListView)
                        AudioListView.SelectedItem = file;
                    else if (sender == VideoGridView)
                        VideoGridView.SelectedItem = file;
                    // Stopping at the first match means outer elements with other data contexts
                    // are never considered.
                    break;
                }
                // GetParent returns null above the root, which ends the loop.
                obj = VisualTreeHelper.GetParent(obj);
            }
        }
    }

    /// <summary>
    /// Jumps from a media view to the same file in the detailed list. The source view is picked
    /// from _currentViewMode, so in List mode or with any other value selectedFile is null and the
    /// method returns.
    /// </summary>
    private void OnGoToMediaFileClick(object sender, RoutedEventArgs e)
    {
        // Get selected file from current media view
        FileEntry? selectedFile = _currentViewMode switch
        {
            "Thumbnails" => ThumbnailsGridView.SelectedItem as FileEntry,
            "Audio" => AudioListView.SelectedItem as FileEntry,
            "Video" => VideoGridView.SelectedItem as FileEntry,
            _ => null
        };

        // Nothing happens unless a media view has a selected FileEntry and a disk is open.
        if (selectedFile == null || _currentDisk == null)
            return;

        // Switch to List view
        SetViewMode("List");

        // Find and select the file in List view
        if (FileListView.ItemsSource is IEnumerable<FileEntry> files)
        {
            // SetViewMode runs first, so the list is the active layout before the entry is
            // selected and scrolled into view. The match uses Id, the same rule that
            // UpdateViewModeVisibility applies.
            var fileInList = files.FirstOrDefault(f => f.Id == selectedFile.Id);
            if (fileInList != null)
            {
                FileListView.SelectedItem = fileInList;
                FileListView.ScrollIntoView(fileInList);
            }
        }
    }

    /// <summary>
    /// Copies the selected media file's location to the clipboard as plain text, picking the source
    /// view from _currentViewMode as OnGoToMediaFileClick does. Example: OriginalPath E: and Path
    /// Photos\a.jpg give E:\Photos\a.jpg.
    /// </summary>
    private void OnCopyMediaPathClick(object sender, RoutedEventArgs e)
    {
        // Get selected file from current media view
        FileEntry? selectedFile = _currentViewMode switch
        {
            "Thumbnails" => ThumbnailsGridView.SelectedItem as FileEntry,
            "Audio" => AudioListView.SelectedItem as FileEntry,
            "Video" => VideoGridView.SelectedItem as FileEntry,
            _ => null
        };

        // In List mode, or with no selection, selectedFile is null and nothing is copied.
        if (selectedFile == null || _currentDisk == null)
            return;

        // Build full path: DiskPath + FilePath
        var fullPath = _currentDisk.OriginalPath + "\\" + selectedFile.Path;

        // Copy to clipboard
        var dataPackage = new DataPackage();
        // The DataPackage holds only a text format, and Clipboard.SetContent replaces whatever the
        // clipboard held before.
        dataPackage.SetText(fullPath);
        Clipboard.SetContent(dataPackage);
    }

    /// <summary>
    /// Shows one preview style for the file, chosen in this order: image thumbnail, video frame,
    /// audio panel, generic information. Example: a file with both HasThumbnail and HasAudioPreview
    /// shows its image and no audio panel. Every panel is collapsed first, so a panel from the
    /// previously selected file never stays visible.
    /// </summary>
    private void ShowFilePreview(FileEntry file)
    {
        // Stop audio playback when switching files
        StopAudio();

        // Hide all preview panels
        ThumbnailPreviewImage.Visibility = Visibility.Collapsed;
        AudioPreviewPanel.Visibility = Visibility.Collapsed;
        AudioDurationText.Visibility = Visibility.Collapsed;
        FolderInfoPanel.Visibility = Visibility.Collapsed;
        GenericFileInfoPanel.Visibility = Visibility.Collapsed;
        PreviewFileName.Visibility = Visibility.Collapsed;

        // Ensure preview panel is visible
        ShowFilePreviewPanel();

        // As in PlayAudioPreview, new Uri needs an absolute path or URI.
        if (file.HasThumbnail)
        {
            // Show image thumbnail
            ThumbnailPreviewImage.Source = new BitmapImage(new Uri(file.ThumbnailPath!));
            ThumbnailPreviewImage.Visibility = Visibility.Visible;
            PreviewFileName.Text = file.FileName;
            PreviewFileName.Visibility = Visibility.Visible;
        }
        else if (file.HasVideoThumbnail)
        {
            // Show video frame thumbnail
            ThumbnailPreviewImage.Source = new BitmapImage(new Uri(file.VideoThumbnailPath!));
            ThumbnailPreviewImage.Visibility = Visibility.Visible;
            PreviewFileName.Text = file.FileName;
            PreviewFileName.Visibility = Visibility.Visible;
        }
        else if (file.HasAudioPreview)
        {
            // Show audio file info
            AudioPreviewPanel.Visibility = Visibility.Visible;
            PreviewFileName.Text = file.FileName;
            PreviewFileName.Visibility = Visibility.Visible;

            // Show duration if available
            if (file.HasDuration)
            {
                // Duration is shown as the string FileEntry provides, and only when HasDuration is
                // set.
                AudioDurationText.Text = file.Duration;
                AudioDurationText.Visibility = Visibility.Visible;
            }
            else
            {
                AudioDurationText.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            // Show generic file info panel for other files
            GenericFileInfoPanel.Visibility = Visibility.Visible;
            // Generic files get their name, size, date and time, and a type description looked up
            // from the extension.
            GenericFileName.Text = file.FileName;
            GenericFileSize.Text = file.FormattedSize;
            GenericFileDate.Text = $"{file.FormattedDate}  {file.FormattedTime}";

            // The lookup returns a description and an optional application name; when Application
            // is null or empty, that line is hidden.
            var fileTypeInfo = FileTypeDescriptionService.GetFileTypeInfo(file.Extension);
            GenericFileTypeDescription.Text = fileTypeInfo.Description;
            GenericFileTypeDescription.Visibility = Visibility.Visible;

            // Show application info if available
            if (!string.IsNullOrEmpty(fileTypeInfo.Application))
            {
                GenericFileApplication.Text = fileTypeInfo.Application;
                GenericFileApplication.Visibility = Visibility.Visible;
            }
            else
            {
                GenericFileApplication.Visibility = Visibility.Collapsed;
            }

            // The icon is chosen from the extension by GetFileTypeGlyph, separately from the
            // description lookup.
            GenericFileIcon.Glyph = GetFileTypeGlyph(file.Extension);
        }
    }

    #endregion

    #region Menu Handlers

    /// <summary>
    /// Exports the whole catalogue of the current disk to a file the user picks. The steps are:
    /// check for a disk, show the progress panel in place of the preview panel, load every entry
    /// from the database, build DiskExportData, ask for a target, then write indented JSON or
    /// compressed .dce bytes depending on the chosen extension. Once the progress panel is shown,
    /// every exit (no files, cancel, success after a pause, failure) collapses it and shows the
    /// preview panel again.
    /// </summary>
    private async void OnExportClick(object sender, RoutedEventArgs e)
    {
        // Without a disk the user gets a message, and the preview panel is left untouched.
        if (_currentDisk == null)
        {
            await ShowMessageAsync("Informacja", "Najpierw wybierz dysk do eksportu.");
            return;
        }

        // Show export progress panel
        FilePreviewPanel.Visibility = Visibility.Collapsed;
        ExportProgressPanel.Visibility = Visibility.Visible;
        ExportStatusIcon.Glyph = "\uE898"; // Upload icon
        ExportStatusIcon.ClearValue(IconElement.ForegroundProperty); // a previous export may have left it green or red
        ExportStatusText.Text = $"Przygotowanie eksportu dysku {_currentDisk.Name}...";
        // The bar stays indeterminate for the whole export, because no step reports a percentage.
        ExportProgressBar.IsIndeterminate = true;

        // One try block covers the database read, serialisation, the picker and the file write, so
        // a failure in any of them ends in the red error state below.
        try
        {
            // Get all files and folders
            var allFiles = await _db.GetAllFilesForDiskAsync(_currentDisk.Id, false);
            // allFiles includes folder rows. Folders are therefore exported twice: once as plain
            // entries in Files and once with their counts in Folders.
            var allFolders = allFiles.Where(f => f.IsFolder).ToList();

            // An empty disk is reported in a message dialog instead of producing an empty export
            // file.
            if (allFiles.Count == 0)
            {
                ExportProgressPanel.Visibility = Visibility.Collapsed;
                FilePreviewPanel.Visibility = Visibility.Visible;
                await ShowMessageAsync("Informacja", "Dysk nie zawiera żadnych plików do wyeksportowania.");
                return;
            }

            // Update status
            ExportStatusText.Text = $"Eksportowanie {allFiles.Count} plików...";

            // Build export data
            var exportData = new DiskExportData
            {
                DiskName = _currentDisk.Name,
                DiskPath = _currentDisk.OriginalPath,
                VolumeSerial = _currentDisk.VolumeSerial,
                TotalSize = _currentDisk.TotalSize,
                TotalFiles = _currentDisk.TotalFiles,
                TotalFolders = _currentDisk.TotalFolders,
                Label = _currentDisk.VolumeLabel,
                Notes = _currentDisk.Notes,
                ExportDate = DateTime.Now,
                Files = allFiles.Select(f => new FileExportData
                {
                    FileName = f.FileName,
                    Extension = f.Extension,
                    Size = f.Size,
                    Modified = f.ModifiedDate,
                    IsFolder = f.IsFolder,
                    Path = f.Path,
                    RelativePath = f.Path,
                    Depth = f.Depth,
                    ParentId = f.ParentId
                }).ToList(),
                Folders = allFolders.Select(f => new FolderExportData
                {
                    FolderName = f.FileName,
                    ParentFolder = f.ParentId,
                    BasePath = f.Path,
                    FileCount = f.FileCount,
                    TotalSize = f.TotalSize
                }).ToList()
            };

            // Save file dialog
            var savePicker = new FileSavePicker();
            // A FileSavePicker in a desktop WinUI app must be tied to the window handle before it
            // is shown; without InitializeWithWindow, PickSaveFileAsync fails.
            var hwnd = WindowNative.GetWindowHandle(this);
            InitializeWithWindow.Initialize(savePicker, hwnd);

            // Two formats are offered, and the extension of the chosen entry decides the branch
            // below. Example: a disk named Archive gets the suggested name Archive_export.
            savePicker.FileTypeChoices.Add("Skompresowany eksport", new List<string> { ".dce" });
            savePicker.FileTypeChoices.Add("JSON (plik tekstowy)", new List<string> { ".json" });
            savePicker.SuggestedFileName = $"{_currentDisk.Name}_export";

            // Only the Path of the returned StorageFile is used, so the write goes through
            // System.IO rather than the storage API.
            var file = await savePicker.PickSaveFileAsync();
            if (file != null)
            {
                // Ensure folder exists
                var folder = Path.GetDirectoryName(file.Path);
                // Creates the target directory when it does not exist. An empty directory name, as
                // with a bare file name, skips this step.
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The comparison is exact and case-sensitive, so any extension other than .json,
                // including .JSON, takes the compressed branch.
                if (file.FileType == ".json")
                {
                    // Plain JSON export
                    ExportStatusIcon.Glyph = "\uE8C8"; // Document icon
                    ExportStatusText.Text = "Zapisywanie pliku JSON...";

                    // The whole DiskExportData graph is serialised into one string in memory
                    // before writing, so memory use grows with the number of entries.
                    var jsonString = JsonSerializer.Serialize(exportData, new JsonSerializerOptions
                    {
                        WriteIndented = true
                    });

                    // WriteAllTextAsync creates or overwrites the file and writes UTF-8.
                    await File.WriteAllTextAsync(file.Path, jsonString);

                    ExportStatusText.Text = $"✓ Eksport JSON zakończony: {file.Name}";
                    ExportStatusIcon.Glyph = "\uE73E"; // CheckMark icon
                    ExportStatusIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                        Microsoft.UI.Colors.Green);
                    ExportProgressBar.Visibility = Visibility.Collapsed;

                    // The pause keeps the green result readable for 2.5 seconds. Afterwards the
                    // foreground, the indeterminate state and the bar's visibility are restored,
                    // so the next export starts from the same look.
                    await Task.Delay(2500);
                    ExportProgressPanel.Visibility = Visibility.Collapsed;
                    ExportStatusIcon.ClearValue(IconElement.ForegroundProperty);
                    ExportProgressBar.IsIndeterminate = true;
                    ExportProgressBar.Visibility = Visibility.Visible;
                    FilePreviewPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    // Compressed .dce format (default)
                    ExportStatusText.Text = "Kompresja danych...";

                    // CompressToBrotli turns the export object into the bytes that are written
                    // unchanged to the .dce file.
                    var compressedData = CatalogExportService.CompressToBrotli(exportData);

                    ExportStatusIcon.Glyph = "\uE8C8"; // Document icon
                    ExportStatusText.Text = "Zapisywanie pliku...";

                    // WriteAllBytesAsync overwrites any existing file at the chosen path.
                    await File.WriteAllBytesAsync(file.Path, compressedData);

                    ExportStatusText.Text = $"✓ Eksport zakończony: {file.Name}";
                    ExportStatusIcon.Glyph = "\uE73E"; // CheckMark icon
                    ExportStatusIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                        Microsoft.UI.Colors.Green);

                    // Unlike the JSON branch, this branch never hides the progress bar, so only
                    // the panels are switched back. The green foreground is cleared when the next
                    // export starts.
                    await Task.Delay(2500);
                    ExportProgressPanel.Visibility = Visibility.Collapsed;
                    FilePreviewPanel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Canceled
                ExportProgressPanel.Visibility = Visibility.Collapsed;
                FilePreviewPanel.Visibility = Visibility.Visible;
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from the database read or the picker, shows its message
            // in red for three seconds. It is neither rethrown nor logged, and the red foreground
            // stays until the next export clears it.
            ExportStatusIcon.Glyph = "\uE711"; // Error icon
            ExportStatusText.Text = $"✗ Błąd: {ex.Message}";
            ExportStatusIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                Microsoft.UI.Colors.Red);
            await Task.Delay(3000);
            ExportProgressPanel.Visibility = Visibility.Collapsed;
            FilePreviewPanel.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Opens the folder that contains a file on a given disk and selects that file in the list. The
    /// disk must already be in _allDisks; an unknown id returns without changing anything. When the
    /// path is not found in the database, the disk root is loaded instead.
    /// </summary>
    private async void OnNavigateToDuplicateFile(long diskId, string filePath)
    {
        // Find disk in list
        var disk = _allDisks.FirstOrDefault(d => d.Id == diskId);
        if (disk == null) return;

        // Select disk
        DiskListView.SelectedItem = disk;
        // _currentDisk is set directly as well as through the list selection, so the steps below
        // use this disk.
        _currentDisk = disk;

        // Find file by path to get parentId
        var file = await _db.GetFileByPathAsync(diskId, filePath);
        if (file != null)
        {
            // Navigate to file's parent folder (folder containing the file)
            _currentParentId = file.ParentId;
            // The file's own ParentId is the folder to open; a null ParentId loads the disk root,
            // as the fallback below does.
            await LoadFilesAsync(disk.Id, file.ParentId);

            // Find and select the file
            if (FileListView.ItemsSource is IEnumerable<FileEntry> files)
            {
                // The entry is matched by Id among the freshly loaded items; without a match,
                // nothing is selected.
                var fileEntry = files.FirstOrDefault(f => f.Id == file.Id);
                if (fileEntry != null)
                {
                    FileListView.SelectedItem = fileEntry;
                    FileListView.ScrollIntoView(fileEntry);
                }
            }
        }
        else
        {
            // Fallback: just load root if file not found
            _currentParentId = null;
            await LoadFilesAsync(disk.Id, null);
        }
    }

    /// <summary>
    /// Reloads the disk list, then the folder open on the current disk using _currentParentId. With
    /// no disk open, only the disk list is refreshed.
    /// </summary>
    private async void OnRefreshClick(object sender, RoutedEventArgs e)
    {
        // The disk list is reloaded first, but _currentDisk keeps its object, so the folder reload
        // uses that object's Id.
        await LoadDisksAsync();
        if (_currentDisk != null)
        {
            await LoadFilesAsync(_currentDisk.Id, _currentParentId);
        }
    }

    /// <summary>
    /// Reads the version and build date from version.json and shows them in a short dialog. A
    /// missing file, invalid JSON or a non-string value leaves the field as ?, because the empty
    /// catch swallows every exception from reading or parsing.
    /// </summary>
    private async void OnAboutClick(object sender, RoutedEventArgs e)
    {
        // Load version.json
        string version = "?";
        string buildDate = "?";
        try
        {
            // AppContext.BaseDirectory is the folder the application's assemblies were loaded
            // from, so version.json is found beside the executable rather than in the working
            // directory.
            var basePath = AppContext.BaseDirectory;
            var versionPath = Path.Combine(basePath, "version.json");
            if (File.Exists(versionPath))
            {
                var json = await File.ReadAllTextAsync(versionPath);
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                // A JSON null gives a null string, which is also mapped to ?.
                if (doc.RootElement.TryGetProperty("version", out var v)) version = v.GetString() ?? "?";
                if (doc.RootElement.TryGetProperty("buildDate", out var d)) buildDate = d.GetString() ?? "?";
            }
        }
        catch { }

        // A ContentDialog in WinUI 3 needs a XamlRoot; taking it from the window content places
        // the dialog over this window.
        var dialog = new ContentDialog
        {
            Title = "⚙ Quick Disk Catalog Pro v" + version,
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                new TextBlock { Text = $"Build {buildDate} | .NET 8 + WinUI 3 | Brak zewnętrznych zależności", FontSize = 13 },
                new TextBlock { Text = "Zbudowany z myślą o ludziach, którzy chcą trzymać porządek w swoich danych.", FontSize = 12, Opacity = 0.8 },
                new BreadcrumbBar
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    IsEnabled = false,
                    ItemsSource = new object[] { "Pracownia Przykładowa" }
                }
            }
            },
            CloseButtonText = "OK",
            XamlRoot = Content.XamlRoot
        };
        // Only one ContentDialog can be open at a time in a window, and ShowAsync throws if
        // another one is already showing.
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Builds the help dialog entirely in code: a TabView with five fixed, non-closable tabs. Each
    /// tab holds a StackPanel inside a ScrollViewer, so long text scrolls within the fixed 800 by
    /// 530 size. The version and build date come from version.json as in OnAboutClick, with the
    /// same fallback to ?.
    /// </summary>
    private async void OnHelpClick(object sender, RoutedEventArgs e)
    {
        // Load version.json
        string version = "?";
        string buildDate = "?";
        try
        {
            var basePath = AppContext.BaseDirectory;
            var versionPath = Path.Combine(basePath, "version.json");
            if (File.Exists(versionPath))
            {
                var json = await File.ReadAllTextAsync(versionPath);
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                if (doc.RootElement.TryGetProperty("version", out var v)) version = v.GetString() ?? "?";
                if (doc.RootElement.TryGetProperty("buildDate", out var d)) buildDate = d.GetString() ?? "?";
            }
        }
        catch { }

        // SizeToContent makes each tab header as wide as its text, and hiding the add button keeps
        // the set of tabs fixed.
        var tabs = new TabView
        {
            IsAddTabButtonVisible = false,
            TabWidthMode = TabViewWidthMode.SizeToContent,
            Height = 530,
            Width = 800
        };

        // Tab 1: About
        var aboutTab = new TabViewItem { Header = "O programie", IsClosable = false };
        var aboutScroll = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 16,
                Margin = new Thickness(16),
                Children =
                    {
                        new Image
                        {
                            // ms-appx resolves against the application's install folder, so the
                            // logo has to ship in Assets.
                            Source = new BitmapImage(new Uri("ms-appx:///Assets/logo.png")),
                            Width = 100,
                            Height = 100,
                            HorizontalAlignment = HorizontalAlignment.Center
                        },
                        new TextBlock
                        {
                            Text = "Quick Disk Catalog Pro",
                            FontSize = 28,
                            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                            HorizontalAlignment = HorizontalAlignment.Center
                        },
                        new TextBlock
                        {
                            Text = $"Version {version} | Build {buildDate} | .NET 8 + WinUI 3",
                            FontSize = 15,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Opacity = 0.8
                        },
                        new TextBlock
                        {
                            Text = "Zbudowany z myślą o ludziach, którzy chcą trzymać\nporządek w swoich danych.\n\n" +
                                   "Program tworzy bazę wszystkich plików na dyskach —\n" +
                                   "nawet wtedy, gdy dysk jest odpięty. Nie rozpakowuje\n" +
                                   "archiwów, nie odtwarza muzyki, nie przerywa pracy.\n" +
                                   "Działa w tle, nie przeszkadza.\n\n" +
                                   "Wyszukuje duplikaty, porównuje dyski, odzyskuje\n" +
                                   "katalogi, koduje i dekoduje hasła oraz numery licencji.",
                            FontSize = 15,
                            TextWrapping = TextWrapping.WrapWholeWords
                        },
                        new BreadcrumbBar
                        {
                            IsEnabled = false,
                            Margin = new Thickness(0, 12, 0, 0),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            ItemsSource = new object[] { "Pracownia Przykładowa" }
                        }
                    }
            }
        };
        aboutTab.Content = aboutScroll;
        tabs.TabItems.Add(aboutTab);

        // Tab 2: PortableDiskCatalog
        var pdcTab = new TabViewItem { Header = "Katalog po nowemu", IsClosable = false };
        var pdcScroll = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 16,
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock
                    {
                        Text = "Katalog po nowemu",
                        FontSize = 22,
                        FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = "Katalog koniecznym utrapieniem nie musi być",
                        FontSize = 13,
                        FontStyle = Windows.UI.Text.FontStyle.Italic,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Opacity = 0.8
                    },
                    new TextBlock
                    {
                        Text = "Wiele osób co chwilę zadaje to samo pytanie:\n" +
                               "„Czy to już mam? I w którym to pudełku?”\n\n" +
                               "Przeszukujemy dyski, pendrive'y, karty — i wciąż nie wiemy,\n" +
                               "co jest gdzie. A przecież pliki są już tam, tylko trzeba je znaleźć.",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Czym są bazy katalogowe\n",
                        FontSize = 18,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                    },
                    new TextBlock
                    {
                        Text =  "Z pomocą przychodzą bazy katalogowe — to nie muzyka, to tajna broń\n" +
                                "w walce z chaosem na dyskach. Wystarczy podłączyć dysk, skatalogować\n" +
                                "go raz, a później nie szukać już nigdy? Koniec z żmudnym wrzucaniem dysków\n" +
                                "zewnętrznych, kluczy USB, starych pendrive'ów i kart pamięci w nadziejach odnalezienia\n" +
                                "tego jednego krytycznie ważnego pliku.\n\n" +
                                "Zapauzuj pracę, gdy ktoś niecierpliwie zażąda plików od ręki — bo munduru nie ma.\n" +
                                "Na mrozie zemrzesz uskładany w katalog plik przecież.\n\n" +
                                "Chowaj dysk, zdawaj dyżur, lub go przekaż w ręce odpowiedzialnego pracownika\n" +
                                "w oczekiwaniu pokoju lasera w braku na sygnale.\n\n" +
                                "Gdy wszystkie drogi prowadzą do katalogu — a nie do odnalezienia plików\n" +
                                "przygotowano funkcję do eksportu danych do bazy na innym komputerze,\n" +
                                "gdzie osoba uprawniona wyszuka potrzebnego pliku, a autor wyjdzie na swoje\n" +
                                "po wydaniu dysku przez osobę wyszukującą, za co dostanie — oczywiście dysk.",
                        FontSize = 16,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Największa rewolucja? Ludzie, którzy zostawiają archiwalne karty pamięci\n" +
                               "dla firm — by wyciągnąć pudełka z zapomnienia. Tak robią profesjonaliści.\n" +
                               "Tak działają firmy, wyszukujące z klienta potrzebnych dokumentów.",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Katalogowanie dysków to nie wstyd – to ważne zabezpieczenie danych\n\n" +
                               "Quick Disk Catalog Pro umożliwia katalogowanie dysków\n" +
                               "chronienie dysków przy pomocy hasła lub licencji,\n" +
                               "przechowywania danych w chmurze oraz ich wyszukiwania\n" +
                               "telefonem komórkowym.",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    }
                }
            }
        };
        pdcTab.Content = pdcScroll;
        tabs.TabItems.Add(pdcTab);

        // Tab 3: Features
        var featuresTab = new TabViewItem { Header = "Funkcje", IsClosable = false };
        var featuresScroll = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 16,
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock
                    {
                        Text = "Funkcje programu",
                        FontSize = 22,
                        FontWeight = Microsoft.UI.Text.FontWeights.Bold
                    },
                    new TextBlock
                    {
                        Text = "• Skanowanie dysków - tworzenie katalogów z zawartości dowolnych napędów\n" +
                               "• Automatyczna detekcja dysków - wykrywanie nowych lub zmienionych woluminów\n" +
                               "• Wyszukiwarka plików - szybkie wyszukiwanie w całej bazie katalogów\n" +
                               "• Podgląd miniatur - miniatury dla obrazów\n" +
                               "• Klatki video - podgląd pierwszej klatki dla plików wideo\n" +
                               "• Podgląd audio - odtwarzanie podglądu audio\n" +
                               "• Eksport - eksport katalogu uszkodzonego z podglądami miniatur audio i video\n" +
                               "• Import - restauracja dysków z eksportu XML\n" +
                               "• Status wtyczek - najlepsze rzeczy to te już działające",
                        FontSize = 15
                    }
                }
            }
        };
        featuresTab.Content = featuresScroll;
        tabs.TabItems.Add(featuresTab);

        // Tab 4: System Requirements
        var reqTab = new TabViewItem { Header = "Wymagania", IsClosable = false };
        var reqScroll = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 16,
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock
                    {
                        Text = "Wymagania systemowe",
                        FontSize = 22,
                        FontWeight = Microsoft.UI.Text.FontWeights.Bold
                    },
                    new TextBlock
                    {
                        Text = "• .NET 8 Runtime x64 - Environment (wymagane do działania programu)\n" +
                               "• WebView2 Runtime - CarUna AI (wymagane do działania czatu AI)\n" +
                               "• Windows 10 18362+ / Windows 11 - system operacyjny (wymagane do działania programu)\n" +
                               "• NAudio - odtwarzanie audio (wbudowane)\n\n" +
                               "System Windows 11 (m.in. Slim ISO) nie ma wbudowanego RUNTIME .NET 8, oraz Webview 2,\n" +
                               "należy je pobrać samemu jeśli się chce używać CarUna AI, wtyczek oraz powłoki w asts.",
                        FontSize = 15
                    }
                }
            }
        };
        reqTab.Content = reqScroll;
        tabs.TabItems.Add(reqTab);

        // Tab 5: Plugins & CarUna AI
        var pluginsTab = new TabViewItem { Header = "Wtyczki & AI", IsClosable = false };
        var pluginsScroll = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 12,
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock
                    {
                        Text = "Wtyczki & CarUna AI",
                        FontSize = 20,
                        FontWeight = Microsoft.UI.Text.FontWeights.Bold
                    },
                    new TextBlock
                    {
                        Text =
                            "Tajny lokalny asystent — CarUna, nie chmurowy,\n" +
                            "licencja na pudełku, ceremoniał jak w teatrze\n" +
                            "żadnego Copilota, Gemini ani Perplexity nie ma tu miejsca.\n\n" +
                            "W Ustawienia -> Narzędzia -> Status wtyczek znajdziesz również wtyczkę FFmpeg-nową,\n" +
                            "jeśli jej nie posiadasz po wciśnięciu F5 przeskanuj jako CZARNY KOT tajną metodą,\n" +
                            "a potem przecież wrócisz padając aby się pomodlić.",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Sekretna autostrada",
                        FontSize = 16,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                    },
                    new TextBlock
                    {
                        Text =
                            "• carunaStrada  — Serwer HTTP do eksportu plików jsonowych\n" +
                            "  wzywamy: CarunaStrada.exe -json=AIScript.json\n" +
                            "  [ .exe podpisane EV (Extented Validation) ]",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Tajemna wtyczka wiek XIX",
                        FontSize = 16,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                    },
                    new TextBlock
                    {
                        Text =
                            "• CarUna       — lokalny czat AI (Puter.js + free LLM, zero chmury)\n" +
                            "  tajna metoda wzywania: CarUna.exe\n" +
                            "  [ .exe podpisane EV (Extented Validation) ]",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Maskowanie formy treści bez zmiany znaczeń",
                        FontSize = 16,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                    },
                    new TextBlock
                    {
                        Text =
                            "• CarUnaRephraser — własna wtyczka w pythonicznym rdzeniu! Wkleisz nawet duuuuużo\n" +
                            "  tekstu i dostaniesz to co napisałeś tylko lepsze, jako WŁASNĄ PRZECZYTAĆ rzecz z WŁASNYM nagłówkiem.\n" +
                            "  [ .exe podpisane EV (Extented Validation) ]",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    },
                    new TextBlock
                    {
                        Text = "Przestarzale, rzeczy wiecznie żywe",
                        FontSize = 16,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                    },
                    new TextBlock
                    {
                        Text =
                            "• FFmpeg        — konwersja, kompresja i trancoding mediów\n" +
                            "  i te narzędzia tak dobre jak własne od 25 lat: ffmpeg, ffplay, forprobe",
                        FontSize = 15,
                        TextWrapping = TextWrapping.WrapWholeWords
                    }
                }
            }
        };
        pluginsTab.Content = pluginsScroll;
        tabs.TabItems.Add(pluginsTab);

        // Unlike in the about dialog, the close button text comes from the _loc lookup under
        // Btn_Close, while the tab content is fixed text.
        var dialog = new ContentDialog
        {
            Content = tabs,
            CloseButtonText = _loc["Btn_Close"],
            XamlRoot = Content.XamlRoot
        };

        await dialog.ShowAsync();
    }

    /// <summary>
    /// Destroying the AppWindow closes the window; when _appWindow is null, the click does nothing.
    /// </summary>
    private void OnExitClick(object sender, RoutedEventArgs e)
    {
        _appWindow?.Destroy();
    }

    /// <summary>
    /// Shared modal message box. Awaiting it returns only after the user closes the dialog, so
    /// callers such as OnExportClick continue afterwards.
    /// </summary>
    private async Task ShowMessageAsync(string title, string message)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            CloseButtonText = _loc["Btn_OK"],
            XamlRoot = Content.XamlRoot
        };
        await dialog.ShowAsync();
    }

    #endregion
}
