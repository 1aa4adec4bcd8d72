/*
 * Lets the user edit or rename a disk record and shows a splash dialog, each through a
 * ContentDialog placed on the window's XamlRoot. Editing and renaming follow the same path. A name
 * held by a different disk is rejected through GetDiskByNameAsync. Accepted changes are saved with
 * UpdateDiskAsync and the list is rebuilt by LoadDisksAsync. The disk is then reselected by
 * looking up its Id in the new ItemsSource instead of reusing the passed object.
 */
using DiskCatalog.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using DiskCatalog.Models;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    private async Task EditDiskAsync(Disk disk)
    {
        var dialog = new EditDiskDialog(_loc, disk) { XamlRoot = Content.XamlRoot };
        var result = await dialog.ShowAsync();

        // Changes are applied only through the primary button, and a blank or whitespace name
        // leaves the disk untouched without any message.
        if (result == ContentDialogResult.Primary)
        {
            if (!string.IsNullOrWhiteSpace(dialog.DiskName))
            {
                // The duplicate lookup runs only when the name changed, so saving other fields
                // under the current name skips it.
                if (dialog.DiskName != disk.Name)
                {
                    var existing = await App.GetService<DatabaseService>().GetDiskByNameAsync(dialog.DiskName);
                    // Comparing Ids keeps a match on this same disk from counting as a conflict.
                    if (existing != null && existing.Id != disk.Id)
                    {
                        var errorDialog = new ContentDialog
                        {
                            Title = _loc["Error"],
                            Content = _loc["Error_DiskNameExists"],
                            CloseButtonText = "OK",
                            XamlRoot = Content.XamlRoot
                        };
                        await errorDialog.ShowAsync();
                        // Returning here discards every edit, including media type, category and
                        // notes, not only the name.
                        return;
                    }
                }

                // The fields are copied onto the passed object before saving, so it carries the
                // edits even if the update throws.
                disk.Name = dialog.DiskName;
                disk.MediaType = dialog.SelectedMediaType;
                disk.Category = dialog.Category;
                disk.Notes = dialog.Notes;

                await App.GetService<DatabaseService>().UpdateDiskAsync(disk);
                await LoadDisksAsync();
                
                // If ItemsSource is not an IEnumerable<Disk> or the disk is absent after the
                // reload, the selection is left as it is.
                var foundDisk = (DiskListView.ItemsSource as IEnumerable<Disk>)?.FirstOrDefault(d => d.Id == disk.Id);
                if (foundDisk != null)
                {
                    DiskListView.SelectedItem = foundDisk;
                }
            }
        }
    }

    private async Task RenameDiskAsync(Disk disk)
    {
        var textBox = new TextBox
        {
            Text = disk.Name,
            PlaceholderText = _loc["Dialog_RenameDisk_Placeholder"],
            SelectionStart = 0,
            SelectionLength = disk.Name.Length
        };

        var dialog = new ContentDialog
        {
            Title = _loc["Dialog_RenameDisk_Title"],
            Content = textBox,
            PrimaryButtonText = _loc["Btn_Save"],
            CloseButtonText = _loc["Btn_Cancel"],
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = Content.XamlRoot
        };

        var result = await dialog.ShowAsync();
        // The unchanged check compares the raw text, so "Disk1 " passes it for a disk named
        // "Disk1" and is then trimmed back to "Disk1" before the duplicate check and save.
        if (result == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(textBox.Text) && textBox.Text != disk.Name)
        {
            var newName = textBox.Text.Trim();
            
            var db = App.GetService<DatabaseService>();
            var existing = await db.GetDiskByNameAsync(newName);
            if (existing != null && existing.Id != disk.Id)
            {
                var errorDialog = new ContentDialog
                {
                    Title = _loc["Error"],
                    Content = _loc["Error_DiskNameExists"],
                    CloseButtonText = "OK",
                    XamlRoot = Content.XamlRoot
                };
                await errorDialog.ShowAsync();
                return;
            }
            
            // Only the name changes here, unlike the full edit dialog.
            disk.Name = newName;
            await db.UpdateDiskAsync(disk);
            await LoadDisksAsync();

            var foundDisk = (DiskListView.ItemsSource as IEnumerable<Disk>)?.FirstOrDefault(d => d.Id == disk.Id);
            if (foundDisk != null)
            {
                DiskListView.SelectedItem = foundDisk;
            }
        }
    }

    private async Task ShowSplashDialog()
    {
        // Nothing is shown while the window content has no XamlRoot, because a ContentDialog needs
        // one to display.
        if (Content?.XamlRoot != null)
        {
            var splashDialog = new SplashDialog(_loc)
            {
                XamlRoot = Content.XamlRoot
            };
            await splashDialog.ShowAsync();
        }
    }
}
