/*
 * One place for the add-in's names, folders, settings and data files. The folders beside
 * LanvoRo.dll hold what ships with it (Images, Settings, Languages, AcadAddin); every file the
 * add-in writes, and that its AutoCAD add-in reads back, lives in one per-user data folder
 * (%AppData%\LanvoRo), created when a path is first asked for. The licence server address and the
 * AutoCAD folders come from Settings/LanvoRo.json, with plain defaults when it is missing.
 */
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace LanvoRo;

public class AppConfig
{
    public static AppConfig Instance { get; } = new AppConfig();

    public static string AssemVersion => typeof(AppConfig).Assembly.GetName().Version.ToString();

    private AppConfig()
    {
        // CodeBase is where the DLL was loaded from, also when a host runs a shadow copy of it.
        DllFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        var settingsFile = Path.Combine(SettingFolder, AppName + ".json");
        if (!File.Exists(settingsFile)) return;
        var settings = JObject.Parse(File.ReadAllText(settingsFile));
        LicenseServer = (string)settings[nameof(LicenseServer)] ?? LicenseServer;
        AcadInstallFolder = (string)settings[nameof(AcadInstallFolder)] ?? _acadInstall;
        AcadPluginsFolder = (string)settings[nameof(AcadPluginsFolder)] ?? _acadPlugins;
    }

    public string RibbonName { get; } = "LanvoRo";
    public string AppName { get; } = "LanvoRo";
    public string DllFolder { get; }
    public string ImageFolder => Path.Combine(DllFolder, "Images");
    public string SettingFolder => Path.Combine(DllFolder, "Settings");
    public string LanguageFolder => Path.Combine(DllFolder, "Languages");
    public string HelperPath => Path.Combine(DllFolder, AppName + ".chm");
    public ImageSource IconWindow => new BitmapImage(new Uri(Path.Combine(ImageFolder, "Icon app.png"), UriKind.Absolute));

    /// <summary>Settings read from Settings/LanvoRo.json.</summary>
    public string LicenseServer { get; set; } = "http://127.0.0.1:47815/";
    public string AcadInstallFolder { get => Environment.ExpandEnvironmentVariables(_acadInstall); set => _acadInstall = value; }
    public string AcadPluginsFolder { get => Environment.ExpandEnvironmentVariables(_acadPlugins); set => _acadPlugins = value; }
    private string _acadInstall = @"%ProgramFiles%\Autodesk";
    private string _acadPlugins = @"%APPDATA%\Autodesk\ApplicationPlugins";

    public AppPaths Paths { get; } = new AppPaths();
}

public class AppPaths
{
    public string DataFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanvoRo");

    private string InData(string fileName)
    {
        Directory.CreateDirectory(DataFolder);
        return Path.Combine(DataFolder, fileName);
    }

    public string LogPath => InData("Log.txt");
    public string ActivityLogPath => InData("Activity.txt");
    public string LanguageFile => InData("Language.txt");
    public string LoginFile => InData("Login.json");
    public string AcadScriptFile => InData("acadCommand.scr");
    public string AcadCmdFile => InData("AcadCommand.json");
    public string MultilayoutsSetFile => InData("MultiLayoutsSettings.json");
    public string PrinterSettingsFile => InData("PrinterSettings.json");
    public string ScaleSettings => InData("ScaleSettings.json");
    public string ScaleList => InData("ScaleList.json");
    public string SheetListFile => InData("SheetSizes.json");
    public string SheetListMemFile => InData("SheetListMemory.json");
    public string SortSettingsPath => InData("SortSettings.json");
    public string GeneralSettingsFile => InData("GeneralSettings.json");
    public string OneLayoutFtFile => InData("OneLayoutSettings.json");
}
