// Stand-in for Revit's API (RevitAPI.dll): failures posted during a transaction and their preprocessing at commit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FailureSeverity { None = 0, Warning = 1, Error = 2 }
    public enum FailureResolutionType { Default = 0, DetachElements = 5, DeleteElements = 10 }
    public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1, ProceedWithCommit = 2 }

    public partial class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool Equals(FailureDefinitionId o) => o is not null && o.Guid == Guid;
        public override bool Equals(object obj) => obj is FailureDefinitionId o && o.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static partial class BuiltInFailures
    {
        private static FailureDefinitionId Id(string g) => new FailureDefinitionId(new Guid(g));
        public static partial class InaccurateFailures
        {
            public static FailureDefinitionId InaccurateAreaLine { get; } = Id("3c4a5e1b-0001-4d21-9a57-000000000001");
        }
        public static partial class OverlapFailures
        {
            public static FailureDefinitionId CurvesOverlap { get; } = Id("3c4a5e1b-0002-4d21-9a57-000000000001");
            public static FailureDefinitionId AreaBoundaryLinesOverlap { get; } = Id("3c4a5e1b-0002-4d21-9a57-000000000002");
        }
        public static partial class JoinElementsFailures
        {
            public static FailureDefinitionId CannotKeepJoined { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000001");
            public static FailureDefinitionId CannotJoinElements { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000002");
            public static FailureDefinitionId CannotJoinElementsError { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000003");
            public static FailureDefinitionId CannotJoinElementsMultiPlaneError { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000004");
            public static FailureDefinitionId CannotJoinElementsStructural { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000005");
            public static FailureDefinitionId CannotJoinElementsStructuralError { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000006");
            public static FailureDefinitionId CannotJoinElementsWarn { get; } = Id("3c4a5e1b-0003-4d21-9a57-000000000007");
        }
    }

    public partial class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity, string text, ICollection<ElementId> elements)
        {
            _id = id; _severity = severity; _text = text; FailingElementIds = elements;
        }
        private readonly FailureDefinitionId _id;
        private readonly FailureSeverity _severity;
        private readonly string _text;
        internal ICollection<ElementId> FailingElementIds { get; }
        internal FailureResolutionType Resolution { get; private set; } = FailureResolutionType.Default;
        public FailureDefinitionId GetFailureDefinitionId() => _id;
        public FailureSeverity GetSeverity() => _severity;
        public string GetDescriptionText() => _text;
        public bool HasResolutionOfType(FailureResolutionType type) => type == FailureResolutionType.Default || type == FailureResolutionType.DeleteElements;
        public void SetCurrentResolutionType(FailureResolutionType type) => Resolution = type;
    }

    public partial class FailuresAccessor
    {
        private readonly Document _doc;
        internal readonly List<FailureMessageAccessor> _messages;
        internal FailuresAccessor(Document doc, List<FailureMessageAccessor> messages) { _doc = doc; _messages = messages; }
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();
        public void DeleteWarning(FailureMessageAccessor message)
        {
            if (message.GetSeverity() != FailureSeverity.Warning) throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.");
            _messages.Remove(message);
        }
        public bool IsFailureResolutionPermitted(FailureMessageAccessor message, FailureResolutionType type) => message.HasResolutionOfType(type);
        /// <summary>Resolves an error: the failing elements are deleted (DeleteElements/Default) or left as they are (DetachElements).</summary>
        public void ResolveFailure(FailureMessageAccessor message)
        {
            if (message.Resolution != FailureResolutionType.DetachElements)
            {
                var live = message.FailingElementIds.Where(id => _doc.GetElement(id) != null).ToList();
                if (live.Count > 0) _doc.Delete(live);
            }
            _messages.Remove(message);
        }
    }

    public partial interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor { get; private set; }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    }

    public partial class Document
    {
        internal readonly List<FailureMessageAccessor> _failures = new();
        /// <summary>Posts a failure for the open transaction (the stand-in posts the ones its own checks find).</summary>
        internal void PostFailure(FailureDefinitionId id, FailureSeverity severity, string text, params ElementId[] elements) =>
            _failures.Add(new FailureMessageAccessor(id, severity, text, elements.ToList()));
    }

    public partial class Transaction
    {
        private FailureHandlingOptions _failureOptions = new FailureHandlingOptions();
        public FailureHandlingOptions GetFailureHandlingOptions() => _failureOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _failureOptions = options ?? new FailureHandlingOptions();
        /// <summary>At commit: the preprocessor sees the posted failures; errors left unresolved roll the transaction back.</summary>
        private bool ProcessFailures()
        {
            if (_doc._failures.Count == 0) return true;
            var accessor = new FailuresAccessor(_doc, _doc._failures.ToList());
            _doc._failures.Clear();
            var result = _failureOptions.Preprocessor?.PreprocessFailures(accessor) ?? FailureProcessingResult.Continue;
            if (result == FailureProcessingResult.ProceedWithRollBack) return false;
            return !accessor._messages.Any(m => m.GetSeverity() >= FailureSeverity.Error);
        }
    }
}
