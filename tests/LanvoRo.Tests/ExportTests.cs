/*
 * Checks the Revit-side DWG export: writing one sheet's file, adding the app's export setup inside
 * a transaction group, reading paper sizes from title blocks, exporting ticked sheets plus the
 * command file AutoCAD reads, and opening a project by path. Each test builds its own TestModel,
 * whose UiApp and Doc form the session, and writes under Temp or the configured paths.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using LanvoRo.OneLayout;
using LanvoRo.SheetList;
using LanvoRo.ThisApp;
using Newtonsoft.Json;
using Xunit;

namespace LanvoRo.Tests;

public class ExportTests : TempFolderTest
{
    [Fact]
    public void ExportDWGoptionWritesTheSheetFile()
    {
        var model = new TestModel();
        var sheet = model.Sheet("A101", "Plan");
        var vm = new PribenexSheetsTo1DwgVm(model.UiApp);
        Directory.CreateDirectory(Temp);

        // The constructor itself performs the export; the file gets the sheet's name written into
        // it, which is what the assertion reads back.
        new ExportDWGoption(new DWGExportOptions(), vm, sheet.Id, Temp, "A101 - Plan");

        Assert.Contains("A101 - Plan", File.ReadAllText(Path.Combine(Temp, "A101 - Plan.dwg")));
    }

    [Fact]
    public void AppExportSetupIsAddedOnceAndRolledBackWithTheGroup()
    {
        var model = new TestModel();
        model.Setup("Office");
        using (var group = new TransactionGroup(model.Doc))
        {
            group.Start("LTM");
            // Called twice so that SettingList must still show LanvoRo only once, after the
            // existing Office setup.
            ExportDWGoption.CreateAppExportSettings(model.Doc);
            ExportDWGoption.CreateAppExportSettings(model.Doc);
            var vm = new PribenexSheetsTo1DwgVm(model.UiApp);
            Assert.Equal(new[] { "Office", "LanvoRo" }, vm.SettingList);
            // Rolling back the group undoes the setup added inside it, so FindByName gives null
            // afterwards.
            group.RollBack();
        }
        Assert.Null(ExportDWGSettings.FindByName(model.Doc, "LanvoRo"));
    }

    [Fact]
    public void PaperSizesFromTitleBlocksFollowOtherSheetsAndChangedTitleBlocks()
    {
        var model = new TestModel("PaperSizes");
        var sheets = new[] { model.Sheet("A1", "Plan", "420", "297"), model.Sheet("A2", "Empty") }.ToList();

        // The A1 sheet's title block is 420 wide by 297 high, which names A3, and its height of
        // 297 mm becomes 297 / 304.8 ≈ 0.9744 feet. The Empty sheet has no title block, so it gets
        // "?!" and a width of 0.
        var (sizes, heights, widths) = ViewTools.GetPaperSizeEachSheet(model.Doc, sheets);
        Assert.Equal(new[] { "420x297 (A3)", "?!" }, sizes);
        Assert.Equal(297 / 304.8, heights[0], 6);
        Assert.Equal(0, widths[1]);

        // A call with another list gives sizes for that list: here 594 by 420 reads as A2.
        var others = new[] { model.Sheet("B1", "Section", "594", "420"), sheets[1] }.ToList();
        Assert.Equal("594x420 (A2)", ViewTools.GetPaperSizeEachSheet(model.Doc, others).sizeList[0]);

        // Removing every FamilyInstance takes away the title blocks, and the same sheet then reads
        // "?!", so sizes are read from the document on each call.
        model.Doc.StandInElements.RemoveAll(e => e is FamilyInstance);
        Assert.Equal("?!", ViewTools.GetPaperSizeEachSheet(model.Doc, sheets).sizeList[0]);
    }

    [Fact]
    public void SingleLayoutExportsTickedSheetsInListOrderAndWritesCommandFile()
    {
        var model = new TestModel();
        model.Setup("Office");
        var first = model.Sheet("A2", "Section", "297", "420");
        var second = model.Sheet("A1", "Plan", "420", "297");
        var unticked = model.Sheet("A3", "Detail");
        // Pathx names the target drawing; sheets go into a folder beside it named after the file
        // without its extension, here Tower_1.
        var vm = new PribenexSheetsTo1DwgVm(model.UiApp) { Pathx = Path.Combine(Temp, "Tower_1.dwg") };
        // The third sheet is added with IsSelected false and must not be exported.
        foreach (var sheet in new[] { first, second, unticked })
            vm.AllViewsExtension.Add(new ViewExtensionSheet(sheet, "", sheet == first ? 2 : 1, sheet == first ? 1 : 2) { IsSelected = sheet != unticked });

        PribenexSheetsTo1DwgCmd.ExportSheets(vm);

        var folder = Path.Combine(Temp, "Tower_1");
        // SheetFiles keep the order the sheets were added, A2 before A1. Orientation follows each
        // title block: 297 wide by 420 high is Portrait, 420 by 297 is Landscape. Exactly two
        // files in the folder shows that the unticked sheet was not written.
        var command = JsonConvert.DeserializeObject<Others.ExportSheetsClassForAcad>(File.ReadAllText(AppConfig.Instance.Paths.AcadCmdFile));
        Assert.Equal(vm.Pathx, command.FilePath);
        Assert.Equal(folder, command.ProjectDir);
        Assert.Equal(new[] { Path.Combine(folder, "A2 - Section.dwg"), Path.Combine(folder, "A1 - Plan.dwg") }, command.SheetFiles);
        Assert.Equal(new[] { "Portrait", "Landscape" }, command.OrientationList);
        Assert.All(command.SheetFiles, f => Assert.True(File.Exists(f)));
        Assert.Equal(2, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void OpenDocsOpensAStandInProjectByPath()
    {
        var model = new TestModel();
        var source = new Document("Source", @"C:\Projects\Source.rvt");
        // The document is registered under its path in StandInFiles, so opening that path returns
        // this very instance.
        model.UiApp.Application.StandInFiles[source.PathName] = source;

        var opened = OpenDocs.OpenDocumentFile(model.UiApp, source.PathName, false, false, true, false);

        Assert.Same(source, Assert.IsType<Document>(opened));
        // With these flags, the last OpenOptions ask for all worksets to be closed.
        Assert.Equal(WorksetConfigurationOption.CloseAllWorksets, model.UiApp.Application.StandInLastOpenOptions.StandInWorksets.StandInOption);
    }
}
