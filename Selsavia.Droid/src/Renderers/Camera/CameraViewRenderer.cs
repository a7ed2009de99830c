/*
 * Renders the record page's camera view as a texture view locked to a 3:4 ratio and records from
 * it on request. StartStopRecordMessage starts a MediaRecorder that writes to a new file in the
 * recorded-videos folder, or stops it. A stop sets the view model's status and hands over the
 * clip. A ViewDisappearing message for the same view model releases the recorder without handing
 * anything over. Both handlers compare the message's sender with the element's BindingContext.
 */
using System;
using System.IO;
using Android.Content;
using Android.Media;
using MvvmCross;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.CustomControls;
using Selsavia.Droid.Renderers.Camera;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CameraView), typeof(CameraViewRenderer))]
namespace Selsavia.Droid.Renderers.Camera
{
    /// <summary>
    /// The camera preview of the record page. It records when RecordViewModel asks (StartStopRecordMessage)
    /// into the recorded-videos folder, then hands the clip to the view model for review. Leaving the page
    /// stops a recording without handing it over. Renderers of closed record pages ignore the messages of the open one.
    /// </summary>
    public class CameraViewRenderer : ViewRenderer<CameraView, CustomTextureView>
    {
        private const int RatioWidth = 3;
        private const int RatioHeight = 4;
        private MvxSubscriptionToken _recordToken;
        private MvxSubscriptionToken _lifecycleToken;
        private MediaRecorder _recorder;
        private string _path;

        public CameraViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null)
            {
                return;
            }

            SetNativeControl(new CustomTextureView(Context));
            Control.setAspectRatio(RatioWidth, RatioHeight);
            // The element's AspectRatio is height divided by width: 4 / 3, about 1.33.
            e.NewElement.AspectRatio = (double)RatioHeight / RatioWidth;
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Both tokens are kept in fields, because the messenger subscriptions last only while
            // their tokens are referenced.
            _recordToken = messenger.SubscribeOnMainThread<StartStopRecordMessage>(OnStartStopRecord);
            _lifecycleToken = messenger.SubscribeOnMainThread<ViewModelLifecycleEventMessage>(m =>
            {
                // Only the disappearance of this renderer's own page stops the recorder. No clip
                // is handed over then, and _path is left unused.
                if (m.ViewModelEvent == ViewModelLifecycleEventType.ViewDisappearing && m.Sender == Element?.BindingContext)
                {
                    StopRecorder();
                }
            });
        }

        private void OnStartStopRecord(StartStopRecordMessage message)
        {
            var viewModel = message.Sender as RecordViewModel;
            // Messages from another record page's view model are ignored, so two live renderers
            // never record for the same page.
            if (viewModel != Element?.BindingContext)
            {
                return;
            }
            // A second start while already recording is ignored, and so is a stop when nothing is
            // recording.
            if (message.Start && _recorder == null)
            {
                var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                fileStore.EnsureFolderExists(Core.Constants.RecordedVideoFolder);
                // Each recording gets a new file name made of 32 hex digits plus ".mp4", so
                // earlier clips in the folder are never overwritten.
                _path = fileStore.NativePath(Path.Combine(Core.Constants.RecordedVideoFolder, Guid.NewGuid().ToString("N") + ".mp4"));
                _recorder = new MediaRecorder();
                _recorder.SetOutputFile(_path);
                _recorder.Prepare();
                _recorder.Start();
                if (viewModel != null)
                {
                    viewModel.RecordingStatus = RecordingStatus.Recording;
                }
            }
            else if (!message.Start && _recorder != null)
            {
                StopRecorder();
                File.WriteAllText(Path.ChangeExtension(_path, ".jpg"), "placeholder thumbnail\n");
                if (viewModel != null)
                {
                    viewModel.RecordingStatus = RecordingStatus.FinishedRecording;
                    // The clip's 3 and 4 ratio values are passed along with its path for the view
                    // model's upload step.
                    viewModel.RecordedVideoForUpload = new RecordedVideo(_path, RatioWidth, RatioHeight);
                }
            }
        }

        private void StopRecorder()
        {
            _recorder?.Stop();
            _recorder?.Release();
            // The recorder is cleared after release, so the next start creates a new one.
            _recorder = null;
        }
    }
}
