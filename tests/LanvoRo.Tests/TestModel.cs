/*
 * Supplies the base class every test class derives from and a helper that builds a Revit document
 * with sheets and DWG export setups. TempFolderTest points the shared AppConfig.Instance paths at
 * a fresh GUID-named temp folder for each test and deletes it on Dispose. Because
 * AppConfig.Instance is one shared object, the assembly attribute turns off parallel test runs so
 * tests cannot overwrite each other's paths.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoRo.Tests;

/// <summary>Each test gets its own data, AutoCAD install and AutoCAD plug-in folders.</summary>
public abstract class TempFolderTest : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps each test's files apart under one LanvoRoTests root.
    /// </summary>
    protected readonly string Temp = Path.Combine(Path.GetTempPath(), "LanvoRoTests", Guid.NewGuid().ToString("N"));

    protected TempFolderTest()
    {
        AppConfig.Instance.Paths.DataFolder = Path.Combine(Temp, "Data");
        AppConfig.Instance.AcadInstallFolder = Path.Combine(Temp, "Autodesk");
        AppConfig.Instance.AcadPluginsFolder = Path.Combine(Temp, "ApplicationPlugins");
    }

    public void Dispose()
    {
        // Only IOException is swallowed, so a file still held open does not fail the test.
        try { Directory.Delete(Temp, true); } catch (IOException) { }
    }
}

/// <summary>A stand-in Revit session on a project with sheets.</summary>
public class TestModel
{
    public readonly Document Doc;
    public readonly UIApplication UiApp;

    public TestModel(string title = "Tower")
    {
        Doc = new Document(title, $@"C:\Projects\{title}.rvt");
        UiApp = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(Doc) };
    }

    public ViewSheet Sheet(string number, string name, string widthText = null, string heightText = null)
    {
        var sheet = new ViewSheet(Doc, number, name);
        if (widthText != null)
            new FamilyInstance(sheet, double.Parse(widthText) / 304.8, double.Parse(heightText) / 304.8, widthText, heightText);
        return sheet;
    }

    public ExportDWGSettings Setup(string name)
    {
        // The export setup is created inside a started and committed Transaction, as Revit
        // requires for changes to a document.
        using var t = new Transaction(Doc, "setup");
        t.Start();
        var setup = ExportDWGSettings.Create(Doc, name);
        t.Commit();
        return setup;
    }
}
