/*
 * Marker attribute with no data, allowed on properties only.
 */
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DoesNotRevertAttribute : Attribute{}
}
