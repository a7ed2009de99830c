/*
 * Lists three app lifecycle states with the implicit values 0, 1 and 2.
 */
namespace Selsavia
{
    public enum AppLifecycleEventType
    {
        Start,
        Sleep,
        Resume
    }
}
