/*
 * Plays Revit's part for LanvoRo, and no more: reads the manifest LanvoRo.addin, loads the add-in
 * it names, calls OnStartup with the stand-in UIControlledApplication, prints the ribbon tab, its
 * panels and buttons with their command classes, and, given a button's text, runs that button's
 * command by its class name on a stand-in project with a few sheets (it stops at the licence
 * check, as it must). Needs Windows: the ribbon icons and the windows are WPF.
 *   RevitHost.exe ["Multiple Layouts"]
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        var addIn = XDocument.Load(Path.Combine(folder, "LanvoRo.addin")).Root.Element("AddIn");
        var assemblyName = ((string)addIn.Element("Assembly")).Split('\\', '/').Last();
        var assembly = Assembly.LoadFrom(Path.Combine(folder, assemblyName));
        var app = (IExternalApplication)Activator.CreateInstance(assembly.GetType((string)addIn.Element("FullClassName")));

        var startup = new UIControlledApplication(new ControlledApplication());
        app.OnStartup(startup);
        PushButton chosen = null;
        foreach (var tab in startup.StandInTabs)
        {
            Console.WriteLine("Tab: " + tab.Key);
            foreach (var panel in tab.Value)
            {
                Console.WriteLine("  Panel: " + panel.Name);
                foreach (var button in panel.GetItems().OfType<PushButton>())
                {
                    Console.WriteLine($"    {button.ItemText} -> {button.ClassName}");
                    if (args.Length > 0 && button.ItemText == args[0]) chosen = button;
                }
            }
        }

        if (chosen != null)
        {
            var doc = new Document("Tower", @"C:\Projects\Tower.rvt");
            foreach (var (number, name) in new[] { ("A101", "Ground Floor"), ("A102", "First Floor"), ("A201", "Sections") })
                new FamilyInstance(new ViewSheet(doc, number, name), 420 / 304.8, 297 / 304.8, "420", "297");
            var uiApp = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
            var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(chosen.ClassName));
            var message = string.Empty;
            var result = command.Execute(new ExternalCommandData { Application = uiApp }, ref message, new ElementSet());
            Console.WriteLine($"{chosen.ItemText}: {result}");
        }

        app.OnShutdown(startup);
    }
}
