namespace Plugins.Acrobat;

using System;
using System.IO;
using System.Runtime.InteropServices;

using Finkit.ManicTime.Shared.Logging;

using JetBrains.Annotations;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Enabled)]
[UsedImplicitly]
public class AcrobatRetreiver : DocumentRetreiverBase
{
    bool isError;
    string lastWindowTitle;
    DocumentInfo lastDocumentInfo;

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "AcroRd32", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        if (isError)
            return null;

        if (lastWindowTitle == application.WindowTitle)
            return lastDocumentInfo;

        lastDocumentInfo = GetDocumentInfoFromAcrobat();
        lastWindowTitle = application.WindowTitle;
        return lastDocumentInfo;
    }

    DocumentInfo? GetDocumentInfoFromAcrobat()
    {
        object? comObject = null;
        object? document = null;
        object? activeDoc = null;
        object? filePath = null;
        try
        {
            const string prog = "AcroExch.AVDoc";

            var type = Type.GetTypeFromProgID(prog);
            comObject = Activator.CreateInstance(type);
            document = InvokeComObject(comObject, "GetAVDoc", System.Reflection.BindingFlags.InvokeMethod);
            activeDoc =
                InvokeComObject(document, "GetPDDoc", System.Reflection.BindingFlags.InvokeMethod);
            filePath = InvokeComObject(activeDoc, "GetFileName", System.Reflection.BindingFlags.InvokeMethod);
            var fileName = InvokeComObject(filePath, "Path", System.Reflection.BindingFlags.GetProperty);
            if (fileName == null)
                return null;
            var path = fileName.ToString();
            if (path.StartsWith("/"))
            {
                path = path[1..2] + ":" + path[2..];
                path = path.Replace('/', '\\');
                return new DocumentInfo
                {
                    DocumentGroupName = Path.GetFileName(path),
                    DocumentName = path,
                    DocumentType = "Document"
                };
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            isError = true;
        }
        finally
        {
            if (filePath != null)
                Marshal.ReleaseComObject(filePath);
            if (activeDoc != null)
                Marshal.ReleaseComObject(activeDoc);
            if (document != null)
                Marshal.ReleaseComObject(document);
            if (comObject != null)
                Marshal.ReleaseComObject(comObject);
        }

        return null;
    }

    static object InvokeComObject(
        object comObject,
        string methodName,
        System.Reflection.BindingFlags bindingFlags,
        params object[] args)
    {
        return comObject.GetType().InvokeMember(methodName, bindingFlags, null, comObject, args);
    }
}
