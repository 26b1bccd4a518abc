// Stand-in for Revit's RevitAPI.dll: documents, elements, parameters and transactions held in
// memory. Not Revit: only what the add-in and the toolbox call, doing the plain work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        public ElementId(BuiltInCategory category) : this((int) category) { }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>
    /// This stub is always empty and has no Insert, unlike Revit's ElementSet, to which elements
    /// can be added.
    /// </summary>
    public class ElementSet : IEnumerable
    {
        private readonly List<Element> elements = new List<Element>();

        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public class ElementArray : IEnumerable
    {
        private readonly List<Element> elements;

        internal ElementArray(IEnumerable<Element> elements) { this.elements = elements.ToList(); }

        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public class Category
    {
        internal Category(BuiltInCategory category) { Id = new ElementId(category); }

        public ElementId Id { get; }
    }

    /// <summary>
    /// An element joins a document when it is created; outside a started transaction that throws.
    /// </summary>
    public class Element
    {
        private readonly List<Parameter> parameters = new List<Parameter>();
        private string name;

        protected Element(Document document, string name = null)
        {
            this.name = name;
            Document = document ?? throw new ArgumentNullException(nameof(document));
            Id = document.Add(this);
        }

        public Document Document { get; private set; }

        public ElementId Id { get; private set; }

        public virtual string Name { get => name; set => name = value; }

        public Location Location { get; protected set; }

        public virtual Category Category => null;

        /// <summary>Null when the element has no parameter of that name.</summary>
        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(it => it.Definition.Name == name);

        /// <summary>
        /// The options are ignored in this stub; in Revit, the geometry returned depends on them,
        /// for example on the detail level and view.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => GetGeometry();

        protected virtual GeometryElement GetGeometry() => null;

        internal void AddParameter(Definition definition) => parameters.Add(new Parameter(this, definition));

        /// <summary>A copy of this element for another document, as copy and paste makes it.</summary>
        internal virtual Element CopyTo(Document target, IDictionary<ElementId, ElementId> map) =>
            throw new InvalidOperationException($"{GetType().Name} can't be copied");

        /// <summary>Elements that copying this one brings along.</summary>
        internal virtual IEnumerable<Element> GetDependents() => Enumerable.Empty<Element>();
    }

    public abstract class ElementType : Element
    {
        protected ElementType(Document document, string name) : base(document, name) { }
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ParameterType { Invalid, Text, Integer, Number, Length, YesNo, FamilyType }

    /// <summary>Display units of the stand-in's parameters; the value is the size of one unit in feet.</summary>
    public enum DisplayUnitType { DUT_UNDEFINED = -2, DUT_GENERAL = -1, DUT_DECIMAL_FEET, DUT_METERS, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_INCHES }

    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_GENERAL:
                case DisplayUnitType.DUT_DECIMAL_FEET:
                    return value;
                case DisplayUnitType.DUT_METERS:
                    return value / 0.3048;
                case DisplayUnitType.DUT_CENTIMETERS:
                    return value / 30.48;
                case DisplayUnitType.DUT_MILLIMETERS:
                    return value / 304.8;
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                    return value / 12;
                default:
                    throw new ArgumentException($"Unit {unit} has no conversion");
            }
        }
    }

    public class Definition
    {
        internal Definition(ElementId id, string name, StorageType storage, ParameterType type, DisplayUnitType unit)
        {
            Id = id;
            Name = name;
            StorageType = storage;
            ParameterType = type;
            DisplayUnitType = unit;
        }

        internal ElementId Id { get; }

        public string Name { get; }

        public ParameterType ParameterType { get; }

        internal StorageType StorageType { get; }

        internal DisplayUnitType DisplayUnitType { get; }
    }

    public class Parameter
    {
        private object value;

        internal Parameter(Element element, Definition definition)
        {
            Element = element;
            Definition = definition;
        }

        public Element Element { get; }

        public Definition Definition { get; }

        public ElementId Id => Definition.Id;

        public StorageType StorageType => Definition.StorageType;

        public DisplayUnitType DisplayUnitType => Definition.DisplayUnitType;

        public bool Set(int value) => Store(StorageType.Integer, value);

        public bool Set(double value) => Store(StorageType.Double, value);

        public bool Set(string value) => Store(StorageType.String, value);

        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        public int AsInteger() => value is int it ? it : 0;

        public double AsDouble() => value is double it ? it : 0;

        public string AsString() => value as string;

        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>False when the value's kind is not the parameter's storage.</summary>
        private bool Store(StorageType kind, object newValue)
        {
            if (kind != StorageType)
            {
                return false;
            }

            object old = value;
            Element.Document.Modify(() => value = old);
            value = newValue;
            return true;
        }
    }

    public class Document
    {
        private readonly List<Element> elements = new List<Element>();
        private readonly List<Action> undoLog = new List<Action>();
        private readonly List<FailureMessage> warnings = new List<FailureMessage>();
        private readonly List<ElementId> added = new List<ElementId>();
        private int nextId = 1;
        private bool loading;

        internal Document(ApplicationServices.Application application)
        {
            Application = application;
            Create = new Creation.Document(this);
        }

        public ApplicationServices.Application Application { get; }

        public Creation.Document Create { get; }

        public bool IsModifiable => ActiveTransaction != null;

        public bool IsClosed { get; private set; }

        internal Transaction ActiveTransaction { get; set; }

        internal IEnumerable<Element> Elements => elements;

        public Element GetElement(ElementId id) => elements.FirstOrDefault(it => it.Id == id);

        /// <summary>Closes the document; the stand-in never writes it back.</summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable)
            {
                throw new InvalidOperationException("A document can't be closed while a transaction is open");
            }

            IsClosed = true;
            return true;
        }

        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family) =>
            FamilyFile.Load(this, filename, familyLoadOptions, out family);

        /// <summary>Reads elements from a file with no transaction, as opening a file does.</summary>
        internal void Load(Action block)
        {
            loading = true;
            try
            {
                block();
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Every change goes through here: outside a started transaction it throws, as in Revit;
        /// inside one the undo step is kept for RollBack.
        /// </summary>
        internal void Modify(Action undo)
        {
            if (loading)
            {
                return;
            }

            if (!IsModifiable)
            {
                throw new Exceptions.ModificationOutsideTransactionException();
            }

            undoLog.Add(undo);
        }

        internal ElementId Add(Element element)
        {
            var id = new ElementId(nextId++);
            Modify(() => elements.Remove(element));
            elements.Add(element);
            added.Add(id);
            return id;
        }

        internal (int undo, int added, int warnings) Mark() => (undoLog.Count, added.Count, warnings.Count);

        internal ElementId NewId() => new ElementId(nextId++);

        internal void UndoTo(int mark)
        {
            for (int i = undoLog.Count - 1; i >= mark; i--)
            {
                undoLog[i]();
            }

            undoLog.RemoveRange(mark, undoLog.Count - mark);
        }

        internal List<ElementId> TakeAdded(int mark)
        {
            var result = added.Skip(mark).Where(it => GetElement(it) != null).ToList();
            added.RemoveRange(mark, added.Count - mark);
            return result;
        }

        internal void PostWarning(FailureDefinitionId id) => warnings.Add(new FailureMessage(id));

        internal List<FailureMessage> TakeWarnings(int mark)
        {
            var result = warnings.Skip(mark).ToList();
            warnings.RemoveRange(mark, warnings.Count - mark);
            return result;
        }

        internal void EndTransaction() => undoLog.Clear();
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Error }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private readonly FailureHandlingOptions options = new FailureHandlingOptions();
        private (int undo, int added, int warnings) mark;
        private TransactionStatus status;

        /// <summary>
        /// The name is ignored and may be null in this stub, while Revit needs a named transaction
        /// before Start succeeds.
        /// </summary>
        public Transaction(Document document, string name = null)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public TransactionStatus Start()
        {
            if (document.ActiveTransaction != null)
            {
                throw new InvalidOperationException("Another transaction is already started in this document");
            }

            document.ActiveTransaction = this;
            mark = document.Mark();
            return status = TransactionStatus.Started;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => options;

        public TransactionStatus Commit() => Commit(options);

        /// <summary>
        /// The failures preprocessor sees the warnings posted in this transaction and may delete
        /// them; those left are shown. Then DocumentChanged tells of the added elements.
        /// </summary>
        public TransactionStatus Commit(FailureHandlingOptions failureHandlingOptions)
        {
            CheckStarted();
            var failures = new FailuresAccessor(document.TakeWarnings(mark.warnings));
            // The preprocessor's returned result is ignored here, so ProceedWithRollBack still
            // commits, unlike Revit, which rolls the transaction back. The warnings left go to the
            // console rather than a dialog.
            failureHandlingOptions.Preprocessor?.PreprocessFailures(failures);
            foreach (var warning in failures.GetFailureMessages())
            {
                Console.WriteLine($"Warning: {warning.GetDescriptionText()}");
            }

            End();
            // Only added elements are reported, and only when there are some; Revit's
            // DocumentChanged also reports modified and deleted elements.
            var addedIds = document.TakeAdded(mark.added);
            if (addedIds.Count > 0)
            {
                document.Application.RaiseDocumentChanged(new DocumentChangedEventArgs(document, addedIds));
            }

            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            document.UndoTo(mark.undo);
            document.TakeWarnings(mark.warnings);
            document.TakeAdded(mark.added);
            End();
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBack();
            }
        }

        private void End()
        {
            document.ActiveTransaction = null;
            document.EndTransaction();
        }

        private void CheckStarted()
        {
            if (status != TransactionStatus.Started)
            {
                throw new InvalidOperationException("The transaction has not been started");
            }
        }
    }

    /// <summary>Starts only inside a started transaction; its rollback undoes its own changes.</summary>
    public class SubTransaction : IDisposable
    {
        private readonly Document document;
        private int mark;
        private TransactionStatus status;

        public SubTransaction(Document document)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public TransactionStatus Start()
        {
            if (!document.IsModifiable)
            {
                throw new InvalidOperationException("A sub-transaction can only be started inside an open transaction");
            }

            mark = document.Mark().undo;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            CheckStarted();
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            document.UndoTo(mark);
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && document.IsModifiable)
            {
                RollBack();
            }
        }

        private void CheckStarted()
        {
            if (status != TransactionStatus.Started || !document.IsModifiable)
            {
                throw new InvalidOperationException("The sub-transaction has not been started");
            }
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        /// <summary>
        /// Enumerating this stub's collector with no filter applied yields every element of the
        /// document, whereas Revit throws when a collector is iterated before any filter is
        /// applied.
        /// </summary>
        public FilteredElementCollector(Document document)
        {
            elements = document.Elements.ToList();
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> addedIds;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> addedIds)
        {
            this.document = document;
            this.addedIds = addedIds;
        }

        public Document GetDocument() => document;

        public ICollection<ElementId> GetAddedElementIds() => addedIds.ToList();
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException()
            : base("Attempt to modify the model outside of transaction") { }
    }

    /// <summary>Thrown when the user ends an interactive prompt, as with Escape.</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }

        public RegenerationOption Option { get; }
    }
}
