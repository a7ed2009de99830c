/*
 * Declares video uploads and group-icon uploads. A video can be passed as a stream with its
 * RecordedVideo details, or the upload can be called with no arguments. The icon upload returns a
 * string.
 */
using Selsavia.Core.Models;
using System.IO;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface IBlobStorageRepo
    {
        Task UploadVideoAsync(Stream video, RecordedVideo videoDetails);
        Task UploadVideoAsync();
        Task BackgroundSafeUploadVideoAsync(Stream videoStream, RecordedVideo videoDetails);
        Task<string> UploadGroupIconAsync(Stream stream, string fileExtension);
    }
}
