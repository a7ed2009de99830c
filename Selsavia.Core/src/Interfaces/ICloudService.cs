/*
 * Declares the cloud back-end contract built on the Azure Mobile Services client library. It
 * exposes the signed-in user, a shared lock, the raw MobileServiceClient, typed table access,
 * sign-up and several sign-in flows, logout, identity lookup and account deletion. Tables are
 * reached as offline sync tables or through ICloudTable, and both accept only TableData rows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Selsavia.CommonDatas;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Selsavia.Core.Models;
using System.Threading;

namespace Selsavia.Core.Interfaces
{
    public interface ICloudService
    {
        Selsavia.Core.Models.User LoggedUser { get; set; }
        /// <summary>
        /// One SemaphoreSlim is shared by every user of this service. The contract does not say
        /// which operations must hold it, so callers and implementations have to agree on that.
        /// </summary>
        SemaphoreSlim Lock { get; }
        MobileServiceClient Client { get; }
        IMobileServiceSyncTable<T> GetSyncTable<T>() where T : TableData;
        ICloudTable<T> GetTable<T>() where T : TableData;
        Task<bool> CallDummyAuth();
        Task<SignUpResult> SignUp(IDictionary<string, string> user);
        Task<Selsavia.Core.Models.User> SignUpWithGoogle();
        Task<Selsavia.Core.Models.User> SignUpWithFacebook();
        Task<MobileServiceUser> LoginWithB2CADAsync();
        Task<MobileServiceUser> LoginWithFacebookAsync();
        Task<MobileServiceUser> LoginWithGoogleAsync();
        Task<MobileServiceUser> LoginAsync();
        Task Logout();
        Task<AuthorizationResult> LoginWithCredentialsAsync(string username, string password);
        Task LogoutAsync();
        Task<Selsavia.Core.Models.AppServiceIdentity> GetIdentityAsync();
        Task<bool> DeleteAccount();
    }

    /// <summary>
    /// Typed create, read, update, delete and query operations over one TableData row type. Filters
    /// and sort keys are expression trees, so callers pass lambdas that the implementation can
    /// inspect rather than opaque delegates.
    /// </summary>
    public interface ICloudTable<T> where T : TableData
    {
        Task<T> CreateItemAsync(T item);
        Task<T> ReadItemAsync(string id);
        Task<T> ReadDownloadableItemAsync(string id);
        Task<T> UpdateItemAsync(T item);
        Task DeleteItemAsync(T item);
        Task<List<T>> ReadAllItemsAsync();
        Task<List<T>> ReadItemsAsyncWhere(System.Linq.Expressions.Expression<System.Func<T, bool>> condition);
        /// <summary>
        /// Takes a filter, a nullable-date sort key such as CreatedAt or UpdatedAt from TableData,
        /// and the integers first and number. The overload below drops first.
        /// </summary>
        Task<List<T>> SmartReadItemsAsyncWhereWithPaging(System.Linq.Expressions.Expression<System.Func<T, bool>> condition, System.Linq.Expressions.Expression<System.Func<T, System.DateTimeOffset?>> orderbydate, int first, int number);
        Task<List<T>> SmartReadItemsAsyncWhere(System.Linq.Expressions.Expression<System.Func<T, bool>> condition, System.Linq.Expressions.Expression<System.Func<T, System.DateTimeOffset?>> orderbydate, int number);
        /// <summary>
        /// Returns VideoDetail rows whatever T is, so this member ignores the table's own type
        /// parameter.
        /// </summary>
        Task<List<Selsavia.Core.Models.VideoDetail>> ReadVideoDetailsByPassageRefAsync(string passageRef);
    }
}
