/*
 * Keeps a shared registry of open entry and submission editor windows, keyed by each item's
 * internal ID, so that a request to open an item whose window is already registered focuses that
 * window instead of making a new one. The open methods check the registry first, then check that a
 * plugin exists for the item's data template, and only then create the editor, register it, show
 * it and hook its Closed event; closing removes the registration again. Static events broadcast
 * updates and deletions, and Initialize subscribes a reference data cache to them. A list of
 * pending entry IDs is pruned whenever a submission update contains those entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;

namespace Teltera.SG.ProtocolReporter3.Controls.Models {
    /// <summary>
    /// All state is static, so every caller in the application shares one registry and one pending
    /// list.
    /// </summary>
    public static class EditorWindowManager {
        /// <summary>
        /// IDs of entries added but not yet seen inside an updated submission. AddRange does not
        /// deduplicate, so an ID can appear more than once.
        /// </summary>
        private static List<string> pendingEntryAdditions = new List<string>();
        /// <summary>
        /// Entry and submission editors share this one dictionary, so lookups by ID do not depend
        /// on the editor type.
        /// </summary>
        private static Dictionary<string, Window> openWindows = new Dictionary<string, Window>();

        public static bool IsApplicationClosing = false;

        #region Entry related functions

        /// <summary>
        /// Opens an editor with the constructor's default modes and returns nothing. The duplicate
        /// check runs before the plugin check, so an already open item is just focused.
        /// </summary>
        public static void ViewEntry(Window opener, PR3Entry entry) {
            if (CheckForExistingWindow<EntryEditor>(entry.InternalID) != null) { return; }
            // IsInitialized is tested first so that Current is only read once the plugin manager
            // is set up.
            if (!PluginManager.IsInitialized || !PluginManager.Current.IsPluginAvailable(entry.DataTemplateCode)) { 
                Xceed.Wpf.Toolkit.MessageBox.Show(opener, string.Format(FormLabels.EntryPluginError, entry.DataTemplateCode), FormLabels.EntryEditor, MessageBoxButton.OK, MessageBoxImage.Error);
                return; 
            }

            var window = new EntryEditor(opener.Name, entry);
            // Registering under the ID lets later open calls find and focus this window, and
            // window_Closed removes the registration again.
            openWindows[entry.InternalID] = window;
            window.ShowWindow();
            window.Closed += window_Closed;
        }

        public static event Action<PR3Entry[]> EntryUpdated;
        /// <summary>
        /// Unlike EntryUpdated, this also passes the opener's name and whether editing is complete,
        /// so listeners can tell which window caused the update.
        /// </summary>
        public static event Action<string, bool, PR3Entry[]> EntryUpdated2; // openerName, isEditingComplete, entries
        public static event Action<string[]> EntryDeleted;
        public static event Action<string> EntryAbandoned;

        /// <summary>
        /// The null check makes raising with no subscribers a no-op.
        /// </summary>
        public static void TriggerEntryUpdated(params PR3Entry[] entries) {
            if (EntryUpdated != null) { EntryUpdated(entries); }
        }
        public static void TriggerEntryUpdated2(string openerName, bool isEditingComplete, params PR3Entry[] entries) {
            if (EntryUpdated2 != null) { EntryUpdated2(openerName, isEditingComplete, entries); }
        }
        public static void TriggerEntryDeleted(params string[] entryIds) {
            if (EntryDeleted != null) { EntryDeleted(entryIds); }
        }

        
        /// <summary>
        /// Returns the existing window if one is registered, null if no plugin handles the data
        /// template, or else the new editor. newEntry and readOnlyMode go straight to the editor's
        /// constructor.
        /// </summary>
        public static EntryEditor OpenEntryWindow(Window opener, PR3Entry entry, bool newEntry, bool readOnlyMode) {
            var windowExists = CheckForExistingWindow<EntryEditor>(entry.InternalID);
            if (windowExists != null) { return windowExists; }
            if (!PluginManager.Current.IsPluginAvailable(entry.DataTemplateCode)) {
                Xceed.Wpf.Toolkit.MessageBox.Show(opener, string.Format(FormLabels.EntryPluginError, entry.DataTemplateCode), FormLabels.EntryEditor, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            var window = new EntryEditor(opener.Name, entry, newEntry, readOnlyMode);
            openWindows[entry.InternalID] = window;
            window.ShowWindow();
            window.Closed += window_Closed;
            return window;
        }

        /// <summary>
        /// Loads the entry through a reader that is disposed right after the lookup. It returns
        /// null when the ID is not found, and always passes newEntry as false because the entry
        /// came from the repository.
        /// </summary>
        public static EntryEditor OpenEntryWindow(Window opener, string entryId, bool readOnlyMode) {
            var windowExists = CheckForExistingWindow<EntryEditor>(entryId);
            if (windowExists != null) { return windowExists; }
            PR3Entry entryItem = null;
            using (EntryReader entryReader = new EntryReader(DataRepository.Current)) {
                entryItem = entryReader.GetEntryById(entryId);
            }
            if (entryItem == null) { return null; }
           
            return OpenEntryWindow(opener, entryItem, false, readOnlyMode);
        }
        #endregion

        #region PendingEntryAdditions

        /// <summary>
        /// IDs are appended as given, with no check for duplicates.
        /// </summary>
        public static void AddPendingEntryAddition(params string[] entryIds) {
            pendingEntryAdditions.AddRange(entryIds);
        }

        public static void CancelPendingEntryAddition(params string[] entryIds) {
            // RemoveAll drops every occurrence of each given ID, duplicates included.
            pendingEntryAdditions.RemoveAll(id => entryIds.Contains(id));
        }

        public static bool IsPendingAddition(string entryId) {
            return pendingEntryAdditions.Contains(entryId);
        }

        #endregion

        #region Submission related functions

        /// <summary>
        /// Same flow as ViewEntry, but for submissions, using the submission error labels.
        /// </summary>
        public static void ViewSubmission(Window opener, PR3Submission submission) {
            if (CheckForExistingWindow<SubmissionEditor>(submission.InternalID) != null) { return; }
            if (!PluginManager.IsInitialized || !PluginManager.Current.IsPluginAvailable(submission.DataTemplateCode)) { 
                Xceed.Wpf.Toolkit.MessageBox.Show(opener, string.Format(FormLabels.SubmissionPluginError, submission.DataTemplateCode), FormLabels.SubmissionEditor, MessageBoxButton.OK, MessageBoxImage.Error);
                return; 
            }

            var window = new SubmissionEditor(opener.Name, submission);
            openWindows[submission.InternalID] = window;
            window.ShowWindow();
            window.Closed += window_Closed;
        }

        public static event Action<PR3Submission[]> SubmissionUpdated;
        public static event Action<string, bool, PR3Submission[]> SubmissionUpdated2; //openerName, isEditingComplete, submissions
        public static event Action<string[]> SubmissionDeleted;

        /// <summary>
        /// Before listeners are notified, pending IDs that now appear in the submissions are
        /// dropped. Example: with pending ["a","b"] and one submission whose declaration holds
        /// entry "a", the list becomes ["b"], so listeners already see the pruned list. The entries
        /// query is lazy and is enumerated again for each pending ID.
        /// </summary>
        public static void TriggerSubmissionUpdated(params PR3Submission[] submissions) {
            if (pendingEntryAdditions.Count > 0) {
                var entries = submissions.SelectMany(s => s.Declarations).SelectMany(d => d.Entries);
                pendingEntryAdditions.RemoveAll(id => entries.Any(e => e.InternalID == id));
            }
            if (SubmissionUpdated != null) { SubmissionUpdated(submissions); }
        }
        /// <summary>
        /// Prunes the pending list the same way as TriggerSubmissionUpdated, then raises the
        /// extended event with the opener name and completion flag.
        /// </summary>
        public static void TriggerSubmissionUpdated2(string openerName, bool isEditingComplete, params PR3Submission[] submissions) {
            if (pendingEntryAdditions.Count > 0) {
                var entries = submissions.SelectMany(s => s.Declarations).SelectMany(d => d.Entries);
                pendingEntryAdditions.RemoveAll(id => entries.Any(e => e.InternalID == id));
            }
            if (SubmissionUpdated2 != null) { SubmissionUpdated2(openerName, isEditingComplete, submissions); }
        }
        public static void TriggerSubmissionDeleted(params string[] submissionIds) {
            if (SubmissionDeleted != null) { SubmissionDeleted(submissionIds); }
        }

        
        public static SubmissionEditor OpenSubmissionWindow(Window opener, PR3Submission submission, bool newSubmission, bool readOnlyMode) {
            var windowExists = CheckForExistingWindow<SubmissionEditor>(submission.InternalID);
            if (windowExists != null) { return windowExists; }
            if (!PluginManager.Current.IsPluginAvailable(submission.DataTemplateCode)) {
                Xceed.Wpf.Toolkit.MessageBox.Show(opener, string.Format(FormLabels.SubmissionPluginError, submission.DataTemplateCode), FormLabels.SubmissionEditor, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            var window = new SubmissionEditor(opener.Name, submission, newSubmission, readOnlyMode);
            openWindows[submission.InternalID] = window;
            window.ShowWindow();
            window.Closed += window_Closed;
            return window;
        }

        /// <summary>
        /// Loads the submission by ID, returns null if it does not exist, and otherwise opens it as
        /// an existing, not new, submission.
        /// </summary>
        public static SubmissionEditor OpenSubmissionWindow(Window opener, string submissionId, bool readOnlyMode) {
            var windowExists = CheckForExistingWindow<SubmissionEditor>(submissionId);
            if (windowExists != null) { return windowExists; }
            PR3Submission submissionItem = null;
            using (var submissionReader = new SubmissionReader(DataRepository.Current)) {
                submissionItem = submissionReader.GetSubmissionById(submissionId);
            }
            if (submissionItem == null) { return null; }
            return OpenSubmissionWindow(opener, submissionItem, false, readOnlyMode);
        }
        #endregion

        /// <summary>
        /// Each call adds another set of subscriptions, so calling this twice would make the cache
        /// handle every event twice.
        /// </summary>
        public static void Initialize(ReferenceDataCache referenceResolver) {
            EntryUpdated += referenceResolver.EntryUpdated;
            EntryUpdated2 += referenceResolver.EntryUpdated2;
            SubmissionUpdated += referenceResolver.SubmissionUpdated;
            SubmissionUpdated2 += referenceResolver.SubmissionUpdated2;
            EntryDeleted += referenceResolver.EntryDeleted;
            SubmissionDeleted += referenceResolver.SubmissionDeleted;
        }

        /// <summary>
        /// Asks each registered editor to save its pending changes. A submission editor is handled
        /// and then skipped by continue, so the entry editor test is only reached for other
        /// windows.
        /// </summary>
        public static void SavePendingChangesOnMainWindowClosing() {
            foreach (var kvp in openWindows) {
                if (kvp.Value is SubmissionEditor) {
                    (kvp.Value as SubmissionEditor).SavePendingChangesOnMainWindowClosing();
                    continue;
                }
                if (kvp.Value is EntryEditor) {
                    (kvp.Value as EntryEditor).SavePendingChangesOnMainWindowClosing();
                }
            }
        }

        /// <summary>
        /// Has the side effect of focusing a found window. The as cast gives null when the
        /// registered window is not of type T, even though it was focused.
        /// </summary>
        public static T CheckForExistingWindow<T>(string internalId) where T : Window {
            if (openWindows.ContainsKey(internalId)) {
                FocusWindow(internalId);
                return openWindows[internalId] as T;
            }
            return null;
        }

        /// <summary>
        /// The sender is the window rather than its ID, so the key is found by a reverse search
        /// over the values. It is null if the window is no longer registered.
        /// </summary>
        private static void window_Closed(object sender, EventArgs e) {
            var window = sender as Window;
            if (window == null) { return; }
            var key = openWindows.Where(kvp => kvp.Value == window).Select(kvp => kvp.Key).FirstOrDefault();
            if (key != null && openWindows.ContainsKey(key)) { openWindows.Remove(key); }
            //some clean up
            var ew = sender as EntryEditor;
            // EntryAbandoned fires only for entry editors that were never saved and only when
            // someone subscribes. The key passed may be null.
            if (ew != null && !ew.WasSaved && EntryAbandoned != null) {
                EntryAbandoned(key);
            }
            // Detaching the handler stops the closed window from staying referenced through the
            // static event hookup.
            window.Closed -= window_Closed;
        }

        /// <summary>
        /// Does nothing for unknown IDs. A minimized window is restored first so that focusing it
        /// brings it into view.
        /// </summary>
        public static void FocusWindow(string internalId) {
            if (openWindows.ContainsKey(internalId)) {
                var win = openWindows[internalId];
                if (win.WindowState == WindowState.Minimized) { win.WindowState = WindowState.Normal; }
                win.Focus();
            }
        }

        /// <summary>
        /// Close raises Closed, and window_Closed then removes the registry entry for any window
        /// opened here.
        /// </summary>
        public static void CloseOpenedWindow(string internalId) {
            if (openWindows.ContainsKey(internalId)) {
                var win = openWindows[internalId];
                win.Close();
            }
        }

        /// <summary>
        /// True when the registry holds any non-null window.
        /// </summary>
        public static bool HasOpenWindows {
            get { return openWindows.Any(w => w.Value != null); }
        }

        /// <summary>
        /// Stops at the first editor whose model reports changes. Each editor's DataContext is cast
        /// to its matching model type before HasChanges is called.
        /// </summary>
        public static bool HasOpenWindowsWithPendingChanges {
            get {
                var hasChanges = false;
                foreach (var kvp in openWindows) {
                    if (kvp.Value is SubmissionEditor) {
                        if (!((kvp.Value as SubmissionEditor).DataContext as SubmissionEditorModel).HasChanges()) { continue; }
                        hasChanges = true;
                        break;
                    }
                    if (kvp.Value is EntryEditor && ((kvp.Value as EntryEditor).DataContext as EntryEditorModel).HasChanges()) {
                        hasChanges = true;
                        break;
                    }
                }
                return hasChanges;
            }
        }

        public static event Action RestartRequested;

        /// <summary>
        /// Only raises RestartRequested, so nothing happens when there are no subscribers.
        /// </summary>
        public static void Restart() {
            if (RestartRequested != null) { RestartRequested(); }

        }

        /// <summary>
        /// Restarts at once only on Yes (the "now" button). Any other answer leaves things as they
        /// are.
        /// </summary>
        public static void PromptForRestart(Window parent) {
            if (CustomConfirmationBox.Show(parent, FormLabels.RestartRequiredMessage,
                FormLabels.RestartRequired_Caption, MessageBoxButton.YesNo, FormLabels.RestartRequired_Now, FormLabels.RestartRequired_Later, null, null) == MessageBoxResult.Yes) {
                Restart();
            }
        }
    }
}
