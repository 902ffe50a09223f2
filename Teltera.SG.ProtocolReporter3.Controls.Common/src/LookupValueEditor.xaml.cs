/*
 * Configures a self-bound WPF subfield editor from a query-string parameter and reports when its
 * lookup value is empty. SetParameter passes the string to the base first, then reads named
 * entries to set the combo box's table, display and value paths, sort member and optional label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for LookupValueEditor.xaml
    /// </summary>
    public partial class LookupValueEditor : SubfieldEditorBase
    {
        public LookupValueEditor()
        {
            // Sets the editor as its own data context before InitializeComponent, so XAML bindings
            // resolve against it.
            this.DataContext = this;
            this.InitializeComponent();
        }

        public override void SetParameter(string parameter)
        {
            base.SetParameter(parameter);

            // URL-decodes values, so for example "Label=Unit%20name" yields the label "Unit name".
            var parameters = HttpUtility.ParseQueryString(parameter);
            LookupComboBox1.LookupTable = GetParameterValue(parameters, "LookupTable");
            LookupComboBox1.LookupDisplayMemberPath = GetParameterValue(parameters, "LookupDisplayMemberPath");
            LookupComboBox1.LookupSelectedValuePath = GetParameterValue(parameters, "LookupSelectedValuePath");
            LookupComboBox1.SortMember = GetParameterValue(parameters, "SortMember");
            var label = GetParameterValue(parameters, "Label");
            // A blank label value leaves the existing label content unchanged.
            if (!String.IsNullOrWhiteSpace(label))
            {
                Label1.Content = label;
            }
        }

        public override IInputElement GetInitialFocus()
        {
            return this.LookupComboBox1;
        }

        public override bool IsValueEmpty()
        {
            var lookup = this.Value as LookupValue;
            // Counts as empty when the value is null, is not a LookupValue, or has a null, empty
            // or whitespace key.
            return (lookup == null || String.IsNullOrWhiteSpace(lookup.Key));
        }

    }
}
