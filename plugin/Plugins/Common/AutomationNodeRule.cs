using System;
using UIAComWrapper;

namespace Plugins.Common;

/// <summary>One level of an AutomationPath: the element's control type, and the predicate where given.</summary>
public class AutomationNodeRule
{
    private readonly ControlType _controlType;
    private readonly Func<AutomationElement, bool> _predicate;

    public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool> predicate)
    {
        _controlType = controlType;
        _predicate = predicate;
    }

    public bool Matches(AutomationElement element) =>
        element.Current.ControlType == _controlType && (_predicate is null || _predicate(element));
}
