/*
 * Shows a selected disk's statistics, rescans a selected disk, runs the startup checks on the
 * first activation, and keeps the window from closing while a scan is running. Statistics come
 * from _db and open in a StatisticsDialog. A rescan reuses the disk's stored path and metadata and
 * sends it to the audio CD scan or the general scan. On first activation the handler unhooks
 * itself, checks the license, then either exits or shows the splash. On closing, a non-null
 * _currentScanner cancels the close and opens a three-button warning; _scanWarningResult,
 * _isScanWarningOpen and _isClosingConfirmed link that dialog to the later close.
 */
using WinRT;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Windows.Graphics;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.Windows.AppLifecycle;
using System.Diagnostics;
using Microsoft.UI;
using System.Net.Http;
using Microsoft.UI.Text;
using Application = Microsoft.UI.Xaml.Application;

namespace DiskCatalog.Views
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Does nothing unless a Disk is selected. Any exception from loading the statistics or
        /// showing the dialog is caught and shown in a plain error dialog with the exception's
        /// message and stack trace.
        /// </summary>
        private async void OnShowStatistics(object sender, RoutedEventArgs e)
        {
            if (DiskListView.SelectedItem is Disk disk)
            {
                try
                {
                    var stats = await _db.GetStatisticsAsync(disk.Id);

                    // A WinUI ContentDialog needs a XamlRoot to show, so every dialog in this file
                    // takes it from the window content.
                    var dialog = new StatisticsDialog(_loc, disk, stats)
                    {
                        XamlRoot = this.Content.XamlRoot
                    };
                    await dialog.ShowAsync();
                }
                catch (Exception ex)
                {
                    var dialog = new ContentDialog
                    {
                        Title = "Błąd",
                        Content = $"Nie udało się załadować statystyk:\n{ex.Message}\n\n{ex.StackTrace}",
                        CloseButtonText = "OK",
                        XamlRoot = this.Content.XamlRoot
                    };
                    await dialog.ShowAsync();
                }
            }
        }

        /// <summary>
        /// The disk's stored name, category, notes and color are passed back in, so the rescanned
        /// entry keeps its metadata. Only the generation options come from the options dialog.
        /// </summary>
        private async void OnRescanDiskClick(object sender, RoutedEventArgs e)
        {
            if (DiskListView.SelectedItem is not Disk disk) return;

            var scanDialog = new ScanOptionsDialog(_loc)
            {
                XamlRoot = this.Content.XamlRoot
            };
            await scanDialog.ShowAsync();

            // The audio CD check runs only when the user chose to scan. On an audio CD only the
            // audio preview option is used, and the thumbnail, video and quality choices are
            // ignored.
            if (scanDialog.ShouldScan && AudioCdService.IsAudioCd(disk.OriginalPath))
            {
                await RunAudioCdScanAsync(disk.OriginalPath, disk.Name, disk.Category, disk.Notes, disk.Color, scanDialog.GenerateAudioPreviews);
            }
            else if (scanDialog.ShouldScan)
            {
                // Every other source gets the general scan, which also receives the disk's media
                // type and the chosen quality.
                await RunDiskScanAsync(disk.OriginalPath, disk.Name, disk.Category, disk.Notes, disk.Color, scanDialog.GenerateThumbnails, scanDialog.GenerateAudioPreviews, scanDialog.GenerateVideoThumbnails, disk.MediaType, scanDialog.SelectedQuality);
            }
        }

        /// <summary>
        /// The flag and the unsubscribe both happen before the first await, so an activation that
        /// arrives during the delay or the license check cannot start this sequence again. A
        /// Deactivated event does not count as the first activation.
        /// </summary>
        private async void OnWindowActivated(object sender, WindowActivatedEventArgs args)
        {
            // Show splash once on the first activation
            if (!_splashShown && args.WindowActivationState != WindowActivationState.Deactivated)
            {
                _splashShown = true;
                Activated -= OnWindowActivated;

                // Small delay to let the window fully render
                await Task.Delay(100);

                // The license is checked before the splash appears. If it fails, the app exits and
                // the splash is never shown.
                bool licenseValid = await ValidateLicenseOnStartupAsync();
                if (!licenseValid)
                {
                    Application.Current.Exit();
                    return;
                }

                await ShowSplashDialog();
            }
        }

        /// <summary>
        /// Set only after the user picks "close" in the warning below, so the close that follows
        /// goes through without another prompt.
        /// </summary>
        private async void MainWindow_Closing(object? sender, AppWindowClosingEventArgs args)
        {
            // If we already confirmed to close, skip warning
            if (_isClosingConfirmed) return;

            // Check for active scanning
            if (_currentScanner != null)
            {
                // Cancel must be set before the first await, because the async handler returns to
                // the caller there and a later assignment would come too late to stop the close.
                args.Cancel = true;
                // A second close attempt while the warning is already open is still cancelled, but
                // no second dialog is opened.
                if (_isScanWarningOpen) return; // the warning is already shown
                
                // The dialog content is built in code: an icon circle, a title, a message and
                // three full-width buttons stacked top to bottom.
                var content = new StackPanel { Spacing = 20, MaxWidth = 400 };
                
                // Icon Circle
                var iconBorder = new Border
                {
                    Background = new SolidColorBrush(Windows.UI.Color.FromArgb(30, 255, 152, 0)),
                    CornerRadius = new CornerRadius(40),
                    Width = 80,
                    Height = 80,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = new FontIcon
                    {
                        Glyph = "\uE7BA",
                        FontSize = 40,
                        Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 152, 0)),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                content.Children.Add(iconBorder);

                content.Children.Add(new TextBlock 
                { 
                    Text = _loc["Warning_ScanInProgress_Title"], 
                    FontSize = 20, 
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                });
                
                content.Children.Add(new TextBlock 
                { 
                    Text = _loc["Warning_ScanInProgress_Message"], 
                    FontSize = 14,
                    TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
                });

                // Buttons at the bottom
                var buttonPanel = new StackPanel { Margin = new Thickness(0, 10, 0, 0), Spacing = 10 };

                // 1. Keep scanning
                var waitButton = new Button
                {
                    Content = _loc["Warning_ScanInProgress_Wait"],
                    HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                    Height = 40,
                    CornerRadius = new CornerRadius(8),
                    Background = new Microsoft.UI.Xaml.Media.LinearGradientBrush
                    {
                        StartPoint = new Windows.Foundation.Point(0, 0),
                        EndPoint = new Windows.Foundation.Point(1, 1),
                        GradientStops =
                        {
                            new GradientStop { Color = Windows.UI.Color.FromArgb(255, 76, 175, 80), Offset = 0 },
                            new GradientStop { Color = Windows.UI.Color.FromArgb(255, 56, 142, 60), Offset = 1 }
                        }
                    },
                    Foreground = new SolidColorBrush(Microsoft.UI.Colors.White)
                };
                // Each button only records its choice as a string here. The handler that hides the
                // dialog is attached later, so on a click the result is stored before Hide runs.
                waitButton.Click += (s, e) => _scanWarningResult = "wait";
                buttonPanel.Children.Add(waitButton);

                // 2. Stop and return to application
                var cancelButton = new Button
                {
                    Content = _loc["Warning_ScanInProgress_Cancel"],
                    HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                    Height = 40,
                    CornerRadius = new CornerRadius(8),
                    Background = new Microsoft.UI.Xaml.Media.LinearGradientBrush
                    {
                        StartPoint = new Windows.Foundation.Point(0, 0),
                        EndPoint = new Windows.Foundation.Point(1, 1),
                        GradientStops =
                        {
                            new GradientStop { Color = Windows.UI.Color.FromArgb(255, 255, 152, 0), Offset = 0 },
                            new GradientStop { Color = Windows.UI.Color.FromArgb(255, 245, 124, 0), Offset = 1 }
                        }
                    },
                    Foreground = new SolidColorBrush(Microsoft.UI.Colors.White)
                };
                cancelButton.Click += (s, e) => _scanWarningResult = "cancel";
                buttonPanel.Children.Add(cancelButton);

                // 3. Close app
                var closeButton = new Button
                {
                    Content = _loc["Warning_ScanInProgress_Close"],
                    HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                    Height = 40,
                    CornerRadius = new CornerRadius(8),
                    Background = new Microsoft.UI.Xaml.Media.LinearGradientBrush
                    {
                        StartPoint = new Windows.Foundation.Point(0, 0),
                        EndPoint = new Windows.Foundation.Point(1, 1),
                        GradientStops =
                        {
                            new GradientStop { Color = Windows.UI.Color.FromArgb(255, 244, 67, 54), Offset = 0 },
                            new GradientStop { Color = Windows.UI.Color.FromArgb(255, 211, 47, 47), Offset = 1 }
                        }
                    },
                    Foreground = new SolidColorBrush(Microsoft.UI.Colors.White)
                };
                closeButton.Click += (s, e) => _scanWarningResult = "close";
                buttonPanel.Children.Add(closeButton);

                content.Children.Add(buttonPanel);

                var dialog = new ContentDialog
                {
                    Content = content,
                    XamlRoot = this.Content.XamlRoot,
                    Style = (Style)Application.Current.Resources["DefaultContentDialogStyle"]
                };

                // Cleared before showing so a stale answer cannot carry over. If the dialog is
                // dismissed without a button, the result stays null, neither branch below runs,
                // the scan continues and the window stays open.
                _scanWarningResult = null;
                
                // Explicit handlers to close dialog since custom buttons don't have DialogResult
                waitButton.Click += (s, e) => dialog.Hide();
                cancelButton.Click += (s, e) => dialog.Hide();
                closeButton.Click += (s, e) => dialog.Hide();
                
                // Set for exactly the time ShowAsync is awaited, which is the window that the
                // check above looks at.
                _isScanWarningOpen = true;
                await dialog.ShowAsync();
                _isScanWarningOpen = false;

                // "close" stops the scan, marks the close as confirmed, and destroys the app
                // window directly rather than waiting for another close request.
                if (_scanWarningResult == "close")
                {
                    _currentScanner?.Cancel();
                    _isClosingConfirmed = true;
                    _appWindow?.Destroy();
                }
                else if (_scanWarningResult == "cancel")
                {
                    // "cancel" only stops the scan. The window stays open because this close was
                    // already cancelled above. "wait" changes nothing, so the scan keeps running.
                    _currentScanner?.Cancel();
                }
            }
        }
    }
}
