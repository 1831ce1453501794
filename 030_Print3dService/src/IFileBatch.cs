/*
 * A set of files under one base directory, identified by a Guid, with CanRead, CanWrite and
 * CanDelete reporting which operations are allowed. Files are read and added by paths relative to
 * BaseDirectory. Commit takes a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Print3dService
{
   internal interface IFileBatch
   {
      Guid                       Id { get; }
      bool                       CanRead { get; }
      bool                       CanWrite { get; }
      bool                       CanDelete { get; }
      bool                       Exists { get; }
      string                     BaseDirectory { get; }

      IEnumerable<FileBatchItem> GetItems();
      
      void                       Delete();
      Stream                     ReadFile(string relativePath);
      void                       AddFile(string relativePath, Stream source, FileBatchAddFileOptions options);

      void                       Commit(CancellationToken cancellationToken);
   }
}
