namespace Teltera.SG.ProtocolReporter3.Data.Search
{
    using System;

    /// <summary>
    /// Thrown when a search of the full-text index fails.
    /// </summary>
    public class SearchException : Exception
    {
        public SearchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
