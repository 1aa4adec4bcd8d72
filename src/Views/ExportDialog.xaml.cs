/*
 * Asks the user for an export format, with the title, buttons and label localized in the
 * constructor; the caller reads SelectedFormat afterwards.
 */
using Microsoft.UI.Xaml.Controls;
using DiskCatalog.Services;

namespace DiskCatalog.Views;

public sealed partial class ExportDialog : ContentDialog
{
    private readonly LocalizationService _loc;

    public string SelectedFormat
    {
        get
        {
            // Indexes 0, 1 and 2 map to csv, html and json; no selection (-1) or any other index
            // falls back to csv.
            return FormatOptions.SelectedIndex switch
            {
                0 => "csv",
                1 => "html",
                2 => "json",
                _ => "csv"
            };
        }
    }
    
    public ExportDialog(LocalizationService loc)
    {
        this.InitializeComponent();
        _loc = loc;
        
        Title = _loc["Export_Title"];
        PrimaryButtonText = _loc["Btn_Export"];
        CloseButtonText = _loc["Btn_Cancel"];
        LabelFormat.Text = _loc["Export_Format"];
    }
}
