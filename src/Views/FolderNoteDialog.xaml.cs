/*
 * Edits the note stored for one folder entry, identified by its file id. The constructor pre-fills
 * any existing note and picks the matching info text, and the primary button's handler writes the
 * note to the database.
 */
using DiskCatalog.Services;
using Microsoft.UI.Xaml.Controls;

namespace DiskCatalog.Views;

public sealed partial class FolderNoteDialog : ContentDialog
{
    private readonly DatabaseService _db;
    private readonly LocalizationService _loc;
    private readonly long _fileId;

    public string? ResultNote { get; private set; }

    public FolderNoteDialog(DatabaseService db, LocalizationService loc, long fileId, string folderName, string? existingNote = null)
    {
        InitializeComponent();
        _db = db;
        _loc = loc;
        _fileId = fileId;

        FolderNameText.Text = folderName;

        UpdateLocalizedStrings(existingNote);

        if (!string.IsNullOrEmpty(existingNote))
            NoteTextBox.Text = existingNote;
    }

    private void UpdateLocalizedStrings(string? existingNote)
    {
        Title = _loc["FolderNote_Title"];
        PrimaryButtonText = _loc["Btn_Save"];
        CloseButtonText = _loc["Btn_Cancel"];
        NoteTextBox.PlaceholderText = _loc["FolderNote_Placeholder"];
        // A null or empty existing note is treated as adding a new note.
        InfoText.Text = !string.IsNullOrEmpty(existingNote) ? _loc["FolderNote_EditExisting"] : _loc["FolderNote_AddNew"];
    }

    private async void OnSaveClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The trimmed text stays in ResultNote for the caller after closing; a null text is stored
        // as an empty string.
        ResultNote = NoteTextBox.Text?.Trim();
        await _db.SetFolderNoteAsync(_fileId, ResultNote ?? "");
    }
}
