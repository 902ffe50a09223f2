namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
	/// <summary>
	/// Defines the type of an extract of a submission (Either the Submission, a Declaration or an Entry) to generate a report on 
	/// </summary>
	public enum DeclarationDetailType {
		/// <summary>
		/// The report contains the whole submission (and all its declarations and entries). For example, this option is used when printing a submission.
		/// </summary>
		Submission = 0,
		/// <summary>
		/// The report contains only the specified declaration (and its entries).
		/// </summary>
		Declaration = 1,
		/// <summary>
		/// The report contains only the specified entry
		/// </summary>
		Entry = 2,
	}
}
