using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates {
	/// <summary>
	/// Describes the type of a default date.
	/// </summary>
	public enum DefaultDateType {
		/// <summary>
		/// An AsOf Date
		/// </summary>
		AsOf,
		/// <summary>
		/// An Annual Date
		/// </summary>
		Annual,
		/// <summary>
		/// A Quarterly Date
		/// </summary>
		Quarterly,
	}

	/// <summary>
	/// Defines a factory that returns <see cref="Teltera.SG.ProtocolReporter3.Data.Common.Templates.DefaultDateConfiguration">DefaultDateConfigurations</see> that correspond to component templates.
	/// </summary>
	public interface IDefaultDateConfigurationFactory {
		/// <summary>
		/// Creates the submission editor configuration corresponding to the specified <paramref name="apArticle"/>.
		/// If <c>null</c> is returned, no configuration is available.
		/// </summary>
		/// <param name="apArticle">The article of the entry editor to return help for.</param>
		/// <returns>A <see cref="Nullable{SubmissionEditorConfiguration}"/> that configures the editor to display columns from the specified template declaration type.</returns>
		DefaultDateConfiguration? CreateConfiguration( string apArticle );
	}

	/// <summary>
	/// Describes the rdue date for a report, based on the scope and configurable rule.
	/// </summary>
	public struct DueDateInfo {
		/// <summary>
		/// The due date based on the <see cref="Rule"/>. If null, <see cref="NullDueDateDescription"/> shows why
		/// </summary>
		public DateTime? DueDate;
		/// <summary>
		/// When <see cref="DueDate"/> is null, describes why
		/// </summary>
		public string NullDueDateDescription;
		/// <summary>
		/// On quarterly reports represents the first day in the quarter containing <see cref="Rule"/>, otherwise it is the same as <see cref="ReportingPeriodEnd"/>
		/// </summary>
		public DateTime? ReportingPeriodStart;
		/// <summary>
		/// The last day of the reporting period.
		/// </summary>
		public DateTime? ReportingPeriodEnd;
		/// <summary>
		/// When <see cref="ReportingPeriodStart"/> is null, describes why
		/// </summary>
		public string NullReportingPeriodDescription;
		/// <summary>
		/// The <see cref="DateTime"/> on which <see cref="DueDate"/> was calculated or the last date before an outstanding report is considered late.
		/// </summary>
		public string Rule;
	}
}
