/*
 * Names where a share starts: after an upload or from a video feed button.
 */
namespace Selsavia.Core.ViewModels.Popup
{
    public enum ShareContext
    {
        FromUpload,
        FromVideoFeedButton
    }
}
