/*
 * Collects the document's non-template drawing sheets on a worker thread, orders them by saved
 * sort rules or by zero-padded sheet number, wraps each in a row carrying paper size and size
 * data, and then restores ticks and arrangement from a JSON memory file. The view model is the
 * shared state: AllSheetViews holds the ordered sheets and AllViewsExtension holds the grid rows,
 * and both are rebuilt whenever the sort rules change. Ticks are written to the memory file before
 * the sort window opens and on OK, and read back after every rebuild, so a re-sort keeps them.
 * Sheet sets and the header checkbox tick rows in bulk, and dragging reorders the rows in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.DB;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Localization;
using LanvoRo.SheetList.SortSheetWd;
using LanvoRo.ThisApp;
using LanvoRo.WPF;
using Newtonsoft.Json;
using UserControl = System.Windows.Controls.UserControl;

namespace LanvoRo.SheetList
{
    public partial class SheetListWpf 
    {
        #region Constructor
        /// <summary>
        /// The view model is stored both as DataContext for the XAML bindings and in _vm for the
        /// handlers. InitializeComponent must come first, because SetupLanguage writes to named
        /// elements that exist only after it runs.
        /// </summary>
        public SheetListWpf(PribenexSheetsTo1DwgVm viewModel, bool multiLayouts = true)
        {
            InitializeComponent();
            DataContext = viewModel;
            _vm = viewModel;
            Icon = AppConfig.Instance.IconWindow;
            
            SetupLanguage();

            if (multiLayouts == false)
            {
                Arrangement.Visibility = ArrangementPanel.Visibility = Visibility.Collapsed;
            }
            // Distinct keeps the first occurrence, so the all option stays at the front and
            // repeats drop out: ["A1","A3","A1"] becomes ["-All-","A1","A3"]. The list is
            // reassigned as a new list.
            viewModel.PaperSizeList.Insert(0, _all);
            _vm.PaperSizeList = _vm.PaperSizeList.Distinct().ToList();
        }

        #endregion

        #region Language

        /// <summary>
        /// Replaces each fixed caption from the XAML with translated text, using the second
        /// argument as the fallback when no translation exists.
        /// </summary>
        private void SetupLanguage()
        {
            SheetListWindow.Title = TranslationManager.Translate("Title_SheetList", "SHEET LIST");
            Arrangement.Text = TranslationManager.Translate("Txt_Arrangement", "Arrangement:");

            AlignHorizontalCtrl.Content = TranslationManager.Translate("Rb_Horizontal", "Horizontal");
            AlignVerticalCtrl.Content = TranslationManager.Translate("Rb_Vertical", "Vertical");

            SortParaLabel.Text = TranslationManager.Translate("Txt_OrderBy", "Order By:");
            btnSortingRules.Content = TranslationManager.Translate("Btn_SortingRules", "Sorting Rules");

            txtFromSheetSet.Text = TranslationManager.Translate("Txt_FromSheetSet", "From sheet set:");

            txtOrderByTitle.Text = TranslationManager.Translate("Txt_OrderBy", "Order By:");
            CurrentRules.Text = TranslationManager.Translate("Txt_Default", "Default");

            txtIndexHeader.Text = TranslationManager.Translate("Col_Index", "#");
            colPaperSize.Header = TranslationManager.Translate("Col_PaperSize", "Paper Size");
            txtOrientationHeader.Text = TranslationManager.Translate("Col_Orientation", "Or.");

            MultiSelect.Content = TranslationManager.Translate("Cb_SheetNameTitle", "Sheet Name / Title");
            OKbtn.Content = TranslationManager.Translate("Btn_OK", "OK");
        }

        #endregion

        /// <summary>
        /// Translated option labels. _none marks an unused sort slot and is compared with rule
        /// names by text, so any parameter whose name equals this label is treated as no rule.
        /// </summary>
        private readonly string _all = TranslationManager.Translate("Opt_All", "-All-");
        private readonly string _default = TranslationManager.Translate("Opt_Default", "-Default-");
        private string _empty = TranslationManager.Translate("Opt_Empty", "-Empty-");
        private readonly string _none = TranslationManager.Translate("Opt_None", "<None>");
        private readonly PribenexSheetsTo1DwgVm _vm;

        private ObservableCollection<ViewExtensionSheet> _fullViewExtension;

        private void SheetListWpf_OnLoaded(object sender, RoutedEventArgs e)
        {
             // The task is discarded so the Loaded handler returns at once; the waiting window
             // shown inside LoadAllSheets covers the load.
             _ = LoadAllSheets();
        }

        private Parameter parameter = null;

        /// <summary>
        /// Ticks are saved before the sort window opens because the grid is cleared and rebuilt
        /// below, and ReadJson restores them afterwards by sheet number. Cancelling, or confirming
        /// with no rules, falls back to sheet-number order.
        /// </summary>
        private async void RuleBtn_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                WriteJson();
                var sortWindow = new SortSheetWd.SortSheetsWindow(_vm.AllSheetViews)
                {
                    Owner = this
                };
                var result = sortWindow.ShowDialog();
                
                // Shown only after the sort dialog closes; the finally block closes it on every
                // path, including the early return.
                var progressWindow = new ProgressWindow(false);
                progressWindow.Show();

                try
                {
                    // The bound collection is cleared rather than replaced, so the grid keeps
                    // showing the same collection object that PopulateDataGrid fills.
                    _vm.AllViewsExtension.Clear();
                    if (result != true || sortWindow.SelectedSortRules.Count == 0)
                    {
                        CurrentRules.Text = _default;
                        // Every run of digits is padded to ten digits so numbers compare by value:
                        // "A2" becomes "A0000000002" and "A10" becomes "A0000000010", putting A2
                        // first.
                        await PopulateDataGrid(_vm.AllSheetViews.OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)", match => match.Value.PadLeft(10, '0')), new AlphanumericComparer()).ToList());
                        ReadJson();
                        progressWindow.Close();
                        return;
                    }
                    var rules = sortWindow.SelectedSortRules;

                    await LoadRules(rules);
                    
                    ReadJson();
                    
                }
                catch (Exception exception)
                {
                    MyMsgBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    progressWindow.Close();
                }
            }
            catch (Exception exception)
            {
                MyMsgBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a multi-key order in which the first rule is the primary key and each later rule
        /// only breaks ties. The first rule is used even if it is the none entry, while later none
        /// entries are skipped and left out of the label. The rules list must not be empty, because
        /// rules[0] is read unconditionally; both callers check the count first. The sorted list
        /// then replaces AllSheetViews, so a later default sort or re-sort starts from it.
        /// </summary>
        private async Task LoadRules(List<SortParameter> rules)
        {
            List<ViewSheet> sortedList = null;
            List<string> ruleNameList = new List<string>();

            await Task.Run(() =>
            {
                var comparer = new AlphanumericComparer();
                IOrderedEnumerable<ViewSheet> orderedSheets = null;

                var firstRule = rules[0];
                ruleNameList.Add(firstRule.ParamName);

                orderedSheets = _vm.AllSheetViews.OrderBy(x => GetParamValue(x, firstRule), comparer);

                for (int i = 1; i < rules.Count; i++)
                {
                    var rule = rules[i];
                    if (rule.ParamName.Equals(_none)) continue;

                    ruleNameList.Add(rule.ParamName);
                    // rule is declared inside the loop body, so each ThenBy captures its own rule.
                    // The ordering is lazy and is only evaluated by ToList on the worker thread.
                    orderedSheets = orderedSheets.ThenBy(x => GetParamValue(x, rule), comparer);
                }

                sortedList = orderedSheets.ToList();
            });

            CurrentRules.Dispatcher.Invoke(() =>
            {
                // Two rules named A and B give the label "A > B".
                CurrentRules.Text = string.Join(" > ", ruleNameList);
            });

            // Runs after the awaited worker task, back on the calling thread, because
            // PopulateDataGrid adds to the bound collection.
            _vm.AllSheetViews = sortedList;
            await PopulateDataGrid(_vm.AllSheetViews);
        }

        /// <summary>
        /// Built-in rules are looked up by their BuiltInParameter, and other rules by name. A
        /// missing or valueless parameter gives an empty string. The display-formatted value is
        /// preferred, with the raw string as a fallback, so every sort key is a string and numeric
        /// parameters are compared by their formatted text.
        /// </summary>
        private string GetParamValue(ViewSheet sheet, SortParameter rule)
        {
            if (sheet == null) return "";
            Parameter param = null;
            if (rule.IsBuiltIn)
                param = sheet.get_Parameter(rule.Bip);
            else
                param = sheet.LookupParameter(rule.ParamName);

            if (param == null || !param.HasValue)
            {
                return "";
            }

            return param.AsValueString() ?? param.AsString() ?? "";
        }

        private async Task LoadAllSheets()
        {
            var waitingWindow = new WelcomeWpf();
            waitingWindow.Owner = this;
            try
            {
                waitingWindow.Show();


                // A fresh collection is assigned before filling, because PopulateDataGrid adds
                // into whatever collection AllViewsExtension holds.
                _vm.AllViewsExtension = new ObservableCollection<ViewExtensionSheet>();

                await Task.Run(() =>
                {
                    _vm.AllSheetViews = new FilteredElementCollector(_vm.Doc)
                        .OfClass(typeof(ViewSheet))
                        .Cast<ViewSheet>()
                        .Where(v => !v.IsTemplate)
                        .Where(v => v.ViewType == ViewType.DrawingSheet)
                        .OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)", match => match.Value.PadLeft(10, '0')), new AlphanumericComparer()).ToList();
                });

                // Null, from a missing or unreadable settings file, and an empty list both mean
                // default sheet-number order.
                var sortParameters = LoadSettingsForStatus();
                
                if (sortParameters == null || sortParameters.Count == 0)
                {
                    CurrentRules.Text = _default;
                    await PopulateDataGrid(_vm.AllSheetViews);
                }
                else
                {
                    await LoadRules(sortParameters);
                }
                
                // Must run after the rows exist, since ReadJson ticks rows that are already in
                // AllViewsExtension.
                ReadJson();
            }
            finally
            {
                // Closed in finally so the waiting window goes away even if collecting or sorting
                // throws.
                waitingWindow.Close();
            }
        }
        
        /// <summary>
        /// GetPaperSizeEachSheet returns three lists that run parallel to allSheetViews: Item1
        /// holds the paper size, Item2 the height and Item3 the width, all at the sheet's index.
        /// Rows are collected in a temporary list and added to the bound collection only after
        /// every sheet succeeded. If any step throws, no rows are added and a message is shown.
        /// </summary>
        private async Task PopulateDataGrid(List<ViewSheet> allSheetViews)
        {
            List<ViewExtensionSheet> tempViewExtensions = new List<ViewExtensionSheet>();
            List<string> tempPaperSizes = new List<string>();
            
            try
            {
                var paperSizeList = ViewTools.GetPaperSizeEachSheet(_vm.Doc, allSheetViews);
                
                int total = allSheetViews.Count;

                for (int i = 0; i < total; i++)
                {
                    var v = allSheetViews[i];
                    var paperSize = paperSizeList.Item1[i];
                    var height = paperSizeList.Item2[i];
                    var width = paperSizeList.Item3[i];
                    
                    var viewExtension = new ViewExtensionSheet(v, paperSize, height, width);
                    tempViewExtensions.Add(viewExtension);
                    tempPaperSizes.Add(paperSize);
                    
                    // Yields once per sheet so the UI thread can keep repainting the waiting or
                    // progress window during a long build.
                    await Task.Delay(1);
                }
                
                // Only sizes not yet in the list are appended, each once, so a reload or re-sort
                // adds no repeats.
                _vm.PaperSizeList.AddRange(tempPaperSizes.Except(_vm.PaperSizeList).ToList());
                
                foreach (var item in tempViewExtensions)
                {
                    _vm.AllViewsExtension.Add(item);
                }
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }
        
        /// <summary>
        /// Unticking any row checkbox unticks every sheet in SelectedViewsExtension, so one click
        /// changes all highlighted rows. ToList forces the lazy Select to run its side effect.
        /// </summary>
        private void UnCheckedClick(object sender, RoutedEventArgs e)
        {
            var list = _vm.SelectedViewsExtension;
            list.Select(v => v.IsSelected = false).ToList();
        }

        /// <summary>
        /// Ticking any row checkbox ticks every sheet in SelectedViewsExtension, in the same way as
        /// UnCheckedClick.
        /// </summary>
        private void CheckedClick(object sender, RoutedEventArgs e)
        {
            var list = _vm.SelectedViewsExtension;
            list.Select(v => v.IsSelected = true).ToList();
        }

        /// <summary>
        /// Hands the highlighted rows on to the view model, so a tick on one of them ticks them all.
        /// </summary>
        private void DataGridDWG_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _vm.SelectedViewsExtension = DataGridDWG.SelectedItems.Cast<ViewExtensionSheet>().ToList();
        }

        /// <summary>
        /// Click is raised after Checked or Unchecked, so the grid selection is cleared only once
        /// the bulk change has been applied. The next tick then affects only newly highlighted
        /// rows.
        /// </summary>
        private void RowCheckBox_Click(object sender, RoutedEventArgs e)
        {
            DataGridDWG.UnselectAllCells();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing so that the next opening for the same document can restore
            // these ticks.
            WriteJson();
            DialogResult = true;
        }

        /// <summary>
        /// The header checkbox changes every row, including rows scrolled out of view.
        /// </summary>
        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var v in _vm.AllViewsExtension)
                v.IsSelected = true;
        }

        private void SelectNone_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var v in _vm.AllViewsExtension)
                v.IsSelected = false;
        }

        /// <summary>
        /// Stores the document title, the sheet numbers of ticked rows and both arrangement flags
        /// in one file shared by all documents, so saving for one document replaces what was kept
        /// for another. Serialization or write errors are swallowed and the dialog carries on.
        /// </summary>
        private void WriteJson()
        {
            try
            {
                var memory = new SheetListClass();
                memory.DocTitle = _vm.Doc.Title;

                var tickedNumbers = from sheet in _vm.AllViewsExtension where sheet.IsSelected select sheet.SheetNumber;

                memory.SelectedSheets = tickedNumbers.ToList();
                memory.AlignHorizontal = _vm.AlignHorizontal;
                memory.AlignVertical = _vm.AlignVertical;

                string json = JsonConvert.SerializeObject(memory, Formatting.Indented);
                File.WriteAllText(AppConfig.Instance.Paths.SheetListMemFile, json);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The arrangement flags are restored even when the file belongs to another document, but
        /// ticks only when the title matches. Rows are matched by sheet number, and ticks are only
        /// ever set, never cleared. A missing file or bad JSON is ignored.
        /// </summary>
        public void ReadJson()
        {
            try
            {
                string json = System.IO.File.ReadAllText(AppConfig.Instance.Paths.SheetListMemFile);
                var jsonClass = JsonConvert.DeserializeObject<SheetListClass>(json);

                _vm.AlignHorizontal = jsonClass.AlignHorizontal;
                _vm.AlignVertical = jsonClass.AlignVertical;

                if (_vm.Doc.Title != jsonClass.DocTitle)
                {
                    return;
                }

                var selectedSheets = jsonClass.SelectedSheets;

                if (_vm.AllViewsExtension.Any())
                {
                    foreach (var extensionSheet in _vm.AllViewsExtension)
                    {
                        if (selectedSheets.Any(s => s.Equals(extensionSheet.SheetNumber)))
                        {
                            extensionSheet.IsSelected = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps at most the first six saved rules and maps each to a parameter found on the
        /// current sheets: built-in rules by enum id compared as long, others by name. Rules that
        /// this document lacks or that resolve to the none entry are dropped, so the result can be
        /// shorter than the saved list, or empty. Any read or parse error returns null.
        /// </summary>
        private List<SortParameter> LoadSettingsForStatus()
        {
            string path = AppConfig.Instance.Paths.SortSettingsPath;
            
            if (!File.Exists(path)) return null;

            try
            {
                string json = File.ReadAllText(path);
                var config = JsonConvert.DeserializeObject<SortConfiguration>(json);
                
                if (config == null || config.Rules == null) return null;

                var availableParams = InitParametersClass.InitParameters(_vm.AllSheetViews);
                var parametersToLoad = new List<SortParameter>();

                for (int i = 0; i < config.Rules.Count; i++)
                {
                    if (i >= SortSheetsWindow.MaxRules) break;

                    var rule = config.Rules[i];
                    
                    SortParameter foundParam = null;

                    if (rule.IsBuiltIn)
                    {
                        foundParam = availableParams.FirstOrDefault(p => p.IsBuiltIn && (long)p.Bip == rule.BipId);
                    }
                    else
                    {
                        foundParam = availableParams.FirstOrDefault(p => !p.IsBuiltIn && p.ParamName == rule.ParamName);
                    }

                    if (foundParam != null && foundParam.ParamName != _none)
                    {
                        parametersToLoad.Add(foundParam);
                    }
                }

                return parametersToLoad;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void SheetSetControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only while the drop-down is open, so SelectedSheetSet changes that do not come
            // from the user's pick leave the ticks alone.
            if (!SheetSetControl.IsDropDownOpen) return;

            // Choosing the last entry of SheetSetList clears every tick; any other entry applies
            // that set.
            if (_vm.SelectedSheetSet == _vm.SheetSetList.LastOrDefault())
                foreach (var v in _vm.AllViewsExtension)
                    v.IsSelected = false;
            else
                SelectBySheetSet();
        }

        /// <summary>
        /// Relies on SheetSetList and ViewSheetSets sharing the same order, so an index in one
        /// picks the set in the other. Set members are matched to rows by element id; a member
        /// without a row adds null, which never equals a real row. Ticks are replaced, not merged:
        /// rows in the set are ticked and all others are unticked.
        /// </summary>
        private void SelectBySheetSet()
        {
            var filterIndex = _vm.SheetSetList.IndexOf(_vm.SelectedSheetSet);

            var sheetSet = _vm.ViewSheetSets[filterIndex];
            var viewSet = sheetSet.Views;

            List<ViewExtensionSheet> viewList = new List<ViewExtensionSheet>();

            foreach (var v in viewSet)
            {
                if (v is ViewSheet viewSheet)
                    viewList.Add(
                        _vm.AllViewsExtension.FirstOrDefault(sheet => sheet.ElementId == viewSheet.Id));
            }

            foreach (var item in _vm.AllViewsExtension)
                if (viewList.Contains(item))
                    item.IsSelected = true;
                else
                    item.IsSelected = false;
        }

        #region Drag and Drop

        /// <summary>
        /// Shared by both drag paths. _sourceItem is the row being dragged, and DataGrid_Drop reads
        /// it to find the row's old index.
        /// </summary>
        private System.Windows.Point _startPoint;
        private ViewExtensionSheet _sourceItem;

        /// <summary>
        /// Only records the press position and its row; the drag itself starts in the mouse-move
        /// handler.
        /// </summary>
        private void DragHandle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
            var element = sender as FrameworkElement;
            _sourceItem = element?.DataContext as ViewExtensionSheet;
        }

        private void DragHandle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _sourceItem != null)
            {
                System.Windows.Point mousePos = e.GetPosition(null);
                // The drag starts only after the pointer passes the system minimum drag distance,
                // so a plain click on the handle does not start one. DoDragDrop blocks until the
                // drop finishes.
                if (Math.Abs(mousePos.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePos.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragDrop.DoDragDrop(sender as DependencyObject, _sourceItem, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Walks up from the element under the pointer to its row, and ignores drops outside rows.
        /// Move places the source at the target's index: dragging index 1 onto index 4 shifts items
        /// 2 to 4 up by one and leaves the source at 4. Only the row collection is reordered;
        /// AllSheetViews keeps its order.
        /// </summary>
        private void DataGrid_Drop(object sender, DragEventArgs e)
        {
            var targetRow = GetDataGridRow(e.OriginalSource as DependencyObject);
            
            if (targetRow == null) return;
            
            var targetItem = targetRow.DataContext as ViewExtensionSheet;
            if (_sourceItem != null && targetItem != null && _sourceItem != targetItem)
            {
                var collection = _vm.AllViewsExtension;
                int oldIndex = collection.IndexOf(_sourceItem);
                int newIndex = collection.IndexOf(targetItem);
                if (oldIndex != -1 && newIndex != -1)
                {
                    collection.Move(oldIndex, newIndex);
                    e.Handled = true;
                }
            }
        }

        private DataGridRow GetDataGridRow(DependencyObject dep)
        {
            // Stops at the grid itself so the search never climbs past it; the result is null when
            // no row is found.
            while (dep != null && !(dep is DataGridRow) && !(dep is DataGrid))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            return dep as DataGridRow;
        }

        private static T FindVisualParent<T>(DependencyObject dep) where T : DependencyObject
        {
            while (dep != null && !(dep is T))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            return dep as T;
        }

        /// <summary>
        /// Presses on a toggle button, or inside one as found by FindVisualParent, return early so
        /// row checkboxes can still be ticked. Any other press on a row starts a drag at once, with
        /// no distance threshold.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton ||
                FindVisualParent<System.Windows.Controls.Primitives.ToggleButton>(e.OriginalSource as DependencyObject) != null)
            {
                return;
            }

            var row = sender as DataGridRow;
            if (row == null) return;
            _sourceItem = row.DataContext as ViewExtensionSheet;
            if (_sourceItem != null)
            {
                DragDrop.DoDragDrop(row, _sourceItem, DragDropEffects.Move);
                // Marking the press handled stops the grid's own handling of this press.
                e.Handled = true;
            }
        }

        #endregion
    }
}
