using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    /// <summary>
    /// Lets code triggered from outside the app wait for startup first.
    /// </summary>
    public interface IExternalActionProcessor
    {
        /// <summary>
        /// Completes once the app has finished starting.
        /// </summary>
        Task WaitForAppStarted();

        /// <summary>
        /// Carries out the action once the app has started; data is the action's argument, such
        /// as the invited group's id.
        /// </summary>
        Task ApplyAction(ExternalActionType actionType, string data);
    }
}
