/*
 * Shows a disk's scan history and, for a selected scan, counts and lists its changes. The
 * constructor stores the database service and disk, sets the title and starts loading history
 * without waiting for it. Choosing an entry fetches that scan's changes, tallies them by type and
 * binds the list. NoChangesText is shared by both steps, reporting an empty history and whether
 * the chosen scan had changes.
 */
using DiskCatalog.Models;
using DiskCatalog.Services;
using Microsoft.UI.Xaml.Controls;
using System.Linq;

namespace DiskCatalog.Views;

public sealed partial class ScanHistoryDialog : ContentDialog
{
    private readonly DatabaseService _db;
    private readonly long _diskId;
    private readonly string _diskName;

    public ScanHistoryDialog(DatabaseService db, long diskId, string diskName)
    {
        InitializeComponent();
        _db = db;
        _diskId = diskId;
        _diskName = diskName;
        Title = $"Historia skanów - {diskName}";
        // This is an async void call, so the constructor returns before the history arrives and
        // the list fills in later.
        LoadHistory();
    }

    private async void LoadHistory()
    {
        var history = await _db.GetScanHistoryAsync(_diskId);
        HistoryListView.ItemsSource = history;

        // Only the text is set here; the selection handler is what toggles its visibility.
        if (history.Count == 0)
        {
            NoChangesText.Text = "Brak historii skanów dla tego dysku";
        }
    }

    private async void OnHistorySelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection leaves the previous scan's details on screen.
        if (HistoryListView.SelectedItem is ScanHistoryEntry entry)
        {
            SelectedScanInfo.Text = $"Skan z {entry.FormattedDate}";

            var changes = await _db.GetScanChangesAsync(entry.Id);
            
            // Each count is a separate pass over the changes, and changes of any other type are
            // listed but counted nowhere.
            var addedCount = changes.Count(c => c.ChangeType == ScanChange.Added);
            var removedCount = changes.Count(c => c.ChangeType == ScanChange.Removed);
            var modifiedCount = changes.Count(c => c.ChangeType == ScanChange.Modified);

            AddedCount.Text = $"{addedCount} dodanych";
            RemovedCount.Text = $"{removedCount} usuniętych";
            ModifiedCount.Text = $"{modifiedCount} zmodyfikowanych";

            ChangesListView.ItemsSource = changes;
            NoChangesText.Visibility = changes.Count == 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

            if (changes.Count == 0)
            {
                NoChangesText.Text = "Brak zmian w tym skanie (pierwszy skan lub brak różnic)";
            }
        }
    }
}
