/*
 * Runs the Model Space command. After a licence and login check, it opens QuickExportWd over a
 * PribenexSheetsTo1DwgVm inside a transaction group, rolls the group back and records activity
 * through PluginActivityService. A refused licence and a closed dialog return Cancelled; an
 * exception is recorded and returned to Revit as Failed with its message.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.Ribbon;
using LanvoRo.Settings;
using LanvoRo.SheetList;

namespace LanvoRo.QuickMerge
{
    /// <summary>
    /// Manual mode lets the command open its own TransactionGroup.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class QuickExportCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Application app = uiApp.Application;
            Document doc = uiDoc.Document;

            AuthService authService = new AuthService(uiApp);
            // A failed check ends the command before the group is opened.
            if (!authService.CheckLicenseAndLogin())
            {
                return Result.Cancelled;
            }

            try
            {
                using (TransactionGroup transGroup = new TransactionGroup(doc))
                {
                    // CreateAppExportSettings runs inside the group, so anything it commits is
                    // undone by the rollback below.
                    transGroup.Start("LTM");
                    ExportDWGoption.CreateAppExportSettings(doc);


                    var vm = new PribenexSheetsTo1DwgVm(uiApp);
                    var hwnd = uiApp.MainWindowHandle;
                    var form = new QuickExportWd(vm);

                    // 🔹 Gán parent window trước khi show
                    new System.Windows.Interop.WindowInteropHelper(form)
                    {
                        // Owning the dialog by Revit's main window keeps the modal window tied to
                        // and above Revit.
                        Owner = hwnd
                    };

                    if (!form.IsClosed) form.ShowDialog();

                    // An empty error text is replaced before activity is recorded.
                    if (string.IsNullOrEmpty(PluginActivityService.ReportError))
                    {
                        PluginActivityService.ReportError = "No Error ♥";
                    }

                    // Rolling back discards every transaction committed within the group.
                    transGroup.RollBack(); // commit or rollback if needed

                    new PluginActivityService("LTM");
                }

                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                // The failure path records the same activity with the error, and Revit shows the
                // message.
                message = PluginActivityService.ReportError = ex.Message;
                new PluginActivityService("LTM");
                return Result.Failed;
            }
        }
    }
}
