/*
 * Declares the Bible data contract. It covers readiness, today's verse and passage reference, the
 * available Bibles, the Bibles that have today's passage cached, and a link per Bible id. The date
 * members take optional day offsets. EnableUiTest and IncreaseUiTestDate act on the UI-test date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selsavia.Core.Repositories;
using Selsavia.Core.ViewModels.Bible;

namespace Selsavia.Core.Interfaces
{
    public interface IBibleRepo
    {
        DateTime TodayWithTesterOffset(double extraDayOffset = 0);
        Task<bool> RepoIsReady();

        Task<Reading> GetTodaysVerse(string bibleId);

        string GetTodaysPassageReference(double dayOffset = 0);
        Task<Selsavia.Core.ViewModels.Bible.Bible[]> GetBibles();
        Task<Selsavia.Core.ViewModels.Bible.Bible> GetBible(string bibleId);

        List<Selsavia.Core.ViewModels.Bible.Bible> GetTodaysCachedPassageBibles();

        string GetYouVersionLink(string bibleDblId);

        void EnableUiTest(string ticks);
        void IncreaseUiTestDate();
    }
}
