/*
 * Builds the add-in's ribbon tab and sets its interface language. OnStartupHelper loads a saved or
 * Revit-derived language first. CreateRibbonPanel then creates the tab and two panels, filling
 * them with push buttons whose labels and tooltips come from TranslationManager. RibbonUtils turns
 * names, class paths and image file names into Revit button data, using DLL and image folders read
 * once from AppConfig, and attaches contextual help. Labels are translated as the buttons are
 * built, so the language must be loaded before CreateRibbonPanel runs for them to appear in it.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using LanvoRo.Localization;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.MultiLayout;
using LanvoRo.SheetList;
using System.Windows.Interop;
using System.IO;
using System.Linq;
using System.Windows;

namespace LanvoRo.Ribbon
{
    public static class RibbonHelpers
    {
        /// <summary>
        /// Every button points to the same DLL and names its command as RibbonName plus a
        /// sub-namespace and class. Revit resolves that type only when the button is clicked, so a
        /// wrong prefix shows up at click time, not here.
        /// </summary>
        public static void CreateRibbonPanel(UIControlledApplication a)
        {
            RibbonUtils r = new RibbonUtils();

            // The same setting serves as tab name and class-name prefix. For example, a RibbonName
            // of LanvoRo makes the Model Space button target LanvoRo.QuickMerge.QuickExportCmd,
            // the command class declared for it.
            string addinName = AppConfig.Instance.RibbonName;
            string revitTabName = AppConfig.Instance.RibbonName;


            // Revit throws if a tab with this name already exists, so the empty catch lets the
            // method go on and add panels to the existing tab instead of failing.
            try
            {
                a.CreateRibbonTab(revitTabName);
            }
            catch { }
            
            string panelMainName = TranslationManager.Translate("Panel_DwgTools", "DWG Tools");
            // Unlike the About panel below, the main panel is created without first looking for an
            // existing one.
            RibbonPanel main = a.CreateRibbonPanel(revitTabName, panelMainName);
            // This is already a full path. CreatePushButtonData combines it with the DLL folder
            // again, but when DllFolder is absolute, Path.Combine returns the rooted second part
            // unchanged, so the button gets this path as is.
            string dllPath = Path.Combine(AppConfig.Instance.DllFolder, AppConfig.Instance.AppName + ".dll");

            // Export Button
            string btnMultiName = TranslationManager.Translate("Btn_MultiLayouts", "Multiple Layouts");
            string btnMultiTip = TranslationManager.Translate("Tooltip_MultiLayouts", "Export multiple Revit sheets into a single DWG file with individual layouts for each sheet.");
            // HelperPath gives this and the next three buttons a CHM help file. No link is passed,
            // so SetContextualHelp falls through to the CHM branch.
            PushButtonData btnExportData = r.CreatePushButtonData(
                "ExportDWG", btnMultiName, dllPath,
                addinName + ".MultiLayout.SheetsTo1DwgMultiLayoutCmd", "Export DWG 32x32.png",
                btnMultiTip, AppConfig.Instance.HelperPath);
            main.AddItem(btnExportData);

            // Quick Merge Button
            string btnModelSpaceName = TranslationManager.Translate("Btn_ModelSpace", "Model Space");
            string btnModelSpaceTip = TranslationManager.Translate("Tooltip_ModelSpace", "Export multiple sheets into AutoCAD model space.");
            PushButtonData btnQuickExportData = r.CreatePushButtonData(
                "QuickExportDWG", btnModelSpaceName, dllPath,
                addinName + ".QuickMerge.QuickExportCmd", "QuickExport.png",
                btnModelSpaceTip, AppConfig.Instance.HelperPath);
            main.AddItem(btnQuickExportData);

            // Single Layout Button
            string btnSingleName = TranslationManager.Translate("Btn_SingleLayout", "Single Layout");
            string btnSingleTip = TranslationManager.Translate("Tooltip_SingleLayout", "Export multiple Revit sheets into a single DWG file, consolidating all sheets within one layout.");
            PushButtonData btnViewOneSheetData = r.CreatePushButtonData(
                "ViewToOneSheet", btnSingleName, dllPath,
                addinName + ".OneLayout.PribenexSheetsTo1DwgCmd", "Views to sheet 32x32.png",
                btnSingleTip, AppConfig.Instance.HelperPath);
            main.AddItem(btnViewOneSheetData);

            // Settings
            string btnTransferSetName = TranslationManager.Translate("Btn_TransferSettings", "Transfer Settings");
            string btnTransferTip = TranslationManager.Translate("Tooltip_TransferSettings", "Quickly export and import DWG layer settings.");
            PushButtonData btnSettingDwgData = r.CreatePushButtonData(
                "LayerSettingDWG", btnTransferSetName, dllPath,
                addinName + ".Settings.SettingDWGCmd", "ReserveLayer.png",
                btnTransferTip, AppConfig.Instance.HelperPath);
            main.AddItem(btnSettingDwgData);

            // License
            string btnLicenseName = TranslationManager.Translate("Btn_License", "License");
            string btnLicenseTip = TranslationManager.Translate("Tooltip_License", "Manage your LANVORO plugin licenses.");
            // No helper path and no link are passed here, so the License button gets no contextual
            // help.
            PushButtonData licData = r.CreatePushButtonData(
                "LanvoroLicense", btnLicenseName, dllPath,
                addinName + ".LicenseManager.LicManagerCmd", "LicenseIcon.png",
                btnLicenseTip);
            main.AddItem(licData);

            string panelAboutName = TranslationManager.Translate("Panel_About", "About");
            // Looks for the About panel by its translated name and creates one only if none is
            // found, so an existing panel on the tab is reused rather than duplicated. Because the
            // match uses translated text, a panel created under another language is not found.
            RibbonPanel aboutPanel = a.GetRibbonPanels(revitTabName).FirstOrDefault(p => p.Name == panelAboutName);
            if (aboutPanel == null)
                aboutPanel = a.CreateRibbonPanel(revitTabName, panelAboutName);

            // Translation / Language selector
            try
            {                
                // Any failure building or adding the language button is swallowed, so the buttons
                // already added stay on the ribbon even if this one is missing.
                string btnLanguageName = TranslationManager.Translate("Btn_Language", "Language");
                string btnLanguageTip = TranslationManager.Translate("Tooltip_Language", "Change language of the plugin.");
                PushButtonData btnLanguageData = r.CreatePushButtonData(
                    "TranslationLanvoRo", btnLanguageName, dllPath,
                    addinName + ".Localization.SelectLanguageCmd", "Translation32x32.png",
                    btnLanguageTip);
                aboutPanel.AddItem(btnLanguageData);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A non-empty saved language always wins; otherwise Revit's UI language is mapped to a
        /// culture code.
        /// </summary>
        public static void OnStartupHelper(UIControlledApplication app)
        {
            // Try to load previously saved language, otherwise fall back to Revit UI language
            string savedLang = LanguageConfigHelper.LoadLanguage();
            // A null or empty saved value counts as no saved language.
            if (!string.IsNullOrEmpty(savedLang))
            {
                TranslationManager.LoadLanguage(savedLang);
            }
            else
            {
                LanguageType currentLang = app.ControlledApplication.Language;
                string targetCulture = "en-US";

                switch (currentLang)
                {
                    case LanguageType.English_USA: targetCulture = "en-US"; break;
                    case LanguageType.French: targetCulture = "fr-FR"; break;
                    case LanguageType.Spanish: targetCulture = "es-ES"; break;
                    case LanguageType.Chinese_Simplified: targetCulture = "zh-CN"; break;
                    case LanguageType.Chinese_Traditional: targetCulture = "zh-TW"; break;
                    case LanguageType.Brazilian_Portuguese: targetCulture = "pt-BR"; break;
                    // Any Revit language not listed, such as German, falls back to en-US, the same
                    // culture English_USA maps to explicitly.
                    default: targetCulture = "en-US"; break;
                }
                TranslationManager.LoadLanguage(targetCulture);
            }
        }

        /// <summary>
        /// The only shutdown step is this call to CreateAcadAddin.SilentRemoveBuiltin.
        /// </summary>
        public static void OnShutdownHelper(UIControlledApplication app)
        {
            CreateAcadAddin.SilentRemoveBuiltin();
        }
    }

    public class RibbonUtils
    {
        /// <summary>
        /// Both folders are read from AppConfig once in the constructor, so later changes to
        /// AppConfig do not reach an existing instance.
        /// </summary>
        private readonly string _dllFolder;
        private readonly string _imageFolder;

        /// <summary>
        /// Constructor initializes paths from AppConfig
        /// </summary>
        public RibbonUtils()
        {
            _imageFolder = AppConfig.Instance.ImageFolder;
            _dllFolder = AppConfig.Instance.DllFolder;
        }

        #region Public Methods

        /// <summary>
        /// Creates a PushButtonData object for Revit ribbon
        /// </summary>
        public PushButtonData CreatePushButtonData(
            string name,
            string displayName,
            string dllName,
            string fullClassName,
            string imageName,
            string tooltip,
            string helperPath = null,
            string longDescription = null,
            string tooltipImageName = null,
            string linkYoutube = null)
        {
            // dllName may be a bare file name, which is joined to the DLL folder, or a full path,
            // which Path.Combine returns unchanged.
            string assemblyPath = Path.Combine(_dllFolder, dllName);

            // Both icon sizes load the same file as separate BitmapImage objects. A missing image
            // leaves both null and the button shows no icon.
            PushButtonData buttonData = new PushButtonData(name, displayName, assemblyPath, fullClassName)
            {
                ToolTip = tooltip,
                LargeImage = CreateBitmapImage(imageName),
                Image = CreateBitmapImage(imageName)
            };

            // The long description and tooltip image are set only when given, so null or empty
            // leaves them unset.
            if (!string.IsNullOrEmpty(longDescription))
            {
                buttonData.LongDescription = longDescription;
            }

            if (!string.IsNullOrEmpty(tooltipImageName))
            {
                buttonData.ToolTipImage = CreateBitmapImage(tooltipImageName);
            }

            SetContextualHelp(buttonData, helperPath, linkYoutube);

            return buttonData;
        }

        /// <summary>
        /// Unlike push buttons, the icon is optional here: an empty imageName skips both image
        /// properties.
        /// </summary>
        public PulldownButtonData CreatePulldownButtonData(
            string name,
            string displayName,
            string tooltip,
            string imageName,
            string helperPath = null,
            string linkYoutube = null,
            string tooltipImageName = null)
        {
            PulldownButtonData pulldownData = new PulldownButtonData(name, displayName)
            {
                ToolTip = tooltip
            };

            if (!string.IsNullOrEmpty(imageName))
            {
                pulldownData.Image = CreateBitmapImage(imageName);
                pulldownData.LargeImage = CreateBitmapImage(imageName);
            }

            if (!string.IsNullOrEmpty(tooltipImageName))
            {
                pulldownData.ToolTipImage = CreateBitmapImage(tooltipImageName);
            }

            SetContextualHelp(pulldownData, helperPath, linkYoutube);

            return pulldownData;
        }

        public PulldownButton CreatePulldownButton(
            RibbonPanel ribbonPanel,
            string name,
            string displayName,
            string tooltip,
            string imageName,
            string tooltipImageName = null,
            string helperPath = null,
            string linkYoutube = null)
        {
            // The argument order of CreatePulldownButtonData (helperPath, linkYoutube,
            // tooltipImageName) differs from this method's, so the values are reordered by
            // position to match.
            PulldownButtonData buttonData = CreatePulldownButtonData(
            name, displayName, tooltip, imageName, helperPath, linkYoutube, tooltipImageName);

            // The added item is cast with as, so the result is null if Revit returns something
            // other than a PulldownButton.
            return ribbonPanel.AddItem(buttonData) as PulldownButton;
        }

        public SplitButton CreateSplitButton(
            RibbonPanel ribbonPanel,
            string name,
            string displayName,
            string tooltip,
            string helperPath = null,
            string linkYoutube = null)
        {
            SplitButtonData splitButtonData = new SplitButtonData(name, displayName)
            {
                ToolTip = tooltip
            };

            SetContextualHelp(splitButtonData, helperPath, linkYoutube);

            return ribbonPanel.AddItem(splitButtonData) as SplitButton;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A link takes priority: with both a link and a helper path, only the URL help is set.
        /// With neither, the item gets no contextual help.
        /// </summary>
        private void SetContextualHelp(RibbonItemData itemData, string helperPath, string linkYoutube)
        {
            if (!string.IsNullOrEmpty(linkYoutube))
            {
                itemData.SetContextualHelp(
                    new ContextualHelp(ContextualHelpType.Url, linkYoutube));
            }
            else if (!string.IsNullOrEmpty(helperPath))
            {
                itemData.SetContextualHelp(
                    new ContextualHelp(ContextualHelpType.ChmFile, helperPath));
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an empty name, a file not found in the image
        /// folder, or any load error, so a bad icon never stops the ribbon from being built.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage CreateBitmapImage(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
                return null;

            try
            {
                string imagePath = Path.Combine(_imageFolder, imageName);

                if (!File.Exists(imagePath))
                    return null;

                // An absolute Uri needs an absolute path. If ImageFolder were relative, this
                // constructor would throw and the catch would return null.
                Uri uri = new Uri(imagePath, UriKind.Absolute);
                return new System.Windows.Media.Imaging.BitmapImage(uri);
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
