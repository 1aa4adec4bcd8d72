/*
 * Builds the main window in code: the fields create the named controls up front,
 * InitializeComponent nests them in Grids (toolbar, then a three-column band of sidebar, content
 * and preview, then status bar), and the Create* methods wire each control to its handler as they
 * place it. Many controls share a grid cell and several start collapsed, so what shows is decided
 * later by changing Visibility, not by adding or removing children. List and grid views get small
 * templates loaded from markup strings. As their items are realized, AttachToItemRoots and
 * PresentIn put one factory-built element into each template root and reattach per-row handlers
 * without stacking duplicates on recycled roots. The helpers at the end return their argument so
 * the layout reads as nested calls.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using DiskCatalog.Models;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// One star unit takes the space left after fixed and Auto sizes. For example, main's columns
    /// of 280, Star and 320 in a 1400-pixel-wide window leave 800 for the middle column.
    /// </summary>
    private static readonly GridLength Star = new(1, GridUnitType.Star);

    // Status bar and scan progress.
    private TextBlock StatusText = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Starts collapsed, so the status bar's right-hand Auto column takes no width and only
    /// StatusText shows until the panel is made visible.
    /// </summary>
    private StackPanel ScanProgressPanel = new() { Orientation = Orientation.Horizontal, Spacing = 8, Visibility = Visibility.Collapsed };
    private ProgressRing ScanProgressRing = new() { Width = 16, Height = 16 };
    private TextBlock ScanProgressText = new() { VerticalAlignment = VerticalAlignment.Center };
    private ProgressBar ThumbnailProgressBar = new() { Width = 120, VerticalAlignment = VerticalAlignment.Center };
    private TextBlock ThumbnailProgressText = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Its Content is set to CancelScanText in CreateStatusBar, so the button's label is changed
    /// through that TextBlock.
    /// </summary>
    private Button BtnCancelScan = new();
    private TextBlock CancelScanText = new();

    // Breadcrumb bar.
    private ScrollViewer BreadcrumbPanel = new()
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollMode = ScrollMode.Enabled,
        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        VerticalScrollMode = ScrollMode.Disabled
    };
    /// <summary>
    /// Set as BreadcrumbPanel's content in CreateContentArea, so crumbs added here scroll sideways
    /// once they are wider than the column.
    /// </summary>
    private StackPanel BreadcrumbStack = new() { Orientation = Orientation.Horizontal };

    // Search results.
    private Grid SearchResultsPanel = new() { Visibility = Visibility.Collapsed };
    /// <summary>
    /// Placed side by side in the left, star-width column of the results header, with the close
    /// button in the Auto column.
    /// </summary>
    private TextBlock SearchResultsHeader = new();
    private TextBlock SearchResultsCount = new();
    private Button BtnCloseSearchResults = new();
    private Border SearchColumnHeadersBorder = new();
    /// <summary>
    /// This view and the four below all share row 2 of SearchResultsPanel; only this list starts
    /// visible, and the others show when their Visibility changes.
    /// </summary>
    private ListView SearchResultsListView = new();
    private GridView SearchThumbnailsGridView = new() { Visibility = Visibility.Collapsed };
    private ListView SearchAudioListView = new() { Visibility = Visibility.Collapsed };
    private GridView SearchVideoGridView = new() { Visibility = Visibility.Collapsed };
    private StackPanel SearchNoMediaPanel = new() { Visibility = Visibility.Collapsed };
    private TextBlock SearchNoMediaText = new();
    /// <summary>
    /// Its child is a horizontal strip built in CreateSearchResultsPanel: page info, total size,
    /// then the four paging buttons around the current-page text.
    /// </summary>
    private Border SearchPaginationPanel = new();
    private TextBlock SearchPaginationInfo = new() { VerticalAlignment = VerticalAlignment.Center };
    private TextBlock SearchTotalSizeText = new() { VerticalAlignment = VerticalAlignment.Center };
    private Button BtnSearchFirstPage = new();
    private Button BtnSearchPrevPage = new();
    private Button BtnSearchNextPage = new();
    private Button BtnSearchLastPage = new();
    private TextBlock SearchCurrentPageText = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Filled with the two items in CreateContextMenus; result rows also get their own per-row menu
    /// from AttachSearchItemMenu.
    /// </summary>
    private MenuFlyout SearchContextMenu = new();
    private MenuFlyoutItem SearchCtxGoToFile = new();
    private MenuFlyoutItem SearchCtxCopyPath = new();
    /// <summary>
    /// The buttons holding these search sort texts and icons are created inline in
    /// CreateSearchResultsPanel, so only the text and icon are reachable as fields.
    /// </summary>
    private TextBlock SearchSortNameText = new();
    private FontIcon SearchSortNameIcon = new();
    private TextBlock SearchSortDiskText = new();
    private FontIcon SearchSortDiskIcon = new();
    private TextBlock SearchSortSizeText = new();
    private FontIcon SearchSortSizeIcon = new();
    private TextBlock SearchSortTypeText = new();
    private FontIcon SearchSortTypeIcon = new();
    private TextBlock SearchSortDateText = new();
    private FontIcon SearchSortDateIcon = new();

    // Folders & files.
    private StackPanel EmptyFileState = new();
    private TextBlock SelectDiskText = new();
    /// <summary>
    /// Hosts the five sort buttons in one horizontal row, in content row 2 above the views grid.
    /// </summary>
    private Border ColumnHeadersBorder = new();
    /// <summary>
    /// Sits in row 0 of the views grid with FileListView in row 1. Its MaxHeight follows a third of
    /// that grid's height.
    /// </summary>
    private ListView FoldersListView = new();
    private ListView FileListView = new();
    /// <summary>
    /// This grid and the audio and video views start collapsed. When shown, they take row 1 of the
    /// views grid, under the folder list.
    /// </summary>
    private GridView ThumbnailsGridView = new() { Visibility = Visibility.Collapsed };
    private ListView AudioListView = new() { Visibility = Visibility.Collapsed };
    private GridView VideoGridView = new() { Visibility = Visibility.Collapsed };
    /// <summary>
    /// NoMediaMessage and EmptyFileState span both rows of the views grid, covering the folder list
    /// as well as the file views.
    /// </summary>
    private StackPanel NoMediaMessage = new() { Visibility = Visibility.Collapsed };
    private FontIcon NoMediaIcon = new();
    private TextBlock NoMediaText = new();
    /// <summary>
    /// Each sort button's content is built by SortButton from the matching text and icon fields
    /// below.
    /// </summary>
    private Button SortByName = new();
    private Button SortByType = new();
    private Button SortByFileCount = new();
    private Button SortBySize = new();
    private Button SortByDate = new();
    private TextBlock SortByDateText = new();
    private FontIcon SortByDateIcon = new();
    private TextBlock SortBySizeText = new();
    private FontIcon SortBySizeIcon = new();
    private TextBlock SortByFileCountText = new();
    private FontIcon SortByFileCountIcon = new();
    private TextBlock SortByTypeText = new();
    private FontIcon SortByTypeIcon = new();
    private TextBlock SortByNameText = new();
    private FontIcon SortByNameIcon = new();

    // Context menus.
    private MenuFlyout VideoContextMenu = new();
    /// <summary>
    /// Thumbnail, audio and video menus send Go to file and Copy path to the same two media
    /// handlers.
    /// </summary>
    private MenuFlyoutItem VideoCtxGoToFile = new();
    private MenuFlyoutItem VideoCtxCopyPath = new();
    private MenuFlyout AudioContextMenu = new();
    private MenuFlyoutItem AudioCtxGoToFile = new();
    private MenuFlyoutItem AudioCtxCopyPath = new();
    private MenuFlyout ThumbnailContextMenu = new();
    private MenuFlyoutItem ThumbnailCtxGoToFile = new();
    private MenuFlyoutItem ThumbnailCtxCopyPath = new();
    private MenuFlyout FileContextMenu = new();
    /// <summary>
    /// These four items make up FileContextMenu, the ContextFlyout of FileListView.
    /// </summary>
    private MenuFlyoutItem CtxAddTag = new();
    private MenuFlyoutItem CtxAddNote = new();
    private MenuFlyoutItem CtxExportFolder = new();
    private MenuFlyoutItem CtxCopyPath = new();

    // Disk list and folder tree.
    private ListView DiskListView = new();
    /// <summary>
    /// Starts collapsed. It shares sidebar row 1 with DiskListView and EmptyDiskStatePanel, so
    /// visibility decides which of the three shows.
    /// </summary>
    private Grid FolderTreePanel = new() { Visibility = Visibility.Collapsed };
    private StackPanel TreeEmptyState = new();
    private TreeView FolderTreeView = new();
    private TextBlock TreeSelectDiskText = new();
    /// <summary>
    /// The two switch buttons hold an icon plus a header TextBlock, placed in a horizontal row
    /// above the sidebar's content.
    /// </summary>
    private Button BtnViewDisks = new();
    private Button BtnViewTree = new();
    private FontIcon TreeIconGlyph = new();
    private TextBlock TreeViewHeader = new();
    private FontIcon DisksIconGlyph = new();
    private TextBlock DiskListHeader = new();
    private StackPanel EmptyDiskStatePanel = new();
    private Button EmptyStateAddButton = new();
    private TextBlock EmptyDiskText = new();

    // Preview panel.
    private StackPanel FilePreviewPanel = new() { Spacing = 8, Padding = new Thickness(8) };
    /// <summary>
    /// The preview children are stacked in this order: name, image, audio controls, folder info,
    /// then generic file info.
    /// </summary>
    private Image ThumbnailPreviewImage = new();
    private StackPanel AudioPreviewPanel = new() { Visibility = Visibility.Collapsed };
    private StackPanel FolderInfoPanel = new() { Visibility = Visibility.Collapsed };
    private StackPanel GenericFileInfoPanel = new() { Visibility = Visibility.Collapsed };
    private TextBlock PreviewFileName = new();
    private FontIcon GenericFileIcon = new();
    private TextBlock GenericFileName = new();
    private TextBlock GenericFileSize = new();
    private TextBlock GenericFileDate = new();
    private TextBlock GenericFileTypeDescription = new();
    private TextBlock GenericFileApplication = new();
    private TextBlock FolderInfoName = new();
    private TextBlock FolderInfoDetails = new();
    private TextBlock AudioDurationText = new();
    /// <summary>
    /// Its Content is PlayPauseIcon, so changing that icon's Glyph changes what the button shows.
    /// </summary>
    private Button BtnPlayAudio = new();
    private Button BtnStopAudio = new();
    private FontIcon PlayPauseIcon = new();

    // Media type filter.
    private StackPanel MediaTypeFilterPanel = new() { Orientation = Orientation.Horizontal, Spacing = 4 };
    private TextBlock FilterByMediaTypeText = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Each filter button shows its TextBlock field as content and carries its filter name in Tag,
    /// set in CreateContentArea.
    /// </summary>
    private Button FilterAll = new();
    private Button FilterSmartphone = new();
    private Button FilterNetworkDrive = new();
    private Button FilterMemoryModule = new();
    private Button FilterOther = new();
    private TextBlock FilterOtherText = new();
    private TextBlock FilterMemoryText = new();
    private TextBlock FilterNetworkText = new();
    private TextBlock FilterSmartphoneText = new();
    private Button FilterSDCard = new();
    private Button FilterCDDisc = new();
    private Button FilterDVDDisc = new();
    private Button FilterBluRayDisc = new();
    private TextBlock FilterBluRayText = new();
    private TextBlock FilterDVDText = new();
    private TextBlock FilterCDText = new();
    private TextBlock FilterSDText = new();
    private Button FilterInternalHDD = new();
    private Button FilterExternalHDD = new();
    private Button FilterSSD = new();
    private Button FilterUSBPendrive = new();
    private TextBlock FilterPendriveText = new();
    private TextBlock FilterSSDText = new();
    private TextBlock FilterExternalHDDText = new();
    private TextBlock FilterInternalHDDText = new();
    private TextBlock FilterAllText = new();

    // Toolbar.
    private Button BtnSettings = new();
    private Button BtnHelp = new();
    /// <summary>
    /// Opens LanguageFlyout, which is assigned as its flyout in CreateToolbar.
    /// </summary>
    private DropDownButton BtnLanguage = new();
    private MenuFlyout LanguageFlyout = new();
    private TextBlock ToolbarSettingsHeader = new();
    /// <summary>
    /// Bottom alignment puts the box at the foot of the toolbar strip, level with the button rows
    /// that sit under each group's header.
    /// </summary>
    private AutoSuggestBox SearchBox = new() { Width = 260, VerticalAlignment = VerticalAlignment.Bottom };
    private Button ViewModeList = new();
    private Button ViewModeThumbnails = new();
    private Button ViewModeAudio = new();
    private Button ViewModeVideo = new();
    private TextBlock ToolbarViewHeader = new();
    private Button BtnAdvancedSearch = new();
    private Button BtnCompareDisks = new();
    private Button BtnFindDuplicates = new();
    private Button BtnManageTags = new();
    private Button BtnRefresh = new();
    private TextBlock ToolbarToolsHeader = new();
    private Button BtnAdd = new();
    private Button BtnUpdate = new();
    private Button BtnExport = new();
    private Button BtnStatistics = new();
    private Button BtnDelete = new();
    private TextBlock ToolbarDiskHeader = new();
    /// <summary>
    /// Its flyout is built in CreateToolbar from the four menu items below.
    /// </summary>
    private DropDownButton BtnMore = new();
    private MenuFlyoutItem MenuScanHistory = new();
    private MenuFlyoutItem MenuColorSettings = new();
    private MenuFlyoutItem MenuAbout = new();
    private MenuFlyoutItem MenuExit = new();

    // Export progress (OnExportClick), shown in the preview column in place of the preview.
    private StackPanel ExportProgressPanel = new() { Spacing = 8, Padding = new Thickness(8), Visibility = Visibility.Collapsed };
    /// <summary>
    /// ExportProgressPanel is added to main after the preview ScrollViewer in the same cell, so
    /// once visible it is drawn over the preview.
    /// </summary>
    private FontIcon ExportStatusIcon = new() { FontSize = 32 };
    private TextBlock ExportStatusText = new() { TextWrapping = TextWrapping.Wrap };
    private ProgressBar ExportProgressBar = new();

    // Builds the window layout: toolbar on top, disks / folder tree on the left,
    // folders & files (or search results) in the middle, preview on the right and
    // the status bar at the bottom.
    private void InitializeComponent()
    {
        CreateContextMenus();

        var main = new Grid();
        main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
        main.ColumnDefinitions.Add(new ColumnDefinition { Width = Star });
        main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
        main.Children.Add(At(CreateSidebar(), 0, 0));
        main.Children.Add(At(CreateContentArea(), 0, 1));
        main.Children.Add(At(new ScrollViewer { Content = CreatePreviewPanel() }, 0, 2));
        main.Children.Add(At(Fill(ExportProgressPanel, ExportStatusIcon, ExportStatusText, ExportProgressBar), 0, 2));

        var root = new Grid();
        AddRows(root, GridLength.Auto, Star, GridLength.Auto);
        root.Children.Add(At(CreateToolbar(), 0));
        root.Children.Add(At(main, 1));
        root.Children.Add(At(CreateStatusBar(), 2));

        Content = root;
    }

    /// <summary>
    /// Builds the top toolbar: it hooks every toolbar button and menu item, gives icon content to
    /// buttons across the whole window, and returns five groups in one horizontal strip. Calling it
    /// a second time would subscribe each handler again.
    /// </summary>
    private FrameworkElement CreateToolbar()
    {
        BtnAdd.Click += AddDisk_Click;
        BtnUpdate.Click += OnRescanDiskClick;
        BtnExport.Click += OnExportClick;
        BtnStatistics.Click += OnShowStatistics;
        BtnDelete.Click += DeleteDisk_Click;

        BtnAdvancedSearch.Click += OnAdvancedSearchClick;
        BtnCompareDisks.Click += OnCompareDisksClick;
        BtnFindDuplicates.Click += DuplicateFinder_Click;
        BtnManageTags.Click += TagManage_Click;
        BtnRefresh.Click += OnRefreshClick;

        ViewModeList.Click += OnViewModeListClick;
        ViewModeThumbnails.Click += OnViewModeThumbnailsClick;
        ViewModeAudio.Click += OnViewModeAudioClick;
        ViewModeVideo.Click += OnViewModeVideoClick;

        SearchBox.QuerySubmitted += OnSearchQuerySubmitted;
        SearchBox.TextChanged += OnSearchTextChanged;

        BtnSettings.Click += Settings_Click;
        BtnHelp.Click += OnHelpButtonClick;
        BtnLanguage.Flyout = LanguageFlyout;
        BtnMore.Flyout = Menu(MenuScanHistory, MenuColorSettings, MenuAbout, MenuExit);
        MenuScanHistory.Click += OnScanHistoryClick;
        MenuColorSettings.Click += OnColorSettingsClick;
        MenuAbout.Click += MenuItem_About_Click;
        MenuExit.Click += OnExitClick;

        // The list also covers buttons placed elsewhere (the empty-disk add button, stop audio,
        // search paging), so their icons come from here. Each assignment replaces whatever Content
        // the button held.
        foreach (var (button, glyph) in new (ContentControl, string)[]
        {
            (BtnAdd, "\uE710"), (BtnUpdate, "\uE895"), (BtnExport, "\uEDE1"), (BtnStatistics, "\uE9D2"), (BtnDelete, "\uE74D"),
            (BtnAdvancedSearch, "\uE721"), (BtnCompareDisks, "\uE8F4"), (BtnFindDuplicates, "\uE8C8"), (BtnManageTags, "\uE8EC"),
            (BtnRefresh, "\uE72C"), (ViewModeList, "\uE8FD"), (ViewModeThumbnails, "\uE8B9"), (ViewModeAudio, "\uE8D6"),
            (ViewModeVideo, "\uE714"), (BtnSettings, "\uE713"), (BtnHelp, "\uE897"), (EmptyStateAddButton, "\uE710"), (BtnStopAudio, "\uE71A"),
            (BtnSearchFirstPage, "\uE892"), (BtnSearchPrevPage, "\uE76B"), (BtnSearchNextPage, "\uE76C"), (BtnSearchLastPage, "\uE893")
        })
            button.Content = new FontIcon { Glyph = glyph };
        // Starting glyph for the preview play button. It matches the glyph in AudioItemMarkup's
        // row button.
        PlayPauseIcon.Glyph = "\uE768";

        // ToolbarGroup puts each header TextBlock above a horizontal row of its buttons. The
        // search box sits between the view group and the settings group.
        return Fill(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16, Padding = new Thickness(8) },
            ToolbarGroup(ToolbarDiskHeader, BtnAdd, BtnUpdate, BtnExport, BtnStatistics, BtnDelete),
            ToolbarGroup(ToolbarToolsHeader, BtnAdvancedSearch, BtnCompareDisks, BtnFindDuplicates, BtnManageTags, BtnRefresh),
            ToolbarGroup(ToolbarViewHeader, ViewModeList, ViewModeThumbnails, ViewModeAudio, ViewModeVideo),
            SearchBox,
            ToolbarGroup(ToolbarSettingsHeader, BtnSettings, BtnHelp, BtnLanguage, BtnMore));
    }

    /// <summary>
    /// Builds the left column: a row of two switch buttons, then one cell shared by the disk list,
    /// the empty-disk panel and the folder tree panel.
    /// </summary>
    private FrameworkElement CreateSidebar()
    {
        BtnViewDisks.Content = Fill(Horizontal(), DisksIconGlyph, DiskListHeader);
        BtnViewDisks.Click += OnViewDisksClick;
        BtnViewTree.Content = Fill(Horizontal(), TreeIconGlyph, TreeViewHeader);
        BtnViewTree.Click += OnViewTreeClick;

        // The template root is a Border, which is why the hook below matches Border and casts its
        // Child to the ContentPresenter.
        DiskListView.ItemTemplate = CreateItemTemplate(
            "<Border Padding=\"8,4\"><ContentPresenter Content=\"{Binding}\"/></Border>");
        DiskListView.SelectionChanged += OnDiskSelectionChanged;
        DiskListView.DoubleTapped += OnShowStatistics;
        DiskListView.ContainerContentChanging += OnDiskListContainerContentChanging;
        // Recycled Borders pass through here again, so the handler is removed before it is added
        // to keep exactly one subscription. PresentIn builds the disk row only on a root's first
        // pass.
        AttachToItemRoots<Border>(DiskListView, border =>
        {
            border.RightTapped -= OnDiskItemRightTapped;
            border.RightTapped += OnDiskItemRightTapped;
            PresentIn((ContentPresenter)border.Child, CreateDiskRow);
        });

        EmptyStateAddButton.Click += AddDisk_Click;
        Fill(EmptyDiskStatePanel, EmptyDiskText, EmptyStateAddButton);

        FolderTreeView.Expanding += OnFolderTreeExpanding;
        FolderTreeView.DoubleTapped += OnFolderTreeDoubleTapped;
        FolderTreeView.ItemInvoked += OnFolderTreeItemInvoked;
        Fill(TreeEmptyState, TreeSelectDiskText);
        // FolderTreePanel has no row or column definitions, so the tree and its empty-state text
        // overlap in one cell.
        Fill(FolderTreePanel, FolderTreeView, TreeEmptyState);

        var sidebar = new Grid();
        AddRows(sidebar, GridLength.Auto, Star);
        sidebar.Children.Add(At(Fill(Horizontal(), BtnViewDisks, BtnViewTree), 0));
        // DiskListView, EmptyDiskStatePanel and FolderTreePanel all go into row 1, stacked in the
        // same cell.
        sidebar.Children.Add(At(DiskListView, 1));
        sidebar.Children.Add(At(EmptyDiskStatePanel, 1));
        sidebar.Children.Add(At(FolderTreePanel, 1));
        return sidebar;
    }

    /// <summary>
    /// Builds the middle column: breadcrumb, media-type filter strip, sort headers and the
    /// overlapping file views. The search results panel is laid over everything below the
    /// breadcrumb.
    /// </summary>
    private FrameworkElement CreateContentArea()
    {
        BreadcrumbPanel.Content = BreadcrumbStack;

        // The filter buttons sit in a horizontal StackPanel, which is later wrapped in a
        // horizontally scrolling ScrollViewer in content row 1.
        Fill(MediaTypeFilterPanel,
            FilterByMediaTypeText,
            FilterButton(FilterAll, FilterAllText),
            FilterButton(FilterInternalHDD, FilterInternalHDDText),
            FilterButton(FilterExternalHDD, FilterExternalHDDText),
            FilterButton(FilterSSD, FilterSSDText),
            FilterButton(FilterUSBPendrive, FilterPendriveText),
            FilterButton(FilterSDCard, FilterSDText),
            FilterButton(FilterCDDisc, FilterCDText),
            FilterButton(FilterDVDDisc, FilterDVDText),
            FilterButton(FilterBluRayDisc, FilterBluRayText),
            FilterButton(FilterSmartphone, FilterSmartphoneText),
            FilterButton(FilterNetworkDrive, FilterNetworkText),
            FilterButton(FilterMemoryModule, FilterMemoryText),
            FilterButton(FilterOther, FilterOtherText));
        // Tag: the filter OnMediaTypeFilterClick applies ("All" or a MediaType name)
        foreach (var (button, filter) in new[]
        {
            (FilterAll, "All"), (FilterInternalHDD, nameof(MediaType.InternalHDD)), (FilterExternalHDD, nameof(MediaType.ExternalHDD)),
            (FilterSSD, nameof(MediaType.SSD)), (FilterUSBPendrive, nameof(MediaType.USBPendrive)), (FilterSDCard, nameof(MediaType.SDCard)),
            (FilterCDDisc, nameof(MediaType.CDDisc)), (FilterDVDDisc, nameof(MediaType.DVDDisc)), (FilterBluRayDisc, nameof(MediaType.BluRayDisc)),
            (FilterSmartphone, nameof(MediaType.Smartphone)), (FilterNetworkDrive, nameof(MediaType.NetworkDrive)),
            (FilterMemoryModule, nameof(MediaType.MemoryModule)), (FilterOther, nameof(MediaType.Other))
        })
            button.Tag = filter;

        // Every sort button takes its label and icon from the fields and its own click handler.
        ColumnHeadersBorder.Child = Fill(Horizontal(),
            SortButton(SortByName, SortByNameText, SortByNameIcon, OnSortByNameClick),
            SortButton(SortByType, SortByTypeText, SortByTypeIcon, OnSortByTypeClick),
            SortButton(SortByFileCount, SortByFileCountText, SortByFileCountIcon, OnSortByFileCountClick),
            SortButton(SortBySize, SortBySizeText, SortBySizeIcon, OnSortBySizeClick),
            SortButton(SortByDate, SortByDateText, SortByDateIcon, OnSortByDateClick));

        FoldersListView.DoubleTapped += OnFolderDoubleTapped;
        FoldersListView.ItemTemplate = CreateItemTemplate(PlainItemMarkup);
        // In PlainItemMarkup the ContentPresenter is the root Grid's only child, hence
        // Children[0].
        AttachToItemRoots<Grid>(FoldersListView, root => PresentIn((ContentPresenter)root.Children[0], CreateFolderSummaryItem));

        // This template's root is the ContentPresenter itself, so the hook below matches
        // ContentPresenter rather than Grid.
        FileListView.ItemTemplate = CreateItemTemplate(
            "<ContentPresenter Content=\"{Binding}\"/>");
        FileListView.DoubleTapped += OnFileDoubleTapped;
        FileListView.RightTapped += OnFileRightTapped;
        FileListView.SelectionChanged += OnFileSelectionChanged;
        FileListView.ContextFlyout = FileContextMenu;
        FileListView.ContainerContentChanging += OnFileListContainerContentChanging;
        AttachToItemRoots<ContentPresenter>(FileListView, presenter =>
        {
            // Pointer handlers are removed before they are added, because a recycled row comes
            // through this hook once for each realization.
            var row = PresentIn(presenter, CreateFileRowItem);
            row.PointerEntered -= OnFileRowPointerEntered;
            row.PointerEntered += OnFileRowPointerEntered;
            row.PointerExited -= OnFileRowPointerExited;
            row.PointerExited += OnFileRowPointerExited;
        });

        ThumbnailsGridView.SelectionChanged += OnThumbnailSelectionChanged;
        ThumbnailsGridView.ItemTemplate = CreateItemTemplate(PlainItemMarkup);
        AttachToItemRoots<Grid>(ThumbnailsGridView, root => PresentIn((ContentPresenter)root.Children[0], CreateFileThumbnailItem));
        ThumbnailsGridView.DoubleTapped += OnThumbnailDoubleTapped;
        ThumbnailsGridView.RightTapped += OnMediaItemRightTapped;
        ThumbnailsGridView.ContextFlyout = ThumbnailContextMenu;

        AudioListView.ItemTemplate = CreateItemTemplate(AudioItemMarkup);
        AudioListView.SelectionChanged += OnAudioSelectionChanged;
        AudioListView.DoubleTapped += OnAudioDoubleTapped;
        AudioListView.RightTapped += OnMediaItemRightTapped;
        AudioListView.ContextFlyout = AudioContextMenu;
        // Audio rows have no factory element. The hook only wires the template's play button and
        // keeps its Tag in step with the row's data.
        AttachToItemRoots<Grid>(AudioListView, row => AttachPlayButton(row, OnPlayAudioItemClick));

        VideoGridView.SelectionChanged += OnVideoSelectionChanged;
        VideoGridView.ItemTemplate = CreateItemTemplate(PlainItemMarkup);
        // The video grid uses the same thumbnail factory as ThumbnailsGridView.
        AttachToItemRoots<Grid>(VideoGridView, root => PresentIn((ContentPresenter)root.Children[0], CreateFileThumbnailItem));
        VideoGridView.RightTapped += OnMediaItemRightTapped;
        VideoGridView.ContextFlyout = VideoContextMenu;

        Fill(NoMediaMessage, NoMediaIcon, NoMediaText);
        Fill(EmptyFileState, SelectDiskText);

        var views = new Grid();
        AddRows(views, GridLength.Auto, Star);
        // Example: a views grid 900 pixels tall limits the folder list to 300, and the list
        // scrolls past that height.
        views.SizeChanged += (_, e) => FoldersListView.MaxHeight = e.NewSize.Height / 3; // folders above a media view scroll in a third, the media grid keeps the rest
        views.Children.Add(At(FoldersListView, 0));
        views.Children.Add(At(FileListView, 1));
        // Each child is first set to span rows 0 and 1. The loop below then moves the three media
        // views back to row 1 only.
        views.Children.Add(Span(At(ThumbnailsGridView, 0), 2));
        views.Children.Add(Span(At(AudioListView, 0), 2));
        views.Children.Add(Span(At(VideoGridView, 0), 2));
        views.Children.Add(Span(At(NoMediaMessage, 0), 2));
        views.Children.Add(Span(At(EmptyFileState, 0), 2));
        // After this loop, only NoMediaMessage and EmptyFileState still span both rows. The media
        // views sit below the folder list.
        foreach (var mediaView in new FrameworkElement[] { ThumbnailsGridView, AudioListView, VideoGridView })
            Span(At(mediaView, 1), 1); // under the folders shown above them, not over them

        var content = new Grid();
        // Rows hold the breadcrumb, filter strip and column headers at their natural heights, and
        // the views grid takes the rest.
        AddRows(content, GridLength.Auto, GridLength.Auto, GridLength.Auto, Star);
        content.Children.Add(At(BreadcrumbPanel, 0));
        content.Children.Add(At(new ScrollViewer { Content = MediaTypeFilterPanel, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Enabled, VerticalScrollMode = ScrollMode.Disabled }, 1));
        content.Children.Add(At(ColumnHeadersBorder, 2));
        content.Children.Add(At(views, 3));
        // Rows 1 to 3 are covered, leaving the breadcrumb visible. Added last, the panel is drawn
        // over the filter, headers and views.
        content.Children.Add(Span(At(CreateSearchResultsPanel(), 1), 3));
        return content;
    }

    /// <summary>
    /// Builds the search results overlay: a header with a close button, sort headers, five
    /// overlapping result views and a pagination strip. It returns the SearchResultsPanel field
    /// itself.
    /// </summary>
    private FrameworkElement CreateSearchResultsPanel()
    {
        BtnCloseSearchResults.Content = new FontIcon { Glyph = "\uE711" };
        BtnCloseSearchResults.Click += OnCloseSearchResultsClick;

        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = Star });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(At(Fill(Horizontal(), SearchResultsHeader, SearchResultsCount), 0, 0));
        header.Children.Add(At(BtnCloseSearchResults, 0, 1));

        // These sort buttons are created here and kept in no field. Only their text and icon
        // fields stay reachable.
        SearchColumnHeadersBorder.Child = Fill(Horizontal(),
            SortButton(new Button(), SearchSortNameText, SearchSortNameIcon, OnSearchSortByNameClick),
            SortButton(new Button(), SearchSortDiskText, SearchSortDiskIcon, OnSearchSortByDiskClick),
            SortButton(new Button(), SearchSortSizeText, SearchSortSizeIcon, OnSearchSortBySizeClick),
            SortButton(new Button(), SearchSortTypeText, SearchSortTypeIcon, OnSearchSortByTypeClick),
            SortButton(new Button(), SearchSortDateText, SearchSortDateIcon, OnSearchSortByDateClick));

        SearchResultsListView.ItemTemplate = CreateItemTemplate(PlainItemMarkup);
        SearchResultsListView.RightTapped += OnSearchResultRightTapped;
        SearchResultsListView.SelectionChanged += OnSearchResultSelectionChanged;
        // Every realized result row gets the same two-item menu, attached once per root.
        AttachToItemRoots<Grid>(SearchResultsListView, AttachSearchItemMenu);

        SearchThumbnailsGridView.ItemTemplate = CreateItemTemplate(PlainItemMarkup);
        SearchThumbnailsGridView.RightTapped += OnSearchResultRightTapped;
        SearchThumbnailsGridView.SelectionChanged += OnSearchThumbnailSelectionChanged;
        AttachToItemRoots<Grid>(SearchThumbnailsGridView, AttachSearchItemMenu);

        SearchAudioListView.ItemTemplate = CreateItemTemplate(AudioItemMarkup);
        SearchAudioListView.RightTapped += OnSearchResultRightTapped;
        SearchAudioListView.DoubleTapped += OnSearchAudioDoubleTapped;
        SearchAudioListView.SelectionChanged += OnSearchAudioSelectionChanged;
        // This view has two root hooks, and both run for each realized row: one wires the play
        // button, the other adds the row menu.
        AttachToItemRoots<Grid>(SearchAudioListView, row => AttachPlayButton(row, OnPlaySearchAudioClick));
        AttachToItemRoots<Grid>(SearchAudioListView, AttachSearchItemMenu);

        SearchVideoGridView.ItemTemplate = CreateItemTemplate(PlainItemMarkup);
        SearchVideoGridView.RightTapped += OnSearchResultRightTapped;
        SearchVideoGridView.SelectionChanged += OnSearchVideoSelectionChanged;
        AttachToItemRoots<Grid>(SearchVideoGridView, AttachSearchItemMenu);

        Fill(SearchNoMediaPanel, SearchNoMediaText);

        BtnSearchFirstPage.Click += OnSearchFirstPageClick;
        BtnSearchPrevPage.Click += OnSearchPrevPageClick;
        BtnSearchNextPage.Click += OnSearchNextPageClick;
        BtnSearchLastPage.Click += OnSearchLastPageClick;
        SearchPaginationPanel.Child = Fill(Horizontal(),
            SearchPaginationInfo, SearchTotalSizeText,
            BtnSearchFirstPage, BtnSearchPrevPage, SearchCurrentPageText, BtnSearchNextPage, BtnSearchLastPage);

        // The rows are header, sort headers, results (star) and pagination.
        AddRows(SearchResultsPanel, GridLength.Auto, GridLength.Auto, Star, GridLength.Auto);
        // An opaque page background hides the content rows the panel overlaps.
        SearchResultsPanel.Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["ApplicationPageBackgroundThemeBrush"];
        SearchResultsPanel.Children.Add(At(header, 0));
        SearchResultsPanel.Children.Add(At(SearchColumnHeadersBorder, 1));
        SearchResultsPanel.Children.Add(At(SearchResultsListView, 2));
        SearchResultsPanel.Children.Add(At(SearchThumbnailsGridView, 2));
        SearchResultsPanel.Children.Add(At(SearchAudioListView, 2));
        SearchResultsPanel.Children.Add(At(SearchVideoGridView, 2));
        SearchResultsPanel.Children.Add(At(SearchNoMediaPanel, 2));
        SearchResultsPanel.Children.Add(At(SearchPaginationPanel, 3));
        return SearchResultsPanel;
    }

    /// <summary>
    /// Builds the right column's preview stack. The play button shows PlayPauseIcon, and the three
    /// info panels start collapsed under the name and image.
    /// </summary>
    private FrameworkElement CreatePreviewPanel()
    {
        BtnPlayAudio.Content = PlayPauseIcon;
        BtnPlayAudio.Click += OnPlayAudioClick;
        BtnStopAudio.Click += OnStopAudioClick;
        Fill(AudioPreviewPanel, AudioDurationText, Fill(Horizontal(), BtnPlayAudio, BtnStopAudio));

        Fill(FolderInfoPanel, FolderInfoName, FolderInfoDetails);
        Fill(GenericFileInfoPanel,
            GenericFileIcon, GenericFileName, GenericFileSize, GenericFileDate,
            GenericFileTypeDescription, GenericFileApplication);

        return Fill(FilePreviewPanel,
            PreviewFileName, ThumbnailPreviewImage, AudioPreviewPanel, FolderInfoPanel, GenericFileInfoPanel);
    }

    /// <summary>
    /// Builds the bottom bar: status text in a star column on the left, and the scan progress strip
    /// in an Auto column on the right.
    /// </summary>
    private FrameworkElement CreateStatusBar()
    {
        BtnCancelScan.Content = CancelScanText;
        BtnCancelScan.Click += OnCancelScanClick;
        Fill(ScanProgressPanel,
            ScanProgressRing, ScanProgressText, ThumbnailProgressBar, ThumbnailProgressText, BtnCancelScan);

        var statusBar = new Grid { Padding = new Thickness(8, 4, 8, 4) };
        statusBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star });
        statusBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        statusBar.Children.Add(At(StatusText, 0, 0));
        statusBar.Children.Add(At(ScanProgressPanel, 0, 1));
        return statusBar;
    }

    /// <summary>
    /// Fills the search, media and file context menus and hooks their items. It runs first in
    /// InitializeComponent, before the views that use these menus are built.
    /// </summary>
    private void CreateContextMenus()
    {
        SearchCtxGoToFile.Click += OnGoToFileClick;
        SearchCtxCopyPath.Click += OnCopySearchResultPathClick;
        SearchContextMenu.Items.Add(SearchCtxGoToFile);
        SearchContextMenu.Items.Add(SearchCtxCopyPath);

        VideoCtxGoToFile.Click += OnGoToMediaFileClick;
        VideoCtxCopyPath.Click += OnCopyMediaPathClick;
        VideoContextMenu.Items.Add(VideoCtxGoToFile);
        VideoContextMenu.Items.Add(VideoCtxCopyPath);

        AudioCtxGoToFile.Click += OnGoToMediaFileClick;
        AudioCtxCopyPath.Click += OnCopyMediaPathClick;
        AudioContextMenu.Items.Add(AudioCtxGoToFile);
        AudioContextMenu.Items.Add(AudioCtxCopyPath);

        ThumbnailCtxGoToFile.Click += OnGoToMediaFileClick;
        ThumbnailCtxCopyPath.Click += OnCopyMediaPathClick;
        ThumbnailContextMenu.Items.Add(ThumbnailCtxGoToFile);
        ThumbnailContextMenu.Items.Add(ThumbnailCtxCopyPath);

        CtxAddTag.Click += MenuItem_FileTags_Click;
        CtxAddNote.Click += MenuItem_FolderNote_Click;
        CtxExportFolder.Click += FileContextMenu_Export_Click;
        CtxCopyPath.Click += OnCopyPathClick;
        FileContextMenu.Items.Add(CtxAddTag);
        FileContextMenu.Items.Add(CtxAddNote);
        FileContextMenu.Items.Add(CtxExportFolder);
        FileContextMenu.Items.Add(CtxCopyPath);
    }

    // Item templates shared by the list / grid views.
    private const string PlainItemMarkup =
        "<Grid Background=\"Transparent\"><ContentPresenter Content=\"{Binding}\"/></Grid>";

    /// <summary>
    /// Row template for audio lists: a button in the Auto column 0, and the bound ContentPresenter
    /// in the star column 1. AttachPlayButton finds that button as the row's first Button child.
    /// </summary>
    private const string AudioItemMarkup =
        "<Grid ColumnSpacing=\"8\">" +
        "<Grid.ColumnDefinitions><ColumnDefinition Width=\"Auto\"/><ColumnDefinition Width=\"*\"/></Grid.ColumnDefinitions>" +
        "<Button><FontIcon Glyph=\"&#xE768;\"/></Button>" +
        "<ContentPresenter Grid.Column=\"1\" Content=\"{Binding}\"/>" +
        "</Grid>";

    /// <summary>
    /// Wraps the root markup in a DataTemplate element with the XAML presentation namespace and
    /// parses it with XamlReader.Load.
    /// </summary>
    private static DataTemplate CreateItemTemplate(string rootMarkup) =>
        (DataTemplate)XamlReader.Load(
            "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
            rootMarkup + "</DataTemplate>");

    // Hooks each realized item's template root; the callback must be safe to run more
    // than once for the same (recycled) root.
    private static void AttachToItemRoots<T>(ListViewBase list, Action<T> attach) where T : FrameworkElement
    {
        // Adds one more ContainerContentChanging handler, next to any the list already has, so one
        // list can take several hooks.
        list.ContainerContentChanging += (_, args) =>
        {
            // Containers waiting in the recycle queue, and roots of any other type, are skipped.
            if (!args.InRecycleQueue && args.ItemContainer?.ContentTemplateRoot is T root)
                attach(root);
        };
    }

    /// <summary>
    /// ??= attaches the menu only to a root that has none yet, so a recycled row keeps its first
    /// menu. The menu texts are fixed strings.
    /// </summary>
    private void AttachSearchItemMenu(Grid row) =>
        row.ContextFlyout ??= Menu(
            MenuItem("Go to file", OnGoToFileClick),
            MenuItem("Copy path", OnCopySearchResultPathClick));

    private static void AttachPlayButton(Grid row, RoutedEventHandler click)
    {
        // A row without a Button is left untouched.
        var button = row.Children.OfType<Button>().FirstOrDefault();
        if (button is null)
            return;

        // Remove-then-add keeps one Click subscription when the same recycled row is hooked again.
        button.Click -= click;
        button.Click += click;
        // Keeps the button's Tag in step with whichever item the recycled row shows next.
        row.DataContextChanged -= OnPlayRowDataContextChanged;
        row.DataContextChanged += OnPlayRowDataContextChanged;
    }

    // The play button of an audio row carries the row's file in Tag (OnPlayAudioItemClick, OnPlaySearchAudioClick).
    private static void OnPlayRowDataContextChanged(FrameworkElement row, DataContextChangedEventArgs args)
    {
        // For a SearchResult the Tag becomes its File; any other value, null included, is stored
        // as is.
        if (((Grid)row).Children.OfType<Button>().FirstOrDefault() is { } button)
            button.Tag = args.NewValue is SearchResult result ? result.File : args.NewValue;
    }

    // Puts the element of an item factory (MainWindow.ItemFactories) into the template's ContentPresenter,
    // once per realized (and later recycled) item root; the element fills itself from its DataContext.
    private static T PresentIn<T>(ContentPresenter presenter, Func<T> create) where T : FrameworkElement
    {
        // Creates the element only when the presenter doesn't already hold a T. A recycled root
        // keeps and returns its existing element.
        if (presenter.Content is not T element)
            presenter.Content = element = create();
        return element;
    }

    // A disk row: the item factory's row, named for UpdateDiskItemBackgrounds, with its menu
    // (the items carry the disk in Tag) pointed at the disk handlers.
    private Border CreateDiskRow()
    {
        // Runs once per disk list root through PresentIn, so these Click handlers are attached
        // once per row.
        var row = CreateDiskItem();
        row.Name = "DiskItemBorder";
        // The factory row's ContextFlyout must be a MenuFlyout whose first three MenuFlyoutItems
        // are rename, edit and delete, in that order.
        var menu = (MenuFlyout)row.ContextFlyout;
        var items = menu.Items.OfType<MenuFlyoutItem>().ToArray();
        items[0].Click += OnRenameDiskClick;
        items[1].Click += OnEditDiskClick;
        items[2].Click += OnDeleteDiskClick;
        // Both start with empty text; the texts are set each time the menu opens.
        var export = MenuItem("", OnExportCatalogClick);
        var history = MenuItem("", OnScanHistoryClick);
        menu.Items.Add(export);
        menu.Items.Add(history);
        menu.Opening += (_, _) =>
        {
            // The texts are read from _loc on every opening, so the menu shows whatever values
            // _loc holds at that moment.
            items[0].Text = _loc["Menu_Rename"];
            items[1].Text = _loc["Menu_Edit"];
            items[2].Text = _loc["Menu_Delete"];
            export.Text = _loc["Menu_ExportCatalog"];
            history.Text = _loc["Menu_ScanHistory"];
            export.Tag = history.Tag = items[0].Tag; // the right-clicked disk, not the selected one
        };
        return row;
    }

    /// <summary>
    /// Builds a flyout holding the given items in order.
    /// </summary>
    private static MenuFlyout Menu(params MenuFlyoutItemBase[] items)
    {
        var menu = new MenuFlyout();
        foreach (var item in items)
            menu.Items.Add(item);
        return menu;
    }

    /// <summary>
    /// Makes a menu item with fixed text and one Click handler.
    /// </summary>
    private static MenuFlyoutItem MenuItem(string text, RoutedEventHandler click)
    {
        var item = new MenuFlyoutItem { Text = text };
        item.Click += click;
        return item;
    }

    /// <summary>
    /// Shows the TextBlock as the button's content and routes every filter button to
    /// OnMediaTypeFilterClick, which tells them apart by Tag.
    /// </summary>
    private Button FilterButton(Button button, TextBlock text)
    {
        button.Content = text;
        button.Click += OnMediaTypeFilterClick;
        return button;
    }

    /// <summary>
    /// Places the label before the icon in a horizontal row and subscribes the given handler.
    /// </summary>
    private static Button SortButton(Button button, TextBlock text, FontIcon icon, RoutedEventHandler click)
    {
        button.Content = Fill(Horizontal(), text, icon);
        button.Click += click;
        return button;
    }

    /// <summary>
    /// Puts the header on top of a horizontal row of the items, with a spacing of 4 between them.
    /// </summary>
    private static StackPanel ToolbarGroup(TextBlock header, params UIElement[] items) =>
        Fill(new StackPanel { Spacing = 4 }, header, Fill(Horizontal(), items));

    /// <summary>
    /// Horizontal StackPanel with spacing 4, used for the icon-and-text rows and button strips.
    /// </summary>
    private static StackPanel Horizontal() => new() { Orientation = Orientation.Horizontal, Spacing = 4 };

    /// <summary>
    /// Appends the children in order and returns the same panel, so calls can be nested.
    /// </summary>
    private static T Fill<T>(T panel, params UIElement[] children) where T : Panel
    {
        foreach (var child in children)
            panel.Children.Add(child);
        return panel;
    }

    /// <summary>
    /// Adds one row definition per height, in order; row 0 is the first height given.
    /// </summary>
    private static void AddRows(Grid grid, params GridLength[] heights)
    {
        foreach (var height in heights)
            grid.RowDefinitions.Add(new RowDefinition { Height = height });
    }

    /// <summary>
    /// Sets the Grid.Row and Grid.Column attached properties (the column defaults to 0) and returns
    /// the element.
    /// </summary>
    private static T At<T>(T element, int row, int column = 0) where T : FrameworkElement
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        return element;
    }

    /// <summary>
    /// Sets Grid.RowSpan alone. The start row comes from a separate At call.
    /// </summary>
    private static T Span<T>(T element, int rows) where T : FrameworkElement
    {
        Grid.SetRowSpan(element, rows);
        return element;
    }
}
