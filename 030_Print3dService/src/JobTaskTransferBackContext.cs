using System.Security.Principal;

namespace Print3dService {
    /// <summary>
    /// Parameters for one transfer back. Files are created and their times set while impersonating
    /// UserIdentity. When Overwrite is false, an existing file makes the transfer fail.
    /// </summary>
    internal sealed class JobTaskTransferBackContext {
        /// <summary>
        /// Gets or sets the input directory.
        /// </summary>
        /// <value>The directory from which to sent files.</value>
        public IFileBatch Input { get; set; }

        /// <summary>
        /// Gets or sets the output directory.
        /// </summary>
        /// <value>The directory to where files will be ransfered to.</value>
        public IFileBatch Output { get; set; }

        /// <summary>
        /// Gets or sets the user identity.
        /// </summary>
        public WindowsIdentity UserIdentity { get; set; }

        /// <summary>
        /// Gets a value indicating whether to overwrite no present files.
        /// </summary>
        public bool Overwrite { get; set; }
    }
}
