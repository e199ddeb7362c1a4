using System;
using System.Text;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave;
[ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.None)]
public class BraveApplicationStatusProvider : IApplicationStatusProvider
{
    private readonly BraveUserProfileAutomation _automation;
    private readonly ILogger<BraveApplicationStatusProvider> _logger;
    public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();
        _automation = new BraveUserProfileAutomation(loggerFactory); 
    }

    private bool IncognitoWindow(IntPtr handle)
    {
        var element = AutomationElement.FromHandle(handle);

        if (element == null || string.IsNullOrEmpty(element.Current.Name))
            return false;

        // Any exception, including one from an unreadable tab name, is logged and the window is
        // treated as not private.
        try
        {
            return IsBrowserInPrivate(handle, element.Current.Name);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exception occurred when trying to finding user profile name.");
        }

        return false;
    }

    /// <summary>
    /// Returns null for anything other than Brave 88 or later. Otherwise a private window reports
    /// Paused and any other window reports Active.
    /// </summary>
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
    {
        if (BraveHelpers.IsBraveProcessName(process.ProcessName) && process.ProductMajorPart != null && process.ProductMajorPart >= 88)
        {
            return IncognitoWindow(windowHandle) ? ApplicationStatus.Paused : ApplicationStatus.Active;
        }

        return null;
    }


    private bool IsBrowserInPrivate(IntPtr handle, string windowTitle)
    {
        var tabName = GetTabName(handle);

        if (windowTitle.StartsWith(tabName, StringComparison.OrdinalIgnoreCase))
        {
            // Group 1 holds whatever follows "- Brave". For example, "- Brave Work" yields "Work",
            // and a bare "- Brave" yields an empty name.
            var match = Regex.Match(windowTitle.Substring(tabName.Length).Trim(), @"- Brave((\s[^\s]*)*)$");
            if (match.Success)
            {
                return HasUserAccount(handle, match.Groups[1].ToString().Trim().TrimStart('-').TrimEnd('-'));
            }
        }
        else
        {
            // When the title does not start with the tab name but ends with "Brave", the window is
            // taken as private.
            if (windowTitle.EndsWith("Brave", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private bool HasUserAccount(IntPtr handle, string user)
    {
        // A true result here means private: either the rules fail or no profile matches the name.
        if (_automation.TestRules(handle, user) is false)
            return true;
        return _automation.GetUserProfile(handle, user) is null;
    }

    private static string GetTabName(IntPtr handle)
    {
        var sb = new StringBuilder(WindowsFunctions.GetWindowTextLength(handle) + 1);

        // Zero means no text could be read, so null is returned.
        if (WindowsFunctions.GetWindowText(handle, sb, sb.Capacity) is 0)
            return null;

        return sb.ToString();
    }
}
