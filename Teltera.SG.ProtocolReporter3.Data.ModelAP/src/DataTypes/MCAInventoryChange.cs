/*
 * Holds one inventory-change record: a closing date and a set of nullable double quantities. Each
 * quantity is a plain backing field behind a property with no logic of its own. Null marks a value
 * that has not been entered, which is different from zero. Validity is not computed here. IsValid
 * passes the whole object to a separate rules class, so a new property is only checked if that
 * class also handles it.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    public class MCAInventoryChange : IValidateableObject
    {
        #region Private Fields

        /// <summary>
        /// Null means no closing date has been given; the class supplies no default.
        /// </summary>
        private System.DateTime? _dateClosingInprogressInventory;
        /// <summary>
        /// These two values and the date sit outside the Optional Fields region, but nothing in
        /// this class requires them to be set, so any such requirement lives in the validation
        /// rules.
        /// </summary>
        private Nullable<double> _beginningOfPeriodLofUNat;
        private Nullable<double> _inventoryChangeLofUNat;

        #region Optional Fields
        /// <summary>
        /// The setters accept any double, including negative values, NaN or infinity, because no
        /// range is checked here.
        /// </summary>
        private Nullable<double> _totalBulkLofUNat;
        private Nullable<double> _maxNOKwLofUNat;

        private Nullable<double> _goodsProductsLofUNat;

        private Nullable<double> _wasteLofUNat;

        private Nullable<double> _originalDeclaredMeasuredLossLofUNat;

        private Nullable<double> _techDeclaredMeasuredLossLofUNat;

        private Nullable<double> _goodsProductsCorrectionsLofUNat;

        private Nullable<double> _wasteCorrectionsLofUNat;

        private Nullable<double> _originalInitialMeasuredGoodsInPRLofUNat;

        private Nullable<double> _techRevInitialMeasuredGoodsInPRLofUNat;

        private Nullable<double> _originalFinalMeasuredInventoryLofUNat;

        private Nullable<double> _techRevFinalMeasuredInventoryLofUNat;
        #endregion

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Properties only read and write their fields and raise no change notification, so a bound
        /// view does not refresh on its own when code changes a value.
        /// </summary>
        public DateTime? DateClosingInprogressInventory { get => _dateClosingInprogressInventory; set => _dateClosingInprogressInventory = value; }
        public double? BeginningOfPeriodLofUNat { get => _beginningOfPeriodLofUNat; set => _beginningOfPeriodLofUNat = value; }
        public double? InventoryChangeLofUNat { get => _inventoryChangeLofUNat; set => _inventoryChangeLofUNat = value; }

        #region Optional Fields
        public double? TotalBulkLofUNat { get => _totalBulkLofUNat; set => _totalBulkLofUNat = value; }
        public double? MaxNOKwLofUNat { get => _maxNOKwLofUNat; set => _maxNOKwLofUNat = value; }

        public double? GoodsProductsLofUNat { get => _goodsProductsLofUNat; set => _goodsProductsLofUNat = value; }

        public double? WasteLofUNat { get => _wasteLofUNat; set => _wasteLofUNat = value; }

        public double? OriginalDeclaredMeasuredLossLofUNat { get => _originalDeclaredMeasuredLossLofUNat; set => _originalDeclaredMeasuredLossLofUNat = value; }

        public double? TechDeclaredMeasuredLossLofUNat { get => _techDeclaredMeasuredLossLofUNat; set => _techDeclaredMeasuredLossLofUNat = value; }

        public double? GoodsProductsCorrectionsLofUNat { get => _goodsProductsCorrectionsLofUNat; set => _goodsProductsCorrectionsLofUNat = value; }

        public double? WasteCorrectionsLofUNat { get => _wasteCorrectionsLofUNat; set => _wasteCorrectionsLofUNat = value; }

        public double? OriginalInitialMeasuredGoodsInPRLofUNat { get => _originalInitialMeasuredGoodsInPRLofUNat; set => _originalInitialMeasuredGoodsInPRLofUNat = value; }

        public double? TechRevInitialMeasuredGoodsInPRLofUNat { get => _techRevInitialMeasuredGoodsInPRLofUNat; set => _techRevInitialMeasuredGoodsInPRLofUNat = value; }

        public double? OriginalFinalMeasuredInventoryLofUNat { get => _originalFinalMeasuredInventoryLofUNat; set => _originalFinalMeasuredInventoryLofUNat = value; }

        public double? TechRevFinalMeasuredInventoryLofUNat { get => _techRevFinalMeasuredInventoryLofUNat; set => _techRevFinalMeasuredInventoryLofUNat = value; }
        #endregion

        #endregion Public Properties

        #region IValidateableObject

        /// <summary>
        /// The result reflects the property values at the moment of the call, since nothing is
        /// cached between calls.
        /// </summary>
        public bool IsValid()
        {
            return Validation.MCAInventoryChangewValidationRules.IsValid(this);
        }

        #endregion IValidateableObject
    }
}
