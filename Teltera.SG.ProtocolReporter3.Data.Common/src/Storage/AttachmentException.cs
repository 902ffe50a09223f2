using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    /// <summary>
    /// Custom exception thrown by attachment related IO operations
    /// </summary>
    public class AttachmentException : Exception
    {
        /// <summary>
        /// Gets or sets the Attachment ID associated with the exception
        /// </summary>
        public string AttachmentID { get; set; }
        /// <summary>
        /// Initializes a new instance of the <c>AttachmentException</c> class
        /// </summary>
        /// <param name="attachmentId">the attachment ID</param>
        /// <param name="message">the error message</param>
        public AttachmentException(string attachmentId, string message) : base(message)
        {
            AttachmentID = attachmentId;
        }
        /// <summary>
        /// Initializes a new instance of the <c>AttachmentException</c> class
        /// </summary>
        /// <param name="attachmentId">the attachment ID</param>
        /// <param name="message">the error message</param>
        /// <param name="innerException">the inner exception</param>
        public AttachmentException(string attachmentId, string message, Exception innerException) : base(message, innerException)
        {
            AttachmentID = attachmentId;
        }
    }
}
