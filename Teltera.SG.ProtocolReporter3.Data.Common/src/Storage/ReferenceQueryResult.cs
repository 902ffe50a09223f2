using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    /// <summary>
    /// Defines the collection of a reference
    /// </summary>
    public class ReferenceQueryResult
    {
        /// <summary>
        /// Reference ID
        /// </summary>
        public string ReferenceID { get; set; }
        /// <summary>
        /// Referring entry ID
        /// </summary>
        public string ReferrerID { get; set; }


        public PR3EntryHeader Referrer { get; set; }
        /// <summary>
        /// References type
        /// </summary>
        public PR3ReferenceType ReferenceType { get; set; }

        public ReferenceQueryResult(string referrerId, PR3ReferenceType refType)
        {
            ReferrerID = referrerId;
            ReferenceType = refType;
        }


        public ReferenceQueryResult()
        {
            
        }
    }

}
