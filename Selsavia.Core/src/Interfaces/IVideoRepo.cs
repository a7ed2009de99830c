/*
 * Declares video feed queries by verse that return VideoPreview lists. The Newest calls take a
 * required count, while the Newer, Older and Next calls take a nullable DateTimeOffset marking the
 * first or last video so far. The community calls run the same kind of query within a
 * CommunityGroup. Every query except GetAllCached is async and takes showGifs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selsavia.Core.Repositories;
using Selsavia.Core.ViewModels;
using System;
using Selsavia.Core.Models;

namespace Selsavia.Core.Interfaces
{
   public interface IVideoRepo
    {
        Task<List<VideoPreview>> PrereleaseVideos(bool showGifs);

        Task<List<VideoPreview>> GuestVideosByVerseId(string verseId, bool showGifs);

        List<VideoPreview> GetAllCached();

        /// <summary>
        /// forceUpdate appears only on this query.
        /// </summary>
        Task<List<VideoPreview>> NewestVideosByVerseId(
            string verseId, int numberRequired, bool forceUpdate, bool showGifs);

        Task<List<VideoPreview>> NewerVideosByVerseIdAndCreatedAt(
            string verseId, DateTimeOffset? firstVideoSoFar, bool showGifs);

        Task<List<VideoPreview>> OlderVideosByVerseIdAndCreatedAt(
            string verseId, DateTimeOffset? lastVideoSoFar, int numberRequired, bool showGifs);

        Task<List<VideoPreview>> NewestCommunityVideosByVerseId(
            CommunityGroup communityGroup,
            string verseId, int numberRequired, bool showGifs);

        Task<List<VideoPreview>> NextCommunityVideosByVerseId(
            CommunityGroup communityGroup,
            string verseId,
            DateTimeOffset? lastVideoSoFar,
            int numberRequired, bool showGifs);
    }
}
