/*
 * Decides at startup whether the app may proceed based on license state, and opens the modal
 * dialogs behind several menu commands. The startup check reads the license status and, when the
 * trial has expired or the license is invalid, shows a license dialog and then re-reads whether
 * database access is allowed. The caller gets false when startup should stop. Each handler builds
 * a dialog anchored to the window content's XamlRoot, awaits it, and then acts on the dialog's
 * results or on the list selection, using the shared _db and _loc fields.
 */
using DiskCatalog.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using Windows.Graphics;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Weryfikuje licencję przy starcie aplikacji.
    /// Pokazuje LicenseDialog jeśli trial wygasł lub licencja jest nieprawidłowa.
    /// </summary>
    private async Task<bool> ValidateLicenseOnStartupAsync()
    {
        // Bez XamlRoot nie da się pokazać dialogu licencji: wtedy decyduje sam stan licencji
        if (Content?.XamlRoot == null && !App.GetService<LicenseService>().IsDatabaseAccessAllowed())
            return false;
        // Reaching here with a null XamlRoot means access is already allowed, so startup proceeds
        // without any dialog.
        if (Content?.XamlRoot == null)
            return true;

        var licenseService = App.GetService<LicenseService>();
        // Only TrialExpired and Invalid lead to the dialog; any other status falls through to
        // return true without consulting IsDatabaseAccessAllowed.
        var status = licenseService.GetLicenseStatus();

        // Jeśli trial wygasł lub licencja nieprawidłowa - pokaż dialog
        if (status == LicenseStatus.TrialExpired || status == LicenseStatus.Invalid)
        {
            var licenseDialog = new LicenseDialog(Content.XamlRoot);
            await licenseDialog.ShowAsync();

            // Sprawdź czy użytkownik chce wyjść
            if (licenseDialog.ShouldExit)
            {
                // Choosing to exit ends startup with false, even if the license changed inside the
                // dialog.
                return false;
            }

            // Sprawdź ponownie status po dialogu
            if (licenseService.IsDatabaseAccessAllowed())
            {
                licenseDialog = null;
                return true;
            }
            else
            {
                // The dialog may have changed the license, so access is re-read from the service
                // rather than taken from the earlier status; false here means it is still denied.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Obsługuje kliknięcie "O programie".
    /// </summary>
    private async void MenuItem_About_Click(object sender, RoutedEventArgs e)
    {
        // Setting XamlRoot makes the dialog open over this window's content.
        var aboutDialog = new AboutDialog(_loc) { XamlRoot = Content.XamlRoot };
        await aboutDialog.ShowAsync();
    }

    /// <summary>
    /// Otwiera dialog dodawania dysku i uruchamia skanowanie.
    /// </summary>
    private async void AddDisk_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var addDiskDialog = new AddDiskDialog(_loc);
            addDiskDialog.XamlRoot = Content.XamlRoot;
            await addDiskDialog.ShowAsync();

            // Nothing is scanned when the dialog was dismissed without requesting a scan or the
            // chosen path is blank.
            if (addDiskDialog.ShouldStartScan && !string.IsNullOrWhiteSpace(addDiskDialog.SelectedPath))
            {
                // The audio CD scan takes only the audio-preview flag; thumbnails, video
                // thumbnails, media type and quality go only to the regular disk scan.
                if (addDiskDialog.IsAudioCd)
                {
                    await RunAudioCdScanAsync(addDiskDialog.SelectedPath, addDiskDialog.DiskName, addDiskDialog.Category,
                        addDiskDialog.Notes, addDiskDialog.SelectedColor, addDiskDialog.GenerateAudioPreviews);
                }
                else
                {
                    await RunDiskScanAsync(addDiskDialog.SelectedPath, addDiskDialog.DiskName, addDiskDialog.Category,
                        addDiskDialog.Notes, addDiskDialog.SelectedColor, addDiskDialog.GenerateThumbnails,
                        addDiskDialog.GenerateAudioPreviews, addDiskDialog.GenerateVideoThumbnails,
                        addDiskDialog.SelectedMediaType, addDiskDialog.SelectedQuality);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the dialog or either scan is caught here and shown with its
            // message and stack trace, so it does not leave this async void handler.
            var errorDialog = new ContentDialog
            {
                Title = "Błąd",
                Content = $"Wystąpił błąd: {ex.Message}\n\n{ex.StackTrace}",
                CloseButtonText = "OK",
                XamlRoot = Content.XamlRoot
            };
            await errorDialog.ShowAsync();
        }
    }

    /// <summary>
    /// Otwiera edycję notatki dla zaznaczonego folderu.
    /// </summary>
    private async void MenuItem_FolderNote_Click(object sender, RoutedEventArgs e)
    {
        var entry = FileListView.SelectedItem as FileEntry;
        // Notes are offered only for folder entries with a positive Id; any other selection, or
        // none, shows the localized error.
        if (entry != null && entry.IsFolder && entry.Id > 0)
        {
            // The existing note is loaded first, and null is passed when the folder has none.
            var folderNote = await _db.GetFolderNoteAsync(entry.Id);
            var noteDialog = new FolderNoteDialog(_db, _loc, entry.Id, entry.FileName, folderNote?.Note)
            {
                XamlRoot = Content.XamlRoot
            };
            await noteDialog.ShowAsync();
        }
        else
        {
            var errorDialog = new ContentDialog
            {
                Title = _loc["FolderNote_ErrorTitle"],
                Content = _loc["FolderNote_ErrorOnlyFolders"],
                CloseButtonText = _loc["Btn_OK"],
                XamlRoot = Content.XamlRoot
            };
            await errorDialog.ShowAsync();
        }
    }

    /// <summary>
    /// Otwiera edycję tagów dla zaznaczonego pliku.
    /// </summary>
    private async void MenuItem_FileTags_Click(object sender, RoutedEventArgs e)
    {
        var entry = FileListView.SelectedItem as FileEntry;
        // Unlike folder notes, any entry with a positive Id qualifies here, folders included.
        if (entry != null && entry.Id > 0)
        {
            // Default tags are ensured in the database before the dialog opens.
            await _db.EnsureDefaultTagsAsync();
            var tagsDialog = new FileTagsDialog(_db, _loc, entry.Id, entry.FileName)
            {
                XamlRoot = Content.XamlRoot
            };
            await tagsDialog.ShowAsync();
        }
        else
        {
            var errorDialog = new ContentDialog
            {
                Title = _loc["FileTags_ErrorTitle"],
                Content = _loc["FileTags_ErrorSelectFile"],
                CloseButtonText = _loc["Btn_OK"],
                XamlRoot = Content.XamlRoot
            };
            await errorDialog.ShowAsync();
        }
    }
}
