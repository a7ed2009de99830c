/*
 * Declares a named drop-down entry whose selected state callers can read and set.
 */
namespace Selsavia.Core.Interfaces
{
    public interface IDropDownItemViewModel
    {
        bool IsSelected { get; set; }

        string Name { get; set; }
    }
}
