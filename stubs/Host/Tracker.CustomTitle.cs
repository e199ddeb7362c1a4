// Host stand-in: the tracker's document cache and the IO retry helper that the window-title rules use.
using System;
using System.IO;
using System.Threading;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>A retriever's document kept for the window it was found for.</summary>
    public class DocumentCache
    {
        readonly ApplicationInfo application;
        readonly DocumentCacheOption option;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
        {
            this.application = application;
            Document = document;
            this.option = option;
        }

        public DocumentInfo Document { get; }

        /// <summary>Whether the option keeps a document at all.</summary>
        public bool IsUpToDate() => option != DocumentCacheOption.None;

        /// <summary>The same process and window title.</summary>
        public bool IsMatch(ApplicationInfo other) =>
            other != null && other.ProcessName == application.ProcessName && other.ProcessId == application.ProcessId && other.WindowTitle == application.WindowTitle;
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        /// <summary>Runs the action, again after a short wait while it fails with an IOException (a file in use), at most five times.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
