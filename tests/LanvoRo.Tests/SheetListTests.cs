/*
 * Checks the sheet-sorting pieces: the parameter names offered for sorting, how SortParameter
 * records a parameter's identity, and how ViewExtensionSheet labels a row's orientation from the
 * two sizes it is given.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LanvoRo.SheetList;
using LanvoRo.SheetList.SortSheetWd;
using Xunit;

namespace LanvoRo.Tests;

public class SheetListTests : TempFolderTest
{
    [Fact]
    public void SortChoicesAreNoneThenEachNameOnceSorted()
    {
        var model = new TestModel();
        var sheet = model.Sheet("A1", "Plan");
        sheet.Parameters.Add(new Parameter("Drawn By", BuiltInParameter.INVALID, "JD"));
        sheet.Parameters.Add(new Parameter("Drawn By", BuiltInParameter.INVALID, "XY"));
        // A duplicate name and a whitespace-only name are added; the expected list holds Drawn By
        // once, no blank entry, and the built-in Sheet Name and Sheet Number, all sorted after
        // <None>.
        sheet.Parameters.Add(new Parameter(" ", BuiltInParameter.INVALID, "blank"));

        var choices = InitParametersClass.InitParameters(new List<ViewSheet> { sheet });
        Assert.Equal(new[] { "<None>", "Drawn By", "Sheet Name", "Sheet Number" }, choices.Select(c => c.ParamName));
        // An empty sheet list still yields exactly the <None> choice.
        Assert.Equal("<None>", InitParametersClass.InitParameters(new List<ViewSheet>()).Single().ParamName);
    }

    [Fact]
    public void SortParameterKeepsBuiltInIdOnlyForBuiltIns()
    {
        var builtIn = new SortParameter(new Parameter("Sheet Number", BuiltInParameter.SHEET_NUMBER, "A1"));
        var shared = new SortParameter(new Parameter("Drawn By", BuiltInParameter.INVALID, "JD"));
        // A parameter whose built-in id is INVALID counts as not built-in and is identified by its
        // name.
        Assert.Equal((true, BuiltInParameter.SHEET_NUMBER), (builtIn.IsBuiltIn, builtIn.Bip));
        Assert.Equal((false, "Drawn By"), (shared.IsBuiltIn, shared.ParamName));
    }

    [Fact]
    public void RowOrientationFollowsWidthAndHeight()
    {
        var sheet = new TestModel().Sheet("A1", "Plan");
        // A third argument smaller than the fourth gives Landscape, and a larger one gives
        // Portrait.
        Assert.Equal("Landscape", new ViewExtensionSheet(sheet, "", 1, 2).OrientationStt);
        Assert.Equal("Portrait", new ViewExtensionSheet(sheet, "", 2, 1).OrientationStt);
    }
}
