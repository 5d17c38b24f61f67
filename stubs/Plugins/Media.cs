// Stand-in for Plugin.Media: the photo comes from the device's camera or gallery, which the
// device host supplies as a file.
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
        private static async Task<MediaFile> Get(string source)
        {
            var path = DeviceHook.GetPhoto == null ? null : await DeviceHook.GetPhoto(source);
            return path == null ? null : new MediaFile(path);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Get("camera");

        public Task<MediaFile> PickPhotoAsync() => Get("gallery");
    }
}
