/*
 * Declares a string converter that also exposes the last used and the current language codes.
 */
using System;

namespace Selsavia.Core.Interfaces
{
    public interface ILanguageConverter
    {
        string LastLanguageCodeUsed { get; }
        string ActualLanguageCode { get; }
        string Convert(string parameter);
    }
}
