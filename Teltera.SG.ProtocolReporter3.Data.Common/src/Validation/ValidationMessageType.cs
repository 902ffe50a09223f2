namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
	/// <summary>
	/// The type of a validation message
	/// </summary>
	public enum ValidationMessageType
	{
		/// <summary>
		/// An error message
		/// </summary>
		Error,
		/// <summary>
		/// A warning message
		/// </summary>
		Warning,
		/// <summary>
		/// A message of Info
		/// </summary>
		Info,
	}
}
