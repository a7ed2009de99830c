/*
 * Serves lists of video previews for a verse. It keeps one in-memory list of previews, for a
 * single verse at a time, and tops it up from the cloud video detail table with newer or older
 * pages around a CreatedAt anchor. The newest, newer and older methods read and rewrite that
 * shared list through UpdateVideoList and GetVideosBetween. The prerelease, guest and community
 * methods query directly and leave the list alone. Each method that builds previews first stores
 * its showGifs flag in _showGifs, because VideoDetailToVideoPreview reads that field when it wraps
 * each detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;

namespace Selsavia.Core.Repositories
{
    public class VideoRepo : IVideoRepo
    {
        protected ICloudService _cloudService;
        ICloudTable<VideoDetail> _videoDetailTable;
        ILikeRepository _likeRepository;

        /// <summary>
        /// The verse the cached list was last built for; UpdateVideoList empties the list when a
        /// call names a different verse.
        /// </summary>
        string _verseId;
        bool _showGifs;

        /// <summary>
        /// Shared preview cache; it stays null until a load assigns it, and the public paging
        /// methods may replace it entirely.
        /// </summary>
        List<VideoPreview> _videoPreviewList;
        DateTime _newestAllVideosLoaded;
        DateTime _oldestAllVideosLoaded;
        DateTime _lastRefresh;
        public VideoRepo(ICloudService cloudService, ILikeRepository likeRepository)
        {
            _cloudService = cloudService;
            _likeRepository = likeRepository;
            _videoDetailTable = _cloudService.GetTable<VideoDetail>();
        }

        public bool ItemsRefreshNeeded
        {
            get
            {
                // The cache counts as stale once strictly more than three minutes have passed
                // since _lastRefresh: 3.5 minutes returns true, exactly 3 returns false.
                if (DateTime.Now.Subtract(_lastRefresh).TotalMinutes > 3)
                    return true;
                else
                    return false;
            }
        }

        public async Task<List<VideoPreview>> PrereleaseVideos(bool showGifs)
        {
            _showGifs = showGifs;
            // Prerelease videos are stored under the fixed verse id "prerelease" and come back
            // newest first; the cache is not touched.
            List<VideoDetail> videoDetailList = (await _videoDetailTable.ReadItemsAsyncWhere(v => v.VerseId == "prerelease")).OrderByDescending(v => v.CreatedAt).ToList();
            return VideoDetailToVideoPreview(videoDetailList);
        }

        public async Task<List<VideoPreview>> GuestVideosByVerseId(string verseId, bool showGifs)
        {
            _showGifs = showGifs;
            try
            {
                Dictionary<string, string> args = new Dictionary<string, string>();
                args.Add("verseReference", verseId);
                // Asks the service's custom "GuestVideoDetail" API by POST, with the verse passed
                // as the "verseReference" argument, instead of reading the table.
                List<VideoDetail> videoDetailList = await _cloudService.Client.InvokeApiAsync<List<VideoDetail>>("GuestVideoDetail", System.Net.Http.HttpMethod.Post, args);
                return VideoDetailToVideoPreview(videoDetailList);
            }
            catch (Exception)
            {
                // Any failure of the call, of whatever kind, gives the caller an empty list rather
                // than an exception.
                return new List<VideoPreview>();
            }

        }

        public List<VideoPreview> GetAllCached()
        {
            // Needs an earlier load; on a null cache the LINQ call throws.
            return _videoPreviewList.OrderByDescending(x => x.Model.CreatedAt).ToList();
        }

        /// <summary>
        /// this method will first check the cache to see if it has enough, and if not load more.  Will refresh cache if needed. 
        /// </summary>
        /// <param name="verseId"></param>
        /// <returns></returns>
        public async Task<List<VideoPreview>> NewestVideosByVerseId(string verseId, int numberRequired, bool forceRefresh, bool showGifs)
        {
            _showGifs = showGifs;
            // Reloads when nothing is cached, when fewer than numberRequired previews of this
            // verse are held, when the cache is stale or when a refresh is forced; only staleness
            // or forcing clears the list first.
            if (_videoPreviewList == null || _videoPreviewList.Count(v => v.Model.VerseId == verseId) < numberRequired || ItemsRefreshNeeded || forceRefresh)
            {
                await UpdateVideoList(verseId, numberRequired, ItemsRefreshNeeded || forceRefresh);
            }
            // Results keep the cache order and are cut to numberRequired, so a short cloud result
            // simply yields fewer items.
            return _videoPreviewList.Where(v => v.Model.VerseId == verseId).Take(numberRequired).ToList();
        }

        public async Task<List<VideoPreview>> NewerVideosByVerseIdAndCreatedAt(string verseId, DateTimeOffset? firstVideoSoFar, bool showGifs)
        {
            _showGifs = showGifs;
            if (ItemsRefreshNeeded)
            {
                // A stale cache is rebuilt from scratch with 48 items; if the caller's anchor
                // video is among them, the previews strictly newer than it are returned at once.
                await UpdateVideoList(verseId, 48, true);
                if (_videoPreviewList != null && _videoPreviewList.Any(v => v.Model.VerseId == verseId && v.Model.CreatedAt == firstVideoSoFar))
                {
                    return _videoPreviewList.Where(v => v.Model.VerseId == verseId && v.Model.CreatedAt > firstVideoSoFar).ToList();
                }

            }
            // If the anchor is not cached, the whole cache is replaced by everything from the
            // anchor up to now.
            if (_videoPreviewList == null || !_videoPreviewList.Any(v => v.Model.VerseId == verseId && v.Model.CreatedAt == firstVideoSoFar))
                _videoPreviewList = await GetVideosBetween(verseId, DateTimeOffset.Now, firstVideoSoFar);
            else
            {
                var curNewestVideo = _videoPreviewList.First();
                // The range is inclusive at both ends, so the current first cached video comes
                // back in it as well; one element is dropped before the rest is put at the front.
                List<VideoPreview> newVideos = await GetVideosBetween(verseId, DateTimeOffset.Now, curNewestVideo.Model.CreatedAt);
                if (newVideos.Any())
                {
                    newVideos.Remove(newVideos.Last());
                    _videoPreviewList.InsertRange(0, newVideos);
                }
            }
            return _videoPreviewList.Where(v => v.Model.VerseId == verseId && v.Model.CreatedAt > firstVideoSoFar).ToList();

        }

        public async Task<List<VideoPreview>> OlderVideosByVerseIdAndCreatedAt(string verseId, DateTimeOffset? lastVideoSoFar, int numberRequired, bool showGifs)
        {
            _showGifs = showGifs;
            // If the anchor is missing, the cache is rebuilt from the anchor up to now, so that
            // the anchor itself lands in it when it exists.
            if (_videoPreviewList == null || !_videoPreviewList.Any(v => v.Model.VerseId == verseId && v.Model.CreatedAt == lastVideoSoFar))
                _videoPreviewList = await GetVideosBetween(verseId, DateTimeOffset.Now, lastVideoSoFar);
            if (_videoPreviewList != null && _videoPreviewList.Any(v => v.Model.VerseId == verseId && v.Model.CreatedAt == lastVideoSoFar))
            {
                //return the subset that should be returned
                var curRes = _videoPreviewList.Where(v => v.Model.VerseId == verseId && v.Model.CreatedAt < lastVideoSoFar).Take(numberRequired).ToList();
                // With nothing older cached, up to numberRequired videos are fetched from just
                // before the anchor.
                if (curRes == null || curRes.Count == 0)
                {
                    List<VideoPreview> olderVideos = await GetOlderVideos(verseId, lastVideoSoFar, numberRequired);
                    _videoPreviewList.AddRange(olderVideos);
                }
                else if (curRes.Count < numberRequired)
                {
                    // Fetches only the shortfall, counting back from the oldest cached video of
                    // this verse: needing 10 with 4 cached gives a request for 6.
                    List<VideoPreview> moreOlderVideos = await GetOlderVideos(verseId, _videoPreviewList.Where(v => v.Model.VerseId == verseId).Min(vp => vp.Model.CreatedAt), numberRequired - curRes.Count);
                    _videoPreviewList.AddRange(moreOlderVideos);
                }
            }
            // The filter is strictly older than the anchor; with a null anchor the lifted
            // comparison is false and the list comes back empty.
            var videosToReturn = _videoPreviewList.Where(v => v.Model.VerseId == verseId && v.Model.CreatedAt < lastVideoSoFar).Take(numberRequired).ToList();
            return videosToReturn;
        }

        public async Task<List<VideoPreview>> NewestCommunityVideosByVerseId(CommunityGroup communityGroup, string verseId, int numberRequired, bool showGifs)
        {
            _showGifs = showGifs;
            // Only videos whose author is a member of the group are kept; this and the next method
            // query the table directly and do not use the cache.
            var userIdList = communityGroup.GroupMembers.Select(cgm => cgm.UserId);
            List<VideoDetail> videoDetailList = await _videoDetailTable
                .SmartReadItemsAsyncWhere(vd => vd.VerseId == verseId && userIdList.Contains(vd.UserId), 
                vd => vd.CreatedAt, 
                        numberRequired);
            return VideoDetailToVideoPreview(videoDetailList);
        }

        public async Task<List<VideoPreview>> NextCommunityVideosByVerseId(CommunityGroup communityGroup, string verseId, DateTimeOffset? lastVideoSoFar, int numberRequired, bool showGifs)
        {
            _showGifs = showGifs;
            var userIdList = communityGroup.GroupMembers.Select(cgm => cgm.UserId);
            // Pages backward from the last video the caller has, with the same membership and
            // verse filter.
            List<VideoDetail> videoDetailList = await _videoDetailTable
                .SmartReadItemsAsyncWhere(vd => vd.VerseId == verseId && vd.CreatedAt < lastVideoSoFar && userIdList.Contains(vd.UserId),
                vd => vd.CreatedAt,
                        numberRequired);
            return VideoDetailToVideoPreview(videoDetailList);
        }

        /// <summary>
        /// This method will update cached list of video Previews by 
        /// deleting if cleaOutOldFirst,
        /// or looking for newer videos, and then finally by looking for the required number of older videos
        /// any videos that have been newly loaded will be added at the front of the stored list.
        /// </summary>
        /// <param name="verseId"></param>
        /// <param name="numberRequired"></param>
        /// <param name="clearOutOldFirst"></param>
        /// <returns></returns>
        private async Task UpdateVideoList(string verseId, int numberRequired, bool clearOutOldFirst)
        {

            // Switching verse also empties the list, so the cache never mixes verses.
            if (clearOutOldFirst || verseId != _verseId)
            {
                _videoPreviewList = new List<VideoPreview>();
            }
            
            _verseId = verseId;
            //get any videos that are newer than anything we currently have
            if (_videoPreviewList != null && _videoPreviewList.Any())
            {
                // The first element serves as the newest known video when asking for anything
                // created after it.
                var newVideos = await GetNewerVideos(verseId, _videoPreviewList.First().Model.CreatedAt, numberRequired);
                if (newVideos != null && newVideos.Any())
                {
                    // A full page of newer videos replaces the list, because older cached items
                    // may no longer join up with it; a short page is placed at the front.
                    if (newVideos.Count >= numberRequired)
                        _videoPreviewList = newVideos;
                    else
                        _videoPreviewList.InsertRange(0, newVideos);
                }
            }

            //now get the older ones
            if (_videoPreviewList == null || !_videoPreviewList.Any())
            {
                // An empty list is filled from offset 0 with one page of numberRequired items.
                List<VideoDetail> videoDetailList = await _videoDetailTable.SmartReadItemsAsyncWhereWithPaging(v => v.VerseId == verseId,
                                                                                            v=>v.CreatedAt,
                                                                                            0,
                                                                                            numberRequired);
                _videoPreviewList = VideoDetailToVideoPreview(videoDetailList);
            }
            else if (_videoPreviewList.Count < numberRequired)
            { 
                // Otherwise only the gap is requested, counting back from the last element:
                // needing 12 with 5 held asks for 7 older videos.
                List<VideoPreview> olderVideos = await GetOlderVideos(verseId, 
                                                                        _videoPreviewList.Last().Model.CreatedAt, 
                                                                        numberRequired - _videoPreviewList.Count);
                if (olderVideos != null && olderVideos.Any())
                    _videoPreviewList.AddRange(olderVideos);
            }
        }


        private async Task<List<VideoPreview>> GetVideosBetween(string verseId, DateTimeOffset? newest, DateTimeOffset? oldest)
        {
            // Both bounds are inclusive, and the result is sorted oldest first, unlike the paged
            // reads.
            var videoDetailList = await _videoDetailTable.ReadItemsAsyncWhere(v => v.VerseId == verseId
                                                                                            && v.CreatedAt <= newest
                                                                                            && v.CreatedAt >= oldest);
            return VideoDetailToVideoPreview(videoDetailList).OrderBy(v => v.Model.CreatedAt).ToList();
        }


        private async Task<List<VideoPreview>> GetNewerVideos(string verseId, DateTimeOffset? currentNewest, int maximumNumberRequired)
        {
            // Reads at most maximumNumberRequired videos created strictly after currentNewest,
            // keyed by CreatedAt.
            List<VideoDetail> videoDetailList = await _videoDetailTable.SmartReadItemsAsyncWhere(v => v.VerseId == verseId
                                                                                            && v.CreatedAt > currentNewest,
                                                                                            v=>v.CreatedAt,
                                                                                            maximumNumberRequired);
            return VideoDetailToVideoPreview(videoDetailList);
        }


        private async Task<List<VideoPreview>> GetOlderVideos(string verseId, DateTimeOffset? currentOldest, int numberRequired)
        {
            // Reads up to numberRequired videos created strictly before currentOldest, keyed by
            // CreatedAt.
            List<VideoDetail> videoDetailList = await _videoDetailTable.SmartReadItemsAsyncWhere(v => v.VerseId == verseId
                                                                                            && v.CreatedAt < currentOldest,
                                                                                            v => v.CreatedAt,
                                                                                            numberRequired);
            return VideoDetailToVideoPreview(videoDetailList);
        }

        private List<VideoPreview> VideoDetailToVideoPreview(List<VideoDetail> videoDetails)
        {
            List<VideoPreview> retList = new List<VideoPreview>();
            // Builds one preview per detail, in input order, using the like repository and
            // whatever _showGifs the calling method last stored; a null list throws here.
            foreach (VideoDetail videoD in videoDetails)
            {
                retList.Add(new VideoPreview(videoD, _likeRepository, _showGifs, false));
            }
            return retList;
        }
        
    }
}
