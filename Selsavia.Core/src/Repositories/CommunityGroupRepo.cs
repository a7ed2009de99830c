/*
 * Reads and changes community groups and their members through named custom API calls on the cloud
 * client, and keeps the latest invitation group id in memory. Each network method follows the same
 * order: check the input, return early when offline or without a client, call Initialize, take the
 * cloud service's shared Lock, make the call, and release the Lock in finally. Initialize takes
 * and releases that same Lock itself, so callers run it before taking the Lock rather than while
 * holding it. Methods that change data publish a refresh-list message after a successful call, so
 * list subscribers reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Plugin.Messenger;
using Plugin.Connectivity;

namespace Selsavia.Core.Repositories
{
    public class CommunityGroupRepo : ICommunityGroupRepo
    {
        /// <summary>
        /// Initialize fills this once; after that, a non-null value makes later Initialize calls
        /// return at once.
        /// </summary>
        private ICloudTable<CommunityGroup> _communityGroupTable;
        ICloudService _cloudService;
        /// <summary>
        /// Holds only the most recent invitation id. Setting a new one replaces it, and
        /// ClearInvitationGroupId sets it back to null.
        /// </summary>
        private string _latestCommunityGroupInvitationId;
        IMvxMessenger _mvxMessenger;


        public CommunityGroupRepo(ICloudService cloudService,  IMvxMessenger mvxMessenger)
        {
            _cloudService = cloudService;
            _mvxMessenger = mvxMessenger;

        }

        public async Task Initialize()
        {
            // This check happens before the Lock is taken, so the common already-initialised case
            // costs no wait.
            if (_cloudService.Client == null || _communityGroupTable != null)
                return;

            await _cloudService.Lock.WaitAsync();
            try
            {
                _communityGroupTable = _cloudService.GetTable<CommunityGroup>();
            }
            catch (Exception ex)
            {
                // A failure leaves the table null, so the next call tries again; finally still
                // releases the Lock.
                return;
            }
            finally
            {
                _cloudService.Lock.Release();
            }
        }

        public async Task<List<CommunityGroup>> GetUsersCommunityGroups()
        {
            // Null-conditional access turns a missing cloud service or user into an empty id, and
            // an empty id yields an empty list rather than null.
            string userId = _cloudService?.LoggedUser?.Id;
            List<CommunityGroup> comGroups = new List<CommunityGroup>();

            if (!String.IsNullOrEmpty(userId))
            {
                // Being offline or having no client returns null, unlike the empty list returned
                // when there is no user, so callers must handle both results.
                if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                    return null;

                await Initialize();

                // The Lock is taken before the try, so finally always has a Lock to release and no
                // lockTaken flag is needed.
                await _cloudService.Lock.WaitAsync();
                try
                {
                    // Each DTO from the API is converted in turn. Any failure is caught below, and
                    // the method still returns the list with whatever groups were added before the
                    // failure.
                    foreach (var DTO in await _cloudService.Client.InvokeApiAsync<List<CommunityGroupDTO>>("CommunityGroupList", HttpMethod.Post, new Dictionary<string, string> { { "userId", userId } }))
                        comGroups.Add(new CommunityGroup(DTO));
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    _cloudService.Lock.Release();
                }
            }
            return comGroups;
        }

        public async Task<CommunityGroup> GetCommunityGroupById(string id)
        {
            CommunityGroup comGroup = null;

            if (!String.IsNullOrEmpty(id))
            {
                // The lockTaken flag stops finally from releasing a Lock this call never acquired,
                // as happens when it returns early while offline or when Initialize throws.
                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return null;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // Any failure leaves comGroup null, which is the same result as an empty id or
                    // being offline.
                    CommunityGroupDTO DTO = await _cloudService.Client.InvokeApiAsync<CommunityGroupDTO>("CommunityGroup", HttpMethod.Post, new Dictionary<string, string> { { "communityGroupId", id } });

                    comGroup = new CommunityGroup(DTO);
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }
            return comGroup;
        }

        public async Task<List<CommunityGroup>> GetCommunityGroupByNameSearch(string searchString)
        {
            List<CommunityGroup> comGroups = new List<CommunityGroup>();

            if (!String.IsNullOrEmpty(searchString))
            {
                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return null;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // Uses the same endpoint as GetUsersCommunityGroups, but sends a searchString
                    // parameter instead of userId. An empty search gives an empty list, while
                    // being offline gives null.
                    foreach (var DTO in await _cloudService.Client.InvokeApiAsync<List<CommunityGroupDTO>>("CommunityGroupList", HttpMethod.Post, new Dictionary<string, string> { { "searchString", searchString } }))
                        comGroups.Add(new CommunityGroup(DTO));

                }
                catch (Exception ex)
                {

                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }
            return comGroups;
        }

        public async Task<CommunityGroup> SaveNewCommunityGroup(CommunityGroup newCommunityGroup)
        {
            if (newCommunityGroup.GroupMembers != null)
            {
                // The check passes when any member is an owner with a non-empty UserId. An owner
                // plus two other members passes, an empty list fails, and a null list skips the
                // check entirely.
                if (!newCommunityGroup.GroupMembers.Any(cgm => cgm.IsOwner == true && !String.IsNullOrEmpty(cgm.UserId)))
                {
                    Crashes.TrackError(new NotImplementedException("new community groups cannot have members (apart from the owner) - members must be added later"));
                    return null;
                }
            }

            CommunityGroup returnedNewCommGroup = null;

            if (newCommunityGroup != null)
            {
                CommunityGroupDTO newDTO = new CommunityGroupDTO(newCommunityGroup);

                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return returnedNewCommGroup;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // The DTO the server returns, not the one that was sent, becomes the result.
                    CommunityGroupDTO returnedNewDTO = await _cloudService.Client.InvokeApiAsync<CommunityGroupDTO, CommunityGroupDTO>("PostNewCommunityGroup", newDTO, HttpMethod.Post, null);
                    returnedNewCommGroup = new CommunityGroup(returnedNewDTO);
                }
                catch (Exception ex)
                {
                    // An error returns null without publishing the refresh message.
                    return returnedNewCommGroup;
                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }

            // Reached after a successful save, at which point the refresh message tells list
            // subscribers to reload.
            _mvxMessenger.Publish(new CommunityGroupRefreshListMessage(this));

            return returnedNewCommGroup;
        }

        public async Task<CommunityGroup> UpdateCommunityGroup(CommunityGroup communityGroup)
        {
            CommunityGroup returnedCommGroup = null;

            // A null group skips the call but still publishes the refresh message, then returns
            // null.
            if (communityGroup != null)
            {
                CommunityGroupDTO DTO = new CommunityGroupDTO(communityGroup);

                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return returnedCommGroup;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // Sent with PUT; the DTO the server returns becomes the result. The method
                    // returns null when offline or on any error.
                    CommunityGroupDTO returnedDTO = await _cloudService.Client.InvokeApiAsync<CommunityGroupDTO, CommunityGroupDTO>("UpdateCommunityGroup", DTO, HttpMethod.Put, null);

                    returnedCommGroup = new CommunityGroup(returnedDTO);
                }
                catch (Exception ex)
                {
                    return returnedCommGroup;
                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }

            _mvxMessenger.Publish(new CommunityGroupRefreshListMessage(this));

            return returnedCommGroup;
        }

        public async Task<bool> DeleteCommunityGroup(CommunityGroup communityGroup)
        {

            if (communityGroup != null)
            {
                CommunityGroupDTO DTO = new CommunityGroupDTO(communityGroup);

                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return false;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // The bool the API returns is discarded, so true from this method only means
                    // the call did not throw. A null group also returns true and publishes the
                    // refresh.
                    await _cloudService.Client.InvokeApiAsync<CommunityGroupDTO, bool>("DeleteCommunityGroup", DTO, HttpMethod.Delete, null);
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }
            
            _mvxMessenger.Publish(new CommunityGroupRefreshListMessage(this));

            return true;
        }

        /// <summary>
        /// This method is not async: it builds a membership for the logged-in user and hands back
        /// AddCommunityGroupMember's task directly. That method's null check, Lock handling and
        /// refresh message therefore apply here too.
        /// </summary>
        public Task<CommunityGroupMember> JoinCommunityGroup(CommunityGroup communityGroup)
        {
            CommunityGroupMember newMember = new CommunityGroupMember()
            {
                CommunityGroupId = communityGroup.Id,
                UserId = _cloudService.LoggedUser.Id
            };

            this.LogEvent("CommunityGroups_Joined");

            return AddCommunityGroupMember(newMember);
        }

        public async Task<CommunityGroupMember> AddCommunityGroupMember(CommunityGroupMember communityGroupMember)
        {
            CommunityGroupMember returnedCommGroupMember = null;

            if (communityGroupMember != null)
            {
                CommunityGroupMemberDTO DTO = new CommunityGroupMemberDTO(communityGroupMember);

                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return returnedCommGroupMember;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    CommunityGroupMemberDTO returnedDTO = await _cloudService.Client.InvokeApiAsync<CommunityGroupMemberDTO, CommunityGroupMemberDTO>("PostNewCommunityGroupMember", DTO, HttpMethod.Post, null);
                    returnedCommGroupMember = new CommunityGroupMember(returnedDTO);
                }
                catch (Exception ex)
                {
                    return returnedCommGroupMember;
                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }

            _mvxMessenger.Publish(new CommunityGroupRefreshListMessage(this));

            return returnedCommGroupMember;
        }

        public async Task<CommunityGroupMember> UpdateCommunityGroupMember(CommunityGroupMember communityGroupMember)
        {
            CommunityGroupMember returnedCommGroupMember = null;

            if (communityGroupMember != null)
            {
                CommunityGroupMemberDTO DTO = new CommunityGroupMemberDTO(communityGroupMember);

                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return returnedCommGroupMember;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // Follows the same pattern as UpdateCommunityGroup: PUT, with the returned DTO
                    // becoming the result, and null when offline or on error.
                    CommunityGroupMemberDTO returnedDTO = await _cloudService.Client.InvokeApiAsync<CommunityGroupMemberDTO, CommunityGroupMemberDTO>("UpdateCommunityGroupMember", DTO, HttpMethod.Put, null);

                    returnedCommGroupMember = new CommunityGroupMember(returnedDTO);
                }
                catch (Exception ex)
                {
                    return returnedCommGroupMember;
                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }

            _mvxMessenger.Publish(new CommunityGroupRefreshListMessage(this));

            return returnedCommGroupMember;
        }

        public async Task<bool> DeleteCommunityGroupMember(CommunityGroupMember communityGroupMember)
        {
            if (communityGroupMember != null)
            {
                CommunityGroupMemberDTO DTO = new CommunityGroupMemberDTO(communityGroupMember);

                bool lockTaken = false;
                try
                {
                    if (!CrossConnectivity.Current.IsConnected || _cloudService.Client == null)
                        return false;

                    await Initialize();

                    await _cloudService.Lock.WaitAsync();
                    lockTaken = true;

                    // As with DeleteCommunityGroup, the API's bool is ignored, and a null member
                    // still returns true and publishes the refresh.
                    await _cloudService.Client.InvokeApiAsync<CommunityGroupMemberDTO, bool>("DeleteCommunityGroupMember", DTO, HttpMethod.Delete, null);
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    if (lockTaken)
                        _cloudService.Lock.Release();
                }
            }
            
            _mvxMessenger.Publish(new CommunityGroupRefreshListMessage(this));

            return true;
        }

        /// <summary>
        /// Stores the id and also publishes it in the message, so subscribers get it without
        /// calling GetInvitationCommunityGroupId. The task returned is already complete.
        /// </summary>
        public Task SetInvitationCommunityGroupId(string id)
        {
            _latestCommunityGroupInvitationId = id;
            _mvxMessenger.Publish(new CommunityGroupInvitationSetMessage(this) { id = id });
            this.LogEvent("CommunityGroups_ShareInvite_Received");
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns the last id that was set, or null before any is set or after
        /// ClearInvitationGroupId.
        /// </summary>
        public Task<string> GetInvitationCommunityGroupId()
        {
            return Task.FromResult(_latestCommunityGroupInvitationId);
        }

        /// <summary>
        /// Clears the id without publishing anything, so subscribers are not told that the
        /// invitation is gone.
        /// </summary>
        public Task ClearInvitationGroupId()
        {
            _latestCommunityGroupInvitationId = null;
            return Task.FromResult(true);
        }
    }
}
