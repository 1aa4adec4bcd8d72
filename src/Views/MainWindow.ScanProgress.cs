/*
 * Reports scan progress in the window. Scan callbacks post their work to the UI thread through
 * DispatcherQueue, pick a status line from the progress flags, and then either show a per-item bar
 * with ShowItemProgress or hide it with HideItemProgress. Both handlers write to the same
 * ScanProgressText, ThumbnailProgressBar and ThumbnailProgressText controls, so whichever queued
 * update runs last decides what is on screen. A nested static class holds setters that assign
 * bound values to control properties, using a fallback string when the value is null.
 */
using WinRT;

namespace DiskCatalog.Views
{
    public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window
    {
        /// <summary>
        /// These brushes are static, so each is built once and shared by every instance of this
        /// window class.
        /// </summary>
        private static readonly global::Microsoft.UI.Xaml.Media.SolidColorBrush _hoverBrush = new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 208, 224, 240));
        private static readonly global::Microsoft.UI.Xaml.Media.SolidColorBrush _selectedBrush = new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 184, 212, 240));

        /// <summary>
        /// The flags are tested in a fixed order: thumbnails, then audio, then video. If several
        /// are set at once, only the first true one is shown. The controls are only touched inside
        /// the lambda queued with TryEnqueue, so the callback may come from any thread.
        /// </summary>
        private void OnScanProgress(global::DiskCatalog.Services.ScanProgress progress)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (progress.IsGeneratingThumbnails)
                {
                    ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Miniatury";
                    ShowItemProgress(progress.ThumbnailsGenerated, progress.TotalImagesToProcess);
                    return;
                }
                if (progress.IsGeneratingAudioPreviews)
                {
                    ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Audio";
                    ShowItemProgress(progress.AudioPreviewsGenerated, progress.TotalAudioToProcess);
                    return;
                }
                if (progress.IsGeneratingVideoThumbnails)
                {
                    ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Wideo";
                    ShowItemProgress(progress.VideoThumbnailsGenerated, progress.TotalVideosToProcess);
                    return;
                }
                // No generation phase is active, so only the running file count is shown. The
                // per-item bar left over from an earlier phase is collapsed.
                ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]}";
                HideItemProgress();
            });
        }

        /// <summary>
        /// Only the audio-preview flag is checked here. Otherwise the localized track message is
        /// shown with the FilesScanned count in parentheses, without the N0 grouping that
        /// OnScanProgress uses.
        /// </summary>
        private void OnAudioCdScanProgress(global::DiskCatalog.Services.ScanProgress progress)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (progress.IsGeneratingAudioPreviews)
                {
                    ScanProgressText.Text = _loc["AudioCD_GeneratingPreviews"];
                    ShowItemProgress(progress.AudioPreviewsGenerated, progress.TotalAudioToProcess);
                    return;
                }
                ScanProgressText.Text = $"{_loc["AudioCD_ScanningTracks"]} ({progress.FilesScanned})";
                HideItemProgress();
            });
        }

        private void ShowItemProgress(long done, long total)
        {
            ThumbnailProgressBar.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            ThumbnailProgressText.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            // The value is a percentage on a 0–100 scale. For example, done 30 and total 120 gives
            // 25. A total of 0 or less gives 0 instead of dividing by zero. done is not clamped
            // here.
            ThumbnailProgressBar.Value = total > 0 ? (double)done / total * 100d : 0d;
            ThumbnailProgressText.Text = $"{done}/{total}";
        }

        /// <summary>
        /// Collapsed takes both controls out of layout. The bar's Value stays as it was and is
        /// overwritten by the next ShowItemProgress call.
        /// </summary>
        private void HideItemProgress()
        {
            ThumbnailProgressBar.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            ThumbnailProgressText.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        /// <summary>
        /// Each setter writes one control property. When value is null and a targetNullValue string
        /// is given, that string is used instead. For non-string properties it is first converted
        /// to the property's type through XamlBindingHelper.ConvertValue.
        /// </summary>
        private static class XamlBindingSetters
        {
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                // If there is neither a value nor a fallback, Text gets an empty string rather
                // than null.
                obj.Text = value ?? global::System.String.Empty;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_Image_Source(global::Microsoft.UI.Xaml.Controls.Image obj, global::Microsoft.UI.Xaml.Media.ImageSource value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.ImageSource)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.ImageSource), targetNullValue));
                }
                obj.Source = value;
            }

            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Tag(global::Microsoft.UI.Xaml.FrameworkElement obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue));
                }
                obj.Tag = value;
            }

            /// <summary>
            /// Visibility is a value type, so it cannot be null and needs no fallback parameter.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_Panel_Background(global::Microsoft.UI.Xaml.Controls.Panel obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue));
                }
                obj.Background = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue));
                }
                obj.Foreground = value;
            }
        };
    }
}
