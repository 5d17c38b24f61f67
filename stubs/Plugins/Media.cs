// Stand-in for Plugin.Media: the photo comes from the device's camera or gallery, which the
// device host supplies as a file; as the plugin does, it is copied into the app's own storage
// (the options' directory and name), and the app gets that copy.
using System.IO;
using System.Threading.Tasks;
using DeviceStandIn;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public int CompressionQuality { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    internal class DeviceMedia : IMedia
    {
        private static async Task<MediaFile> Get(string source, StoreCameraMediaOptions options)
        {
            var path = DeviceHook.GetPhoto == null ? null : await DeviceHook.GetPhoto(source);
            if (path == null)
                return null;
            var folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData,
                System.Environment.SpecialFolderOption.Create), "Pictures", options?.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            var copy = System.IO.Path.Combine(folder, options?.Name ?? System.IO.Path.GetFileName(path));
            // The copy is unchanged: PhotoSize, CompressionQuality, AllowCropping, DefaultCamera
            // and SaveToAlbum have no effect here, while Plugin.Media resizes, compresses and can
            // crop or save to the album as asked.
            File.Copy(path, copy, true);
            return new MediaFile(copy);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Get("camera", options);

        public Task<MediaFile> PickPhotoAsync() => Get("gallery", null);
    }
}
