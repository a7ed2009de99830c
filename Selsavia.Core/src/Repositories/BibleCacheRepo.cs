/*
 * Caches Bible passages and the Bible library as text files through the MvvmCross file store. Each
 * passage is one file in the passage cache folder, named from its version id and passage reference
 * joined by '|'. Parsing those names back recovers which version ids are cached for a reference.
 * Writes create the folder first. Reads check that the file exists, read it asynchronously, and
 * return null when the file is missing or the read fails. The library is a single fixed file in
 * its own folder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using MvvmCross.Plugin.File;

namespace Selsavia.Core.Repositories
{
    public class BibleCacheRepo : IBibleCacheRepo
    {
        private IMvxFileStore _fileStore;
        private IMvxFileStoreAsync _fileStoreAsync;

        string _bibleLibraryCacheFolderName = Constants.BibleLibraryCacheFolderName;
        string _bibleLibraryCacheName = "BibleLibraryCache.txt";
        string _passageCacheFolderName = Constants.PassageCacheFolderName;

        public BibleCacheRepo(IMvxFileStore fileStore, IMvxFileStoreAsync fileStoreAsync)
        {
            _fileStore = fileStore;
            _fileStoreAsync = fileStoreAsync;
        }

        public bool PassageCacheExists(string bibleVersionId, string passageRef)
        {
            return _fileStore.Exists(BuildFilename(bibleVersionId, passageRef));
        }

        public async Task<string> GetCachedPassage(string bibleVersionId, string passageRef)
        {
            string filename = BuildFilename(bibleVersionId, passageRef);
            if (PassageCacheExists(bibleVersionId, passageRef))
            {
                TryResult<string> result = await _fileStoreAsync.TryReadTextFileAsync(filename);
                if (result.OperationSucceeded)
                {
                    return result.Result;
                }
            }
            // Null stands both for a missing file and for a failed read, so the caller cannot tell
            // the two apart.
            return null;
        }

        public async Task SavePassageJson(string bibleVersionId, string passageRef, string jsonString)
        {
            string filename = BuildFilename(bibleVersionId, passageRef);
            // Creating the folder before writing lets the save succeed when no passage has been
            // cached yet.
            _fileStore.EnsureFolderExists(_passageCacheFolderName);
            await _fileStoreAsync.WriteFileAsync(filename, jsonString);
        }

        public List<string> GetCachedBibleIdsByPassageRef(string passageRef)
        {
            // Ensuring the folder exists lets the listing run before any passage was cached,
            // giving an empty list.
            _fileStore.EnsureFolderExists(_passageCacheFolderName);
            var files = _fileStore.GetFilesIn(_passageCacheFolderName);
            List<string> bibleIds = new List<string>();
            string nativePath = _fileStore.NativePath(_passageCacheFolderName);
            foreach (string f in files)
            {
                // Strips the folder's native path and the extension from each full path, then
                // splits on '|'. For example, "<native>/abc|JHN.3.16.txt" becomes ["abc",
                // "JHN.3.16"], with the version id first and the reference second.
                string[] components = f.Replace(nativePath + "/", "").Replace(".txt", "").Split('|');
                if (components[1] == passageRef)
                {
                    bibleIds.Add(components[0]);
                }
            }
            return bibleIds;
        }
        /// <summary>
        /// Version "abc" with reference "JHN.3.16" gives "&lt;passage folder&gt;/abc|JHN.3.16.txt".
        /// GetCachedBibleIdsByPassageRef depends on this exact layout when it splits names.
        /// </summary>
        private string BuildFilename(string bibleVersionId, string passageRef)
        {
            return _passageCacheFolderName + "/" + bibleVersionId + "|" + passageRef + ".txt";
        }

        public async Task SaveBibleLibraryJson( string jsonString)
        {
            _fileStore.EnsureFolderExists(_bibleLibraryCacheFolderName);
            await _fileStoreAsync.WriteFileAsync(_bibleLibraryCacheFolderName + "/" + _bibleLibraryCacheName, jsonString);
        }

        public bool BibleLibraryCacheExists()
        {
            return _fileStore.Exists(_bibleLibraryCacheFolderName + "/" + _bibleLibraryCacheName);
        }

        public async Task<string> GetCachedBibleLibrary()
        {
            if (BibleLibraryCacheExists())
            {
                TryResult<string> result = await _fileStoreAsync.TryReadTextFileAsync(_bibleLibraryCacheFolderName + "/" + _bibleLibraryCacheName);
                if (result.OperationSucceeded)
                {
                    return result.Result;
                }
            }
            return null;
        }
    }
}
