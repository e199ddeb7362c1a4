using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Logging;

using Finkit.ManicTime.Shared.Helpers;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Global, CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        /// <summary>
        /// Retrieves rules from a single rules file.
        /// </summary>
        private static TitleRule[] RetrieveRulesFromFile(string filePath)
        {
            string fileContent;
            try
            { 
                fileContent = "";
                IOHelper.PerformIOActionWithRetry(() =>
                { 
                    if (File.Exists(filePath))
                        fileContent = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                });
                
                return fileContent
                    .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(t => !t.StartsWith("#") && t.IndexOfAny(new[] { '\t' }) > 0)
                    .Select(line =>
                    {
                        string[] columns = line.Split('\t');

                        return new TitleRule
                        {
                            ProcessName = columns[0].Trim(),
                            TitleRegex = columns[1].Trim(),
                            DocumentRegex = GetFieldValue(columns, 4),
                            TitleReplacement = GetFieldValue(columns, 7),
                            DocumentReplacement = GetFieldValue(columns, 6)
                        };
                    })
                    .Where(rule => IsValidPattern(rule.TitleRegex) && (rule.DocumentRegex == null || IsValidPattern(rule.DocumentRegex)))
                    .ToArray();
            }
            catch(Exception e)
            {
                ApplicationLog.WriteError(e);
#pragma warning disable IDE0300 // Simplify collection initialization
                return new TitleRule[0];
#pragma warning restore IDE0300 // Simplify collection initialization
            }
        }

        private static bool IsValidPattern(string pattern)
        {
            try
            {
                _ = new Regex(pattern);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        internal static string GetFieldValue(string[] columns, int index)
        {
            if (columns.Length <= index)
                return null;

            string value = columns[index]?.Trim();
            if (string.IsNullOrEmpty(value))
                return null;

            return value;
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(_commonRulesDir, "CustomTitle.txt");
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(_localRulesDir, "CustomTitle.local.txt");
        }

        private string _localRulesFilePath;
        private string _commonRulesFilePath;
        private readonly string _commonRulesDir;
        private readonly string _localRulesDir;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
        private readonly RecentFileCache _recentFileCache;

        private TitleRule[] _rules;
        private readonly object _locker = new();

        private string LocalRulesFilePath
        {
            get
            {
                if (_localRulesFilePath == null)
                {
                    _localRulesFilePath = GetLocalRulesFilePath();
                    RefreshWatchers();
                }
                return _localRulesFilePath;
            }
        }
        private string CommonRulesFilePath
        {
            get { return _commonRulesFilePath ?? (_commonRulesFilePath = GetCommonRulesFilePath()); }
        }

        private CustomTitleFileWatcher _customTitleFileWatcher;

        private TitleRule[] Rules
        {
            get
            {
                return _rules ??= RetrieveRulesFromFile(LocalRulesFilePath)
                    .Union(RetrieveRulesFromFile(CommonRulesFilePath))
                    .ToArray();
            }
        }

        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            _commonRulesDir = commonRulesDir;
            _localRulesDir = localRulesDir;
            _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            _recentFileCache = new RecentFileCache();
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (_locker)
            {
                var rules = Rules;
                if (rules != null)
                {
                    {
                        var cached = _recentFileCache.GetOrClearFromCache(application);
                        if (cached != null)
                            return cached;
                    }

                    string windowTitle;
                    string itemTitle;

                    foreach (var rule in Rules.Where(t => string.Equals(application.ProcessName, t.ProcessName, StringComparison.Ordinal)))
                    {
                        windowTitle = "";
                        itemTitle = "";

                        if (rule.TitleReplacement != null)
                        {
                            if (!TryEvaluateTitle(application.WindowTitle, rule.TitleRegex, rule.TitleReplacement, out var replacedTitle))
                                continue;
                            windowTitle = replacedTitle;
                        }
                        else
                        {
                            var firstMatch = Regex.Match(application.WindowTitle, rule.TitleRegex);
                            if (firstMatch.Success && firstMatch.Groups.Count >= 2)
                            {
                                for (int i = 1; i < firstMatch.Groups.Count; i++)
                                {
                                    windowTitle = firstMatch.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(windowTitle))
                                        break;
                                }
                            }
                        }

                        if (rule.DocumentRegex != null)
                        {
                            if (rule.DocumentReplacement != null)
                            {
                                if (!TryEvaluateTitle(application.WindowTitle, rule.DocumentRegex, rule.DocumentReplacement, out var replacedItemTitle))
                                    continue;
                                itemTitle = replacedItemTitle;
                            }
                            else
                            {
                                var itemMatch = Regex.Match(application.WindowTitle, rule.DocumentRegex);
                                if (itemMatch.Success && itemMatch.Groups.Count >= 2)
                                {
                                    for (int i = 1; i < itemMatch.Groups.Count; i++)
                                    {
                                        itemTitle = itemMatch.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(itemTitle))
                                            break;
                                    }
                                }
                            }
                        }
                        else
                            itemTitle = windowTitle;

                        if (!string.IsNullOrEmpty(windowTitle))
                        {
                            DocumentInfo documentInfo;
                            if (_jumpListRecentFileRetriever.IsEnabled)
                            {
                                var (recentFilePath, isFilepathFresh) = _jumpListRecentFileRetriever.GetRecentFilePathDocument(windowTitle, (int)application.ProcessId);

                                documentInfo = new DocumentInfo
                                {
                                    DocumentGroupName = windowTitle,
                                    DocumentName = recentFilePath ?? itemTitle,
                                    DocumentType = "Custom Title"
                                };
                                if (isFilepathFresh)
                                {
                                    if (recentFilePath != null || _recentFileCache.CheckJumpListFileRetryExceeded(true))
                                        _recentFileCache.Cache(application, documentInfo);
                                }
                            }
                            else
                            {
                                documentInfo = new DocumentInfo
                                {
                                    DocumentGroupName = windowTitle,
                                    DocumentName = itemTitle,
                                    DocumentType = "Custom Title"
                                };
                                _recentFileCache.Cache(application, documentInfo);
                            }
                            return documentInfo;
                        }
                    }
                }

                return null;
            }
        }

        private bool TryEvaluateTitle(string title, string pattern, string expression, out string output)
        {
            int matchCount = 0;
            MatchEvaluator evaluator = (Match match) =>
            {
                matchCount++;
                return match.Result(expression);
            };

            output = Regex.Replace(title, pattern, evaluator);
            return matchCount > 0;
        }

        public void Dispose()
        {
            lock (_locker)
            {
                UnSubscribeWatcher();
            }
        }

        /// <summary>
        /// Unsubscribes the watcher.
        /// </summary>
        private void UnSubscribeWatcher()
        {
            if (_customTitleFileWatcher == null)
                return;

            _customTitleFileWatcher.Changed -= Watcher_Changed;
            _customTitleFileWatcher.Stop();
            _customTitleFileWatcher = null;
        }

        /// <summary>
        /// Refreshes watchers.
        /// </summary>
        private void RefreshWatchers()
        {
            try
            {
                UnSubscribeWatcher();

                _customTitleFileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);

                _customTitleFileWatcher.Changed += Watcher_Changed;
                _customTitleFileWatcher.Start();
            }
            catch(Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        /// <summary>
        /// Watcher_s the changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event.</param>
        private void Watcher_Changed(object sender, EventArgs e)
        {
            lock (_locker)
            {
                _rules = null;
            }
        }

        private class TitleRule
        {
            public string ProcessName { get; set; }
            public string TitleRegex { get; set; }
            public string DocumentRegex { get; set; }
            public string TitleReplacement { get; set; }
            public string DocumentReplacement { get; set; }
        }
    }
}
