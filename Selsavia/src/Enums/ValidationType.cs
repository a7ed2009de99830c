/*
 * The kinds of check EntryField.Validate applies to an entry's text.
 */
namespace Selsavia.Enums
{
    public enum ValidationType
    {
        Name,
        Username,
        Email,
        Password,
        Match
    }
}
