/*
 * Lets the user either create a first DWG export setup or write the layer table of the selected
 * setup to a tab-separated text file, all against the document and setting list held in the shared
 * view model. The constructor shows only one of its two panels: the creation panel when the view
 * model has no setting names, otherwise the export panel. Creating a setup runs a Revit
 * transaction and then swaps the panels, so export becomes reachable in the same window. Exporting
 * reads the predefined options for the selected setup name, writes the file and opens it through
 * the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.SheetList;
using LanvoRo.ThisApp;

namespace LanvoRo.Settings;

public partial class ExportLayerTxt:Window {
    /// <summary>
    /// Shared view model; supplies the document, the setting names, the selected setting name and
    /// the name typed for a new setting.
    /// </summary>
    private readonly PribenexSheetsTo1DwgVm _vm;

    public ExportLayerTxt(PribenexSheetsTo1DwgVm vm){
		InitializeComponent();
        _vm = vm;
        DataContext = vm;
        Icon = AppConfig.Instance.IconWindow;
        SetupLanguage();
        // Runs after SetupLanguage, so this versioned title replaces the translated one.
        MainWindow.Title = $"DWG LAYERS - VER: {AppConfig.AssemVersion}";
        //If any export setting exists
        if(_vm.SettingList.Any()){
            NewSettingPanel.Visibility = Visibility.Collapsed;
        }
        else{
            // Replaces the text SetupLanguage put in NewStMsg; in this branch the creation panel
            // is the only one left visible.
            NewStMsg.Text = TranslationManager.Translate("Msg_NoExportSettings", "No export settings available. Please create a new one.\n<in-session export setup> setting is not counted!");
            NewSettingName.SelectAll();
            ExportImportPanel.Visibility = Visibility.Collapsed;
        }
    }

    private void SetupLanguage()
    {
        MainWindow.Title = TranslationManager.Translate("Title_ExportLayerTxt", "Export Layer Settings");
        NewSettingPanel.Header = TranslationManager.Translate("GroupBox_GenerateNewSetting", "Generate New Setting");
        NewStMsg.Text = TranslationManager.Translate("Txt_NoExportSettings", "No export settings available. Please create a new one:");
        txtNameNewSetting.Text = TranslationManager.Translate("Txt_NameNewSetting", "Name the new setting:");
        NewSettingName.Tag = TranslationManager.Translate("Tag_GenerateNewSetting", "Generate New Setting");
        btnGenerateNewSetting.Content = TranslationManager.Translate("Btn_GenerateNewSetting", "Generate New Setting");
        
        ExportImportPanel.Header = TranslationManager.Translate("GroupBox_DwgExportSettings", "DWG Export Settings");
        lblExportSettings.Content = TranslationManager.Translate("Lbl_ExportSettingsCaps", "EXPORT SETTINGS:");
        btnExportLayerSettings.Content = TranslationManager.Translate("Btn_ExportLayerSettingsCaps", "EXPORT LAYER SETTINGS");
    }
    //Export Layers button
    private void ExportLayers_btn(object sender, RoutedEventArgs e){
        //Create/Browse new/existing Layers.txt

        bool result = new BrowseSavePath().BrowseSaveLayerFile(_vm.SelectedSL);
        if(!result){
            return;
        }
        StringBuilder sb = new StringBuilder();
        // Header lines come from translations, so the file's header language follows the current
        // UI language.
        sb.AppendLine($"{TranslationManager.Translate("Txt_ExportLayerHeader1", "# LanvoRo - Revit Export Layers")}\t\t\t\t");
        sb.AppendLine($"{TranslationManager.Translate("Txt_ExportLayerHeader2", "# Maps Categories and Subcategories to layer names and color numbers")}\t\t\t\t");
        sb.AppendLine($"{TranslationManager.Translate("Txt_ExportLayerHeader3", "# Category <> Subcategory <> Layer name <> Color number <> Cut layer name <> Cut color number")}\t\t\t\t");
        // Options are looked up by the name selected in the combo box, and the layer table is read
        // from these options.
        DWGExportOptions? dwgOpt = DWGExportOptions.GetPredefinedOptions(_vm.Doc, _vm.SelectedSL);
        ExportLayerTable exLayer = dwgOpt.GetExportLayerTable();
        ProcessStartInfo psi;

        foreach (var keyObj in exLayer.GetKeys()){
            // Rows whose color number is below zero are left out of the file.
            if(exLayer[keyObj].ColorNumber > -1 ){
                // An empty subcategory still emits a tab so columns stay aligned: category Walls,
                // layer A-WALL, color 3 gives Walls, tab, tab, A-WALL, tab, 3, while subcategory
                // Common Edges gives Walls, tab, Common Edges, tab, A-WALL, tab, 3.
                var subName = string.IsNullOrEmpty(keyObj.SubCategoryName) ? "\t" : "\t" + keyObj.SubCategoryName;
                var layerName = "\t" + exLayer[keyObj].LayerName;
                var colorNum = "\t" + exLayer[keyObj].ColorNumber.ToString();
                var cutName = string.Empty;
                var cutColor = string.Empty;
                // Cut columns are appended only when a cut layer name exists, so such rows carry
                // six fields and the others four.
                if(!string.IsNullOrEmpty(exLayer[keyObj].CutLayerName)){
                    cutName = "\t" + exLayer[keyObj].CutLayerName;
                    cutColor = "\t" + exLayer[keyObj].CutColorNumber.ToString();
                }
                
                sb.AppendLine($"{keyObj.CategoryName}{subName}" +
                              $"{layerName}" +
                              $"{colorNum}" +
                              $"{cutName}" +
                              $"{cutColor}");
            }
        }

        // Written to the path held in BrowseSavePath.ExportFileTxt once BrowseSaveLayerFile has
        // returned true; an existing file at that path is overwritten.
        File.WriteAllText(BrowseSavePath.ExportFileTxt, sb.ToString());
        
        // UseShellExecute makes Windows open the text file with its associated program instead of
        // running it as an executable.
        psi = new ProcessStartInfo{
            FileName = BrowseSavePath.ExportFileTxt,
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    //Import Layers button
    private void ImportLayers_btn(object sender, RoutedEventArgs e){
        //Import Layers.txt into dwg settings
        
        //Read

        bool result = new BrowseSavePath().BrowseOpenLayerFile();
        if(!result){
            return;
        }

        // Pointing LayerMapping at the chosen file and reading the table back loads that file's
        // mappings into the options, which are then stored on the setting element found by the
        // same name.
        DWGExportOptions dwgOptions = DWGExportOptions.GetPredefinedOptions(_vm.Doc, _vm.SelectedSL);
            
        // Changing the setting element needs an open transaction; if anything throws before
        // Commit, disposing the transaction rolls the changes back.
        using (Transaction tx = new Transaction(_vm.Doc)){
            
            tx.Start("New LayerMapping");

            dwgOptions.LayerMapping = BrowseSavePath.ExportFileTxt;
            ExportLayerTable exLayer = dwgOptions.GetExportLayerTable();
            dwgOptions.SetExportLayerTable(exLayer);
                
            ExportDWGSettings dwgExSettings = ExportDWGSettings.FindByName(_vm.Doc, _vm.SelectedSL);
            dwgExSettings.SetDWGExportOptions(dwgOptions);
                
            tx.Commit();
        }
        // Setting DialogResult closes this modal window; the posted Export Layers command runs
        // only after the current external command returns.
        DialogResult = true;
        _vm.UiDoc.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportLayers));
    }
    
    //Create new export setting
    private void CreateNewSt_btn(object sender, RoutedEventArgs e){
        try{
            using (Transaction tx = new Transaction(_vm.Doc))
            {
                tx.Start("New LayerMapping");

                // Revit checks the typed name here; a rejected name throws into the catch below,
                // the transaction is rolled back and both panels stay as they were.
                ExportDWGSettings newExSettings = ExportDWGSettings.Create(_vm.Doc, _vm.NewSettingName);

                // The new name is added to the bound list and selected, so the export panel has a
                // setting ready.
                _vm.SettingList.Add(newExSettings.Name);
                _vm.SelectedSL = newExSettings.Name;

                SelectSetting.ItemsSource = _vm.SettingList;
                // The creation panel is shown only when the list was empty, so the first item is
                // the setting just created.
                SelectSetting.SelectedItem = _vm.SettingList.FirstOrDefault();

                tx.Commit();
            }
        }
        catch(Exception ex){
            MyMsgBox.Show(ex.Message,"LanvoRo Notification!", 
                MessageBoxButton.OK, MessageBoxImage.None);
            return;
        }
        
        // Reached only after Commit; swaps the window over to the export panel.
        NewSettingPanel.Visibility = Visibility.Collapsed;
        ExportImportPanel.Visibility = Visibility.Visible;
    }
    
    private void ColorIndex_btn(object sender, RoutedEventArgs e){
        AciColorList aci = new AciColorList();
        aci.Owner = MainWindow;
        aci.ShowDialog();
    }
}
