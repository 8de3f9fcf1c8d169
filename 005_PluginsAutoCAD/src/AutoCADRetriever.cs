/*
 * Reads the drawing open in a running AutoCAD instance through COM and turns it into document info
 * for tracking. The process check decides whether retrieval applies to a window. Retrieval fetches
 * the AutoCAD application object, reads the active document's name and releases the COM reference
 * whether or not this succeeds.
 */
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheOnly)]
public class AutoCADRetriever : DocumentRetreiverBase
{
    protected override bool CheckForProcess(ApplicationInfo? application)
    {
        // The file name is matched by its ending, ignoring case; a null application or file name
        // gives false.
        return application?.FileName?.EndsWith("acad.exe", StringComparison.OrdinalIgnoreCase) == true;
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo? application)
    {
        return GetDocumentFromAutoCAD();
    }

    private DocumentInfo? GetDocumentFromAutoCAD()
    {
        DocumentInfo? result = null;

        dynamic? acadApplication = null;

        try
        {
            acadApplication = ComHelper.GetActiveObject("AutoCAD.Application");

            var activeDoc = ReflectionDynamicWrapperExtension.AsDynamic(acadApplication).ActiveDocument;
            var name = ReflectionDynamicWrapperExtension.AsDynamic(activeDoc).Name;

            // With no usable drawing name, no document is reported.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var info = new DocumentInfo();

            // A name ending in floor.dwg gives the title floor, while the full name is kept as the
            // path.
            info.Title = Path.GetFileNameWithoutExtension(name);
            info.FilePath = name;
            info.GroupName = "AutoCAD";

            result = info;
        }
        finally
        {
            if (acadApplication is not null)
            {
                // Running this in finally frees the reference even when a property read throws;
                // the exception still propagates.
                Marshal.ReleaseComObject(acadApplication);
            }
        }

        return result;
    }
}
