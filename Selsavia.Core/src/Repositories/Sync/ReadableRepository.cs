/*
 * Reads one offline sync table of T, which the cloud service supplies on the first successful
 * Initialize, and pulls server rows into it. Pulls, reads and table creation wait on the cloud
 * service's shared Lock. Pulls return quietly when there is no network, client or logged-in user.
 * Reads return an empty list when the client or table is missing or the query throws. When a pull
 * fails because pending local changes could not be pushed, each failed operation goes through
 * ResolveConflictAsync, which subclasses can override.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories.Parent;
using Selsavia.Core.Utility;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Plugin.Connectivity;

namespace Selsavia.Core.Repositories.Sync
{
	public class ReadableRepository<T> : IReadableRepo<T> where T : TableData
	{
		/// <summary>
		/// Shared with subclasses: its Lock is the semaphore these repositories wait on around
		/// table access, and a null Client turns sync off.
		/// </summary>
		protected ICloudService _cloudService;

		/// <summary>
		/// Null until Initialize succeeds; once it holds a value, later Initialize calls return
		/// without replacing it.
		/// </summary>
		public IMobileServiceSyncTable<T> Table { get; private set; }

		/// <summary>
		/// Query id used by Synchronize; the empty default is passed as is unless a subclass sets
		/// another value.
		/// </summary>
		protected string PullQueryName { get; set; } = string.Empty;

        public ReadableRepository(ICloudService cloudService)
        {
            _cloudService = cloudService;
        }

        public virtual async Task PullAsync(string queryId = null)
		{
			// Query ids longer than 49 characters are cut to their first 49; for example, a
			// 60-character id keeps characters 0 to 48. A null or empty id passes through
			// unchanged.
			if (!string.IsNullOrEmpty(queryId) && queryId.Length > 49)
			{
				queryId = queryId.Substring(0, 49);
			}

			if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null || _cloudService.LoggedUser == null)
			{
				return;
			}
			await Initialize();

			if (_cloudService.Client == null)
			{
				return;
			}

			await _cloudService.Lock.WaitAsync();
			try
			{
				// This pull has no timeout token, unlike PullAsyncWhere, so it waits as long as
				// the SDK call does.
				await Table.PullAsync(queryId, Table.CreateQuery());
			}
			catch (MobileServicePushFailedException ex)
			{
				// A sync-table pull first pushes pending local operations, so a push failure can
				// surface here. Each failed operation is resolved, but the pull itself is not
				// retried.
				if (ex.PushResult != null)
				{
					foreach (var error in ex.PushResult.Errors)
					{
						await ResolveConflictAsync(error);
					}
				}
			}
			catch (MobileServiceInvalidOperationException)
			{
				try
				{
					//Login may not have updated client credentials
					await Table.PullAsync(queryId, Table.CreateQuery());
				}
				catch (Exception)
				{
				}
			}
			catch (Exception e)
			{
				//offline pull failed
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		/// <summary>
		/// Unlike PullAsync, queryId must not be null here, because its length is read before any
		/// check.
		/// </summary>
		public async Task PullAsyncWhere(string queryId, Expression<Func<T, bool>> condition)
		{
			if (queryId.Length > 49)
			{
				queryId = queryId.Substring(0, 49);
			}

			if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null || _cloudService.LoggedUser == null)
			{
				return;
			}
			await Initialize();

			if (_cloudService.Client == null)
			{
				return;
			}

			await _cloudService.Lock.WaitAsync();
			try
			{
				var c = new CancellationTokenSource();
				c.CancelAfter(20000);
				await Table.PullAsync(queryId, Table.Where(condition), c.Token);
			}
			catch (MobileServicePushFailedException pushException)
			{
				if (pushException.PushResult != null)
				{
					foreach (var error in pushException.PushResult.Errors)
					{
						await ResolveConflictAsync(error);

						// A 409 discards the local item in ResolveConflictAsync and then triggers
						// a fresh pull. With several conflicting errors, the pull is repeated once
						// per conflict.
						if (error.Status == HttpStatusCode.Conflict)
						{
							await RetryPullWhereAsync(queryId, condition);
						}
					}
				}

				//The queue has been corrupted. Delete it then try again
				if (pushException.InnerException != null && pushException.InnerException is MobileServiceLocalStoreException)
				{
					// Parses a query over the SDK's pending-operations table and deletes its rows,
					// dropping all queued local changes before the retry.
					var deletePendingOperations = MobileServiceTableQueryDescription.Parse("__operations");
					await _cloudService.Client.SyncContext.Store.DeleteAsync(deletePendingOperations);
					// The pull is retried once here, while the lock is still held.
					await RetryPullWhereAsync(queryId, condition);
				}
			}
			catch (MobileServiceInvalidOperationException)
			{
				try
				{
					//Login may not have updated client credentials
					await Table.PullAsync(queryId, Table.Where(condition));
				}
				catch (Exception)
				{
				}
			}
			catch (Exception e)
			{
				//offline pull failed
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		/// <summary>
		/// One more filtered pull, made while the caller still holds the lock; a failure is only
		/// logged.
		/// </summary>
		private async Task RetryPullWhereAsync(string queryId, Expression<Func<T, bool>> condition)
		{
			try
			{
				var c = new CancellationTokenSource();
				c.CancelAfter(20000);
				await Table.PullAsync(queryId, Table.Where(condition), c.Token);
			}
			catch (Exception e)
			{
				//offline pull failed
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Pulls with PullQueryName and no timeout. It neither calls Initialize nor takes Lock, so
		/// callers need Table already set; with a null Table the call throws and the final catch
		/// only logs it.
		/// </summary>
		protected async Task Synchronize()
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				if (_cloudService.Client == null)
				{
					return;
				}

				try
				{
					await Table.PullAsync(PullQueryName, Table.CreateQuery());
				}
				catch (MobileServicePushFailedException e)
				{
					if (e.PushResult != null)
					{
						foreach (var error in e.PushResult.Errors)
						{
							await ResolveConflictAsync(error);
						}
					}
				}
				catch (MobileServiceInvalidOperationException)
				{
					// Unlike the public pulls, an invalid-operation failure here logs the user out
					// instead of retrying.
					AuthenticationDelegatingHandler.Instance.Logout();
				}
				catch (Exception e)
				{
					//offline pull failed
					System.Diagnostics.Debug.WriteLine(e.Message);
				}
			}
		}

		public async Task Initialize()
		{
			// Returns at once when there is no client or the table already exists, so after the
			// first success later calls do nothing.
			if (_cloudService.Client == null || Table != null)
			{
				return;
			}
			await _cloudService.Lock.WaitAsync();
			try
			{
				Table = _cloudService.GetSyncTable<T>();
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				return;
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		/// <summary>
		/// Each status is handled on its own. A 412 copies the server version into the local item
		/// and replaces the pending operation's item with the server result. A 401 logs out, and a
		/// 409 drops the local change. Errors with other statuses are left as they are.
		/// </summary>
		protected virtual async Task ResolveConflictAsync(MobileServiceTableOperationError error)
		{
			if (error.Status == HttpStatusCode.PreconditionFailed)
			{
				error.Item["version"] = error.Result["version"];
				try
				{
					await error.UpdateOperationAsync(error.Result);
				}
				catch (Exception) { }
			}

			if (error.Status == HttpStatusCode.Unauthorized && AuthenticationDelegatingHandler.Instance != null)
			{
				AuthenticationDelegatingHandler.Instance.Logout();
			}

			if (error.Status == HttpStatusCode.Conflict)
			{
				// A conflict occurs when only the client or only the server sends updates, 
				//  the client is trying to modify an orphaned record on the client or the 
				//  server has rejected the client request.
				await error.CancelAndDiscardItemAsync();
			}
		}

		/// <summary>
		/// Returns an empty list when the client or table is missing or the query throws, so
		/// callers cannot tell an empty table from a failed read.
		/// </summary>
		public virtual async Task<List<T>> GetItemsAsync()
		{
			if (_cloudService.Client == null)
			{
				return new List<T>();
			}
			await Initialize();
			if (Table == null)
			{
				return new List<T>();
			}

			await _cloudService.Lock.WaitAsync();
			try
			{
				return await Table.ToListAsync();
			}
			catch (Exception)
			{
				return new List<T>();
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		public virtual async Task<List<T>> GetItemsWhereAsync(Expression<Func<T, bool>> predicate)
		{
			if (_cloudService.Client == null)
			{
				return new List<T>();
			}
			await Initialize();
			if (Table == null)
			{
				return new List<T>();
			}

			await _cloudService.Lock.WaitAsync();
			try
			{
				// The predicate is turned into a query over the local store and run while Lock is
				// held.
				return await Table.Where(predicate).ToListAsync();
			}
			catch (Exception)
			{
				return new List<T>();
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}
	}
}
