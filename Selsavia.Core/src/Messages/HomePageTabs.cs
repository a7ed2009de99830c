/*
 * Names four home page tabs, and the later members are aliases of them.
 */
namespace Selsavia.Core.Messages
{
    public enum HomePageTabs
    {
        Passage,
        Community,
        VideoWall,
        Profile,
        ReadingTab = Passage,
        CommunityTab = Community,
        VideoWallTab = VideoWall,
        ProfileTab = Profile,
        /// <summary>
        /// Equals Community and CommunityTab (value 1), so a switch cannot have a case for both.
        /// </summary>
        More = Community
    }
}
