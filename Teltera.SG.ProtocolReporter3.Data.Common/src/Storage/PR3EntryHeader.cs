/*
 * Subclass of PR3Entry with no added members; ReferenceQueryResult uses it as the Referrer type.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
    public class PR3EntryHeader : PR3Entry
    {
    }
}
