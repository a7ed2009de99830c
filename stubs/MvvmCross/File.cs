// Stand-in for MvvmCross (not the real library): the file plugin over a real folder (relative paths under the app data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MvvmCross.Plugin.File
{
    public class TryResult<T>
    {
        public static TryResult<T> Succeed(T result) => new TryResult<T> { OperationSucceeded = true, Result = result };

        public static TryResult<T> Failed() => new TryResult<T>();

        public bool OperationSucceeded { get; private set; }

        public T Result { get; private set; }
    }

    /// <summary>
    /// Declares only part of the MvvmCross file store: checking or deleting folders, moving files
    /// and opening streams for writing are absent here.
    /// </summary>
    public interface IMvxFileStore
    {
        bool Exists(string path);
        void EnsureFolderExists(string folderPath);
        IEnumerable<string> GetFilesIn(string folderPath);
        DateTime GetLastWriteTimeUtc(string path);
        void DeleteFile(string path);
        void WriteFile(string path, string contents);
        bool TryReadTextFile(string path, out string contents);
        bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod);
        string NativePath(string path);
    }

    public interface IMvxFileStoreAsync
    {
        Task<TryResult<string>> TryReadTextFileAsync(string path);
        Task WriteFileAsync(string path, string contents);
        Task WriteFileAsync(string path, IEnumerable<byte> contents);
    }

    public class MvxFileStore : IMvxFileStore, IMvxFileStoreAsync
    {
        public MvxFileStore(string rootFolder)
        {
            RootFolder = rootFolder;
            Directory.CreateDirectory(rootFolder);
        }

        /// <summary>SELSAVIA_DATA_DIR, or a Selsavia folder under the temp folder.</summary>
        public static string DefaultRootFolder =>
            Environment.GetEnvironmentVariable("SELSAVIA_DATA_DIR") is { Length: > 0 } dir ? dir : Path.Combine(Path.GetTempPath(), "Selsavia");

        public string RootFolder { get; }

        public string NativePath(string path) => Path.Combine(RootFolder, path);

        public bool Exists(string path) => System.IO.File.Exists(NativePath(path));

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(NativePath(folderPath));

        public IEnumerable<string> GetFilesIn(string folderPath) => Directory.GetFiles(NativePath(folderPath));

        public DateTime GetLastWriteTimeUtc(string path) => System.IO.File.GetLastWriteTimeUtc(NativePath(path));

        public void DeleteFile(string path) => System.IO.File.Delete(NativePath(path));

        public void WriteFile(string path, string contents) => System.IO.File.WriteAllText(NativePath(path), contents);

        public bool TryReadTextFile(string path, out string contents)
        {
            contents = Exists(path) ? System.IO.File.ReadAllText(NativePath(path)) : null;
            return contents != null;
        }

        public bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod)
        {
            if (!Exists(path))
            {
                return false;
            }
            using (var stream = System.IO.File.OpenRead(NativePath(path)))
            {
                return readMethod(stream);
            }
        }

        public async Task<TryResult<string>> TryReadTextFileAsync(string path)
        {
            if (!Exists(path))
            {
                return TryResult<string>.Failed();
            }
            using (var reader = new StreamReader(NativePath(path)))
            {
                return TryResult<string>.Succeed(await reader.ReadToEndAsync());
            }
        }

        public Task WriteFileAsync(string path, string contents) => WriteFileAsync(path, Encoding.UTF8.GetBytes(contents));

        public async Task WriteFileAsync(string path, IEnumerable<byte> contents)
        {
            var bytes = contents as byte[] ?? contents.ToArray();
            using (var stream = new FileStream(NativePath(path), FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await stream.WriteAsync(bytes, 0, bytes.Length);
            }
        }
    }
}
