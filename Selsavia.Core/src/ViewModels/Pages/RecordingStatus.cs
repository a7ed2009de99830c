/*
 * Names recording states. Inactive aliases Idle (0) and Starting aliases RecordRequested (3), so a
 * switch cannot have a case for both members of a pair.
 */
namespace Selsavia.Core.ViewModels.Pages
{
    public enum RecordingStatus
    {
        Idle,
        PreparingToRecord,
        CountdownToRecord,
        RecordRequested,
        Recording,
        FinishedRecording,
        Inactive = Idle,
        Starting = RecordRequested
    }
}
