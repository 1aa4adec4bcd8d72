/*
 * Drives the window's breadcrumb bar, file preview pane, audio preview, search and view-mode
 * switching. The current disk, `_breadcrumbPath` (a list of folder id and name pairs from the disk
 * root down) and `_selectedFile` are the state these handlers share. Navigation handlers
 * (double-tap and breadcrumb clicks) first change `_breadcrumbPath`, then call `LoadFilesAsync`
 * with the disk id and the target folder id, where null means the disk root. `UpdateBreadcrumb`
 * redraws the bar from that list. Selection changes stop any playing audio and collapse every
 * preview panel before showing the one that fits the selected entry.
 */
using System.IO;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Pickers;

using ButtonBase = Microsoft.UI.Xaml.Controls.Primitives.ButtonBase;
using Control = Microsoft.UI.Xaml.Controls.Control;
using Slider = Microsoft.UI.Xaml.Controls.Slider;

namespace DiskCatalog.Views;

/// <summary>
/// Główne okno aplikacji
/// </summary>
public sealed partial class MainWindow
{
    #region Breadcrumb

    /// <summary>
    /// Rebuilds the whole bar from `_currentDisk` and `_breadcrumbPath`. For a path of [Music,
    /// Rock], it yields a disk button, a separator, a Music button, a separator, Rock as plain
    /// text, and then the copy button.
    /// </summary>
    private void UpdateBreadcrumb()
    {
        // The children are rebuilt on every call, so without clearing them first, each refresh
        // would append a second copy of the bar.
        BreadcrumbStack.Children.Clear();

        // With no disk selected, only the root label is shown and no copy button is added.
        if (_currentDisk == null)
        {
            // Poziom główny - dysk niewybrany
            var rootText = new TextBlock
            {
                Text = _loc["Label_Files"],
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
            };
            BreadcrumbStack.Children.Add(rootText);
            return;
        }

        // Ścieżka dysku (OriginalPath zawiera oryginalną ścieżkę, np. "E:\")
        string diskPath = _currentDisk.RootPathOrName;

        // The disk name is clickable only when a folder is open below it. Its null Tag tells
        // `OnBreadcrumbClick` to go back to the disk root.
        if (_breadcrumbPath.Count > 0)
        {
            // Mamy katalog - nazwa dysku jako klikalny link
            var diskButton = new Button
            {
                Content = diskPath,
                Tag = null, // null = poziom dysku
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(4, 2, 4, 2)
            };
            diskButton.Click += OnBreadcrumbClick;
            BreadcrumbStack.Children.Add(diskButton);
        }
        else
        {
            // Jesteśmy na głównym poziomie - nazwa dysku jako aktualna pozycja
            var diskText = new TextBlock
            {
                Text = diskPath,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 33, 95, 149))
            };
            BreadcrumbStack.Children.Add(diskText);
        }

        // Dodawanie katalogów do paska nawigacji
        for (int i = 0; i < _breadcrumbPath.Count; i++)
        {
            var item = _breadcrumbPath[i];
            // IsLast is reassigned on every rebuild, because items are pushed and popped between
            // calls and the previous last item may now be in the middle.
            item.IsLast = i == _breadcrumbPath.Count - 1;

            // A separator goes before every folder, including the first one after the disk name.
            var separator = new TextBlock
            {
                Text = "\\",
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Gray)
            };
            BreadcrumbStack.Children.Add(separator);

            // The last item is the folder currently shown, so it is drawn as highlighted text
            // rather than a button.
            if (item.IsLast)
            {
                // Ostatni element - niebieski tekst, nieklikalny
                var text = new TextBlock
                {
                    Text = item.Name,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 33, 95, 149))
                };
                BreadcrumbStack.Children.Add(text);
            }
            else
            {
                // Pozostałe - klikalne
                var button = new Button
                {
                    Content = item.Name,
                    Tag = item.FolderId,
                    Background = new SolidColorBrush(Colors.Transparent),
                    BorderThickness = new Thickness(0),
                    Padding = new Thickness(4, 2, 4, 2)
                };
                button.Click += OnBreadcrumbClick;
                BreadcrumbStack.Children.Add(button);
            }
        }

        // Dodawanie przycisku kopiowania ścieżki
        AddCopyPathButton();
    }

    /// <summary>
    /// Creates a new copy button on each rebuild and stores it in `_copyPathButton`, so the click
    /// handler can swap its content for the confirmation.
    /// </summary>
    private void AddCopyPathButton()
    {
        // Without a disk there is no root to build a path from.
        if (_currentDisk == null)
            return;

        var icon = new FontIcon
        {
            Glyph = "\uE8C8",
            FontSize = 12,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 120, 120, 120)),
            VerticalAlignment = VerticalAlignment.Center
        };

        var label = new TextBlock
        {
            Text = _loc["Breadcrumb_Copy"],
            FontSize = 11,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 100, 100, 100)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0)
        };

        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.Children.Add(icon);
        content.Children.Add(label);

        _copyPathButton = new Button
        {
            Content = content,
            Background = new SolidColorBrush(Colors.Transparent),
            BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 180, 180, 180)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 4, 8, 4),
            Margin = new Thickness(12, 0, 0, 0),
            CornerRadius = new CornerRadius(4)
        };
        _copyPathButton.Click += OnCopyBreadcrumbPathClick;

        ToolTipService.SetToolTip(_copyPathButton, _loc["Breadcrumb_CopyTooltip"]);

        BreadcrumbStack.Children.Add(_copyPathButton);
    }

    /// <summary>
    /// Builds the full path of the open folder, puts it on the clipboard as text, shows a green
    /// confirmation for 1.5 seconds, and then restores the normal icon and label.
    /// </summary>
    private async void OnCopyBreadcrumbPathClick(object sender, RoutedEventArgs e)
    {
        // `_copyPathButton` is null until `AddCopyPathButton` has run at least once.
        if (_currentDisk == null || _copyPathButton == null)
            return;

        // Budowanie pełnej ścieżki
        string fullPath = _currentDisk.RootPathOrName;
        // Each folder name is joined onto the disk root. With a root of "E:\" and crumbs Music and
        // Rock, `Path.Combine` gives "E:\Music\Rock", and it adds no extra separator after a root
        // that already ends with one.
        foreach (var item in _breadcrumbPath)
        {
            fullPath = Path.Combine(fullPath, item.Name);
        }

        var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
        dataPackage.SetText(fullPath);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);

        var successIcon = new FontIcon
        {
            Glyph = "\uE73E",
            FontSize = 12,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 40, 167, 69)),
            VerticalAlignment = VerticalAlignment.Center
        };

        var successLabel = new TextBlock
        {
            Text = _loc["Breadcrumb_Copied"],
            FontSize = 11,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 40, 167, 69)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0)
        };

        var successContent = new StackPanel { Orientation = Orientation.Horizontal };
        successContent.Children.Add(successIcon);
        successContent.Children.Add(successLabel);

        _copyPathButton.Content = successContent;
        _copyPathButton.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 40, 167, 69));

        // The handler yields here and the UI stays responsive. A second click during the wait
        // starts another 1.5-second cycle.
        await Task.Delay(1500);

        // Fresh elements are built for the restored state with the same glyph, sizes and colours
        // as `AddCopyPathButton`, so the button looks as it did before the click.
        var originalIcon = new FontIcon
        {
            Glyph = "\uE8C8",
            FontSize = 12,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 120, 120, 120)),
            VerticalAlignment = VerticalAlignment.Center
        };

        var originalLabel = new TextBlock
        {
            Text = _loc["Breadcrumb_Copy"],
            FontSize = 11,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 100, 100, 100)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0)
        };

        var originalContent = new StackPanel { Orientation = Orientation.Horizontal };
        originalContent.Children.Add(originalIcon);
        originalContent.Children.Add(originalLabel);

        _copyPathButton.Content = originalContent;
        _copyPathButton.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 180, 180, 180));
    }

    /// <summary>
    /// Trims `_breadcrumbPath` so that the clicked crumb becomes its last item, then reloads that
    /// folder. The disk button clears the path entirely.
    /// </summary>
    private async void OnBreadcrumbClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && _currentDisk != null)
        {
            // The boxed long in Tag unboxes to `long?`. The disk button's null Tag yields null.
            long? targetId = button.Tag as long?;

            // Znajdź indeks elementu docelowego w breadcrumb path
            int targetIndex = -1;
            if (targetId == null)
            {
                // Poziom dysku - usuń wszystkie elementy
                targetIndex = -1;
            }
            else
            {
                // Takes the first crumb whose folder id matches. If none matches, targetIndex
                // stays -1 and the whole path is cleared below.
                for (int i = 0; i < _breadcrumbPath.Count; i++)
                {
                    if (_breadcrumbPath[i].FolderId == targetId)
                    {
                        targetIndex = i;
                        break;
                    }
                }
            }

            // Usuń wszystkie elementy PO targetIndex
            if (targetIndex < 0)
            {
                _breadcrumbPath.Clear();
            }
            else
            {
                // With 4 crumbs and a click on index 1, the last item is popped until 2 remain,
                // leaving the clicked folder as the new last crumb.
                while (_breadcrumbPath.Count > targetIndex + 1)
                {
                    _breadcrumbPath.RemoveAt(_breadcrumbPath.Count - 1);
                }
            }

            // The path is trimmed before the load, so it already matches the folder being loaded.
            await LoadFilesAsync(_currentDisk.Id, targetId);
        }
    }

    #endregion

    /// <summary>
    /// Double-tapping an audio file plays it. Double-tapping a folder, or the parent row,
    /// navigates. Any other file is ignored.
    /// </summary>
    private async void OnFileDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (FileListView.SelectedItem is not Models.FileEntry file || _currentDisk == null)
            return;

        // The audio check comes first, so a playable file never reaches the folder branch.
        if (!file.IsFolder && file.HasAudioPreview)
        {
            PlayAudioPreview(file);
            return;
        }

        if (file.IsFolder)
        {
            long? targetFolderId;
            // The parent row pops the last crumb and loads the new last crumb's folder. When the
            // path becomes empty, it loads the disk root with a null id.
            if (file.IsParentNavigation) // "Przejdź o poziom wyżej"
            {
                if (_breadcrumbPath.Count > 0)
                    _breadcrumbPath.RemoveAt(_breadcrumbPath.Count - 1);
                targetFolderId = _breadcrumbPath.Count > 0 ? _breadcrumbPath[^1].FolderId : null;
                await LoadFilesAsync(_currentDisk.Id, targetFolderId);
            }
            else
            {
                // Entering a folder pushes its crumb before loading, so the path already ends with
                // this folder during the load.
                _breadcrumbPath.Add(new BreadcrumbItem { FolderId = file.Id, Name = file.FileName });
                targetFolderId = file.Id;
                await LoadFilesAsync(_currentDisk.Id, targetFolderId);
            }
            // After the list has loaded, the folder tree is synced to the same folder id, which is
            // null for the disk root.
            await SyncTreeWithCurrentFolderAsync(targetFolderId);
        }
    }

    /// <summary>
    /// Runs on every selection change. It stops audio and collapses every preview panel, then shows
    /// a single panel. The order of checks picks it: image thumbnail, video thumbnail, audio,
    /// folder, and otherwise the generic info panel.
    /// </summary>
    private void OnFileSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Zatrzymaj odtwarzanie audio gdy zaznaczenie się zmienia
        StopAudio();

        // Aktualizacja koloru tła zaznaczonego wiersza listy plików
        UpdateSelectedRowBackground();

        // Ukrycie wszystkich paneli podglądu
        ThumbnailPreviewImage.Visibility = Visibility.Collapsed;
        // Every panel is collapsed first, so nothing from the previously selected file stays
        // visible when a different kind of file is picked.
        AudioPreviewPanel.Visibility = Visibility.Collapsed;
        AudioDurationText.Visibility = Visibility.Collapsed;
        FolderInfoPanel.Visibility = Visibility.Collapsed;
        GenericFileInfoPanel.Visibility = Visibility.Collapsed;
        PreviewFileName.Visibility = Visibility.Collapsed;

        if (FileListView.SelectedItem is Models.FileEntry file)
        {
            // `OnPlayAudioClick` reads `_selectedFile`. It is not cleared when the selection
            // becomes empty.
            _selectedFile = file;

            // Pokaż panel podglądu dla wszystkich typów plików
            if (file.IsParentNavigation)
            {
                // Specjalny wiersz "Przejdź o poziom wyżej"
                ShowFilePreviewPanel();
                FolderInfoPanel.Visibility = Visibility.Visible;
                // The parent-navigation row has no real folder behind it, so fixed text is shown
                // instead of a name and counts.
                FolderInfoName.Text = "Katalog nadrzędny";
                FolderInfoDetails.Text = "Kliknij dwukrotnie, aby przejść wyżej";
            }
            else
            {
                ShowFilePreviewPanel();

                // Podgląd miniatury dla obrazów
                if (file.HasThumbnail)
                {
                    // The stored path is passed straight to `Uri`, which needs an absolute path or
                    // URI here.
                    ThumbnailPreviewImage.Source = new BitmapImage(new Uri(file.ThumbnailPath));
                    ThumbnailPreviewImage.Visibility = Visibility.Visible;
                    PreviewFileName.Text = file.FileName;
                    PreviewFileName.Visibility = Visibility.Visible;
                }
                // Miniatura wideo
                else if (file.HasVideoThumbnail)
                {
                    // This is reached only when there is no image thumbnail, so a file that has
                    // both shows the image thumbnail.
                    ThumbnailPreviewImage.Source = new BitmapImage(new Uri(file.VideoThumbnailPath));
                    ThumbnailPreviewImage.Visibility = Visibility.Visible;
                    PreviewFileName.Text = file.FileName;
                    PreviewFileName.Visibility = Visibility.Visible;
                }
                // Panel podglądu audio dla plików muzycznych
                else if (file.HasAudioPreview)
                {
                    AudioPreviewPanel.Visibility = Visibility.Visible;
                    PreviewFileName.Text = file.FileName;
                    PreviewFileName.Visibility = Visibility.Visible;

                    // Hides the duration line when the file has none, so a previous file's
                    // duration is not left on screen.
                    if (file.HasDuration)
                    {
                        AudioDurationText.Text = file.Duration;
                        AudioDurationText.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        AudioDurationText.Visibility = Visibility.Collapsed;
                    }
                }
                // Podgląd folderu
                else if (file.IsFolder)
                {
                    FolderInfoPanel.Visibility = Visibility.Visible;
                    FolderInfoName.Text = file.FileName;
                    // N0 adds group separators according to the current culture, so 12345 files
                    // shows as "12,345" under an English culture.
                    FolderInfoDetails.Text = $"{file.FileCount:N0} plików | {file.FormattedTotalSize}";
                }
                // Podgląd każdego innego pliku (ogólna ikona + info)
                else
                {
                    GenericFileInfoPanel.Visibility = Visibility.Visible;
                    GenericFileName.Text = file.FileName;
                    GenericFileSize.Text = file.FormattedSize;
                    GenericFileDate.Text = file.FormattedDate + "  " + file.FormattedTime;

                    // Pobierz informacje o typie pliku
                    var fileTypeInfo = Services.FileTypeDescriptionService.GetFileTypeInfo(file.Extension);

                    // Wyświetl opis typu pliku
                    GenericFileTypeDescription.Text = fileTypeInfo.Description;
                    GenericFileTypeDescription.Visibility = Visibility.Visible;

                    // Wyświetl aplikację (jeśli dostępna)
                    if (!string.IsNullOrEmpty(fileTypeInfo.Application))
                    {
                        GenericFileApplication.Text = fileTypeInfo.Application;
                        GenericFileApplication.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        GenericFileApplication.Visibility = Visibility.Collapsed;
                    }

                    // Ustaw odpowiednią ikonę zależnie od typu pliku
                    GenericFileIcon.Glyph = GetFileTypeGlyph(file.Extension);
                }
            }
        }
        else
        {
            // With nothing selected, the pane switches back to the media type filter panel.
            ShowMediaTypeFilterPanel();
        }
    }

    /// <summary>
    /// Zwraca glyph dla danego typu pliku
    /// </summary>
    private static string GetFileTypeGlyph(string? extension)
    {
        // The extension is lowercased so that ".PDF" and ".pdf" match. A null extension reaches
        // the discard arm and gets the generic glyph. Several extensions share a glyph, such as
        // ".doc" and ".txt".
        return extension?.ToLower() switch
        {
            ".pdf" => "\uEA90", // PDF
            ".doc" or ".docx" => "\uE8A5", // Word
            ".xls" or ".xlsx" => "\uE9F9", // Excel
            ".ppt" or ".pptx" => "\uEE58", // PowerPoint
            ".txt" => "\uE8A5", // Text
            ".zip" or ".rar" or ".7z" => "\uF012", // Archive
            ".exe" or ".msi" => "\uE74C", // Executable
            ".dll" => "\uE90F", // Library
            ".htm" or ".html" => "\uEB41", // HTML
            ".css" => "\uE943", // CSS
            ".js" => "\uE943", // JS
            ".json" => "\uE943", // JSON
            ".xml" => "\uE943", // XML
            _ => "\uE7C3" // Generic file
        };
    }

    #region Audio preview

    /// <summary>
    /// Toggles play and pause for the selected audio file. The `MediaPlayer` is created on first
    /// use and then reused for every later file.
    /// </summary>
    private void OnPlayAudioClick(object sender, RoutedEventArgs e)
    {
        if (_selectedFile is Models.FileEntry file && file.HasAudioPreview)
        {
            if (_isPlaying)
            {
                _mediaPlayer?.Pause();
                _isPlaying = false;
                PlayPauseIcon.Glyph = "\uE768"; // Glyph Play
            }
            else
            {
                if (_mediaPlayer == null)
                {
                    _mediaPlayer = new MediaPlayer();
                    // `MediaEnded` is not raised on the UI thread, so the icon and flag updates
                    // are queued onto the window's dispatcher.
                    _mediaPlayer.MediaEnded += (s, args) =>
                    {
                        DispatcherQueue.TryEnqueue(() =>
                        {
                            s.Source = null; // odtworzony do końca: następne Play zaczyna od początku
                            _isPlaying = false;
                            PlayPauseIcon.Glyph = "\uE768";
                        });
                    };
                }

                // The `??=` keeps the existing source after a pause, so `Play` resumes at the same
                // position. A new source is loaded only when Source is null: a new player, or one
                // that was stopped or played to the end. `StopAudio` runs on every selection
                // change and nulls the source, so another file's audio is never resumed here.
                _mediaPlayer.Source ??= MediaSource.CreateFromUri(new Uri(file.AudioPreviewPath)); // po pauzie wznawia
                _mediaPlayer.Play();
                _isPlaying = true;
                PlayPauseIcon.Glyph = "\uE769"; // Glyph Pause
            }
        }
    }

    private void OnStopAudioClick(object sender, RoutedEventArgs e)
    {
        StopAudio();
    }

    /// <summary>
    /// Before the first play the player is null, so this does nothing. Otherwise it nulls the
    /// source, so the next play starts from the beginning.
    /// </summary>
    private void StopAudio()
    {
        if (_mediaPlayer != null)
        {
            _mediaPlayer.Pause();
            _mediaPlayer.Source = null;
            _isPlaying = false;
            PlayPauseIcon.Glyph = "\uE768";
        }
    }

    #endregion

    #region Search

    /// <summary>
    /// Pressing Enter or the search button runs the search with the submitted text.
    /// </summary>
    private async void OnSearchQuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
    {
        await PerformSearchAsync(args.QueryText);
    }

    private void OnSearchTextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Results are hidden only when the user's own edit empties the box. Text set from code or
        // by choosing a suggestion does not hide them.
        if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput && string.IsNullOrWhiteSpace(sender.Text))
        {
            SearchResultsPanel.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Runs a single search scoped to the selected disk, or across all disks when none is selected.
    /// It stores the results and resets pagination and sorting to a single page before redrawing. A
    /// blank or whitespace-only query just hides the results and pagination panels.
    /// </summary>
    private async Task PerformSearchAsync(string query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            SearchResultsPanel.Visibility = Visibility.Collapsed;
            SearchPaginationPanel.Visibility = Visibility.Collapsed;
            return;
        }

        // Get disk ID for scoped search if a disk is selected
        long? diskId = (DiskListView.SelectedItem as Models.Disk)?.Id;
        // At most `SearchPageSize` is passed as the limit, so the count shown is the number of
        // rows returned, not a separate total.
        var results = await _db.SearchAsync(query, diskId, SearchPageSize);
        _searchResults = results;
        // Store the search parameters for pagination
        _lastSearchFilter = null;
        // Null filters mark these results as coming from a plain query rather than a filtered
        // search.
        _lastSearchDiskIds = null;
        _searchCurrentPage = 1;
        _searchTotalPages = 1;
        _searchTotalResults = results.Count;
        SearchResultsCount.Text = $"({_searchTotalResults} {_loc["Search_TotalResults"]})";
        SearchPaginationPanel.Visibility = Visibility.Collapsed;
        SearchResultsPanel.Visibility = Visibility.Visible;
        EmptyFileState.Visibility = Visibility.Collapsed;
        // An empty sort column with ascending order means results are shown in the order the
        // search returned them.
        _searchSortColumn = "";
        _searchSortAscending = true;

        UpdateSearchResultsView();
    }

    #endregion

    #region Zmiana trybu widoku

    // ============================
    // Obsługa zmiany trybu widoku
    // ============================

    private void OnViewModeListClick(object sender, RoutedEventArgs e)
    {
        SetViewMode("List");
    }

    private void OnViewModeThumbnailsClick(object sender, RoutedEventArgs e)
    {
        SetViewMode("Thumbnails");
    }

    private void OnViewModeAudioClick(object sender, RoutedEventArgs e)
    {
        SetViewMode("Audio");
    }

    private void OnViewModeVideoClick(object sender, RoutedEventArgs e)
    {
        SetViewMode("Video");
    }

    /// <summary>
    /// Stores the mode string and gives exactly one of the four buttons the grey border. Only
    /// "List", "Thumbnails", "Audio" and "Video" match a button. Any other string leaves all four
    /// unhighlighted.
    /// </summary>
    private void SetViewMode(string mode)
    {
        _currentViewMode = mode;

        // Aktualizacja przycisków
        var activeBorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 145, 145, 145));
        var inactiveBorderBrush = new SolidColorBrush(Colors.Transparent);

        UpdateViewModeButtonStyle(ViewModeList, mode == "List", activeBorderBrush, inactiveBorderBrush);
        UpdateViewModeButtonStyle(ViewModeThumbnails, mode == "Thumbnails", activeBorderBrush, inactiveBorderBrush);
        UpdateViewModeButtonStyle(ViewModeAudio, mode == "Audio", activeBorderBrush, inactiveBorderBrush);
        UpdateViewModeButtonStyle(ViewModeVideo, mode == "Video", activeBorderBrush, inactiveBorderBrush);

        UpdateViewModeVisibility();
        // Search results are redrawn in the new mode only when they are on screen and not empty.
        if (SearchResultsPanel.Visibility == Visibility.Visible && _searchResults.Count > 0)
        {
            UpdateSearchResultsView();
        }
    }

    #endregion
}
