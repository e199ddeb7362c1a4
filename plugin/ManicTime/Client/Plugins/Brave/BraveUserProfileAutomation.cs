using System;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave;
public class BraveUserProfileAutomation
{
    private readonly ILogger<BraveUserProfileAutomation> _logger;

    public BraveUserProfileAutomation(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
    }

    private AutomationPath CreateProfilePath(string user)
    {
        bool MatchesUser(AutomationElement element)
        {
            var current = element.Current;
            return current.IsEnabled &&
               current.Name == user &&
               element.TryExtractPattern<LegacyIAccessiblePattern>(LegacyIAccessiblePattern.Pattern).Current.Description == "" &&
               element.TryExtractPattern<LegacyIAccessiblePattern>(LegacyIAccessiblePattern.Pattern).Current.DefaultAction != "";
        }

        return new AutomationPath(new[]
        {
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Button, MatchesUser),
        }, _logger, true);
    }

    public bool TestRules(IntPtr windowHandle, string user)
    {
        _logger.LogDebug("Test Path");
        return CreateProfilePath(user).TestPath(windowHandle);
    }

    public string GetUserProfile(IntPtr windowHandle, string user)
    {
        return CreateProfilePath(user).GetNameValue(windowHandle);
    }
}
