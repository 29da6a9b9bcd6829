/*
 * The AutoCAD side of the export jobs. CreateAcadAddin finds the AutoCAD 2020+ installs, waits
 * until AutoCAD is closed, and manages the add-ins AutoCAD loads from its ApplicationPlugins
 * folder: the built-in bundle shipped beside LanvoRo.dll (AcadAddin/LanvoRo.bundle), installed
 * while a window is open and removed at Revit shutdown, and the separately installed Standard
 * bundle, whose version must be recent enough. RunAutoCadBg starts AutoCAD with the script that
 * makes the add-in inside AutoCAD carry on from the JSON files the window wrote.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Localization;
using LanvoRo.Settings;
using Microsoft.VisualBasic.FileIO;

namespace LanvoRo.MultiLayout;

public static class CreateAcadAddin
{
    public const string BuiltInBundle = "LanvoRo.bundle";
    public const string StandardBundle = "LanvoRoStandard.bundle";
    public static readonly Version MinStandardVersion = new Version(1, 0, 0);

    private static string PluginPath(string bundle) => Path.Combine(AppConfig.Instance.AcadPluginsFolder, bundle);

    /// <summary>
    /// AutoCAD 2020+ installs (folders "AutoCAD 20NN" holding acad.exe), newest first: names for
    /// the combo box, the years, and in realPaths the acad.exe paths in the same order.
    /// </summary>
    public static (List<string> names, List<int> versions) GetAcadTemplates(ref List<string> realPaths)
    {
        var folder = AppConfig.Instance.AcadInstallFolder;
        var installs = (Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0])
            .Select(dir => (dir, match: Regex.Match(Path.GetFileName(dir), @"^AutoCAD (20\d\d)$")))
            .Where(x => x.match.Success && File.Exists(Path.Combine(x.dir, "acad.exe")))
            .Select(x => (x.dir, year: int.Parse(x.match.Groups[1].Value)))
            .Where(x => x.year >= 2020)
            .OrderByDescending(x => x.year)
            .ToList();
        realPaths = installs.Select(x => Path.Combine(x.dir, "acad.exe")).ToList();
        return (installs.Select(x => "AutoCAD " + x.year).ToList(), installs.Select(x => x.year).ToList());
    }

    /// <summary>True once no AutoCAD runs; false when the user cancels the waiting dialog.</summary>
    public static bool EnsureAutoCadClosed()
    {
        while (Process.GetProcessesByName("acad").Any())
        {
            var dialog = new WaitAutoCadDialog();
            dialog.ShowDialog();
            if (!dialog.IsRetry) return false;
        }
        return true;
    }

    public static bool CheckBuiltInAcadAddinExist() => Directory.Exists(PluginPath(BuiltInBundle));

    public static void Install()
    {
        var source = Path.Combine(AppConfig.Instance.DllFolder, "AcadAddin", BuiltInBundle);
        FileSystem.CopyDirectory(source, PluginPath(BuiltInBundle), true);
    }

    /// <summary>Removes the built-in bundle and says whether it is gone.</summary>
    public static bool ForceToRemoveBuiltin()
    {
        try
        {
            if (CheckBuiltInAcadAddinExist()) Directory.Delete(PluginPath(BuiltInBundle), true);
        }
        catch (Exception)
        {
            // reported through the result
        }
        return !CheckBuiltInAcadAddinExist();
    }

    /// <summary>Removes the built-in bundle; a failure is ignored (Revit shutdown).</summary>
    public static void SilentRemoveBuiltin() => ForceToRemoveBuiltin();

    public static bool CheckPremiumAcadAddinExist() => Directory.Exists(PluginPath(StandardBundle));

    /// <summary>Whether the Standard bundle's version (AppVersion in its PackageContents.xml) is recent enough.</summary>
    public static bool PremiumAcadVersionOk(out Version version)
    {
        var contents = XDocument.Load(Path.Combine(PluginPath(StandardBundle), "PackageContents.xml"));
        version = Version.Parse((string)contents.Root.Attribute("AppVersion"));
        return version >= MinStandardVersion;
    }

    /// <summary>False, after telling the user to update it, when the Standard bundle is too old.</summary>
    public static bool CheckPremiumAcadVersion()
    {
        if (PremiumAcadVersionOk(out var version)) return true;
        var text = TranslationManager.Translate("Msg_UpdateStandardAddin",
            "The installed LanvoRo Standard add-in for AutoCAD (version {0}) is older than this add-in needs ({1}).\nPlease update it.");
        MyMsgBox.Show(string.Format(text, version, MinStandardVersion), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }
}

public class RunAutoCadBg
{
    private readonly string _acadPath;

    public RunAutoCadBg(string acadPath) { _acadPath = acadPath; }

    /// <summary>Starts acad.exe running Paths.AcadScriptFile.</summary>
    public Process Run()
    {
        if (string.IsNullOrEmpty(_acadPath) || !File.Exists(_acadPath))
            throw new FileNotFoundException(TranslationManager.Translate("Err_NoAcadInstall", "No AutoCAD 2020 or newer installation was found."), _acadPath);
        var arguments = $"/nologo /b \"{AppConfig.Instance.Paths.AcadScriptFile}\"";
        return Process.Start(new ProcessStartInfo(_acadPath, arguments)
        {
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(_acadPath)
        });
    }
}
