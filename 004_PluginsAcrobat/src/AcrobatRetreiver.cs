using System;
using System.IO;
using System.Reflection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Acrobat
{
    [DocumentRetreiverAttribute(DocumentCacheOption = DocumentCacheOption.AfterProcessExit)]
    public class AcrobatRetreiver : DocumentRetreiverBase {
        private bool isAcrobatRunning = false;
        private string lastDocument = null;
    	private DocumentInfo lastDocumentInfo = null;

        protected override bool CheckForProcess(ApplicationInfo application) {
            return application.MainWindowTitle.EndsWith("Adobe Acrobat Reader DC", StringComparison.OrdinalIgnoreCase);
        }
    
        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) {
            if (this.isAcrobatRunning && this.lastDocument == application.MainWindowTitle) {
                return null;
            }
            if (this.lastDocument == application.MainWindowTitle) {
                return lastDocumentInfo;
            }
            this.isAcrobatRunning = false;
            this.lastDocumentInfo = GetAcrobatDocument();
            this.lastDocument = application.MainWindowTitle;
            return lastDocumentInfo;
        }
        
        private DocumentInfo GetAcrobatDocument() {
            object acrobat = null;
            object cAVdoc = null;
            object pdDoc = null;
            object pdDoc1 = null;
            try {
                Type stType = Type.GetTypeFromProgID("AcroExch.App");
                acrobat = Activator.CreateInstance(stType);
                cAVdoc = AcrobatRetreiver.InvokeMember(acrobat, "GetActiveDoc", BindingFlags.InvokeMethod, null);
                pdDoc = AcrobatRetreiver.InvokeMember(cAVdoc, "GetPDDoc", BindingFlags.InvokeMethod, null);
                pdDoc1 = AcrobatRetreiver.InvokeMember(pdDoc, "GetInfo", BindingFlags.InvokeMethod, null);
                object pdDoc2 = AcrobatRetreiver.InvokeMember(pdDoc1, "Item", BindingFlags.GetProperty, null);
                if (pdDoc2 != null) {
                    string path = pdDoc2.ToString();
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
                isAcrobatRunning=true;
            }
            finally {
                if (pdDoc1 != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pdDoc1);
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
