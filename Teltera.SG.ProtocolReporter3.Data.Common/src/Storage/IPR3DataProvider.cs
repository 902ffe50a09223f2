using System;
using System.Collections.Generic;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage {
	/// <summary>
	/// Describes a type of query for submission update history.
	/// </summary>
	public enum UpdateQueryResultType {
		/// <summary>
		/// Provides the ancestor history (items prior to the queried item)
		/// </summary>
		Ancestor,
		/// <summary>
		/// The queried item.
		/// </summary>
		Self,
		/// <summary>
		/// Provides the descendant history (items that come after the queried item)
		/// </summary>
		Descendant
	}

	/// <summary>
	/// Describes the filter applied when retrieving submissions for the history view
	/// </summary>
	public enum SubmissionHistoryStatusFilter {
		/// <summary>
		/// Only shows <see cref="PR3SubmissionStatus.SubmittedToAgency"/> and <see cref="PR3SubmissionStatus.AcceptedByAgency"/> submissions
		/// </summary>
		Submitted = 0,
		/// <summary>
		/// Shows all submissions
		/// </summary>
		All = 1
	}

	/// <summary>
	/// IPR3DataProvider allows any object to get or save Protocol data.
	/// </summary>
	public interface IPR3DataProvider : IDisposable {
		#region GET/SAVE METHODS

		#region PREPARE METHODS

		/// <summary>
		/// Opens the connection to the database.
		/// </summary>
		void Prepare();

		/// <summary>
		/// Commits pending changes to the database.
		/// </summary>
		void Commit();

		/// <summary>
		/// Discards pending changes to the database.
		/// </summary>
		void Rollback();

		#endregion

		#region SAVE METHODS

		/// <summary>
		/// Saves the specified objects.
		/// </summary>
		/// <typeparam name="TContainer">The type of the container.</typeparam>
		/// <param name="objects">The objects.</param>
		/// <param name="exceptions">The exceptions.</param>
		void Save<TContainer>( IEnumerable<TContainer> objects, List<Exception> exceptions ) where TContainer : StoredBase;

		/// <summary>
		/// Saves an entry only if it has changed, from the data provided.  Please note that IF the entry exists but has NOT changed the attribute
		/// that records the time at which it was last updated will NOT be updated.
		/// </summary>
		void SaveIfChanged<TContainer, T>( TContainer obj ) where TContainer : HashedStoredBase<T>, new() where T : class, IDeclarationData;
		#endregion

		#region GET METHODS

		/// <summary>
		/// Returns all stored objects of the specified type from the
		/// database.
		/// </summary>
		IEnumerable<TContainer> GetAll<TContainer>() where TContainer : StoredBase;


		/// <summary>
		/// Returns the number of stored objects of the specified type in the database.
		/// </summary>
		/// <typeparam name="TContainer"></typeparam>
		/// <returns></returns>
		long GetCount<TContainer>() where TContainer : StoredBase;

		/// <summary>
		/// Retrieves all objects from the database identified by the internal ids of the passed in objects
		/// </summary>
		/// <typeparam name="TContainer">The type of the container.</typeparam>
		/// <param name="internalIds">The internal ids of the objects to be obtained.</param>
		/// <returns>A list of the objects that matched the suppliedIDs</returns>
		IList<TContainer> GetById<TContainer>( IEnumerable<string> internalIds ) where TContainer : StoredBase;

		#endregion

		/// <summary>
		/// Deletes the specified objects
		/// </summary>
		/// <typeparam name="TContainer">The type of the container.</typeparam>
		/// <param name="internalIds">The objects to remove.</param>
		/// <param name="exceptions">The exceptions.</param>
		void DeleteById<TContainer>( IEnumerable<string> internalIds, List<Exception> exceptions ) where TContainer : StoredBase;
		#region TRANSACTION METHODS

		/// <summary>
		/// Starts a transaction.
		/// </summary>
		void StartTransaction();

		/// <summary>
		/// Ends a transaction.
		/// </summary>
		void EndTransaction();

		/// <summary>
		/// True if any transactions are ongoing.
		/// </summary>
		bool IsInTransaction { get; }

		#endregion

		#region SUBMISSION METHODS

		/// <summary>
		/// Gets all the entries that are eligible to be added to a submission.
		/// </summary>
		/// <param name="dataTemplate">The template of the submission (e.g. PR2).</param>
		/// <param name="entryArticles">The contained entry articles to search for.</param>
		/// <returns>A list of StoredEntries</returns>
		IList<StoredEntry> GetEntriesEligibleForAdditionToSubmission( string dataTemplate, IEnumerable<string> entryArticles );

		/// <summary>
		/// Determines which submissions contain specified set of entries.
		/// </summary>
		/// <param name="entryIds">The internal ids of the entries that are being searched for.</param>
		/// <returns></returns>
		IList<StoredSubmission> GetContainingStoredSubmissions( IEnumerable<string> entryIds );

		/// <summary>
		/// Returns a collection of entries to which were removed from a submission, where the submission ids and the new collection of containing entry ids are specified.
		/// </summary>
		/// <param name="submissionIds">The submission ids.</param>
		/// <param name="currentEntryIds">The entry ids currently held by the submission.</param>
		/// <returns>A collection of entries to which were removed from a submission.</returns>
		IEnumerable<StoredEntry> GetEntriesRemovedFromSubmission( IEnumerable<string> submissionIds, IEnumerable<string> currentEntryIds );

		/// <summary>
		/// Transactionally saves the specified submissions and related entries.
		/// </summary>
		/// <param name="submissions"></param>
		/// <param name="containedEntries"></param>
		/// <param name="exceptions">The exceptions.</param>
		void SaveSubmission( IEnumerable<StoredSubmission> submissions, IEnumerable<StoredEntry> containedEntries, List<Exception> exceptions );

		/// <summary>
		/// Removes the submission internal IDs from entries.
		/// </summary>
		/// <param name="submissionIds">The submission ids.</param>
		/// <param name="exceptions">The exceptions.</param>
		void DeleteSubmissionIDInEntries( IEnumerable<string> submissionIds, List<Exception> exceptions );

		/// <summary>
		/// Returns the next free declaration number in a specified submission type,state type, or null if no declarations of the specified type exist.
		/// </summary>
		/// <param name="dataTemplateCode">The submission type</param>
		/// <param name="state">The scope state.</param>
		/// <param name="stateCode">The scope state code.</param>
		/// <param name="internalId">The current submission id.  This submission (if it exists) is NOT considered when retrieving the next declaration number.</param>
		/// <returns>
		/// The next free declaration number.  Returns <c>1</c> if no declarations exist in the specified submission.
		/// </returns>
		int GetNextDeclarationNumber( string dataTemplateCode, string state, string stateCode, string internalId );

		/// <summary>
		/// Determines if the declaration number is considered valid in the current context.
		/// </summary>
		/// <param name="dataTemplateCode">The declaration type.</param>
		/// <param name="state">The scope state.</param>
		/// <param name="stateCode">The scope state code.</param>
		/// <param name="submissionId">The submission id corresponding to the current context (eg. the submission being exported)</param>
		/// <param name="startingDeclarationNumber">The declaration number to search with.</param>
		/// <param name="declarationCount">The number of declarations in the submission.</param>
		/// <returns>
		/// True if no gaps are present in declaration numbers; otherwise, false.
		/// </returns>
		bool IsDeclarationNumberValid( string dataTemplateCode, string state, string stateCode,
													string submissionId, int startingDeclarationNumber, int declarationCount );

		#endregion

		#region REFERENCE VALIDATION

		/// <summary>
		/// Determines if an entry exists with the specified declaration and entry numbers.
		/// </summary>
		/// <param name="state">The scope state.</param>
		/// <param name="stateCode">The scope state code.</param>
		/// <param name="declarationNumber">The number of the declaration that contains the entry.</param>
		/// <param name="entryNumber">The position number of the entry within the declaration.</param>
		/// <returns>
		/// True if an entry can be found for the specified reference; otherwise, false.
		/// </returns>
		bool ValidateReference( string state, string stateCode, int declarationNumber, int entryNumber );

		/// <summary>
		/// Determines if an entry exists with the specified internal Id.
		/// </summary>
		/// <param name="internalId">The id of the entry.</param>
		/// <returns>
		/// True if an entry can be found for the specified reference; otherwise, false.
		/// </returns>
		bool ValidateReference( string internalId );

		/// <summary>
		/// Evaluates a submission to see if the declaration numbers meet certain criteria.
		/// </summary>
		/// <param name="dataTemplateCode">The submission type.</param>
		/// <param name="state">The scope state.</param>
		/// <param name="stateCode">The scope state code.</param>
		/// <param name="submissionId">The submission id.</param>
		/// <param name="startingDeclarationNumber">The declaration number to start searching from.</param>
		/// <param name="declarationCount">The number of declarations to evaluate</param>
		/// <returns>
		/// The first gap in declaration numbers; or <c>null</c> if no gaps are present.
		/// </returns>
		int? ValidateDeclarationNumberGap( string dataTemplateCode, string state, string stateCode, string submissionId,
																int startingDeclarationNumber, int declarationCount );

		/// <summary>
		/// Determines if the entry (currently being validated) would be an update or cancel to something that already exists.
		/// </summary>
		/// <param name="entryId">The id of the entry (currently being validated).</param>
		/// <param name="state">The scope state.</param>
		/// <param name="stateCode">The scope state code.</param>
		/// <param name="declarationNumber">The declaration number that the specified entry is contained in.</param>
		/// <param name="entryNumber">The declaration-based number associated with the specfied entry.</param>
		/// <returns>
		/// True if the entry being validated is an update/cancellation of an existing entry; otherwise, false.
		/// </returns>
		bool HasBeenUpdated( string entryId, string state, string stateCode, int? declarationNumber, int? entryNumber );

		#endregion

		#region LOOKUP METHODS

		/// <summary>
		/// Returns a list of states based on the specified template type.
		/// </summary>
		/// <param name="templateCode">Template type of the declaration.</param>
		/// <returns>
		/// A list of LookupValues.
		/// </returns>
		IEnumerable<LookupValue> GetSubmissionStates( string templateCode );

		/// <summary>
		/// Returns a list of states base on the specified template type for entries.
		/// </summary>
		/// <param name="templateCode">Template type of the declaration for which to return entry states.</param>
		/// <returns>
		/// A list of LookupValues of states that are eligible for the current scope (based on defined filters).
		/// </returns>
		IEnumerable<LookupValue> GetEntryStates( string templateCode );

		#endregion

		#region HISTORY METHODS
		/// <summary>
		/// Returns a collection of submission filtered based on criteria.  Used for retrieving results during history selection.
		/// </summary>
		/// <param name="dataTemplate">The agreement</param>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <param name="statusFilter">The status.</param>
		/// <param name="states">The states.</param>
		/// <returns>
		/// The filtered collection of submissions.
		/// </returns>
		IEnumerable<StoredSubmission> GetSubmissionsForHistory( string dataTemplate, DateTime startDate, DateTime endDate, SubmissionHistoryStatusFilter statusFilter, IEnumerable<string> states );

		#endregion

		bool SubmissionExists( string internalId );
		bool EntryExists( string internalId );
		IEnumerable<string> GetEntryIdsInSubmission( string submissionId );
		StoredSubmission GetLastSubmissionForType( string dataTemplateCode, string state, string stateCode, string[] articleCode );
		string[] GetEntryIdsByReference( string state, string stateCode, int declarationNumber, int entryNumber );
		bool ValidateMultipleUpdateReferences( string internalId, IEnumerable<PR3Reference> references, string defaultState, string defaultStateCode,
																	  int? defaultDeclarationNumber, out List<StoredReference> duplicateReferences );
		string GetExistingAttachmentID( Stream stream );
		string SaveNewAttachment( Stream stream );
		bool RetrieveAttachment( string internalId, Stream stream );
		void UpdateAttachmentRefs( string internalId, IEnumerable<string> attachmentIds );
		void DeleteAttachmentRefCounts( string internalId );
		Version GetVersion();
		void SetVersion( Version version );
		bool HasReferenceOfType( IEnumerable<PR3Reference> references, string dataTemplateCode, string apArticle,
														 int? defaultDeclaration = null,
											string defaultState = null, string defaultStateCode = null );
		IEnumerable<UpdateQueryResult> GetEntryUpdateHistory( string entryId );
		IEnumerable<ReferenceQueryResult> GetEntriesThatReference( string entryId, string state, string stateCode, int? declarationNumber, int? entryNumber );
		IList<string> GetEntryIdsUpdatedBy(string[] entryIds);
		void DeleteStoredReferencesInEntries( string[] containingEntryIds );

		#region ATTACHMENT REFERENCE COUNTING METHODS
		/// <summary>
		/// Deletes the unused attachments.
		/// </summary>
		/// <remarks>
		/// Prior to the deletion, the database is commited.
		/// </remarks>
		void DeleteUnusedAttachments();

		/// <summary>
		/// Retrieves the attachment reference count.
		/// </summary>
		/// <param name="attachmentId">The attachment Id.</param>
		/// <returns></returns>
		IEnumerable<string> GetAttachmentRefs( string attachmentId );
		#endregion

		#region PROPERTIES

		/// <summary>
		/// Gets the full local filepath to the database.
		/// </summary>
		string DatabasePath { get; }
		/// <summary>
		/// Gets the name of the multiuser lock file.
		/// </summary>
		string LockFilename { get; }


		#endregion

		#endregion
	}
}
