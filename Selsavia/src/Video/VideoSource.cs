using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Selsavia.Converters;

namespace Selsavia.Video
{
    public abstract class VideoSource
    {
        public static VideoSource FromFile(string file) => new FileVideoSource { File = file };

        public static VideoSource FromUri(string uri) => new UriVideoSource { Uri = new Uri(uri) };

        /// <summary>
        /// A path that exists on disk is read as a file; anything else as a manifest resource of
        /// the given assembly (the caller's when null).
        /// </summary>
        public static VideoSource FromResource(string resource, Assembly assembly = null)
        {
            if (System.IO.File.Exists(resource))
            {
                return FromFile(resource);
            }
            assembly = assembly ?? Assembly.GetCallingAssembly();
            return new StreamVideoSource
            {
                Format = Path.GetExtension(resource).TrimStart('.'),
                Stream = token => Task.FromResult(assembly.GetManifestResourceStream(resource))
            };
        }

        /// <summary>
        /// Lets bindings hand a path or URL string to a Source property.
        /// </summary>
        public static implicit operator VideoSource(string source)
        {
            return string.IsNullOrWhiteSpace(source) ? null : (VideoSource)new VideoSourceConverter().ConvertFromInvariantString(source);
        }
    }

    public sealed class FileVideoSource : VideoSource
    {
        public string File { get; set; }
    }

    public sealed class UriVideoSource : VideoSource
    {
        public Uri Uri { get; set; }
    }

    public sealed class StreamVideoSource : VideoSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }

        public string Format { get; set; }

        public Task<Stream> GetStreamAsync(CancellationToken cancellationToken = default(CancellationToken)) => Stream(cancellationToken);
    }
}
