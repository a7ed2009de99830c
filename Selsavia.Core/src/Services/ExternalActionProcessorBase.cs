/*
 * Abstract base that leaves the app-start wait to its subclasses.
 */
using Selsavia.Core.Interfaces;
using System.Threading.Tasks;

namespace Selsavia.Core.Services
{
    public abstract class ExternalActionProcessorBase : IExternalActionProcessor
    {
        public abstract Task WaitForAppStarted();
    }
}
