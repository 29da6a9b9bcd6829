/*
 * Supports sheet export with three pieces: a window describing the two CAD plug-in editions, a
 * static helper that works out each sheet's paper size, and a splash window that can load text and
 * font settings from JSON. The paper-size helper keeps three parallel lists in static fields, one
 * entry per sheet in the order given. It saves them with the document title, the sheet count and a
 * key of the sheets and their title block sizes, so a later call for the same sheets with unchanged
 * title blocks reuses them instead of reading each sheet's title block again. The
 * info window fills its labels from translations and opens its link through the shell. The splash
 * window loads its icon when built and reads its settings only when ReadJson is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using LanvoRo.Others;
using LanvoRo.Utils;
using Newtonsoft.Json;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using ListBox = System.Windows.Controls.ListBox;
using System.Diagnostics;


namespace LanvoRo.ThisApp;
#region Info Plugin
public partial class PluginInfo
{
    public PluginInfo()
    {
        InitializeComponent();
        this.Icon = AppConfig.Instance.IconWindow;
        // SetupLanguage runs after InitializeComponent because it writes to the named elements
        // that the markup creates.
        SetupLanguage();

        // DragMove lets the window be moved by pressing the left button anywhere on it.
        this.MouseLeftButtonDown += (s, e) => { this.DragMove(); };
    }

    /// <summary>
    /// Each label's text comes from a translation key passed with an English string; the feature
    /// lists put \n inside the string so each point starts a new line in its wrapping text block.
    /// </summary>
    private void SetupLanguage()
    {
        WarningWd.Title = Localization.TranslationManager.Translate("Title_AutoCadPluginInfo", "AutoCAD Plugin Information");
        txtHeaderTitle.Text = Localization.TranslationManager.Translate("Txt_PluginInformation", "Plugin Information");
        txtPluginSetup.Text = Localization.TranslationManager.Translate("Txt_PluginSetup", "Plugin Setup");
        
        txtBuiltInTitle.Text = Localization.TranslationManager.Translate("Txt_BuiltInVersion", "BUILT-IN VERSION");
        txtBuiltInDesc.Text = Localization.TranslationManager.Translate("Txt_BuiltInDesc", "Default installation for Revit integration.");
        txtBuiltInFeatures.Text = Localization.TranslationManager.Translate("Txt_BuiltInFeatures", "• Auto-installs LanvoRo tab in AutoCAD.\n• Runs after To Multi-Layouts command.");
        
        txtStandardTitle.Text = Localization.TranslationManager.Translate("Txt_StandardVersion", "STANDARD VERSION");
        txtStandardDesc.Text = Localization.TranslationManager.Translate("Txt_StandardDesc", "Enhanced features & standalone capability.");
        txtStandardFeatures.Text = Localization.TranslationManager.Translate("Txt_StandardFeatures", "• Independent execution (No Revit needed).\n• Includes free license with this plugin.");
        
        txtDownloadStandard.Text = Localization.TranslationManager.Translate("Btn_DownloadStandard", "Download Standard Add-in");
    }
    
    /// <summary>
    /// UseShellExecute hands the link's absolute URI to the shell to open; the routed event is then
    /// marked handled so no further handler acts on it.
    /// </summary>
    private void HandleRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        var psi = new ProcessStartInfo
        {
            FileName = e.Uri.AbsoluteUri,
            UseShellExecute = true // quan trọng để mở bằng trình duyệt mặc định
        };
        Process.Start(psi);
        e.Handled = true;
    }
    /// <summary>
    /// WarningWd is the x:Name this window gives itself in its markup, so this closes the window
    /// itself.
    /// </summary>
    private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        WarningWd.Close();
    }
}

#endregion

#region function
/// <summary>
/// The three lists below hold one entry per sheet from the last computed or loaded call, and are
/// returned by reference, so callers get the same list objects held here.
/// </summary>
public static class ViewTools
{
    /// <summary>
    /// Paper label per sheet, e.g. "297x210 (A4)"; "?!" marks a sheet with no title block or one
    /// that cannot be printed, and "?" marks one whose parameters threw.
    /// </summary>
    private static List<string> _sizeList = new List<string>();
    /// <summary>
    /// Height and width are raw title block values in Revit's internal units (feet), or 0 for the
    /// failure cases.
    /// </summary>
    private static List<double> _heightList = new List<double>();
    private static List<double> _widthList = new List<double>();

    /// <summary>
    /// A cache hit returns early. Otherwise fresh lists replace the old ones, so references
    /// returned earlier are not altered, and they are filled in vsList order so index i of each
    /// list describes vsList[i].
    /// </summary>
    public static (List<string> sizeList, List<double> heightList, List<double> widthList) GetPaperSizeEachSheet(Document doc, List<ViewSheet> vsList)
    {
        
        var sheetsKey = SheetsKey(doc, vsList);
        if(ReadSheetList(doc, vsList, sheetsKey)) return (_sizeList, _heightList, _widthList);

        _sizeList = new List<string>();
        _heightList = new List<double>();
        _widthList = new List<double>();
        
        foreach (var viewSheet in vsList)
        {
            try
            {
                // Only the first title block instance on the sheet is used; on a sheet with
                // several, whichever the collector yields first decides the size.
                var titleBlockInstance = new FilteredElementCollector(doc, viewSheet.Id)
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .WhereElementIsNotElementType()
                    .ToElements().FirstOrDefault();
                // Failed sheets still add an entry to all three lists so they stay aligned with
                // vsList.
                if (titleBlockInstance == null || !viewSheet.CanBePrinted)
                {
                    _sizeList.Add("?!");
                    _heightList.Add(0);
                    _widthList.Add(0);
                    continue;
                }

                var height = titleBlockInstance.get_Parameter(BuiltInParameter.SHEET_HEIGHT);
                var width = titleBlockInstance.get_Parameter(BuiltInParameter.SHEET_WIDTH);
                // AsValueString formats in the project's display units, so the label depends on
                // the project's unit settings; values formatted as 420 and 297 give sheetSize
                // "420x297".
                var heightString = height.AsValueString();
                var widthString = width.AsValueString();
                var sheetSize = $"{widthString}x{heightString}";
                _sizeList.Add(GetPaperSize(sheetSize));
                _heightList.Add(height.AsDouble());
                _widthList.Add(width.AsDouble());
            }
            catch (Exception)
            {
                _sizeList.Add("?");
                _heightList.Add(0);
                _widthList.Add(0);
                // ignored
            }
        }
        // Saving here lets the next call with the same document title, sheets and title block
        // sizes skip the collector loop.
        WriteSheetList(doc, vsList, sheetsKey);
        return (_sizeList, _heightList, _widthList);

    }

    /// <summary>
    /// Matches by substring of the formatted text, tested in the order A4, A3, A2, A1, A0, with
    /// width and height in either order. E.g. "297x420" has no 210 so it skips A4, then contains
    /// 420 and 297 and returns "420x297 (A3)". Text matching none is returned unchanged.
    /// </summary>
    private static string GetPaperSize(string sheetSize)
    {
        if (sheetSize.Contains("297") && sheetSize.Contains("210"))
        {
            return $"297x210 (A4)";
        }

        if (sheetSize.Contains("420") && sheetSize.Contains("297"))
        {
            return $"420x297 (A3)";
        }

        if (sheetSize.Contains("594") && sheetSize.Contains("420"))
        {
            return $"594x420 (A2)";
        }

        if (sheetSize.Contains("840") && sheetSize.Contains("594"))
        {
            return $"840x594 (A1)";
        }

        if (sheetSize.Contains("1190") && sheetSize.Contains("840"))
        {
            return $"1190x840 (A0)";
        }

        return sheetSize;
    }
    /// <summary>
    /// Returns true only when the cache file parses and its title, sheet count and sheets key equal
    /// the current ones; the static lists then point at the deserialized lists. Any read or parse
    /// error counts as a miss, so the caller recomputes.
    /// </summary>
    private static bool ReadSheetList(Document doc, List<ViewSheet> vsList, string sheetsKey)
    {
        try
        {
            if (!File.Exists(AppConfig.Instance.Paths.SheetListFile))
            {
                return false;
            }
            var fileContent = File.ReadAllText(AppConfig.Instance.Paths.SheetListFile);
            var cache = JsonConvert.DeserializeObject<SheetSizeCache>(fileContent);

            // Another set of sheets, or a title block added, removed or resized, changes the key.
            if (doc.Title != cache.DocTitle || vsList.Count != cache.SheetCount || sheetsKey != cache.SheetsKey)
            {
                return false;
            }
            
            _sizeList = cache.sizeList;
            _heightList = cache.heightList;
            _widthList = cache.widthList;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// The file is overwritten each time, so only the last document's sizes are kept, tagged with
    /// the title, count and sheets key that ReadSheetList compares.
    /// </summary>
    private static void WriteSheetList(Document doc, List<ViewSheet> vsList, string sheetsKey)
    {
        SheetSizeCache cache = new SheetSizeCache();
        cache.sizeList = _sizeList;
        cache.heightList = _heightList;
        cache.widthList = _widthList;
        cache.DocTitle = doc.Title;
        cache.SheetCount = vsList.Count;
        cache.SheetsKey = sheetsKey;

        string saveContent = JsonConvert.SerializeObject(cache, Formatting.Indented);
        File.WriteAllText(AppConfig.Instance.Paths.SheetListFile, saveContent);
    }
    /// <summary>
    /// JSON shape of the sheet-size cache; the field names are the JSON keys, so renaming one stops
    /// it from being read from existing files.
    /// </summary>
    public class SheetSizeCache
    {
        public List<string> sizeList;
        public List<double> heightList;
        public List<double> widthList;
        public string DocTitle;
        public double SheetCount;
        public string SheetsKey;
    }

    /// <summary>
    /// Each sheet's id and printability with the raw sizes of the title blocks on it, in vsList
    /// order; all title blocks are read with one collector.
    /// </summary>
    private static string SheetsKey(Document doc, List<ViewSheet> vsList)
    {
        var titleBlocks = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_TitleBlocks)
            .WhereElementIsNotElementType().ToElements()
            .ToLookup(e => e.OwnerViewId, e => $"{e.get_Parameter(BuiltInParameter.SHEET_WIDTH)?.AsDouble()}x{e.get_Parameter(BuiltInParameter.SHEET_HEIGHT)?.AsDouble()}");
        return string.Join(";", vsList.Select(v => $"{v.Id}:{v.CanBePrinted}:{string.Join(",", titleBlocks[v.Id])}"));
    }
}
#endregion

#region Splash
public partial class WelcomeWpf
{

    /// <summary>
    /// ReadJson fills these public settings from the general settings file; the constructor does
    /// not set them.
    /// </summary>
    public string LoadingText;

    public int ImageHeight;

    public int ImageWidth;

    public string DestFileName;

    public bool ImageSourceCheck;

    public FontFamily CtFontFamily;

    public FontStretch CtFontStretch;

    public FontStyle CtFontStyle;

    public FontWeight CtFontWeight;

    public int CtFontSize;
    public WelcomeWpf()
    {
        InitializeComponent();
        // The icon path is built as an absolute URI from the configured image folder.
        LoadingImage.Source = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "Icon app.png"), UriKind.Absolute));

    }
    /// <summary>
    /// Copies every setting from the general settings file onto the fields; read or parse errors
    /// are not caught here and reach the caller.
    /// </summary>
    public void ReadJson()
    {
        var fileContent = File.ReadAllText(AppConfig.Instance.Paths.GeneralSettingsFile);
        var settings = JsonConvert.DeserializeObject<SplashSettings>(fileContent);
        LoadingText = settings.LoadingText;
        ImageHeight = settings.ImageHeight;
        ImageWidth = settings.ImageWidth;
        DestFileName = settings.DestFileName;
        // The JSON key is ImageSourceCk, stored here as ImageSourceCheck.
        ImageSourceCheck = settings.ImageSourceCk;
        CtFontFamily = settings.CtFontFamily;
        CtFontStretch = settings.CtFontStretch;
        CtFontStyle = settings.CtFontStyle;
        CtFontWeight = settings.CtFontWeight;
        CtFontSize = settings.CtFontSize;
    }
    /// <summary>
    /// Shape of the general settings JSON; keys absent from the file leave the field at its type's
    /// default.
    /// </summary>
    public class SplashSettings
    {
        public string LoadingText;
        public int ImageHeight;
        public int ImageWidth;
        public string DestFileName;
        public bool ImageSourceCk;
        public FontFamily CtFontFamily;
        public FontStretch CtFontStretch;
        public FontStyle CtFontStyle;
        public FontWeight CtFontWeight;
        public int CtFontSize;
    }
}
#endregion
