/*
 * Exercises the AutoCAD side of the add-in: finding installs under AcadInstallFolder, installing
 * and removing the built-in LanvoRo.bundle in AcadPluginsFolder, reading the LanvoRoStandard
 * bundle's version, and starting AutoCAD with a script. Installs are real files copied from the
 * test output, so detection and start-up run against an executable that exists and that records
 * its command line in acad-started.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using LanvoRo.MultiLayout;
using LanvoRo.Ribbon;
using Xunit;

namespace LanvoRo.Tests;

public class AcadTests : TempFolderTest
{
    /// <summary>
    /// Copies the acad.exe from the test's output folder into an "AutoCAD &lt;year&gt;" folder,
    /// which is the layout detection looks for, and returns its path. File.Copy throws if the same
    /// year is made twice in one test.
    /// </summary>
    private string MakeInstall(int year)
    {
        var dir = Path.Combine(AppConfig.Instance.AcadInstallFolder, "AutoCAD " + year);
        Directory.CreateDirectory(dir);
        var exe = Path.Combine(dir, "acad.exe");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acad.exe"), exe);
        return exe;
    }

    private static string BuiltIn => Path.Combine(AppConfig.Instance.AcadPluginsFolder, "LanvoRo.bundle");

    /// <summary>
    /// Shutdown alone, with no ribbon built at startup, is enough to delete the whole bundle folder
    /// that Install created.
    /// </summary>
    [Fact]
    public void ShutdownRemovesTheBuiltInAddin()
    {
        CreateAcadAddin.Install();
        Assert.True(File.Exists(Path.Combine(BuiltIn, "PackageContents.xml")));
        RibbonHelpers.OnShutdownHelper(new UIControlledApplication(new ControlledApplication()));
        Assert.False(Directory.Exists(BuiltIn));
    }

    [Fact]
    public void DetectsAcad2020AndNewerNewestFirst()
    {
        // 2018 is below 2020, and the 2025 folder holds no acad.exe. So only 2024 and 2020 are
        // expected, newest first, with their paths filled in through the ref argument that starts
        // as null.
        MakeInstall(2018);
        var acad2020 = MakeInstall(2020);
        var acad2024 = MakeInstall(2024);
        Directory.CreateDirectory(Path.Combine(AppConfig.Instance.AcadInstallFolder, "AutoCAD 2025"));

        List<string> paths = null;
        var (names, versions) = CreateAcadAddin.GetAcadTemplates(ref paths);

        Assert.Equal(new[] { "AutoCAD 2024", "AutoCAD 2020" }, names);
        Assert.Equal(new[] { 2024, 2020 }, versions);
        Assert.Equal(new[] { acad2024, acad2020 }, paths);
    }

    [Fact]
    public void InstallThenRemoveBuiltIn()
    {
        Assert.False(CreateAcadAddin.CheckBuiltInAcadAddinExist());
        CreateAcadAddin.Install();
        Assert.True(CreateAcadAddin.CheckBuiltInAcadAddinExist());
        Assert.True(CreateAcadAddin.ForceToRemoveBuiltin());
        Assert.False(CreateAcadAddin.CheckBuiltInAcadAddinExist());
    }

    [Fact]
    public void StandardBundleOlderThanRequiredFailsVersionCheck()
    {
        // The asserted results put the required minimum above 0.9.5 and at or below 1.2.0. The
        // version comes from the AppVersion attribute and is returned through out even when the
        // check fails.
        var bundle = Path.Combine(AppConfig.Instance.AcadPluginsFolder, "LanvoRoStandard.bundle");
        Directory.CreateDirectory(bundle);
        File.WriteAllText(Path.Combine(bundle, "PackageContents.xml"), "<ApplicationPackage AppVersion=\"0.9.5\" />");
        Assert.True(CreateAcadAddin.CheckPremiumAcadAddinExist());
        Assert.False(CreateAcadAddin.PremiumAcadVersionOk(out var version));
        Assert.Equal(new Version(0, 9, 5), version);

        File.WriteAllText(Path.Combine(bundle, "PackageContents.xml"), "<ApplicationPackage AppVersion=\"1.2.0\" />");
        Assert.True(CreateAcadAddin.PremiumAcadVersionOk(out _));
    }

    [Fact]
    public void RunAutoCadBgStartsAutoCadWithTheScript()
    {
        var acad = MakeInstall(2024);
        File.WriteAllText(AppConfig.Instance.Paths.AcadScriptFile, "LANVOROMULTILAYOUTS\n");

        // The started exe writes its record and exits at once, so the 30-second wait only catches
        // a start that hangs; a false result fails the test.
        using (var process = new RunAutoCadBg(acad).Run())
            Assert.True(process.WaitForExit(30000));

        var record = File.ReadAllText(Path.Combine(Path.GetDirectoryName(acad), "acad-started.txt"));
        Assert.Contains("/b", record);
        Assert.Contains("script: " + AppConfig.Instance.Paths.AcadScriptFile, record);
        Assert.Contains("LANVOROMULTILAYOUTS", record);

        // A null executable path ends in FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => new RunAutoCadBg(null).Run());
    }
}
