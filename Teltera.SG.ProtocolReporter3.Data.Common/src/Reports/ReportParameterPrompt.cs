using System;
using System.Collections.Generic;
namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// Parameter information
    /// </summary>
    public class ReportParameterPrompt {
        /// <summary>
        /// Gets or sets the click help topic.
        /// </summary>
        /// <value>
        /// The click help topic.
        /// </value>
        public string ClickHelpTopic { get; set; }
        /// <summary>
        /// Gets or sets the hover help topic.
        /// </summary>
        /// <value>
        /// The hover help topic.
        /// </value>
        public string HoverHelpTopic { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportParameterPrompt"/> class.
        /// </summary>
        /// <param name="name">Name of parameter</param>
        /// <param name="label">Label to display close to parameter input</param>
        /// <param name="type">Type of parameter - used to determine UI element to display</param>
        /// <param name="defaultValue">Default value for parameter</param>
        /// <param name="options">Options for ComboBox/SelectBox(Multiselect) parameter types.  Ignored for other types</param>
        public ReportParameterPrompt(string name, string label, ParameterType type, object defaultValue = null, IEnumerable<ReportParameterOption> options = null, string clickHelpTopic = null, string hoverHelpTopic = null) {
            Name = name;
            Label = label;
            Type = type;
            Options = options;
            Value = defaultValue;
            ClickHelpTopic = clickHelpTopic;
            HoverHelpTopic = hoverHelpTopic;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public ParameterType Type { get; private set; }
        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string Label { get; private set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>
        /// The options.
        /// </value>
        public IEnumerable<ReportParameterOption> Options { get; private set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; set; }

        /// <summary>
        /// Types of prompt, used to determine UI element to show
        /// </summary>
        public enum ParameterType {
            TextBox,
            ComboBox,
            SelectBox,
            CheckboxList,
            Date
        }
    }
}
