/*
 * Two MainWindow methods run a disk scan from the UI and report how it ended. Each one shows the
 * progress panel, gets a DiskScannerService from App and stores it in _currentScanner, and
 * subscribes a ProgressChanged handler that updates the progress controls. It then awaits the scan
 * and shows a success, cancelled or error dialog. On success or cancellation the disk list is
 * reloaded with LoadDisksAsync before the dialog opens. The finally block hides the progress
 * controls and clears _currentScanner for every outcome, including an exception, so the field is
 * non-null only while a scan is running.
 */
namespace DiskCatalog.Views {
    using global::System;
    using global::System.Threading.Tasks;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::DiskCatalog.Services;
    
    
    public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window
    {
        /// <summary>
        /// Audio-CD variant: it calls ScanAudioCdAsync, tracks a single preview-generation phase
        /// and reports the track count plus any audio previews.
        /// </summary>
        private async global::System.Threading.Tasks.Task RunAudioCdScanAsync(string path, string name, string category, string notes, string color, bool generateAudioPreviews)
        {
            // Show progress panel
            ScanProgressPanel.Visibility = Visibility.Visible;
            // This text shows until the first progress event arrives; after that the handler
            // appends the running file count.
            ScanProgressText.Text = _loc["AudioCD_ScanningTracks"];
            BtnCancelScan.IsEnabled = true;

            // Create scanner
            _currentScanner = App.GetService<DiskScannerService>();
            // The local copy keeps the handler and the awaited call bound to this instance after
            // _currentScanner is set to null.
            var scanner = _currentScanner;

            // Subscribe to progress
            scanner.ProgressChanged += (progress) =>
            {
                // Controls are only touched inside TryEnqueue, so the updates run on the window's
                // UI thread as XAML requires. The bool result is ignored, so an update that cannot
                // be queued is dropped.
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (progress.IsGeneratingAudioPreviews)
                    {
                        ScanProgressText.Text = _loc["AudioCD_GeneratingPreviews"];
                        ThumbnailProgressBar.Visibility = Visibility.Visible;
                        ThumbnailProgressText.Visibility = Visibility.Visible;

                        // The cast makes the division floating-point: 3 of 12 previews gives 25
                        // rather than 0 from integer division. A total of 0 yields 0 instead of
                        // dividing by zero.
                        var percent = progress.TotalAudioToProcess > 0
                            ? (double)progress.AudioPreviewsGenerated / progress.TotalAudioToProcess * 100
                            : 0;
                        ThumbnailProgressBar.Value = percent;
                        ThumbnailProgressText.Text = $"{progress.AudioPreviewsGenerated}/{progress.TotalAudioToProcess}";
                    }
                    else
                    {
                        // This branch is the track-listing phase, for example "(7)" after seven
                        // files; the secondary bar is hidden because it only applies to preview
                        // generation.
                        ScanProgressText.Text = $"{_loc["AudioCD_ScanningTracks"]} ({progress.FilesScanned})";
                        ThumbnailProgressBar.Visibility = Visibility.Collapsed;
                        ThumbnailProgressText.Visibility = Visibility.Collapsed;
                    }
                });
            };

            // The finally block below resets the UI even if the scan or a dialog throws.
            try
            {
                // Run scan
                var result = await scanner.ScanAudioCdAsync(path, name, category, notes, color, generateAudioPreviews);
                _currentScanner = null; // the scan is over: closing the window needs no warning now

                // Handle result
                if (result.Success)
                {
                    // Refresh disk list
                    await LoadDisksAsync();

                    // Show success
                    var successText = string.Format(_loc["AudioCD_TrackCount"], result.TotalFiles);
                    // The line is added only when previews were made, for example a second line
                    // "Audio: 5".
                    if (result.AudioPreviewsGenerated > 0)
                    {
                        successText += $"\nAudio: {result.AudioPreviewsGenerated}";
                    }

                    // ContentDialog in a desktop Window needs XamlRoot set to the window's content
                    // root, or ShowAsync cannot place it.
                    var successDialog = new ContentDialog
                    {
                        Title = _loc["AppTitle"],
                        Content = successText,
                        CloseButtonText = _loc["Btn_OK"],
                        XamlRoot = this.Content.XamlRoot
                    };

                    await successDialog.ShowAsync();
                }
                else if (result.WasCancelled)
                {
                    // A cancelled scan still reloads the list before reporting, in the same order
                    // as success.
                    await LoadDisksAsync();

                    var cancelDialog = new ContentDialog
                    {
                        Title = _loc["AppTitle"],
                        Content = _loc["Msg_ScanCancelled"],
                        CloseButtonText = _loc["Btn_OK"],
                        XamlRoot = this.Content.XamlRoot
                    };
                    await cancelDialog.ShowAsync();
                }
                else
                {
                    // If the result carries no ErrorMessage, the localized error text gets the
                    // fixed "Unknown error" instead.
                    var errorDialog = new ContentDialog
                    {
                        Title = _loc["AppTitle"],
                        Content = _loc.Get("Msg_ScanError", result.ErrorMessage ?? "Unknown error"),
                        CloseButtonText = _loc["Btn_OK"],
                        XamlRoot = this.Content.XamlRoot
                    };
                    await errorDialog.ShowAsync();
                }
            }
            finally
            {
                // Hide progress
                ScanProgressPanel.Visibility = Visibility.Collapsed;
                // The bar and its text are hidden here as well, because the last progress event
                // may have left them visible.
                ThumbnailProgressBar.Visibility = Visibility.Collapsed;
                ThumbnailProgressText.Visibility = Visibility.Collapsed;
                // The field is cleared a second time because an exception from the scan would skip
                // the earlier reset.
                _currentScanner = null;
            }
        }
        
        /// <summary>
        /// General scan: all generation options, media type and thumbnail quality go to ScanAsync.
        /// Progress can report three preview phases, and each phase fills the shared secondary bar.
        /// </summary>
        private async global::System.Threading.Tasks.Task RunDiskScanAsync(string path, string name, string category, string notes, string color, bool generateThumbnails, bool generateAudioPreviews, bool generateVideoThumbnails, global::DiskCatalog.Models.MediaType mediaType, global::DiskCatalog.Models.ThumbnailQuality thumbnailQuality)
        {
            // Show progress panel
            ScanProgressPanel.Visibility = Visibility.Visible;
            ScanProgressText.Text = _loc["Dialog_AddDisk_Scanning"];
            BtnCancelScan.IsEnabled = true;

            // Create scanner
            _currentScanner = App.GetService<DiskScannerService>();
            var scanner = _currentScanner;

            // Subscribe to progress
            scanner.ProgressChanged += (progress) =>
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    // The flags are checked in order thumbnails, audio, video, so if several were
                    // set at once, the first one wins the display.
                    if (progress.IsGeneratingThumbnails)
                    {
                        // N0 formats the count with group separators in the current culture, for
                        // example 12345 as "12,345" under en-US; the phase label follows a bar.
                        ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Miniatury";
                        ThumbnailProgressBar.Visibility = Visibility.Visible;
                        ThumbnailProgressText.Visibility = Visibility.Visible;

                        // For example, 40 of 160 thumbnails gives 25 percent; a total of 0 gives
                        // 0.
                        var percent = progress.TotalImagesToProcess > 0
                            ? (double)progress.ThumbnailsGenerated / progress.TotalImagesToProcess * 100
                            : 0;
                        ThumbnailProgressBar.Value = percent;
                        ThumbnailProgressText.Text = $"{progress.ThumbnailsGenerated}/{progress.TotalImagesToProcess}";
                    }
                    else if (progress.IsGeneratingAudioPreviews)
                    {
                        ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Audio";
                        ThumbnailProgressBar.Visibility = Visibility.Visible;
                        ThumbnailProgressText.Visibility = Visibility.Visible;

                        // Same calculation as the thumbnail phase, but from the audio counters.
                        var percent = progress.TotalAudioToProcess > 0
                            ? (double)progress.AudioPreviewsGenerated / progress.TotalAudioToProcess * 100
                            : 0;
                        ThumbnailProgressBar.Value = percent;
                        ThumbnailProgressText.Text = $"{progress.AudioPreviewsGenerated}/{progress.TotalAudioToProcess}";
                    }
                    else if (progress.IsGeneratingVideoThumbnails)
                    {
                        ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Wideo";
                        ThumbnailProgressBar.Visibility = Visibility.Visible;
                        ThumbnailProgressText.Visibility = Visibility.Visible;

                        // Same calculation again, from the video counters.
                        var percent = progress.TotalVideosToProcess > 0
                            ? (double)progress.VideoThumbnailsGenerated / progress.TotalVideosToProcess * 100
                            : 0;
                        ThumbnailProgressBar.Value = percent;
                        ThumbnailProgressText.Text = $"{progress.VideoThumbnailsGenerated}/{progress.TotalVideosToProcess}";
                    }
                    else
                    {
                        // When no generation phase is active, only the file count shows and the
                        // secondary bar is collapsed.
                        ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]}";
                        ThumbnailProgressBar.Visibility = Visibility.Collapsed;
                        ThumbnailProgressText.Visibility = Visibility.Collapsed;
                    }
                });
            };

            try
            {
                // Run scan
                var result = await scanner.ScanAsync(path, name, category, notes, color, generateThumbnails, generateAudioPreviews, generateVideoThumbnails, mediaType, thumbnailQuality);
                _currentScanner = null; // the scan is over: closing the window needs no warning now

                // Handle result
                if (result.Success)
                {
                    // Refresh disk list
                    await LoadDisksAsync();

                    // Show success
                    var successText = _loc.Get("Msg_ScanComplete", result.TotalFiles, result.TotalFolders);
                    // The second line is built only if at least one counter is positive. Each
                    // nonzero part is appended, so thumbnails 10, audio 0 and video 3 give
                    // "\nMiniatury: 10  Wideo: 3".
                    if (result.ThumbnailsGenerated > 0 || result.AudioPreviewsGenerated > 0 || result.VideoThumbnailsGenerated > 0)
                    {
                        successText += "\n";
                        if (result.ThumbnailsGenerated > 0)
                        {
                            successText += $"Miniatury: {result.ThumbnailsGenerated}  ";
                        }
                        if (result.AudioPreviewsGenerated > 0)
                        {
                            successText += $"Audio: {result.AudioPreviewsGenerated}  ";
                        }
                        if (result.VideoThumbnailsGenerated > 0)
                        {
                            successText += $"Wideo: {result.VideoThumbnailsGenerated}";
                        }
                    }

                    var successDialog = new ContentDialog
                    {
                        Title = _loc["AppTitle"],
                        Content = successText,
                        CloseButtonText = _loc["Btn_OK"],
                        XamlRoot = this.Content.XamlRoot
                    };

                    await successDialog.ShowAsync();
                }
                else if (result.WasCancelled)
                {
                    // Still refresh to show partial data
                    await LoadDisksAsync();

                    var cancelDialog = new ContentDialog
                    {
                        Title = _loc["AppTitle"],
                        Content = _loc["Msg_ScanCancelled"],
                        CloseButtonText = _loc["Btn_OK"],
                        XamlRoot = this.Content.XamlRoot
                    };
                    await cancelDialog.ShowAsync();
                }
                else
                {
                    // A failure does not reload the list; only the message is shown, with "Unknown
                    // error" standing in for a null ErrorMessage.
                    var errorDialog = new ContentDialog
                    {
                        Title = _loc["AppTitle"],
                        Content = _loc.Get("Msg_ScanError", result.ErrorMessage ?? "Unknown error"),
                        CloseButtonText = _loc["Btn_OK"],
                        XamlRoot = this.Content.XamlRoot
                    };
                    await errorDialog.ShowAsync();
                }
            }
            finally
            {
                // Hide progress
                ScanProgressPanel.Visibility = Visibility.Collapsed;
                // The bar and its text are hidden for every outcome, since a generation phase may
                // have been the last update shown.
                ThumbnailProgressBar.Visibility = Visibility.Collapsed;
                ThumbnailProgressText.Visibility = Visibility.Collapsed;
                // This clears the field even when ScanAsync threw before the earlier reset ran.
                _currentScanner = null;
            }
        }
        
    }
}
