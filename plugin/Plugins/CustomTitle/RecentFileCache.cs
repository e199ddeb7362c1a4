using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    private CachedDocument? _candidate;

    public void Cache(ApplicationInfo applicationInfo, DocumentInfo? documentInfo)
    {
        // Only one candidate is kept; each call replaces the previous one.
        _candidate = new CachedDocument(applicationInfo, documentInfo, DocumentCacheOption.CancelAfterWindowClosing);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        var candidate = _candidate;
        // Ensure the candidate is not null
        if (candidate is null)
        {
            return null;
        }

        if (_candidate.MatchesApplication(applicationInfo))
        {
            return _candidate.Document;
        }
        else
        {
            _candidate = null;
        }
        
        // The retry count is reset only after a non-matching candidate is dropped, not when no
        // candidate was cached.
        _retryCount = 0;

        return null;
    }


    public int _retryCount = 0;

    /// <summary>
    /// The jumplist file was created by an external app and stored in the plugin data folder.
    /// There is a lag between the file save and the file read. 
    /// Due to this lag, the file was not always found by the retriever.
    /// The solution was a retry mechanism that read the file if it was not in the first attempt. 
    /// The first attempt retried the file read until some time out. 
    /// With slower system speed, the maximum retry had to be increase.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        // With incrementCounter false this only reads the current state.
        if (incrementCounter)
        {
            // Counting a retry also discards the cached candidate.
            _candidate = null;
            _retryCount++;
        }

        // Exceeded from the eighth increment on, when the count reaches 8.
        return _retryCount > 7;
    }

    /// <summary>
    /// A Candidate Document cached because the attempt to find the document using JumpListRetreiver was not found
    /// Like Excel UWP the jump list refers to just the file in skydrive not to the local version
    /// so the jump list retreiver fails
    /// The idea is to match on windowhandle, title and extension (with some exceptions)  
    /// </summary>
    internal class CachedDocument : DocumentCache
    {
        public CachedDocument(ApplicationInfo applicationInfo, DocumentInfo? documentInfo, DocumentCacheOption documentCacheOption) : base(
            applicationInfo, documentInfo, documentCacheOption)
        {
            WindowHandle = applicationInfo.WindowHandle;
        }

        public nint WindowHandle { get; set; }

        public bool MatchesApplication(ApplicationInfo applicationInfo)
        {
            // The window handle must be the same one captured at caching time before the inherited
            // match is tried.
            if (IsUpToDate() && applicationInfo.WindowHandle.Equals(WindowHandle))
            {
                return IsMatch(applicationInfo);
            }
            return false;
        }
    }
}
