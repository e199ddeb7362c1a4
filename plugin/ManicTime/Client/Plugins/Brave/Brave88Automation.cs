using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using UIAComWrapper;
using Plugins.Common;

namespace ManicTime.Client.Plugins.Brave;
public class Brave88Automation : IAutomationDocumentRetreiver
{
    private readonly AutomationPath _addressBarPath;


    private ILogger<Brave88Automation> _logger;
	public Brave88Automation(ILoggerFactory loggerFactory)
	{
        _logger = loggerFactory.CreateLogger<Brave88Automation>();
        _addressBarPath = new AutomationPath(new[]
        {
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Pane, null),
            new AutomationNodeRule(ControlType.Group, null),
            new AutomationNodeRule(ControlType.Edit, null),
        }, _logger, true);
	}

    public bool TestRules(IntPtr windowHandle)
    {
        _logger.LogDebug("Test Path");
        return _addressBarPath.TestPath(windowHandle);
    }

    public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
    {
        var url = BraveHelpers.ParseUrl(_addressBarPath.GetTextValue(windowHandle));
        if (url is not null)
        {
            return new DocumentInfo()
            {
                DocumentGroupName = url.Host,
                DocumentName = url.ToString(),
                DocumentType = "brave"
            };
        }
        return null;
    }
}
