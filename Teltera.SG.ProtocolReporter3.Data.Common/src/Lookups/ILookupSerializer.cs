namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups {
	/// <summary>
	/// The interface required to perform lookups serialization
	/// </summary>
	/// <remarks>
	/// Here this interface does not depend on any Json serializer.
	/// The plumbing to a specific Json serializer is performed somewhere else.
	/// </remarks>
	public interface ILookupSerializer {
		/// <summary>
		/// Deserializes the text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		LookupFile Deserialize( string text );

		/// <summary>
		/// Serializes the specified file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="readable">If true, Json is indented with new lines.</param>
		/// <returns></returns>
		string Serialize( LookupFile file, bool readable );
	}
}
