// Stand-in for Revit's API (RevitAPI.dll): transactions (a rollback drops the elements made and brings back those deleted).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }

    public partial class Transaction : IDisposable
    {
        private readonly Document _doc;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private Dictionary<long, Element> _snapshot;
        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { _doc = document; Name = name; }
        public string Name { get; private set; }
        public TransactionStatus GetStatus() => _status;
        public bool HasStarted() => _status == TransactionStatus.Started;
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (_doc._openTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is already open in the document.");
            _doc._openTransaction = this;
            _snapshot = _doc.SnapshotElements();
            return _status = TransactionStatus.Started;
        }
        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            if (!ProcessFailures()) return RollBack();
            _doc._openTransaction = null;
            _status = TransactionStatus.Committed;
            if (TransactionGroup.Open(_doc) == null) _doc.FlushChanges();
            return _status;
        }
        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            _doc._openTransaction = null;
            _doc._failures.Clear();
            _doc.RestoreElements(_snapshot);
            return _status = TransactionStatus.RolledBack;
        }
        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public partial class SubTransaction : IDisposable
    {
        private readonly Document _doc;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        public SubTransaction(Document document) { _doc = document; }
        public TransactionStatus GetStatus() => _status;
        public TransactionStatus Start()
        {
            if (!_doc.IsModifiable) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction can only be active inside an open transaction.");
            _snapshot = _doc.SnapshotElements();
            return _status = TransactionStatus.Started;
        }
        private Dictionary<long, Element> _snapshot;
        public TransactionStatus Commit() => _status = TransactionStatus.Committed;
        public TransactionStatus RollBack() { _doc.RestoreElements(_snapshot); return _status = TransactionStatus.RolledBack; }
        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }

    public partial class TransactionGroup : IDisposable
    {
        private static readonly Dictionary<Document, TransactionGroup> _open = new();
        private readonly Document _doc;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        public TransactionGroup(Document document) : this(document, "") { }
        public TransactionGroup(Document document, string name) { _doc = document; Name = name; }
        public string Name { get; private set; }
        private Dictionary<long, Element> _snapshot;
        internal static TransactionGroup Open(Document doc) { lock (_open) return _open.TryGetValue(doc, out var g) ? g : null; }
        public TransactionStatus GetStatus() => _status;
        public bool HasStarted() => _status == TransactionStatus.Started;
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            lock (_open) { if (!_open.ContainsKey(_doc)) _open[_doc] = this; }
            _snapshot = _doc.SnapshotElements();
            return _status = TransactionStatus.Started;
        }
        private TransactionStatus End(TransactionStatus status, bool flush)
        {
            if (_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has not been started.");
            bool outer;
            lock (_open) { outer = _open.TryGetValue(_doc, out var g) && g == this; if (outer) _open.Remove(_doc); }
            if (outer && flush) _doc.FlushChanges();
            if (!flush) _doc.RestoreElements(_snapshot);
            if (outer && !flush) _doc.ClearChanges();
            return _status = status;
        }
        public TransactionStatus Commit() => End(TransactionStatus.Committed, true);
        public TransactionStatus Assimilate() => End(TransactionStatus.Committed, true);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack, false);
        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }
}
