/*
 * Names device platforms and declares a call that reports the current one.
 */
namespace Selsavia.Core.Interfaces
{
    public enum Platform
    {
        /// <summary>
        /// Has the value zero, so an unset Platform reads as unknown.
        /// </summary>
        unknown,
        iOS,
        Android
    }

    public interface IGetPlatformService
    {
        Platform Platform();
    }
}
