using System.ComponentModel;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System.Windows.Controls.Ribbon;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
	/// Model used to contain the editing information when editing in PR3
	/// </summary>
	/// <remarks>
	/// Much of the code takes a long time to load/initialize PR3.  A subset of it was moved here
	/// to permit more selective loading (Reference Editor, it turns out, does NOT want to load this lookup data).
	/// </remarks>
	internal class ReferenceEditorModel : PropertyChangeBase
	{
		private PR3Entry _selectedEntry;

		/// <summary>
		/// Contains the selected Entry in use
		/// </summary>
		public PR3Entry SelectedEntry
		{
			get { return _selectedEntry; }
			set
			{
				_selectedEntry = value;
				OnPropertyChanged("SelectedEntry");
			}
		}
	}
}
