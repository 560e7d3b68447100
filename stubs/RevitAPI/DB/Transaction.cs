// Plain stand-in for Revit's API: transactions. One may be open at a time in a document; RollBack
// restores the elements as they were when it started.
using System;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
        Error
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string snapshot;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document)
        {
            this.document = document;
        }

        public Transaction(Document document, string name) : this(document)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void SetName(string name)
        {
            Name = name;
        }

        public TransactionStatus Start()
        {
            if (document.ActiveTransaction != null)
                throw new InvalidOperationException("Another transaction is already open in the document.");
            snapshot = document.Snapshot();
            document.ActiveTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        public bool HasStarted() => status == TransactionStatus.Started;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus GetStatus() => status;

        /// <summary>
        /// Always gives Committed. Revit's Commit also runs failure handling and may return another
        /// status, such as RolledBack, when the changes cannot be kept.
        /// </summary>
        public TransactionStatus Commit()
        {
            if (!HasStarted())
                throw new InvalidOperationException("The transaction has not been started.");
            document.ActiveTransaction = null;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (!HasStarted())
                throw new InvalidOperationException("The transaction has not been started.");
            document.Restore(snapshot);
            document.ActiveTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (HasStarted())
                RollBack();
        }
    }
}
