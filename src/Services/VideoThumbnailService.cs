using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace DiskCatalog.Services;

/// <summary>
/// Service for generating video thumbnails using Windows Shell API.
/// </summary>
public class VideoThumbnailService
{
    /// <summary>
    /// Root of the per-disk folders. FileEntry.GetVideoThumbnailPath builds the same path on its
    /// own, so both must change together.
    /// </summary>
    private readonly string _thumbnailFolder;
    /// <summary>
    /// The requested size is a 320×180 (16:9) box.
    /// </summary>
    private const int ThumbnailWidth = 320;
    private const int ThumbnailHeight = 180;

    // Windows Shell API
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void SHCreateItemFromParsingName(
        [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
        IntPtr pbc,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        out IShellItemImageFactory ppv);

    /// <summary>
    /// This GUID must equal the iid passed in GetShellThumbnail, or item creation fails and no
    /// thumbnail is made.
    /// </summary>
    [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItemImageFactory
    {
        /// <summary>
        /// PreserveSig keeps the HRESULT as the return value, so failures are checked rather than
        /// thrown; 0 is S_OK.
        /// </summary>
        [PreserveSig]
        int GetImage(SIZE size, SIIGBF flags, out IntPtr phbm);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SIZE
    {
        public int cx;
        public int cy;
    }

    [Flags]
    private enum SIIGBF : uint
    {
        /// <summary>
        /// RESIZETOFIT is zero, meaning no flags, so the Shell may return an icon when no thumbnail
        /// exists.
        /// </summary>
        SIIGBF_RESIZETOFIT = 0x00000000,
        SIIGBF_BIGGERSIZEOK = 0x00000001,
        SIIGBF_MEMORYONLY = 0x00000002,
        SIIGBF_ICONONLY = 0x00000004,
        SIIGBF_THUMBNAILONLY = 0x00000008,
        SIIGBF_INCACHEONLY = 0x00000010,
    }

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Supported video extensions.
    /// </summary>
    private static readonly HashSet<string> SupportedExtensions = new()
    {
        ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".mpeg", ".mpg", ".3gp"
    };

    public VideoThumbnailService()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _thumbnailFolder = Path.Combine(appData, "DiskCatalog", "VideoThumbnails");

        if (!Directory.Exists(_thumbnailFolder))
            Directory.CreateDirectory(_thumbnailFolder);
    }

    public bool IsVideoThumbnailAvailable => true; // Using Windows Shell API, always available on Windows

    /// <summary>
    /// Checks if a file extension is a supported video format.
    /// </summary>
    public static bool IsSupportedVideo(string extension)
    {
        if (string.IsNullOrEmpty(extension)) return false;
        return SupportedExtensions.Contains(extension.ToLowerInvariant());
    }

    /// <summary>
    /// Generates a thumbnail for a video file.
    /// </summary>
    /// <param name="videoPath">Full path to the video file.</param>
    /// <param name="diskId">Disk ID.</param>
    /// <param name="fileId">File entry ID.</param>
    /// <returns>Path to the generated thumbnail, or null if failed.</returns>
    public async Task<string?> GenerateThumbnailAsync(string videoPath, long diskId, long fileId)
    {
        // Shell and file work run on a thread-pool thread. The task never faults, because every
        // failure comes back as null.
        return await Task.Run(() => GenerateThumbnail(videoPath, diskId, fileId));
    }

    /// <summary>
    /// Generates a thumbnail for a video file using Windows Shell API.
    /// </summary>
    private string? GenerateThumbnail(string videoPath, long diskId, long fileId)
    {
        try
        {
            if (!File.Exists(videoPath)) return null;

            var extension = Path.GetExtension(videoPath).ToLowerInvariant();
            if (!IsSupportedVideo(extension)) return null;

            // Create output directory
            var diskFolder = Path.Combine(_thumbnailFolder, diskId.ToString());
            if (!Directory.Exists(diskFolder))
                Directory.CreateDirectory(diskFolder);

            // Must match FileEntry.GetVideoThumbnailPath: {root}\{diskId}\{fileId}.jpg. An
            // existing file is returned as is and is never regenerated until deleted.
            var thumbnailPath = Path.Combine(diskFolder, $"{fileId}.jpg");

            // Skip if already exists
            if (File.Exists(thumbnailPath)) return thumbnailPath;

            // Try to get thumbnail from Windows Shell API
            using var bitmap = GetShellThumbnail(videoPath, ThumbnailWidth, ThumbnailHeight);
            // Null means the Shell returned neither a thumbnail nor an icon.
            if (bitmap == null) return null;

            // Save as JPEG
            bitmap.Save(thumbnailPath, System.Drawing.Imaging.ImageFormat.Jpeg);

            return thumbnailPath;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets thumbnail using Windows Shell API (IShellItemImageFactory).
    /// </summary>
    private static System.Drawing.Bitmap? GetShellThumbnail(string filePath, int width, int height)
    {
        try
        {
            // Must match the Guid attribute on IShellItemImageFactory.
            var iid = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");
            // With PreserveSig=false, a failing HRESULT becomes an exception, which is caught
            // below and gives null.
            SHCreateItemFromParsingName(filePath, IntPtr.Zero, iid, out IShellItemImageFactory factory);

            var size = new SIZE { cx = width, cy = height };
            var flags = SIIGBF.SIIGBF_THUMBNAILONLY;

            // THUMBNAILONLY fails instead of returning an icon. The retry below accepts an icon,
            // which is then saved as the thumbnail.
            int hr = factory.GetImage(size, flags, out IntPtr hBitmap);
            if (hr != 0 || hBitmap == IntPtr.Zero)
            {
                // Fall back to any image (thumbnail or icon) if thumbnail fails
                flags = SIIGBF.SIIGBF_RESIZETOFIT;
                hr = factory.GetImage(size, flags, out hBitmap);
            }

            if (hr != 0 || hBitmap == IntPtr.Zero)
                return null;

            try
            {
                return System.Drawing.Image.FromHbitmap(hBitmap);
            }
            finally
            {
                // The caller owns the HBITMAP from GetImage, and FromHbitmap makes its own copy,
                // so the handle is freed whether or not the copy succeeds.
                DeleteObject(hBitmap);
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the path to a video thumbnail.
    /// </summary>
    public string? GetThumbnailPath(long diskId, long fileId)
    {
        // Only checks for an existing file and creates nothing; returns null when none was
        // generated.
        var thumbnailPath = Path.Combine(_thumbnailFolder, diskId.ToString(), $"{fileId}.jpg");
        return File.Exists(thumbnailPath) ? thumbnailPath : null;
    }

    /// <summary>
    /// Deletes thumbnails for a specific disk.
    /// </summary>
    public void DeleteThumbnailsForDisk(long diskId)
    {
        var diskFolder = Path.Combine(_thumbnailFolder, diskId.ToString());
        if (Directory.Exists(diskFolder))
        {
            try
            {
                // Errors are swallowed, so a partial delete leaves the remaining files in place.
                Directory.Delete(diskFolder, recursive: true);
            }
            catch { }
        }
    }

    /// <summary>
    /// Gets the size of the video thumbnails folder.
    /// </summary>
    public long GetThumbnailsFolderSize()
    {
        if (!Directory.Exists(_thumbnailFolder)) return 0;

        // Sums files in every per-disk subfolder; returns 0 when the root is missing.
        return Directory.GetFiles(_thumbnailFolder, "*.*", SearchOption.AllDirectories)
            .Sum(f => new FileInfo(f).Length);
    }

    /// <summary>
    /// Clears all video thumbnails.
    /// </summary>
    public void ClearAllThumbnails()
    {
        if (Directory.Exists(_thumbnailFolder))
        {
            try
            {
                Directory.Delete(_thumbnailFolder, recursive: true);
                // Recreates the root so it exists as after construction. A failure in either call
                // is ignored.
                Directory.CreateDirectory(_thumbnailFolder);
            }
            catch { }
        }
    }
}
