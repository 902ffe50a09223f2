using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings
{
    /// <summary>
    /// Settings related to data templates.
    /// </summary>
    public class DataTemplateSettings : ISettingsSection
    {
        private const string DEFAULT_KEY = "DataTemplate_Default";

        /// <summary>
        /// Instantiates a new DataTemplateSettings with the given app settings.
        /// </summary>
        /// <param name="appSettings">The app settings.</param>
        public DataTemplateSettings(IDictionary<string, object> appSettings)
            : base(appSettings)
        {
            SectionName = "Data Template";
        }

        /// <summary>
        /// Gets the default values for each section setting.
        /// </summary>
        /// <returns>A dictionary of default values for each key used by this section.</returns>
        public override IDictionary<string, object> GetDefaultValues()
        {
            return new Dictionary<string, object>()
            {
                { DEFAULT_KEY, "ModelAP" },
            };
        }

        public string Default
        {
            get { return GetSettingsValue<string>(DEFAULT_KEY); }
            set { appSettings[DEFAULT_KEY] = value; }
        }
    }
}
