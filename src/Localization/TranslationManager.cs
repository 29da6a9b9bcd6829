/*
 * Interface language. TranslationManager holds the dictionary of the loaded culture, read from
 * Languages/<culture>.json beside the DLL; a key or a file that is missing gives the English
 * fallback text, so en-US needs no file. LanguageConfigHelper keeps the user's choice in the data
 * folder, and SelectLanguageCmd (the About panel's Language button) lets the user change it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;

namespace LanvoRo.Localization;

public static class TranslationManager
{
    private static Dictionary<string, string> _texts = new Dictionary<string, string>();

    public static string CurrentCulture { get; private set; } = "en-US";

    public static readonly string[] Cultures = { "en-US", "fr-FR", "es-ES", "zh-CN", "zh-TW", "pt-BR" };

    public static void LoadLanguage(string culture)
    {
        CurrentCulture = culture;
        var file = Path.Combine(AppConfig.Instance.LanguageFolder, culture + ".json");
        try
        {
            _texts = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
        catch (Exception)
        {
            _texts = new Dictionary<string, string>();
        }
    }

    public static string Translate(this string key, string fallback)
    {
        return _texts.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text) ? text : fallback;
    }
}

public static class LanguageConfigHelper
{
    /// <summary>The saved culture, or null when none was saved.</summary>
    public static string LoadLanguage()
    {
        var file = AppConfig.Instance.Paths.LanguageFile;
        return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
    }

    public static void SaveLanguage(string culture)
    {
        File.WriteAllText(AppConfig.Instance.Paths.LanguageFile, culture);
    }
}

[Transaction(TransactionMode.Manual)]
public class SelectLanguageCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var window = new SelectLanguageWd();
        new System.Windows.Interop.WindowInteropHelper(window) { Owner = commandData.Application.MainWindowHandle };
        return window.ShowDialog() == true ? Result.Succeeded : Result.Cancelled;
    }
}
