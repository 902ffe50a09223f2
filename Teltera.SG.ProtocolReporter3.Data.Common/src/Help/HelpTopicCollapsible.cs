using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	/// <summary>
	/// Describes the optional 'collapsibility' of a help topic.
	/// </summary>
	public enum HelpTopicCollapsible
	{
		/// <summary>
		/// The help topic cannot be collapsed/expanded.
		/// </summary>
		None,
		/// <summary>
		/// The help topic is closed by default.
		/// </summary>
		Closed,
		/// <summary>
		/// The help topic is open by default.
		/// </summary>
		Open
	}
}
