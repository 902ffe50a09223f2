/*
 * WPF editor for an OrganizationInvolvement value that hands focus to InitialField and reports the
 * value empty when it is missing or the validation rules judge it empty.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class OrgInvolvementEditor : SubfieldEditorBase
    {
        public OrgInvolvementEditor()
        {
            InitializeComponent();
        }
        public override IInputElement GetInitialFocus()
        {
            return InitialField;
        }

        public override bool IsValueEmpty()
        {
            var data = Value as OrganizationInvolvement;

            // A Value of any other type also becomes null through the as-cast, so it counts as
            // empty instead of throwing.
            return(data == null || OrganizationInvolvementValidationRules.IsEmpty(data));
        }
    }

}
