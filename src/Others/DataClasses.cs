/*
 * JSON shapes of the files the export windows write for the AutoCAD add-in and read back on the
 * next run, and the element id helper the windows use for fallback file names.
 */
using Autodesk.Revit.DB;

namespace LanvoRo.Others;

/// <summary>The export windows' saved choices (Paths.MultilayoutsSetFile).</summary>
public class ExportSettingsRvtClass
{
    public bool RunAcadVisible { get; set; }
    public bool RunAcadSilent { get; set; }
    public bool NoMerging { get; set; }
    public string SaveFolder { get; set; }
    public string AcadPath { get; set; }
    public string CadPath { get; set; }
    public bool ChangeColorEntity { get; set; }
    public bool RasterToOle { get; set; }
    public bool OpenFile2 { get; set; }
    public bool ShowSettings { get; set; }
    public bool MergeLayers { get; set; }
    public bool AutoAudit { get; set; }
    public bool GenSheetSetManager { get; set; }
}

/// <summary>What AutoCAD merges (Paths.AcadCmdFile): the sheet files with their paper data.</summary>
public class ExportSheetsClassForAcad
{
    public bool RunAcadVisible { get; set; }
    public bool RunAcadSilent { get; set; }
    public bool NoMerging { get; set; }
    public List<string> SheetFiles { get; set; }
    public List<double> PaperWidthList { get; set; }
    public List<double> PaperHeightList { get; set; }
    public List<string> OrientationList { get; set; }
    public string PrinterName { get; set; }
    public bool ChangeColorEntity { get; set; }
    public bool RasterToOle { get; set; }
    public bool OpenFile2 { get; set; }
    public bool ShowSettings { get; set; }
    public string FilePath { get; set; }
    public string ProjectDir { get; set; }
    public bool MergeLayers { get; set; }
    public bool AutoAudit { get; set; }
    public bool GenSheetSetManager { get; set; }
}

/// <summary>AutoCAD layout printer choice (Paths.PrinterSettingsFile).</summary>
public class AcadPrinters
{
    public string SePrinter { get; set; }
    public string SeSize { get; set; }
    public bool TurnOnPrinterSettings { get; set; }
}

/// <summary>Model Space scale options (Paths.ScaleSettings and Paths.ScaleList).</summary>
public class LayoutScaleInfo
{
    public bool GetExactScale { get; set; }
    public bool ForceScale { get; set; }
    public bool KeepLayoutScale { get; set; }
    public string TemplatePath { get; set; }
    public bool IsAuto { get; set; }
    public string ProjectDir { get; set; }
    public string FileName { get; set; }
}

/// <summary>The view model's saved options (Paths.OneLayoutFtFile).</summary>
public class OneLayoutClass
{
    public bool SelectView { get; set; }
    public bool ViewSet { get; set; }
    public bool OpenFile { get; set; }
    public string Pathx { get; set; }
    public bool SheetSymbol { get; set; }
    public string SheetNumber { get; set; }
    public string SheetName { get; set; }
    public string SheetScale { get; set; }
    public bool ExportSetting { get; set; }
    public int TextNoteValue { get; set; }
    public string SelectedSL { get; set; }
    public bool BarOnTop { get; set; }
    public bool NoAsIndicated { get; set; }
    public string DirPath { get; set; }
    public int SeFileName { get; set; }
    public int SePortraitIndex { get; set; }
}

public static class ElementIdExtensions
{
    public static long GetIdValue(this ElementId id) => id.Value;
}
