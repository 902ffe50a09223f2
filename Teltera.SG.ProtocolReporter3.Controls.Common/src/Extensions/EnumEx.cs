/*
 * Localizes enum values and encodes the workflow rules for entry and submission statuses.
 * Descriptions and tooltips come from the EnumDescriptions resources, under keys built from the
 * enum member name. Each lookup passes through GetResourceValue, which turns a blank key or a
 * resource failure into null. The status helpers are plain switches: IsReadOnly decides whether a
 * status can be edited, IsNextStatus gives the allowed moves from a status, and ToEntryStatus maps
 * a submission status onto the entry status of the same name.
 */
using System.Resources;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions {
    public static class EnumEx {

        /// <summary>
        /// A blank key and each of the three caught exceptions all give null, so callers cannot
        /// tell a missing entry from unavailable resources; GetString itself returns null for a key
        /// it does not hold.
        /// </summary>
        private static string GetResourceValue(ResourceManager mgr, string key) {
            if (string.IsNullOrWhiteSpace(key)) { return null; }
            try {
                return mgr.GetString(key);//safe
            }
            catch (InvalidOperationException) {
                return null;
            }
            catch (System.Resources.MissingManifestResourceException) {
                return null;
            }
            catch (System.Resources.MissingSatelliteAssemblyException) {
                return null;
            }
        }

        /// <summary>
        /// Tries the type-qualified key first, then the bare member name, so a shared text can be
        /// overridden for one enum type. Returns true only when one of the two lookups finds a
        /// value; otherwise the out value is null.
        /// </summary>
        public static bool TryGetLocalizedDescription(this System.Enum enumValue, out string localizedDescription) {
            var result = false;

            localizedDescription = null;
            if (enumValue == null) {
                return false;
            }

            // Without a resource manager nothing is looked up and the result stays false.
            if (EnumDescriptions.ResourceManager != null) {
                // For PR3EntryStatus.Draft the key is "PR3EntryStatus_Draft"; ToString gives
                // digits instead for a value that names no member.
                var typedKey = String.Format("{0}_{1}", enumValue.GetType().Name, enumValue.ToString());
                localizedDescription = GetResourceValue(EnumDescriptions.ResourceManager, typedKey);
                if (localizedDescription != null) {
                    result = true;
                }
                else {
                    // Fallback key, e.g. "Draft", which is shared by every enum with a member of
                    // that name.
                    localizedDescription = GetResourceValue(EnumDescriptions.ResourceManager, enumValue.ToString());
                    if (localizedDescription != null) {
                        result = true;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// The key "Tooltip_" plus the member name, e.g. "Tooltip_Draft", is not qualified by type,
        /// so same-named members of different enums share one tooltip.
        /// </summary>
        public static string GetTooltip(this System.Enum enumValue) {
            if (enumValue == null) {
                return null;
            }

            return GetResourceValue(EnumDescriptions.ResourceManager, "Tooltip_" + enumValue.ToString());
        }
        #region Status helpers
        /// <summary>
        /// Four statuses are editable: Draft, RevisionRequired and UpdateRequired through the case
        /// labels, and AgencyRevisionRequested through the default branch; any other value is
        /// read-only.
        /// </summary>
        public static bool IsReadOnly(this PR3EntryStatus status) {
            switch (status) {
                case PR3EntryStatus.Draft:
                case PR3EntryStatus.RevisionRequired:
                case PR3EntryStatus.UpdateRequired:
                    return false;
                default:
                    return status != PR3EntryStatus.AgencyRevisionRequested;
            }
        }

        public static bool IsUpdateRequired(this PR3EntryStatus status) {
            return status == PR3EntryStatus.UpdateRequired;
        }

        public static bool IsSRAReview(this PR3EntryStatus status) {
            return status == PR3EntryStatus.SRAReview;
        }

        public static bool IsReadyForSRA(this PR3EntryStatus status) {
            return status == PR3EntryStatus.ReadyForSRA;
        }

        public static bool IsReadyForAgency(this PR3EntryStatus status) {
            return status == PR3EntryStatus.ReadyForAgency;
        }

        /// <summary>
        /// Counts Updated as submitted, although IsEligibleForUpdate returns false for it.
        /// </summary>
        public static bool IsSubmitted(this PR3EntryStatus status) {
            return status == PR3EntryStatus.SubmittedToAgency ||
                   status == PR3EntryStatus.AcceptedByAgency ||
                   status == PR3EntryStatus.Updated;
        }

        public static bool IsSubmitted(this PR3SubmissionStatus status) {
            return status == PR3SubmissionStatus.AcceptedByAgency || status == PR3SubmissionStatus.SubmittedToAgency;
        }


        public static bool IsUpdated(this PR3EntryStatus status) {
            return status == PR3EntryStatus.Updated;
        }

        public static bool IsEligibleForUpdate(this PR3EntryStatus status) {
            return status == PR3EntryStatus.SubmittedToAgency || status == PR3EntryStatus.AcceptedByAgency;
        }

        /// <summary>
        /// Editable statuses may only move to ReadyForSRA or Cancelled. SRAReview either approves
        /// (ReadyForAgency) or sends back (RevisionRequired). From SubmittedToAgency on, Cancelled
        /// is no longer allowed, so IsNextStatus(SubmittedToAgency, Cancelled) is false. Statuses
        /// without a case, such as Cancelled and Updated, have no next status.
        /// </summary>
        public static bool IsNextStatus(this PR3EntryStatus current, PR3EntryStatus statusToTest) {
            switch (current) {
                case PR3EntryStatus.Draft:
                case PR3EntryStatus.RevisionRequired:
                case PR3EntryStatus.AgencyRevisionRequested:
                case PR3EntryStatus.UpdateRequired:
                    return (statusToTest == PR3EntryStatus.ReadyForSRA) ||
                           (statusToTest == PR3EntryStatus.Cancelled);
                case PR3EntryStatus.ReadyForSRA:
                    return (statusToTest == PR3EntryStatus.SRAReview) ||
                           (statusToTest == PR3EntryStatus.Cancelled);

                case PR3EntryStatus.SRAReview:
                    return (statusToTest == PR3EntryStatus.ReadyForAgency) ||
                           (statusToTest == PR3EntryStatus.RevisionRequired) ||
                           (statusToTest == PR3EntryStatus.Cancelled);

                case PR3EntryStatus.ReadyForAgency:
                    return (statusToTest == PR3EntryStatus.SubmittedToAgency) ||
                           (statusToTest == PR3EntryStatus.Cancelled);

                case PR3EntryStatus.SubmittedToAgency:
                    return (statusToTest == PR3EntryStatus.AgencyRevisionRequested) ||
                           (statusToTest == PR3EntryStatus.AcceptedByAgency) ||
                           (statusToTest == PR3EntryStatus.Updated);

                case PR3EntryStatus.AcceptedByAgency:
                    return (statusToTest == PR3EntryStatus.AgencyRevisionRequested) ||
                        (statusToTest == PR3EntryStatus.Updated);
                default:
                    return false;
            }
        }
        #endregion
        #region Submission
        /// <summary>
        /// Only the six same-named statuses are mapped; any other value gives null, which callers
        /// must handle.
        /// </summary>
        public static PR3EntryStatus? ToEntryStatus(this PR3SubmissionStatus status) {
            switch (status) {
                case PR3SubmissionStatus.Draft:
                    return PR3EntryStatus.Draft;
                case PR3SubmissionStatus.RevisionRequired:
                    return PR3EntryStatus.RevisionRequired;
                case PR3SubmissionStatus.ReadyForAgency:
                    return PR3EntryStatus.ReadyForAgency;
                case PR3SubmissionStatus.AgencyRevisionRequested:
                    return PR3EntryStatus.AgencyRevisionRequested;
                case PR3SubmissionStatus.SubmittedToAgency:
                    return PR3EntryStatus.SubmittedToAgency;
                case PR3SubmissionStatus.AcceptedByAgency:
                    return PR3EntryStatus.AcceptedByAgency;

                default:
                    return null;
            }
        }

        /// <summary>
        /// This table has no SRA steps and no Cancelled: editable statuses go straight to
        /// ReadyForAgency, which can still be sent back to RevisionRequired.
        /// </summary>
        public static bool IsNextStatus(this PR3SubmissionStatus current, PR3SubmissionStatus statusToTest) {
            switch (current) {
                case PR3SubmissionStatus.Draft:
                case PR3SubmissionStatus.RevisionRequired:
                case PR3SubmissionStatus.AgencyRevisionRequested:
                    return (statusToTest == PR3SubmissionStatus.ReadyForAgency);
                case PR3SubmissionStatus.ReadyForAgency:
                    return (statusToTest == PR3SubmissionStatus.SubmittedToAgency) ||
                           (statusToTest == PR3SubmissionStatus.RevisionRequired);
                case PR3SubmissionStatus.SubmittedToAgency:
                    return (statusToTest == PR3SubmissionStatus.AgencyRevisionRequested) ||
                           (statusToTest == PR3SubmissionStatus.AcceptedByAgency);
                case PR3SubmissionStatus.AcceptedByAgency:
                    return (statusToTest == PR3SubmissionStatus.AgencyRevisionRequested);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Editable in exactly the three statuses from which IsNextStatus allows a move to
        /// ReadyForAgency.
        /// </summary>
        public static bool IsReadOnly(this PR3SubmissionStatus status) {
            return status != PR3SubmissionStatus.Draft && status != PR3SubmissionStatus.RevisionRequired && status != PR3SubmissionStatus.AgencyRevisionRequested;
        }
        #endregion
    }
}
