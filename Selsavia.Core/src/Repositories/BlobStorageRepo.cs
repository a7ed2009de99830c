/*
 * Uploads recorded videos and group icons to blob storage and reports video progress through the
 * messenger. BackgroundSafeUploadVideoAsync stores the stream and details in fields, starts the
 * long-running task service, then begins polling the video table for the processed record. The
 * parameterless UploadVideoAsync reads those same fields, so they must be set before it runs. The
 * two-argument UploadVideoAsync wraps the blob upload and the metadata post between a started and
 * an uploaded message, and the poll publishes processed messages. Both the video and icon uploads
 * get their container from GetContainer.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Selsavia.Core.Repositories
{
    public class BlobStorageRepo : IBlobStorageRepo
    {
        ILongRunningTaskService _longRunningTaskService;
        IMvxMessenger _messenger;
        ICloudService _cloudService;

        /// <summary>
        /// These hold the pending upload between BackgroundSafeUploadVideoAsync and the
        /// parameterless UploadVideoAsync. Each new background upload overwrites them, so only the
        /// latest stream and details are kept.
        /// </summary>
        Stream _videoStream;
        RecordedVideo _videoDetails;

        public BlobStorageRepo(IMvxMessenger messenger, ILongRunningTaskService longRunningTaskService, ICloudService cloudService)
        {
            _longRunningTaskService = longRunningTaskService;
            _messenger = messenger;
            _cloudService = cloudService;
        }

        public async Task BackgroundSafeUploadVideoAsync(Stream videoStream, RecordedVideo videoDetails)
        {
            _videoStream = videoStream;
            _videoDetails = videoDetails;

            //start the thread running, when it's ready it will kick off the Upload function
            await _longRunningTaskService.StartVideoUpload();

            //simultaneously wait for the video to be ready, and broadcast messages regarding progress
            WaitUntilVideoIsReady(videoDetails.Id);
        }

        public async Task UploadVideoAsync()
        {
            await UploadVideoAsync(_videoStream, _videoDetails);
        }

        public async Task UploadVideoAsync(Stream videoStream, RecordedVideo videoDetails)
        {
            bool succeeded = false;

            // The started message goes out before any work, and the uploaded message at the end is
            // published whether the work succeeded or failed, so each start is followed by exactly
            // one result.
            _messenger.Publish(new VideoUploadStartedMessage(this, videoDetails));

            try
            {
                // Rewinds the stream so the whole video is sent even if it was read before.
                // GetRecordedVideoStream, for example, returns its MemoryStream positioned at the
                // end after copying into it.
                videoStream.Position = 0;
                CloudBlobContainer container = GetContainer("incoming");
                // Creates the incoming container the first time; on later calls it already exists
                // and nothing changes.
                await container.CreateIfNotExistsAsync();

                // For the whole video upload, the client-side total time and the server timeout
                // are each capped at 120 seconds.
                BlobRequestOptions blobOptions = new BlobRequestOptions()
                {
                    MaximumExecutionTime = TimeSpan.FromSeconds(120),
                    ServerTimeout = TimeSpan.FromSeconds(120)
                };

                CloudBlockBlob blockBlob = container.GetBlockBlobReference(videoDetails.Filename);
                // The MIME type is built straight from the extension, so an extension of mp4 gives
                // video/mp4.
                blockBlob.Properties.ContentType = "video/" + videoDetails.FileExtension;
                // The empty access condition lets this upload overwrite any existing blob with the
                // same filename.
                await blockBlob.UploadFromStreamAsync(videoStream, AccessCondition.GenerateEmptyCondition(), blobOptions, new OperationContext());

                // Runs only after the blob upload finishes. Its response text is not inspected, so
                // only an exception here marks the upload as failed.
                string logicAppResponse = await UploadVideoMeta(videoDetails);

                succeeded = true;


            }
            catch (Exception ex)
            {
                // Any exception lands here, whether from the rewind, the container calls, the blob
                // upload or the metadata post. A blob that uploaded before the metadata post
                // failed is therefore still reported as not succeeded.
                succeeded = false;
            }

            _messenger.Publish(new VideoUploadedMessage(this, videoDetails, succeeded));
        }

        /// <summary>
        /// Posts the video's metadata as UTF-8 JSON to the base address itself, because the
        /// relative path is empty. PostAsync does not throw on an error status code, so the body is
        /// returned whatever the status, and only transport failures raise.
        /// </summary>
        async Task<string> UploadVideoMeta(RecordedVideo videoDetails)
        {
            var c = new HttpClient();
            c.BaseAddress = new Uri(Constants.LogicAppUrl);

            var content = new StringContent(JsonConvert.SerializeObject(videoDetails.VideoMetaData), Encoding.UTF8, "application/json");
            var response = await c.PostAsync("", content);
            string jsonResponse = await response.Content.ReadAsStringAsync();

            return jsonResponse;
        }

        private CloudBlobContainer GetContainer(string folderName)
        {
            // The connection string is parsed on every call. Getting a container reference makes
            // no network call, which is why callers still run CreateIfNotExistsAsync.
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(Constants.BlobStorageConnectionString);
            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();

            return blobClient.GetContainerReference(folderName);
        }

        private async Task WaitUntilVideoIsReady(string videoId)
        {
            // The poll waits 5 seconds, then reads the record and sleeps 5 seconds each round
            // until 10 minutes have passed since the stopwatch started. With instant reads that
            // gives about 119 reads, at roughly 5, 10 … 595 seconds.
            TimeSpan maxTotalTimeToWait = new TimeSpan(0, 10, 0);
            int timeBetweenRetries = 5000;
            TimeSpan timeBeforeCheckingIfReady = new TimeSpan(0, 0, 5);


            // Makes sure the message for a record without an HLS uri is published only once,
            // however many rounds see that record.
            Boolean awaitingGifMp3Jpg = true;

            //also log the time we've spent waiting for the video
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            //preare cloud table for regularly checking if it's ready
            ICloudTable<VideoDetail> videoTable = _cloudService.GetTable<VideoDetail>();


            await Task.Delay(timeBeforeCheckingIfReady);
            while (stopwatch.Elapsed < maxTotalTimeToWait)
            {
                try
                {
                    // A read that throws is caught below, and the loop tries again after the next
                    // delay.
                    VideoDetail videoDetail = await videoTable.ReadItemAsync(videoId);

                    //when the code is fully deployed, we don't need to worry about this - we can literally just wait until we get a result with an HLS uri
                    //HOWEVER, currently the GIF/mp3 stuff is deployed and not HLS, so we need to return the GIF as soon as that's available
                    if (videoDetail != null)
                    {
                        if (videoDetail.Id == videoId)
                        {
                            // If the first matching read already has an HLS uri, this branch is
                            // skipped and only the final message below is published.
                            if (videoDetail.HslUri == null && awaitingGifMp3Jpg)
                            {
                                _messenger.Publish(new VideoProcessedMessage(this, videoDetail, true));
                                awaitingGifMp3Jpg = false;
                            }

                            if (videoDetail.HslUri != null)
                            {
                                _messenger.Publish(new VideoProcessedMessage(this, videoDetail, true));
                                stopwatch.Stop();
                                return;
                            }
                        }  
                    }
                }
                catch (Exception ex)
                {

                }

                await Task.Delay(timeBetweenRetries);
            }

            // Reached only when time runs out. A subscriber that already got the early no-HLS
            // message also receives this failure message, which carries a null detail.
            _messenger.Publish(new VideoProcessedMessage(this, null, false));
        }

        public async Task<string> UploadGroupIconAsync(Stream stream, string fileExtension)
        {
            try
            {
                //blob corruption occurs if you don't reset the stream position as it was left once being used in a decoder
                stream.Position = 0;

                CloudBlobContainer container = GetContainer("groupicons");
                await container.CreateIfNotExistsAsync();

                BlobRequestOptions blobOptions = new BlobRequestOptions()
                {
                    MaximumExecutionTime = TimeSpan.FromSeconds(30),
                    ServerTimeout = TimeSpan.FromSeconds(30)
                };

                // A fresh GUID name keeps uploads from overwriting each other; an extension of png
                // gives a name of the form <guid>.png stored as image/png.
                var uniqueName = Guid.NewGuid().ToString() + "." + fileExtension;

                CloudBlockBlob blockBlob = container.GetBlockBlobReference(uniqueName);
                blockBlob.Properties.ContentType = "image/" + fileExtension;

                // Grants read-only access that expires ten years after this call.
                var policy = new SharedAccessBlobPolicy()
                {
                    SharedAccessExpiryTime = DateTime.UtcNow.AddYears(10),
                    Permissions = SharedAccessBlobPermissions.Read,
                };

                //there's things you can do with CDN caching, but for now, this will do the job
                var sas = (blockBlob.Uri?.ToString() ?? "") + blockBlob.GetSharedAccessSignature(policy);

                // The upload happens after the URL was built. Building the URL needs no network
                // call, because the signature is computed on the client.
                await blockBlob.UploadFromStreamAsync(stream, AccessCondition.GenerateEmptyCondition(), blobOptions, new OperationContext());


                return sas;
            }
            catch (Exception ex)
            {
                // Any failure returns null instead of the URL, including a failed upload after the
                // URL was already built.
                return null;
            }
        }
    }
}
