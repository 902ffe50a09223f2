namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups {
	/// <summary>
	/// The type of a lookup table
	/// </summary>
	public enum LookupTableType {
		/// <summary>
		/// Non-Editable
		/// </summary>
		NonEditable = 0,
		/// <summary>
		/// Editable
		/// </summary>
		Editable = 1
	}
}
