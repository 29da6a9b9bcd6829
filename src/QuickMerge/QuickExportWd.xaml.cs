/*
 * Runs the export dialog end to end: on open it loads saved choices, checks the AutoCAD add-in
 * status, copies the CAD script and restores the scale options. On OK it checks the sheet
 * selection and output folder, recreates a per-project subfolder and exports each printable sheet
 * to its own DWG with the selected Revit export setup. It then writes the settings and scale JSON
 * files and starts AutoCAD in the background, unless the add-in status reads unavailable. The
 * DWGExportOptions field is shared state: StartRun fills it, the fallback path replaces it, and
 * every sheet export reads it.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using LanvoRo.Localization;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.MultiLayout;
using LanvoRo.Others;
using LanvoRo.SendError;
using LanvoRo.SheetList;
using LanvoRo.Settings;
using LanvoRo.ThisApp;
using Newtonsoft.Json;
using Color = System.Windows.Media.Color;

namespace LanvoRo.QuickMerge
{
	/// <summary>
	/// Interaction logic for QuickExportWd.xaml
	/// </summary>
	public partial class QuickExportWd
	{
		/// <summary>
		/// Characters that are not valid in AutoCAD layer names or sheet labels.
		/// </summary>
		private const string InvalidCharPattern = "[@&{}~;`:'\\()/<>#.]";

		/// <summary>
		/// Number of attempts when clearing or recreating the export directory.
		/// </summary>
		private const int MaxDeleteRetries = 10;

		/// <summary>
		/// These translated labels are shown on the AddinStt button, and RunAcad compares the
		/// button text against UNAVAILABLE, so the label text itself acts as the add-in state.
		/// </summary>
		private readonly string BUILTIN = "Txt_BuiltIn".Translate("BUILT-IN");
		private readonly string STANDARD = "Txt_Standard".Translate("STANDARD");
		private readonly string UNAVAILABLE = "Btn_Unavailable".Translate("UNAVAILABLE");

		private readonly PribenexSheetsTo1DwgVm _viewModel;
		private readonly Element eType;
		private DirectoryInfo? _projectDir;
		/// <summary>
		/// Runs parallel to the view model's CadPaths: the same index gives the real install path
		/// behind each display entry.
		/// </summary>
		private List<string> _realAcadPaths;

		/// <summary>
		/// Placeholder text kept in Browse until a folder is chosen; PreRunning treats it as "no
		/// folder selected".
		/// </summary>
		private readonly string _selectFolderText = "Txt_SelectOutputFolder".Translate("Select output folder...");
		/// <summary>
		/// Round-tripped unchanged from the saved AcadPath setting into the next saved file.
		/// </summary>
		private string _acadTemp = string.Empty;
		private Element oldTb;
		private ProgressBarWd? progressBarWd;

		private FamilyInstance? tbInstance;

		private string? _fileName;

		/// <summary>
		/// Starts as default options, so exports still get options if the selected setup cannot be
		/// resolved in StartRun.
		/// </summary>
		private DWGExportOptions dwgExportOptions = new();
		private bool SelectClick = true;
		private List<int> _verInts;

		public List<ViewSheet> ViewSheets = [];
		/// <summary>
		/// Records each target DWG path before its export runs, so it also holds paths whose export
		/// failed.
		/// </summary>
		private readonly List<string> _sheetFiles = [];

		public QuickExportWd(PribenexSheetsTo1DwgVm viewModel)
		{
			try
			{
				InitializeComponent();

				_viewModel = viewModel;
				DataContext = viewModel;
				Icon = AppConfig.Instance.IconWindow;

				// SetupLanguage sets a plain title, so the versioned title must be assigned after
				// it.
				SetupLanguage();
				var titleTemp = "Title_QuickExport".Translate("EXPORT SHEETS TO MODEL SPACE - VER: {0}");
				MainWindow.Title = string.Format(titleTemp, AppConfig.AssemVersion);

				_viewModel.NoAsIndicated = false;
				Browse.Text = _selectFolderText;
				// The placeholder is shorter than 50 characters, so GetRelativePath returns it
				// unchanged.
				Browse2.Text = GetRelativePath(_selectFolderText);

				_viewModel.ReadJson();
				// The add-in check fills CadPaths before ReadExportSettings runs, because saved
				// CadPath values are restored only when they are in that list.
				AcadAddinStt();
				ReadExportSettings();
				CopyScrFile();
				// Runs last so the saved template path overrides nothing; the existence check
				// below then falls back to acadiso.dwt and hides the file name label.
				ReadLayoutScaleInfo();

				if (File.Exists(txtTemplatePath.Text))
				{
					TempName.Text = Path.GetFileName(txtTemplatePath.Text);
					TempName.Visibility = Visibility.Visible;
				}
				else
				{
					txtTemplatePath.Text = "acadiso.dwt";
					TempName.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception e)
			{
				// Any setup failure closes the dialog before the error window is shown.
				Close();
				new ShowError(e).Show();
			}
		}

		private void CreateAcadBuiltInAddin()
		{
			CreateAcadAddin.Install();

			// Installation is checked rather than assumed: a failed install leaves the status
			// UNAVAILABLE and disables the AutoCAD path selector.
			if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
				SetAddinStatus(BUILTIN, Colors.DodgerBlue);
			else
				WarningAddin();
		}

		private void SetupLanguage()
		{
			MainWindow.Title = "WindowTitle".Translate("SHEETS TO 1 DWG EXPORTER");

			gbDataSource.Header = "GroupBox_DataSource".Translate("Data Source");
			SelectSheetBt.Content = "Btn_SelectSheets".Translate("Select Sheets");

			gbExportConfig.Header = "GroupBox_ExportConfig".Translate("Export Configuration");
			ExportSetting.Content = "Btn_ExportSettingsCaps".Translate("EXPORT SETTINGS");
			Browse2.Text = "Txt_SelectOutputFolder".Translate("Select output folder...");
			txtAcadTemplate.Text = "Txt_AcadTemplate".Translate("AutoCAD Template File (.dwt):");
			btnBrowse.Content = "Btn_Browse".Translate("Browse...");

			gbConversionScale.Header = "GroupBox_ConversionScale".Translate("Conversion Scale Options");
			rbScaleAsIndicatedMin.Content = "Rb_ScaleMin".Translate("Scale model based on layout (Default Min Scale if As Indicated)");
			rbScaleAsIndicatedMin.ToolTip = "ToolTip_ScaleMin".Translate("Uses layout scale for conversion. If multiple scales exist, the smallest available scale will be used.");
			
			rbKeep1to1.Content = "Rb_Keep1to1".Translate("Keep layout scale at 1:1 in model space");
			rbKeep1to1.ToolTip = "ToolTip_Keep1to1".Translate("Objects in model space will have the exact same size as they appear on the layout paper.");

			rbScaleAsIndicated1to1.Content = "Rb_Scale1to1".Translate("Scale model based on layout (Default 1:1 if As Indicated)");
			rbScaleAsIndicated1to1.ToolTip = "ToolTip_Scale1to1".Translate("Uses layout scale for conversion. If multiple scales exist, 1:1 will be used as the fallback.");

			gbEngineMode.Header = "GroupBox_EngineMode".Translate("Engine & Mode");
			txtAcadVersion.Text = "Txt_AcadPluginVersion".Translate("ACAD PLUGIN VERSION:");
			AddinStt.Content = "Btn_Unavailable".Translate("UNAVAILABLE");
			txtAcad2020.Text = "Txt_Acad2020".Translate("AutoCAD 2020+");
			OKbtn.Content = "Btn_OK".Translate("OK");
		}

		/// <summary>
		///     Opens the sheet list dialog
		/// </summary>
		private bool OpenSheetList()
		{
			var sheetListWpf = new SheetListWpf(_viewModel, false)
			{
				Owner = this
			};

			var result = sheetListWpf.ShowDialog();
			// Brings this window back to the front after the modal child closes.
			Activate();
			Focus();

			if (result == true)
				return true; // User clicked OK

			return false; // User clicked Cancel or closed
		}

		/// <summary>
		///     Collects the selected sheets, opening the sheet list when none is selected
		/// </summary>
		private bool SelectingViews(object sender, RoutedEventArgs e)
		{
			// The first read uses whatever was selected in the view model earlier, for example
			// from a previous Select Sheets click.
			ViewSheets = _viewModel.AllViewsExtension.Where(sheet => sheet.IsSelected).Select(v => v.View)
				.ToList();
			// The sheet list opens at most once here; if the user cancels, the export stops
			// without a message.
			if (!ViewSheets.Any()) // check if select all list null
				if (OpenSheetList() == false) // if user not check lisheet again, not open next method
					return false;
			// The selection is read again because the sheet list edits IsSelected on the same view
			// model items.
			var selectedViews= _viewModel.AllViewsExtension.Where(sheet => sheet.IsSelected).ToList(); // check again with if select again
			ViewSheets = selectedViews.Select(v => v.View).ToList();
			if (ViewSheets.Count == 0) // if user not select sheet, show message
			{
				MyMsgBox.Show("Err_SelectSheetExport".Translate("Please select at least one sheet to export!"),
					"LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
				return false;
			}

			return true;
		}

		/// <summary>
		///     This method will apply all prepare function
		/// </summary>
		private bool PreRunning(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SelectingViews(sender, e) == false) return false;

				// Both the placeholder and an empty value mean no output folder; the placeholder
				// text is also reused as the error message.
				if (Browse.Text == _selectFolderText || string.IsNullOrEmpty(Browse.Text))
				{
					MyMsgBox.Show(_selectFolderText, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}

				return true;
			}
			catch (Exception exception)
			{
				MyMsgBox.Show(exception.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
				Logger.LogError(exception, AppConfig.Instance.Paths.LogPath, "", "");
				return false;
			}
		}

		/// <summary>
		///     This method will start the command
		/// </summary>
		private bool StartRun(object sender, RoutedEventArgs e)
		{
			if (PreRunning(sender, e) == false) return false;
			try
			{
				// SettingList and DWGSettings are parallel lists. If SelectedSL is missing,
				// IndexOf gives -1, the indexer throws, and the options already in
				// dwgExportOptions are kept.
				var dwgSetting = _viewModel.DWGSettings[_viewModel.SettingList.IndexOf(_viewModel.SelectedSL)];
				dwgExportOptions = dwgSetting.GetDWGExportOptions();
			}
			catch (Exception)
			{
				// ignored
			}

			return true;
		}

		/// <summary>
		/// The raw sheet number is the DWG base name; ExportSheet strips invalid characters
		/// afterwards.
		/// </summary>
		private string GetExportedName(ViewSheet vs)
		{
			return vs.SheetNumber;
		}

		/// <summary>
		///     Button OK: exports the selected sheets, then runs AutoCAD
		/// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			ThreadedProgressBar? progressBar = null;
			try
			{
				// Returns here do not skip the finally block, so the dialog also closes when
				// validation fails.
				if (!StartRun(sender, e)) return;

				var baseDir = Browse.Text;
				var projectTitle = _viewModel.Doc.Title;
				if (!TryPrepareProjectDirectory(baseDir, projectTitle, out var projectPath))
					return;

				_projectDir = new DirectoryInfo(projectPath);
				// Leaves 50 characters for sheet file names under the 260-character path limit;
				// for example a 215-character folder gives 265 and is rejected.
				if (_projectDir.FullName.Length + 50 > 260)
				{
					MyMsgBox.Show("Err_PathTooLong".Translate("File path is too long (over 260 characters). Please select a shorter path!"),
						"LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
					return;
				}

				var sheets = ViewSheets?.ToList() ?? new List<ViewSheet>();
				if (sheets.Count == 0)
				{
					MyMsgBox.Show("Err_NoSheetsExport".Translate("No drawing sheets to export."),
						"LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
					return;
				}

				// Hides the dialog, then waits for the dispatcher to reach ContextIdle so the hide
				// is rendered before the blocking export loop starts.
				Visibility = Visibility.Hidden;
				Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);

				progressBar = new ThreadedProgressBar(sheets.Count);
				var skippedSheets = new ConcurrentBag<string>();
				for (var i = 0; i < sheets.Count; i++)
				{
					// Cancellation is checked only between sheets, so a sheet export already
					// running always finishes.
					if (progressBar.Data.IsCancelled) break;

					var sheet = sheets[i];
					var processingTemp = "Msg_Processing".Translate("Processing {0} ({1}/{2})...");
					progressBar.Update(string.Format(processingTemp, sheet.SheetNumber, i + 1, sheets.Count), i + 1, sheets.Count);

					// Sheets Revit cannot print are not exported; their numbers are collected and
					// reported after AutoCAD is started.
					if (sheet.CanBePrinted)
						LastStepForExport(sheet, projectPath);
					else
						skippedSheets.Add(sheet.SheetNumber);
				}

				// A cancelled run writes no settings and does not start AutoCAD, although DWGs
				// already exported stay in the folder.
				if (progressBar.Data.IsCancelled)
				{
					MyMsgBox.Show("Msg_ProcessCanceled".Translate("Process canceled by user!"),
						"LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
					return;
				}

				// FileName in the scale JSON is the document title.
				_fileName = projectTitle;
				_viewModel.WriteJson();
				// The settings and both scale files are written before RunAcad, which comes last.
				WriteExportSettings();
				WriteLayoutScaleInfo();
				WriteLayoutScaleSettings();
				RunAcad();

				if (!skippedSheets.IsEmpty)
				{
					var skippedTemp = "Msg_SheetsSkipped".Translate("Some sheets were skipped:\n{0}");
					// ConcurrentBag does not keep insertion order, so the skipped sheet numbers
					// may be listed in any order.
					MyMsgBox.Show(string.Format(skippedTemp, string.Join(", ", skippedSheets.ToArray())),
						"LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
				}
			}
			catch (Exception ex)
			{
				CatchTotalExceptions(ex);
			}
			finally
			{
				progressBar?.Close();
				// Always runs, so the dialog closes after success, cancellation, validation
				// failure or error.
				Close();
			}
		}

		/// <summary>
		///     Makes sure we always have a project folder we can write to.
		/// </summary>
		private bool TryPrepareProjectDirectory(string baseDir, string projectTitle, out string projectPath)
		{
			// Tries the plain title first; each failure moves to a numbered name, so attempts go
			// Title, Title_v1 … Title_v9, ten in all.
			projectPath = Path.Combine(baseDir, projectTitle);
			for (int attempt = 0; attempt < MaxDeleteRetries; attempt++)
			{
				try
				{
					// An existing folder from an earlier run is deleted permanently, not moved to
					// the Recycle Bin, so every export starts from an empty folder.
					if (Directory.Exists(projectPath))
						Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(
							projectPath,
							Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
							Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently);
					Directory.CreateDirectory(projectPath);
					return true;
				}
				catch
				{
					// Any failure from deleting or creating the folder moves on to the next
					// suffixed name; after the tenth failure projectPath holds Title_v10, which
					// was never tried.
					projectPath = Path.Combine(baseDir, $"{projectTitle}_v{attempt + 1}");
				}
			}

			MyMsgBox.Show("Err_PrepareFolder".Translate("Cannot prepare the project folder after multiple attempts."), "LanvoRo Notification!",
				MessageBoxButton.OK, MessageBoxImage.None);
			return false;
		}

		/// <summary>
		///     This method will run AutoCAD as background, then export
		/// </summary>
		private void RunAcad()
		{
			// No AutoCAD run when the add-in check left the status UNAVAILABLE.
			if (AddinStt?.Content == null) return;
			if (AddinStt.Content.ToString() == UNAVAILABLE) return;

			string? currentPath = null;
			// Maps the shown CadPath to its real path by index; if it is not found, currentPath
			// stays null and RunAutoCadBg receives null.
			var index = _viewModel.CadPaths.IndexOf(_viewModel.CadPath);
			if (index >= 0 && index < _realAcadPaths.Count)
				currentPath = _realAcadPaths[index];

			try
			{
				new RunAutoCadBg(currentPath).Run();
			}
			catch (Exception exception)
			{
				// Errors from launching AutoCAD are logged and shown, and do not stop the dialog
				// from closing.
				Logger.LogError(exception, AppConfig.Instance.Paths.LogPath, "", "");
				new ShowError(exception).Show();
			}
		}

		/// <summary>
		///     Set when the window closes; the constructor closes it when AutoCAD stays open or the
		///     add-in cannot be used, and the command then does not show it.
		/// </summary>
		public bool IsClosed { get; private set; }

		protected override void OnClosed(EventArgs e)
		{
			IsClosed = true;
			base.OnClosed(e);
		}

		/// <summary>
		///     Will close this form and show the exception message Only call when have exception which needed be catch
		/// </summary>
		private void CatchTotalExceptions(Exception ex)
		{
			// btnOk_Click's finally also calls Close, so the window is closed twice on that path.
			Close();
			new ShowError(ex).Show();
		}

		/// <summary>
		///     This method will set some variable in DWGExportOptions form Revit
		/// </summary>
		private void SetExportSetting()
		{
			using (var trans = new Transaction(_viewModel.Doc))
			{
				trans.Start("Set Export Settings");
				// MergedViews makes Revit write each sheet's views into one DWG instead of
				// separate external reference files; it is set again before every sheet.
				dwgExportOptions.MergedViews = true; // Force merged views
				trans.Commit();
			}
		}

		/// <summary>
		///     Method for transaction and export
		/// </summary>
		private void LastStepForExport(ViewSheet vs, string directoryPath)
		{
			SetExportSetting();
			ExportSheet(vs, new DirectoryInfo(directoryPath));
		}

		/// <summary>
		///     This method will export views to CAD file
		/// </summary>
		private void ExportSheet(ViewSheet vs, DirectoryInfo directory)
		{
			// Removes characters matched by InvalidCharPattern, so a sheet number like "A-101.1"
			// becomes "A-1011".
			string exportName = Regex.Replace(GetExportedName(vs), InvalidCharPattern, "");
			if (string.IsNullOrWhiteSpace(exportName))
				exportName = "Sheet_" + vs.Id.GetIdValue();
			string dwgPath = Path.Combine(directory.FullName, exportName + ".dwg");
			_sheetFiles.Add(dwgPath);

			try
			{
				new ExportDWGoption(dwgExportOptions
					, _viewModel, vs.Id, directory.FullName, exportName); // new file will stored in this method
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException)
			{
				ApplyFallbackDWGOptions();
				new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, exportName);
			}
			catch (IOException ex)
			{
				MyMsgBox.Show($"Export failed due to file system error:\n{ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch (Exception ex)
			{
				MyMsgBox.Show(ex.ToString(), string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
				// One retry with default options, views still merged; the error is already shown,
				// so a second failure is passed over and the batch goes on with the next sheet.
				try { new ExportDWGoption(new DWGExportOptions { MergedViews = true }, _viewModel, vs.Id, directory.FullName, exportName); }
				catch (Exception) { }
			}
		}

		/// <summary>
		///     Fallback DWG options when primary export options fail
		/// </summary>
		private void ApplyFallbackDWGOptions()
		{
			// Builds on the last saved export setup, not the selected one; with no saved setups
			// the current options stay as they are.
			var dwgSetting = _viewModel.DWGSettings.LastOrDefault();
			if (dwgSetting != null)
			{
				dwgExportOptions = dwgSetting.GetDWGExportOptions();
				dwgExportOptions.MergedViews = true; // Force merged views
				// Forces an older DWG version, hidden reference planes and approximate text on top
				// of the saved setup.
				dwgExportOptions.FileVersion = ACADVersion.R2013;
				dwgExportOptions.HideReferencePlane = true;
				dwgExportOptions.TextTreatment = TextTreatment.Approximate;
			}
		}

		/// <summary>
		///     Button Browse to save dwg files
		/// </summary>
		private void btnBr_Click(object sender, RoutedEventArgs e)
		{
			if (!new BrowseSavePath().BrowseFolder()) return;
			// Stores the chosen folder in both the hidden full-path box and the view model; the
			// visible box shows a shortened form.
			Browse.Text = _viewModel.DirPath = BrowseSavePath.FolderPath;
			Browse2.Text = GetRelativePath(Browse.Text);
		}

		/// <summary>
		///     Method Select Views to selection
		/// </summary>
		private void Select_Views(object sender, RoutedEventArgs e)
		{
			// With no sheets in the project the sheet list is never opened.
			if (!_viewModel.AllView.Any())
			{
				MyMsgBox.Show("Err_NoSheetsInProject".Translate(
					"There are no drawing sheets in the project!\nPlease create at least one."),
					"LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
				SelectClick = false;
			}
			else
			{
				OpenSheetList();
			}
		}

		private void AcadAddinStt()
		{
			try
			{
				(_viewModel.CadPaths, _verInts) = CreateAcadAddin.GetAcadTemplates(ref _realAcadPaths);
				// Starts with the first detected install; ReadExportSettings may then replace it
				// with the saved one.
				_viewModel.CadPath = _viewModel.CadPaths.FirstOrDefault();

				// Make sure AutoCAD is closed before creating addin
				if (!CreateAcadAddin.EnsureAutoCadClosed())
				{
					Close();
					return;
				}

				if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
				{
					// If the built-in add-in cannot be removed, it is kept and reported as
					// BUILT-IN, and the premium check is skipped.
					if (!CreateAcadAddin.ForceToRemoveBuiltin())
					{
						SetAddinStatus(BUILTIN, Colors.DodgerBlue);
						return;
					}
				}

				if (CreateAcadAddin.CheckPremiumAcadAddinExist())
				{
					// A premium add-in with a failed version check closes the dialog; otherwise it
					// is reported as STANDARD.
					if (CreateAcadAddin.CheckPremiumAcadVersion() == false) // check premium acad addin version
					{
						Close();
						return;
					}

					SetAddinStatus(STANDARD, Colors.Purple);
				}
				else
				{
					// With no premium add-in, the built-in one is installed.
					CreateAcadBuiltInAddin();
				}
			}
			catch (Exception e)
			{
				// Any error during detection shows its message and sets the status to UNAVAILABLE,
				// which also stops RunAcad later.
				MyMsgBox.Show(e.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
				WarningAddin();
			}
		}

		private void SetAddinStatus(string content, Color color)
		{
			AddinStt.Content = content;
			AddinStt.Foreground = new SolidColorBrush(color);
		}

		/// <summary>
		///     Change Addin Icon UI in windows header to Warning icon
		/// </summary>
		private void WarningAddin()
		{
			AddinStt.Content = UNAVAILABLE;
			AddinStt.Foreground = new SolidColorBrush(Colors.Red);
			// Disabling the panel locks the AutoCAD path selector, so the user cannot choose an
			// install while the add-in is unavailable.
			AcadSettings.IsEnabled = false;
		}

		/// <summary>
		///     Copy File to specific path
		/// </summary>
		private void CopyScrFile()
		{
			try
			{
				// Overwrites the script file at the configured AutoCAD script path with the copy
				// from the settings folder on every dialog open.
				File.Copy(Path.Combine(AppConfig.Instance.SettingFolder, "acadQuickCommand.scr"),
					AppConfig.Instance.Paths.AcadScriptFile, true);
			}
			catch (Exception ex)
			{
				MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Question);
				Close();
			}
		}

		private string GetRelativePath(string fileSpec)
		{
			try
			{
				// Only values of 50 or more characters are shortened. For example "D:\Work\Client
				// Drawings\Building A\Exports\2nd Floor" (52) is made relative to its grandparent
				// folder and shows as "...\Exports\2nd Floor".
				if (fileSpec.Length >= 50)
				{
					string dirName = Path.GetDirectoryName(Path.GetDirectoryName(fileSpec));

					Uri fileUri = new Uri(fileSpec);
					if (!dirName.EndsWith(Path.DirectorySeparatorChar.ToString()))
						dirName += Path.DirectorySeparatorChar;
					Uri folderUri = new Uri(dirName);
					// The URI path uses forward slashes and percent escapes, so it is unescaped
					// and turned back into backslashes.
					var result = "...\\" + Uri.UnescapeDataString(folderUri
						.MakeRelativeUri(fileUri)
						.ToString()
						.Replace('/', Path.DirectorySeparatorChar));
					return result;
				}
			}
			catch (Exception)
			{
				// ignored
			}

			// Short values and any value that fails URI parsing come back unchanged.
			return fileSpec;
		}
		private void AddinStt_OnClick(object sender, RoutedEventArgs e)
		{
			ShowPluginInfo();
		}

		private void ShowPluginInfo()
		{
			var quickInfo = new PluginInfo();
			quickInfo.ShowDialog();
		}

		private void WriteExportSettings()
		{
			try
			{
				// RunAcadSilent is always saved as false; the other flags mirror the view model so
				// ReadExportSettings can restore them next time.
				var sett = new ExportSettingsRvtClass()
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
					GenSheetSetManager = _viewModel.GenSheetSetManager,
				};
				var setJson = JsonConvert.SerializeObject(sett, Formatting.Indented);
				File.WriteAllText(AppConfig.Instance.Paths.MultilayoutsSetFile, setJson);
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		///     Read Last time export settings
		/// </summary>
		private void ReadExportSettings()
		{
			try
			{
				// A missing or unreadable file, or JSON that deserializes to null, ends in the
				// catch below and keeps the current defaults.
				var setting = File.ReadAllText(AppConfig.Instance.Paths.MultilayoutsSetFile);
				var jsonResult = JsonConvert.DeserializeObject<ExportSettingsRvtClass>(setting);
				_acadTemp = jsonResult.AcadPath;
				Browse.Text = jsonResult.SaveFolder;
				// A saved AutoCAD entry is restored only if that install is still detected.
				if (_viewModel.CadPaths.Contains(jsonResult.CadPath))
				{
					_viewModel.CadPath = jsonResult.CadPath;
				}
				Browse2.Text = GetRelativePath(Browse.Text);
				_viewModel.ChangeColorEntity = jsonResult.ChangeColorEntity;
				_viewModel.RasterToOle = jsonResult.RasterToOle;
				_viewModel.RunAcadVisible = jsonResult.RunAcadVisible;
				_viewModel.NoMerging = jsonResult.NoMerging;
				_viewModel.OpenFile2 = jsonResult.OpenFile2;
				_viewModel.ShowSettings = jsonResult.ShowSettings;
				_viewModel.MergeLayers = jsonResult.MergeLayers;
				_viewModel.AutoAudit = jsonResult.AutoAudit;
				_viewModel.GenSheetSetManager = jsonResult.GenSheetSetManager;
			}
			catch
			{
				// ignored
			}
		}

		private void BtnBrowse_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			// Only the path is stored; it is checked for existence only when the dialog is
			// constructed.
			dlg.Filter = "AutoCAD Template (*.dwt)|*.dwt";
			dlg.Title = "Select AutoCAD Template File";
			if (dlg.ShowDialog() == true)
			{
				txtTemplatePath.Text = dlg.FileName;
			}
		}

		private void ReadLayoutScaleInfo()
		{
			try
			{
				// Reads the ScaleSettings file that WriteLayoutScaleSettings writes, not the
				// ScaleList file.
				var filePath = AppConfig.Instance.Paths.ScaleSettings;
				var json = File.ReadAllText(filePath);
				var info = JsonConvert.DeserializeObject<LayoutScaleInfo>(json);
				txtTemplatePath.Text = info!.TemplatePath;
				// Radio buttons in one group uncheck each other, so the last true assignment wins;
				// if all three are false, none is checked and all three are saved as false.
				rbScaleAsIndicated1to1.IsChecked = info.GetExactScale;
				rbKeep1to1.IsChecked = info.KeepLayoutScale;
				rbScaleAsIndicatedMin.IsChecked = info.ForceScale;
			}
			catch (Exception)
			{
				// ignored
			}
		}
		private void WriteLayoutScaleInfo()
		{
			// Identical to the object built in WriteLayoutScaleSettings; it goes to ScaleList
			// together with the project folder and file name of this run.
			var info = new LayoutScaleInfo
			{
				GetExactScale = rbScaleAsIndicated1to1.IsChecked == true,
				ForceScale = rbScaleAsIndicatedMin.IsChecked == true,
				KeepLayoutScale = rbKeep1to1.IsChecked == true,
				TemplatePath = txtTemplatePath.Text,
				IsAuto = true,
				ProjectDir = _projectDir?.FullName ?? "",
				FileName = _fileName ?? ""
			};
			var json = JsonConvert.SerializeObject(info, Formatting.Indented);
			// Unlike WriteExportSettings, write errors here are not caught and reach btnOk_Click's
			// handler after the sheets are exported.
			File.WriteAllText(AppConfig.Instance.Paths.ScaleList, json);
		}

		private void WriteLayoutScaleSettings()
		{
			var info = new LayoutScaleInfo
			{
				GetExactScale = rbScaleAsIndicated1to1.IsChecked == true,
				ForceScale = rbScaleAsIndicatedMin.IsChecked == true,
				KeepLayoutScale = rbKeep1to1.IsChecked == true,
				TemplatePath = txtTemplatePath.Text,
				IsAuto = true,
				ProjectDir = _projectDir?.FullName ?? "",
				FileName = _fileName ?? ""
			};
			var json = JsonConvert.SerializeObject(info, Formatting.Indented);
			// ReadLayoutScaleInfo reads this file when the dialog opens next time.
			File.WriteAllText(AppConfig.Instance.Paths.ScaleSettings, json);
		}

		private void ExportSetting_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the dialog before Revit's own CAD export command is
			// posted.
			DialogResult = true;
			// The monitor raises CommandEnded after the posted export settings command finishes,
			// which triggers OnCommandEnded.
			new RevitCommandEndedMonitor(_viewModel.UiApp).CommandEnded += OnCommandEnded;
			_viewModel.UiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportCAD));
		}

		private void OnCommandEnded(object sender, EventArgs e)
		{
			try
			{
				// The id is built from the tab, the translated panel name and the command name, so
				// it must match the panel text registered on the ribbon in the current language.
				var customCommand = "CustomCtrl_%CustomCtrl_%LanvoRo%" + "Panel_DwgTools".Translate("DWG Tools") + "%QuickExportDWG";
				var commandId = RevitCommandId.LookupCommandId(customCommand);
				_viewModel.UiApp.PostCommand(commandId);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, AppConfig.Instance.Paths.LogPath, "", "");
				MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
			}
		}
	}
}
