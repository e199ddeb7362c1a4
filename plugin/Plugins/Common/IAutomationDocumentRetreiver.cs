using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Common;

/// <summary>Reads a window's document through UI Automation.</summary>
public interface IAutomationDocumentRetreiver
{
    bool TestRules(IntPtr windowHandle);

    DocumentInfo GetDocumentFromProcess(IntPtr windowHandle);
}
