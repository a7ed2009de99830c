/*
 * Names verse lookup outcomes, and OK is zero, so an unset VerseStatus reads as OK.
 */
namespace Selsavia.Core.Repositories
{
    public enum VerseStatus
    {
        OK,
        NotInBibleVersion,
        NotInReadingPlan,
        GeneralError
    }
}
