namespace Zendeno {
    /// <summary>
    /// A file stream that reports the bytes read or written so far and stops when cancelled.
    /// </summary>
    public class FileStreamWithProgress : System.IO.FileStream {
        private long _processedBytes;

        public FileStreamWithProgress(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share) : base(path, mode, access, share) {
        }

        public System.Threading.CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Raised with the count of bytes processed so far.
        /// </summary>
        public event System.Action<long> Progress;

        public override int Read(byte[] array, int offset, int count) {
            CancellationToken.ThrowIfCancellationRequested();
            int read = base.Read(array, offset, count);
            ReportProgress(read);
            return read;
        }

        public override void Write(byte[] array, int offset, int count) {
            CancellationToken.ThrowIfCancellationRequested();
            base.Write(array, offset, count);
            ReportProgress(count);
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            long position = base.Seek(offset, origin);
            _processedBytes = position;
            return position;
        }

        public override long Position {
            get {
                return base.Position;
            }
            set {
                base.Position = value;
                _processedBytes = value;
            }
        }

        /// <summary>
        /// Flushes the written bytes through to the disk.
        /// </summary>
        public void FlushToDisk() {
            Flush(true);
        }

        private void ReportProgress(int count) {
            _processedBytes += count;
            System.Action<long> handler = Progress;
            if (handler != null) {
                handler(_processedBytes);
            }
        }
    }
}
