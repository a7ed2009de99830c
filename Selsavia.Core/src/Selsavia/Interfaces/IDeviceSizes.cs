/*
 * Declares read-only device height, width and status bar height.
 */
namespace Selsavia.Interfaces
{
    public interface IDeviceSizes
    {
        double DeviceHeight { get; }
        double DeviceWidth { get; }
        int StatusBarHeight { get; }
    }
}
