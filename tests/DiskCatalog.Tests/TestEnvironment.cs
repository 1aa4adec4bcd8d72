using System.Runtime.CompilerServices;

namespace DiskCatalog.Tests;

/// <summary>
/// The module initializer runs before any test. The process ID keeps concurrent test runs in
/// separate folders.
/// </summary>
internal static class TestEnvironment
{
    /// <summary>
    /// Points %LOCALAPPDATA% (XDG_DATA_HOME on Linux) at a temp folder, so thumbnails and
    /// previews that the services write under DiskCatalog\ stay out of the user's profile.
    /// </summary>
    [ModuleInitializer]
    internal static void RedirectLocalAppData() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME",
            Path.Combine(Path.GetTempPath(), "diskcatalog-tests", "appdata-" + Environment.ProcessId));
}
