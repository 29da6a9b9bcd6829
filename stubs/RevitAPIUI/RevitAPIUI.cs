/*
 * STAND-IN for Autodesk's RevitAPIUI.dll (Revit 2024), which needs Revit itself. It holds only the
 * members LanvoRo calls, with the real API's names and signatures. Members whose names start with
 * "StandIn" do not exist in the real API: they build the session (the active document, Revit's
 * language) and observe it (ribbon tabs, posted commands, the idle event Revit raises after a
 * command ends).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public UIApplication Application { get; internal set; }
    }

    public enum PostableCommand { ExportCAD, ExportDWG, ExportLayers }

    public class RevitCommandId
    {
        private RevitCommandId(string name) { Name = name; }
        public string Name { get; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId("ID_" + postableCommand);
        /// <summary>
        /// Any name gives an id in this stub; Revit returns null when no command has that name.
        /// </summary>
        public static RevitCommandId LookupCommandId(string name) => new RevitCommandId(name);
    }

    public class UIApplication
    {
        private UIDocument _active;

        /// <summary>Stand-in: a Revit session over that application.</summary>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        /// <summary>
        /// Settable and IntPtr.Zero by default in this stub, unlike Revit, where it is read-only
        /// and gives the handle of Revit's main window.
        /// </summary>
        public IntPtr MainWindowHandle { get; set; } = IntPtr.Zero;

        public UIDocument ActiveUIDocument
        {
            get => _active;
            set { _active = value; if (value != null) value.Application = this; } // setter: stand-in
        }

        public event EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> Idling;

        /// <summary>Stand-in: every command posted, in order.</summary>
        public List<RevitCommandId> StandInPostedCommands { get; } = new List<RevitCommandId>();

        /// <summary>
        /// Only records the id in this stub; Revit runs a posted command once the API call returns,
        /// whereas here nothing runs it or raises Idling afterwards.
        /// </summary>
        public void PostCommand(RevitCommandId commandId) => StandInPostedCommands.Add(commandId);

        /// <summary>Stand-in: Revit is idle again, as after a posted command has ended.</summary>
        public void StandInRaiseIdling() => Idling?.Invoke(this, new Autodesk.Revit.UI.Events.IdlingEventArgs());

        /// <summary>
        /// detachAndPrompt is ignored in this stub, whereas Revit uses it when opening a workshared
        /// central model.
        /// </summary>
        public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt)
        {
            return ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(modelPath, openOptions));
        }
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>Stand-in: Revit's start-up application.</summary>
        public UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }

        public ControlledApplication ControlledApplication { get; }

        /// <summary>Stand-in: the tabs created, with their panels.</summary>
        public IReadOnlyDictionary<string, List<RibbonPanel>> StandInTabs => _tabs;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName)) throw new Autodesk.Revit.Exceptions.ArgumentException("A tab with this name already exists.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.TryGetValue(tabName, out var panels)) throw new Autodesk.Revit.Exceptions.ArgumentException("No tab " + tabName);
            if (panels.Any(p => p.Name == panelName)) throw new Autodesk.Revit.Exceptions.ArgumentException("A panel with this name already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _tabs.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new Autodesk.Revit.Exceptions.ArgumentException("No tab " + tabName);
    }

    public enum ContextualHelpType { None, Url, ChmFile, ContextId }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        private ContextualHelp _help;
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource ToolTipImage { get; set; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => _help = contextualHelp;
        public ContextualHelp GetContextualHelp() => _help;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PulldownButton : RibbonItem
    {
        internal PulldownButton(PulldownButtonData data) : base(data) { }
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data) { }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; set; }

        /// <summary>
        /// This stub does not check for an item name already on the panel; Revit throws an
        /// ArgumentException for a duplicate.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData switch
            {
                PushButtonData push => new PushButton(push),
                SplitButtonData split => new SplitButton(split),
                PulldownButtonData pulldown => new PulldownButton(pulldown),
                _ => new RibbonItem(itemData)
            };
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }
}
