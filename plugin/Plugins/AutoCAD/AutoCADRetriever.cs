using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
    [DocumentRetreiver( DocumentCacheOption = DocumentCacheOption.ResetOnStart )]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        private const uint RpcServerCallRetryLater = 0x8001010A;

        protected override bool CheckForProcess( ApplicationInfo application )
        {
            return string.Equals( application.ProcessName, "acad", StringComparison.Ordinal );
        }

        protected override DocumentInfo GetDocumentInfo( ApplicationInfo application )
        {
            try
            {
                var document = RetrieveAutoCAD();
                _documentCache[application.WindowTitle] = document;
                return document;
            }
            catch ( COMException e ) when ( (uint)e.HResult == RpcServerCallRetryLater )
            {
                return _documentCache.TryGetValue( application.WindowTitle, out var document ) ? document : null;
            }
        }

        private DocumentInfo RetrieveAutoCAD()
        {
            var document = new DocumentInfo();

            dynamic acad = null;

            try
            {
                acad = MarshalEx.GetActiveObject( "AutoCAD.Application" );

                dynamic acDoc = ReflectionDynamicWrapperExtension.ToDynamicWrapper( acad ).ActiveDocument;
                dynamic fullName = ReflectionDynamicWrapperExtension.ToDynamicWrapper( acDoc ).FullName;

                if ( string.IsNullOrEmpty( fullName ) )
                    return null;

                document.DocumentGroupName = Path.GetFileNameWithoutExtension( fullName );
                document.DocumentName = fullName;
                document.DocumentType = "AutoCAD.DVW";
            }
            finally
            {
                if ( acad != null )
                    Marshal.FinalReleaseComObject( acad );
            }

            return document;
        }

        private readonly Dictionary<string, DocumentInfo> _documentCache = new Dictionary<string, DocumentInfo>();
    }
}
