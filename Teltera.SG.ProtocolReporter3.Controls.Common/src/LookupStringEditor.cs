/*
 * Edits a text value by choosing from a reference list shown in a LookupComboBox whose Text is
 * two-way bound to Value. SetParameter takes a query-string style parameter, e.g.
 * "LookupTable=T&Label=Name&IsEditable=true", and copies the lookup settings onto the combo box.
 * The value counts as empty when it is null, blank or not a string.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for LookupStringEditor.xaml
    /// </summary>
    public partial class LookupStringEditor : SubfieldEditorBase
    {
        public LookupStringEditor()
        {
            InitializeComponent();
        }

        private string GetParameterValue(NameValueCollection nvc, string key)
        {
            // GetValues returns null for an absent key; when a key repeats, only the first value
            // is used.
            var values = nvc.GetValues(key);
            if (values == null) { return null; }

            return values.First();
        }

        public override void SetParameter(string parameter)
        {
            var parameters = HttpUtility.ParseQueryString(parameter);

            // These four settings are always assigned, so any that are missing become null.
            LookupComboBox1.LookupTable = GetParameterValue(parameters, "LookupTable");
            LookupComboBox1.LookupDisplayMemberPath = GetParameterValue(parameters, "LookupDisplayMemberPath");
            LookupComboBox1.LookupSelectedValuePath = GetParameterValue(parameters, "LookupSelectedValuePath");
            LookupComboBox1.SortMember = GetParameterValue(parameters, "SortMember");

            var label = GetParameterValue(parameters, "Label");
            if (!string.IsNullOrWhiteSpace(label))
            {
                Label1.Content = label;
            }
            var editable = GetParameterValue(parameters, "IsEditable");
            // Label and IsEditable change only when present; bool.Parse throws on text other than
            // true or false.
            if (!string.IsNullOrWhiteSpace(editable))
            {
                LookupComboBox1.IsEditable = bool.Parse(editable);
            }
        }

        public override object DefaultValue
        {
            get { return string.Empty; }
        }

        public override string WindowTitle
        {
            get { return FormLabels.ItemEditor; }
        }

        public override IInputElement GetInitialFocus()
        {
            return LookupComboBox1;
        }

        public override bool IsValueEmpty()
        {
            // A non-string Value becomes null through the "as" cast and so counts as empty.
            return string.IsNullOrWhiteSpace(Value as string);
        }
    }
}
