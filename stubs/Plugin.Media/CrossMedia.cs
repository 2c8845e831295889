// Stand-in for the Xam.Plugin.Media package (not served by any registry here): the members the app calls.
// There is no camera or album here: taking or picking a photo asks for a file's path through
// Page.DisplayPromptAsync on the current main page, and returns that file; an empty answer is a cancel.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        readonly byte[] bytes;

        public MediaFile(string path, byte[] bytes)
        {
            Path = path;
            this.bytes = bytes;
        }

        public string Path { get; }

        public Stream GetStream() => new MemoryStream(bytes, false);
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Ask("拍照");

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Ask("从相册选择");

        static async Task<MediaFile> Ask(string title)
        {
            var path = await Application.Current.MainPage.DisplayPromptAsync(title, "图片文件路径");
            return string.IsNullOrWhiteSpace(path) ? null : new MediaFile(path, File.ReadAllBytes(path));
        }
    }
}
