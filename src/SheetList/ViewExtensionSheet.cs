/*
 * Rows of the sheet list and what the export windows do with a sheet: ViewExtensionSheet wraps a
 * sheet with its paper size and tick; SheetListClass is the memory file of ticks per document;
 * ExportDWGoption exports one sheet to its own DWG and makes sure the document has the add-in's
 * own export setup.
 */
using Autodesk.Revit.DB;
using LanvoRo.Utils;

namespace LanvoRo.SheetList;

public class ViewExtensionSheet : ViewModelBase
{
    private bool _isSelected;

    /// <summary>Height and width are the title block's sizes in feet, 0 when unknown.</summary>
    public ViewExtensionSheet(ViewSheet view, string paperSize, double height, double width)
    {
        View = view;
        ElementId = view.Id;
        SheetNumber = view.SheetNumber;
        SheetName = view.Name;
        PaperSize = paperSize;
        PaperHeight = height;
        PaperWidth = width;
    }

    public ViewSheet View { get; }
    public ElementId ElementId { get; }
    public string SheetNumber { get; }
    public string SheetName { get; }
    public string PaperSize { get; }
    public double PaperHeight { get; }
    public double PaperWidth { get; }

    /// <summary>Landscape when the sheet is at least as wide as it is high.</summary>
    public string OrientationStt => PaperWidth >= PaperHeight ? "Landscape" : "Portrait";
    public string Orientation => PaperWidth >= PaperHeight ? "▭" : "▯";

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
}

public class SheetListClass
{
    public string DocTitle { get; set; }
    public List<string> SelectedSheets { get; set; } = new List<string>();
    public bool AlignHorizontal { get; set; }
    public bool AlignVertical { get; set; }
}

public class ExportDWGoption
{
    /// <summary>Exports that one sheet to folder\name.dwg.</summary>
    public ExportDWGoption(DWGExportOptions options, PribenexSheetsTo1DwgVm vm, ElementId sheetId, string folder, string name)
    {
        vm.Doc.Export(folder, name, new List<ElementId> { sheetId }, options);
    }

    /// <summary>Adds an export setup named after the add-in, with default options, when it is missing.</summary>
    public static void CreateAppExportSettings(Document doc)
    {
        var name = AppConfig.Instance.AppName;
        if (ExportDWGSettings.FindByName(doc, name) != null) return;
        using var transaction = new Transaction(doc, "Create " + name + " export setup");
        transaction.Start();
        ExportDWGSettings.Create(doc, name, new DWGExportOptions());
        transaction.Commit();
    }
}
