/*
 * Serves the Bible reading for the current day and the list of available Bibles. The day's passage
 * comes from a reading plan embedded in the assembly, and its text is fetched from a Bible API
 * through a shared HTTP client. Passage text and the library list are cached through
 * IBibleCacheRepo. The reading, library, plan, YouVersion lookup and background-caching state are
 * kept in fields, so later calls reuse earlier results. Tester and UI-test modes move the notion
 * of "today", which drives every passage lookup.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Bible;
using Selsavia.Core.Services;
using Selsavia.Core.Interfaces;
using System.Runtime.CompilerServices;
using Xamarin.Auth;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Xamarin.Essentials;
using Microsoft.Azure.Mobile.Client;
using Microsoft.Azure.Mobile.Client.SQLiteStore;
using System.Net.Http.Headers;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using Microsoft.Azure.Storage.Blob;

namespace Selsavia.Core.Repositories
{
    public class BibleRepo : IBibleRepo
    {
        /// <summary>
        /// Used whenever no Bible is selected, the selected one is not found, or an empty id is
        /// passed.
        /// </summary>
        private string _defaultBibleId = "71c6eab17ae5b667-01";

        private IBibleCacheRepo _cacheRepo;
        private ILocalPropertiesService _localPropertiesService;
        private ICloudService _cloudService;

        /// <summary>
        /// Holds the reading for the day stored in _today; it is replaced only through
        /// UpdateReading.
        /// </summary>
        private Reading _reading;
        private Bible[] _fullBibleLibrary;
        /// <summary>
        /// Set before each library request starts, so a failed refresh also holds off the next
        /// automatic refresh for a day.
        /// </summary>
        private DateTime _fullbibleLibraryUpdateLastAttempted;
        private List<Passage> _readingPlan;
        private string _youVersionId;
        private string _youVersionDblId;
        private DateTimeOffset _youVersionLastChecked;
        /// <summary>
        /// Holds the Bible currently being cached ahead by CacheMultiple. It also acts as a stop
        /// signal: when it changes, a running loop for another Bible exits.
        /// </summary>
        private string _currentlyMultipleCachingBibleId;
        /// <summary>
        /// The day the current _reading was computed for; comparing it with today makes
        /// GetTodaysVerse refresh after midnight.
        /// </summary>
        private DateTime _today;

        public bool IsInUiTest = false;
        public DateTime UiTestDate;

        public BibleRepo(IBibleCacheRepo cacheRepo, ILocalPropertiesService localPropertiesService, ICloudService cloudService)
        {
            _cacheRepo = cacheRepo;
            _localPropertiesService = localPropertiesService;
            _cloudService = cloudService;
        }

        /// <summary>
        /// Testers get a fixed day shift, but only before a fixed cutoff date. They take precedence
        /// over UI-test mode. UI-test mode replaces the real date with UiTestDate. extraDayOffset
        /// is added in every branch.
        /// </summary>
        public DateTime TodayWithTesterOffset(double extraDayOffset = 0)
        {

            if (_cloudService?.LoggedUser != null && _cloudService.LoggedUser.IsTester && DateTime.Today < new DateTime(2020, 1, 1))
            {
                return DateTime.Today.AddDays(Constants.BiblePassageOffsetForTesters_Days + extraDayOffset);
            }
            else if (IsInUiTest)
            {
                return UiTestDate.AddDays(extraDayOffset);
            }
            else
            {
                return DateTime.Today.AddDays(extraDayOffset);
            }
        }

        /// <summary>
        /// Loads the library and today's reading in advance when a Bible is selected. An id that is
        /// no longer in the library falls back to the default. It returns true regardless of what
        /// those calls produce.
        /// </summary>
        public async Task<bool> RepoIsReady()
        {
            if (_localPropertiesService.IsThereBibleSelected())
            {
                var b = await GetBible(_localPropertiesService.GetBibleSelected());
                var bibleId = b == null ? _defaultBibleId : b.Id;
                var r = await GetTodaysVerse(bibleId);
            }
            return true;
        }

        public async Task<Reading> GetTodaysVerse(string bibleId)
        {
            var today = TodayWithTesterOffset();
            // A Reading that carries only a status has no Verse, so ReadingNeedsUpdate stays true
            // and every call retries the update.
            if (_today != today || ReadingNeedsUpdate(bibleId))
            {
                await UpdateReading(bibleId);
            }
            return _reading;
        }

        public string GetTodaysPassageReference(double dayOffset = 0)
        {
            var day = TodayWithTesterOffset(dayOffset);

            var p = GetPassage(day);
            return p?.PassageRefString;
        }

        /// <summary>
        /// Returns null if the library has not been loaded yet, and an empty list if the plan has
        /// no passage for the day.
        /// </summary>
        public List<Bible> GetTodaysCachedPassageBibles()
        {
            var day = TodayWithTesterOffset();
            var p = GetPassage(day);
            if (p != null)
            {
                var bibleIds = _cacheRepo.GetCachedBibleIdsByPassageRef(p.PassageRefString);
                return _fullBibleLibrary?.Where(b => bibleIds.Contains(b.Id)).ToList();
            }
            else
            {
                return new List<Bible>();
            }
        }

        /// <summary>
        /// The YouVersion id is fetched synchronously and reused for one day per DBL id. If the
        /// request fails, the error is logged and the old values stay.
        /// </summary>
        public string GetYouVersionLink(string bibleDblId)
        {
            if (_youVersionDblId != bibleDblId || DateTimeOffset.Now > _youVersionLastChecked.AddDays(1) || _youVersionId == null)
            {
                try
                {
                    WebRequest request = WebRequest.Create(Constants.AppServiceUrl + "/api/BibleYVId?dblId=" + bibleDblId);
                    WebResponse response = request.GetResponse();
                    var statusDescription = ((HttpWebResponse)response).StatusDescription;
                    if (statusDescription != "OK")
                    {
                        throw new HttpRequestException("Request for YouVersion ID failed. Status " + statusDescription + ". " + response.ResponseUri?.ToString());
                    }

                    using (Stream dataStream = response.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(dataStream);
                        _youVersionId = reader.ReadToEnd();
                    }
                    response.Close();
                    _youVersionDblId = bibleDblId;
                    _youVersionLastChecked = DateTimeOffset.Now;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e, new Dictionary<string, string>() { { "Bible Id", bibleDblId } });
                }
            }

            // The same test is repeated after the fetch. A failed or empty lookup yields "", while
            // a missing plan entry yields null.
            if (_youVersionDblId != bibleDblId || DateTimeOffset.Now > _youVersionLastChecked.AddDays(1) || string.IsNullOrEmpty(_youVersionId))
            {
                return "";
            }
            var today = TodayWithTesterOffset();
            var p = GetPassage(today);
            if (p == null) return null;
            // The link points only to the passage's book and starting chapter, not to its verses.
            return $"https://www.bible.com/bible/{_youVersionId}/{p.BookId}.{p.StartChapter}";
        }

        private bool ReadingNeedsUpdate(string bibleId)
        {
            return _reading == null || _reading.Verse == null || _reading.Verse.Content == "" || _reading.Verse.BibleId != bibleId;
        }

        private async Task UpdateReading(string bibleId)
        {
            _today = TodayWithTesterOffset();
            Passage p = null;
            p = GetPassage(_today);
            if (p != null)
            {
                // Avoids a network or cache read when the stored reading already matches this
                // passage and Bible.
                if (_reading == null || _reading.PassageId != p.PassageRefString || _reading.Verse.BibleId != bibleId)
                {
                    _reading = await GetReading(bibleId, p.PassageRefString);
                }
            }
            else
            {
                _reading = new Reading() { Status = VerseStatus.NotInReadingPlan };
            }
            if (_currentlyMultipleCachingBibleId == null || _currentlyMultipleCachingBibleId != bibleId)
            {
                // Not awaited, so UpdateReading returns while the caching loop continues in the
                // background.
                CacheMultiple(bibleId);
            }
        }

        /// <summary>
        /// Walks day by day from _today to a fixed end date and stores each planned passage for
        /// this Bible. Already-cached passages are skipped without delay. Each fetch is followed by
        /// a half-second pause. If another call starts caching a different Bible, this loop exits
        /// and leaves the field to that call.
        /// </summary>
        private async Task CacheMultiple(string bibleId)
        {
            _currentlyMultipleCachingBibleId = bibleId;
            DateTime endDate = new DateTime(2020, 12, 31);
            DateTime getDate = _today;
            while (getDate <= endDate)
            {
                var p = GetPassage(getDate);
                if (p != null)
                {
                    await GetAndCachePassageData(bibleId, p.PassageRefString, true);
                }
                // Checked after each await, because UpdateReading may have switched the Bible
                // while this iteration was waiting.
                if (_currentlyMultipleCachingBibleId != bibleId)
                {
                    return;
                }
                getDate = getDate.AddDays(1);
            }
            _currentlyMultipleCachingBibleId = null;
        }

        private async Task<Reading> GetReading(string bibleId, string passageRef)
        {
            var apiResponse = await GetAndCachePassageData(bibleId, passageRef);

            // A 404 from the API means the passage does not exist in this Bible version. Any other
            // error, including the fixed code produced locally on exceptions, becomes
            // GeneralError.
            if (apiResponse.error != null)
            {
                if (apiResponse.statusCode == 404)
                {
                    return new Reading() { Status = VerseStatus.NotInBibleVersion };
                }
                else
                {
                    return new Reading() { Status = VerseStatus.GeneralError };
                }
            }
            return new Reading()
            {
                PassageId = passageRef,
                Verse = apiResponse.Data
            };
        }

        /// <summary>
        /// Reads from the cache when an entry exists, otherwise from the API. Only fresh responses
        /// with data and no error are saved. Any exception, including the bare one rethrown by the
        /// network call or a null deserialization result, turns into an error response. When called
        /// for background caching, an existing entry returns null at once.
        /// </summary>
        private async Task<ApiPassageResponse> GetAndCachePassageData(string bibleId, string passageRef, bool isCachingMultiple = false)
        {
            bool cacheExists = _cacheRepo.PassageCacheExists(bibleId, passageRef);
            if (cacheExists && isCachingMultiple)
            {
                return null;
            }

            ApiPassageResponse apiResponse;
            try
            {
                string json;
                if (cacheExists)
                {
                    json = await _cacheRepo.GetCachedPassage(bibleId, passageRef);
                }
                else
                {
                    json = await GetPassage(bibleId, passageRef);
                }
                apiResponse = JsonConvert.DeserializeObject<ApiPassageResponse>(json);
                // Cached JSON is never saved again, and error bodies are not stored, so a later
                // call can retry them.
                if (!cacheExists && apiResponse.error == null && apiResponse.Data != null)
                {
                    await _cacheRepo.SavePassageJson(bibleId, passageRef, json);
                }
            }
            catch (Exception)
            {
                apiResponse = new ApiPassageResponse()
                {
                    statusCode = 418,
                    error = "API call threw exception, possibly no comms.",
                    message = "I'm a teapot "
                };
            }

            // Slows down the background loop so it sends at most about two requests per second.
            if (isCachingMultiple)
            {
                await Task.Delay(500);
            }

            return apiResponse;
        }

        /// <summary>
        /// Loads the plan lazily on first use. It matches on the plan's Day string, formatted with
        /// invariant culture. The trailing Z is a literal character, not a UTC conversion, so a
        /// midnight value gives a time part of T00:00:00Z.
        /// </summary>
        private Passage GetPassage(DateTime day)
        {
            if (_readingPlan == null)
            {
                _readingPlan = GetReadingPlan();
            }
            return _readingPlan.FirstOrDefault(p => p.Day == day.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        }

        private List<Passage> GetReadingPlan()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var assembly = typeof(BibleRepo).GetTypeInfo().Assembly;
            List<Passage> passages = new List<Passage>();

            // The resource name must match the embedded file's namespace path, or the stream is
            // null.
            using (Stream stream = assembly.GetManifestResourceStream("Selsavia.Core.Passages.ReadingPlan.json"))
            {
                var text = new StreamReader(stream).ReadToEnd();
                passages = JsonConvert.DeserializeObject<List<Passage>>(text);

                stopwatch.Stop();
            }
            return passages;
        }

        async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            var result = await ClientManager.Client.GetAsync(requestUri);
            return result;
        }

        async Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken)
        {
            var result = await ClientManager.Client.GetAsync(requestUri, cancellationToken);
            return result;
        }

        /// <summary>
        /// A non-success HTTP status is not an exception here. The body is returned as it is, and
        /// the caller reads its error and statusCode fields. The request is cancelled after 20
        /// seconds.
        /// </summary>
        private async Task<string> GetPassage(string bibleId, string passageRef)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var cts = new CancellationTokenSource();
            cts.CancelAfter(20000);
            try
            {
                using (HttpResponseMessage result = await GetAsync("v1/bibles/" + bibleId + "/passages/" + passageRef + "?content-type=html&include-titles=true&include-chapter-numbers=false&include-verse-numbers=false&include-verse-spans=false", cts.Token))
                {
                    return await result.Content.ReadAsStringAsync();
                }
            }
            catch (Exception) // possibly no comms
            {
                throw new Exception(); // Goes to "get passage" catch to convert to 'Reading'
            }
        }

        public async Task<Bible[]> GetBibles()
        {
            // If library has data, but hadn't been refreshed in 24 hours, refresh. If refresh fails (because no connection) update timestamp, and continue
            if (_fullBibleLibrary != null && _fullbibleLibraryUpdateLastAttempted.AddDays(1) < DateTime.Now)
            {
                // Discarded task: stale data is returned right away while the refresh runs.
                _ = RefreshBibleLibrary(60000);
            }
            // If library empty
            if (_fullBibleLibrary == null)
            {
                // And cache exists
                if (_cacheRepo.BibleLibraryCacheExists())
                {
                    try
                    {
                        string cachedLibraryText = await _cacheRepo.GetCachedBibleLibrary();
                        // If the cached text cannot be parsed, the library stays null, and this
                        // call returns null while the background refresh proceeds.
                        _fullBibleLibrary = JsonConvert.DeserializeObject<BibleLibrary>(cachedLibraryText).Data;
                    }
                    catch (Exception) { }
                    finally { _ = RefreshBibleLibrary(60000); }
                }
                // And no cache exists, then there is no library data to show user. Wait for refresh
                else
                {
                    // Awaited because nothing else can be shown. It can still return null if the
                    // request fails or times out.
                    await RefreshBibleLibrary(60000);
                }
            }
            return _fullBibleLibrary;
        }

        private async Task RefreshBibleLibrary(int timeout)
        {
            var cts = new CancellationTokenSource();
            cts.CancelAfter(timeout);

            try
            {
                _fullbibleLibraryUpdateLastAttempted = DateTime.Now;
                using (HttpResponseMessage result = await GetAsync("v1/bibles", cts.Token))
                {
                    // A failed status leaves the existing library and cache untouched.
                    if (!result.IsSuccessStatusCode) return;
                    string json = await result.Content.ReadAsStringAsync();
                    // A successful response is saved without waiting for the save to finish.
                    _ = _cacheRepo.SaveBibleLibraryJson(json);
                    _fullBibleLibrary = JsonConvert.DeserializeObject<BibleLibrary>(json).Data;
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception) { }
        }

        public async Task<Bible> GetBible(string bibleId)
        {
            if (bibleId == null || bibleId == "")
            {
                bibleId = _defaultBibleId;
            }
            var b = await GetBibles();
            // Returns null when the library could not be loaded or the id is not in it.
            return b?.FirstOrDefault(bible => bible.Id == bibleId);
        }

        /// <summary>
        /// Unlike the passage request, this has no timeout and no status check; the body is
        /// deserialized whatever the response.
        /// </summary>
        private async Task<BookCollection> GetBooks(string bibleId)
        {
            using (HttpResponseMessage result = await GetAsync("v1/bibles/" + bibleId + "/books"))
            {
                return JsonConvert.DeserializeObject<BookCollection>(await result.Content.ReadAsStringAsync());
            }
        }

        private async Task<ChapterCollection> GetChapters(string bibleId, string bookId)
        {
            using (HttpResponseMessage result = await GetAsync("v1/bibles/" + bibleId + "/books/" + bookId + "/chapters"))
            {
                return JsonConvert.DeserializeObject<ChapterCollection>(await result.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// ticks is parsed with long.Parse, so non-numeric text throws a FormatException. UI-test
        /// mode stays on for the lifetime of this instance.
        /// </summary>
        public void EnableUiTest(string ticks)
        {
            IsInUiTest = true;
            UiTestDate = new DateTime(long.Parse(ticks));
        }

        public void IncreaseUiTestDate()
        {
            UiTestDate = UiTestDate.AddDays(1);
        }
    }

    /// <summary>
    /// Either deserialized from the API or API cache, or built locally to report an exception. Data
    /// is null on error.
    /// </summary>
    public class ApiPassageResponse
    {
        public Verse Data;
        // Used only if an error occurs
        // HTTP Status Code (numerical)
        public int statusCode;
        // type of error. ("bad_request", "missing_required_fields", "duplicate_record", "notfound") 
        public string error;
        // suggestion of what to do to resolve the error.
        public string message;
    }
}
