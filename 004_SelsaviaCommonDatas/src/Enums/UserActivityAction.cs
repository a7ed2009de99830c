namespace Selsavia.CommonDatas.Enums
{
    public enum UserActivityAction
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero matches no defined action.
        /// </summary>
        OpenedTheApp = 1,
        SharedVideo = 2,
    }
}
