/*
 * Object identified by a Guid, bound to a storage entity, that commits its changes within a
 * transaction context.
 */
using System;

namespace Print3dService
{
   internal interface IPersistentObject
   {
      Guid           Id { get; }

      IStorageEntity StorageEntity { get; set; }

      void           CommitChanges(object transactionContext, CommitOptions options);
   }
}
