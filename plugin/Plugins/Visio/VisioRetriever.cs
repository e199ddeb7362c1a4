namespace Plugins.Visio
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Runtime.InteropServices;
  using Finkit.ManicTime.Common.Win32.COM;
  using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
  using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

  [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UseCache)]
  public class VisioRetriever : DocumentRetreiverBase
  {
    /// <summary>
    /// HRESULT 0x8001010A (RPC_E_SERVERCALL_RETRYLATER): Visio is busy and refuses the call for
    /// now.
    /// </summary>
    private const uint ServerCallRetryLaterError = 2147549450u;

    /// <summary>
    /// Last result per window title, kept for the busy case; a null result is stored too and
    /// replaces any earlier document.
    /// </summary>
    private readonly Dictionary<string, DocumentInfo> visioDocumentInfos =
      new();

    protected override bool CheckForProcess(ApplicationInfo application)
    {
      return string.Equals(
        application.ProcessName,
        "Visio",
        StringComparison.InvariantCultureIgnoreCase);
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
      try
      {
        var documentInfo = GetActiveDocumentInfo();
        visioDocumentInfos[application.WindowTitle] = documentInfo;
        return documentInfo;
      }
      catch (COMException e) when ((uint)e.HResult == ServerCallRetryLaterError)
      {
        // While Visio is busy, a known title gets its last answer and an unknown one gets null;
        // other COM errors propagate.
        return visioDocumentInfos.TryGetValue(application.WindowTitle, out var documentInfo) ? documentInfo : null;
      }
    }

    private DocumentInfo? GetActiveDocumentInfo()
    {
      DocumentInfo? documentInfo = null;

      dynamic? visio = null;

      try
      {
        visio = MarshalEx.GetActiveObject("Visio.Application");

        dynamic? document = ReflectionDynamicWrapperExtension.ToDynamicWrapper(visio).ActiveDocument;
        dynamic? fullName = ReflectionDynamicWrapperExtension.ToDynamicWrapper(document).FullName;
        if (string.IsNullOrEmpty(fullName))
        {
          documentInfo = null;
        }
        else
        {
          documentInfo = new DocumentInfo
          {
            DocumentGroupName = Path.GetDirectoryName(fullName),
            DocumentName = fullName,
            DocumentType = "Visio",
          };
        }
      }
      finally
      {
        if (visio != null)
        {
          // Only the application object is released, and this runs even when reading the document
          // throws.
          Marshal.ReleaseComObject(visio);
        }
      }

      return documentInfo;
    }
  }
}
