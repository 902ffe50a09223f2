using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public class GroupedLookupValidationRules
    {
        /// <summary>
        /// Determines whether the specified GroupedLookupValue is empty.
        /// </summary>
        /// <param name="value">The GroupedLookupValue to check.</param>
        public static bool IsEmpty(GroupedLookupValue value)
        {
            if (value == null)
            {
                return true;
            }

            return ((string.IsNullOrWhiteSpace(value.Description)) && (string.IsNullOrWhiteSpace(value.GroupID)));
        }
    }
}
