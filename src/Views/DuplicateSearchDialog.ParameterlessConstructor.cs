/*
 * Parameterless constructor for the duplicate search dialog, building it from its XAML alone,
 * without the disk list or database service that the other constructor supplies.
 */
using CommunityToolkit.Mvvm.Input;
using DiskCatalog.Models;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using DiskCatalog.ViewModels;
using DiskCatalog.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace DiskCatalog.Views
{
    public sealed partial class DuplicateSearchDialog : ContentDialog
    {
        public DuplicateSearchDialog()
        {
            this.InitializeComponent();
        }
    }
}
