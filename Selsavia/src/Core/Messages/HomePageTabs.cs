/*
 * Names the four home screen tabs by their position in the tab bar.
 */
namespace Selsavia.Core.Messages
{
    public enum HomePageTabs
    {
        ReadingTab = 0,
        CommunityTab = 1,
        VideoWallTab = 2,
        ProfileTab = 3,
    }
}
