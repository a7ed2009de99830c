/*
 * Turns a stream video source into a local file path. The stream's contents are hashed with MD5 to
 * name a file in a MediaCache folder under the temp directory. That file is written only if
 * absent, and its path is returned. Other sources, or a null stream, give null.
 */
using Selsavia.Video;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Selsavia.Droid.SourceHandlers
{
    public sealed class StreamVideoSourceHandler : IVideoSourceHandler
    {
        public async Task<string> LoadVideoAsync(VideoSource source, CancellationToken cancellationToken = default(CancellationToken))
        {
            string path = null;

            if (source is StreamVideoSource streamVideoSource && streamVideoSource.Stream != null)
            {
                using (var stream = await streamVideoSource.GetStreamAsync(cancellationToken).ConfigureAwait(false))
                {
                    if (stream != null)
                    {
                        var fileName = GetFileName(stream, streamVideoSource.Format);
                        var directory = Path.Combine(Path.GetTempPath(), "MediaCache");
                        path = Path.Combine(directory, fileName);
                        // An existing file with this name holds the same content hash, so the copy
                        // is skipped and the cached path is reused.
                        if (!File.Exists(path))
                        {
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                            using (var tempFile = File.Create(path))
                            {
                                await stream.CopyToAsync(tempFile);
                            }
                        }
                    }
                }
            }

            return path;
        }

        private string GetFileName(Stream stream, string format)
        {
            // Hashing reads the stream to its end, so the position must go back to 0 before the
            // copy. Setting Position requires a seekable stream.
            var hash = MD5.Create().ComputeHash(stream);
            stream.Position = 0;

            // A 16-byte MD5 hash gives 24 Base64 characters ending in ==. Removing =, / and
            // backslash leaves at most 22, so a hash whose encoding has no / yields 22 characters
            // followed by _temp. and the format.
            return $"{Convert.ToBase64String(hash).Replace("=", string.Empty).Replace(@"\", string.Empty).Replace("/", string.Empty)}_temp.{format}";
        }
    }
}
