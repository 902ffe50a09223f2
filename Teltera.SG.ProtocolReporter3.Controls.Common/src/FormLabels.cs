/*
 * Exposes each localized control text as a static string property whose name is also its resource
 * key. The resource manager is created on first access and then shared. Every property reads
 * through Get with the optional Culture, so changing Culture affects the next read of any label,
 * but not strings already read.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Labels and messages of the controls, read from FormLabels.resx (XAML reads them with x:Static).
    /// </summary>
    public static class FormLabels
    {
        /// <summary>
        /// Backing field for ResourceManager; it stays null until the first label is read.
        /// </summary>
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            // The base name must match the embedded FormLabels resources of this assembly; a wrong
            // name does not fail here but makes the first GetString throw
            // MissingManifestResourceException.
            get { return resourceMan ??= new ResourceManager("Teltera.SG.ProtocolReporter3.Controls.Common.FormLabels", typeof(FormLabels).Assembly); }
        }

        /// <summary>
        /// Null lets GetString use the thread's current UI culture; set it to read every label in
        /// one fixed language.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so Save =&gt; Get() looks up the
        /// key "Save". Renaming a property therefore changes its key, and a key absent from the
        /// resources returns null instead of throwing.
        /// </summary>
        private static string Get([CallerMemberName] string name = null)
        {
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>
        /// Each property reads the resources again on every access; nothing but the manager is
        /// cached.
        /// </summary>
        public static string APArticle => Get();
        public static string Add => Get();
        public static string AddExistingEntries => Get();
        public static string Address => Get();
        public static string AgencyExport => Get();
        public static string AgencyLookup => Get();
        public static string All => Get();
        public static string Change => Get();
        public static string ChangeLookupFile => Get();
        public static string ContributorLookup => Get();
        public static string CreateEmptySubmission => Get();
        public static string DataTemplate => Get();
        /// <summary>
        /// Names with underscores, such as DatabaseLock_Continue, are looked up exactly as written.
        /// </summary>
        public static string DatabaseLock_Continue => Get();
        public static string DatabaseLock_SelectNew => Get();
        public static string DateRange_Error => Get();
        public static string DeclarationNo => Get();
        public static string Delete => Get();
        public static string DeleteEntriesWithReference_GroupedNo => Get();
        public static string DeleteEntriesWithReference_GroupedYes => Get();
        public static string DoNotShowThisMessageAgain => Get();
        public static string DontSave => Get();
        public static string Edit => Get();
        public static string EditableLookupData => Get();
        public static string EntryNo => Get();
        public static string ExpandRibbon => Get();
        public static string ExportLookupFileSuccessWarning => Get();
        public static string Help => Get();
        public static string Involvement => Get();
        public static string ItemEditor => Get();
        public static string Latitude => Get();
        public static string LoadFromLookup_FailedParsing => Get();
        public static string LoadFromLookup_FailedParsing_Field => Get();
        public static string LoadFromLookup_FailedParsing_Value => Get();
        public static string LocalID => Get();
        public static string Longitude => Get();
        public static string LookupDataOverridesMessage => Get();
        public static string MinimizeRibbon => Get();
        public static string Open => Get();
        public static string OpenPrepareUpdateEntriesAssitant => Get();
        public static string Organization => Get();
        public static string PrepareUpdateEntries => Get();
        public static string Remove => Get();
        public static string RemoveLookupItem => Get();
        public static string RepairDatabase => Get();
        public static string Replace => Get();
        public static string Reset => Get();
        public static string Review => Get();
        public static string Save => Get();
        public static string SaveToLookup => Get();
        public static string SaveToLookupConfirmationMessage => Get();
        public static string SaveToLookupDuplicateWarning1 => Get();
        public static string SaveToLookupMessage => Get();
        public static string Search => Get();
        public static string SelectLookupData => Get();
        public static string SettingsManagement => Get();
        public static string Some => Get();
        public static string SqliteDatabaseFailedLoad_Cancel => Get();
        public static string SqliteDatabaseFailedLoad_OK => Get();
        public static string State => Get();
        public static string StateLookup => Get();
        public static string Status => Get();
        public static string Template => Get();
        public static string Title => Get();
        public static string TransferPackageExport => Get();
        public static string TransferPackageImportDataTemplateError => Get();
        public static string TransferPackageImportPackageError => Get();
        public static string UncheckAll => Get();
        public static string Uninstall => Get();
        public static string UseLookup => Get();
        public static string VoluntaryExtension => Get();
        public static string You => Get();
    }
}
