/*
 * Checks runtime permissions through the Plugin.Permissions cross-platform API and requests them
 * when needed, answering true or false for each feature. Every method follows the same pattern:
 * read the current status, request only if it is not already granted, and mark failure if the
 * request is not granted. Some methods cover one permission and others cover two in a fixed order.
 * Any exception turns the answer into false.
 */
using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Selsavia.Core.Services
{
    public class CheckPermission : ICheckPermission
    {
        /// <summary>
        /// Returns true only when both camera and microphone end up granted. A camera denial does
        /// not stop the microphone request, so the user may see both prompts.
        /// </summary>
        public async Task<bool> Check()
        {
            bool permissionGranted = true;
            // Any exception from the plugin yields false, even if a permission was granted before
            // it was thrown.
            try
            {
                var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                // Requesting only when the status is not already Granted avoids prompting for a
                // permission the user already gave.
                if (statusCamera != PermissionStatus.Granted)
                {
                    var rs = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    if (rs != PermissionStatus.Granted)
                    {
                        permissionGranted = false;
                    }
                }

                var statusMicrophone = await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>();
                if (statusMicrophone != PermissionStatus.Granted)
                {
                    var rs = await CrossPermissions.Current.RequestPermissionAsync<MicrophonePermission>();
                    if (rs != PermissionStatus.Granted)
                    {
                        permissionGranted = false;
                    }
                }

  
            }
            catch (Exception ex)
            {
                //An error occurred while checking access
                permissionGranted = false;
            }

            return permissionGranted;
        }

        /// <summary>
        /// Reports storage access and asks once if it is not granted yet. Returns false on denial
        /// or on any exception.
        /// </summary>
        public async Task<bool> CheckStorageAllowed()
        {
            bool permissionGranted = true;

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    var rs = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    if (rs != PermissionStatus.Granted)
                    {
                        permissionGranted = false;
                    }
                }


            }
            catch (Exception ex)
            {
                //An error occurred while checking access
                permissionGranted = false;
            }
            return permissionGranted;
        }

        /// <summary>
        /// Runs the same check for photo-library access. A status other than Granted followed by a
        /// denied request returns false.
        /// </summary>
        public async Task<bool> CheckPickPhotoAllowed()
        {
            bool permissionGranted = true;

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (status != PermissionStatus.Granted)
                {
                    var rs = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                    if (rs != PermissionStatus.Granted)
                    {
                        permissionGranted = false;
                    }
                }

            }
            catch (Exception ex)
            {
                //An error occurred while checking access
                permissionGranted = false;
            }

            return permissionGranted;
        }

        /// <summary>
        /// Asks for storage first, then camera. The camera is still requested after a storage
        /// denial, and true requires both to be granted.
        /// </summary>
        public async Task<bool> CheckCameraAllowed()
        {
            bool permissionGranted = true;

            try
            {
                var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (statusStorage != PermissionStatus.Granted)
                {
                    var rs = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    if (rs != PermissionStatus.Granted)
                    {
                        permissionGranted = false;
                    }
                }

                var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                if (statusCamera != PermissionStatus.Granted)
                {
                    var rs = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    if (rs != PermissionStatus.Granted)
                    {
                        permissionGranted = false;
                    }
                }
            }
            catch (Exception ex)
            {
                permissionGranted = false;
            }
            return permissionGranted;
        }
    }
}
