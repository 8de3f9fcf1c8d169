using System;
using System.IO;
using System.Reflection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Acrobat
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.AfterProcessExit)]
    public class AcrobatRetreiver : DocumentRetreiverBase {
        private bool lookupFailed = false;
        private string lastDocument = null;
    	private DocumentInfo lastDocumentInfo = null;

        protected override bool CheckForProcess(ApplicationInfo application) {
            return application.MainWindowTitle.EndsWith("Adobe Acrobat Reader DC", StringComparison.OrdinalIgnoreCase);
        }
    
        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) {
            if (this.lookupFailed && this.lastDocument == application.MainWindowTitle) {
                return null;
            }
            if (this.lastDocument == application.MainWindowTitle) {
                return lastDocumentInfo;
            }
            this.lookupFailed = false;
            this.lastDocumentInfo = GetAcrobatDocument();
            this.lastDocument = application.MainWindowTitle;
            return lastDocumentInfo;
        }
        
        private DocumentInfo GetAcrobatDocument() {
            object acrobat = null;
            object cAVdoc = null;
            object pdDoc = null;
            object docInfo = null;
            try {
                Type acrobatType = Type.GetTypeFromProgID("AcroExch.App");
                acrobat = Activator.CreateInstance(acrobatType);
                cAVdoc = AcrobatRetreiver.InvokeMember(acrobat, "GetActiveDoc", BindingFlags.InvokeMethod, null);
                pdDoc = AcrobatRetreiver.InvokeMember(cAVdoc, "GetPDDoc", BindingFlags.InvokeMethod, null);
                docInfo = AcrobatRetreiver.InvokeMember(pdDoc, "GetInfo", BindingFlags.InvokeMethod, null);
                object fileName = AcrobatRetreiver.InvokeMember(docInfo, "Item", BindingFlags.GetProperty, null);
                if (fileName != null) {
                    string path = fileName.ToString();
                    if (!path.Contains("Untitled")) {
                        path = string.Concat(path.Substring(1, 1), ":", path.Substring(2));
                        path = path.Replace('/', '\\');
    
                        var documentInfo = new DocumentInfo();
                        documentInfo.Title = Path.GetFileName(path);
                        documentInfo.FilePath = path;
                        documentInfo.DataFormat = "pdf";
                        return documentInfo;
                    }
                }
            }
            catch(Exception ex) {
                Console.WriteLine(ex);
                lookupFailed=true;
            }
            finally {
                if (docInfo != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(docInfo);
                }
                if (pdDoc != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pdDoc);
                }
                if (cAVdoc != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cAVdoc);
                }
                if (acrobat != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(acrobat);
                }
            }
            return null;
        }
    
        private static object InvokeMember(object o, string name, BindingFlags invoke, params object[] parameters) {
            return o.GetType().InvokeMember(name, invoke, null, o, parameters);
        }
    }
}
