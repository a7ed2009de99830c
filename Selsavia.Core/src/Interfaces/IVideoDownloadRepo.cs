/*
 * Declares one async video download that takes a retry count and an id and returns a string.
 */
using System.Threading.Tasks;
using Selsavia.Core.Models;

namespace Selsavia.Core.Interfaces
{
    public interface IVideoDownloadRepo
    {
        Task<string> DownloadVideo(VideoDetail video, int numberOfRetries, string downloadId);
    }
}
