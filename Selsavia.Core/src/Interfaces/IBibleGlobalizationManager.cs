/*
 * Declares a provider of country view models, and a region abstraction whose five name properties
 * mirror those of System.Globalization.RegionInfo.
 */
using System.Collections.Generic;
using Selsavia.Core.ViewModels.Cells;

namespace Selsavia.Core.Interfaces
{
    public interface IBibleGlobalizationManager
    {
        List<CountryViewModel> GetCountries();
    }

    

    public interface IBibleRegionInfo
    {
        string Name { get; }
        string TwoLetterISORegionName { get; }
        string DisplayName { get; }
        string NativeName { get; }
        string EnglishName { get; }
    }
}
