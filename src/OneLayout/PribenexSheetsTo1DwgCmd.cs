/*
 * Runs the Single Layout command: after the licence check, the user ticks sheets in the sheet list
 * (with the arrangement choice) and picks the DWG file to create; each ticked printable sheet is
 * exported with the selected export setup into a folder beside that file, the AutoCAD command file
 * lists them, and AutoCAD is started with the one-layout script so its add-in gathers them into
 * one layout of the chosen file. Cancelling any dialog ends the command as Cancelled.
 */
using System.Text.RegularExpressions;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.LicenseManager;
using LanvoRo.Localization;
using LanvoRo.MultiLayout;
using LanvoRo.Others;
using LanvoRo.SheetList;
using Newtonsoft.Json;

namespace LanvoRo.OneLayout
{
    [Transaction(TransactionMode.Manual)]
    public class PribenexSheetsTo1DwgCmd : IExternalCommand
    {
        private const string InvalidCharPattern = "[@&{}~;`:'\\()/<>#.]";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            if (!new AuthService(uiApp).CheckLicenseAndLogin())
            {
                return Result.Cancelled;
            }

            try
            {
                var vm = new PribenexSheetsTo1DwgVm(uiApp);
                vm.ReadJson();

                var sheetList = new SheetListWpf(vm, true);
                new WindowInteropHelper(sheetList) { Owner = uiApp.MainWindowHandle };
                if (sheetList.ShowDialog() != true) return Result.Cancelled;
                if (!vm.AllViewsExtension.Any(s => s.IsSelected))
                {
                    MyMsgBox.Show(TranslationManager.Translate("Err_SelectSheetExport", "Please select at least one sheet to export!"), "LanvoRo Notification!");
                    return Result.Cancelled;
                }
                if (!vm.BrowseSavePath()) return Result.Cancelled;
                if (!CreateAcadAddin.EnsureAutoCadClosed() || !PrepareAcadAddin()) return Result.Cancelled;

                ExportSheets(vm);

                File.Copy(Path.Combine(AppConfig.Instance.SettingFolder, "acadOneLayoutCommand.scr"), AppConfig.Instance.Paths.AcadScriptFile, true);
                var acadPaths = new List<string>();
                CreateAcadAddin.GetAcadTemplates(ref acadPaths);
                new RunAutoCadBg(acadPaths.FirstOrDefault()).Run();

                PluginActivityService.ReportError ??= "No Error ♥";
                new PluginActivityService("LOL");
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                PluginActivityService.ReportError = ex.Message;
                new PluginActivityService("LOL");
                new ShowError(ex).Show();
                return Result.Cancelled;
            }
        }

        /// <summary>The built-in add-in unless a usable Standard add-in is installed, as the export windows choose.</summary>
        private static bool PrepareAcadAddin()
        {
            if (CreateAcadAddin.CheckBuiltInAcadAddinExist() && !CreateAcadAddin.ForceToRemoveBuiltin()) return true;
            if (CreateAcadAddin.CheckPremiumAcadAddinExist()) return CreateAcadAddin.CheckPremiumAcadVersion();
            CreateAcadAddin.Install();
            return CreateAcadAddin.CheckBuiltInAcadAddinExist();
        }

        /// <summary>
        /// Exports the ticked printable sheets, in list order, into a folder named after the chosen
        /// file beside it, then writes the AutoCAD command file and saves the view model's options.
        /// </summary>
        public static ExportSheetsClassForAcad ExportSheets(PribenexSheetsTo1DwgVm vm)
        {
            var rows = vm.AllViewsExtension.Where(s => s.IsSelected && s.View.CanBePrinted).ToList();
            var folder = Path.Combine(Path.GetDirectoryName(vm.Pathx), Path.GetFileNameWithoutExtension(vm.Pathx));
            Directory.CreateDirectory(folder);

            var index = vm.SettingList.IndexOf(vm.SelectedSL);
            var options = index >= 0 ? vm.DWGSettings[index].GetDWGExportOptions() : new DWGExportOptions();
            options.MergedViews = true;

            var files = new List<string>();
            foreach (var row in rows)
            {
                var name = Regex.Replace(row.SheetNumber + " - " + row.SheetName, InvalidCharPattern, "");
                if (string.IsNullOrWhiteSpace(name)) name = "Sheet_" + row.ElementId.GetIdValue();
                new ExportDWGoption(options, vm, row.ElementId, folder, name);
                files.Add(Path.Combine(folder, name + ".dwg"));
            }

            var command = new ExportSheetsClassForAcad
            {
                RunAcadVisible = vm.RunAcadVisible,
                SheetFiles = files,
                PaperWidthList = rows.Select(s => s.PaperWidth).ToList(),
                PaperHeightList = rows.Select(s => s.PaperHeight).ToList(),
                OrientationList = rows.Select(s => s.OrientationStt).ToList(),
                PrinterName = vm.Doc.PrintManager.PrinterName,
                ChangeColorEntity = vm.ChangeColorEntity,
                RasterToOle = vm.RasterToOle,
                OpenFile2 = vm.OpenFile2,
                ShowSettings = vm.ShowSettings,
                FilePath = vm.Pathx,
                ProjectDir = folder,
                MergeLayers = vm.MergeLayers,
                AutoAudit = vm.AutoAudit,
                GenSheetSetManager = vm.GenSheetSetManager
            };
            File.WriteAllText(AppConfig.Instance.Paths.AcadCmdFile, JsonConvert.SerializeObject(command, Formatting.Indented));
            vm.WriteJson();
            return command;
        }
    }
}
