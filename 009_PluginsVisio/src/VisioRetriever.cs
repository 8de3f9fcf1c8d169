using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerDocument)]
    public class VisioRetriever : DocumentRetreiverBase
    {
        private const uint RpcServerCallRetryLater = 0x8001010A;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return application.ExecutablePath.EndsWith(ResourceStrings.GetString(9512), StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            return GetDocumentInfo();
        }

        private DocumentInfo GetDocumentInfo()
        {
            DocumentInfo result = null;
            dynamic visio = null;
            try
            {
                visio = ComHelper.GetActiveObject(ResourceStrings.GetString(9506));
                dynamic document = ReflectionDynamicWrapperExtension.AsDynamic(visio).ActiveDocument;
                dynamic fullName = ReflectionDynamicWrapperExtension.AsDynamic(document).FullName;
                if (string.IsNullOrEmpty(fullName))
                {
                    return null;
                }
                DocumentInfo documentInfo = new DocumentInfo();
                documentInfo.DocumentPath = Path.GetDirectoryName(fullName);
                documentInfo.Title = fullName;
                documentInfo.DocumentType = ResourceStrings.GetString(9721);
                result = documentInfo;
            }
            finally
            {
                if (visio != null)
                {
                    Marshal.ReleaseComObject(visio);
                }
            }
            return result;
        }

        private readonly Dictionary<string, DocumentInfo> documents = new Dictionary<string, DocumentInfo>();
    }
}
