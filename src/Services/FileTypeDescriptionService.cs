/*
 * Turns a file extension into a category, a description and an optional suggested application,
 * using a fixed case-insensitive table keyed by dotted extension. Each table entry holds a
 * description resource key and an application string, and GetFileTypeInfo is the single path every
 * public call goes through. It normalises the extension, looks it up, and derives the category key
 * from the description key rather than storing it. The shared static Localization property turns
 * keys into display text; while it is null, the lookups fall back to raw keys or built-in English
 * text. The three single-field getters each repeat the full lookup.
 */
namespace DiskCatalog.Services;

/// <summary>
/// Service for providing descriptions and metadata for file types based on extensions.
/// </summary>
public static class FileTypeDescriptionService
{
    // Extension to (DescriptionKey, OpensWith)
    private static readonly Dictionary<string, (string DescKey, string? OpensWith)> ExtensionData =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // Graphics/Design - Adobe
            { ".psd", ("FileDesc.psd", "Adobe Photoshop") },
            { ".psb", ("FileDesc.psb", "Adobe Photoshop") },
            { ".ai", ("FileDesc.ai", "Adobe Illustrator") },
            { ".eps", ("FileDesc.eps", "Adobe Illustrator, CorelDRAW") },
            { ".indd", ("FileDesc.indd", "Adobe InDesign") },
            { ".xd", ("FileDesc.xd", "Adobe XD") },

            // Graphics - Others
            { ".cdr", ("FileDesc.cdr", "CorelDRAW") },
            { ".svg", ("FileDesc.svg", "Browser, Inkscape") },
            { ".svgz", ("FileDesc.svgz", "Browser, Inkscape") },
            { ".sketch", ("FileDesc.sketch", "Sketch") },
            { ".fig", ("FileDesc.fig", "Figma") },
            { ".xcf", ("FileDesc.xcf", "GIMP") },
            { ".kra", ("FileDesc.kra", "Krita") },
            { ".blend", ("FileDesc.blend", "Blender") },
            { ".afdesign", ("FileDesc.afdesign", "Affinity Designer") },
            { ".afphoto", ("FileDesc.afphoto", "Affinity Photo") },

            // Images
            { ".jpg", ("FileDesc.jpg", null) },
            { ".jpeg", ("FileDesc.jpeg", null) },
            { ".png", ("FileDesc.png", null) },
            { ".gif", ("FileDesc.gif", null) },
            { ".bmp", ("FileDesc.bmp", null) },
            { ".webp", ("FileDesc.webp", null) },
            { ".avif", ("FileDesc.avif", null) },
            { ".heic", ("FileDesc.heic", null) },
            { ".heif", ("FileDesc.heif", null) },
            { ".tiff", ("FileDesc.tiff", null) },
            { ".tif", ("FileDesc.tif", null) },
            { ".ico", ("FileDesc.ico", null) },
            { ".icns", ("FileDesc.icns", null) },

            // Raw photos
            { ".raw", ("FileDesc.raw", "Lightroom, Camera Raw") },
            { ".cr2", ("FileDesc.cr2", "Lightroom, Canon DPP") },
            { ".cr3", ("FileDesc.cr3", "Lightroom, Canon DPP") },
            { ".nef", ("FileDesc.nef", "Lightroom, Capture NX") },
            { ".nrw", ("FileDesc.nrw", "Lightroom") },
            { ".arw", ("FileDesc.arw", "Lightroom, Imaging Edge") },
            { ".orf", ("FileDesc.orf", "Lightroom, Olympus Workspace") },
            { ".rw2", ("FileDesc.rw2", "Lightroom, Silkypix") },
            { ".pef", ("FileDesc.pef", "Lightroom, Digital Camera Utility") },
            { ".dng", ("FileDesc.dng", "Lightroom, Camera Raw") },
            { ".raf", ("FileDesc.raf", "Lightroom, Fujifilm X RAW Studio") },
            { ".srw", ("FileDesc.srw", "Lightroom") },
            { ".x3f", ("FileDesc.x3f", "Sigma Photo Pro") },

            // Video
            { ".mp4", ("FileDesc.mp4", null) },
            { ".m4v", ("FileDesc.m4v", "iTunes, QuickTime") },
            { ".avi", ("FileDesc.avi", null) },
            { ".mkv", ("FileDesc.mkv", "VLC, MPC-HC") },
            { ".mov", ("FileDesc.mov", "QuickTime, VLC") },
            { ".wmv", ("FileDesc.wmv", "Windows Media Player") },
            { ".flv", ("FileDesc.flv", "VLC") },
            { ".webm", ("FileDesc.webm", "Browser") },
            { ".mpeg", ("FileDesc.mpeg", null) },
            { ".mpg", ("FileDesc.mpg", null) },
            { ".3gp", ("FileDesc.3gp", null) },
            { ".m2ts", ("FileDesc.m2ts", "VLC") },
            { ".mts", ("FileDesc.mts", "VLC") },
            { ".vob", ("FileDesc.vob", "VLC") },
            { ".ogv", ("FileDesc.ogv", "VLC") },

            // Video Editing
            { ".prproj", ("FileDesc.prproj", "Adobe Premiere Pro") },
            { ".aep", ("FileDesc.aep", "Adobe After Effects") },
            { ".aepx", ("FileDesc.aepx", "Adobe After Effects") },
            { ".drp", ("FileDesc.drp", "DaVinci Resolve") },
            { ".veg", ("FileDesc.veg", "Vegas Pro") },
            { ".kdenlive", ("FileDesc.kdenlive", "Kdenlive") },
            { ".fcpx", ("FileDesc.fcpx", "Final Cut Pro") },
            { ".imovieproject", ("FileDesc.imovieproject", "iMovie") },

            // Audio
            { ".mp3", ("FileDesc.mp3", null) },
            { ".wav", ("FileDesc.wav", null) },
            { ".flac", ("FileDesc.flac", null) },
            { ".aac", ("FileDesc.aac", null) },
            { ".m4a", ("FileDesc.m4a", "iTunes") },
            { ".ogg", ("FileDesc.ogg", null) },
            { ".opus", ("FileDesc.opus", null) },
            { ".wma", ("FileDesc.wma", "Windows Media Player") },
            { ".aiff", ("FileDesc.aiff", null) },
            { ".aif", ("FileDesc.aif", null) },
            { ".mid", ("FileDesc.mid", null) },
            { ".midi", ("FileDesc.midi", null) },
            { ".ape", ("FileDesc.ape", null) },
            { ".alac", ("FileDesc.alac", "iTunes") },
            { ".wv", ("FileDesc.wv", null) },
            { ".ac3", ("FileDesc.ac3", null) },
            { ".dts", ("FileDesc.dts", null) },

            // Audio Editing
            { ".sesx", ("FileDesc.sesx", "Adobe Audition") },
            { ".als", ("FileDesc.als", "Ableton Live") },
            { ".flp", ("FileDesc.flp", "FL Studio") },
            { ".ptx", ("FileDesc.ptx", "Pro Tools") },
            { ".logic", ("FileDesc.logic", "Logic Pro") },
            { ".cpr", ("FileDesc.cpr", "Cubase, Nuendo") },
            { ".rpp", ("FileDesc.rpp", "REAPER") },
            { ".band", ("FileDesc.band", "GarageBand") },
            { ".aup", ("FileDesc.aup", "Audacity") },
            { ".aup3", ("FileDesc.aup3", "Audacity") },

            // Documents
            { ".doc", ("FileDesc.doc", "Microsoft Word") },
            { ".docx", ("FileDesc.docx", "Microsoft Word") },
            { ".docm", ("FileDesc.docm", "Microsoft Word") },
            { ".dot", ("FileDesc.dot", "Microsoft Word") },
            { ".dotx", ("FileDesc.dotx", "Microsoft Word") },

            { ".xls", ("FileDesc.xls", "Microsoft Excel") },
            { ".xlsx", ("FileDesc.xlsx", "Microsoft Excel") },
            { ".xlsm", ("FileDesc.xlsm", "Microsoft Excel") },
            { ".xlsb", ("FileDesc.xlsb", "Microsoft Excel") },
            { ".xlt", ("FileDesc.xlt", "Microsoft Excel") },
            { ".xltx", ("FileDesc.xltx", "Microsoft Excel") },
            { ".csv", ("FileDesc.csv", "Excel, LibreOffice") },

            { ".ppt", ("FileDesc.ppt", "Microsoft PowerPoint") },
            { ".pptx", ("FileDesc.pptx", "Microsoft PowerPoint") },
            { ".pptm", ("FileDesc.pptm", "Microsoft PowerPoint") },
            { ".pot", ("FileDesc.pot", "Microsoft PowerPoint") },
            { ".potx", ("FileDesc.potx", "Microsoft PowerPoint") },

            { ".mdb", ("FileDesc.mdb", "Microsoft Access") },
            { ".accdb", ("FileDesc.accdb", "Microsoft Access") },

            { ".pub", ("FileDesc.pub", "Microsoft Publisher") },
            { ".vsd", ("FileDesc.vsd", "Microsoft Visio") },
            { ".vsdx", ("FileDesc.vsdx", "Microsoft Visio") },
            { ".one", ("FileDesc.one", "Microsoft OneNote") },
            { ".msg", ("FileDesc.msg", "Microsoft Outlook") },
            { ".pst", ("FileDesc.pst", "Microsoft Outlook") },
            { ".ost", ("FileDesc.ost", "Microsoft Outlook") },

            // Open Document
            { ".odt", ("FileDesc.odt", "LibreOffice Writer") },
            { ".ods", ("FileDesc.ods", "LibreOffice Calc") },
            { ".odp", ("FileDesc.odp", "LibreOffice Impress") },
            { ".odg", ("FileDesc.odg", "LibreOffice Draw") },
            { ".odf", ("FileDesc.odf", "LibreOffice Math") },

            // PDF & Ebooks
            { ".pdf", ("FileDesc.pdf", "Adobe Reader, Browser") },
            { ".epub", ("FileDesc.epub", "Kindle, Calibre") },
            { ".mobi", ("FileDesc.mobi", "Kindle") },
            { ".azw", ("FileDesc.azw", "Kindle") },
            { ".azw3", ("FileDesc.azw3", "Kindle") },
            { ".fb2", ("FileDesc.fb2", "Calibre") },
            { ".djvu", ("FileDesc.djvu", "WinDjView") },
            { ".xps", ("FileDesc.xps", "XPS Viewer") },

            // Plain Text
            { ".txt", ("FileDesc.txt", "Notepad, any editor") },
            { ".rtf", ("FileDesc.rtf", "Word, WordPad") },
            { ".md", ("FileDesc.md", "VS Code, Typora") },
            { ".markdown", ("FileDesc.markdown", "VS Code, Typora") },
            { ".tex", ("FileDesc.tex", "TeXstudio, Overleaf") },
            { ".log", ("FileDesc.log", "Notepad") },
            { ".nfo", ("FileDesc.nfo", "Notepad") },

            // Archives
            { ".zip", ("FileDesc.zip", "7-Zip, WinRAR") },
            { ".rar", ("FileDesc.rar", "WinRAR, 7-Zip") },
            { ".7z", ("FileDesc.7z", "7-Zip") },
            { ".tar", ("FileDesc.tar", "7-Zip") },
            { ".gz", ("FileDesc.gz", "7-Zip") },
            { ".gzip", ("FileDesc.gzip", "7-Zip") },
            { ".bz2", ("FileDesc.bz2", "7-Zip") },
            { ".xz", ("FileDesc.xz", "7-Zip") },
            { ".lz", ("FileDesc.lz", "7-Zip") },
            { ".lzma", ("FileDesc.lzma", "7-Zip") },
            { ".cab", ("FileDesc.cab", "7-Zip") },
            { ".arj", ("FileDesc.arj", "7-Zip") },
            { ".ace", ("FileDesc.ace", "WinACE") },
            { ".zst", ("FileDesc.zst", "7-Zip") },

            // Disk Images
            { ".iso", ("FileDesc.iso", "Daemon Tools, 7-Zip") },
            { ".img", ("FileDesc.img", "Daemon Tools") },
            { ".bin", ("FileDesc.bin", "Daemon Tools") },
            { ".cue", ("FileDesc.cue", "Daemon Tools") },
            { ".nrg", ("FileDesc.nrg", "Nero, Daemon Tools") },
            { ".mdf", ("FileDesc.mdf", "Alcohol 120%, Daemon Tools") },
            { ".mds", ("FileDesc.mds", "Alcohol 120%") },
            { ".vhd", ("FileDesc.vhd", "Windows, VirtualBox") },
            { ".vhdx", ("FileDesc.vhdx", "Windows, Hyper-V") },
            { ".vmdk", ("FileDesc.vmdk", "VMware, VirtualBox") },
            { ".vdi", ("FileDesc.vdi", "VirtualBox") },
            { ".qcow", ("FileDesc.qcow", "QEMU, KVM") },
            { ".qcow2", ("FileDesc.qcow2", "QEMU, KVM") },

            // Web Development
            { ".html", ("FileDesc.html", "Browser, VS Code") },
            { ".htm", ("FileDesc.htm", "Browser, VS Code") },
            { ".css", ("FileDesc.css", "VS Code") },
            { ".scss", ("FileDesc.scss", "VS Code") },
            { ".sass", ("FileDesc.sass", "VS Code") },
            { ".less", ("FileDesc.less", "VS Code") },
            { ".js", ("FileDesc.js", "VS Code, Node.js") },
            { ".jsx", ("FileDesc.jsx", "VS Code") },
            { ".ts", ("FileDesc.ts", "VS Code") },
            { ".tsx", ("FileDesc.tsx", "VS Code") },
            { ".vue", ("FileDesc.vue", "VS Code") },
            { ".svelte", ("FileDesc.svelte", "VS Code") },
            { ".json", ("FileDesc.json", "VS Code") },
            { ".xml", ("FileDesc.xml", "VS Code") },
            { ".yaml", ("FileDesc.yaml", "VS Code") },
            { ".yml", ("FileDesc.yml", "VS Code") },
            { ".toml", ("FileDesc.toml", "VS Code") },

            // Programming
            { ".py", ("FileDesc.py", "Python, VS Code") },
            { ".pyw", ("FileDesc.pyw", "Python") },
            { ".pyc", ("FileDesc.pyc", "Python") },
            { ".pyd", ("FileDesc.pyd", "Python") },
            { ".java", ("FileDesc.java", "IntelliJ, Eclipse") },
            { ".class", ("FileDesc.class", "JVM") },
            { ".jar", ("FileDesc.jar", "Java") },
            { ".kt", ("FileDesc.kt", "IntelliJ, Android Studio") },
            { ".kts", ("FileDesc.kts", "IntelliJ") },
            { ".cs", ("FileDesc.cs", "Visual Studio, VS Code") },
            { ".vb", ("FileDesc.vb", "Visual Studio") },
            { ".fs", ("FileDesc.fs", "Visual Studio") },
            { ".c", ("FileDesc.c", "VS Code, Visual Studio") },
            { ".h", ("FileDesc.h", "VS Code") },
            { ".cpp", ("FileDesc.cpp", "VS Code, Visual Studio") },
            { ".hpp", ("FileDesc.hpp", "VS Code") },
            { ".cc", ("FileDesc.cc", "VS Code") },
            { ".cxx", ("FileDesc.cxx", "VS Code") },
            { ".m", ("FileDesc.m", "Xcode, MATLAB") },
            { ".mm", ("FileDesc.mm", "Xcode") },
            { ".swift", ("FileDesc.swift", "Xcode") },
            { ".go", ("FileDesc.go", "VS Code, GoLand") },
            { ".rs", ("FileDesc.rs", "VS Code, RustRover") },
            { ".rb", ("FileDesc.rb", "VS Code") },
            { ".php", ("FileDesc.php", "VS Code, PhpStorm") },
            { ".pl", ("FileDesc.pl", "VS Code") },
            { ".pm", ("FileDesc.pm", "VS Code") },
            { ".lua", ("FileDesc.lua", "VS Code") },
            { ".r", ("FileDesc.r", "RStudio") },
            { ".scala", ("FileDesc.scala", "IntelliJ") },
            { ".groovy", ("FileDesc.groovy", "IntelliJ") },
            { ".dart", ("FileDesc.dart", "VS Code, Android Studio") },
            { ".asm", ("FileDesc.asm", "VS Code") },
            { ".s", ("FileDesc.s", "VS Code") },
            { ".sql", ("FileDesc.sql", "VS Code, SSMS") },

            // Scripts
            { ".sh", ("FileDesc.sh", "Terminal") },
            { ".bash", ("FileDesc.bash", "Terminal") },
            { ".zsh", ("FileDesc.zsh", "Terminal") },
            { ".fish", ("FileDesc.fish", "Terminal") },
            { ".ps1", ("FileDesc.ps1", "PowerShell, VS Code") },
            { ".psm1", ("FileDesc.psm1", "PowerShell") },
            { ".bat", ("FileDesc.bat", "Command Prompt") },
            { ".cmd", ("FileDesc.cmd", "Command Prompt") },
            { ".vbs", ("FileDesc.vbs", "Windows Script Host") },

            // Project files
            { ".sln", ("FileDesc.sln", "Visual Studio") },
            { ".csproj", ("FileDesc.csproj", "Visual Studio, VS Code") },
            { ".vbproj", ("FileDesc.vbproj", "Visual Studio") },
            { ".fsproj", ("FileDesc.fsproj", "Visual Studio") },
            { ".vcxproj", ("FileDesc.vcxproj", "Visual Studio") },
            { ".xcodeproj", ("FileDesc.xcodeproj", "Xcode") },
            { ".xcworkspace", ("FileDesc.xcworkspace", "Xcode") },
            { ".gradle", ("FileDesc.gradle", "Android Studio, IntelliJ") },
            { ".pom", ("FileDesc.pom", "IntelliJ, Eclipse") },
            { ".gemspec", ("FileDesc.gemspec", "VS Code") },
            { ".podspec", ("FileDesc.podspec", "Xcode") },
            { ".cmake", ("FileDesc.cmake", "VS Code, CLion") },
            { ".makefile", ("FileDesc.makefile", "Make") },
            { ".dockerfile", ("FileDesc.dockerfile", "Docker") },
            { ".gitignore", ("FileDesc.gitignore", "Git") },
            { ".gitattributes", ("FileDesc.gitattributes", "Git") },
            { ".editorconfig", ("FileDesc.editorconfig", "VS Code") },
            { ".env", ("FileDesc.env", "Application") },
            { ".ini", ("FileDesc.ini", null) },
            { ".cfg", ("FileDesc.cfg", null) },
            { ".conf", ("FileDesc.conf", null) },
            { ".config", ("FileDesc.config", null) },
            { ".properties", ("FileDesc.properties", "Java") },

            // Executables
            { ".exe", ("FileDesc.exe", "Windows") },
            { ".msi", ("FileDesc.msi", "Windows") },
            { ".msix", ("FileDesc.msix", "Windows") },
            { ".appx", ("FileDesc.appx", "Windows") },
            { ".dll", ("FileDesc.dll", "Windows") },
            { ".sys", ("FileDesc.sys", "Windows") },
            { ".drv", ("FileDesc.drv", "Windows") },
            { ".ocx", ("FileDesc.ocx", "Windows") },
            { ".com", ("FileDesc.com", "Windows") },
            { ".scr", ("FileDesc.scr", "Windows") },
            { ".cpl", ("FileDesc.cpl", "Windows") },
            { ".app", ("FileDesc.app", "macOS") },
            { ".dmg", ("FileDesc.dmg", "macOS") },
            { ".pkg", ("FileDesc.pkg", "macOS") },
            { ".deb", ("FileDesc.deb", "Linux") },
            { ".rpm", ("FileDesc.rpm", "Linux") },
            { ".appimage", ("FileDesc.appimage", "Linux") },
            { ".flatpak", ("FileDesc.flatpak", "Linux") },
            { ".snap", ("FileDesc.snap", "Linux") },
            { ".so", ("FileDesc.so", "Linux") },
            { ".a", ("FileDesc.a", "Linux/Unix") },
            { ".dylib", ("FileDesc.dylib", "macOS") },
            { ".framework", ("FileDesc.framework", "macOS") },
            { ".bundle", ("FileDesc.bundle", "macOS") },
            { ".apk", ("FileDesc.apk", "Android") },
            { ".aab", ("FileDesc.aab", "Google Play") },
            { ".ipa", ("FileDesc.ipa", "iOS") },
            { ".xap", ("FileDesc.xap", "Windows Phone") },

            // Databases
            { ".db", ("FileDesc.db", null) },
            { ".sqlite", ("FileDesc.sqlite", "DB Browser") },
            { ".sqlite3", ("FileDesc.sqlite3", "DB Browser") },
            { ".ldf", ("FileDesc.ldf", "SQL Server") },
            { ".ndf", ("FileDesc.ndf", "SQL Server") },
            { ".frm", ("FileDesc.frm", "MySQL") },
            { ".ibd", ("FileDesc.ibd", "MySQL") },
            { ".dbf", ("FileDesc.dbf", "dBASE") },

            // Fonts
            { ".ttf", ("FileDesc.ttf", "System") },
            { ".otf", ("FileDesc.otf", "System") },
            { ".woff", ("FileDesc.woff", "Browser") },
            { ".woff2", ("FileDesc.woff2", "Browser") },
            { ".eot", ("FileDesc.eot", "Internet Explorer") },
            { ".fon", ("FileDesc.fon", "System") },
            { ".fnt", ("FileDesc.fnt", "System") },

            // Game Development
            { ".unity", ("FileDesc.unity", "Unity") },
            { ".unitypackage", ("FileDesc.unitypackage", "Unity") },
            { ".prefab", ("FileDesc.prefab", "Unity") },
            { ".asset", ("FileDesc.asset", "Unity") },
            { ".uasset", ("FileDesc.uasset", "Unreal Engine") },
            { ".umap", ("FileDesc.umap", "Unreal Engine") },
            { ".uproject", ("FileDesc.uproject", "Unreal Engine") },

            // 3D Models
            { ".fbx", ("FileDesc.fbx", "Maya, Blender, Unity") },
            { ".obj", ("FileDesc.obj", "Blender, 3ds Max") },
            { ".stl", ("FileDesc.stl", "Cura, PrusaSlicer") },
            { ".gltf", ("FileDesc.gltf", "Blender, Three.js") },
            { ".glb", ("FileDesc.glb", "Blender, Three.js") },
            { ".dae", ("FileDesc.dae", "Blender") },
            { ".3ds", ("FileDesc.3ds", "3ds Max") },
            { ".max", ("FileDesc.max", "3ds Max") },
            { ".ma", ("FileDesc.ma", "Maya") },
            { ".mb", ("FileDesc.mb", "Maya") },
            { ".c4d", ("FileDesc.c4d", "Cinema 4D") },
            { ".lwo", ("FileDesc.lwo", "LightWave 3D") },
            { ".ply", ("FileDesc.ply", "MeshLab") },
            { ".mtl", ("FileDesc.mtl", "Blender") },
            { ".dds", ("FileDesc.dds", "DirectX") },
            { ".tga", ("FileDesc.tga", "Photoshop") },
            { ".exr", ("FileDesc.exr", "Nuke, Photoshop") },
            { ".hdr", ("FileDesc.hdr", "Blender") },

            // Torrents
            { ".torrent", ("FileDesc.torrent", "qBittorrent, uTorrent") },
            { ".magnet", ("FileDesc.magnet", "BitTorrent client") },

            // Shortcuts
            { ".lnk", ("FileDesc.lnk", "Windows") },
            { ".url", ("FileDesc.url", "Browser") },
            { ".webloc", ("FileDesc.webloc", "Safari") },
            { ".desktop", ("FileDesc.desktop", "Linux") },

            // Certificates
            { ".cer", ("FileDesc.cer", null) },
            { ".crt", ("FileDesc.crt", null) },
            { ".pem", ("FileDesc.pem", null) },
            { ".key", ("FileDesc.key", null) },
            { ".p12", ("FileDesc.p12", null) },
            { ".pfx", ("FileDesc.pfx", null) },

            // Encryption
            { ".gpg", ("FileDesc.gpg", "GPG") },
            { ".asc", ("FileDesc.asc", "GPG") },

            // Virtual machines
            { ".ova", ("FileDesc.ova", "VirtualBox, VMware") },
            { ".ovf", ("FileDesc.ovf", "VirtualBox, VMware") },

            // Backup
            { ".bak", ("FileDesc.bak", "SQL Server") },
            { ".backup", ("FileDesc.backup", null) },
            { ".old", ("FileDesc.old", null) },
            { ".orig", ("FileDesc.orig", null) },

            // Temporary
            { ".tmp", ("FileDesc.tmp", null) },
            { ".temp", ("FileDesc.temp", null) },
            { ".swp", ("FileDesc.swp", "Vim") },
            { ".swo", ("FileDesc.swo", "Vim") },

            // Adobe specific
            { ".pkf", ("FileDesc.pkf", "Adobe Audition, Premiere") },
            { ".prm", ("FileDesc.prm", "Adobe Premiere") },
            { ".mogrt", ("FileDesc.mogrt", "Premiere Pro, After Effects") },
            { ".lrcat", ("FileDesc.lrcat", "Adobe Lightroom") },
            { ".lrdata", ("FileDesc.lrdata", "Adobe Lightroom") },
            { ".xmp", ("FileDesc.xmp", "Lightroom, Bridge") },

            // Configuration
            { ".plist", ("FileDesc.plist", "macOS") },
            { ".reg", ("FileDesc.reg", "Registry Editor") },
            { ".inf", ("FileDesc.inf", "Windows") },
            { ".manifest", ("FileDesc.manifest", "Windows") },
        };

    /// <summary>
    /// Gets the localization service. Must be set at app startup.
    /// </summary>
    public static LocalizationService? Localization { get; set; }

    /// <summary>
    /// Gets information about a file type based on its extension.
    /// </summary>
    /// <param name="extension">File extension (with or without leading dot)</param>
    /// <returns>FileTypeInfo with localized description and application suggestion</returns>
    public static FileTypeInfo GetFileTypeInfo(string extension)
    {
        // Reads the shared static property once into a local, so every lookup in this call uses
        // the same service instance. If startup code replaces Localization while this method runs,
        // the change is not picked up halfway through. When the property was never set, loc is
        // null, and each ?. call below yields null, so the ?? fallbacks take over. That makes the
        // method usable before localization is configured, for example in early startup code or in
        // tests.
        var loc = Localization;

        // Null and empty input are handled before normalisation. Without this check, an empty
        // string would become "." and go to the generic branch, giving the description " File"
        // with an empty name. A null extension would throw on StartsWith. Whitespace-only input is
        // not caught here: "  " becomes ".  ", misses the table, and is treated as an unknown
        // extension. That path produces a description made of the blanks in upper case followed by
        // " File".
        if (string.IsNullOrEmpty(extension))
        {
            // This is the only branch with plain English fallbacks for both values, so a missing
            // extension reads "Unknown" even when no localization service is set. This differs
            // from the known-extension branch, which falls back to the raw resource key. The
            // fallback also applies when the service exists but its Get returns null for this key.
            var unknownCategory = loc?.Get("FileCategory.Unknown") ?? "Unknown";
            // The description uses its own resource key, separate from the category key above.
            // Translators can therefore word the category label and the longer description
            // differently. With no service set, the description text is "Unknown file type".
            var unknownDesc = loc?.Get("FileDesc.Unknown") ?? "Unknown file type";
            // Only category and description are passed, so no application suggestion is supplied
            // for a missing extension. Whatever the FileTypeInfo constructor does with the omitted
            // value decides what callers see in the Application field for this case.
            return new FileTypeInfo(unknownCategory, unknownDesc);
        }

        // Adds a leading dot only when one is missing, because every table key starts with a dot.
        // For example, "mp4" becomes ".mp4" and ".mp4" stays unchanged. Case is not changed here,
        // because the dictionary's OrdinalIgnoreCase comparer already makes ".MP4" match ".mp4".
        // Only a single leading dot is checked, so "..mp4" stays as it is and misses the table.
        var ext = extension.StartsWith('.') ? extension : "." + extension;

        // A single hash lookup decides between the known and unknown paths. Because the comparer
        // is OrdinalIgnoreCase, "Photo.JPG"-style upper-case extensions hit the same entry as
        // lower case. The comparison is ordinal, so no culture-specific casing rules affect the
        // match. The out variable is the (DescKey, OpensWith) tuple stored for that extension.
        if (ExtensionData.TryGetValue(ext, out var data))
        {
            // When a service is set, the stored key, for example "FileDesc.psd", is resolved to
            // display text. If the service is null, or Get returns null, the raw key itself
            // becomes the description. So without localization a caller would see "FileDesc.psd"
            // rather than readable text. This is unlike the empty-extension branch, which has
            // English fallbacks.
            var localizedDesc = loc?.Get(data.DescKey) ?? data.DescKey;
            // Extract category from description key prefix
            var categoryKey = GetCategoryKeyFromDescKey(data.DescKey);
            // The category key comes from GetCategoryKeyFromDescKey, for example "FileDesc.psd"
            // giving "FileCategory.Graphics". It is localised with the same fallback rule, so
            // without a service the raw "FileCategory.Graphics" string is returned. A table entry
            // that the switch does not list still gets a category, the default
            // "FileCategory.File", rather than failing.
            var localizedCategory = loc?.Get(categoryKey) ?? categoryKey;
            // The application string goes through unchanged and is never localised. It can be
            // null: image entries such as ".png", and several audio and video entries, store null
            // to mean no particular program is suggested. Entries that list several programs keep
            // them in one comma-separated string, such as "Lightroom, Canon DPP", rather than as a
            // list.
            return new FileTypeInfo(localizedCategory, localizedDesc, data.OpensWith);
        }

        // Unknown extension
        var genericCategory = loc?.Get("FileCategory.File") ?? "File";
        // For an unknown extension, the name shown is the extension without its leading dots, in
        // invariant upper case, passed as an extra argument to Get. For example, ".foo" gives
        // "FOO" and, with no service, "FOO File". TrimStart strips every leading dot, so "..foo"
        // also gives "FOO". An input of "." gives an empty name and the text " File". The category
        // key "FileCategory.File" here is the same key as the switch default, so an unmapped known
        // extension shares this category.
        var genericDesc = loc?.Get("FileDesc.GenericFile", ext.TrimStart('.').ToUpperInvariant())
                          ?? ext.TrimStart('.').ToUpperInvariant() + " File";
        // Like the empty-input branch, this passes no application, so unknown extensions carry no
        // suggestion. The category and description come from the generic keys above rather than
        // from the table.
        return new FileTypeInfo(genericCategory, genericDesc);
    }

    /// <summary>
    /// Maps a description key to its corresponding category key.
    /// </summary>
    private static string GetCategoryKeyFromDescKey(string descKey)
    {
        // Map description keys to category keys
        var ext = descKey.Replace("FileDesc.", "").ToLowerInvariant();

        // The key is derived by removing "FileDesc." and lower-casing. For example, "FileDesc.ODG"
        // would give "odg" and then "FileCategory.Graphics". Replace removes every occurrence of
        // the prefix, not only a leading one, which makes no difference for the keys in the table.
        // The switch arms are grouped by category rather than by the table's comment headings. As
        // a result, ".odg" counts as Graphics, ".uproject" as Project, ".mogrt" as Template and
        // ".odf" as Formula. Any string not listed, including a table key added later without a
        // matching arm, falls to "FileCategory.File".
        return ext switch
        {
            // Graphics/Design
            "psd" or "psb" or "ai" or "eps" or "indd" or "xd" or "cdr" or "svg" or "svgz" or
            "sketch" or "fig" or "xcf" or "kra" or "afdesign" or "afphoto" or "odg"
                => "FileCategory.Graphics",
            "blend" => "FileCategory.Graphics3D",

            // Images
            "jpg" or "jpeg" or "png" or "gif" or "bmp" or "webp" or "avif" or "heic" or "heif" or
            "tiff" or "tif" or "ico" or "icns"
                => "FileCategory.Image",

            // Raw Photos
            "raw" or "cr2" or "cr3" or "nef" or "nrw" or "arw" or "orf" or "rw2" or "pef" or
            "dng" or "raf" or "srw" or "x3f"
                => "FileCategory.RawPhoto",

            // Video
            "mp4" or "m4v" or "avi" or "mkv" or "mov" or "wmv" or "flv" or "webm" or "mpeg" or
            "mpg" or "3gp" or "m2ts" or "mts" or "vob" or "ogv"
                => "FileCategory.Video",

            // Video Editing
            "prproj" or "aep" or "aepx" or "drp" or "veg" or "kdenlive" or "fcpx" or "imovieproject"
                => "FileCategory.VideoProject",

            // Audio
            "mp3" or "wav" or "flac" or "aac" or "m4a" or "ogg" or "opus" or "wma" or
            "aiff" or "aif" or "mid" or "midi" or "ape" or "alac" or "wv" or "ac3" or "dts"
                => "FileCategory.Audio",

            // Audio Editing
            "sesx" or "als" or "flp" or "ptx" or "logic" or "cpr" or "rpp" or "band" or "aup" or "aup3"
                => "FileCategory.AudioProject",

            // Documents
            "doc" or "docx" or "docm" or "odt" or "pdf" or "rtf" or "djvu" or "xps"
                => "FileCategory.Document",

            // Word Templates
            "dot" or "dotx" or "xlt" or "xltx" or "pot" or "potx" or "mogrt"
                => "FileCategory.Template",

            // Spreadsheets
            "xls" or "xlsx" or "xlsm" or "xlsb" or "ods" or "csv"
                => "FileCategory.Spreadsheet",

            // Presentations
            "ppt" or "pptx" or "pptm" or "odp"
                => "FileCategory.Presentation",

            // Database
            "mdb" or "accdb" or "db" or "sqlite" or "sqlite3" or "ldf" or "ndf" or "frm" or "ibd" or "dbf"
                => "FileCategory.Database",

            // eBooks
            "epub" or "mobi" or "azw" or "azw3" or "fb2"
                => "FileCategory.Ebook",

            // Plain Text
            "txt" or "md" or "markdown" or "tex" or "log" or "nfo"
                => "FileCategory.Text",

            // Archives
            "zip" or "rar" or "7z" or "tar" or "gz" or "gzip" or "bz2" or "xz" or "lz" or "lzma" or
            "cab" or "arj" or "ace" or "zst"
                => "FileCategory.Archive",

            // Disk Images / Virtual
            "iso" or "img" or "bin" or "cue" or "nrg" or "mdf" or "mds" or
            "vhd" or "vhdx" or "vmdk" or "vdi" or "qcow" or "qcow2"
                => "FileCategory.DiskImage",

            // Code/Development
            "html" or "htm" or "css" or "scss" or "sass" or "less" or "js" or "jsx" or "ts" or "tsx" or
            "vue" or "svelte" or "py" or "pyw" or "pyc" or "pyd" or "java" or "class" or "jar" or
            "kt" or "kts" or "cs" or "vb" or "fs" or "c" or "h" or "cpp" or "hpp" or "cc" or "cxx" or
            "m" or "mm" or "swift" or "go" or "rs" or "rb" or "php" or "pl" or "pm" or "lua" or "r" or
            "scala" or "groovy" or "dart" or "asm" or "s" or "sql"
                => "FileCategory.Code",

            // Data Formats
            "json" or "xml" or "yaml" or "yml" or "toml"
                => "FileCategory.Data",

            // Scripts
            "sh" or "bash" or "zsh" or "fish" or "ps1" or "psm1" or "bat" or "cmd" or "vbs"
                => "FileCategory.Script",

            // Project/Solution
            "sln" or "csproj" or "vbproj" or "fsproj" or "vcxproj" or "xcodeproj" or "xcworkspace" or
            "gradle" or "pom" or "gemspec" or "podspec" or "cmake" or "makefile" or "dockerfile" or
            "uproject"
                => "FileCategory.Project",

            // Configuration Files
            "gitignore" or "gitattributes" or "editorconfig" or "env" or "ini" or "cfg" or "conf" or
            "config" or "properties" or "plist"
                => "FileCategory.Configuration",

            // Executables
            "exe" or "msi" or "msix" or "appx" or "com" or "scr" or "app" or "dmg" or "pkg" or
            "deb" or "rpm" or "appimage" or "flatpak" or "snap" or "apk" or "aab" or "ipa" or "xap"
                => "FileCategory.Program",

            // Libraries
            "dll" or "ocx" or "so" or "a" or "dylib" or "framework" or "bundle"
                => "FileCategory.Library",

            // System Files
            "sys" or "drv" or "cpl" or "reg" or "inf" or "manifest"
                => "FileCategory.System",

            // Fonts
            "ttf" or "otf" or "woff" or "woff2" or "eot" or "fon" or "fnt"
                => "FileCategory.Font",

            // 3D Models
            "fbx" or "obj" or "stl" or "gltf" or "glb" or "dae" or "3ds" or "max" or "ma" or "mb" or
            "c4d" or "lwo" or "ply"
                => "FileCategory.Model3D",

            // Game/3D Engine Assets
            "unity" or "unitypackage" or "prefab" or "asset" or "uasset" or "umap"
                => "FileCategory.Scene3D",

            // Material/Texture
            "mtl" or "dds" or "tga" or "exr" or "hdr"
                => "FileCategory.Texture",

            // Email
            "msg" or "pst" or "ost"
                => "FileCategory.Email",

            // Notes
            "one"
                => "FileCategory.Notes",

            // Publication
            "pub"
                => "FileCategory.Publication",

            // Diagram
            "vsd" or "vsdx"
                => "FileCategory.Diagram",

            // Formula
            "odf"
                => "FileCategory.Formula",

            // Torrent
            "torrent" or "magnet"
                => "FileCategory.Torrent",

            // Shortcut
            "lnk" or "url" or "webloc" or "desktop"
                => "FileCategory.Shortcut",

            // Certificate
            "cer" or "crt" or "pem" or "key" or "p12" or "pfx"
                => "FileCategory.Certificate",

            // Encryption
            "gpg" or "asc"
                => "FileCategory.Encryption",

            // Virtual Machine
            "ova" or "ovf"
                => "FileCategory.Virtualization",

            // Backup
            "bak" or "backup" or "old" or "orig"
                => "FileCategory.Backup",

            // Temporary
            "tmp" or "temp" or "swp" or "swo"
                => "FileCategory.Temporary",

            // Catalog
            "lrcat"
                => "FileCategory.Catalog",

            // Metadata
            "xmp" or "pkf" or "prm" or "lrdata"
                => "FileCategory.Metadata",

            _ => "FileCategory.File" // Default fallback
        };
    }

    /// <summary>
    /// Gets just the description for an extension.
    /// </summary>
    public static string GetDescription(string extension)
    {
        // Runs the full lookup, including both localization calls, and keeps only the description.
        // The normalisation and fallback rules are identical to GetFileTypeInfo. An empty
        // extension gives the unknown-type text, and an unknown one gives the upper-case "X File"
        // form.
        return GetFileTypeInfo(extension).Description;
    }

    /// <summary>
    /// Gets just the category for an extension.
    /// </summary>
    public static string GetCategory(string extension)
    {
        // Also runs the complete GetFileTypeInfo path, so a caller that needs both category and
        // description does the table lookup and localization twice. Calling GetFileTypeInfo once
        // and reading both fields avoids that. The result is always localised text or a raw
        // "FileCategory." key, never null when the fallbacks apply.
        return GetFileTypeInfo(extension).Category;
    }

    /// <summary>
    /// Gets just the application suggestion for an extension.
    /// </summary>
    public static string? GetApplication(string extension)
    {
        // Returns the stored application suggestion unchanged, or whatever FileTypeInfo holds for
        // it when the entry has none. Table entries store null for types with no particular
        // program. The empty-input and unknown-extension paths do not supply a value at all. The
        // full lookup, including both localization calls, runs here even though only this field is
        // read.
        return GetFileTypeInfo(extension).Application;
    }
}
