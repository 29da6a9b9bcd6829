/*
 * Hub window for DWG layer settings, opened by the external command at the end of the file with a
 * view model built from the active Revit application. From here the user copies every DWG export
 * setup from another project file into the active document, opens the text export window, or hands
 * off to Revit's own Export Layers command. Handlers that leave this window close it first, then
 * either open the next dialog or post a Revit command that runs once the external command has
 * returned. The external command checks the licence, sets Revit's main window as owner and shows
 * the hub modally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.Localization;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Others;
using LanvoRo.SheetList;
using LanvoRo.ThisApp;
using Microsoft.Win32;
using LanvoRo.WPF;

namespace LanvoRo.Settings;

public partial class SetLayers:Window{
    /// <summary>
    /// Shared view model, also passed on to ExportLayerTxt so both windows act on the same document
    /// and setting selection.
    /// </summary>
    private readonly PribenexSheetsTo1DwgVm _vm;

    public SetLayers(PribenexSheetsTo1DwgVm vm){
        InitializeComponent();
        SetupLanguage();
        _vm = vm;
        DataContext = vm;
        Icon = AppConfig.Instance.IconWindow;
        // Set after SetupLanguage, so the versioned title is the one shown.
        MainWindow.Title = $"DWG LAYERS - VER: {AppConfig.AssemVersion}";
        // The guide image is loaded by file name from the image folder and sits over the preview
        // placeholder text in the same grid cell.
        ImportGuide.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "ImportLayerGuide.png")));
    }

    private void SetupLanguage()
    {
        MainWindow.Title = TranslationManager.Translate("Title_LayerDwgSettings", "LAYER & DWG SETTINGS");
        txtProjectTransferHeader.Text = TranslationManager.Translate("Header_ProjectTransfer", "PROJECT TRANSFER");
        txtProjectTransferDesc.Text = TranslationManager.Translate("Desc_ProjectTransfer", "Copy DWG export settings from another Revit project.");
        btnStartTransfer.Content = TranslationManager.Translate("Btn_StartTransfer", "START TRANSFER");
        txtHowItWorks.Text = TranslationManager.Translate("Txt_HowItWorks", "How it works:");
        txtStep1.Text = TranslationManager.Translate("Txt_Step1_SourceRVT", "Select source RVT file");
        txtStep2.Text = TranslationManager.Translate("Txt_Step2_ProcessData", "Process data...");
        txtStep3.Text = TranslationManager.Translate("Txt_Step3_SettingsApplied", "Settings applied!");
        txtExportConfigHeader.Text = TranslationManager.Translate("Header_ExportConfig", "EXPORT CONFIGURATION");
        txtExportConfigDesc.Text = TranslationManager.Translate("Desc_ExportConfig", "Save current layer mappings to a text file (.txt)");
        btnExport.Content = TranslationManager.Translate("Btn_Export", "Export...");
        txtImportConfigHeader.Text = TranslationManager.Translate("Header_ImportConfig", "IMPORT CONFIGURATION");
        txtImportConfigDesc.Text = TranslationManager.Translate("Desc_ImportConfig", "Load layer mappings from an external file.");
        btnImportFile.Content = TranslationManager.Translate("Btn_ImportFile", "Import File...");
        txtPreviewImage.Text = TranslationManager.Translate("Txt_PreviewImageArea", "Preview Image Area");
    }

    private void TransferDwgSettings(object sender, RoutedEventArgs e){
        // The waiting window is owned by this window and is closed on every exit path, the finally
        // block included.
        WelcomeWpf w = new WelcomeWpf();
        w.Owner = this;
        Document sourceDoc = null;
        bool wasOpen = false;
        try{
            w.Show();
            w.GuideText.Text = TranslationManager.Translate("Msg_CopyDwgSettings", "Copy DWG settings...");

            bool result = new BrowseSavePath().BrowseOpenRevitFiles(false);
            if(!result){
                w.Close();
                return;
            }
            
            // The source project is opened through OpenDocs with the path chosen in the file
            // dialog. One that was already open in the session is handed back as it is, and is
            // left open.
            wasOpen = _vm.UiApp.Application.Documents.Cast<Document>().Any(d => string.Equals(d.PathName, BrowseSavePath.RevitFilePath, StringComparison.OrdinalIgnoreCase));
            sourceDoc = (Document)OpenDocs.OpenDocumentFile(_vm.UiApp, BrowseSavePath.RevitFilePath, false, false, true, false);

            // Choosing the active project as its own source is refused by comparing full paths.
            if(sourceDoc.PathName == _vm.Doc.PathName){
                w.Close();
                MyMsgBox.Show(TranslationManager.Translate("Err_SelfTransfer", "The model cannot be transferred by itself!"),"LanvoRo Notification!",
                    MessageBoxButton.OK,MessageBoxImage.None);
                return;
            }
            
            // Every ExportDWGSettings element of the source project is collected; an empty result
            // closes the source without saving, unless it was already open, and stops.
            List<ExportDWGSettings> sourceDwgSettings = new FilteredElementCollector(sourceDoc)
                .OfClass(typeof(ExportDWGSettings)).Cast<ExportDWGSettings>().ToList();
            if(!sourceDwgSettings.Any()){
                w.Close();
                MyMsgBox.Show(TranslationManager.Translate("Err_NoDwgSettings", "No DWG settings are present in the .rvt file!"),"LanvoRo Notification!",
                    MessageBoxButton.OK,MessageBoxImage.None);
                if(!sourceDoc.IsLinked && !wasOpen){
                    sourceDoc.Close(false);
                }
                return;
            } 
            
            using (Transaction tx = new Transaction(_vm.Doc)){
                tx.Start("Transfer DWG settings");
                // Settings are matched by name: with A and B in the source and only A in the
                // active document, A's options are overwritten and B is created with its source
                // options, all in one transaction.
                foreach (ExportDWGSettings dwgSetting in sourceDwgSettings){
                    ExportDWGSettings findSetting = ExportDWGSettings.FindByName(_vm.Doc, dwgSetting.Name);
                    if(findSetting != null){
                        findSetting.SetDWGExportOptions(dwgSetting.GetDWGExportOptions());
                    }
                    else{
                        ExportDWGSettings.Create(_vm.Doc, dwgSetting.Name, dwgSetting.GetDWGExportOptions());
                    }
                }
                tx.Commit();
            }
            
            // A source document that is also linked into the session, or was already open, stays
            // open; otherwise it is closed without saving, since nothing in it was changed.
            if(!sourceDoc.IsLinked && !wasOpen){
                sourceDoc.Close(false);
            }
        }
        catch(Exception exception){
            // Any Revit or file error is shown to the user, and the finally block still closes the
            // waiting window. A source that was opened for the transfer is closed without saving.
            MyMsgBox.Show(exception.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            if(sourceDoc != null && sourceDoc.IsValidObject && !sourceDoc.IsLinked && !wasOpen){
                sourceDoc.Close(false);
            }
        }
        finally{
            w.Close();
        }
    }
    
    private void DwgExportSettings_btn(object sender, RoutedEventArgs e){
        // Closes the hub and posts Revit's Export Layers command, which runs after the external
        // command returns.
        Close();
        _vm.UiDoc.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportLayers));
    }
    
    //Export Layers button
    private void ExportLayers_btn(object sender, RoutedEventArgs e){
        // The hub closes before ExportLayerTxt opens modally with the same view model.
        Close();
        ExportLayerTxt layerSetting = new ExportLayerTxt(_vm);
        layerSetting.ShowDialog();
    }
    
    //Import Layers button
    private void ImportLayers_btn(object sender, RoutedEventArgs e){
        //Import Layers.txt into dwg settings
        
        //Read

        bool result = new BrowseSavePath().BrowseOpenLayerFile();
        if(!result){
            return;
        }

        // Loads the chosen mapping file into the selected setting's options and saves them onto
        // the setting element in one transaction.
        DWGExportOptions dwgOptions = DWGExportOptions.GetPredefinedOptions(_vm.Doc, _vm.SelectedSL);
            
        using (Transaction tx = new Transaction(_vm.Doc)){
            
            tx.Start("New LayerMapping");

            dwgOptions.LayerMapping = BrowseSavePath.ExportFileTxt;
            ExportLayerTable exLayer = dwgOptions.GetExportLayerTable();
            dwgOptions.SetExportLayerTable(exLayer);
                
            ExportDWGSettings dwgExSettings = ExportDWGSettings.FindByName(_vm.Doc, _vm.SelectedSL);
            dwgExSettings.SetDWGExportOptions(dwgOptions);
                
            tx.Commit();
        }
        // Closes the window through its dialog result, then posts Revit's Export Layers command.
        DialogResult = true;
        _vm.UiDoc.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportLayers));
    }

    private void ColorIndex_btn(object sender, RoutedEventArgs e){
        AciColorList aci = new AciColorList();
        aci.Owner = MainWindow;
        aci.ShowDialog();
    }
}

/// <summary>
/// Manual transaction mode lets the windows open their own transactions on the active document.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class SettingDWGCmd:IExternalCommand{
    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements) {
        UIApplication? uiapp = commandData.Application;
        UIDocument? uiDoc = uiapp.ActiveUIDocument;
        Document? doc = uiDoc.Document;
        
        // Licence and login are checked before any UI is built; a false result ends the command as
        // cancelled.
        AuthService authService = new AuthService(uiapp);
        if (!authService.CheckLicenseAndLogin()){
            // If false, the user canceled or did not login, so exit safely
            return Result.Cancelled;
        }
        
        string pluginName = "Export Layers";
        try{
            PribenexSheetsTo1DwgVm vm = new PribenexSheetsTo1DwgVm(uiapp);
            SetLayers window = new SetLayers(vm);
            // Revit's main window handle becomes the WPF owner, keeping the modal hub above Revit
            // and centred on it through CenterOwner.
            IntPtr mainWindowHandle = uiapp.MainWindowHandle;
            WindowInteropHelper helper = new WindowInteropHelper(window);
            helper.Owner = mainWindowHandle;
            window.ShowDialog();  
            
            // Capture plugin activity
            new PluginActivityService(pluginName);

            // Reached only after the hub closes without throwing and the activity has been
            // recorded.
            return Result.Succeeded;
        }
        catch(Exception ex){
            // Errors from the view model or the windows are reported through ShowError and end the
            // command as cancelled.
            new ShowError(ex).Show();
            return Result.Cancelled;
        }
    }
}
