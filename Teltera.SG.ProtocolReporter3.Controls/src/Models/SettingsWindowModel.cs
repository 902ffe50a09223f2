using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
    /// The model to be bound to the settings window.
    /// </summary>
    public class SettingsWindowModel
    {
        public SettingsWindowModel()
        {
        }
    }
}
