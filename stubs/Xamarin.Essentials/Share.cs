// Stand-in for Xamarin.Essentials (not the real library): the share sheet and the browser. The device has no
// other apps, so what would be handed to them is printed as a console line and kept in Shared / Opened.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public ShareTextRequest()
        {
        }

        public ShareTextRequest(string text, string title)
        {
            Text = text;
            Title = title;
        }

        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// Not in Xamarin.Essentials: each request passed to RequestAsync is added here and never
        /// removed, so tests can read what the app shared.
        /// </summary>
        public static List<object> Shared { get; } = new List<object>();

        public static Task RequestAsync(ShareTextRequest request)
        {
            Record(request, $"Share text: title='{request.Title}' text='{request.Text}' uri='{request.Uri}'");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (!System.IO.File.Exists(request.File?.FullPath))
            {
                throw new System.IO.FileNotFoundException("Shared file not found", request.File?.FullPath);
            }
            Record(request, $"Share file: title='{request.Title}' file='{request.File.FullPath}'");
            return Task.CompletedTask;
        }

        private static void Record(object request, string line)
        {
            lock (Shared)
            {
                Shared.Add(request);
            }
            Console.WriteLine(line);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            var absolute = new Uri(uri, UriKind.Absolute);
            lock (Opened)
            {
                Opened.Add(absolute.ToString());
            }
            Console.WriteLine($"Browser ({launchMode}): {absolute}");
            return Task.FromResult(true);
        }
    }
}
