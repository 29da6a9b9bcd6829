/*
 * Provides the view model for a dialog that picks drawing sheets, a DWG export setup and a .dwg
 * save path, plus a string comparer and the builder of the parameter list offered for sorting
 * sheets. The view model's constructor collects sheet sets, DWG export setups and drawing sheets
 * from the active document and sets option defaults. ReadJson then lays saved choices from the
 * layout settings file over them, and WriteJson writes the current choices back to that same
 * file. Properties the dialog must watch raise OnPropertyChanged; plain auto-properties are read
 * whenever they are used. InitParameters takes parameter names from the first sheet only and puts
 * a translated none entry first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using LanvoRo.Others;
using LanvoRo.ThisApp;
using LanvoRo.Utils;
using Newtonsoft.Json;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using ListBox = System.Windows.Controls.ListBox;


namespace LanvoRo.SheetList;

#region Dialog
/// <summary>
/// Requires an open active document, because the constructor reads everything from
/// ActiveUIDocument.Document.
/// </summary>
public class PribenexSheetsTo1DwgVm : ViewModelBase
{
    public ObservableCollection<ViewExtensionSheet> AllViewsExtension { get => _allViewsExtension; set { _allViewsExtension = value; OnPropertyChanged(nameof(AllViewsExtension)); } }
    private ObservableCollection<ViewExtensionSheet> _allViewsExtension = new ObservableCollection<ViewExtensionSheet>();
    public List<ViewExtensionSheet> SelectedViewsExtension { get; set; } = new List<ViewExtensionSheet>();
    public List<string> SheetSetList { get; set; } = new List<string>();
    /// <summary>
    /// Appended after the real sheet set names, so it is also the initial SelectedSheetSet.
    /// </summary>
    private string _default="-Default-";
    public List<ViewSheetSet> ViewSheetSets;
    public List<ExportDWGSettings> DWGSettings;

    public List<string> SettingList { get; set; }
    public string SelectedSL { get; set; }
    public bool SelectView { get; set; }
    public bool ViewSet { get; set; }
    public bool ViewTitle { get => _viewTitle; set { _viewTitle = value; OnPropertyChanged(nameof(ViewTitle)); } }
    private bool _viewTitle;
    public bool SheetSymbol { get; set; }
    public List<ViewSheet> AllView;
    public List<ViewSheet> AllSheetViews { get; set; }
    public BrowserOrganization OrgSchedule;
    public List<string> SortedParaList { get; set; } = new();

    public string OffsetUnit { get; set; }

    private double _percent;
    /// <summary>
    /// Progress and path properties raise change notification on every set, even when the value is
    /// unchanged, unlike the sheet set and alignment properties.
    /// </summary>
    public double Percent
    {
        get => _percent;
        set
        {
            _percent = value;
            OnPropertyChanged(nameof(Percent));
        }
    }

    private string _pathx;
    public string Pathx
    {
        get => _pathx;
        set
        {
            _pathx = value;
            OnPropertyChanged(nameof(Pathx));
        }
    }

    private string _percentFinish;
    public string PercentFinish
    {
        get => _percentFinish;
        set
        {
            _percentFinish = value;
            OnPropertyChanged(nameof(PercentFinish));
        }
    }

    public int TextNoteValue { get; set; }

    
    private string _selectedSheetSet;
    /// <summary>
    /// An unchanged value is ignored, so picking the same sheet set again raises no notification.
    /// </summary>
    public string SelectedSheetSet
    {
        get => _selectedSheetSet;
        set
        {
            if (value == _selectedSheetSet) return;
            _selectedSheetSet = value;
            OnPropertyChanged(nameof(SelectedSheetSet));
        }
    }
    public PribenexSheetsTo1DwgVm(UIApplication uiApp)
    {
        UiApp = uiApp;
        App = uiApp.Application;
        UiDoc = uiApp.ActiveUIDocument;
        Doc = UiDoc.Document;

        // Sheet set names go in collector order and then the default entry; e.g. sets "A" and "B"
        // give ["A", "B", "-Default-"], with "-Default-" selected.
        ViewSheetSets = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>().ToList();
        foreach (ViewSheetSet sSet in ViewSheetSets)
        {
            string strSheet = sSet.Name;
            SheetSetList.Add(strSheet);
        }
        SheetSetList.Add(_default);
        SelectedSheetSet= SheetSetList.LastOrDefault();

        DWGSettings = new FilteredElementCollector(Doc).OfClass(typeof(ExportDWGSettings))
                                     .Cast<ExportDWGSettings>().ToList();
        SettingList = DWGSettings.Select(settings => settings.Name).ToList();

        // The last export setup found is preselected; with no setups in the document SettingList
        // is empty and SelectedSL stays null.
        SelectedSL = SettingList.LastOrDefault();

        SheetSymbol = true;

        SelectView = true;

        ViewTitle = true;
        // Only real drawing sheets are kept: templates and views of any other type are dropped.
        AllView = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Where(v => !v.IsTemplate && v.ViewType == ViewType.DrawingSheet).ToList();

        // Placeholder text that stays until BrowseSavePath stores a chosen file or ReadJson loads a
        // saved path.
        Pathx = "Please select a file path!";

        TextNoteValue = 0;

        // Starts as "Left", the first ViewtitleLocations entry; property initializers run before
        // the constructor body, so the list is already filled here.
        SeLocation = ViewtitleLocations.FirstOrDefault();

        // Among these defaults, ReadJson replaces only NoAsIndicated and OpenFile; WriteJson
        // does not save the rest.
        OpacityNumber = 100;
        CombineText = true;
        NoAsIndicated = false;
        ChangeColorEntity = true;
        RunAcadVisible = true;
        OpenFile = true;
        OpenFile2 = true;
        ShowSettings = true;
        MergeLayers = true;
        AutoAudit = true;
        AlignHorizontal = true;
    }
    public string SeLocation { get; set; }
    public bool NoMerging
    {
        get => _noMerging;
        set
        {
            if (value == _noMerging) return;
            _noMerging = value;
            OnPropertyChanged(nameof(NoMerging));
        }
    }
    private bool _noMerging;
    public bool OpenFile2 { get; set; }
    /// <summary>
    /// Returns false and leaves Pathx unchanged when the dialog is cancelled. The suggested name is
    /// the document title, an underscore and the current date as MMddyy, e.g. a title Tower gives
    /// Tower_ followed by six digits for month, day and two-digit year.
    /// </summary>
    public bool BrowseSavePath()
    {
        var date=DateTime.Now.ToString("MMddyy");
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
        var str = Path.GetTempPath() + "\\FQUL";
        // Path.GetFullPath normalizes the combined temp path before it becomes the dialog's
        // initial folder.
        saveFileDialog.InitialDirectory = Path.GetFullPath(str);
        saveFileDialog.Title = "Save DWG File";
        saveFileDialog.CheckFileExists = false;
        saveFileDialog.CheckPathExists = true;
        saveFileDialog.DefaultExt = "dwg";
        saveFileDialog.Filter = "DWG files (*.dwg)|*.dwg|All files (*.*)|*.*";
        saveFileDialog.FilterIndex = 1;
        saveFileDialog.RestoreDirectory = true;
        
        saveFileDialog.FileName = Doc.Title + "_" + date; // default file name
        if (saveFileDialog.ShowDialog() == true)
        {
            Pathx = saveFileDialog.FileName;
            return true;
        }
        return false;
    }
    public List<string> CadPaths  { get; set; } 
    
    public string CadPath { get; set; } 

    public List<string> ViewtitleLocations { get; set; } = new List<string>()
    {
        "Left",
        "Middle",
        "Right"
    };
    
    public bool SeVtPr { get; set; }
    
    private bool _alignHorizontal;
    /// <summary>
    /// AlignHorizontal and AlignVertical are independent here; setting one does not clear the
    /// other.
    /// </summary>
    public bool AlignHorizontal
    {
        get => _alignHorizontal;
        set
        {
            if (value == _alignHorizontal) return;
            _alignHorizontal = value;
            OnPropertyChanged(nameof(AlignHorizontal));
        }
    }
    private bool _alignVertical;
    public bool AlignVertical
    {
        get => _alignVertical;
        set
        {
            if (value == _alignVertical) return;
            _alignVertical = value;
            OnPropertyChanged(nameof(AlignVertical));
        }
    }
    public bool OpenFile { get; set; }
    public bool CombineText { get; set; }
    private bool _turnOnPrinterSettings;
    public bool TurnOnPrinterSettings {
        get => _turnOnPrinterSettings;
        set
        {
            if (value == _turnOnPrinterSettings) return;
            _turnOnPrinterSettings = value;
            OnPropertyChanged(nameof(TurnOnPrinterSettings));
        }
    }

    public bool ShowSettings { get; set; }
    public bool MergeLayers { get; set; }
    public bool AutoAudit { get; set; }
    public bool GenSheetSetManager { get; set; }
    public bool ChangeColorEntity { get; set; }

    public bool RasterToOle { get; set; }

    private int _opacityNumber;
    public int OpacityNumber { get => _opacityNumber; set { _opacityNumber = value; OnPropertyChanged(nameof(OpacityNumber)); } }
    public bool ExportSetting { get; set; }

    public bool BarOnTop { get; set; }

    public bool NoAsIndicated { get; set; }

    public string SheetNumber { get; set; }

    public string SheetName { get; set; }

    public string SheetScale { get; set; }
    public string ImagePath { get; set; }

    public string DirPath { get; set; }
    public int SeFileName { get; set; }
    public List<string> PaperSizeList { get; set; } = new();

    public string SePaperSize { get; set; }
    public int SePortraitIndex { get; set; }
    public bool RunAcadVisible { get; set; }

    public string NewSettingName { get; set; } = "New Setup 1";

    /// <summary>
    /// Writes a subset of the options as indented JSON to the layout settings file that ReadJson
    /// reads; options not listed, such as OpacityNumber, MergeLayers or RunAcadVisible, are not
    /// saved. Any failure, such as an unwritable path, is swallowed, so the caller gets no sign
    /// that the save did not happen.
    /// </summary>
    public void WriteJson()
    {
        try
        {
            var setting = new OneLayoutClass
            {
                SelectView = SelectView, ViewSet = ViewSet, OpenFile = OpenFile, Pathx = Pathx
                , SheetSymbol = SheetSymbol, SheetNumber = SheetNumber, SheetName = SheetName, SheetScale = SheetScale, ExportSetting = ExportSetting,
                TextNoteValue = TextNoteValue, SelectedSL = SelectedSL, BarOnTop = BarOnTop, NoAsIndicated = NoAsIndicated, DirPath = DirPath, SeFileName = SeFileName,
                SePortraitIndex = SePortraitIndex
            };
            string saveContent = JsonConvert.SerializeObject(setting, Formatting.Indented);
            File.WriteAllText(AppConfig.Instance.Paths.OneLayoutFtFile, saveContent);
        }
        catch 
        {
            // ignored
        }
    }

    public double Percent2
    {
        get => _percent2;
        set
        {
            _percent2 = value;
            OnPropertyChanged(nameof(Percent2));
        }
    }
    private double _percent2;
    public UIApplication UiApp;
    public Document Doc;
    /// <summary>
    /// Restores saved options in a fixed order inside one try block, so an error stops at that
    /// point: earlier properties are updated and later ones keep their current values. E.g. a null
    /// DirPath makes DirectoryInfo throw, leaving SeFileName, SePortraitIndex and SelectedSL
    /// unrestored; a missing file changes nothing.
    /// </summary>
    public void ReadJson()
    {
        try
        {
            var fileContent = File.ReadAllText(AppConfig.Instance.Paths.OneLayoutFtFile);
            var saved = JsonConvert.DeserializeObject<OneLayoutClass>(fileContent);
            SelectView = saved.SelectView;
            ViewSet = saved.ViewSet;
            OpenFile = saved.OpenFile;
            Pathx = saved.Pathx;
            SheetSymbol = saved.SheetSymbol;
            SheetNumber = saved.SheetNumber;
            SheetScale = saved.SheetScale;
            SheetName = saved.SheetName;
            ExportSetting = saved.ExportSetting;
            TextNoteValue = saved.TextNoteValue;
            BarOnTop = saved.BarOnTop;
            NoAsIndicated = saved.NoAsIndicated;
            DirPath = saved.DirPath;
            // The saved output folder is recreated when it no longer exists, so later writes there
            // have a folder to go into.
            DirectoryInfo dirInfo = new DirectoryInfo(DirPath);
            if (!dirInfo.Exists)
            {
                Directory.CreateDirectory(dirInfo.FullName);
            }
            SeFileName = saved.SeFileName;
            SePortraitIndex = saved.SePortraitIndex;
            // A saved setup name is used only if an export setup of that name still exists in this
            // document; otherwise the constructor's choice stays.
            if (SettingList.Contains(saved.SelectedSL))
            {
                SelectedSL = saved.SelectedSL;
            }
        }
        catch
        {
            // ignored
        }
    }
    public bool ChangeLanguage;
    public Autodesk.Revit.ApplicationServices.Application App;
    public UIDocument UiDoc;
}

public class NumericComparer : IComparer
{
    /// <summary>
    /// String pairs are ordered by StringLogicalComparer; any pair involving a non-string or null
    /// returns -1.
    /// </summary>
    public int Compare(object x, object y)
    {
        if (x is string a && y is string b)
        {
            return StringLogicalComparer.Compare(a, b);
        }

        return -1; // Default comparison for non-strings
    }
}

#endregion

#region Providers
public static class InitParametersClass
{
    /// <summary>
    /// Translated once, when the class is first used, so a later language change does not update
    /// this label.
    /// </summary>
    private static readonly string None = Localization.TranslationManager.Translate("Opt_None", "<None>");

    /// <summary>
    /// Builds the choices for sorting sheets: the none entry first, then one entry per distinct
    /// non-blank parameter name on the first sheet, sorted by name. A parameter that exists on
    /// other sheets but not on the first is not offered. An empty sheet list returns only the none
    /// entry.
    /// </summary>
    public static List<SortSheetWd.SortParameter> InitParameters(List<ViewSheet> allSheetViews)
    {
        var paraList = new List<SortSheetWd.SortParameter>()
        {
            new() { ParamName = None },
        };
        var firstSheet = allSheetViews.FirstOrDefault();
        if (firstSheet == null)
        {
            return paraList;
        }
        var elementProperties = new Dictionary<string, SortSheetWd.SortParameter>();

        foreach (Parameter parameter in firstSheet.Parameters)
        {
            if (string.IsNullOrWhiteSpace(parameter.Definition.Name)) continue;
            // For duplicate names, e.g. two parameters both named Comments, the first one met is
            // kept, since dictionary keys must be unique.
            if(elementProperties.ContainsKey(parameter.Definition.Name)) continue;
            elementProperties.Add(parameter.Definition.Name, new SortSheetWd.SortParameter(parameter));
        }
        // OrderBy uses the default string comparison, so e.g. "Sheet Name" comes before "Sheet
        // Number".
        paraList.AddRange(elementProperties.Values.OrderBy(x => x.ParamName).ToList());
        return paraList;
    }
}
#endregion
