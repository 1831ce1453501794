/*
 * Base for objects that are stored as a persistent-state object and can send update notifications.
 * A Transaction holds the object's recursive write lock for its lifetime. The outermost
 * transaction owns a context from CreateTransactionContext and is the only one whose Commit does
 * anything, so nested transactions on the same thread fold into the outer commit.
 * CommitChanges(context, options) writes GetPersistentState() to StorageEntity unless the object
 * is transient and transient jobs are not kept, and then calls NotifyObjectUpdated when Notify is
 * requested.
 */
using System;
using System.Threading;

namespace Print3dService
{
    /// <summary>
    /// A persistent object of phat Service.
    /// Supports read/write from/to a persistent storage and a notifications.
    /// </summary>
    /// <remarks>
    /// Thread-safe.
    /// </remarks>
    internal abstract class PersistentObjectBase<TPersistent> : IPersistentObject
        where TPersistent: class
    {
        /// <summary>
        /// Gets persistent state of the object.
        /// </summary>
        protected abstract TPersistent GetPersistentState();

        /// <summary>
        /// Recursion is allowed so that a thread already inside a Transaction can open another one
        /// without deadlocking.
        /// </summary>
        protected ReaderWriterLockSlim _thisLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private Transaction _transaction;

        protected PersistentObjectBase(IObjectContext ownerContext, Guid id)
        {
            if (ownerContext == null) throw new ArgumentNullException("ownerContext");
            // Guid.Empty is rejected, and Id cannot change after construction.
            if (id == Guid.Empty) throw new ArgumentException("Invalid object identifier.", "id");

            OwnerContext = ownerContext;

            Id = id;
        }

        /// <summary>
        /// Gets unique identifier of the object.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets storage entity.
        /// </summary>
        public IStorageEntity StorageEntity { get; set; }

        public void CommitChanges(object transactionContext, CommitOptions options)
        {
            // A transient job stays in the memory only.
            if (!IsTransient || Configuration.KeepTransientJobs)
            {
                if (options.HasFlag(CommitOptions.Store))
                {
                    var po = GetPersistentState();
                    Configuration.Storage.Commit(StorageEntity, po);
                }
            }
            
            // Runs after the store, so if the notification throws, as the default
            // NotifyObjectUpdated does, the data has already been written.
            if (options.HasFlag(CommitOptions.Notify))
                NotifyObjectUpdated(transactionContext);
        }

        protected Transaction StartTransaction()
        {
            return new Transaction(this);
        }

        public void CommitChanges()
        {
            // Opens its own transaction and commits Store plus Notify. If the calling thread
            // already holds an outer transaction, this inner one is not the owner and its commit
            // does nothing.
            using (var tx = StartTransaction())
                tx.Commit();
        }

        protected sealed class Transaction: IDisposable
        {
            private readonly PersistentObjectBase<TPersistent> _obj;
            private readonly object _transactionContext;

            public Transaction(PersistentObjectBase<TPersistent> obj)
            {
                _obj = obj;

                // The lock is held until Dispose releases it. If the context cannot be created,
                // the catch releases the lock, because Dispose will never run.
                _obj._thisLock.EnterWriteLock();
                try
                {
                    // Only the outermost transaction claims the object. A nested one leaves its
                    // context null and _transaction pointing at the outer one.
                    if (_obj._transaction == null)
                    {
                        _transactionContext = _obj.CreateTransactionContext();
                        _obj._transaction = this;
                    }
                }
                catch
                {
                    _obj._thisLock.ExitWriteLock();
                    throw;
                }
            }

            public void Dispose()
            {
                try
                {
                    // Only the owner clears the slot and disposes the context. Every transaction,
                    // nested or not, releases one level of the write lock.
                    if (_obj._transaction == this)
                    {
                        _obj._transaction = null;
                        var disposable = _transactionContext as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
                finally
                {
                    _obj._thisLock.ExitWriteLock();
                }
            }

            public void Commit(CommitOptions options)
            {
                // Commits from a non-owner are silently ignored, so the outer transaction's commit
                // is the one that stores and notifies.
                if (_obj._transaction == this)
                    _obj.CommitChanges(_transactionContext, options);
            }

            public void Commit()
            {
                Commit(CommitOptions.Store | CommitOptions.Notify);
            }
        }

        protected virtual object CreateTransactionContext() { return null; }
        /// <summary>
        /// The default throws, so any object committed with the Notify flag, including through the
        /// parameterless CommitChanges, must override this.
        /// </summary>
        protected virtual void NotifyObjectUpdated(object transactionContext) { throw new NotSupportedException("Notifications are not supported by this object."); }

        protected IObjectContext OwnerContext { get; private set; }
        protected Configuration Configuration { get { return OwnerContext.Configuration; } }
        protected IServerNotifier Notifier { get { return OwnerContext.Notifier; } }
        protected IFileServer FileServer { get { return OwnerContext.FileServer; } }

        /// <summary>
        /// Gets a value which indicates if the job is transient.
        /// </summary>
        /// <remarks>
        /// A transient job doesn't survive service restart.
        /// </remarks>
        public virtual bool IsTransient { get { return false; } }
    }
}
