/*
 * Declares contracts for controls that react to validation results or to saved data, and the
 * column kinds a subfield list can show.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public interface IValidationChanged
    {
        void OnValidationChanged(System.Collections.Generic.IEnumerable<PR3ValidationResult> results);
    }

    public interface IEditorControl<T>
    {
        /// <summary>
        /// The method's own type parameter T0 is unrelated to the interface's T.
        /// </summary>
        void OnDataSaved<T0>(T0 savedData);
    }

    /// <summary>
    /// Represents known types of columns in the SubfieldListBoxProperty
    /// </summary>
    public enum SubfieldListColumnType
    {
        Text,
        Checkbox,
        Button,
        Template
    }
}
