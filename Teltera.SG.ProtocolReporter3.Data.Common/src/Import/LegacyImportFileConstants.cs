namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
	/// <summary>
	/// Constants used during import of PR1 entries.
	/// </summary>
	/// <remarks>
	/// Looking through PR1Importers.cs, you'll see a lot of TXT_* and XML_* constants
	/// that are not yet organised into groups.  Perhaps these would be better placed
	/// in this class.
	/// </remarks>
	public static class LegacyImportFileConstants
	{
		/// <summary>
		/// AgencyQuestionNode
		/// </summary>
		public const string XML_AGENCYQUESTION_NODE = "AgencyQuestion";
		/// <summary>
		/// AgencyRequestDateNode
		/// </summary>
		public const string XML_AGENCYREQUESTDATE_NODE = "AgencyRequestDate";
		/// <summary>
		/// AgencyRequestNumberNode
		/// </summary>
		public const string XML_AGENCYREQUESTNUMBER_NODE = "AgencyRequestNumber";
		/// <summary>
		/// AgreedInformation
		/// </summary>
		public const string XML_AGREEDINFORMATION_NODE = "AgreedInformation";
		/// <summary>
		/// AnnexI
		/// </summary>
		public const string XML_ANNEXI_NODE = "AnnexI";
		/// <summary>
		/// AnnexII
		/// </summary>
		public const string XML_ANNEXII_NODE = "AnnexII";
		/// <summary>
		/// Article
		/// </summary>
		public const string XML_ARTICLE_NODE = "Article";
		/// <summary>
		/// Attachments
		/// </summary>
		public const string XML_ATTACHMENTS_NODE = "Attachments";
		/// <summary>
		/// Building
		/// </summary>
		public const string XML_BUILDING_NODE = "Building";
		/// <summary>
		/// CarriedBy
		/// </summary>
		public const string XML_CARRIEDBY_NODE = "CarriedBy";
		/// <summary>
		/// ChemicalComposition
		/// </summary>
		public const string XML_CHEMICALCOMPOSITION_NODE = "ChemicalComposition";
		/// <summary>
		/// Comments
		/// </summary>
		public const string XML_COMMENTS_NODE = "Comments";
		/// <summary>
		/// ConditionedForm
		/// </summary>
		public const string XML_CONDITIONEDFORM_NODE = "ConditionedForm";
		/// <summary>
		/// Declaration2aiNode
		/// </summary>
		public const string XML_DECLARATION2AI_NODE = "Declaration2ai";
		/// <summary>
		/// Declaration2aiiNode
		/// </summary>
		public const string XML_DECLARATION2AII_NODE = "Declaration2aii";
		/// <summary>
		/// Declaration2aiiiNode
		/// </summary>
		public const string XML_DECLARATION2AIII_NODE = "Declaration2aiii";
		/// <summary>
		/// Declaration2aivNode
		/// </summary>
		public const string XML_DECLARATION2AIV_NODE = "Declaration2aiv";
		/// <summary>
		/// Declaration2aixNode
		/// </summary>
		public const string XML_DECLARATION2AIX_NODE = "Declaration2aix";
		/// <summary>
		/// Declaration2avNode
		/// </summary>
		public const string XML_DECLARATION2AV_NODE = "Declaration2av";
		/// <summary>
		/// Declaration2aviNode
		/// </summary>
		public const string XML_DECLARATION2AVI_NODE = "Declaration2avi";
		/// <summary>
		/// Declaration2aviiNode
		/// </summary>
		public const string XML_DECLARATION2AVII_NODE = "Declaration2avii";
		/// <summary>
		/// Declaration2aviiiNode
		/// </summary>
		public const string XML_DECLARATION2AVIII_NODE = "Declaration2aviii";
		/// <summary>
		/// Declaration2axNode
		/// </summary>
		public const string XML_DECLARATION2AX_NODE = "Declaration2ax";
		/// <summary>
		/// Declaration2biNode
		/// </summary>
		public const string XML_DECLARATION2BI_NODE = "Declaration2bi";
		/// <summary>
		/// Declaration2biiNode
		/// </summary>
		public const string XML_DECLARATION2BII_NODE = "Declaration2bii";
		/// <summary>
		/// Declaration2cNode
		/// </summary>
		public const string XML_DECLARATION2C_NODE = "Declaration2c";
		/// <summary>
		/// DeclarationDateNode
		/// </summary>
		public const string XML_DECLARATIONDATE_NODE = "DeclarationDate";
		/// <summary>
		/// DeclarationNoteNode
		/// </summary>
		public const string XML_DECLARATIONNOTE_NODE = "DeclarationNote";
		/// <summary>
		/// DeclarationNumberNode
		/// </summary>
		public const string XML_DECLARATIONNUMBER_NODE = "DeclarationNumber";
		/// <summary>
		/// DeclarationPeriodEndDateNode
		/// </summary>
		public const string XML_DECLARATIONPERIODENDDATE_NODE = "DeclarationPeriodEndDate";
		/// <summary>
		/// DeclarationPeriodStartDateNode
		/// </summary>
		public const string XML_DECLARATIONPERIODSTARTDATE_NODE = "DeclarationPeriodStartDate";
		/// <summary>
		/// DeclarationTypeNode
		/// </summary>
		public const string XML_DECLARATIONTYPE_NODE = "DeclarationType";
		/// <summary>
		/// Description
		/// </summary>
		public const string XML_DESCRIPTION_NODE = "Description";
		/// <summary>
		/// Destination
		/// </summary>
		public const string XML_DESTINATION_NODE = "Destination";
		/// <summary>
		/// DevelopmentPlans
		/// </summary>
		public const string XML_DEVELOPMENTPLANS_NODE = "DevelopmentPlans";
		/// <summary>
		/// EntriesNode
		/// </summary>
		public const string XML_ENTRIES_NODE = "Entries";
		/// <summary>
		/// EntryNode
		/// </summary>
		public const string XML_ENTRY_NODE = "Entry";
		/// <summary>
		/// EntryNumberNode
		/// </summary>
		public const string XML_ENTRYNUMBER_NODE = "EntryNumber";
		/// <summary>
		/// Exemption
		/// </summary>
		public const string XML_EXEMPTION_NODE = "Exemption";
		/// <summary>
		/// ExportDate
		/// </summary>
		public const string XML_EXPORTDATE_NODE = "ExportDate";
		/// <summary>
		/// ExportingState
		/// </summary>
		public const string XML_EXPORTINGSTATE_NODE = "ExportingState";
		/// <summary>
		/// FacilityLOFCodeNode
		/// </summary>
		public const string XML_FACILITYLOFCODE_NODE = "FacilityLOFCode";
		/// <summary>
		/// FileNameNode
		/// </summary>
		public const string XML_FILENAME_NODE = "FileName";
		/// <summary>
		/// FuelCycleStage
		/// </summary>
		public const string XML_FUELCYCLESTAGE_NODE = "FuelCycleStage";
		/// <summary>
		/// HeaderNode
		/// </summary>
		public const string XML_HEADER_NODE = "Header";
		/// <summary>
		/// INFCIRC
		/// </summary>
		public const string XML_INFCIRC_NODE = "INFCIRC";
		/// <summary>
		/// ImportDate
		/// </summary>
		public const string XML_IMPORTDATE_NODE = "ImportDate";
		/// <summary>
		/// IntendedUse
		/// </summary>
		public const string XML_INTENDEDUSE_NODE = "IntendedUse";
		/// <summary>
		/// IntendedUseCode
		/// </summary>
		public const string XML_INTENDEDUSECODE_NODE = "IntendedUseCode";
		/// <summary>
		/// Interim
		/// </summary>
		public const string XML_INTERIM_NODE = "Interim";
		/// <summary>
		/// ItemIdentity
		/// </summary>
		public const string XML_ITEMIDENTITY_NODE = "ItemIdentity";
		/// <summary>
		/// Location
		/// </summary>
		public const string XML_LOCATION_NODE = "Location";
		/// <summary>
		/// MaterialNode
		/// </summary>
		public const string XML_MATERIAL_NODE = "Material";
		/// <summary>
		/// NewLocation
		/// </summary>
		public const string XML_NEWLOCATION_NODE = "NewLocation";
		/// <summary>
		/// NumberItems
		/// </summary>
		public const string XML_NUMBERITEMS_NODE = "NumberItems";
		/// <summary>
		/// Operation
		/// </summary>
		public const string XML_OPERATION_NODE = "Operation";
		/// <summary>
		/// Part2aixa
		/// </summary>
		public const string XML_PART2AIXA_NODE = "Part2aixa";
		/// <summary>
		/// Part2aixb
		/// </summary>
		public const string XML_PART2AIXB_NODE = "Part2aixb";
		/// <summary>
		/// Part2avia
		/// </summary>
		public const string XML_PART2AVIA_NODE = "Part2avia";
		/// <summary>
		/// Part2avib
		/// </summary>
		public const string XML_PART2AVIB_NODE = "Part2avib";
		/// <summary>
		/// Part2avic
		/// </summary>
		public const string XML_PART2AVIC_NODE = "Part2avic";
		/// <summary>
		/// Part2aviiia
		/// </summary>
		/// /// cSpell:ignore Part2aviiia Part2aviiib
		public const string XML_PART2AVIIIA_NODE = "Part2aviiia";
		/// <summary>
		/// Part2aviiib
		/// </summary>
		public const string XML_PART2AVIIIB_NODE = "Part2aviiib";
		/// <summary>
		/// PreviousLocation
		/// </summary>
		public const string XML_PREVIOUSLOCATION_NODE = "PreviousLocation";
		/// <summary>
		/// ProcessingDates
		/// </summary>
		public const string XML_PROCESSINGDATES_NODE = "ProcessingDates";
		/// <summary>
		/// ProcessingLocation
		/// </summary>
		public const string XML_PROCESSINGLOCATION_NODE = "ProcessingLocation";
		/// <summary>
		/// ProcessingPurpose
		/// </summary>
		public const string XML_PROCESSINGPURPOSE_NODE = "ProcessingPurpose";
		/// <summary>
		/// Production
		/// </summary>
		public const string XML_PRODUCTION_NODE = "Production";
		/// <summary>
		/// QuantityNode
		/// </summary>
		public const string XML_QUANTITY_NODE = "Quantity";
		/// <summary>
		/// QuantityHEU
		/// </summary>
		public const string XML_QUANTITYHEU_NODE = "QuantityHEU";
		/// <summary>
		/// QuantityNpAm
		/// </summary>
		public const string XML_QUANTITYNPAM_NODE = "QuantityNpAm";
		/// <summary>
		/// QuantityPu
		/// </summary>
		public const string XML_QUANTITYPU_NODE = "QuantityPu";
		/// <summary>
		/// QuantityU233
		/// </summary>
		public const string XML_QUANTITYU233_NODE = "QuantityU233";
		/// <summary>
		/// Reference
		/// </summary>
		public const string XML_REFERENCE_NODE = "Reference";
		/// <summary>
		/// ResearchPlans
		/// </summary>
		public const string XML_RESEARCHPLANS_NODE = "ResearchPlans";
		/// <summary>
		/// ResponseNode
		/// </summary>
		public const string XML_RESPONSE_NODE = "Response";
		/// <summary>
		/// ScaleDescription
		/// </summary>
		public const string XML_SCALEDESCRIPTION_NODE = "ScaleDescription";
		/// <summary>
		/// Site Code
		/// </summary>
		public const string XML_SITECODE_NODE = "SiteCode";
		/// <summary>
		/// Site Name
		/// </summary>
		public const string XML_SITENAME_NODE = "SiteName";
		/// <summary>
		/// Site Working Hours
		/// </summary>
		/// cSpell:ignore WorkingHours
		public const string XML_SITE_WORKINGHOURS_NODE = "WorkingHours";
		/// <summary>
		/// Site Holidays
		/// </summary>
		public const string XML_SITE_HOLIDAYS_NODE = "SiteHolidays";
		/// <summary>
		/// Site Address
		/// </summary>
		public const string XML_SITE_ADDRESS_NODE = "SiteAddress";
		/// <summary>
		/// StateName
		/// </summary>
		public const string XML_STATENAME_NODE = "StateName";
		/// <summary>
		/// Status
		/// </summary>
		public const string XML_STATUS_NODE = "Status";
		/// <summary>
		/// SubmissionGeneral
		/// </summary>
		public const string XML_SUBMISSIONGENERAL_NODE = "SubmissionGeneral";
		/// <summary>
		/// UseLocation
		/// </summary>
		public const string XML_USELOCATION_NODE = "UseLocation";
		/// <summary>
		/// WasteTypeNode
		/// </summary>
		public const string XML_WASTETYPE_NODE = "WasteType";

		/// <summary>
		/// "Agreed Information"
		/// </summary>
		public const string TXT_AGREED_INFORMATION_NODE = "Agreed Information";
		/// <summary>
		/// "Annex I Item"
		/// </summary>
		public const string TXT_ANNEX_I_ITEM_NODE = "Annex I Item";
		/// <summary>
		/// "Attachments"
		/// </summary>
		public const string TXT_ATTACHMENTS_NODE = "Attachments";
		/// <summary>
		/// "Building"
		/// </summary>
		public const string TXT_BUILDING_NODE = "Building";
		/// <summary>
		/// "Chemical Composition"
		/// </summary>
		public const string TXT_CHEMICAL_COMPOSITION_NODE = "Chemical Composition";
		/// <summary>
		/// "Comments"
		/// </summary>
		public const string TXT_COMMENTS_NODE = "Comments";
		/// <summary>
		/// "Declaration Date"
		/// </summary>
		public const string TXT_DECLARATION_DATE_NODE = "Declaration Date";
		/// <summary>
		/// "Declaration Number"
		/// </summary>
		public const string TXT_DECLARATION_NUMBER_NODE = "Declaration Number";
		/// <summary>
		/// "Declaration Type"
		/// </summary>
		public const string TXT_DECLARATION_TYPE_NODE = "Declaration Type";
		/// <summary>
		/// "Description of Scale of Operations"
		/// </summary>
		public const string TXT_DESCRIPTION_OF_SCALE_OF_OPERATIONS_NODE = "Description of Scale of Operations";
		/// <summary>
		/// "Destination"
		/// </summary>
		public const string TXT_DESTINATION_NODE = "Destination";
		/// <summary>
		/// "End (as of) Date"
		/// </summary>
		public const string TXT_END_AS_OF_DATE_NODE = "End (as of) Date";
		/// <summary>
		/// "End (as of) Date"  (PR1 import files have missing space)
		/// </summary>
		/// cSpell:ignore asof
		public const string TXT_END_AS_OF_DATE_PR1_NODE = "End(as of) Date";
		/// <summary>
		/// "Entry"
		/// </summary>
		public const string TXT_ENTRY_NODE = "Entry";
		/// <summary>
		/// "Estimated Annual Production Capacity"
		/// </summary>
		public const string TXT_ESTIMATED_ANNUAL_PRODUCTION_CAPACITY_NODE = "Estimated Annual Production Capacity";
		/// <summary>
		/// "Estimated Annual Production Capacity (tonnes of element: U or Th)" (PR1 import files have a different nodename)
		/// </summary>
		public const string TXT_ESTIMATED_ANNUAL_PRODUCTION_CAPACITY_PR1_NODE = "Estimated Annual Production Capacity (tonnes of element: U or Th)";
		/// <summary>
		/// "Exemption"
		/// </summary>
		public const string TXT_EXEMPTION_NODE = "Exemption";
		/// <summary>
		/// "Facility/LOF Code"
		/// </summary>
		public const string TXT_FACILITY_LOF_CODE_NODE = "Facility/LOF Code";
		/// <summary>
		/// PR1 Import has a different name for Facility/LOF Code
		/// </summary>
		public const string TXT_FACILITY_LOF_CODE_PR1_NODE = "Facility(ies) on Site";
		/// <summary>
		/// "Fuel Cycle Stage"
		/// </summary>
		public const string TXT_FUEL_CYCLE_STAGE_NODE = "Fuel Cycle Stage";
		/// <summary>
		/// "General Description"
		/// </summary>
		public const string TXT_GENERAL_DESCRIPTION_NODE = "General Description";
		/// <summary>
		/// "General Description, Including Use and Contents" (PR1 import files have different nodename)
		/// </summary>
		public const string TXT_GENERAL_DESCRIPTION_PR1_NODE = "General Description, Including Use and Contents";
		/// <summary>
		/// "General Plans for Development of the Nuclear Fuel Cycle"
		/// </summary>
		public const string TXT_GENERAL_PLANS_FOR_DEVELOPMENT_OF_THE_NUCLEAR_FUEL_CYCLE_NODE = "General Plans for Development of the Nuclear Fuel Cycle";
		/// <summary>
		/// "General Plans for Nuclear Fuel Cycle-related Recearch and Development"
		/// </summary>
		public const string TXT_GENERAL_PLANS_FOR_NUCLEAR_FUEL_CYCLE_RELATED_RECEARCH_AND_DEVELOPMENT_NODE = "General Plans for Nuclear Fuel Cycle-related Recearch and Development";
		/// <summary>
		/// "General Plans for Nuclear Fuel Cycle-related Research and Development Activities" (note spelling correction)
		/// </summary>
		public const string TXT_GENERAL_PLANS_FOR_NUCLEAR_FUEL_CYCLE_RELATED_RESEARCH_AND_DEVELOPMENT_PR1_NODE = "General Plans for Nuclear Fuel Cycle-related Research and Development Activities";
		/// <summary>
		/// "INFCIRC Number"
		/// </summary>
		public const string TXT_INFCIRC_NUMBER_NODE = "INFCIRC Number";
		/// <summary>
		/// "Interim Destination(s)"
		/// </summary>
		public const string TXT_INTERIM_DESTINATIONS_NODE = "Interim Destination(s)";
		/// <summary>
		/// "Intended Use"
		/// </summary>
		public const string TXT_INTENDED_USE_NODE = "Intended Use";
		/// <summary>
		/// "Intended Use Code"
		/// </summary>
		public const string TXT_INTENDED_USE_CODE_NODE = "Intended Use Code";
		/// <summary>
		/// "Location"
		/// </summary>
		public const string TXT_LOCATION_NODE = "Location";
		/// <summary>
		/// "Material"
		/// </summary>
		public const string TXT_MATERIAL_NODE = "Material";
		/// <summary>
		/// "Operation"
		/// </summary>
		public const string TXT_OPERATION_NODE = "Operation";
		/// <summary>
		/// "Protocol Article"
		/// </summary>
		public const string TXT_PROTOCOL_ARTICLE_NODE = "Protocol Article";
		/// <summary>
		/// "Quantity (tonnes of element: U or Th)"
		/// </summary>
		public const string TXT_QUANTITY_TONNES_OF_ELEMENT_U_OR_TH_NODE = "Quantity (tonnes of element: U or Th)";
		/// <summary>
		/// "Quantity of element"
		/// </summary>
		public const string TXT_QUANTITY_OF_ELEMENT_NODE = "Quantity of element";
		/// <summary>
		/// "Quantity of Element" (PR1 import does Not have lowercase 'e')
		/// </summary>
		public const string TXT_QUANTITY_OF_ELEMENT_PR1_NODE = "Quantity of Element";
		/// <summary>
		/// "Reference"
		/// </summary>
		public const string TXT_REFERENCE_NODE = "Reference";
		/// <summary>
		/// "Site"
		/// </summary>
		public const string TXT_SITE_NODE = "Site";
		/// <summary>
		/// "Working Hours From"
		/// </summary>
		public const string TXT_SITE_WORKING_HOURS_FROM_NODE = "Working Hours From";
		/// <summary>
		/// "Working Hours To"
		/// </summary>
		public const string TXT_SITE_WORKING_HOURS_TO_NODE = "Working Hours To";
		/// <summary>
		/// "Working Hours"
		/// </summary>
		public const string TXT_SITE_WORKING_HOURS_NODE = "Working Hours";
		/// <summary>
		/// "Holidays"
		/// </summary>
		public const string TXT_SITE_HOLIDAYS_NODE = "Holidays";
		/// <summary>
		/// "Site Holidays"
		/// </summary>
		public const string TXT_SITE_HOLIDAYS_NODE2 = "Site Holidays";
		/// <summary>
		/// "Postal Address"
		/// </summary>
		public const string TXT_SITE_ADDRESS_NODE = "Postal Address";
		/// <summary>
		/// "Site Address"
		/// </summary>
		public const string TXT_SITE_ADDRESS_NODE2 = "Site Address";
		/// <summary>
		/// "Site Code"
		/// </summary>
		public const string TXT_SITE_CODE_NODE = "Site Code";
		/// <summary>
		/// "Site Name"
		/// </summary>
		public const string TXT_SITE_NAME_NODE = "Site Name";
		/// <summary>
		/// "Start Date"
		/// </summary>
		public const string TXT_START_DATE_NODE = "Start Date";
		/// <summary>
		/// "State Name"
		/// </summary>
		public const string TXT_STATE_NAME_NODE = "State Name";
		/// <summary>
		/// "State(Source) Name"
		/// </summary>
		public const string TXT_STATE_NAME_PR1_NODE = "State(Source) Name";
		/// <summary>
		/// "Status"
		/// </summary>
		public const string TXT_STATUS_NODE = "Status";
		/// <summary>
		/// "Export Date"
		/// </summary>
		public const string TXT_EXPORT_DATE_NODE = "Export Date";
		/// <summary>
		/// "Exporting State"
		/// </summary>
		public const string TXT_EXPORTING_STATE_NODE = "Exporting State";
		/// <summary>
		/// "Import Date"
		/// </summary>
		public const string TXT_IMPORT_DATE_NODE = "Import Date";
		/// <summary>
		/// "Waste Type Prior to Conditioning"
		/// </summary>
		public const string TXT_WASTE_TYPE_PRIOR_TO_CONDITIONING_NODE = "Waste Type Prior to Conditioning";
		/// <summary>
		/// "Conditioned Form"
		/// </summary>
		public const string TXT_CONDITIONED_FORM_NODE = "Conditioned Form";
		/// <summary>
		/// "Conditioning Form"  (this usage of the datafile uses a different name)
		/// </summary>
		public const string TXT_CONDITIONED_FORM_PR1_NODE = "Conditioning Form";
		/// <summary>
		/// "Number of Items"
		/// </summary>
		public const string TXT_NUMBER_OF_ITEMS_NODE = "Number of Items";
		/// <summary>
		/// "Quantity Pu"
		/// </summary>
		public const string TXT_QUANTITY_PU_NODE = "Quantity Pu";
		/// <summary>
		/// "Quantity HEU"
		/// </summary>
		public const string TXT_QUANTITY_HEU_NODE = "Quantity HEU";
		/// <summary>
		/// "Quanity HEU"
		/// </summary>
		/// cSpell:ignore Quanity
		public const string TXT_QUANITY_HEU_NODE = "Quanity HEU";
		/// <summary>
		/// "Quantity U-233"
		/// </summary>
		public const string TXT_QUANTITY_U_233_NODE = "Quantity U-233";
		/// <summary>
		/// "Quanity U-233"
		/// </summary>
		public const string TXT_QUANITY_U_233_NODE = "Quanity U-233";
		/// <summary>
		/// "Quantity Np/Am"
		/// </summary>
		public const string TXT_QUANTITY_NP_AM_NODE = "Quantity Np/Am";
		/// <summary>
		/// "Previous Location"
		/// </summary>
		public const string TXT_PREVIOUS_LOCATION_NODE = "Previous Location";
		/// <summary>
		/// "New Location"
		/// </summary>
		public const string TXT_NEW_LOCATION_NODE = "New Location";
		/// <summary>
		/// "Processing Location"
		/// </summary>
		public const string TXT_PROCESSING_LOCATION_NODE = "Processing Location";
		/// <summary>
		/// "Processing Dates"
		/// </summary>
		public const string TXT_PROCESSING_DATES_NODE = "Processing Dates";
		/// <summary>
		/// "Processing Purpose"
		/// </summary>
		public const string TXT_PROCESSING_PURPOSE_NODE = "Processing Purpose";
		/// <summary>
		/// "Annex II Paragraph"
		/// </summary>
		public const string TXT_ANNEX_II_PARAGRAPH_NODE = "Annex II Paragraph";
		/// <summary>
		/// "Identity of Specific Item(s)"
		/// </summary>
		public const string TXT_IDENTITY_OF_SPECIFIC_ITEMS_NODE = "Identity of Specific Item(s)";
		/// <summary>
		/// "Quantity (no. or wt.)"
		/// </summary>
		public const string TXT_QUANTITY_NO_OR_WT_NODE = "Quantity (no. or wt.)";
		/// <summary>
		/// "Location of Intended Use"
		/// </summary>
		public const string TXT_LOCATION_OF_INTENDED_USE_NODE = "Location of Intended Use";
		/// <summary>
		/// "Carried out by"
		/// </summary>
		public const string TXT_CARRIED_OUT_BY_NODE = "Carried out by";
		/// <summary>
		/// "Agency Question"
		/// </summary>
		public const string TXT_AGENCY_QUESTION_NODE = "Agency Question";
		/// <summary>
		/// "Response (Amplification and clarification)"
		/// </summary>
		public const string TXT_RESPONSE_AMPLIFICATION_AND_CLARIFICATION_NODE = "Response (Amplification and clarification)";
		/// <summary>
		/// "Agency Request Date"
		/// </summary>
		public const string TXT_AGENCY_REQUEST_DATE_NODE = "Agency Request Date";
		/// <summary>
		/// "Agency Request Number"
		/// </summary>
		public const string TXT_AGENCY_REQUEST_NUMBER_NODE = "Agency Request Number";

		#region Transfer Common - Used for printing only (not currently used for any import formats)

		/// <summary>
		/// "DeclarationCommonFields"
		/// </summary>
		public const string DECLARATION_COMMON_FIELDS = "DeclarationCommonFields";
		/// <summary>
		/// "DeclarationSubmissionFields"
		/// </summary>
		public const string DECLARATION_SUBMISSION_FIELDS = "DeclarationSubmissionFields";
		/// <summary>
		/// "DeclarationDocuments"
		/// </summary>
		public const string DECLARATION_DOCUMENTS = "DeclarationDocuments";
		/// <summary>
		/// "DeclarationReferences"
		/// </summary>
		public const string DECLARATION_REFERENCES = "DeclarationReferences";
		/// <summary>
		/// "DeclarationInternalComments"
		/// </summary>
		public const string DECLARATION_INTERNAL_COMMENTS = "DeclarationInternalComments";
		/// <summary>
		/// "EntryCommonFields"
		/// </summary>
		public const string ENTRY_COMMON_FIELDS = "EntryCommonFields";
		/// <summary>
		/// "EntryDocuments"
		/// </summary>
		public const string ENTRY_DOCUMENTS = "EntryDocuments";
		/// <summary>
		/// "EntryReferences"
		/// </summary>
		public const string ENTRY_REFERENCES = "EntryReferences";
		/// <summary>
		/// "EntryInternalComments"
		/// </summary>
		public const string ENTRY_INTERNAL_COMMENTS = "EntryInternalComments";

		#endregion
	}
}
