using System;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using DiskCatalog.Models;
using DiskCatalog.Services;
using DiskCatalog.Views;

namespace DiskCatalog;


public partial class App : Application
{
    private MainWindow? _window;

    // Privatno statičko polje sa globalnom instancom kontejnera zavisnosti.
    private static IServiceProvider? _serviceProvider;

    // Konfiguriše engine dependency injection-a i mapira sve singleton servise aplikacije prilikom inicijalizacije.
    public App()
    {
        InitializeComponent();

        var services = new ServiceCollection();
        services.AddSingleton<LocalizationService>();
        services.AddSingleton<DatabaseService>();
        // The scanner is transient: each scan subscribes to its own ProgressChanged
        services.AddTransient<DiskScannerService>();
        services.AddSingleton<LicenseService>();
        services.AddSingleton<SettingsService>();
        // The factory runs once, so every consumer gets the Settings instance that existed at
        // first resolution; replacing SettingsService.Settings later does not update it.
        services.AddSingleton(sp => sp.GetRequiredService<SettingsService>().Settings);
        services.AddSingleton<ExportService>();
        services.AddSingleton<CurrencyService>();

        _serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>The main window (the parent of file pickers opened from dialogs).</summary>
    public MainWindow? MainWindow => _window;

    // Sets the file-type texts and colours from the services, then creates and shows the main window.
    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // These static hooks are assigned before the main window is created, so anything the
        // window builds already sees them.
        FileTypeDescriptionService.Localization = GetService<LocalizationService>();
        FileEntry.ColorSettings = GetService<SettingsService>().Settings.Colors;

        _window = new MainWindow();
        _window.Activate();
    }

    // Izvlači i vraća registrovani objekat određenog servisa kroz statičnu metodu generičkog tipa.
    public static T GetService<T>() where T : class
    {
        // Throws if called before the App constructor has built the provider, and
        // GetRequiredService throws for any type not registered above.
        return _serviceProvider!.GetRequiredService<T>();
    }
}
