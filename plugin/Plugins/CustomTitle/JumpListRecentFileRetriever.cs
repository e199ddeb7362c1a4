using JumpList.Automatic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Finds the path of a window's file in the applications' automatic-destination jump lists.
    /// </summary>
    public class JumpListRecentFileRetriever
    {
        private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _jumpLists = new();
        private readonly object _locker = new();

        public bool IsEnabled { get; private set; }

        public void SetIsEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// The most recent jump-list entry whose file name stands in the window title, and whether its
        /// jump list was written since the process started (no entry counts as fresh, so that the caller retries).
        /// </summary>
        public (string recentFilePath, bool isFilepathFresh) GetRecentFilePathDocument(string windowTitle, int processId)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Microsoft", "Windows", "Recent", "AutomaticDestinations");
            if (!Directory.Exists(folder))
                return (null, true);

            DestListEntry recent = null;
            DateTime recentWritten = default;
            lock (_locker)
            {
                foreach (var file in Directory.GetFiles(folder, "*.automaticDestinations-ms"))
                {
                    var written = File.GetLastWriteTime(file);
                    if (!_jumpLists.TryGetValue(file, out var jumpList) || jumpList.Timestamp != written)
                        _jumpLists[file] = jumpList = new AutomaticDestinationWithTimestamp(new AutomaticDestination(file), written);

                    foreach (var entry in jumpList.AutomaticDestination.DestListEntries)
                    {
                        var fileName = Path.GetFileName(entry.Path);
                        if (fileName.Length > 0 && windowTitle.Contains(fileName, StringComparison.OrdinalIgnoreCase)
                            && (recent == null || entry.LastModified > recent.LastModified))
                        {
                            recent = entry;
                            recentWritten = written;
                        }
                    }
                }
            }

            if (recent == null)
                return (null, true);
            using var process = Process.GetProcessById(processId);
            return (recent.Path, recentWritten >= process.StartTime);
        }
    }
}
