/*
 * Builds the item visuals for the main window's thumbnail view, file list, folder summary and disk
 * list entirely in code. Each factory creates its controls once and hooks DataContextChanged. When
 * a container receives a new item, the handler, which captures those controls in its closure,
 * copies the item's display values into them. In the file factories, a new value that is not a
 * FileEntry leaves the controls unchanged. Grid rows place their parts with AddToColumn, and every
 * image path goes through ToImageSource.
 */
using DiskCatalog.Services;
using DiskCatalog.ViewModels;
using DiskCatalog.Models;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.ApplicationModel.DynamicDependency;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace DiskCatalog.Views
{
    /// <summary>
    /// Ana pencere. Uygulamanın ana arayüzü ve tüm etkileşimleri bu sınıfta yönetilir.
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        #region Item Factories (Öğe Fabrikaları)

        /// <summary>
        /// Küçük resim görünümünde bir dosya öğesi oluşturur.
        /// Küçük resim ve dosya adı, veri bağlamı atandığında bir kez doldurulur.
        /// </summary>
        private static Border CreateFileThumbnailItem()
        {
            var thumbnail = new Image();
            var fileName = new TextBlock();

            // The image stacks above the file name, and the Border root is the element that
            // receives the data context.
            var panel = new StackPanel();
            panel.Children.Add(thumbnail);
            panel.Children.Add(fileName);

            var root = new Border { Child = panel };
            // Fills both parts from the new FileEntry, using DisplayImagePath for the picture; a
            // null or non-FileEntry context leaves the last thumbnail and name in place.
            root.DataContextChanged += (s, e) =>
            {
                if (e.NewValue is FileEntry entry)
                {
                    thumbnail.Source = ToImageSource(entry.DisplayImagePath);
                    fileName.Text = entry.FileName;
                }
            };
            return root;
        }

        /// <summary>
        /// Liste görünümünde bir dosya satırı oluşturur.
        /// Üst klasöre dönüş ("..") satırında simge yerine gezinme ikonu gösterilir.
        /// </summary>
        private static Grid CreateFileRowItem()
        {
            var parentIcon = new FontIcon();
            var icon = new Image();
            var fileName = new TextBlock();
            var extension = new TextBlock();
            var folderInfo = new TextBlock();
            var size = new TextBlock();
            var date = new TextBlock();
            var time = new TextBlock();

            // Seven columns: an auto icon slot, a star-sized name column that takes the leftover
            // width, then five auto columns for extension, folder info, size, date and time.
            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (int i = 0; i < 5; i++)
            {
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            // The navigation glyph and the file icon share column 0, and the handler's two
            // visibility flags decide which of them shows.
            AddToColumn(root, parentIcon, 0);
            AddToColumn(root, icon, 0);
            AddToColumn(root, fileName, 1);
            AddToColumn(root, extension, 2);
            AddToColumn(root, folderInfo, 3);
            AddToColumn(root, size, 4);
            AddToColumn(root, date, 5);
            AddToColumn(root, time, 6);

            root.DataContextChanged += (s, e) =>
            {
                if (e.NewValue is FileEntry entry)
                {
                    // Every visual property is reassigned for each new FileEntry, so a reused row
                    // shows nothing of its previous entry.
                    root.Background = entry.RowBackground;
                    root.Tag = entry.RowIndex;
                    parentIcon.Visibility = entry.IsParentNavigation ? Visibility.Visible : Visibility.Collapsed;
                    parentIcon.Glyph = entry.Icon;
                    icon.Source = ToImageSource(entry.IconPath);
                    icon.Visibility = entry.IsNotParentNavigation ? Visibility.Visible : Visibility.Collapsed;
                    fileName.Text = entry.FileName;
                    // NameBrush colours the name, folder info, size and date, while extension and
                    // time keep their default foreground.
                    fileName.Foreground = entry.NameBrush;
                    folderInfo.Foreground = entry.NameBrush;
                    size.Foreground = entry.NameBrush;
                    date.Foreground = entry.NameBrush;
                    extension.Text = entry.ExtensionDisplay;
                    folderInfo.Text = entry.FolderInfoOrDuration;
                    size.Text = entry.FormattedSize;
                    date.Text = entry.FormattedDate;
                    time.Text = entry.FormattedTime;
                }
            };
            return root;
        }

        /// <summary>
        /// Klasör özet satırı oluşturur: simge, ad, klasör bilgisi ve toplam boyut.
        /// </summary>
        private static Grid CreateFolderSummaryItem()
        {
            var icon = new Image();
            var fileName = new TextBlock();
            var folderInfo = new TextBlock();
            var totalSize = new TextBlock();

            // Four columns: icon, a star-sized name, then auto folder info and total size; unlike
            // the file row, this one shows FormattedTotalSize.
            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            AddToColumn(root, icon, 0);
            AddToColumn(root, fileName, 1);
            AddToColumn(root, folderInfo, 2);
            AddToColumn(root, totalSize, 3);

            root.DataContextChanged += (s, e) =>
            {
                if (e.NewValue is FileEntry entry)
                {
                    root.Background = entry.RowBackground;
                    icon.Source = ToImageSource(entry.IconPath);
                    fileName.Text = entry.FileName;
                    folderInfo.Text = entry.FolderInfoOrDuration;
                    totalSize.Text = entry.FormattedTotalSize;
                }
            };
            return root;
        }

        /// <summary>
        /// Disk listesi öğesi oluşturur. Bağlam menüsündeki öğeler diski Tag olarak taşır.
        /// </summary>
        private static Border CreateDiskItem()
        {
            // The three menu items get no text or handlers here; the data context handler only
            // gives them the bound disk as their Tag.
            var renameItem = new MenuFlyoutItem();
            var editItem = new MenuFlyoutItem();
            var deleteItem = new MenuFlyoutItem();
            var flyout = new MenuFlyout();
            flyout.Items.Add(renameItem);
            flyout.Items.Add(editItem);
            flyout.Items.Add(deleteItem);

            var mediaIcon = new Image();
            var name = new TextBlock();
            var fileCount = new TextBlock();
            var size = new TextBlock();

            var details = new StackPanel();
            details.Children.Add(name);
            details.Children.Add(fileCount);
            details.Children.Add(size);

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(mediaIcon);
            panel.Children.Add(details);

            // Attached as ContextFlyout, so the menu opens on right-click or press-and-hold over
            // the item, and each container gets its own flyout.
            var root = new Border { Child = panel, ContextFlyout = flyout };
            root.DataContextChanged += (s, e) =>
            {
                // A null context keeps the previous texts and Tags.
                if (e.NewValue == null)
                {
                    return;
                }

                // Any other non-null value fails the cast, so the texts stay unchanged while all
                // three Tags are reset to null.
                var disk = e.NewValue as Disk;
                if (disk != null)
                {
                    mediaIcon.Source = ToImageSource(disk.MediaTypeIconPath);
                    name.Text = disk.Name;
                    fileCount.Text = disk.FileCountDisplay;
                    size.Text = disk.FormattedSize;
                }

                // Tags let a menu item's click handler find the disk from the sender alone,
                // without walking up to the list container.
                renameItem.Tag = disk;
                editItem.Tag = disk;
                deleteItem.Tag = disk;
            };
            return root;
        }

        /// <summary>
        /// Öğeyi verilen sütuna yerleştirip ızgaraya ekler.
        /// </summary>
        private static void AddToColumn(Grid grid, FrameworkElement element, int column)
        {
            // Sets the attached Grid.Column before adding the element; no row is set, so every
            // element sits in row 0.
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Dosya yolunu görüntü kaynağına dönüştürür.
        /// </summary>
        private static ImageSource ToImageSource(string path)
        {
            // Converts the path string with XAML's own type conversion for ImageSource, the same
            // conversion used when a string is assigned to Source in markup.
            return (ImageSource)XamlBindingHelper.ConvertValue(typeof(ImageSource), path);
        }

        #endregion
    }
}
