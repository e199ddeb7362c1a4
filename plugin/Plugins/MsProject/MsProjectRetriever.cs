/*
 * Reports which Microsoft Project file is open as the tracked document for processes named
 * WINPROJ. GetDocumentInfo asks the running Project instance over COM for its active project file
 * and remembers the answer under the window title. When Project replies that it is busy and the
 * call should be retried later, the answer last stored for that title is returned instead.
 * GetActiveDocumentInfo releases the COM object in its finally block, so it is released whether
 * the lookup succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.MsProject
{
	[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.SameApplicationInstance)]
	public class MsProjectRetriever : DocumentRetreiverBase
	{
		private const uint RpcServerCallRetryLater = 2147549450u;

		/// <summary>
		/// Keyed by window title and kept for the life of this retriever; it gains one entry for
		/// each distinct title seen.
		/// </summary>
		private readonly Dictionary<string, DocumentInfo> documentCache =
			new Dictionary<string, DocumentInfo>();

		protected override bool CheckForProcess(ApplicationInfo application)
		{
			return string.Equals(
				application.ProcessName,
				"WINPROJ",
				StringComparison.OrdinalIgnoreCase);
		}

		protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
		{
			try
			{
				var documentInfo = GetActiveDocumentInfo();
				// Null results are stored too, so a later busy reply for this title also yields
				// null.
				documentCache[application.WindowTitle] = documentInfo;
				return documentInfo;
			}
			catch (COMException e) when ((uint)e.HResult == RpcServerCallRetryLater)
			{
				// A title that was never stored yields null, meaning no document.
				return documentCache.TryGetValue(application.WindowTitle, out var documentInfo) ? documentInfo : null;
			}
		}

		private DocumentInfo GetActiveDocumentInfo()
		{
			DocumentInfo documentInfo = null;
			dynamic application = null;

			try
			{
				application = MarshalEx.GetActiveObject("MSProject.Application");
				dynamic applicationObject = ReflectionDynamicWrapperExtension.ToDynamicWrapper(application).Object;
				dynamic activeProjectFile = ReflectionDynamicWrapperExtension.ToDynamicWrapper(applicationObject).ActiveProjectFile;
				// A null or empty path means no project is active, so null is returned.
				if (!string.IsNullOrEmpty((string)activeProjectFile))
				{
					documentInfo = new DocumentInfo();
					// For C:\Plans\a.mpp the group is C:\Plans and the name is the full path.
					documentInfo.DocumentGroupName = Path.GetDirectoryName((string)activeProjectFile);
					documentInfo.DocumentName = (string)activeProjectFile;
					documentInfo.DocumentType = "Microsoft Project";
				}
			}
			finally
			{
				if (application != null)
				{
					Marshal.ReleaseComObject(application);
				}
			}

			return documentInfo;
		}
	}
}
