/*
 * A four-step wizard dialog that collects what is needed to catalogue a disk: media type, folder
 * path, name/category/notes, and scan options. The wizard's state is _currentStep plus the
 * highlighted media type button. GoToStep stores the step and UpdateStepUI shows the matching
 * panel and sets the Back/Next buttons. Clicking a media type jumps to step 2, and picking a
 * folder jumps to step 3; when that folder is an audio CD, the CD media type is also selected and
 * the name is prefilled. Next validates the current step before advancing, and on step 4 it sets
 * ShouldStartScan and hides the dialog.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;

namespace DiskCatalog.Views
{
    public sealed partial class AddDiskDialog : ContentDialog
    {
        /// <summary>
        /// Assigned once in the constructor and indexed by key for every visible string, including
        /// media type names and error messages.
        /// </summary>
        private readonly LocalizationService _loc;
        /// <summary>
        /// Null until a media type button is clicked or auto-selected; while it is null, step 1's
        /// Next button is disabled and OnNextClick refuses to advance.
        /// </summary>
        private Button? _selectedMediaTypeButton;
        /// <summary>
        /// 1-based wizard step, moved only through GoToStep; UpdateStepUI handles the values 1 to
        /// TotalSteps.
        /// </summary>
        private int _currentStep = 1;
        private const int TotalSteps = 4;
        /// <summary>
        /// Result of the audio CD probe for the last picked folder; OnBrowseClick resets it to null
        /// before every probe.
        /// </summary>
        private AudioCdInfo? _audioCdInfo;

        /// <summary>
        /// Stays empty until a folder is picked, and step 2 will not advance while it is empty or
        /// whitespace.
        /// </summary>
        public string SelectedPath { get; private set; } = string.Empty;
        /// <summary>
        /// ExternalHDD is what callers get if no button is ever selected; SelectMediaTypeButton
        /// overwrites it from the clicked button's Tag.
        /// </summary>
        public MediaType SelectedMediaType { get; private set; } = MediaType.ExternalHDD;
        /// <summary>
        /// This and the following properties read the controls directly, so they report whatever
        /// the controls hold when they are read.
        /// </summary>
        public string DiskName => DiskNameTextBox.Text;
        /// <summary>
        /// Returns the Tag of the selected item, which OnDialogLoaded sets to the category name;
        /// null when nothing is selected.
        /// </summary>
        public string? Category => CategoryComboBox.SelectedItem is ComboBoxItem item ? item.Tag?.ToString() : null;
        /// <summary>
        /// Empty or whitespace-only notes are reported as null rather than as an empty string.
        /// </summary>
        public string? Notes => string.IsNullOrWhiteSpace(NotesTextBox.Text) ? null : NotesTextBox.Text;
        public bool GenerateThumbnails => ThumbnailCheckBox.IsChecked == true;
        public bool GenerateAudioPreviews => AudioCheckBox.IsChecked == true;
        public bool GenerateVideoThumbnails => VideoCheckBox.IsChecked == true;
        /// <summary>
        /// High wins over Medium, and Low is the fallback, so Low is also returned if no quality
        /// radio button is checked.
        /// </summary>
        public ThumbnailQuality SelectedQuality => QualityHigh.IsChecked == true ? ThumbnailQuality.High :
                                                    QualityMedium.IsChecked == true ? ThumbnailQuality.Medium : ThumbnailQuality.Low;
        public string? SelectedColor => null;
        /// <summary>
        /// True only after Next is pressed on step 4; Cancel sets it back to false.
        /// </summary>
        public bool ShouldStartScan { get; private set; } = false;
        /// <summary>
        /// Set by OnBrowseClick when the picked folder is detected as an audio CD, and cleared on
        /// every new pick.
        /// </summary>
        public bool IsAudioCd { get; private set; } = false;

        public AddDiskDialog(LocalizationService loc)
        {
            try
            {
                // Creates the named XAML controls, which must exist before any of them are
                // touched; filling them is deferred to the Loaded handler.
                this.InitializeComponent();
                _loc = loc;

                // Załaduj dane w głównym wątku
                this.Loaded += OnDialogLoaded;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the media type grid and category list, applies localized text, and shows step 1.
        /// It then sets the default scan options: low quality and all three generators enabled.
        /// </summary>
        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PopulateMediaTypes();
                // Content and Tag both hold the category name; the Category property returns the
                // Tag.
                foreach (var category in Models.Category.GetDefaultCategories()) CategoryComboBox.Items.Add(new ComboBoxItem { Content = category.Name, Tag = category.Name });
                UpdateLocalizedStrings();
                UpdateStepUI();

                // Set defaults
                QualityLow.IsChecked = true;
                ThumbnailCheckBox.IsChecked = true;
                AudioCheckBox.IsChecked = true;
                VideoCheckBox.IsChecked = true;
            }
            catch (Exception ex)
            {
                // Any exception during loading is shown in the info bar instead of escaping the
                // event handler, so the dialog still opens.
                ErrorInfoBar.Message = $"Błąd ładowania: {ex.Message}";
                ErrorInfoBar.IsOpen = true;
            }
        }

        /// <summary>
        /// Builds one 110x110 button per media type, with a 64x64 icon above a wrapped name. The
        /// buttons are assigned to the grid in one go as its ItemsSource.
        /// </summary>
        private void PopulateMediaTypes()
        {
            var items = new List<UIElement>();

            foreach (var mediaType in MediaTypeHelper.GetAllTypes())
            {
                // The icon is loaded from the app package's Assets/drivers folder, under the file
                // name the helper returns for the type.
                var iconPath = $"ms-appx:///Assets/drivers/{MediaTypeHelper.GetIconFileName(mediaType)}";
                var displayName = MediaTypeHelper.GetLocalizedDisplayName(mediaType, _loc);

                var contentPanel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Spacing = 6,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                var icon = new Image
                {
                    Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(iconPath)),
                    Width = 64,
                    Height = 64,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                var text = new TextBlock
                {
                    Text = displayName,
                    FontSize = 11,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 100,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                contentPanel.Children.Add(icon);
                contentPanel.Children.Add(text);

                // Tag carries the MediaType that SelectMediaTypeButton and the audio CD lookup
                // read back. The 2-pixel border starts transparent, so highlighting only swaps
                // brushes and the button size never changes.
                var button = new Button
                {
                    Content = contentPanel,
                    Tag = mediaType,
                    Width = 110,
                    Height = 110,
                    Padding = new Thickness(4),
                    Background = new SolidColorBrush(Colors.Transparent),
                    BorderThickness = new Thickness(2),
                    BorderBrush = new SolidColorBrush(Colors.Transparent),
                    CornerRadius = new CornerRadius(8)
                };

                // Every button shares one handler; the button itself is identified through the
                // sender.
                button.Click += OnMediaTypeButtonClick;
                items.Add(button);
            }

            MediaTypeGrid.ItemsSource = items;
        }

        /// <summary>
        /// A click both selects the type and advances straight to step 2, so the user does not need
        /// the Next button on step 1.
        /// </summary>
        private void OnMediaTypeButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                SelectMediaTypeButton(button);
                GoToStep(2);
            }
        }

        /// <summary>
        /// Keeps at most one button highlighted by clearing the previous one first. Both user
        /// clicks and the audio CD auto-selection go through here, so the highlight and
        /// SelectedMediaType stay in step.
        /// </summary>
        private void SelectMediaTypeButton(Button button)
        {
            // Reset previous selection
            if (_selectedMediaTypeButton != null)
            {
                _selectedMediaTypeButton.BorderBrush = new SolidColorBrush(Colors.Transparent);
                _selectedMediaTypeButton.Background = new SolidColorBrush(Colors.Transparent);
            }

            // Set new selection
            _selectedMediaTypeButton = button;
            // The border uses full alpha and the background uses the same colour at alpha 40,
            // giving a solid outline over a faint fill.
            button.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 78, 204, 163));
            button.Background = new SolidColorBrush(Color.FromArgb(40, 78, 204, 163));

            // Update selected media type
            if (button.Tag is MediaType mediaType)
            {
                // Only a Tag that is a MediaType changes the selection; the preview images are
                // refreshed right after.
                SelectedMediaType = mediaType;
                UpdateSelectedMediaTypeUI();
            }
        }

        /// <summary>
        /// Mirrors the chosen type into two sets of controls, the selected-type preview and the
        /// summary. Each Image gets its own BitmapImage.
        /// </summary>
        private void UpdateSelectedMediaTypeUI()
        {
            var iconPath = $"ms-appx:///Assets/drivers/{MediaTypeHelper.GetIconFileName(SelectedMediaType)}";
            var displayName = MediaTypeHelper.GetLocalizedDisplayName(SelectedMediaType, _loc);

            SelectedMediaTypeIcon.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(iconPath));
            SelectedMediaTypeName.Text = displayName;

            SummaryMediaTypeIcon.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(iconPath));
            SummaryMediaTypeName.Text = displayName;
        }

        /// <summary>
        /// The only place the step changes; it does no range check, so callers pass 1 to 4.
        /// </summary>
        private void GoToStep(int step)
        {
            _currentStep = step;
            UpdateStepUI();
        }

        /// <summary>
        /// Collapses all four panels and then reveals the current one. It also closes the info bar
        /// on every step change, which is why OnBrowseClick reopens its audio CD notice afterwards.
        /// </summary>
        private void UpdateStepUI()
        {
            // Hide all panels
            Step1Panel.Visibility = Visibility.Collapsed;
            Step2Panel.Visibility = Visibility.Collapsed;
            Step3Panel.Visibility = Visibility.Collapsed;
            Step4Panel.Visibility = Visibility.Collapsed;

            // Update step indicator
            StepIndicator.Text = $"{_loc["Step"]} {_currentStep} {_loc["Of"]} {TotalSteps}";

            // Show current panel and update buttons
            switch (_currentStep)
            {
                case 1:
                    Step1Panel.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Collapsed;
                    NextButtonText.Text = _loc["Btn_Next"];
                    // Step 1 can move on only once a media type is highlighted.
                    NextButton.IsEnabled = _selectedMediaTypeButton != null;
                    break;

                case 2:
                    Step2Panel.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButtonText.Text = _loc["Btn_Next"];
                    // Step 2 can move on only once a path is set.
                    NextButton.IsEnabled = !string.IsNullOrWhiteSpace(SelectedPath);
                    break;

                case 3:
                    Step3Panel.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    NextButtonText.Text = _loc["Btn_Next"];
                    // The summary path is refreshed each time step 3 is entered, so it reflects
                    // the latest pick.
                    SummaryPath.Text = SelectedPath;
                    // Step 3 is always enabled here; an empty disk name is caught in OnNextClick
                    // instead.
                    NextButton.IsEnabled = true;
                    break;

                case 4:
                    Step4Panel.Visibility = Visibility.Visible;
                    BackButton.Visibility = Visibility.Visible;
                    // On the last step the Next button becomes the scan button.
                    NextButtonText.Text = _loc["Btn_Scan"];
                    NextButton.IsEnabled = true;
                    break;
            }

            // Hide error message when changing steps
            ErrorInfoBar.IsOpen = false;
        }

        /// <summary>
        /// Runs once on load; the media type names are localized separately when the grid is built.
        /// </summary>
        private void UpdateLocalizedStrings()
        {
            // Dialog title and navigation
            DialogTitle.Text = _loc["Dialog_AddDisk_Title"];
            BackButtonText.Text = _loc["Btn_Back"];
            CancelButtonText.Text = _loc["Btn_Cancel"];

            // Step 1
            Step1Title.Text = _loc["Dialog_AddDisk_SelectMediaType"];
            Step1Subtitle.Text = _loc["Dialog_AddDisk_SelectMediaTypeHint"];

            // Step 2
            Step2Title.Text = _loc["Dialog_AddDisk_SelectPath"];
            Step2Subtitle.Text = _loc["Dialog_AddDisk_SelectPathHint"];
            LabelSelectFolder.Text = _loc["Dialog_AddDisk_PathLabel"];
            BrowseButtonText.Text = _loc["Btn_Browse"];
            SelectedMediaTypeDesc.Text = _loc["Dialog_AddDisk_SelectedType"];
            PathTextBox.PlaceholderText = _loc["Dialog_AddDisk_PathPlaceholder"];

            // Step 3
            Step3Title.Text = _loc["Dialog_AddDisk_Details"];
            Step3Subtitle.Text = _loc["Dialog_AddDisk_DetailsHint"];
            LabelDiskName.Text = _loc["Label_DiskName"];
            LabelCategory.Text = _loc["Label_Category"];
            LabelNotes.Text = _loc["Label_Notes"];
            DiskNameTextBox.PlaceholderText = _loc["Dialog_AddDisk_NamePlaceholder"];
            NotesTextBox.PlaceholderText = _loc["Dialog_AddDisk_NotesPlaceholder"];

            // Step 4
            Step4Title.Text = _loc["Dialog_AddDisk_ScanOptions"];
            Step4Subtitle.Text = _loc["Dialog_AddDisk_ScanOptionsHint"];
            LabelThumbnails.Text = _loc["Dialog_AddDisk_Thumbnails"];
            LabelThumbnailsDesc.Text = _loc["Dialog_AddDisk_ThumbnailsDesc"];
            LabelAudio.Text = _loc["Dialog_AddDisk_Audio"];
            LabelAudioDesc.Text = _loc["Dialog_AddDisk_AudioDesc"];
            LabelVideo.Text = _loc["Dialog_AddDisk_Video"];
            LabelVideoDesc.Text = _loc["Dialog_AddDisk_VideoDesc"];
            LabelQuality.Text = _loc["Dialog_AddDisk_Quality"];
            QualityLow.Content = _loc["Dialog_AddDisk_QualityLow"];
            QualityMedium.Content = _loc["Dialog_AddDisk_QualityMedium"];
            QualityHigh.Content = _loc["Dialog_AddDisk_QualityHigh"];

            // Info
            ScanInfoTitle.Text = _loc["Dialog_ScanOptions_InfoTitle"];
            ScanInfoMessage.Text = _loc["Dialog_ScanOptions_InfoMessage"];
        }

        /// <summary>
        /// Shows the quality choices only when thumbnails are enabled. The null check covers the
        /// handler running before QualityPanel exists, as can happen while the XAML is still
        /// loading.
        /// </summary>
        private void OnThumbnailCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (QualityPanel == null) return;
            QualityPanel.Visibility = ThumbnailCheckBox.IsChecked == true
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the user pick a folder, then either takes the audio CD path or derives a default
        /// disk name; both paths end on step 3.
        /// </summary>
        private async void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            var picker = new FolderPicker
            {
                SuggestedStartLocation = PickerLocationId.ComputerFolder,
                FileTypeFilter = { "*" }
            };

            // Desktop WinUI pickers must be tied to a window handle before they are shown; here it
            // is the app's main window.
            var window = (Application.Current as App)?.MainWindow;
            var hwnd = WindowNative.GetWindowHandle(window!);
            InitializeWithWindow.Initialize(picker, hwnd);

            // The result is null when the user cancels the picker, and in that case nothing in the
            // dialog changes.
            var folder = await picker.PickSingleFolderAsync();
            if (folder != null)
            {
                SelectedPath = folder.Path;
                PathTextBox.Text = folder.Path;
                NextButton.IsEnabled = true;

                // Sprawdź czy to płyta Audio CD
                IsAudioCd = false;
                // Clears the results of any earlier pick so that a stale CD detection cannot carry
                // over to a different folder.
                _audioCdInfo = null;

                // Only folders on CD drives are probed, and a CD is treated as audio only when the
                // probe returns info flagged IsAudioCd.
                if (AudioCdService.IsCdDrive(folder.Path))
                {
                    var audioCdService = new AudioCdService();
                    _audioCdInfo = audioCdService.GetAudioCdInfo(folder.Path);
                    if (_audioCdInfo != null && _audioCdInfo.IsAudioCd)
                    {
                        IsAudioCd = true;

                        // Automatycznie wybierz typ CD
                        foreach (var item in MediaTypeGrid.Items)
                        {
                            // Finds the CD button in the grid so the highlight and
                            // SelectedMediaType change together, as if the user had clicked it.
                            if (item is Button button && button.Tag is MediaType mediaType)
                            {
                                if (mediaType == MediaType.CDDisc)
                                {
                                    SelectMediaTypeButton(button);
                                    break;
                                }
                            }
                        }

                        // Ustaw domyślną nazwę
                        DiskNameTextBox.Text = $"Audio CD ({_loc["AudioCD_TrackCount"].Replace("{0}", _audioCdInfo.TrackCount.ToString())})";

                        // Pokaż info
                        var duration = _audioCdInfo.TotalDuration;
                        // Shows total minutes and zero-padded seconds without wrapping into hours.
                        // For example, 1 h 14 min 5 s has TotalMinutes 74.08, giving "74:05".
                        var durationText = $"{(int)duration.TotalMinutes}:{duration.Seconds:D2}";
                        ErrorInfoBar.Severity = InfoBarSeverity.Informational;
                        ErrorInfoBar.Title = _loc["AudioCD_Detected"];
                        // Joins two localized lines, the track count and the total duration, with
                        // a newline.
                        ErrorInfoBar.Message = $"{string.Format(_loc["AudioCD_DetectedDesc"], _audioCdInfo.TrackCount)}\n{string.Format(_loc["AudioCD_TotalDuration"], durationText)}";
                        ErrorInfoBar.IsOpen = true;

                        // Przejdź do kroku 3 (nazwa dysku)
                        GoToStep(3);
                        ErrorInfoBar.IsOpen = true; // GoToStep zamyka pasek - informacja o Audio CD ma zostać
                        // Returning here keeps the audio CD name and skips the drive-label naming
                        // below.
                        return;
                    }
                }

                // Standardowe zachowanie dla dysku
                var driveName = folder.DisplayName;
                // A path of at most three characters, such as "D:\", is a drive root. Its volume
                // label is used, or "Drive D" when the label is empty or DriveInfo throws (for
                // example, when the drive is not ready).
                if (folder.Path.Length <= 3)
                {
                    try
                    {
                        var driveInfo = new DriveInfo(folder.Path);
                        driveName = !string.IsNullOrEmpty(driveInfo.VolumeLabel)
                            ? driveInfo.VolumeLabel
                            : $"Drive {folder.Path[0]}";
                    }
                    catch
                    {
                        driveName = $"Drive {folder.Path[0]}";
                    }
                }
                // Prefills the name from the folder or drive; the user can still edit it on step
                // 3.
                DiskNameTextBox.Text = driveName;

                // Auto-advance to next step
                GoToStep(3);
            }
        }

        /// <summary>
        /// Back is hidden on step 1, and the guard also keeps the step from going below 1.
        /// </summary>
        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            if (_currentStep > 1)
            {
                GoToStep(_currentStep - 1);
            }
        }

        /// <summary>
        /// Each step checks its own requirement and, on failure, shows an error and stays put. On
        /// step 4 it records the decision to scan and closes the dialog.
        /// </summary>
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            ErrorInfoBar.Title = string.Empty; // błędy poniżej nie mają tytułu (np. po informacji o Audio CD)
            switch (_currentStep)
            {
                case 1:
                    if (_selectedMediaTypeButton == null)
                    {
                        ErrorInfoBar.Severity = InfoBarSeverity.Error;
                        ErrorInfoBar.Message = _loc["Error_SelectMediaType"];
                        ErrorInfoBar.IsOpen = true;
                        return;
                    }
                    GoToStep(2);
                    break;

                case 2:
                    if (string.IsNullOrWhiteSpace(SelectedPath))
                    {
                        ErrorInfoBar.Severity = InfoBarSeverity.Error;
                        ErrorInfoBar.Message = _loc["Error_SelectPath"];
                        ErrorInfoBar.IsOpen = true;
                        return;
                    }
                    GoToStep(3);
                    break;

                case 3:
                    // Reads the text box directly, so a name made only of spaces is rejected.
                    if (string.IsNullOrWhiteSpace(DiskNameTextBox.Text))
                    {
                        ErrorInfoBar.Severity = InfoBarSeverity.Error;
                        ErrorInfoBar.Message = _loc["Error_EnterDiskName"];
                        ErrorInfoBar.IsOpen = true;
                        return;
                    }
                    GoToStep(4);
                    break;

                case 4:
                    // Set before Hide so the result is already true when the dialog closes.
                    ShouldStartScan = true;
                    this.Hide();
                    break;
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancelling always reports no scan, even if an earlier step had set the flag.
            ShouldStartScan = false;
            this.Hide();
        }
    }
}
