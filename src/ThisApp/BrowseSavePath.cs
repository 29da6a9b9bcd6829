/*
 * What the windows ask of the user and of Revit outside their own controls: BrowseSavePath holds
 * the file and folder pickers (each returns false when the user cancels and keeps the choice in a
 * static property), OpenDocs opens another project through Revit, and RevitCommandEndedMonitor
 * tells when the Revit command posted after it was made has ended.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using LanvoRo.Localization;
using Microsoft.Win32;

namespace LanvoRo.ThisApp;

public class BrowseSavePath
{
    /// <summary>The chosen .rvt file.</summary>
    public static string RevitFilePath { get; private set; }
    /// <summary>The chosen layer settings .txt file.</summary>
    public static string ExportFileTxt { get; private set; }
    /// <summary>The chosen output folder.</summary>
    public static string FolderPath { get; private set; }

    public bool BrowseFolder()
    {
        using var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = TranslationManager.Translate("Title_SelectFolder", "Select output folder"),
            SelectedPath = FolderPath ?? string.Empty
        };
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
        FolderPath = dialog.SelectedPath;
        return true;
    }

    public bool BrowseOpenRevitFiles(bool multiSelect)
    {
        var dialog = new OpenFileDialog
        {
            Title = TranslationManager.Translate("Title_OpenRevitFile", "Select Revit File"),
            Filter = "Revit project (*.rvt)|*.rvt",
            Multiselect = multiSelect
        };
        if (dialog.ShowDialog() != true) return false;
        RevitFilePath = dialog.FileName;
        return true;
    }

    public bool BrowseSaveLayerFile(string settingName)
    {
        var dialog = new SaveFileDialog
        {
            Title = TranslationManager.Translate("Title_SaveLayerFile", "Save Layer Settings"),
            Filter = "Text files (*.txt)|*.txt",
            DefaultExt = "txt",
            FileName = settingName + ".txt"
        };
        if (dialog.ShowDialog() != true) return false;
        ExportFileTxt = dialog.FileName;
        return true;
    }

    public bool BrowseOpenLayerFile()
    {
        var dialog = new OpenFileDialog
        {
            Title = TranslationManager.Translate("Title_OpenLayerFile", "Open Layer Settings"),
            Filter = "Text files (*.txt)|*.txt"
        };
        if (dialog.ShowDialog() != true) return false;
        ExportFileTxt = dialog.FileName;
        return true;
    }
}

public static class OpenDocs
{
    /// <summary>
    /// Opens the project at path: detached from central or not, audited or not, with all worksets
    /// closed or open; activated in Revit's window (returns the UIDocument) or in the background
    /// (returns the Document).
    /// </summary>
    public static object OpenDocumentFile(UIApplication uiApp, string path, bool detachFromCentral, bool audit,
        bool closeAllWorksets, bool activate)
    {
        var options = new OpenOptions
        {
            Audit = audit,
            DetachFromCentralOption = detachFromCentral ? DetachFromCentralOption.DetachAndPreserveWorksets : DetachFromCentralOption.DoNotDetach
        };
        options.SetOpenWorksetsConfiguration(new WorksetConfiguration(
            closeAllWorksets ? WorksetConfigurationOption.CloseAllWorksets : WorksetConfigurationOption.OpenAllWorksets));
        var modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(path);
        if (activate) return uiApp.OpenAndActivateDocument(modelPath, options, false);
        return uiApp.Application.OpenDocumentFile(modelPath, options);
    }
}

/// <summary>
/// Raises CommandEnded once, when the command posted right after this monitor was made has ended.
/// Revit goes idle once when the current command returns, before the posted command runs; the
/// next idle comes after the posted command has ended.
/// </summary>
public class RevitCommandEndedMonitor
{
    private readonly UIApplication _uiApp;
    private bool _postedCommandStarted;

    public event EventHandler CommandEnded;

    public RevitCommandEndedMonitor(UIApplication uiApp)
    {
        _uiApp = uiApp;
        _uiApp.Idling += OnIdling;
    }

    private void OnIdling(object sender, IdlingEventArgs e)
    {
        if (!_postedCommandStarted)
        {
            _postedCommandStarted = true;
            return;
        }
        _uiApp.Idling -= OnIdling;
        CommandEnded?.Invoke(this, EventArgs.Empty);
    }
}
