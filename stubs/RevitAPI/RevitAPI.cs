/*
 * STAND-IN for Autodesk's RevitAPI.dll (Revit 2024), which needs Revit itself. It holds only the
 * members LanvoRo calls, with the real API's names and signatures, and keeps a small in-memory
 * model. Members whose names start with "StandIn" do not exist in the real API: tests and the
 * example host use them to build a model (documents, sheets, title blocks, sheet sets, export
 * setups, files that can be opened by path) and to observe it. Document.Export writes a small
 * text file naming the sheet instead of a real DWG.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : ApplicationException
    {
        public ModificationOutsideTransactionException() : base("Attempt to modify the model outside of transaction.") { }
    }

    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1, English_USA, German, Spanish, French, Italian, Dutch, Chinese_Simplified,
        Chinese_Traditional, Japanese, Korean, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese, English_GB
    }

    public class ControlledApplication
    {
        public LanguageType Language { get; set; } = LanguageType.English_USA;
    }

    public class Application
    {
        public LanguageType Language { get; set; } = LanguageType.English_USA;

        /// <summary>Stand-in: the .rvt files this session can open, by user-visible path.</summary>
        public Dictionary<string, Autodesk.Revit.DB.Document> StandInFiles { get; } = new Dictionary<string, Autodesk.Revit.DB.Document>(StringComparer.OrdinalIgnoreCase);

        private readonly List<Autodesk.Revit.DB.Document> _opened = new List<Autodesk.Revit.DB.Document>();

        /// <summary>The documents open in the session: the stand-in lists those opened through it and not closed since.</summary>
        public Autodesk.Revit.DB.DocumentSet Documents
        {
            get { var set = new Autodesk.Revit.DB.DocumentSet(); set.AddRange(_opened.Where(d => d.IsValidObject)); return set; }
        }

        /// <summary>Stand-in: the options the last open was asked for.</summary>
        public Autodesk.Revit.DB.OpenOptions StandInLastOpenOptions { get; private set; }

        public Autodesk.Revit.DB.Document OpenDocumentFile(Autodesk.Revit.DB.ModelPath modelPath, Autodesk.Revit.DB.OpenOptions openOptions)
        {
            if (!StandInFiles.TryGetValue(modelPath.UserVisiblePath, out var doc))
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file does not exist: " + modelPath.UserVisiblePath);
            StandInLastOpenOptions = openOptions;
            doc.StandInIsClosed = false;
            if (!_opened.Contains(doc)) _opened.Add(doc);
            return doc;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInParameter parameterId) { Value = (long)parameterId; }
        public long Value { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1L);
        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        SHEET_NUMBER = -1007401,
        SHEET_NAME = -1007400,
        SHEET_DATE = -1007404,
        SHEET_ISSUE_DATE = -1007403,
        SHEET_HEIGHT = -1007411,
        SHEET_WIDTH = -1007410
    }

    public enum BuiltInCategory { INVALID = -1, OST_Sheets = -2003100, OST_TitleBlocks = -2000280 }

    public enum ViewType { Undefined, FloorPlan, Elevation, ThreeD, Schedule, DrawingSheet, DraftingView, Legend }

    public enum ACADVersion { Default, R2007, R2010, R2013, R2018 }

    public enum TextTreatment { Exact, Approximate }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public enum DetachFromCentralOption { DoNotDetach, DetachAndPreserveWorksets, DetachAndDiscardWorksets, ClearTransmittedSaveAsNewCentral }

    public enum WorksetConfigurationOption { OpenAllWorksets, CloseAllWorksets, OpenLastViewed }

    public class Definition
    {
        public Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class InternalDefinition : Definition
    {
        public InternalDefinition(string name, BuiltInParameter builtInParameter) : base(name) { BuiltInParameter = builtInParameter; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    public class Parameter
    {
        private readonly string _string;
        private readonly string _valueString;
        private readonly double _double;

        /// <summary>Stand-in: a parameter holding a text, a number, or both with its formatted text.</summary>
        public Parameter(string name, BuiltInParameter builtIn, string text, double number = 0, string valueString = null)
        {
            Definition = new InternalDefinition(name, builtIn);
            _string = text;
            _double = number;
            _valueString = valueString ?? text;
        }

        public Definition Definition { get; }
        public bool HasValue => _string != null || _valueString != null;
        public string AsString() => _string;
        public string AsValueString() => _valueString;
        public double AsDouble() => _double;
    }

    public class ParameterSet : List<Parameter> { }

    public class Element
    {
        private string _name;

        /// <summary>Stand-in: creates the element in the document.</summary>
        public Element(Document document)
        {
            Document = document;
            Id = document.StandInAdd(this);
        }

        public ElementId Id { get; }
        public Document Document { get; }
        public virtual string Name { get => _name; set => _name = value; }
        public ParameterSet Parameters { get; } = new ParameterSet();

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            Parameters.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == parameterId);

        public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>Stand-in: the category and, for view-specific elements, the owning view.</summary>
        public BuiltInCategory StandInCategory { get; set; } = BuiltInCategory.INVALID;
        public ElementId StandInOwnerViewId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId => StandInOwnerViewId;
    }

    /// <summary>
    /// This stub ElementSet has no Insert and always enumerates nothing, whereas Revit's ElementSet
    /// can be filled with Insert.
    /// </summary>
    public class ElementSet : IEnumerable
    {
        private readonly List<Element> _items = new List<Element>();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class FamilyInstance : Element
    {
        /// <summary>Stand-in: places a title block on a sheet; sizes in feet, with their display texts.</summary>
        public FamilyInstance(ViewSheet sheet, double width, double height, string widthText, string heightText) : base(sheet.Document)
        {
            StandInCategory = BuiltInCategory.OST_TitleBlocks;
            StandInOwnerViewId = sheet.Id;
            Parameters.Add(new Parameter("Sheet Width", BuiltInParameter.SHEET_WIDTH, null, width, widthText));
            Parameters.Add(new Parameter("Sheet Height", BuiltInParameter.SHEET_HEIGHT, null, height, heightText));
        }
    }

    public class View : Element
    {
        public View(Document document) : base(document) { }
        public bool IsTemplate { get; set; }
        public ViewType ViewType { get; set; }
        public bool CanBePrinted { get; set; } = true;
    }

    public class ViewSheet : View
    {
        /// <summary>Stand-in: a drawing sheet with its number and name as built-in parameters.</summary>
        public ViewSheet(Document document, string sheetNumber, string sheetName) : base(document)
        {
            ViewType = ViewType.DrawingSheet;
            StandInCategory = BuiltInCategory.OST_Sheets;
            Parameters.Add(new Parameter("Sheet Number", BuiltInParameter.SHEET_NUMBER, sheetNumber));
            Parameters.Add(new Parameter("Sheet Name", BuiltInParameter.SHEET_NAME, sheetName));
        }

        public string SheetNumber => get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();
        /// <summary>
        /// The setter ignores the value here, so a sheet keeps its name. In Revit, assigning Name
        /// renames the sheet.
        /// </summary>
        public override string Name { get => get_Parameter(BuiltInParameter.SHEET_NAME).AsString(); set { } }
    }

    public class ViewSet : List<View>
    {
        public bool Insert(View view) { Add(view); return true; }
    }

    public class DocumentSet : List<Document> { }

    public class ViewSheetSet : Element
    {
        /// <summary>Stand-in: a named sheet set.</summary>
        public ViewSheetSet(Document document, string name) : base(document) { Name = name; }
        public ViewSet Views { get; set; } = new ViewSet();
    }

    public class BrowserOrganization : Element
    {
        public BrowserOrganization(Document document) : base(document) { }
    }

    public class ExportLayerKey
    {
        public ExportLayerKey(string categoryName, string subCategoryName) { CategoryName = categoryName; SubCategoryName = subCategoryName; }
        public string CategoryName { get; }
        public string SubCategoryName { get; }
    }

    public class ExportLayerInfo
    {
        public string LayerName { get; set; } = string.Empty;
        public int ColorNumber { get; set; } = -1;
        public string CutLayerName { get; set; } = string.Empty;
        public int CutColorNumber { get; set; } = -1;
    }

    public class ExportLayerTable
    {
        private readonly List<KeyValuePair<ExportLayerKey, ExportLayerInfo>> _rows = new List<KeyValuePair<ExportLayerKey, ExportLayerInfo>>();
        public void Add(ExportLayerKey exportLayerKey, ExportLayerInfo exportLayerInfo) => _rows.Add(new KeyValuePair<ExportLayerKey, ExportLayerInfo>(exportLayerKey, exportLayerInfo));
        public IList<ExportLayerKey> GetKeys() => _rows.Select(r => r.Key).ToList();
        public ExportLayerInfo this[ExportLayerKey exportLayerKey] => _rows.First(r => r.Key == exportLayerKey).Value;
    }

    public class DWGExportOptions
    {
        private ExportLayerTable _layers = new ExportLayerTable();
        public bool MergedViews { get; set; }
        public ACADVersion FileVersion { get; set; } = ACADVersion.Default;
        public bool HideReferencePlane { get; set; }
        public TextTreatment TextTreatment { get; set; } = TextTreatment.Exact;
        public string LayerMapping { get; set; } = string.Empty;
        public ExportLayerTable GetExportLayerTable() => _layers;
        public void SetExportLayerTable(ExportLayerTable layerTable) => _layers = layerTable;

        /// <summary>The options of the document's export setup of that name, or null.</summary>
        public static DWGExportOptions GetPredefinedOptions(Document document, string setupName) =>
            ExportDWGSettings.FindByName(document, setupName)?.GetDWGExportOptions();

        internal DWGExportOptions Copy() => (DWGExportOptions)MemberwiseClone();
    }

    public class ExportDWGSettings : Element
    {
        private DWGExportOptions _options;

        private ExportDWGSettings(Document document, string name, DWGExportOptions options) : base(document)
        {
            Name = name;
            _options = options.Copy();
        }

        public static ExportDWGSettings Create(Document document, string name) => Create(document, name, new DWGExportOptions());

        public static ExportDWGSettings Create(Document document, string name, DWGExportOptions options)
        {
            document.StandInCheckModifiable();
            if (string.IsNullOrWhiteSpace(name) || FindByName(document, name) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty or already used by another export setup.");
            return new ExportDWGSettings(document, name, options);
        }

        public static ExportDWGSettings FindByName(Document document, string name) =>
            document.StandInElements.OfType<ExportDWGSettings>().FirstOrDefault(s => s.Name == name);

        public DWGExportOptions GetDWGExportOptions() => _options.Copy();

        public void SetDWGExportOptions(DWGExportOptions options)
        {
            Document.StandInCheckModifiable();
            _options = options.Copy();
        }
    }

    public class PrintManager
    {
        public string PrinterName { get; set; } = "Default Printer";
    }

    public class ModelPath
    {
        internal ModelPath(string path) { UserVisiblePath = path; }
        internal string UserVisiblePath { get; }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new ModelPath(strPath);
    }

    public class WorksetConfiguration
    {
        public WorksetConfiguration(WorksetConfigurationOption option) { StandInOption = option; }
        public WorksetConfigurationOption StandInOption { get; }
    }

    public class OpenOptions
    {
        public bool Audit { get; set; }
        public DetachFromCentralOption DetachFromCentralOption { get; set; }
        public WorksetConfiguration StandInWorksets { get; private set; }
        public void SetOpenWorksetsConfiguration(WorksetConfiguration config) => StandInWorksets = config;
    }

    public class Document : IDisposable
    {
        private long _nextId = 1000;
        internal int OpenTransactions;

        /// <summary>Stand-in: an open project with its title and file path.</summary>
        public Document(string title, string pathName = "")
        {
            Title = title;
            PathName = pathName;
        }

        public string Title { get; }
        public string PathName { get; }
        public bool IsLinked { get; set; }
        public bool IsValidObject => !StandInIsClosed;
        public PrintManager PrintManager { get; } = new PrintManager();

        /// <summary>Stand-in: every element of the model, in creation order.</summary>
        public List<Element> StandInElements { get; internal set; } = new List<Element>();
        public bool StandInIsClosed { get; set; }
        public bool? StandInSavedOnClose { get; private set; }

        internal ElementId StandInAdd(Element element)
        {
            StandInElements.Add(element);
            return new ElementId(_nextId++);
        }

        internal void StandInCheckModifiable()
        {
            if (OpenTransactions == 0) throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
        }

        /// <summary>Exports the views to folder\name.dwg; the stand-in writes a text file naming them.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            var names = views.Select(id => StandInElements.OfType<ViewSheet>().First(s => s.Id == id))
                .Select(s => $"{s.SheetNumber} - {s.Name}");
            File.WriteAllText(Path.Combine(folder, name + ".dwg"),
                "Stand-in DWG of " + string.Join(", ", names) + (options.MergedViews ? " (merged views)" : "") + Environment.NewLine);
            return true;
        }

        /// <summary>
        /// The stub always closes the document and returns true. Revit instead throws when this
        /// method is asked to close the active document.
        /// </summary>
        public bool Close(bool saveModified)
        {
            StandInIsClosed = true;
            StandInSavedOnClose = saveModified;
            return true;
        }

        public void Dispose() { }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _items;

        public FilteredElementCollector(Document document) { _items = document.StandInElements.ToList(); }

        /// <summary>
        /// The stub takes only the elements whose owner view is viewId. Revit's collector with a
        /// view id takes the elements visible in that view, including model elements the view does
        /// not own.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _items = document.StandInElements.Where(e => e.StandInOwnerViewId == viewId).ToList();
        }

        public FilteredElementCollector OfClass(Type type) { _items = _items.Where(type.IsInstanceOfType); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { _items = _items.Where(e => e.StandInCategory == category); return this; }
        /// <summary>
        /// Returns the collector unchanged, so element types are not filtered out as they are in
        /// Revit.
        /// </summary>
        public FilteredElementCollector WhereElementIsNotElementType() => this;
        public IList<Element> ToElements() => _items.ToList();
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Changes made while it is open are kept by Commit and undone (elements added) by RollBack.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private List<Element> _snapshot;

        public Transaction(Document document) { _document = document; }
        internal Document Document => _document;
        public Transaction(Document document, string name) : this(document) { Name = name; }

        public string Name { get; private set; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start() => Start(Name);

        public TransactionStatus Start(string name)
        {
            Name = name;
            _snapshot = _document.StandInElements.ToList();
            _document.OpenTransactions++;
            return Status = TransactionStatus.Started;
        }

        /// <summary>
        /// Commit does not check that the transaction was started, unlike Revit, which throws in
        /// that case.
        /// </summary>
        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack()
        {
            _document.StandInElements = _snapshot;
            return End(TransactionStatus.RolledBack);
        }

        private TransactionStatus End(TransactionStatus status)
        {
            _document.OpenTransactions--;
            return Status = status;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started) RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Transaction _inner;

        public TransactionGroup(Document document) { _inner = new Transaction(document); }

        public TransactionStatus Start(string name)
        {
            _inner.Start(name);
            _inner.Document.OpenTransactions--; // a group alone does not allow changes
            return TransactionStatus.Started;
        }

        public TransactionStatus RollBack() { _inner.Document.OpenTransactions++; return _inner.RollBack(); }
        public TransactionStatus Assimilate() { _inner.Document.OpenTransactions++; return _inner.Commit(); }
        public void Dispose() { if (_inner.Status == TransactionStatus.Started) RollBack(); }
    }
}
