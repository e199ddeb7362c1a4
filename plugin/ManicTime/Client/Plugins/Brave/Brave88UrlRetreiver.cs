using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave;
/// <summary>
/// Resolves the current page's document only for Brave 88 or later. On any other process or
/// version, or when automation throws, it returns null.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Page, CallOrder = 3)]
public class Brave88UrlRetreiver : IDocumentRetreiver
{
    private Brave88Automation _brave88AutomationDocumentRetreiver;
    private readonly ILogger<Brave88UrlRetreiver> _logger;

    public Brave88UrlRetreiver(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<Brave88UrlRetreiver>();
        _brave88AutomationDocumentRetreiver = new Brave88Automation(loggerFactory);
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        if (IsBrowserApplicationHandle(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
            try
            {
                return _brave88AutomationDocumentRetreiver.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception e)
            {
                // Automation failures are logged and swallowed so one bad window does not stop
                // tracking. The caller then gets null.
                _logger.LogError(e, "GetDocument failed");
            }
        return null;
    }


    private static bool IsBrowserApplicationHandle(string processName, int? productMajorPart, string windowTitle)
    {
        // An unknown (null) major version counts as not supported.
        if (!BraveHelpers.IsBraveProcessName(processName) || productMajorPart == null || productMajorPart < 88)
        {
            return false;
        }
        return true;
    }
}
