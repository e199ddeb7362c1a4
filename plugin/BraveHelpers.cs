using System;
using System.Text;
using ManicTime.Client.Tracker.Win;

internal static class BraveHelpers
{
    /// <summary>
    /// Matches only the bare name "brave", ignoring case; "brave.exe" does not match.
    /// </summary>
    public static bool IsBraveProcessName(string processName) =>
        string.Equals(processName, "brave", StringComparison.OrdinalIgnoreCase);

    public static Uri ParseUrl(string value)
    {
        if (value is null)
        {
            return null;
        }
        Uri url;
        try
        {
            if (Uri.TryCreate(value, UriKind.Absolute, out url) && String.IsNullOrEmpty(url.Host) is false)
            {
                return url;
            }
            if (value.Contains(".") || value.Contains("/") || value.Contains(":"))
            {
                if (Uri.TryCreate("https://" + value, UriKind.Absolute, out url))
                {
                    return url;
                }
            }
        }
        catch
        {
            return null;
        }
        return url;
    }

    public static string ReadWindowTitle(IntPtr handle)
    {
        // The +1 leaves room for the terminating null. GetWindowText returns 0 both for an empty
        // title and on failure; both give null.
        var sb = new StringBuilder(WindowsFunctions.GetWindowTextLength(handle) + 1);

        if (WindowsFunctions.GetWindowText(handle, sb, sb.Capacity) is 0)
            return null;

        return sb.ToString();
    }
}
