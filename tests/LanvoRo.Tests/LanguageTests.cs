/*
 * Checks how the add-in picks its interface language at Revit start-up. A language saved earlier
 * wins; otherwise Revit's language is mapped, and Translate falls back to the given default text.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using LanvoRo.Localization;
using LanvoRo.Ribbon;
using Xunit;

namespace LanvoRo.Tests;

public class LanguageTests : TempFolderTest
{
    /// <summary>
    /// Runs the add-in's startup in a session set to the given Revit language, then returns the
    /// translation of the License button label.
    /// </summary>
    private static string StartRevitIn(LanguageType language)
    {
        RibbonHelpers.OnStartupHelper(new UIControlledApplication(new ControlledApplication { Language = language }));
        return TranslationManager.Translate("Btn_License", "License");
    }

    [Fact]
    public void StartupPicksSavedLanguageOrMapsRevitLanguage()
    {
        Assert.Equal("Licence", StartRevitIn(LanguageType.French));
        // German gives back the English default, the same fallback asserted below for de-DE.
        Assert.Equal("License", StartRevitIn(LanguageType.German));
        Assert.Equal("Licença", StartRevitIn(LanguageType.Brazilian_Portuguese));

        // Once es-ES is saved, it wins over Revit's French.
        LanguageConfigHelper.SaveLanguage("es-ES");
        Assert.Equal("Licencia", StartRevitIn(LanguageType.French));
    }

    [Fact]
    public void ChosenLanguageIsLoadedAtTheNextStart()
    {
        // Nothing saved yet reads back as null.
        Assert.Null(LanguageConfigHelper.LoadLanguage());
        LanguageConfigHelper.SaveLanguage("zh-TW");
        Assert.Equal("zh-TW", LanguageConfigHelper.LoadLanguage());
        Assert.Equal("授權", StartRevitIn(LanguageType.English_USA));
    }

    [Fact]
    public void MissingKeyOrLanguageFileFallsBack()
    {
        // fr-FR has no such key, so the default is returned. de-DE then yields the default even
        // for a key that French does have.
        TranslationManager.LoadLanguage("fr-FR");
        Assert.Equal("fallback", "No_Such_Key".Translate("fallback"));
        TranslationManager.LoadLanguage("de-DE");
        Assert.Equal("License", TranslationManager.Translate("Btn_License", "License"));
    }
}
