/*
 * Exception type for transfer-package failures that always carries a message and an underlying
 * cause.
 */
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    public class TransferPackageException : Exception
    {
        /// <summary>
        /// This is the only constructor, so there is no way to create one without passing both
        /// values.
        /// </summary>
        public TransferPackageException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
