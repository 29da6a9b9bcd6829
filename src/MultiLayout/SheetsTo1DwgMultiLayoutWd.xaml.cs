/*
 * Drives a WPF window that exports the selected Revit sheets to one DWG file each and can pass the
 * set to AutoCAD for merging. The constructor localizes the controls, detects AutoCAD installs and
 * the add-in status, then restores saved export, printer and folder choices from JSON files.
 * Pressing OK runs a fixed chain: sheet selection and folder checks, choice of Revit DWG export
 * options, a fresh project folder, and a per-sheet export loop that records each output path in
 * _sheetFiles. Unless separate files were chosen, those paths, the paper sizes and the options are
 * written to JSON files and AutoCAD is started in the background. The window closes when the run
 * ends, whether it succeeds, fails or is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic.FileIO;
using LanvoRo.Localization;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Others;
using LanvoRo.SendError;
using LanvoRo.SheetList;
using LanvoRo.Settings;
using LanvoRo.ThisApp;
using Newtonsoft.Json;
using Color = System.Windows.Media.Color;
using DataFormatting = Newtonsoft.Json.Formatting;
using FileSystem = Microsoft.VisualBasic.FileIO.FileSystem;

namespace LanvoRo.MultiLayout
{
    public partial class SheetsTo1DwgMultiLayoutWd
    {
        /// <summary>
        /// Regex character class stripped from file and folder names. For example, "A-101 -
        /// Plan.Level 1" becomes "A-101 - PlanLevel 1": the dot is removed, while spaces and
        /// hyphens stay. Backslashes and slashes are removed too.
        /// </summary>
        private const string InvalidCharPattern = "[@&{}~;`:'\\\\()/<>#.]";
        /// <summary>
        /// Caps the attempts in TryPrepareProjectDirectory. Each failed attempt moves on to a new
        /// numbered folder name, so at most ten names are tried.
        /// </summary>
        private const int MaxDeleteRetries = 10;

        /// <summary>
        /// Status labels shown on AddinStt. RunAcad compares the button text with UNAVAILABLE,
        /// which matches because SetupLanguage and WarningAddin write the same translated string.
        /// </summary>
        private readonly string
            BUILTIN = TranslationManager.Translate("Txt_BuiltIn", "BUILT-IN"),
            STANDARD = TranslationManager.Translate("Txt_Standard", "STANDARD"),
            UNAVAILABLE = TranslationManager.Translate("Btn_Unavailable", "UNAVAILABLE");
        /// <summary>
        /// Serves both as the folder box placeholder and as a sentinel: PreRunning refuses to run
        /// while Browse still holds exactly this text.
        /// </summary>
        private readonly string _selectFolderText = TranslationManager.Translate("Txt_SelectOutputFolder", "Select output folder...");
        /// <summary>
        /// Read from the settings file in ReadExportSettings and written back unchanged by
        /// WriteExportSettings, so the stored value carries over from run to run.
        /// </summary>
        private string _acadTemp = string.Empty;

        /// <summary>
        /// Filled by GetAcadTemplates in step with _viewModel.CadPaths. That is why RunAcad can use
        /// the index of the chosen display entry to find its real install path here.
        /// </summary>
        private List<string> _realAcadPaths = new List<string>();
        /// <summary>
        /// Replaced by StartRun from the chosen setting and by ApplyFallbackDWGOptions. Once a
        /// fallback is applied, it stays in force for the remaining sheets of the run.
        /// </summary>
        private DWGExportOptions dwgExportOptions = new DWGExportOptions();

        private readonly PribenexSheetsTo1DwgVm _viewModel;
        private readonly Element eType;

        private string _filePath;
        /// <summary>
        /// These three lists are filled together in SelectingViews from one selection, so element i
        /// of each belongs to ViewSheets[i]. They are passed unchanged to the AutoCAD command file.
        /// </summary>
        private List<string> _orientationList;
        private List<double> _paperHeightList;
        private List<double> _paperWidthList;
        private string _printerName;
        private DirectoryInfo _projectDir;
        private bool SelectClick = true;
        private List<int> _verInts;
        private Element oldTb;
        private ProgressBarWd progressBarWd;
        private FamilyInstance tbInstance;
        private bool _checkAcadSilentRunning;

        public List<ViewSheet> ViewSheets = new List<ViewSheet>();
        /// <summary>
        /// Holds one full DWG path per exported sheet, added in loop order before each export is
        /// attempted. WriteExportSheets hands the list to AutoCAD.
        /// </summary>
        private readonly List<string> _sheetFiles = new List<string>();

        public SheetsTo1DwgMultiLayoutWd(PribenexSheetsTo1DwgVm viewModel)
        {
            try
            {
                InitializeComponent();
                _viewModel = viewModel;
                DataContext = viewModel;
                Icon = AppConfig.Instance.IconWindow;
                SetupLanguage();
                var titleTemplate = TranslationManager.Translate("Title_SheetsToMultiLayout", "SHEETS TO MULTI-LAYOUTS - VER: {0}");
                // Set after SetupLanguage, so this versioned title replaces the plain localized
                // one written there.
                MainWindow.Title = string.Format(titleTemplate, AppConfig.AssemVersion);
                _viewModel.NoAsIndicated = false;
                Browse.Text = _selectFolderText;
                // GetRelativePath leaves strings shorter than 50 characters as they are, so the
                // placeholder is normally shown in full.
                Browse2.Text = GetRelativePath(_selectFolderText);
                // The order of these entries matters: GetExportedName treats index 0 as number
                // plus name and any other index as number only.
                Filename.ItemsSource = new List<string>
                {
                    TranslationManager.Translate("Opt_SheetNumberName", "Sheet Number - Sheet Name"),
                    TranslationManager.Translate("Opt_OnlySheetNumber", "Only Sheet Number"),
                };
                Filename.SelectedIndex = 0;
                _viewModel.ReadJson();

                // AcadAddinStt must run before ReadExportSettings, because the saved AutoCAD entry
                // is only restored when it is among the CadPaths detected here.
                AcadAddinStt();
                ReadExportSettings();
                CopyScrFile();
                ReadPrinterSettings();
            }
            catch (Exception ex)
            {
                Close();
                new ShowError(ex).Show();
            }
        }
        
        /// <summary>
        /// Writes localized text into every labelled control. AddinStt starts with the unavailable
        /// label, so RunAcad does nothing until AcadAddinStt sets a real status.
        /// </summary>
        private void SetupLanguage()
        {
            MainWindow.Title = TranslationManager.Translate("WindowTitle", "SHEETS TO 1 DWG EXPORTER");
            gbDataSource.Header = TranslationManager.Translate("GroupBox_DataSource", "Data Source");
            SelectSheetBt.Content = TranslationManager.Translate("Btn_SelectSheets", "Select Sheets");
            gbExportConfig.Header = TranslationManager.Translate("GroupBox_ExportConfig", "Export Configuration");
            
            ExportSetting.Content = TranslationManager.Translate("Btn_ExportSettings", "Export Settings");
            // Browse is set as the output folder textbox; keep localized placeholder too
            Browse2.Text = TranslationManager.Translate("Txt_SelectOutputFolder", "Select output folder...");
            
            gbEngineMode.Header = TranslationManager.Translate("GroupBox_EngineMode", "Engine & Mode");
            txtAcadVersion.Text = TranslationManager.Translate("Txt_AcadPluginVersion", "ACAD PLUGIN VERSION:");
            AddinStt.Content = TranslationManager.Translate("Btn_Unavailable", "UNAVAILABLE");
            RunInAcad.Content = TranslationManager.Translate("Rb_MergeDrawings", "Merge drawings by opening AutoCAD");
            txtAcad2020.Text = TranslationManager.Translate("Txt_Acad2020", "AutoCAD 2020+");
            NoMerging.Content = TranslationManager.Translate("Rb_ExportSeparate", "Export as separate files");
            
            var advSettingsTxt = TranslationManager.Translate("Txt_AdvancedSettings", "Advanced Settings");
            txtAdvSettingsBtn.Text = advSettingsTxt;
            txtAdvSettingsTitle.Text = advSettingsTxt;
            OKbtn.Content = TranslationManager.Translate("Btn_OK", "OK");
            
            txtLayoutRules.Text = TranslationManager.Translate("Txt_LayoutNamingRules", "Layout naming rules:");
            PrintSettings.Content = TranslationManager.Translate("Cb_AcadPrinterSettings", "AutoCAD Layout printer settings");
            txtPrinter.Text = TranslationManager.Translate("Txt_Printer", "Printer:");
            txtPaperSize.Text = TranslationManager.Translate("Txt_PaperSize", "Paper size:");
            var byDefaultTxt = TranslationManager.Translate("Txt_ByDefault", "By Default");
            SePrinter.Text = byDefaultTxt;
            SeSize.Text = byDefaultTxt;

            chkSheetSet.Content = TranslationManager.Translate("Cb_SetupSheetSet", "Setup sheet set manager");
            chkMergeLayers.Content = TranslationManager.Translate("Cb_MergeLayers", "Merge layers");
        }

        /// <summary>
        /// Installs the built-in AutoCAD add-in, then checks that it exists. The status turns to
        /// BUILT-IN on success; otherwise WarningAddin switches the window to separate-file export.
        /// </summary>
        private void CreateAcadBuiltInAddin()
        {
            CreateAcadAddin.Install();
            if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
                SetAddinStatus(BUILTIN, Colors.DodgerBlue);
            else WarningAddin();
        }

        /// <summary>
        /// Shows the sheet picker modally over this window. SelectingViews then reads the choice
        /// back through the IsSelected flags of AllViewsExtension. A null or false dialog result is
        /// reported as false.
        /// </summary>
        private bool OpenSheetList()
        {
            var sheetListWd = new SheetListWpf(_viewModel, true)
            {
                Owner = this
            };
            var dialogResult = sheetListWd.ShowDialog();
            // Returns focus to this window after the modal picker closes.
            Activate();
            Focus();
            return dialogResult ?? false;
        }

        private bool SelectingViews(object sender, RoutedEventArgs e)
        {
            ViewSheets = _viewModel.AllViewsExtension
                .Where(sheet => sheet.IsSelected)
                .Select(v => v.View)
                .ToList();
            // If nothing is selected yet, the picker opens. Cancelling it stops the run.
            if (!ViewSheets.Any()) if (!OpenSheetList()) return false;

            // The selection is read again because the picker may have changed it. The paper and
            // orientation lists are built from its printable sheets, so they stay aligned with
            // _sheetFiles, which gets no entry for a skipped sheet.
            var selectedSheetList = _viewModel.AllViewsExtension.Where(sheet => sheet.IsSelected).ToList();
            ViewSheets = selectedSheetList.Select(v => v.View).ToList();
            var printable = selectedSheetList.Where(s => s.View.CanBePrinted).ToList();
            _paperWidthList = printable.Select(s => s.PaperWidth).ToList();
            _paperHeightList = printable.Select(s => s.PaperHeight).ToList();
            _orientationList = printable.Select(s => s.OrientationStt).ToList();

            _printerName = _viewModel.Doc.PrintManager.PrinterName;

            // Covers the case where the picker was confirmed with no sheet ticked.
            if (ViewSheets.Count == 0)
            {
                MyMsgBox.Show(TranslationManager.Translate("Err_SelectSheetExport", "Please select at least one sheet to export!"), "LanvoRo Notification!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs SelectingViews and checks that a real output folder was chosen. Any exception is
        /// shown, logged and treated as a failed check.
        /// </summary>
        private bool PreRunning(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!SelectingViews(sender, e))
                    return false;

                if (Browse.Text == _selectFolderText || string.IsNullOrEmpty(Browse.Text))
                {
                    MyMsgBox.Show(_selectFolderText, string.Empty, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                MyMsgBox.Show(exception.Message, string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Logger.LogError(exception, AppConfig.Instance.Paths.LogPath);
                return false;
            }
        }

        private bool StartRun(object sender, RoutedEventArgs e)
        {
            if (!PreRunning(sender, e)) return false;

            try
            {
                // SettingList and DWGSettings are parallel, so the index of the selected name
                // picks its stored setting. With no selection, IndexOf gives -1, the lookup
                // throws, and the current options are kept.
                var source = _viewModel.DWGSettings[_viewModel.SettingList.IndexOf(_viewModel.SelectedSL)];
                dwgExportOptions = source.GetDWGExportOptions();
            }
            catch
            {
                // Giữ default options nếu có lỗi
            }

            return true;
        }

        /// <summary>
        /// For sheet number "A101" named "Ground Floor", index 0 gives "A101 - Ground Floor" and
        /// any other index gives "A101".
        /// </summary>
        private string GetExportedName(ViewSheet vs)
        {
            if (Filename.SelectedIndex == 0)
                return vs.SheetNumber + " - " + vs.Name;
            return vs.SheetNumber;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ThreadedProgressBar progress = null;
            try
            {
                if (!StartRun(sender, e)) return;

                var directoryPath = Browse.Text;
                var projectTitle = _viewModel.Doc.Title;

                // The sheets go into a subfolder named after the document title, for example
                // D:\Out\Tower. That subfolder may become Tower_v1 or similar if the first name
                // cannot be cleared.
                if (!TryPrepareProjectDirectory(directoryPath, projectTitle, out var projectPath))
                    return;

                _projectDir = new DirectoryInfo(projectPath);
                // Reserves 50 characters for the file names added later. A 215-character project
                // path gives 265, which exceeds 260 and is refused.
                if (_projectDir.FullName.Length + 50 > 260)
                {
                    MyMsgBox.Show(
                        TranslationManager.Translate("Err_PathTooLong", "File path is too long (over 260 characters). Please select a shorter path!"),
                        "LanvoRo Notification!");
                    return;
                }

                // The list is copied so the loop works on a snapshot of the selection.
                var selectedSheets = ViewSheets?.ToList() ?? new List<ViewSheet>();
                if (selectedSheets.Count == 0)
                {
                    MyMsgBox.Show(TranslationManager.Translate("Err_NoSheetsExport", "No drawing sheets to export."), "LanvoRo Notification!");
                    return;
                }

                // Hide main window while processing
                Visibility = Visibility.Hidden;
                // An empty delegate queued at ContextIdle lets pending render work finish, so the
                // window is actually hidden before the blocking export loop starts.
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                progress = new ThreadedProgressBar(selectedSheets.Count);
                var skipped = new ConcurrentBag<string>();
                for (var i = 0; i < selectedSheets.Count; i++)
                {
                    // The cancel flag is checked before each sheet, so a cancel stops before the
                    // next export rather than during one.
                    if (progress.Data.IsCancelled) break;

                    var sheet = selectedSheets[i];
                    var messageTemplate = TranslationManager.Translate("Msg_Processing", "Processing {0} ({1}/{2})...");
                    progress.Update(string.Format(messageTemplate, selectedSheets[i].SheetNumber, i + 1, selectedSheets.Count), i + 1, selectedSheets.Count);

                    // Sheets that cannot be printed are not exported and add no entry to
                    // _sheetFiles. Only their numbers are collected for the closing message.
                    if (sheet.CanBePrinted)
                        LastStepForExport(sheet, projectPath);
                    else
                        skipped.Add(sheet.SheetNumber);
                }

                if (progress.Data.IsCancelled)
                {
                    MyMsgBox.Show(TranslationManager.Translate("Msg_ProcessCanceled", "Process canceled by user!"), "LanvoRo Notification!");
                    return;
                }

                // The merged drawing sits beside the sheet folder: with D:\Out and title Tower it
                // is D:\Out\Tower.dwg, while the sheets are in D:\Out\Tower.
                _filePath = Path.Combine(directoryPath, projectTitle + ".dwg");

                _viewModel.WriteJson();

                // With separate files chosen, no AutoCAD files are written and AutoCAD is not
                // started; the skipped sheets are still reported.
                if (!_viewModel.NoMerging)
                {
                    // Both JSON files are written before RunAcad starts AutoCAD.
                    WriteExportSheets();
                    WriteExportSettings();
                    RunAcad();
                }

                if (!skipped.IsEmpty)
                {
                    var skippedArr = skipped.ToArray();
                    var skippedTemplate = TranslationManager.Translate("Msg_SheetsSkipped", "Some sheets were skipped:\n{0}");
                    MyMsgBox.Show(string.Format(skippedTemplate, string.Join(", ", skippedArr)), "LanvoRo Notification!");
                }
            }
            catch (Exception ex)
            {
                CatchTotalExceptions(ex);
            }
            finally
            {
                // Runs on every path, including early returns, so the progress window and this
                // window are always closed once OK was pressed.
                progress?.Close();
                Close();
            }
        }

        /// <summary>
        /// Deletes any existing folder named after the project and recreates it empty, so the run
        /// starts with no leftover DWG files. If that throws, for example because a file inside is
        /// open, the next attempt targets Title_v1, then Title_v2 and so on. After MaxDeleteRetries
        /// failed attempts it shows a message and returns false.
        /// </summary>
        private bool TryPrepareProjectDirectory(string baseDir, string projectTitle, out string projectPath)
        {
            projectPath = Path.Combine(baseDir, projectTitle);

            for (var attempt = 0; attempt < MaxDeleteRetries; attempt++)
                try
                {
                    if (Directory.Exists(projectPath))
                        FileSystem.DeleteDirectory(projectPath, UIOption.OnlyErrorDialogs, RecycleOption.DeletePermanently);

                    Directory.CreateDirectory(projectPath);
                    return true;
                }
                catch (Exception)
                {
                    projectPath = Path.Combine(baseDir, $"{projectTitle}_v{attempt + 1}");
                    if (!Directory.Exists(projectPath)) continue;
                }

            MyMsgBox.Show(TranslationManager.Translate("Err_PrepareFolder", "Cannot prepare the project folder after multiple attempts."), "LanvoRo Notification!");
            return false;
        }

        /// <summary>
        /// Returns early when no add-in is available. Otherwise it starts AutoCAD in the background
        /// through RunAutoCadBg with the install path chosen in the combo box. Failures are logged
        /// and shown.
        /// </summary>
        private void RunAcad()
        {
            if (AddinStt?.Content == null) return;
            if (AddinStt.Content.ToString() == UNAVAILABLE) return;

            string acadPath = null;
            // If the chosen entry has no matching real path, acadPath stays null and is passed on
            // as is.
            var index = _viewModel.CadPaths.IndexOf(_viewModel.CadPath);
            if (index >= 0 && index < _realAcadPaths.Count)
            {
                acadPath = _realAcadPaths[index];
            }

            try
            {
                new RunAutoCadBg(acadPath).Run();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, AppConfig.Instance.Paths.LogPath);
                new ShowError(ex).Show();
            }
        }

        /// <summary>
        /// Set when the window closes; the constructor closes it when AutoCAD stays open or the
        /// add-in cannot be used, and the command then does not show it.
        /// </summary>
        public bool IsClosed { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
        }

        private void CatchTotalExceptions(Exception ex)
        {
            Close();
            new ShowError(ex).Show();
        }

        /// <summary>
        /// Called once per sheet, so MergedViews is set again even after StartRun or
        /// ApplyFallbackDWGOptions replaced the options object.
        /// </summary>
        private void SetExportSetting()
        {
            using (var transaction = new Transaction(_viewModel.Doc))
            {
                transaction.Start("Set Export Settings");
                // LUÔN BẬT Merged viewports để export đúng Crop Region Shape của các nhãn chú thích
                dwgExportOptions.MergedViews = true;
                transaction.Commit();
            }
        }

        /// <summary>
        /// When AlignVertical is set, each sheet goes into a subfolder named from its sheet date.
        /// Sheets that share a value therefore end up in the same folder.
        /// </summary>
        private void LastStepForExport(ViewSheet vs, string directoryPath)
        {
            SetExportSetting();
            if (_viewModel.AlignVertical)
            {
                var folderName = GetFolderName(vs);
                directoryPath = Path.Combine(directoryPath, folderName);
                Directory.CreateDirectory(directoryPath);
            }

            ExportSheet(vs, new DirectoryInfo(directoryPath));
        }

        /// <summary>
        /// Uses the sheet date, or the issue date when that is empty, with the pattern characters
        /// removed so slashes and dots cannot split or mangle the folder name. A null value falls
        /// back to "Sheet". An empty string stays empty, so the sheet lands in the project folder
        /// itself.
        /// </summary>
        private string GetFolderName(ViewSheet vs)
        {
            var date = vs.get_Parameter(BuiltInParameter.SHEET_DATE)?.AsValueString();

            if (string.IsNullOrEmpty(date))
                date = vs.get_Parameter(BuiltInParameter.SHEET_ISSUE_DATE)?.AsValueString();

            return Regex.Replace(date ?? "Sheet", InvalidCharPattern, "");
        }

        private void ExportSheet(ViewSheet vs, DirectoryInfo directory)
        {
            // If stripping leaves nothing, the element id keeps the name unique, for example
            // "Sheet_" followed by the id value.
            var filename = Regex.Replace(GetExportedName(vs), InvalidCharPattern, "");
            if (string.IsNullOrWhiteSpace(filename))
                filename = "Sheet_" + vs.Id.GetIdValue();

            // The path is recorded before the export attempt, so it is listed even when every
            // attempt below fails.
            _sheetFiles.Add(Path.Combine(directory.FullName, filename + ".dwg"));

            try
            {
                // Each attempt constructs ExportDWGoption with the options, sheet id, folder and
                // file name.
                new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, filename);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // A Revit argument error triggers one retry with the fallback options. Those
                // options then remain in dwgExportOptions for the rest of the run.
                ApplyFallbackDWGOptions();
                new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, filename);
            }
            catch (IOException ex)
            {
                // File system errors are reported without a retry.
                MyMsgBox.Show($"Export failed due to file system error:\n{ex.Message}",
                    "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.ToString(), string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // Any other error is shown, then one retry follows with a new default
                // DWGExportOptions, views still merged, that leaves the shared field untouched. A
                // second failure is passed over, and the run goes on with the next sheet.
                try { new ExportDWGoption(new DWGExportOptions { MergedViews = true }, _viewModel, vs.Id, directory.FullName, filename); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Builds options from the last stored DWG setting, forcing merged views, R2018 format,
        /// hidden reference planes and approximate text. With no stored settings, dwgExportOptions
        /// is left unchanged.
        /// </summary>
        private void ApplyFallbackDWGOptions()
        {
            var lastSetting = _viewModel.DWGSettings.LastOrDefault();
            if (lastSetting != null)
            {
                dwgExportOptions = lastSetting.GetDWGExportOptions();
                dwgExportOptions.MergedViews = true;
                dwgExportOptions.FileVersion = ACADVersion.R2018;
                dwgExportOptions.HideReferencePlane = true;
                dwgExportOptions.TextTreatment = TextTreatment.Approximate;
            }
        }

        /// <summary>
        /// When the folder dialog is confirmed, the chosen path goes to Browse and the view model.
        /// Browse2 shows the shortened form.
        /// </summary>
        private void btnBr_Click(object sender, RoutedEventArgs e)
        {
            if (!new BrowseSavePath().BrowseFolder()) return;
            Browse.Text = _viewModel.DirPath = BrowseSavePath.FolderPath;
            Browse2.Text = GetRelativePath(Browse.Text);
        }

        /// <summary>
        /// Opens the picker only when the project has sheets. The dialog result is not used here,
        /// because the selection is read later from the IsSelected flags.
        /// </summary>
        private void Select_Views(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.AllView.Any())
            {
                MyMsgBox.Show(TranslationManager.Translate("Err_NoSheetsInProject", "There are no drawing sheets in the project!\nPlease create at least one."), "LanvoRo Notification!");
                SelectClick = false;
                return;
            }

            OpenSheetList();
        }

        /// <summary>
        /// Decides which AutoCAD add-in the run uses. An existing built-in add-in that cannot be
        /// removed is kept. Otherwise an installed premium add-in is used if its version check
        /// passes, and if neither applies the built-in one is installed. An open AutoCAD or a
        /// failed premium version check closes the window; any exception falls back to
        /// WarningAddin.
        /// </summary>
        private void AcadAddinStt()
        {
            try
            {
                // Fills _realAcadPaths through the ref parameter, in step with the display list
                // returned in Item1. The first display entry becomes the default choice.
                var tuple = CreateAcadAddin.GetAcadTemplates(ref _realAcadPaths);
                _viewModel.CadPaths = tuple.Item1;
                _verInts = tuple.Item2;
                _viewModel.CadPath = _viewModel.CadPaths.FirstOrDefault();

                if (!CreateAcadAddin.EnsureAutoCadClosed())
                {
                    Close();
                    return;
                }

                if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
                {
                    if (!CreateAcadAddin.ForceToRemoveBuiltin())
                    {
                        SetAddinStatus(BUILTIN, Colors.DodgerBlue);
                        return;
                    }
                }

                // 2. NẾU CÓ PREMIUM, NHẢY CẢ VÀO DÙNG PREMIUM LUÔN KHÔNG CẦN LÀM GÌ THÊM (ALREADY INSTALLED)
                if (CreateAcadAddin.CheckPremiumAcadAddinExist())
                {
                    if (!CreateAcadAddin.CheckPremiumAcadVersion())
                    {
                        Close();
                        return;
                    }

                    SetAddinStatus(STANDARD, Colors.Purple);
                    return;
                }

                // 3. NẾU KHÔNG CÓ CẢ BUILT-IN LẪN PREMIUM, MỚI TỰ CÀI BUILT-IN LÊN
                CreateAcadBuiltInAddin();
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK,
                    MessageBoxImage.None);
                WarningAddin();
            }
        }

        private void SetAddinStatus(string content, Color color)
        {
            AddinStt.Content = content;
            AddinStt.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// Forces separate-file export in both the radio button and the view model, marks the
        /// add-in red and disables the AutoCAD controls, so the user cannot pick a merge that
        /// RunAcad would skip.
        /// </summary>
        private void WarningAddin()
        {
            NoMerging.IsChecked = _viewModel.NoMerging = true;
            AddinStt.Content = UNAVAILABLE;
            AddinStt.Foreground = new SolidColorBrush(Colors.Red);
            AcadSettings.IsEnabled = false;
        }

        /// <summary>
        /// Copies the AutoCAD script from the settings folder to the script path, overwriting any
        /// earlier copy. A failed copy shows the error and closes the window.
        /// </summary>
        private void CopyScrFile()
        {
            try
            {
                File.Copy(Path.Combine(AppConfig.Instance.SettingFolder, "acadCommand.scr"),
                    AppConfig.Instance.Paths.AcadScriptFile, true);
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.Question);
                Close();
            }
        }

        /// <summary>
        /// Shortens paths of 50 or more characters to their last two folders, measured from the
        /// grandparent. "C:\Users\me\Documents\Projects\Tower\Exports\Revit" becomes
        /// "...\Exports\Revit". Any exception, including a null input, returns the input unchanged.
        /// </summary>
        private string GetRelativePath(string fileSpec)
        {
            try
            {
                if (fileSpec.Length >= 50)
                {
                    //return a shorter path.
                    var folder = Path.GetDirectoryName(Path.GetDirectoryName(fileSpec));
                    var pathUri = new Uri(fileSpec);
                    // Folder must end in a slash to indicate that it is a folder
                    if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        folder += Path.DirectorySeparatorChar;

                    var folderUri = new Uri(folder);
                    return @"...\" + Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString()
                        .Replace('/', Path.DirectorySeparatorChar));
                }
            }
            catch (Exception)
            {
            }

            return fileSpec;
        }

        /// <summary>
        /// Setting DialogResult closes this window. A monitor then waits for Revit's DWG export
        /// command, posted here, to end.
        /// </summary>
        private void ExportSetting_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            var monitor = new RevitCommandEndedMonitor(_viewModel.UiApp);
            monitor.CommandEnded += OnCommandEnded;
            _viewModel.UiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportDWG));
        }

        private void OnCommandEnded(object sender, EventArgs e)
        {
            try
            {
                // The command id contains the translated panel name, so it only resolves when it
                // matches the ribbon panel label in the current language.
                var dwgExportId = "CustomCtrl_%CustomCtrl_%LanvoRo%" + TranslationManager.Translate("Panel_DwgTools", "DWG Tools") + "%ExportDWG";
                var id = RevitCommandId.LookupCommandId(dwgExportId);
                _viewModel.UiApp.PostCommand(id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, AppConfig.Instance.Paths.LogPath);
                MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!");
            }
        }

        private void AddinStt_OnClick(object sender, RoutedEventArgs e)
        {
            ShowPluginInfo();
        }

        // ADDIN
        private void ShowPluginInfo()
        {
            var viewAcadDetail = new PluginInfo();
            viewAcadDetail.ShowDialog();
        }

        /// <summary>
        /// Runs after the check state has changed, so the view model already holds the new value.
        /// Turning the option off just saves it. Turning it on asks for confirmation, Cancel sets
        /// it back to false, and the result is saved either way.
        /// </summary>
        private void PrinterSettings_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.TurnOnPrinterSettings)
            {
                WritePrinterSettings();
                return;
            }

            var printerSettingsMessage = TranslationManager.Translate("Msg_PrinterSettings",
                "AutoCAD printer settings will be configured during execution!\nYou need to enable this option to open the settings.");
            var result = MyMsgBox.Show(printerSettingsMessage, string.Empty, MessageBoxButton.OKCancel,
                MessageBoxImage.Information);
            if (result == MessageBoxResult.OK)
                _viewModel.TurnOnPrinterSettings = true;
            else _viewModel.TurnOnPrinterSettings = false;

            WritePrinterSettings();
        }

        private void OpenFlyOut_OnClick(object sender, RoutedEventArgs e)
        {
            FlyOutPanel.Visibility = OpenFlyOut.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void WriteExportSheets()
        {
            // Run from autocad level
            try
            {
                var expSheetFile = new ExportSheetsClassForAcad
                {
                    RunAcadVisible = _viewModel.RunAcadVisible,
                    RunAcadSilent = false,
                    NoMerging = _viewModel.NoMerging,
                    SheetFiles = _sheetFiles,
                    PaperWidthList = _paperWidthList,
                    PaperHeightList = _paperHeightList,
                    OrientationList = _orientationList,
                    PrinterName = _printerName,
                    ChangeColorEntity = _viewModel.ChangeColorEntity,
                    RasterToOle = _viewModel.RasterToOle,
                    OpenFile2 = _viewModel.OpenFile2,
                    ShowSettings = _viewModel.ShowSettings,
                    FilePath = _filePath,
                    ProjectDir = _projectDir.FullName,
                    MergeLayers = _viewModel.MergeLayers,
                    AutoAudit = _viewModel.AutoAudit,
                    GenSheetSetManager = _viewModel.GenSheetSetManager
                };
                var serialize = JsonConvert.SerializeObject(expSheetFile, DataFormatting.Indented);
                File.WriteAllText(AppConfig.Instance.Paths.AcadCmdFile, serialize);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Restores only the silent-run flag from the command file. A missing or malformed file
        /// leaves the field as it was.
        /// </summary>
        private void ReadExportSheets()
        {
            try
            {
                var readAllText = File.ReadAllText(AppConfig.Instance.Paths.AcadCmdFile);
                var saved = JsonConvert.DeserializeObject<ExportSheetsClassForAcad>(readAllText);
                _checkAcadSilentRunning = saved.RunAcadSilent;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the window choices, including the output folder and chosen AutoCAD entry, for
        /// ReadExportSettings to restore next time. Write errors are ignored.
        /// </summary>
        private void WriteExportSettings()
        {
            try
            {
                var expSettingClass = new ExportSettingsRvtClass
                {
                    RunAcadVisible = _viewModel.RunAcadVisible,
                    RunAcadSilent = false,
                    NoMerging = _viewModel.NoMerging,
                    SaveFolder = Browse.Text,
                    AcadPath = _acadTemp,
                    CadPath = _viewModel.CadPath,
                    ChangeColorEntity = _viewModel.ChangeColorEntity,
                    RasterToOle = _viewModel.RasterToOle,
                    OpenFile2 = _viewModel.OpenFile2,
                    ShowSettings = _viewModel.ShowSettings,
                    MergeLayers = _viewModel.MergeLayers,
                    AutoAudit = _viewModel.AutoAudit,
                    GenSheetSetManager = _viewModel.GenSheetSetManager
                };
                var serialize = JsonConvert.SerializeObject(expSettingClass, DataFormatting.Indented);
                File.WriteAllText(AppConfig.Instance.Paths.MultilayoutsSetFile, serialize);
            }
            catch
            {
            }
        }

        private void ReadExportSettings()
        {
            try
            {
                var readAllText = File.ReadAllText(AppConfig.Instance.Paths.MultilayoutsSetFile);
                var saved = JsonConvert.DeserializeObject<ExportSettingsRvtClass>(readAllText);
                _acadTemp = saved.AcadPath;

                Browse.Text = saved.SaveFolder;
                // A saved AutoCAD entry is applied only if that install was detected again this
                // time; otherwise the first detected entry stays selected.
                if (_viewModel.CadPaths.Contains(saved.CadPath))
                    _viewModel.CadPath = saved.CadPath;
                Browse2.Text = GetRelativePath(Browse.Text);
                _viewModel.ChangeColorEntity = saved.ChangeColorEntity;
                _viewModel.RasterToOle = saved.RasterToOle;
                _viewModel.RunAcadVisible = saved.RunAcadVisible;
                // An unavailable add-in keeps the separate-file export that WarningAddin chose.
                _viewModel.NoMerging = saved.NoMerging || AddinStt.Content?.ToString() == UNAVAILABLE;
                _viewModel.OpenFile2 = saved.OpenFile2;
                _viewModel.ShowSettings = saved.ShowSettings;
                _viewModel.MergeLayers = saved.MergeLayers;
                _viewModel.AutoAudit = saved.AutoAudit;
                _viewModel.GenSheetSetManager = saved.GenSheetSetManager;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shown for printer and paper size when no usable saved values exist.
        /// </summary>
        private readonly string _default = TranslationManager.Translate("Opt_Default", "-Default-");

        /// <summary>
        /// Saves the printer and paper labels as displayed, together with the on/off flag, to the
        /// printer settings file.
        /// </summary>
        private void WritePrinterSettings()
        {
            var prSet = new AcadPrinters
            {
                SePrinter = SePrinter.Text,
                SeSize = SeSize.Text,
                TurnOnPrinterSettings = _viewModel.TurnOnPrinterSettings
            };
            var serialize = JsonConvert.SerializeObject(prSet, DataFormatting.Indented);
            File.WriteAllText(AppConfig.Instance.Paths.PrinterSettingsFile, serialize);
        }

        private void ReadPrinterSettings()
        {
            try
            {
                var readAllText = File.ReadAllText(AppConfig.Instance.Paths.PrinterSettingsFile);
                var saved = JsonConvert.DeserializeObject<AcadPrinters>(readAllText);
                SePrinter.Text = saved.SePrinter;
                SeSize.Text = saved.SeSize;
            }
            catch (Exception)
            {
                // A missing or unreadable file resets both labels to the default text.
                SeSize.Text = SePrinter.Text = _default;
            }

            // If either saved label is empty, both are reset, so the printer and paper size are
            // never shown half-filled.
            if (string.IsNullOrEmpty(SePrinter.Text) || string.IsNullOrEmpty(SeSize.Text))
                SeSize.Text = SePrinter.Text = _default;
        }
    }
}
