namespace Selsavia.Core.Messages
{
    /// <summary>
    /// Page a popup message is meant for; each page shows only the messages for it.
    /// </summary>
    public enum MessageContext
    {
        HomePage,
        RegistrationMessage,
        ReviewPage,
        VideoWall,
        Community,
        CommunityRegistration,
        GroupCreate,
        CommunityGroupAdminPage
    }
}
