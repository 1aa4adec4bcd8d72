using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DiskCatalog.Models;
using DiskCatalog.Services;

namespace DiskCatalog.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly DatabaseService _db;
    private readonly DiskScannerService _scanner;
    private readonly LocalizationService _loc;
    private readonly SettingsService _settings;
    private readonly ExportService _export;

    public LocalizationService Loc => _loc;

    [ObservableProperty]
    private ObservableCollection<Disk> _disks = new();

    [ObservableProperty]
    private Disk? _selectedDisk;

    [ObservableProperty]
    private ObservableCollection<FileEntry> _files = new();

    [ObservableProperty]
    private FileEntry? _selectedFile;

    [ObservableProperty]
    private ObservableCollection<SearchResult> _searchResults = new();

    [ObservableProperty]
    private string _searchQuery = string.Empty;

    [ObservableProperty]
    private bool _isSearching;

    [ObservableProperty]
    private bool _isScanning;

    [ObservableProperty]
    private string _scanProgress = string.Empty;

    [ObservableProperty]
    private int _scanProgressPercent;

    [ObservableProperty]
    private string _statusText = string.Empty;

    [ObservableProperty]
    private bool _showSearchResults;

    public MainViewModel(
        DatabaseService db,
        DiskScannerService scanner,
        LocalizationService loc,
        SettingsService settings,
        ExportService export)
    {
        _db = db;
        _scanner = scanner;
        _loc = loc;
        _settings = settings;
        _export = export;

        _scanner.ProgressChanged += OnScanProgress;

        // Load initial data
        _ = LoadDisksAsync();
    }

    private async Task LoadDisksAsync()
    {
        var disks = await _db.GetAllDisksAsync();
        Disks = new ObservableCollection<Disk>(disks);
        UpdateStatus();
    }

    private async Task LoadFilesForDiskAsync(long diskId, long? parentId = null)
    {
        var files = await _db.GetFilesAsync(diskId, parentId);
        Files = new ObservableCollection<FileEntry>(files);
    }

    public async Task LoadChildrenAsync(FileEntry folder)
    {
        if (!folder.IsFolder || SelectedDisk == null)
            return;

        await _db.GetFilesAsync(SelectedDisk.Id, folder.Id);
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        if (string.IsNullOrWhiteSpace(SearchQuery))
        {
            ShowSearchResults = false;
            SearchResults.Clear();
            return;
        }

        IsSearching = true;
        ShowSearchResults = true;

        try
        {
            var results = await _db.SearchAsync(SearchQuery, SelectedDisk?.Id, 1000);
            SearchResults = new ObservableCollection<SearchResult>(results);
        }
        finally
        {
            IsSearching = false;
        }
    }

    [RelayCommand]
    private void ClearSearch()
    {
        SearchQuery = string.Empty;
        ShowSearchResults = false;
        SearchResults.Clear();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        await LoadDisksAsync();
        if (SelectedDisk != null)
            await LoadFilesForDiskAsync(SelectedDisk.Id);
    }

    [RelayCommand]
    private async Task DeleteDiskAsync()
    {
        if (SelectedDisk == null)
            return;

        await _db.DeleteDiskAsync(SelectedDisk.Id);
        Disks.Remove(SelectedDisk);
        SelectedDisk = null;
        Files.Clear();
        UpdateStatus();
    }

    public async Task<ScanResult> ScanDiskAsync(
        string path,
        string name,
        string? category,
        string? notes,
        string? color,
        bool generateThumbnails,
        bool generateAudioPreviews,
        bool generateVideoThumbnails,
        MediaType mediaType,
        ThumbnailQuality thumbnailQuality = ThumbnailQuality.Low,
        CancellationToken ct = default)
    {
        IsScanning = true;
        ScanProgress = _loc["Dialog_AddDisk_Scanning"];
        ScanProgressPercent = 0;

        try
        {
            var result = await _scanner.ScanAsync(path, name, category, notes, color,
                generateThumbnails, generateAudioPreviews, generateVideoThumbnails, mediaType, thumbnailQuality, ct);

            if (result.Success)
                await LoadDisksAsync();

            return result;
        }
        finally
        {
            IsScanning = false;
            ScanProgress = string.Empty;
        }
    }

    private void OnScanProgress(ScanProgress progress)
    {
        ScanProgress = $"{progress.FilesScanned:N0} {_loc["Status_Files"]}, {progress.FoldersScanned:N0} folders";
    }

    public void CancelScan()
    {
        _scanner.Cancel();
    }

    public async Task<List<DuplicateGroup>> FindDuplicatesAsync(List<long>? diskIds = null)
    {
        return await _db.FindDuplicatesAsync(diskIds, null, 500);
    }

    public async Task<DiskStatistics> GetStatisticsAsync(long diskId)
    {
        return await _db.GetStatisticsAsync(diskId);
    }

    public async Task ExportAsync(long diskId, string path, string format)
    {
        switch (format.ToLower())
        {
            case "csv":
                await _export.ExportToCsvAsync(diskId, path);
                break;
            case "json":
                await _export.ExportToJsonAsync(diskId, path);
                break;
            case "html":
                await _export.ExportToHtmlAsync(diskId, path);
                break;
        }
    }

    public async Task ExportDuplicatesAsync(List<DuplicateGroup> duplicates, string path)
    {
        await _export.ExportDuplicatesToHtmlAsync(duplicates, path);
    }

    private void UpdateStatus()
    {
        var totalFiles = Disks.Sum(d => d.TotalFiles);
        var totalSize = Disks.Sum(d => d.TotalSize);
        StatusText = $"{Disks.Count} {_loc["Status_Disks"]} | {totalFiles:N0} {_loc["Status_Files"]} | {FormatSize(totalSize)}";

        if (SelectedDisk != null)
        {
            StatusText += $" | {_loc["Status_Selected"]}: {SelectedDisk.Name} ({SelectedDisk.TotalFiles:N0} {_loc["Status_Files"]})";
        }
    }

    private static string FormatSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        int order = 0;
        double size = bytes;
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }
        return $"{size:0.##} {sizes[order]}";
    }

    partial void OnSelectedDiskChanged(Disk? value)
    {
        if (value != null)
        {
            _ = LoadFilesForDiskAsync(value.Id);
        }
        else
        {
            Files.Clear();
        }
        UpdateStatus();
    }
}
