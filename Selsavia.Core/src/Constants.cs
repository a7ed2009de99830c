/*
 * Every backend address is built from one base URL, read once from the SELSAVIA_BACKEND_URL
 * environment variable when the type is first used, with a local default. Only the fixed suffixes
 * differ between the addresses.
 */
using System;

namespace Selsavia.Core
{
    /// <summary>
    /// Addresses and names of the app's outside services; all point at this machine's stand-ins.
    /// </summary>
    public static class Constants
    {
        public static readonly string AppServiceUrl = (Environment.GetEnvironmentVariable("SELSAVIA_BACKEND_URL") ?? "http://localhost:5080").TrimEnd('/');
        public static readonly string LogicAppUrl = AppServiceUrl + "/logicapp/";
        public static readonly string SharingWebPageUrl = AppServiceUrl + "/share/";
        public static readonly string ChangePasswordLink = AppServiceUrl + "/password/reset";
        public static readonly string AzureRedirectUrl = AppServiceUrl + "/password/done";

        // Azurite's development storage account (its well-known key signs the SAS on the device).
        public const string BlobStorageConnectionString = "UseDevelopmentStorage=true";

        /// <summary>
        /// These are bare folder names, not paths.
        /// </summary>
        public const string BibleLibraryCacheFolderName = "BibleLibraryCache";
        public const string PassageCacheFolderName = "PassageCache";
        public const string RecordedVideoFolder = "RecordedVideos";
        public const string DownloadedVideoFolder = "DownloadedVideos";

        public const double BiblePassageOffsetForTesters_Days = 1;

        public const string NotificationHubName = "selsavia-hub";
        public const string NotificationHubEndpoint = "Endpoint=sb://localhost/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=placeholder";

        public const string AppCenterIOSApp = "";
        public const string AppCenterAndroidApp = "";

        public static class GenericConstants
        {
            /// <summary>
            /// This is settable static state shared by every reader. It starts as "en-US" until
            /// something assigns it.
            /// </summary>
            public static string CurrentLanguage { get; set; } = "en-US";
        }
    }
}
