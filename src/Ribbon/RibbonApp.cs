/*
 * Revit add-in entry point: at startup it hooks assembly resolution, runs helper setup and
 * localization, starts a background licence check and builds the ribbon; at shutdown it unhooks
 * the resolver and runs the shutdown helper.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LicenseManager;
using LanvoRo.Others;

namespace LanvoRo.Ribbon;

public class RibbonApp:IExternalApplication{
    public Result OnStartup(UIControlledApplication app){
        // Resolve companion assemblies from the add-in folder on demand.
        System.AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        // Setup Helpers and Localization
        RibbonHelpers.OnStartupHelper(app);

        // Check License in Background
        ReadLicHelper.CheckLicAsync();

        // Build the WPF UI Ribbon
        RibbonHelpers.CreateRibbonPanel(app);

        return Result.Succeeded;
    }

    /// <summary>
    /// Maps a failed load to a DLL of the same simple name beside this add-in; a request for
    /// Newtonsoft.Json with version details looks for Newtonsoft.Json.dll in the add-in folder, and
    /// a missing file or any error returns null so normal load failure applies.
    /// </summary>
    private System.Reflection.Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
    {
        try
        {
            string assemblyName = new System.Reflection.AssemblyName(args.Name).Name + ".dll";
            string dllPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string dllFolder = System.IO.Path.GetDirectoryName(dllPath);
            string requestedAssemblyPath = System.IO.Path.Combine(dllFolder, assemblyName);
            
            if (File.Exists(requestedAssemblyPath))
                return System.Reflection.Assembly.LoadFrom(requestedAssemblyPath);
        }
        catch (Exception) { }
        return null;
    }

    public Result OnShutdown(UIControlledApplication app)
    {
        // Unhooked at shutdown so the resolver stops running for this application domain.
        System.AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        RibbonHelpers.OnShutdownHelper(app);
        return Result.Succeeded;
    }
}
