/*
 * Runs the Multiple Layouts command. After a licence and login check, it opens
 * SheetsTo1DwgMultiLayoutWd over a PribenexSheetsTo1DwgVm inside a transaction group, rolls the
 * group back and records activity through PluginActivityService.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.SheetList;

namespace LanvoRo.MultiLayout
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class SheetsTo1DwgMultiLayoutCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            Document doc = uiApp.ActiveUIDocument.Document;

            // The licence gate may open the sign-in window; leaving it unlicensed ends the command
            // before any transaction group starts.
            if (!new AuthService(uiApp).CheckLicenseAndLogin())
            {
                return Result.Cancelled;
            }

            try
            {
                using (TransactionGroup transGroup = new TransactionGroup(doc))
                {
                    // Everything the export-settings step and the window change in the document is
                    // undone by the rollback below, so the project ends as it began.
                    transGroup.Start("LML");
                    ExportDWGoption.CreateAppExportSettings(doc);

                    var vm = new PribenexSheetsTo1DwgVm(uiApp);
                    var form = new SheetsTo1DwgMultiLayoutWd(vm);
                    new System.Windows.Interop.WindowInteropHelper(form) { Owner = uiApp.MainWindowHandle };
                    // ShowDialog is skipped when the window has already closed itself during
                    // construction.
                    if (!form.IsClosed) form.ShowDialog();

                    // When nothing set ReportError, the activity line gets the fixed no-error text
                    // instead of an empty field.
                    if (string.IsNullOrEmpty(PluginActivityService.ReportError))
                    {
                        PluginActivityService.ReportError = "No Error ♥";
                    }

                    transGroup.RollBack();
                    new PluginActivityService("LML");
                }

                // Cancelled is returned even after a normal run, in line with the rollback that
                // leaves the document unchanged.
                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                // The exception message becomes the logged error; PluginActivityService clears it
                // again after writing the line.
                PluginActivityService.ReportError = ex.Message;
                new PluginActivityService("LML");
                return Result.Cancelled;
            }
        }
    }
}
