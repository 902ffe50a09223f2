using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Controls.Common {
  /// <summary>
  /// Interaction logic for ForeignCollaborationEditor.xaml
  /// </summary>
  public partial class ForeignCollaborationEditor : SubfieldEditorBase {
    public override IInputElement GetInitialFocus() {
      return this.InitialField;
    }
    
    public ForeignCollaborationEditor() {
      this.InitializeComponent();
    }

    /// <summary>
    /// Checks if the Value is empty or not.
    /// </summary>
    /// <returns>True if the Value is null or empty, false otherwise.</returns>
    public override bool IsValueEmpty() {
      ForeignCollaboration value = this.Value as ForeignCollaboration;
      
      return (object)value == null || ForeignCollaborationValidationRules.IsEmpty(value);
    }
  }
}
