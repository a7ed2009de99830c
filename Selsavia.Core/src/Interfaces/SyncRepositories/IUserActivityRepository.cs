/*
 * Extends the UserActivity sync repository with async calls to record an action code, list today's
 * activity and update achievements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces.SyncRepositories.Parent;
using Selsavia.Core.Models;
using Selsavia.CommonDatas.Enums;

namespace Selsavia.Core.Interfaces.SyncRepositories
{
    /// <summary>
    /// IReadableRepo also comes through IFullAccessRepo, so naming it again adds no members.
    /// </summary>
    public interface IUserActivityRepository : IFullAccessRepo<UserActivity>, IReadableRepo<UserActivity>
    {
        Task UpdateUserActivity(UserActivityAction actionCode);

        Task<List<UserActivity>> GetTodaysActivity();

        Task UpdateUserAchievements();


    }
}
