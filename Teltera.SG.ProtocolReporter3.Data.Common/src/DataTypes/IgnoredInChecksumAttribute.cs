/*
 * Internal marker attribute with no data; it has no usage restriction, so it is allowed on any
 * target.
 */
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    internal class IgnoredInChecksumAttribute : Attribute
    {
        public IgnoredInChecksumAttribute()
        {

        }
    }
}
