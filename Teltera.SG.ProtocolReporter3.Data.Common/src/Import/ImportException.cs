/*
 * An exception that carries only a message and adds no fields.
 */
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class ImportException : Exception
    {
        public ImportException(string message)
            : base(message)
        {
        }
    }
}
