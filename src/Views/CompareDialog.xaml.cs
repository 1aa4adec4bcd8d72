/*
 * Lets the user pick two catalogued disks and compares their files, showing totals for each disk,
 * the files found on only one side and the files present on both. The Compare button handler
 * checks the selection, switches the panels to a loading state and awaits CompareDisksAsync. That
 * method loads each disk's files through the database service on background tasks and matches them
 * by a name-and-size key, while progress labels are posted through the dispatcher queue. The
 * handler then writes the results into text blocks and binds the largest common files to a list
 * view.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using DiskCatalog.Services;
using DiskCatalog.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiskCatalog.Views
{
    public sealed partial class CompareDialog : ContentDialog
    {
        private readonly LocalizationService _loc;
        private readonly DatabaseService _db;
        private readonly List<Disk> _disks;

        /// <summary>
        /// Both combo boxes share one disk list. With two or more disks, the first two are
        /// preselected so Compare can run at once; otherwise nothing is selected and the handler
        /// cancels until the user picks.
        /// </summary>
        public CompareDialog(LocalizationService loc, DatabaseService db, List<Disk> disks)
        {
            this.InitializeComponent();
            _loc = loc;
            _db = db;
            _disks = disks;
            
            UpdateLocalizedStrings();
            
            DiskAComboBox.ItemsSource = disks;
            DiskBComboBox.ItemsSource = disks;
            
            if (disks.Count >= 2)
            {
                DiskAComboBox.SelectedIndex = 0;
                DiskBComboBox.SelectedIndex = 1;
            }
            
            // Writing these keys into the dialog's own resources overrides the theme's width
            // limits, giving the side-by-side results room.
            Resources["ContentDialogMinWidth"] = 1200.0;
            Resources["ContentDialogMaxWidth"] = 1500.0;
        }

        /// <summary>
        /// The A and B columns reuse the same localization keys, and the info lines get a bullet
        /// prefix added in code.
        /// </summary>
        private void UpdateLocalizedStrings()
        {
            Title = _loc["Compare_Title"];
            PrimaryButtonText = _loc["Btn_Compare"];
            CloseButtonText = _loc["Btn_Close"];
            
            LabelDiskA.Text = _loc["Compare_DiskA"];
            LabelDiskB.Text = _loc["Compare_DiskB"];
            
            LabelAFiles.Text = _loc["Compare_Files"];
            LabelAFolders.Text = _loc["Compare_Folders"];
            LabelASize.Text = _loc["Compare_Size"];
            LabelAOnlyHere.Text = _loc["Compare_OnlyHere"];
            LabelAMediaType.Text = _loc["Compare_MediaType"];
            
            LabelBFiles.Text = _loc["Compare_Files"];
            LabelBFolders.Text = _loc["Compare_Folders"];
            LabelBSize.Text = _loc["Compare_Size"];
            LabelBOnlyHere.Text = _loc["Compare_OnlyHere"];
            LabelBMediaType.Text = _loc["Compare_MediaType"];
            
            CommonHeader.Text = _loc["Compare_Common"];
            LabelCommonCount.Text = _loc["Compare_Count"];
            LabelCommonSize.Text = _loc["Compare_Size"];
            
            InfoTitle.Text = _loc["Compare_InfoTitle"];
            InfoOnlyA.Text = "• " + _loc["Compare_InfoOnlyA"];
            InfoOnlyB.Text = "• " + _loc["Compare_InfoOnlyB"];
            InfoCommon.Text = "• " + _loc["Compare_InfoCommon"];
            
            SelectHint.Text = _loc["Compare_SelectHint"];
            LoadingText.Text = _loc["Compare_Loading"];
        }

        private async void OnCompareClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var diskA = DiskAComboBox.SelectedItem as Disk;
            var diskB = DiskBComboBox.SelectedItem as Disk;
            
            // Rejects an empty selection or the same disk on both sides, compared by Id; the
            // dialog stays open with no message.
            if (diskA == null || diskB == null || diskA.Id == diskB.Id)
            {
                args.Cancel = true;
                return;
            }

            // Cancel is set even for a valid choice so the primary button does not close the
            // dialog. It must be set before the first await, because the dialog reads it when the
            // async void handler first returns.
            args.Cancel = true;
            InstructionsPanel.Visibility = Visibility.Collapsed;
            LoadingPanel.Visibility = Visibility.Visible;
            ResultsGrid.Visibility = Visibility.Collapsed;

            try
            {
                var results = await CompareDisksAsync(diskA, diskB);
                
                DiskAHeader.Text = diskA.Name;
                DiskBHeader.Text = diskB.Name;
                
                DiskAFiles.Text = diskA.TotalFiles.ToString("N0");
                DiskAFolders.Text = diskA.TotalFolders.ToString("N0");
                DiskASize.Text = FormatSize(diskA.TotalSize);
                DiskAOnlyCount.Text = results.OnlyInACount.ToString("N0");
                DiskAOnlySize.Text = $"({FormatSize(results.OnlyInASize)})";
                DiskAType.Text = GetMediaTypeName(diskA.MediaType);

                DiskBFiles.Text = diskB.TotalFiles.ToString("N0");
                DiskBFolders.Text = diskB.TotalFolders.ToString("N0");
                DiskBSize.Text = FormatSize(diskB.TotalSize);
                DiskBOnlyCount.Text = results.OnlyInBCount.ToString("N0");
                DiskBOnlySize.Text = $"({FormatSize(results.OnlyInBSize)})";
                DiskBType.Text = GetMediaTypeName(diskB.MediaType);

                CommonCount.Text = results.CommonCount.ToString("N0");
                CommonSizeText.Text = FormatSize(results.CommonSize);
                
                // Only the 1000 largest common files are listed, in descending size; the common
                // count and size shown above come from the results separately.
                var topCommon = results.Common.OrderByDescending(f => f.Size).Take(1000)
                    .Select(f => new CommonFileDisplay { Name = f.FileName, SizeFormatted = FormatSize(f.Size) }).ToList();
                CommonListView.ItemsSource = topCommon;

                LoadingPanel.Visibility = Visibility.Collapsed;
                ResultsGrid.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LoadingPanel.Visibility = Visibility.Collapsed;
                InstructionsPanel.Visibility = Visibility.Visible;
                SelectHint.Text = $"{_loc["Error"]}: {ex.Message}";
            }
        }

        private async Task<CompareResult> CompareDisksAsync(Disk diskA, Disk diskB)
        {
            var result = new CompareResult();
            UpdateProgress(_loc["Compare_LoadingDiskA"], $"{diskA.Name} ({string.Format(_loc["Compare_FilesCount"], diskA.TotalFiles.ToString("N0"))})");
            // Each load is wrapped in Task.Run and the loads run one after the other, so the
            // progress text always names the disk being read.
            var filesA = await Task.Run(() => _db.GetAllFilesForDiskAsync(diskA.Id, true));
            UpdateProgress(_loc["Compare_LoadingDiskB"], $"{diskB.Name} ({string.Format(_loc["Compare_FilesCount"], diskB.TotalFiles.ToString("N0"))})");
            var filesB = await Task.Run(() => _db.GetAllFilesForDiskAsync(diskB.Id, true));
            UpdateProgress(_loc["Compare_Comparing"], string.Format(_loc["Compare_VsFiles"], filesA.Count.ToString("N0"), filesB.Count.ToString("N0")));

            await Task.Run(() =>
            {
                // Files are keyed as "name|size" and folders are ignored. For example, a.jpg of
                // 2048 bytes becomes "a.jpg|2048", and it counts as common if any file with that
                // name and size exists anywhere on the other disk. A renamed file lands in the
                // only-here list of both disks.
                var hashA = new HashSet<string>(filesA.Select(f => $"{f.FileName}|{f.Size}"));
                var hashB = new HashSet<string>(filesB.Select(f => $"{f.FileName}|{f.Size}"));

                // Duplicates on one disk collapse in the hash set, but this loop adds each of A's
                // records separately, so Common holds A's entries, repeats included.
                foreach (var fileA in filesA)
                {
                    var key = $"{fileA.FileName}|{fileA.Size}";
                    if (!hashB.Contains(key))
                        result.OnlyInA.Add(fileA);
                    else
                        result.Common.Add(fileA);
                }

                // This pass only collects B's unmatched files, because common files were already
                // taken from A.
                foreach (var fileB in filesB)
                {
                    var key = $"{fileB.FileName}|{fileB.Size}";
                    if (!hashA.Contains(key))
                        result.OnlyInB.Add(fileB);
                }
            });

            return result;
        }

        private void UpdateProgress(string text, string details)
        {
            // Posting to the dispatcher queue makes the label changes run on the UI thread
            // whichever thread calls this; the result of TryEnqueue is ignored.
            DispatcherQueue.TryEnqueue(() =>
            {
                LoadingText.Text = text;
                LoadingDetails.Text = details;
            });
        }

        private string GetMediaTypeName(MediaType type)
        {
            // Any enum value not listed falls through to "-".
            return type switch
            {
                MediaType.InternalHDD => _loc["Stats_MediaType_InternalHDD"],
                MediaType.ExternalHDD => _loc["Stats_MediaType_ExternalHDD"],
                MediaType.SSD => _loc["Stats_MediaType_SSD"],
                MediaType.USBPendrive => _loc["Stats_MediaType_USBPendrive"],
                MediaType.SDCard => _loc["Stats_MediaType_SDCard"],
                MediaType.CDDisc => _loc["Stats_MediaType_CDDisc"],
                MediaType.DVDDisc => _loc["Stats_MediaType_DVDDisc"],
                MediaType.BluRayDisc => _loc["Stats_MediaType_BluRayDisc"],
                MediaType.Smartphone => _loc["Stats_MediaType_Smartphone"],
                MediaType.NetworkDrive => _loc["Stats_MediaType_NetworkDrive"],
                MediaType.Other => _loc["Stats_MediaType_Other"],
                _ => "-"
            };
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or TB is reached; larger sizes stay in TB.
        /// For example, 1536 gives order 1 and 1.5, so "1.5 KB". 1048576 gives "1 MB" because
        /// "0.##" drops trailing zeros. Zero and negative values stay in bytes.
        /// </summary>
        private static string FormatSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            double size = bytes;
            while (size >= 1024 && order < sizes.Length - 1) { order++; size /= 1024; }
            return $"{size:0.##} {sizes[order]}";
        }
    }

    /// <summary>
    /// Row model for the common-files list, holding the file name and its preformatted size string.
    /// </summary>
    public class CommonFileDisplay
    {
        public string Name { get; set; } = string.Empty;
        public string SizeFormatted { get; set; } = string.Empty;
    }
}
