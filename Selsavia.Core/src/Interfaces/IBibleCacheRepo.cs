/*
 * Declares a JSON text cache for Bible passages, keyed by version id and passage reference, plus
 * one Bible library document. Existence checks are synchronous, while reads and writes return
 * tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces
{
    public interface IBibleCacheRepo
    {
        bool PassageCacheExists(string bibleVersionId, string passageRef);
        Task<string> GetCachedPassage(string bibleVersionId, string passageRef);
        Task SavePassageJson(string bibleVersionId, string passageRef, string jsonString);
        List<string> GetCachedBibleIdsByPassageRef(string passageRef);

        bool BibleLibraryCacheExists();
        Task SaveBibleLibraryJson(string jsonString);
        Task<string> GetCachedBibleLibrary();
    }
}
