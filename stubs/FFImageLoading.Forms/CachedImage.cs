// Stand-in for Xamarin.FFImageLoading.Forms (not the real library): CachedImage is a Forms Image that loads its
// source when it is set: an http(s) source is fetched (retried RetryCount times, RetryDelay ms apart), a file
// path must exist, a bundled resource name is taken as present. It raises DownloadStarted, then Success or
// Error, then Finish, as the real control does.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading
{
    public static class ImageService
    {
        private static readonly HttpClient _http = new HttpClient();

        // Returns the size in bytes of what was loaded; throws when the source cannot be loaded.
        public static async Task<long> LoadAsync(ImageSource source, int retryCount, int retryDelay)
        {
            switch (source)
            {
                case UriImageSource uri:
                    for (int attempt = 0; ; attempt++)
                    {
                        try
                        {
                            var bytes = await _http.GetByteArrayAsync(uri.Uri);
                            return bytes.LongLength;
                        }
                        catch (HttpRequestException) when (attempt < retryCount)
                        {
                            await Task.Delay(retryDelay);
                        }
                    }
                case FileImageSource file when Path.IsPathRooted(file.File):
                    return new FileInfo(file.File).Length;
                default:
                    return 0;
            }
        }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheStrategy
    {
        Memory,
        Disk,
        All
    }
}

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }

        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(long size)
            {
                Size = size;
            }

            public long Size { get; }
        }

        public class DownloadStartedEventArgs : EventArgs
        {
        }

        public class FinishEventArgs : EventArgs
        {
        }
    }

    public class CachedImage : Image
    {
        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);
        /// <summary>
        /// This stub stores DownsampleToViewSize, CacheDuration, FadeAnimationEnabled,
        /// InvalidateLayoutAfterLoaded and both placeholders but never reads them, so they change
        /// nothing; the real control uses them to fade in, downsample, expire cache entries and
        /// show placeholder images.
        /// </summary>
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage));
        public static readonly BindableProperty FadeAnimationEnabledProperty = BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);
        public static readonly BindableProperty InvalidateLayoutAfterLoadedProperty = BindableProperty.Create(nameof(InvalidateLayoutAfterLoaded), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        private int _loadId;

        public event EventHandler<CachedImageEvents.DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        public int RetryCount
        {
            get => (int)GetValue(RetryCountProperty);
            set => SetValue(RetryCountProperty, value);
        }

        public int RetryDelay
        {
            get => (int)GetValue(RetryDelayProperty);
            set => SetValue(RetryDelayProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public TimeSpan? CacheDuration
        {
            get => (TimeSpan?)GetValue(CacheDurationProperty);
            set => SetValue(CacheDurationProperty, value);
        }

        public bool FadeAnimationEnabled
        {
            get => (bool)GetValue(FadeAnimationEnabledProperty);
            set => SetValue(FadeAnimationEnabledProperty, value);
        }

        public bool InvalidateLayoutAfterLoaded
        {
            get => (bool)GetValue(InvalidateLayoutAfterLoadedProperty);
            set => SetValue(InvalidateLayoutAfterLoadedProperty, value);
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName && Source != null)
            {
                _ = LoadAsync(++_loadId);
            }
        }

        private async Task LoadAsync(int loadId)
        {
            ((IImageController)this).SetIsLoading(true);
            DownloadStarted?.Invoke(this, new CachedImageEvents.DownloadStartedEventArgs());
            try
            {
                // Nothing is cached here, so setting the same source again fetches or reads it
                // again; the real library answers repeats from its memory and disk caches.
                var size = await FFImageLoading.ImageService.LoadAsync(Source, RetryCount, RetryDelay);
                if (loadId == _loadId)
                {
                    Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(size));
                }
            }
            catch (Exception e)
            {
                if (loadId == _loadId)
                {
                    Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(e));
                }
            }
            if (loadId == _loadId)
            {
                ((IImageController)this).SetIsLoading(false);
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
            }
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
            {
                return null;
            }
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal)
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }
}

namespace FFImageLoading.Transformations
{
    // No transformation is used by the app; the namespace is imported.
    public interface ITransformation
    {
    }
}
