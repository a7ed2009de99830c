/*
 * Declares async sharing of a URI, or of a file given by a path or by a VideoDownloadMessage.
 */
using System.Threading.Tasks;
using Selsavia.Core.Messages;

namespace Selsavia.Core.Interfaces
{
    public interface IShareService
    {
        Task ShareUri(string uri);

        Task ShareFile(string videoPath);

        Task ShareFile(VideoDownloadMessage message);
    }
}
