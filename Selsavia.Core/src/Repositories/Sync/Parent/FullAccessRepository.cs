/*
 * Adds write access and pushing to the read-only sync repository: inserts, updates and deletes go
 * to the local sync table, and PushAsync sends queued changes to the server. Each write and the
 * push first call Initialize and then hold the cloud service's Lock, so they do not run at the
 * same time as each other or as base-class reads that wait on the same lock. Push errors are
 * handled per item: a version mismatch adopts the server's version, and an unauthorized response
 * logs the user out.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories.Parent;
using Selsavia.Core.Utility;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Plugin.Connectivity;

namespace Selsavia.Core.Repositories.Sync.Parent
{
	public class FullAccessRepository<T> : ReadableRepository<T>, IFullAccessRepo<T> where T : TableData
	{
        public FullAccessRepository(ICloudService cs) : base(cs)
        {
        }

        protected override async Task ResolveConflictAsync(MobileServiceTableOperationError error)
		{
			await base.ResolveConflictAsync(error);
		}

		public virtual async Task PushAsync()
		{
			// Two client references are checked: the cloud service's client before Initialize and
			// ClientManager.Client after it. If either is null, the push ends without error.
			if (!CrossConnectivity.Current.IsConnected || (_cloudService.Client == null))
			{
				return;
			}

			await Initialize();
			if (ClientManager.Client == null)
			{
				return;
			}

			await _cloudService.Lock.WaitAsync();

			try
			{
				var c = new CancellationTokenSource();
				// The limit is 20000 ms, so a push still running after 20 seconds is cancelled and
				// the cancellation is only logged by the general catch below.
				c.CancelAfter(20000);
				await _cloudService.Client.SyncContext.PushAsync(c.Token);
			}
			catch (MobileServicePushFailedException e)
			{
				if (e.PushResult != null && e.PushResult.Errors.Count > 0)
				{
					foreach (var error in e.PushResult.Errors)
					{
						if (error.Status == HttpStatusCode.PreconditionFailed)
						{
							// On a 412 the local item takes the server's version.
							// CancelAndUpdateItemAsync then drops the pending operation and writes
							// that item to the local store, so the local copy carries the version
							// the server holds.
							error.Item["version"] = error.Result["version"];
							try
							{
								await error.CancelAndUpdateItemAsync(error.Item);
							}
							catch (Exception exception)
							{
								System.Diagnostics.Debug.WriteLine("MobileServicePushFailedException:" + exception);
							}
						}

						if (error.Status == HttpStatusCode.Unauthorized && AuthenticationDelegatingHandler.Instance != null)
						{
							AuthenticationDelegatingHandler.Instance.Logout();
						}
					}

					// Returns once every error has been handled; the finally block still releases
					// the lock.
					return;
				}
			}
			catch (MobileServiceInvalidOperationException)
			{
				//Has happened when Restore is called immediately after login. We should log in again in this instance
				AuthenticationDelegatingHandler.Instance.Logout();

				// After logging out, the push is tried once more, and a second failure is only
				// logged.
				try
				{
					//Login may not have updated client credentials
					var c = new CancellationTokenSource();
					c.CancelAfter(20000);
					await _cloudService.Client.SyncContext.PushAsync(c.Token);
				}
				catch (Exception ex)
				{
					//offline push failed
					System.Diagnostics.Debug.WriteLine("Exception:" + ex);
				}
			}
			catch (Exception ex)
			{
				//offline push failed
				System.Diagnostics.Debug.WriteLine("Exception:" + ex);
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		/// <summary>
		/// Purges this type's rows from the local store using an empty query id and a 20-second
		/// limit. Unlike the writes, it does not take Lock, and any failure is only written to
		/// debug output.
		/// </summary>
		public async Task RestoreAsync()
		{
			if (!CrossConnectivity.Current.IsConnected)
			{
				return;
			}

			if (ClientManager.Client == null)
			{
				return;
			}

			try
			{
				await Initialize();

				var c = new CancellationTokenSource();
				c.CancelAfter(20000);

				await Table.PurgeAsync<T>(string.Empty, Table.CreateQuery(), c.Token);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
		}

		public virtual async Task InsertAsync(T item)
		{
			try
			{
				// Initialize takes Lock itself, so it runs before this method's WaitAsync. When
				// ClientManager.Client is null, the early return still passes through finally and
				// releases the lock.
				await Initialize();
				await _cloudService.Lock.WaitAsync();
				if (ClientManager.Client == null)
				{
					return;
				}

				await Table.InsertAsync(item);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Exception:" + e);
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		public virtual async Task UpdateAsync(T item)
		{
			try
			{
				// Same order as InsertAsync: the change lands in the local table and reaches the
				// server only when a push runs.
				await Initialize();
				await _cloudService.Lock.WaitAsync();
				if (ClientManager.Client == null)
				{
					return;
				}

				await Table.UpdateAsync(item);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Exception:" + e);
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}

		public async Task DeleteAsync(T item)
		{
			try
			{
				// Same order as InsertAsync; a failure is only written to debug output, so the
				// caller cannot tell whether the row was removed.
				await Initialize();
				await _cloudService.Lock.WaitAsync();
				if (ClientManager.Client == null)
				{
					return;
				}

				await Table.DeleteAsync(item);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Exception:" + e);
			}
			finally
			{
				_cloudService.Lock.Release();
			}
		}
	}
}
