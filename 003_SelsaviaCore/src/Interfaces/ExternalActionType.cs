namespace Selsavia.Core.Interfaces
{
    /// <summary>
    /// Actions that reach the app from outside it, such as a link.
    /// </summary>
    public enum ExternalActionType
    {
        Community_Invitation
    }
}
