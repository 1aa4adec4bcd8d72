/*
 * Lets the user choose disks and filters, runs a duplicate-file search through the database
 * service on a worker thread, and shows the resulting groups with a summary. The constructor
 * builds one checkbox per disk, and the search handler later reads their checked state to build a
 * DuplicateSearchFilters. It then switches panels between instructions, loading, empty and
 * results. Progress callbacks from the worker are passed back to the UI thread through
 * DispatcherQueue. Menu items on each result file store that file in _selectedDuplicateFile, then
 * either close the dialog and raise NavigateToFileRequested, or copy a combined path to the
 * clipboard.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics;
using Windows.UI;
using WinRT.Interop;

namespace DiskCatalog.Views
{
    public sealed partial class DuplicatesDialog : ContentDialog
    {
        private readonly LocalizationService _loc;
        private readonly DatabaseService _db;
        private readonly List<Disk> _disks;
        /// <summary>
        /// Maps each disk Id to its checkbox, so the search can collect checked Ids without walking
        /// the visual panel.
        /// </summary>
        private readonly Dictionary<long, CheckBox> _diskCheckboxes = new();
        /// <summary>
        /// Set by a menu handler immediately before GoToSelectedFile or CopySelectedFilePath reads
        /// it; it holds the last file acted on.
        /// </summary>
        private DuplicateFile? _selectedDuplicateFile;

        /// <summary>
        /// Raised with the disk Id and the file's stored Path after the dialog has been hidden;
        /// subscribers perform the navigation.
        /// </summary>
        public event Action<long, string>? NavigateToFileRequested;

        public DuplicatesDialog(LocalizationService loc, DatabaseService db, List<Disk> disks)
        {
            this.InitializeComponent();
            _loc = loc;
            _db = db;
            _disks = disks;

            // Set content dialog width via XAML resources
            Resources["ContentDialogMinWidth"] = 1200.0;
            Resources["ContentDialogMaxWidth"] = 1500.0;

            UpdateLocalizedStrings();

            foreach (var d in disks)
            {
                // Every checkbox starts checked, so a search with untouched settings covers all
                // disks; Tag carries the Id for reference.
                var cb = new CheckBox
                {
                    Content = d.Name,
                    Tag = d.Id,
                    IsChecked = true
                };
                _diskCheckboxes[d.Id] = cb;
                DiskCheckboxes.Children.Add(cb);
            }
        }

        private void UpdateLocalizedStrings()
        {
            Title = _loc["Duplicates_Title"];
            PrimaryButtonText = _loc["Duplicates_Search"];
            CloseButtonText = _loc["Btn_Close"];

            NameFilterLabel.Text = _loc["Duplicates_NameFilter"];
            NameFilterTextBox.PlaceholderText = _loc["Duplicates_NameFilterPlaceholder"];
            FileTypeLabel.Text = _loc["Duplicates_FileType"];
            MinSizeLabel.Text = _loc["Duplicates_MinSize"];
            MaxSizeLabel.Text = _loc["Duplicates_MaxSize"];
            DisksToSearchLabel.Text = _loc["Duplicates_DisksToSearch"];
            DateFromLabel.Text = _loc["Duplicates_DateFrom"];
            DateToLabel.Text = _loc["Duplicates_DateTo"];

            TypeAll.Content = _loc["Duplicates_AllTypes"];
            TypeImages.Content = _loc["Duplicates_Images"];
            TypeVideos.Content = _loc["Duplicates_Videos"];
            TypeAudio.Content = _loc["Duplicates_Audio"];
            TypeDocuments.Content = _loc["Duplicates_Documents"];
            TypeArchives.Content = _loc["Duplicates_Archives"];
            TypeCode.Content = _loc["Duplicates_Code"];
            TypeExecutables.Content = _loc["Duplicates_Executables"];
            MinNoLimit.Content = _loc["Duplicates_NoLimit"];
            MaxNoLimit.Content = _loc["Duplicates_NoLimit"];

            DateFromPicker.PlaceholderText = _loc["Duplicates_SelectDate"];
            DateToPicker.PlaceholderText = _loc["Duplicates_SelectDate"];
            DuplicateCountLabel.Text = _loc["Duplicates_Groups"];
            WastedSpaceLabel.Text = _loc["Duplicates_WastedSpace"];
            TotalFilesLabel.Text = _loc["Duplicates_TotalFiles"];

            InstructionTitle.Text = _loc["Duplicates_InstructionTitle"];
            InstructionHint.Text = _loc["Duplicates_InstructionHint"];
            InstructionDesc.Text = _loc["Duplicates_InstructionDesc"];
            LoadingText.Text = _loc["Duplicates_Searching"];
            NoDuplicatesText.Text = _loc["Duplicates_NoDuplicates"];
            AllFilesUniqueText.Text = _loc["Duplicates_AllFilesUnique"];
        }

        private async void OnSearchClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling the primary button's default close keeps the dialog open, so the results
            // can appear inside it.
            args.Cancel = true;

            var ids = _diskCheckboxes.Where(kv => kv.Value.IsChecked == true).Select(kv => kv.Key).ToList();
            // With no disk checked the click does nothing: the panels are not changed and no
            // message is shown.
            if (ids.Count == 0) return;

            var nameFilter = NameFilterTextBox.Text?.Trim();
            var typeTag = (TypeFilterComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            
            // Each size item's Tag holds a byte count as text. No selection or no tag falls back
            // to "0", which is later mapped to "no limit".
            var minSizeTag = (MinSizeComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            var maxSizeTag = (MaxSizeComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            long minSize = long.Parse(minSizeTag);
            long maxSize = long.Parse(maxSizeTag);

            DateTime? dateFrom = DateFromPicker.Date?.DateTime;
            DateTime? dateTo = DateToPicker.Date?.DateTime;

            // Show loading
            InstructionsPanel.Visibility = Visibility.Collapsed;
            EmptyState.Visibility = Visibility.Collapsed;
            ResultsScrollViewer.Visibility = Visibility.Collapsed;
            SummaryPanel.Visibility = Visibility.Collapsed;
            LoadingPanel.Visibility = Visibility.Visible;
            LoadingProgressBar.Value = 0;

            try
            {
                // Empty strings and zero sizes become null, so the service can treat them as
                // absent filters. For example, a name box holding only spaces trims to "" and
                // becomes NameContains = null.
                var filters = new DuplicateSearchFilters
                {
                    DiskIds = ids,
                    NameContains = !string.IsNullOrEmpty(nameFilter) ? nameFilter : null,
                    FileType = !string.IsNullOrEmpty(typeTag) ? typeTag : null,
                    MinSize = minSize > 0 ? minSize : null,
                    MaxSize = maxSize > 0 ? maxSize : null,
                    DateFrom = dateFrom,
                    DateTo = dateTo
                };

                var dups = await FindDuplicatesWithProgressAsync(filters);

                LoadingPanel.Visibility = Visibility.Collapsed;

                // An empty result shows the empty-state panel and resets the group count and
                // wasted space, while the results list stays hidden.
                if (dups.Count == 0)
                {
                    EmptyState.Visibility = Visibility.Visible;
                    DuplicateCountValue.Text = "0";
                    WastedSpaceValue.Text = "0 B";
                }
                else
                {
                    // Add localized strings to each group and file
                    foreach (var g in dups)
                    {
                        // Localized display strings are written onto the model objects before
                        // binding, because the item template reads them from there. For example, a
                        // group with Count 3 shows "3" followed by the localized copies word.
                        g.CopiesDisplay = $"{g.Count} {_loc["Duplicates_Copies"]}";
                        g.WastesDisplay = $"{_loc["Duplicates_Wastes"]} {g.FormattedWastedSpace}";
                        foreach (var f in g.Files)
                        {
                            f.GoToFileText = _loc["Duplicates_GoToFile"];
                            f.CopyPathText = _loc["Duplicates_CopyPath"];
                            f.RootFolderText = _loc["Duplicates_RootFolder"];
                        }
                    }

                    DuplicatesRepeater.ItemsSource = dups;
                    DuplicateCountValue.Text = dups.Count.ToString("N0");
                    // Wasted space in the summary is the sum of each group's WastedSpace,
                    // formatted by FormatSize.
                    var totalWasted = dups.Sum(g => g.WastedSpace);
                    WastedSpaceValue.Text = FormatSize(totalWasted);
                    var totalFiles = dups.Sum(g => g.Files.Count);
                    TotalFilesValue.Text = totalFiles.ToString("N0");
                    SummaryPanel.Visibility = Visibility.Visible;
                    ResultsScrollViewer.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // On any failure the search returns to the instructions panel and puts the error
                // message in InstructionHint, replacing the hint text.
                LoadingPanel.Visibility = Visibility.Collapsed;
                InstructionsPanel.Visibility = Visibility.Visible;
                InstructionHint.Text = $"{_loc["Error"]}: {ex.Message}";
            }
        }

        /// <summary>
        /// The initial stage text and 10% are set on the UI thread before the work is handed off.
        /// The service's progress callback may fire on the worker thread, so each update is
        /// enqueued back onto the dialog's DispatcherQueue. Task.Run unwraps the returned task, so
        /// awaiting it yields the list directly.
        /// </summary>
        private async Task<List<DuplicateGroup>> FindDuplicatesWithProgressAsync(DuplicateSearchFilters filters)
        {
            UpdateProgress(_loc["Duplicates_Analyzing"], _loc["Duplicates_FindingCandidates"]);
            LoadingProgressBar.Value = 10;
            
            return await Task.Run(() =>
            {
                return _db.FindDuplicatesWithFiltersAsync(filters, (progress) =>
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        LoadingProgressBar.Value = progress.Percentage;
                        UpdateProgress(progress.Stage, progress.Details);
                    });
                });
            });
        }

        private void UpdateProgress(string text, string details)
        {
            LoadingText.Text = text;
            LoadingDetails.Text = details;
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the TB suffix is reached, then prints
        /// at most two decimals. For example, 1,572,864 bytes becomes 1536 and then 1.5, giving
        /// "1.5 MB". Values below 1024, including negative ones, stay in bytes.
        /// </summary>
        private static string FormatSize(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            double d = bytes;
            while (d >= 1024 && i < suffix.Length - 1)
            {
                d /= 1024;
                i++;
            }
            return $"{d:0.##} {suffix[i]}";
        }

        private void OnGoToFileClick(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag is expected to carry the DuplicateFile it belongs to; any other
            // sender or tag is ignored.
            if (sender is MenuFlyoutItem item && item.Tag is DuplicateFile file)
            {
                _selectedDuplicateFile = file;
                GoToSelectedFile();
            }
        }

        private void OnCopyPathClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem item && item.Tag is DuplicateFile file)
            {
                _selectedDuplicateFile = file;
                CopySelectedFilePath();
            }
        }

        private void GoToSelectedFile()
        {
            if (_selectedDuplicateFile == null) return;

            // Capture values before closing dialog
            var diskId = _selectedDuplicateFile.DiskId;
            var filePath = _selectedDuplicateFile.Path;

            // Close the dialog first
            this.Hide();

            // Request navigation via event
            DispatcherQueue.TryEnqueue(() =>
            {
                // Raising the event through the queue runs subscribers after this click handler
                // has returned, rather than while the dialog is still closing.
                NavigateToFileRequested?.Invoke(diskId, filePath);
            });
        }

        private void CopySelectedFilePath()
        {
            if (_selectedDuplicateFile == null) return;

            // Use the disk's original path if available
            var disk = _disks.FirstOrDefault(d => d.Id == _selectedDuplicateFile.DiskId);
            // If the disk is not found or has no root, the base is empty, and Path.Combine returns
            // the stored path unchanged. If the stored path is already rooted, Path.Combine also
            // ignores the base.
            var baseDir = disk?.RootPathOrName ?? "";
            var fullPath = System.IO.Path.Combine(baseDir, _selectedDuplicateFile.Path);
            
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(fullPath);
            // The combined path is put on the system clipboard as plain text; nothing in the
            // dialog changes.
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }
    }
}
