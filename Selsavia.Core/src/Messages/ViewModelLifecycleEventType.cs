/*
 * Names the stages of a view's lifecycle, from creation through destruction.
 */
namespace Selsavia.Core.Messages
{
    public enum ViewModelLifecycleEventType
    {
        ViewCreated,
        ViewAppearing,
        ViewAppeared,
        ViewDisappearing,
        ViewDisappeared,
        ViewDestroy
    }
}
