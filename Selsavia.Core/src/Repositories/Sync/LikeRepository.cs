/*
 * Adds a way to pull the likes for one video on top of the full-access sync base. It passes the
 * video id, plus a filter that matches likes by that id, to the inherited pull.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Models;
using Selsavia.Core.Repositories.Sync.Parent;
using Selsavia.CommonDatas;

namespace Selsavia.Core.Repositories.Sync
{
    public class LikeRepository : FullAccessRepository<Like>, ILikeRepository
    {
        IBibleRepo _bibleRepo;

        public LikeRepository(IBibleRepo bibleRepo, ICloudService cloudService) : base(cloudService)
        {
            _bibleRepo = bibleRepo;
        }

        public async Task PullLikeForVideo(string videoId)
        {
            await PullAsyncWhere(videoId, l => l.VideoId == videoId);
        }
    }
}
