/*
 * SQLite row in the AttachmentRefCounts table that links one InternalID to one AttachmentID; both
 * columns are indexed, so rows can be found from either side.
 */
using SQLite;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    [Table("AttachmentRefCounts")]
    public class AttachmentRefCount
    {
        [Indexed] public string InternalID { get; set; }

        [Indexed] public string AttachmentID { get; set; }

        public AttachmentRefCount(string internalId, string attachmentId)
        {
            InternalID = internalId;
            AttachmentID = attachmentId;
        }
    }
}
