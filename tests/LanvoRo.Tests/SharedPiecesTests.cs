/*
 * Exercises code shared by the sheet export: NumericComparer's natural ordering and the
 * PribenexSheetsTo1DwgVm view model. Each test builds the view model from a TestModel holding
 * sheet sets, DWG export setups and sheets. The view model's lists are read right after
 * construction. Options are saved with WriteJson and read back with ReadJson into a fresh view
 * model, including one built on a project whose setup list lacks the saved name.
 */
using System.Linq;
using Autodesk.Revit.DB;
using LanvoRo.SheetList;
using Xunit;

namespace LanvoRo.Tests;

public class SharedPiecesTests : TempFolderTest
{
    [Fact]
    public void NaturalOrderComparesNumbersByValueAndTextAroundThem()
    {
        var comparer = new NumericComparer();
        // Digit runs compare by value, so A2 precedes A10 and A-101 follows A-99; text compares
        // first, so B1 follows A9; after equal numbers the trailing letters decide.
        Assert.True(comparer.Compare("A2", "A10") < 0);
        Assert.True(comparer.Compare("A-101", "A-99") > 0);
        Assert.True(comparer.Compare("B1", "A9") > 0);
        Assert.True(comparer.Compare("A10b", "A10a") > 0);
        Assert.Equal(0, comparer.Compare("S-01", "S-01"));
        // A non-string argument yields -1 rather than throwing.
        Assert.Equal(-1, comparer.Compare(1, "A"));
    }

    [Fact]
    public void ViewModelCollectsSheetSetsSetupsAndDrawingSheets()
    {
        var model = new TestModel();
        new ViewSheetSet(model.Doc, "Set A");
        new ViewSheetSet(model.Doc, "Set B");
        model.Setup("First");
        model.Setup("Last");
        var sheet = model.Sheet("A101", "Plan");
        new ViewSheet(model.Doc, "T1", "Template") { IsTemplate = true };
        // A template sheet and a plain floor plan are added to show that AllView keeps only the
        // real drawing sheet.
        new View(model.Doc) { ViewType = ViewType.FloorPlan };

        var vm = new PribenexSheetsTo1DwgVm(model.UiApp);

        // Named sets come in creation order with -Default- appended and selected; the last setup
        // created becomes the selected one.
        Assert.Equal(new[] { "Set A", "Set B", "-Default-" }, vm.SheetSetList);
        Assert.Equal("-Default-", vm.SelectedSheetSet);
        Assert.Equal(new[] { "First", "Last" }, vm.SettingList);
        Assert.Equal("Last", vm.SelectedSL);
        Assert.Equal(new[] { sheet }, vm.AllView);
    }

    [Fact]
    public void SavedOptionsAreRestoredButAMissingSetupKeepsTheConstructorChoice()
    {
        var model = new TestModel();
        model.Setup("First");
        model.Setup("Last");
        var vm = new PribenexSheetsTo1DwgVm(model.UiApp)
        {
            SelectedSL = "First", Pathx = Temp + "/out.dwg", DirPath = Temp + "/out", SheetNumber = "A1", SeFileName = 1, OpenFile = false
        };
        vm.WriteJson();

        var restored = new PribenexSheetsTo1DwgVm(model.UiApp);
        restored.ReadJson();
        Assert.Equal(("First", vm.Pathx, "A1", 1, false),
            (restored.SelectedSL, restored.Pathx, restored.SheetNumber, restored.SeFileName, restored.OpenFile));
        // The output folder exists once the options are saved and read back.
        Assert.True(System.IO.Directory.Exists(vm.DirPath));

        // Project Other has only the setup Only, so the saved First cannot be matched; SelectedSL
        // keeps the constructor's choice while SheetNumber is still restored.
        var other = new TestModel("Other");
        other.Setup("Only");
        var elsewhere = new PribenexSheetsTo1DwgVm(other.UiApp);
        elsewhere.ReadJson();
        Assert.Equal("Only", elsewhere.SelectedSL);
        Assert.Equal("A1", elsewhere.SheetNumber);
    }
}
