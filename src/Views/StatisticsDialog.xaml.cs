/*
 * Fills a statistics dialog for one catalogued disk from a statistics object that is handed in
 * already computed. The constructor stores the localization service, the disk and the statistics,
 * then sets the localized labels and the dialog width, and calls LoadData. LoadData writes the
 * summary text and then calls the loaders for the file-type list, a proportional segmented bar,
 * top extensions, largest files and largest folders. Each loader returns early when its collection
 * is null or empty, so that section keeps what the XAML gives it. Type colors come from a static
 * hex table that ParseColor turns into brushes, and sizes use 1024-based units.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using DiskCatalog.Models;
using DiskCatalog.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DiskCatalog.Views
{
    public sealed partial class StatisticsDialog : ContentDialog
    {
        private readonly LocalizationService _loc;
        private readonly Disk _disk;
        /// <summary>
        /// Only read after construction; every loader takes its data from here, and nothing is
        /// recalculated.
        /// </summary>
        private readonly DiskStatistics _stats;

        // Mapování typů souborů na barvy
        private static readonly Dictionary<FileType, string> FileTypeChartColors = new()
        {
            { FileType.Image, "#E74C3C" },
            { FileType.Video, "#9B59B6" },
            { FileType.Audio, "#3498DB" },
            { FileType.Document, "#2ECC71" },
            { FileType.Archive, "#F39C12" },
            { FileType.Code, "#1ABC9C" },
            { FileType.Executable, "#E67E22" },
            { FileType.Unknown, "#95A5A6" }
        };

        public StatisticsDialog(LocalizationService loc, Disk disk, DiskStatistics stats)
        {
            // Must run before any named element below is touched, because InitializeComponent is
            // what creates TotalSizeLabel and the other controls.
            this.InitializeComponent();
            
            _loc = loc;
            _disk = disk;
            _stats = stats;

            Title = _loc["Stats_Title"] + " - " + disk.Name;
            CloseButtonText = _loc["Btn_Close"];

            // Lokalizace
            TotalSizeLabel.Text = _loc["Stats_TotalSize"];
            TotalFilesLabel.Text = _loc["Stats_TotalFiles"];
            TotalFoldersLabel.Text = _loc["Stats_TotalFolders"];
            DateRangeLabel.Text = _loc["Stats_DateRange"];
            DiskInfoHeader.Text = _loc["Stats_DiskInfo"];
            MediaTypeLabel.Text = _loc["Stats_MediaType"];
            ScanDateLabel.Text = _loc["Stats_ScanDate"];
            OldestFileLabel.Text = _loc["Stats_OldestFile"];
            NewestFileLabel.Text = _loc["Stats_NewestFile"];
            FileTypesHeader.Text = _loc["Stats_FileTypes"];
            TopExtensionsHeader.Text = _loc["Stats_TopExtensions"];
            LargestFilesHeader.Text = _loc["Stats_LargestFiles"];
            LargestFoldersHeader.Text = _loc["Stats_LargestFolders"];

            // Nastavení rozměrů dialogu
            Resources["ContentDialogMinWidth"] = 900.0;
            // The ContentDialog template reads these resource keys, so setting them in the
            // dialog's own Resources widens this one dialog without changing the others.
            Resources["ContentDialogMaxWidth"] = 1200.0;

            LoadData();
        }

        private void LoadData()
        {
            // Souhrnné informace
            TotalSizeValue.Text = _disk.FormattedSize;
            TotalFilesValue.Text = _stats.TotalFiles.ToString("N0");
            TotalFoldersValue.Text = _stats.TotalFolders.ToString("N0");

            // Časový rozsah
            if (_stats.OldestFile.HasValue && _stats.NewestFile.HasValue)
            {
                // Runs only when both dates exist; otherwise DateRangeValue keeps its XAML text.
                var timeSpan = _stats.NewestFile.Value - _stats.OldestFile.Value;
                // Whole years are found by truncating days / 365. For example, 800 days gives
                // 2.19, which becomes 2, and the text shows a year range plus the localized year
                // count. 300 days gives 0, so the text falls back to a year-month range instead.
                int years = (int)(timeSpan.Days / 365.0);
                DateRangeValue.Text = years > 0 
                    ? $"{_stats.OldestFile:yyyy} - {_stats.NewestFile:yyyy}\n({string.Format(_loc["Stats_Years"], years)})"
                    : $"{_stats.OldestFile:yyyy-MM} - {_stats.NewestFile:yyyy-MM}";
            }

            // Informace o disku
            MediaTypeValue.Text = GetMediaTypeName(_disk.MediaType);
            ScanDateValue.Text = _disk.FormattedScanDate;
            // A missing date shows as "-" instead of an empty field.
            OldestFileValue.Text = _stats.OldestFile?.ToString("yyyy-MM-dd") ?? "-";
            NewestFileValue.Text = _stats.NewestFile?.ToString("yyyy-MM-dd") ?? "-";

            // Each loader writes only its own control, so the order of these calls has no effect
            // on the result.
            LoadFileTypes();
            LoadExtensions();
            LoadLargestFiles();
            LoadLargestFolders();
        }

        private void LoadFileTypes()
        {
            if (_stats.FileTypeStats == null || _stats.FileTypeStats.Count == 0)
                return;

            // The largest type gets a 150-wide bar and the others scale to it. A type of 150 MB
            // next to a 600 MB maximum gets 37.5. totalSize is passed on to size the segments of
            // the stacked bar.
            var maxSize = _stats.FileTypeStats.Values.Max(t => t.TotalSize);
            var totalSize = _stats.FileTypeStats.Values.Sum(t => t.TotalSize);
            
            // Sorted largest first. A type missing from the color table falls back to the same
            // gray as Unknown.
            var items = _stats.FileTypeStats.Values
                .OrderByDescending(t => t.TotalSize)
                .Select(t => new FileTypeDisplayItem
                {
                    TypeName = GetFileTypeName(t.Type),
                    Color = new SolidColorBrush(ParseColor(FileTypeChartColors.GetValueOrDefault(t.Type, "#95A5A6"))),
                    FileCount = t.FileCount.ToString("N0"),
                    FormattedSize = FormatSize(t.TotalSize),
                    BarWidth = maxSize > 0 ? (t.TotalSize * 150.0 / maxSize) : 0
                })
                .ToList();

            FileTypesRepeater.ItemsSource = items;

            // Segmentovaný bar chart
            LoadSegmentedBar(totalSize);
        }

        private void LoadSegmentedBar(long totalSize)
        {
            // Cleared first so that a repeated call does not stack old columns and borders under
            // the new ones.
            SegmentedBarPanel.Children.Clear();
            SegmentedBarPanel.ColumnDefinitions.Clear();
            
            // A zero total would divide by zero in the ratio below, so nothing is drawn.
            if (totalSize == 0 || _stats.FileTypeStats == null)
                return;

            var orderedStats = _stats.FileTypeStats.Values
                .Where(t => t.TotalSize > 0)
                .OrderByDescending(t => t.TotalSize)
                .ToList();
            
            if (orderedStats.Count == 0)
                return;

            // Vytvoření sloupců podle podílů velikostí
            foreach (var stat in orderedStats)
            {
                // Star widths are relative, so the kept columns still fill the whole bar. For
                // sizes 900, 97 and 3 out of 1000, the ratios are 0.9, 0.097 and 0.003. The third
                // is skipped, and the first two share the width 0.9 : 0.097.
                double ratio = (double)stat.TotalSize / totalSize;
                if (ratio < 0.005) continue; // Skip tak malé segmenty
                
                SegmentedBarPanel.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new Microsoft.UI.Xaml.GridLength(ratio, Microsoft.UI.Xaml.GridUnitType.Star)
                });
            }

            int colIndex = 0;
            int totalColumns = SegmentedBarPanel.ColumnDefinitions.Count;
            
            foreach (var stat in orderedStats)
            {
                // This skip test must match the one in the first loop. That keeps colIndex in step
                // with the columns created there, so each border lands in the column sized for its
                // type.
                double ratio = (double)stat.TotalSize / totalSize;
                if (ratio < 0.005) continue;

                string color = FileTypeChartColors.GetValueOrDefault(stat.Type, "#95A5A6");
                
                // Rozhodnutí o zaoblení rohů
                var cornerRadius = new Microsoft.UI.Xaml.CornerRadius(0);
                // Rounding only the outer ends makes the segments look like one rounded bar: a
                // lone segment gets all four corners, the first gets its left corners, the last
                // gets its right corners, and middle segments stay square.
                if (totalColumns == 1)
                {
                    cornerRadius = new Microsoft.UI.Xaml.CornerRadius(4);
                }
                else if (colIndex == 0)
                {
                    cornerRadius = new Microsoft.UI.Xaml.CornerRadius(4, 0, 0, 4);
                }
                else if (colIndex == totalColumns - 1)
                {
                    cornerRadius = new Microsoft.UI.Xaml.CornerRadius(0, 4, 4, 0);
                }

                var border = new Border
                {
                    Background = new SolidColorBrush(ParseColor(color)),
                    CornerRadius = cornerRadius
                };

                // Tooltip
                string typeName = GetFileTypeName(stat.Type);
                // The percentage is measured against the full total, including skipped tiny types,
                // so the kept segments can add up to slightly less than 100 %. P1 turns 0.097 into
                // about "9.7 %", depending on the culture.
                string tooltip = typeName + ": " + FormatSize(stat.TotalSize) + " (" + ratio.ToString("P1") + ")";
                ToolTipService.SetToolTip(border, tooltip);

                Grid.SetColumn(border, colIndex);
                SegmentedBarPanel.Children.Add(border);
                
                colIndex++;
            }
        }

        private void LoadExtensions()
        {
            if (_stats.TopExtensions == null || _stats.TopExtensions.Count == 0)
                return;

            // The maximum is taken over the whole list, while only the first ten entries are
            // shown. Each shown bar is scaled to 120 against that maximum.
            var maxSize = _stats.TopExtensions.Max(e => e.TotalSize);
            
            var items = _stats.TopExtensions
                .Take(10)
                .Select(e => new
                {
                    Extension = e.Extension,
                    FileCount = e.FileCount.ToString("N0"),
                    FormattedSize = e.FormattedSize,
                    BarWidth = maxSize > 0 ? (e.TotalSize * 120.0 / maxSize) : 0
                })
                .ToList();

            ExtensionsRepeater.ItemsSource = items;
        }

        private void LoadLargestFiles()
        {
            if (_stats.LargestFiles == null || _stats.LargestFiles.Count == 0)
                return;

            // The first ten model objects are bound as they are, with no projection, so their own
            // formatted properties are what the template displays.
            var items = _stats.LargestFiles.Take(10).ToList();
            LargestFilesRepeater.ItemsSource = items;
        }

        private void LoadLargestFolders()
        {
            if (_stats.LargestFolders == null || _stats.LargestFolders.Count == 0)
                return;

            // The file count goes through a localized format string, so the word order and the
            // wording of "files" follow the current language.
            var items = _stats.LargestFolders
                .Take(10)
                .Select(f => new
                {
                    Name = f.Name,
                    Path = f.Path,
                    FileCount = string.Format(_loc["Stats_FilesCount"], f.FileCount.ToString("N0")),
                    TotalSize = f.FormattedSize
                })
                .ToList();

            LargestFoldersRepeater.ItemsSource = items;
        }

        private string GetMediaTypeName(MediaType type)
        {
            // An enum value with no case here shows as "-".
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
        /// Vrací lokalizovaný název typu souboru.
        /// </summary>
        private string GetFileTypeName(FileType type)
        {
            // Unknown and any value not listed share the "FileType_Other" key.
            return type switch
            {
                FileType.Image => _loc["FileType_Image"],
                FileType.Video => _loc["FileType_Video"],
                FileType.Audio => _loc["FileType_Audio"],
                FileType.Document => _loc["FileType_Document"],
                FileType.Archive => _loc["FileType_Archive"],
                FileType.Code => _loc["FileType_Code"],
                FileType.Executable => _loc["FileType_Executable"],
                FileType.Unknown => _loc["FileType_Other"],
                _ => _loc["FileType_Other"]
            };
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or reaches TB. For example, 1,572,864
        /// becomes 1536 KB and then 1.5 MB, shown as "1.5 MB". Values beyond that stay in TB, such
        /// as "2048 TB".
        /// </summary>
        private static string FormatSize(long bytes)
        {
            string[] sizes = ["B", "KB", "MB", "GB", "TB"];
            int order = 0;
            double size = bytes;
            while (size >= 1024 && order < sizes.Length - 1)
            {
                order++;
                size /= 1024;
            }
            return $"{size:0.##} {sizes[order]}";
        }

        /// <summary>
        /// Reads exactly the first six hex digits after the leading '#' characters as red, green
        /// and blue, and always uses full opacity.
        /// </summary>
        private static global::Windows.UI.Color ParseColor(string hex)
        {
            hex = hex.TrimStart('#');
            return global::Windows.UI.Color.FromArgb(255,
                byte.Parse(hex.AsSpan(0, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(hex.AsSpan(2, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(hex.AsSpan(4, 2), System.Globalization.NumberStyles.HexNumber));
        }
    }

    /// <summary>
    /// Položka pro zobrazení typu souboru s barvou.
    /// </summary>
    public class FileTypeDisplayItem
    {
        public string TypeName { get; set; } = string.Empty;
        /// <summary>
        /// The gray default is always replaced by LoadFileTypes with the color of the type.
        /// </summary>
        public SolidColorBrush Color { get; set; } = new SolidColorBrush(Microsoft.UI.Colors.Gray);
        public string FileCount { get; set; } = "0";
        public string FormattedSize { get; set; } = "0 B";
        /// <summary>
        /// The bar length in pixels, from 0 up to 150 for the largest type. It is 0 when every size
        /// is zero.
        /// </summary>
        public double BarWidth { get; set; }
    }
}
