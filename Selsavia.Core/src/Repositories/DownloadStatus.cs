/*
 * Names download states, and Processing is zero, so it is the default value.
 */
namespace Selsavia.Core.Repositories
{
    public enum DownloadStatus
    {
        Processing,
        ProcessingFailed,
        Downloading,
        DownloadingFailed,
        Complete
    }
}
