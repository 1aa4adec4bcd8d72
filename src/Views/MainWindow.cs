using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DiskCatalog.Views;

/// <summary>
/// Main window for DiskCatalog application.
/// </summary>
public sealed partial class MainWindow : Window
{
    private readonly LocalizationService _loc;
    private readonly SettingsService _settings;
    private readonly DatabaseService _db;
    private long? _currentParentId;
    private Disk? _currentDisk;
    private Windows.Media.Playback.MediaPlayer? _mediaPlayer;
    private bool _isPlaying;
    private DiskScannerService? _currentScanner;

    // Advanced search state for pagination
    private int _searchTotalResults;
    /// <summary>
    /// Search results are paged in blocks of this size. The filter and disk ids kept below let
    /// later pages repeat the same query against _searchTotalResults.
    /// </summary>
    private const int SearchPageSize = 1000;
    private AdvancedSearchFilter? _lastSearchFilter;
    private List<long>? _lastSearchDiskIds;
    private bool _splashShown;
    private FileEntry? _selectedFile;
    private SearchResult? _selectedSearchResult;
    private bool _isTreeViewMode; // true = folder tree, false = disk list
    private AppWindow? _appWindow;
    private Button? _copyPathButton;
    private bool _isClosingConfirmed; // True when user confirmed they want to close
    private bool _isScanWarningOpen; // True while the scan-in-progress warning is shown
    private string? _scanWarningResult; // Stores scan result warning to show after dialog renders
    private Grid? _selectedRowGrid; // Currently selected row grid
}
