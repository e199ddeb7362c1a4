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
				var documentInfo = GetVisioDocument();
				documentCache[application.WindowTitle] = documentInfo;
				return documentInfo;
			}
			catch (COMException e) when ((uint)e.HResult == RpcServerCallRetryLater)
			{
				return documentCache.TryGetValue(application.WindowTitle, out var documentInfo) ? documentInfo : null;
			}
		}

		private DocumentInfo GetVisioDocument()
		{
			DocumentInfo documentInfo = null;
			dynamic ofcapp = null;

			try
			{
				ofcapp = MarshalEx.GetActiveObject("MSProject.Application");
				dynamic ofc = ReflectionDynamicWrapperExtension.ToDynamicWrapper(ofcapp).Object;
				dynamic docobj = ReflectionDynamicWrapperExtension.ToDynamicWrapper(ofc).ActiveProjectFile;
				if (!string.IsNullOrEmpty((string)docobj))
				{
					documentInfo = new DocumentInfo();
					documentInfo.DocumentGroupName = System.IO.Path.GetDirectoryName((string)docobj);
					documentInfo.DocumentName = (string)docobj;
					documentInfo.DocumentType = "Microsoft Project";
				}
			}
			finally
			{
				if (ofcapp != null)
				{
					Marshal.ReleaseComObject(ofcapp);
				}
			}

			return documentInfo;
		}
	}
}
