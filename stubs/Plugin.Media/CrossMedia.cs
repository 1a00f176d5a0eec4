// Stand-in for Xam.Plugin.Media (not served here). There is no camera or gallery: taking or
// picking a photo hands over a copy of the image file at CrossMedia.ImagePath ($PLUGIN_MEDIA_IMAGE
// by default), as the real plugin hands over a copy in the app's storage; with no such file the
// user is taken to have cancelled and null comes back. Sizes and compression are not applied.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public bool RotateImage { get; set; } = true;
        public bool SaveMetaData { get; set; } = true;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public string Path { get; }
        public string AlbumPath { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly Lazy<IMedia> Implementation = new Lazy<IMedia>(() => new FileMedia(), true);

        /// <summary>Test hook: the image file the camera "takes" and the gallery "picks".</summary>
        public static string ImagePath { get; set; } = Environment.GetEnvironmentVariable("PLUGIN_MEDIA_IMAGE");

        public static bool IsSupported => true;

        public static IMedia Current => Implementation.Value;
    }

    internal sealed class FileMedia : IMedia
    {
        private static readonly string Storage = Path.Combine(Path.GetTempPath(), "Plugin.Media", Environment.ProcessId.ToString());

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) =>
            Task.Run(() => Copy("Pictures", null), token);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            return Task.Run(() => Copy(Path.Combine("Camera", options.Directory ?? ""), options.Name), token);
        }

        private static MediaFile Copy(string folder, string name)
        {
            var source = CrossMedia.ImagePath;
            if (string.IsNullOrEmpty(source) || !File.Exists(source)) return null;
            var directory = Path.Combine(Storage, folder);
            Directory.CreateDirectory(directory);
            var fileName = string.IsNullOrEmpty(name)
                ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}{Path.GetExtension(source)}"
                : Path.GetFileName(name);
            var target = Path.Combine(directory, fileName);
            File.Copy(source, target, true);
            return new MediaFile(target);
        }
    }
}
