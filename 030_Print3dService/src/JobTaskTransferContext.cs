namespace Print3dService {
    /// <summary>
    /// Holds only the input batch, which cannot change after construction.
    /// </summary>
    internal sealed class JobTaskTransferContext {
        public JobTaskTransferContext (IFileBatch input) {
            Input = input;
        }

        /// <summary>
        /// Gets the input directory.
        /// </summary>
        public IFileBatch Input { get; }
    }
}
