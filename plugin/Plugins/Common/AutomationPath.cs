using System;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common;

/// <summary>A path down the UI Automation tree of a window: one rule a level below the window's element.</summary>
public class AutomationPath
{
    private readonly AutomationNodeRule[] _rules;
    private readonly ILogger _logger;
    private readonly bool _searchAllBranches;

    /// <param name="searchAllBranches">Try every child that matches a rule until the path is complete; else follow only the first.</param>
    public AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool searchAllBranches)
    {
        _rules = rules;
        _logger = logger;
        _searchAllBranches = searchAllBranches;
    }

    public bool TestPath(IntPtr windowHandle) => Find(windowHandle) is not null;

    public string GetTextValue(IntPtr windowHandle) =>
        Find(windowHandle)?.TryExtractPattern<ValuePattern>(ValuePattern.Pattern)?.Current.Value;

    public string GetNameValue(IntPtr windowHandle) => Find(windowHandle)?.Current.Name;

    private AutomationElement Find(IntPtr windowHandle)
    {
        var window = AutomationElement.FromHandle(windowHandle);
        var found = window is null ? null : Find(window, 0);
        _logger.LogDebug("Path of {Count} rules {Result} in window {Handle}", _rules.Length, found is null ? "not found" : "found", windowHandle);
        return found;
    }

    private AutomationElement Find(AutomationElement element, int level)
    {
        if (level == _rules.Length)
            return element;
        var walker = TreeWalker.ControlViewWalker;
        for (var child = walker.GetFirstChild(element); child is not null; child = walker.GetNextSibling(child))
        {
            if (!_rules[level].Matches(child))
                continue;
            var found = Find(child, level + 1);
            if (found is not null || !_searchAllBranches)
                return found;
        }
        return null;
    }
}
