/*
 * Declares a single awaitable call, WaitForAppStarted, with no arguments or result.
 */
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface IExternalActionProcessor
    {
        Task WaitForAppStarted();
    }
}
