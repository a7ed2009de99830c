namespace Selsavia.CommonDatas.Enums
{
    public enum UserActivityAction
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero matches no defined action.
        /// </summary>
        OpenedTheApp = 1,
        SharedVideo = 2,
        // Recorded at most once a day; the day's practice drives the streaks.
        Practice = 3,
        IndividualPassageCompleted = 4,
        App_open = OpenedTheApp,
    }
}
