/*
 * Builds the help dialog's pages in code: a sidebar of navigation buttons selects a section, and
 * that section's content is generated into ContentPanel. Each navigation click passes the button's
 * string Tag to ShowContent. ShowContent clears the panel and renders either the introduction page
 * or a generic section page, whose title, description and step list are looked up by keys built
 * from that Tag. One field tracks the selected button so its highlight can be removed when another
 * button is chosen. The constructor must run InitializeComponent first, because every named
 * element the other methods touch is set up from the XAML there.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using DiskCatalog.Services;
using System;

namespace DiskCatalog.Views;

public sealed partial class HelpDialog : ContentDialog
{
    /// <summary>
    /// Source for every label and help text. It is indexed by key, and also queried for
    /// CurrentLanguage and for string arrays.
    /// </summary>
    private readonly LocalizationService _loc;
    /// <summary>
    /// The currently highlighted navigation button, or null before the first highlight.
    /// HighlightNavButton resets its background before marking the next button.
    /// </summary>
    private Button? _selectedNavButton;

    public HelpDialog(LocalizationService loc)
    {
        // Must come first, because the named text blocks, NavIntro and ContentPanel used below are
        // created by InitializeComponent.
        InitializeComponent();
        // Assigned before the calls below, because all of them read _loc.
        _loc = loc;
        UpdateLocalizedStrings();
        // The dialog opens on the introduction page with its button marked, so the highlight
        // matches the shown content from the start.
        ShowContent("Intro");
        HighlightNavButton(NavIntro);
    }

    /// <summary>
    /// Sets the dialog title, the close button and every sidebar label from _loc. The constructor
    /// is the only caller shown, so the labels reflect the language active when the dialog was
    /// created.
    /// </summary>
    private void UpdateLocalizedStrings()
    {
        Title = _loc["Help.Title"];
        CloseButtonText = _loc["Buttons.Close"];
        
        // The introduction entry reuses the dialog title key rather than having a key of its own.
        NavIntroText.Text = _loc["Help.Title"];
        
        SectionDiskOps.Text = _loc["Help.Sections.DiskOperations"];
        SectionSearch.Text = _loc["Help.Sections.SearchAndAnalysis"];
        SectionSettings.Text = _loc["Help.Sections.Settings"];
        
        NavAddDiskText.Text = _loc["Help.AddDisk.Title"];
        NavUpdateDiskText.Text = _loc["Help.UpdateDisk.Title"];
        NavExportText.Text = _loc["Help.ExportDisk.Title"];
        NavStatisticsText.Text = _loc["Help.Statistics.Title"];
        NavDeleteDiskText.Text = _loc["Help.DeleteDisk.Title"];
        
        NavAdvancedSearchText.Text = _loc["Help.AdvancedSearch.Title"];
        NavCompareDisksText.Text = _loc["Help.CompareDisks.Title"];
        NavFindDuplicatesText.Text = _loc["Help.FindDuplicates.Title"];
        NavTagsText.Text = _loc["Help.ManageTags.Title"];
        
        SectionViews.Text = _loc["Help.Sections.Views"];
        NavViewModesText.Text = _loc["Help.ViewModes.Title"];
        NavMediaPreviewText.Text = _loc["Help.MediaPreview.Title"];
        NavSearchResultsText.Text = _loc["Help.SearchResults.Title"];
        
        SectionFileOps.Text = _loc["Help.Sections.FileOperations"];
        NavSortingText.Text = _loc["Help.Sorting.Title"];
        NavTaggingText.Text = _loc["Help.Tagging.Title"];
        NavContextMenuText.Text = _loc["Help.ContextMenu.Title"];
        
        NavNavigationText.Text = _loc["Help.Navigation.Title"];
        NavRefreshText.Text = _loc["Help.Refresh.Title"];
        NavSettingsText.Text = _loc["Help.Settings.Title"];
    }

    /// <summary>
    /// Shared click handler for the navigation buttons. The button's Tag names the section and also
    /// forms the middle part of the localization keys. A sender that is not a Button, or whose Tag
    /// is not a string, is ignored, leaving the current page and highlight unchanged.
    /// </summary>
    private void OnNavClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is string section)
        {
            ShowContent(section);
            HighlightNavButton(button);
        }
    }

    /// <summary>
    /// Moves the highlight. The previous button goes back to transparent and the new one gets a
    /// translucent blue (alpha 40 of 255, the same RGB as the step badges). Clicking the already
    /// selected button resets it and then highlights it again, so it stays marked.
    /// </summary>
    private void HighlightNavButton(Button button)
    {
        if (_selectedNavButton != null)
        {
            _selectedNavButton.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }
        
        var accentColor = Microsoft.UI.ColorHelper.FromArgb(40, 0, 120, 212);
        button.Background = new SolidColorBrush(accentColor);
        _selectedNavButton = button;
    }

    private void ShowContent(string section)
    {
        // Cleared first so that each page replaces the previous one instead of stacking beneath
        // it.
        ContentPanel.Children.Clear();
        
        // Intro is the one section with a custom layout. Every other Tag goes through the
        // key-driven template in ShowHelpSection.
        if (section == "Intro")
        {
            ShowIntroduction();
            return;
        }

        ShowHelpSection(section);
    }

    /// <summary>
    /// Builds the start page top to bottom: logo, app name, introduction, a five-step quick start,
    /// a tip box and an about block.
    /// </summary>
    private void ShowIntroduction()
    {
        // The logo uses an ms-appx URI, which resolves against the app package's install folder.
        var logoImage = new Microsoft.UI.Xaml.Controls.Image
        {
            Source = new BitmapImage(new Uri("ms-appx:///Assets/icons/logodiscatalog.png")),
            Height = 60,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 0, 0, 16)
        };
        ContentPanel.Children.Add(logoImage);
        
        var title = new TextBlock
        {
            Text = _loc["About.AppName"],
            FontSize = 24,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["AccentTextFillColorPrimaryBrush"]
        };
        ContentPanel.Children.Add(title);

        var intro = new TextBlock
        {
            Text = _loc["Help.Introduction"],
            TextWrapping = TextWrapping.Wrap,
            FontSize = 14,
            Margin = new Thickness(0, 8, 0, 24)
        };
        ContentPanel.Children.Add(intro);

        // The heading, quick-start steps and tip text are chosen by comparing CurrentLanguage with
        // "pl" rather than coming from _loc. Any other language value therefore shows the English
        // text.
        var quickStartTitle = new TextBlock
        {
            Text = _loc.CurrentLanguage == "pl" ? "Szybki start" : "Quick Start",
            FontSize = 16,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 8)
        };
        ContentPanel.Children.Add(quickStartTitle);

        var quickStartSteps = _loc.CurrentLanguage == "pl"
            ? new[]
            {
                "1. Kliknij ikonę 'Dodaj dysk' aby dodać pierwszy nośnik",
                "2. Wybierz typ nośnika i wskaż folder do skanowania",
                "3. Przeglądaj zawartość na liście plików po prawej stronie",
                "4. Użyj wyszukiwarki aby znaleźć konkretne pliki",
                "5. Korzystaj z narzędzi do porównywania i analizy dysków"
            }
            : new[]
            {
                "1. Click 'Add Disk' icon to add your first storage device",
                "2. Select media type and choose folder to scan",
                "3. Browse contents in the file list on the right",
                "4. Use search to find specific files",
                "5. Use tools for comparing and analyzing disks"
            };

        foreach (var step in quickStartSteps)
        {
            var stepText = new TextBlock
            {
                Text = step,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                Margin = new Thickness(0, 4, 0, 0)
            };
            ContentPanel.Children.Add(stepText);
        }

        // The tip box uses the same blue at alpha 30, slightly fainter than the navigation
        // highlight, and places an icon beside wrapped text.
        var tipBorder = new Microsoft.UI.Xaml.Controls.Border
        {
            Background = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(30, 0, 120, 212)),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Margin = new Thickness(0, 24, 0, 0)
        };
        
        // Inside a horizontal StackPanel the text gets unlimited width, so the MaxWidth of 550 on
        // tipText is what makes it wrap.
        var tipStack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        var tipIcon = new FontIcon
        {
            Glyph = "\uE82F",
            FontSize = 20,
            Foreground = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 0, 120, 212)),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0)
        };
        var tipText = new TextBlock
        {
            Text = _loc.CurrentLanguage == "pl"
                ? "Wskazówka: Najedź kursorem na dowolną ikonę w pasku narzędzi, aby zobaczyć podpowiedź z opisem funkcji."
                : "Tip: Hover over any icon in the toolbar to see a tooltip with the function description.",
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 550
        };
        
        tipStack.Children.Add(tipIcon);
        tipStack.Children.Add(tipText);
        tipBorder.Child = tipStack;
        ContentPanel.Children.Add(tipBorder);
        
        // The about block uses the secondary text brush and is added last, so it sits at the
        // bottom of the page.
        var versionStack = new StackPanel { Margin = new Thickness(0, 24, 0, 0), Spacing = 4 };
        
        var version = new TextBlock
        {
            Text = _loc["About.Version"],
            FontSize = 12,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"]
        };
        versionStack.Children.Add(version);
        
        var author = new TextBlock
        {
            Text = _loc["About.Author"],
            FontSize = 12,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"]
        };
        versionStack.Children.Add(author);

        var email = new TextBlock
        {
            Text = _loc["About.Email"],
            FontSize = 12,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"]
        };
        versionStack.Children.Add(email);

        var copyright = new TextBlock
        {
            Text = _loc["About.Copyright"],
            FontSize = 12,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"]
        };
        versionStack.Children.Add(copyright);
        
        ContentPanel.Children.Add(versionStack);
    }

    /// <summary>
    /// Renders a generic section page from three keys built from the Tag. For example, "AddDisk"
    /// reads Help.AddDisk.Title, Help.AddDisk.Description and Help.AddDisk.Steps.
    /// </summary>
    private void ShowHelpSection(string section)
    {
        var titleKey = $"Help.{section}.Title";
        var descKey = $"Help.{section}.Description";
        var stepsKey = $"Help.{section}.Steps";
        
        // Image headers for sections that have a PNG asset. Sections not listed map to an empty
        // string.
        var iconPath = section switch
        {
            "AddDisk" => "ms-appx:///Assets/icons/add_disk.png",
            "UpdateDisk" => "ms-appx:///Assets/icons/sync.png",
            "ExportDisk" => "ms-appx:///Assets/icons/export.png",
            "Statistics" => "ms-appx:///Assets/icons/statistics.png",
            "DeleteDisk" => "ms-appx:///Assets/icons/delete.png",
            "AdvancedSearch" => "ms-appx:///Assets/icons/advanced_search.png",
            "CompareDisks" => "ms-appx:///Assets/icons/compare_disks.png",
            "FindDuplicates" => "ms-appx:///Assets/icons/find_duplicates.png",
            "ManageTags" => "ms-appx:///Assets/icons/tags.png",
            "Refresh" => "ms-appx:///Assets/icons/refresh.png",
            "Settings" => "ms-appx:///Assets/icons/settings.png",
            _ => ""
        };
        
        // Sections drawn with a font glyph instead of an image. No section appears in both
        // switches, so at most one of the two values is non-empty.
        var glyph = section switch
        {
            "Sorting" => "\uE8CB",
            "Tagging" => "\uE8EC",
            "ContextMenu" => "\uE712",
            "Navigation" => "\uE8DA",
            "ViewModes" => "\uE8A9",
            "MediaPreview" => "\uE714",
            "SearchResults" => "\uE721",
            _ => ""
        };
        
        var headerStack = new StackPanel 
        { 
            Orientation = Orientation.Horizontal, 
            Spacing = 16, 
            Margin = new Thickness(0, 0, 0, 16)
        };
        
        // The glyph is checked before the image. If both are empty, the header holds only the
        // title.
        if (!string.IsNullOrEmpty(glyph))
        {
            var fontIcon = new FontIcon
            {
                Glyph = glyph,
                FontSize = 36,
                Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["AccentTextFillColorPrimaryBrush"]
            };
            headerStack.Children.Add(fontIcon);
        }
        else if (!string.IsNullOrEmpty(iconPath))
        {
            var iconImage = new Microsoft.UI.Xaml.Controls.Image
            {
                Source = new BitmapImage(new Uri(iconPath)),
                Width = 48,
                Height = 48
            };
            headerStack.Children.Add(iconImage);
        }
        
        var title = new TextBlock
        {
            Text = _loc[titleKey],
            FontSize = 22,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        headerStack.Children.Add(title);
        // The header row is added before the description so the icon and title stay at the top of
        // the page.
        ContentPanel.Children.Add(headerStack);

        var description = new TextBlock
        {
            Text = _loc[descKey],
            TextWrapping = TextWrapping.Wrap,
            FontSize = 14,
            Margin = new Thickness(0, 0, 0, 20)
        };
        ContentPanel.Children.Add(description);
        
        // Like the intro page, this heading is chosen by language code rather than by a
        // localization key.
        var howToTitle = new TextBlock
        {
            Text = _loc.CurrentLanguage == "pl" ? "Jak używać:" : "How to use:",
            FontSize = 15,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 12)
        };
        ContentPanel.Children.Add(howToTitle);

        // Each array element becomes one numbered row. An empty array leaves the page with just
        // the header, the description and this heading.
        var steps = _loc.GetArray(stepsKey);
        // Badge counter starting at 1. With three steps, the rows show 1, 2 and 3.
        var stepNumber = 1;
        
        foreach (var step in steps)
        {
            var stepStack = new StackPanel 
            { 
                Orientation = Orientation.Horizontal, 
                Spacing = 12,
                Margin = new Thickness(0, 6, 0, 0)
            };
            
            // A 24 by 24 border with corner radius 12 (half its size) draws the badge as a circle,
            // with the number centred in white.
            var numberBorder = new Microsoft.UI.Xaml.Controls.Border
            {
                Width = 24,
                Height = 24,
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 0, 120, 212))
            };
            
            var numberText = new TextBlock
            {
                Text = stepNumber.ToString(),
                FontSize = 12,
                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            numberBorder.Child = numberText;
            stepStack.Children.Add(numberBorder);
            
            // The row is a horizontal StackPanel, so the MaxWidth of 580 is needed for long steps
            // to wrap beside the badge instead of widening the row.
            var stepText = new TextBlock
            {
                Text = step,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 580
            };
            stepStack.Children.Add(stepText);
            
            ContentPanel.Children.Add(stepStack);
            // Incremented after the row is added, so the next row gets the following number.
            stepNumber++;
        }
    }
}
