using Selsavia.Core.Interfaces;
using System.Threading.Tasks;
using MvvmCross;

namespace Selsavia.Core.Services
{
    /// <summary>
    /// Subclasses supply WaitForAppStarted; actions wait for it before they run.
    /// </summary>
    public abstract class ExternalActionProcessorBase : IExternalActionProcessor
    {
        public abstract Task WaitForAppStarted();

        public async Task ApplyAction(ExternalActionType actionType, string data)
        {
            await WaitForAppStarted();
            switch (actionType)
            {
                case ExternalActionType.Community_Invitation:
                    await Mvx.IoCProvider.Resolve<ICommunityGroupRepo>().SetInvitationCommunityGroupId(data);
                    break;
            }
        }
    }
}
