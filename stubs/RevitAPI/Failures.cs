// Stand-in for Revit's RevitAPI.dll: warnings, failure preprocessing, copy and paste between
// documents, and the application object. Not Revit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public class FailureDefinitionId
    {
        internal FailureDefinitionId(Guid guid, string description)
        {
            Guid = guid;
            Description = description;
        }

        public Guid Guid { get; }

        internal string Description { get; }
    }

    public static class BuiltInFailures
    {
        public static class CopyPasteFailures
        {
            public static readonly FailureDefinitionId CannotCopyDuplicates = new FailureDefinitionId(
                new Guid("3a8b2e1c-6f0d-4c57-9d2a-5b7e4f1c0a93"),
                "Types with the same names already exist in the destination; the destination types are used.");
        }
    }

    public class FailureMessage
    {
        private readonly FailureDefinitionId id;

        public FailureMessage(FailureDefinitionId id) { this.id = id; }

        public FailureDefinitionId GetFailureDefinitionId() => id;

        public string GetDescriptionText() => id.Description;
    }

    public class FailureMessageAccessor : FailureMessage
    {
        internal FailureMessageAccessor(FailureMessage message) : base(message.GetFailureDefinitionId()) { }
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> messages;

        internal FailuresAccessor(IEnumerable<FailureMessage> messages)
        {
            this.messages = messages.Select(it => new FailureMessageAccessor(it)).ToList();
        }

        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();

        public void DeleteWarning(FailureMessageAccessor failure) => messages.Remove(failure);
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor { get; private set; }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            Preprocessor = preprocessor;
            return this;
        }
    }

    public enum DuplicateTypeAction { Abort, UseDestinationTypes }

    public class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs() { }
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler { get; private set; }

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies the elements and what they bring along. A type whose name the target already has
        /// goes to the handler: UseDestinationTypes keeps the target's type and posts the
        /// CannotCopyDuplicates warning, Abort throws.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy,
            Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            // The transform argument is never used in this stub, so copies keep the source
            // geometry; Revit applies the transform to the copied elements.
            var map = new Dictionary<ElementId, ElementId>();
            var result = new List<ElementId>();
            foreach (var id in elementsToCopy)
            {
                var element = sourceDocument.GetElement(id) ?? throw new ArgumentException($"Element {id} is not in the source document");
                result.Add(Copy(element, destinationDocument, options, map));
            }

            return result;
        }

        private static ElementId Copy(Element element, Document target, CopyPasteOptions options, IDictionary<ElementId, ElementId> map)
        {
            if (map.TryGetValue(element.Id, out var done))
            {
                return done;
            }

            foreach (var dependent in element.GetDependents())
            {
                Copy(dependent, target, options, map);
            }

            var existing = element is ElementType
                ? target.Elements.FirstOrDefault(it => it.GetType() == element.GetType() && it.Name == element.Name)
                : null;
            if (existing != null)
            {
                var action = options?.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs())
                    ?? DuplicateTypeAction.UseDestinationTypes;
                if (action == DuplicateTypeAction.Abort)
                {
                    throw new Exceptions.OperationCanceledException("Copying was aborted on duplicate type names");
                }

                target.PostWarning(BuiltInFailures.CopyPasteFailures.CannotCopyDuplicates);
                return map[element.Id] = existing.Id;
            }

            return map[element.Id] = element.CopyTo(target, map).Id;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// The application: it opens project files in the stand-in's own XML format and raises
    /// DocumentChanged after each transaction that added elements.
    /// </summary>
    public class Application
    {
        private readonly List<Document> documents = new List<Document>();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        /// <summary>An empty project.</summary>
        public Document NewProjectDocument(UnitSystem unitSystem) => Opened(new Document(this));

        /// <summary>The documents open now.</summary>
        public IList<Document> Documents => documents.Where(it => !it.IsClosed).ToList();

        /// <summary>
        /// A project file (.rvt) of the stand-in lists the elements to create:
        /// <code>
        /// &lt;Project&gt;
        ///   &lt;PipeSegment Name="PE-Xa" /&gt;
        ///   &lt;PipeType Name="Pipe A" Segment="PE-Xa" /&gt;
        /// &lt;/Project&gt;
        /// </code>
        /// A missing or unreadable file throws.
        /// </summary>
        public Document OpenDocumentFile(string filePath)
        {
            var root = XDocument.Load(filePath).Root;
            if (root?.Name != "Project")
            {
                throw new InvalidDataException($"{filePath} is not a project file");
            }

            var document = new Document(this);
            document.Load(() =>
            {
                foreach (var it in root.Elements("PipeSegment"))
                {
                    new PipeSegment(document, (string) it.Attribute("Name"));
                }

                foreach (var it in root.Elements("PipeType"))
                {
                    var segment = document.Elements.OfType<PipeSegment>().FirstOrDefault(s => s.Name == (string) it.Attribute("Segment"));
                    new PipeType(document, (string) it.Attribute("Name"), segment);
                }
            });
            return Opened(document);
        }

        private Document Opened(Document document)
        {
            documents.Add(document);
            return document;
        }

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
    }
}

namespace Autodesk.Revit.DB
{
    public enum UnitSystem { Imperial, Metric }
}

namespace Autodesk.Revit.DB.Plumbing
{
    using System.Collections.Generic;

    public class PipeSegment : ElementType
    {
        public PipeSegment(Document document, string name) : base(document, name) { }

        internal override Element CopyTo(Document target, IDictionary<ElementId, ElementId> map) => new PipeSegment(target, Name);
    }

    public class PipeType : ElementType
    {
        public PipeType(Document document, string name, PipeSegment segment = null) : base(document, name) { Segment = segment; }

        public PipeSegment Segment { get; }

        internal override IEnumerable<Element> GetDependents() => Segment == null ? new Element[0] : new Element[] { Segment };

        internal override Element CopyTo(Document target, IDictionary<ElementId, ElementId> map) =>
            new PipeType(target, Name, Segment == null ? null : (PipeSegment) target.GetElement(map[Segment.Id]));
    }

    public class Pipe : MEPCurve
    {
        /// <summary>
        /// This stub builds a pipe from its two end points alone, unlike Revit, where pipes come
        /// from Pipe.Create with a system type, a pipe type and a level.
        /// </summary>
        public Pipe(Document document, XYZ start, XYZ end) : base(document, start, end) { }

        public override Category Category => new Category(BuiltInCategory.OST_PipeCurves);
    }
}
