using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.ServiceModel;

namespace Print3dService
{
    /// <summary>
    ///   Represents a message requesting progressive upload of a job file.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [MessageContract(WrapperNamespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class JobFileUploadMessage : IDisposable
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="JobFileUploadMessage.JobId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [MessageHeader(MustUnderstand = true)]
        public Guid JobId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileUploadMessage.BatchId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [MessageHeader(MustUnderstand = true)]
        [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Generated")]
        public Guid BatchId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileUploadMessage.RelativePath" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [MessageHeader(MustUnderstand = true)]
        public String RelativePath { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileUploadMessage.TimeCreated" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [MessageHeader(MustUnderstand = false)]
        public DateTime TimeCreated { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileUploadMessage.TimeModified" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [MessageHeader(MustUnderstand = false)]
        public DateTime TimeModified { get; set; }

        /// <summary>
        ///   Gets or sets the file.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        #endregion

        /// <summary>
        /// Disposing the message disposes the body stream, so the message owns whatever stream is
        /// assigned to it. A caller should not use that stream after disposing the message. Header
        /// values hold nothing to release.
        /// </summary>
        public void Dispose()
        {
            // Stream is null until a body is assigned, for example when a message is disposed
            // before it was filled in. In that case there is nothing to release.
            if (Stream != null)
            {
                // Stream stays assigned after this call, so a second Dispose disposes the same
                // stream again.
                Stream.Dispose();
            }
        }
    }
}
