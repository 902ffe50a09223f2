using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings {
	/// <summary>
	/// Provides the ability to save and load settings
	/// </summary>
	public interface ISettingsProvider {
		/// <summary>
		/// Gets the settings.
		/// </summary>
		/// <returns></returns>
		IDictionary<string, object> GetSettings();

		/// <summary>
		/// Saves the settings.
		/// </summary>
		/// <param name="settings">The settings to be saved.</param>
		void SaveSettings( IDictionary<string, object> settings );
	}
}
