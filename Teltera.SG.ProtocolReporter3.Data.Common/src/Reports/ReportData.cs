using System;
using System.Collections;
using System.Data;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// Information for datasource to be bound to report
    /// </summary>
    public class ReportData {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportData"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public ReportData(string name, object value) {
            Name = name;
            Value = FixValue(value);
        }

        /// <summary>
        /// Fixes the value - data, if a DataTable already ok, just assign, if not, an IEnumerable, assign
        /// as well, otherwise, wrap it in an array to make it an IEnumerable
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private object FixValue(object value) {
            if(value is DataTable || value is IEnumerable || value is Type) {
                return value;
            }
            return new object[] { value };
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; private set; }
    }
}
