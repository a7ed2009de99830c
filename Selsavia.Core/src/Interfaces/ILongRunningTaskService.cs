/*
 * Declares one awaitable call that starts a video upload and takes no arguments.
 */
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface ILongRunningTaskService
    {
        Task StartVideoUpload();
    }
}
