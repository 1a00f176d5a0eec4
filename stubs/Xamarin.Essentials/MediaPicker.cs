// Stand-in for Xamarin.Essentials' FileResult and MediaPicker (the served 1.8.1 throws off a phone):
// "taking" or "picking" a photo returns the image file named by the PLUGIN_MEDIA_IMAGE variable (the
// phone's one picked photo, as Plugin.Media's stand-in gives it)
// (or MediaPicker.NextFile, which a test may set); with neither, the user is taken to have cancelled.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>A file the user chose: its path and name, opened for reading on request.</summary>
    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = GuessContentType(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; set; }

        public string ContentType { get; set; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }

        private static string GuessContentType(string path)
        {
            switch (Path.GetExtension(path)?.ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        /// <summary>The file the next pick or capture returns; cleared once used.</summary>
        public static string NextFile { get; set; }

        public static bool IsCaptureSupported => true;

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

        private static FileResult Take()
        {
            var path = NextFile ?? Environment.GetEnvironmentVariable("PLUGIN_MEDIA_IMAGE");
            NextFile = null;
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new FileResult(path);
        }
    }
}
