/*
 * Declares a single call that returns a MemoryInfo value.
 */
namespace Selsavia.Core.Interfaces
{
    public interface IMemoryService
    {
        MemoryInfo GetInfo();
    }
}
