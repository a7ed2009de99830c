/*
 * Declares four asynchronous permission checks, each answering true or false.
 */
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface ICheckPermission
    {
        Task<bool> Check();
        Task<bool> CheckStorageAllowed();
        Task<bool> CheckCameraAllowed();
        Task<bool> CheckPickPhotoAllowed();
    }
}
