namespace Selsavia.Core.Messages
{
    /// <summary>
    /// Part of the app a message comes from.
    /// </summary>
    public enum MessageContext
    {
        Passage,
        SignIn,
        Review,
        VideoWall,
        Community
    }
}
