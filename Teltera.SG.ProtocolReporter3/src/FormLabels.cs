/*
 * Every label is a read-only static property whose getter calls Get with no argument. The compiler
 * then fills the [CallerMemberName] parameter with the property's own name, and that name is the
 * resource key. Reading FormLabels.Draft therefore returns ResourceManager.GetString("Draft"),
 * looked up again on each read in the current UI culture. A renamed property reads a different
 * key, and a key missing from the resources yields null rather than an exception.
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace Teltera.SG.ProtocolReporter3
{
    /// <summary>
    /// Labels and messages of the program, read from FormLabels.resx.
    /// </summary>
    public static class FormLabels
    {
        /// <summary>
        /// The base name must equal the manifest name of the embedded FormLabels resources in this
        /// assembly; otherwise each read throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager("Teltera.SG.ProtocolReporter3.FormLabels", typeof(FormLabels).Assembly);

        /// <summary>
        /// Callers never pass name; passing one explicitly would read that key instead of the
        /// calling property's.
        /// </summary>
        private static string Get([CallerMemberName] string name = null)
        {
            return ResourceManager.GetString(name);
        }

        /// <summary>
        /// Many status labels have Entries and Submissions variants, and each variant is a separate
        /// key.
        /// </summary>
        public static string AcceptedByAgency => Get();
        public static string AcceptedByAgencyEntries => Get();
        public static string AcceptedByAgencySubmissions => Get();
        public static string ActionRequired => Get();
        public static string ActionRequiredEntries => Get();
        public static string ActionRequiredSubmissions => Get();
        public static string AgencyLookupFileMissingWarning => Get();
        public static string AgencyLookupLoadFailedWarning => Get();
        public static string AllEntries => Get();
        public static string AllSubmissions => Get();
        public static string BulkEntryStatusChange => Get();
        /// <summary>
        /// Underscores and suffixes are part of the key, so BulkEntryStatusChange_Success reads the
        /// resource with exactly that name.
        /// </summary>
        public static string BulkEntryStatusChange_Success => Get();
        public static string BulkEntryTypeChange => Get();
        public static string BulkEntryType_Success => Get();
        public static string BulkSubmissionStatusChange => Get();
        public static string BulkSubmissionStatusChange_Success => Get();
        public static string Cancelled => Get();
        public static string ContributorLookupLoadFailedWarning => Get();
        public static string ContributorMode => Get();
        public static string DatabaseLocationChangedStartup => Get();
        public static string DatabaseLock_LockFound => Get();
        public static string DatabaseLock_LockFoundWithUser => Get();
        public static string DatabaseLock_LockNotDeleted => Get();
        public static string DatabaseLocked => Get();
        public static string DeleteEntriesCaption => Get();
        public static string DeleteEntriesMessage => Get();
        public static string DeleteEntriesWithRef_GroupedMessage => Get();
        public static string DeleteEntryCaption => Get();
        /// <summary>
        /// The trailing 1 is part of the key as well.
        /// </summary>
        public static string DeleteEntryWithRef_GroupedMessage1 => Get();
        public static string DeleteSubmissionsCaption => Get();
        public static string DeleteSubmissionsMessage => Get();
        public static string Draft => Get();
        public static string DraftEntries => Get();
        public static string DraftSubmissions => Get();
        public static string Edit => Get();
        public static string EditEntries => Get();
        public static string EditLargeNumberOfEntries => Get();
        public static string EditLargeNumberOfSubmissions => Get();
        public static string EditSubmissions => Get();
        public static string InternalLookupLoadFailedWarning => Get();
        /// <summary>
        /// The LogDebug_ and LogInfo_ prefixes are only part of the key names; these entries are
        /// read like every other label.
        /// </summary>
        public static string LogDebug_TestForDatabaseLock => Get();
        public static string LogInfo_DeleteDatabaseLockFailed => Get();
        public static string LogInfo_SelectNewDatabase => Get();
        public static string LogInfo_UserChooseToCancelInResponseToDatabaseLock => Get();
        public static string LogInfo_UserChooseToOverrideDatabaseLock => Get();
        public static string LogInfo_UserChooseToSelectNewDatabase => Get();
        public static string LogInfo_UsingDefaultDatabaseLocation => Get();
        public static string MissingTemplateWarning => Get();
        public static string OpenEntriesOrSubmissions => Get();
        public static string PendingTransfer => Get();
        public static string PendingTransferEntries => Get();
        public static string PendingTransferSubmissions => Get();
        public static string PluginInit_Error => Get();
        public static string PluginLoadError => Get();
        public static string PluginLoadUnsupported => Get();
        public static string Processed => Get();
        public static string ProcessedEntries => Get();
        public static string ProcessedSubmissions => Get();
        /// <summary>
        /// MainWindow uses this as the caption of its prompt about unsaved changes.
        /// </summary>
        public static string ProtocolReporter3 => Get();
        public static string ReadyForAgency => Get();
        public static string ReadyForAgencyEntries => Get();
        public static string ReadyForAgencySubmissions => Get();
        public static string ReadyForSRA => Get();
        public static string ReadyForSRAEntries => Get();
        public static string RevisionRequired => Get();
        public static string RevisionRequiredEntries => Get();
        public static string RevisionRequiredSubmissions => Get();
        public static string SRAMode => Get();
        public static string SRAReview => Get();
        public static string SRAReviewEntries => Get();
        /// <summary>
        /// This is the message of that prompt, shown when editors still hold unsaved changes.
        /// </summary>
        public static string SavePendingChanges => Get();
        public static string Search => Get();
        public static string SearchError => Get();
        public static string SelectedEntryDetails => Get();
        public static string SelectedSubmissionDetails => Get();
        public static string SqliteDatabaseFailedLoad => Get();
        public static string StateLookupLoadFailedWarning => Get();
        public static string SubmittedToAgency => Get();
        public static string SubmittedToAgencyEntries => Get();
        public static string SubmittedToAgencySubmissions => Get();
        public static string UpdateRequired => Get();
        public static string UpdateRequiredEntries => Get();
        public static string Updated => Get();
    }
}
