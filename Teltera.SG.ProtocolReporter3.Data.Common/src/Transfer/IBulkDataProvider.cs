namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
	/// <summary>
	/// Describes the level of export that may be performed.
	/// </summary>
	public enum ExportLevel
	{
		/// <summary>
		/// Declarable export level - only exports any validation or restriction-compliant information suitable for submission to an Agency.
		/// </summary>
		Declarable,
		/// <summary>
		/// Internal export level - exports all fields, regardless ofvalidation status, suitable for internal review by a State and/or an SRA.
		/// </summary>
		Internal,
	}

	/// <summary>
	/// Describes a requirement level for a node.
	/// </summary>
	public enum XmlNodeRequired
	{
		/// <summary>
		/// The node is required and must exist.
		/// </summary>
		Required,
		/// <summary>
		/// The node is optional and may not exist.
		/// </summary>
		Optional
	}

	/// <summary>
	/// Describes valid print types for non-entries.
	/// </summary>
	public enum XmlExportStructure
	{
		/// <summary>
		/// An XML attribute
		/// </summary>
		Attribute,
		/// <summary>
		/// An XML element containing CData
		/// </summary>
		ElementCData,
		/// <summary>
		/// An Xml element containing a collection of CData
		/// </summary>
		ElementCDataCollection,
		/// <summary>
		/// An XMl element containing a single string
		/// </summary>
		SingleValueElement,
		/// <summary>
		/// An XML element containing a collection of strings
		/// </summary>
		SingleValueElementCollection,
		/// <summary>
		/// An XMl element containing a collection of collections of strings
		/// </summary>
		StructuredElement,
		/// <summary>
		/// An XML element allowing special exportation of entry containers.  
		/// This type only applies to entries.
		/// </summary>
		PreviousEntryContainer,
	}
}
