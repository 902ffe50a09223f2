using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class PR3QuantityValidationRules
    {
        /// <summary>
        /// Determines whether the specified PR3Quantity object is empty.
        /// </summary>
        /// <param name="obj">The PR3Quantity object to check.</param>
        public static bool IsEmpty(PR3Quantity obj)
        {
            if (obj == null)
            {
                return true;
            }

            return (!obj.Value.HasValue && string.IsNullOrWhiteSpace(obj.UnitOfQuantity));
        }

        /// <summary>
        /// Executes rules against the specified PR3Quantity parameter.
        /// </summary>
        /// <param name="quantity">The PR3Quantity to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(PR3Quantity quantity, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse(quantity.Value.HasValue && string.IsNullOrWhiteSpace(quantity.UnitOfQuantity), 
                ctx.FieldFriendlyName, ValidationMessageType.Error, ValidationMessages.QuantityValueWithoutUnit);

            ctx.ValidateConditionIsFalse(!string.IsNullOrWhiteSpace(quantity.UnitOfQuantity) && !quantity.Value.HasValue,
                ctx.FieldFriendlyName, ValidationMessageType.Error, ValidationMessages.QuantityUnitWithoutValue);
        }
    }
}
