// Stand-in for Xam.Plugin.Media (not the real library): the device's camera and camera roll. The camera writes
// a placeholder PNG photo (sized by the options) into the app data folder; picking yields the newest picture
// of the roll (the "Pictures" folder there), writing a placeholder into it when the roll is empty.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();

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

    internal class MediaImplementation : IMedia
    {
        private const int FullSize = 1024;
        private static readonly string[] PictureExtensions = { ".png", ".jpg", ".jpeg" };

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Unlike the library, this never shows a camera and never returns null for a cancelled
        /// shot. It writes a grey PNG whatever the camera, and ignores CompressionQuality.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, options.SaveToAlbum ? "Pictures" : "Camera", options.Directory ?? string.Empty);
            var name = options.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png";
            var path = WritePlaceholder(dir, name, EdgeFor(options));
            Console.WriteLine($"Camera ({options.DefaultCamera}): photo {path}");
            return Task.FromResult(new MediaFile(path));
        }

        /// <summary>
        /// No user picks anything: this returns the newest picture under the roll folder by write
        /// time, or a new placeholder when there is none. So unlike the library, it never returns
        /// null for a cancelled pick.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var roll = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Pictures");
            Directory.CreateDirectory(roll);
            var newest = new DirectoryInfo(roll).EnumerateFiles("*", SearchOption.AllDirectories)
                .Where(f => PictureExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            var path = newest?.FullName ?? WritePlaceholder(roll, "placeholder.png", EdgeFor(options ?? new PickMediaOptions()));
            Console.WriteLine($"Camera roll: picked {path}");
            return Task.FromResult(new MediaFile(path));
        }

        /// <summary>
        /// Only MaxWidthHeight narrows the edge, capped at 1024. Small, Medium and Large all give
        /// the full edge here, while the library scales those down.
        /// </summary>
        private static int EdgeFor(PickMediaOptions options)
        {
            return options.PhotoSize == PhotoSize.MaxWidthHeight && options.MaxWidthHeight > 0
                ? Math.Min(options.MaxWidthHeight.Value, FullSize)
                : FullSize;
        }

        // A square grey RGB PNG of the given edge.
        private static string WritePlaceholder(string dir, string name, int edge)
        {
            Directory.CreateDirectory(dir);
            var raw = new byte[edge * (edge * 3 + 1)];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = i % (edge * 3 + 1) == 0 ? (byte)0 : (byte)0xC0;
            }
            var idat = new MemoryStream();
            idat.WriteByte(0x78);
            idat.WriteByte(0x9C);
            using (var deflate = new DeflateStream(idat, CompressionLevel.Optimal, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            WriteBigEndian(idat, Adler32(raw));
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)edge);
            WriteBigEndian(header, (uint)edge);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);

            var path = Path.Combine(dir, name);
            using (var file = File.Create(path))
            {
                file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                WriteChunk(file, "IHDR", header.ToArray());
                WriteChunk(file, "IDAT", idat.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
            return path;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            WriteBigEndian(stream, (uint)data.Length);
            stream.Write(typed, 0, typed.Length);
            WriteBigEndian(stream, Crc32(typed));
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }
}
