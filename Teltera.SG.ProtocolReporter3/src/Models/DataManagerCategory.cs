/*
 * Sorts declaration entries and submissions by status into fixed trees of categories, and hands
 * out each tree's roots through ContributorCategories or SRACategories. A root loads every entry
 * or submission header from the current DataRepository. Each child narrows its parent's list with
 * its own Filter, so during Refresh data moves down one level at a time. Every node also carries
 * action flags, a highlight rule checked against its parent's list, and an optional visibility
 * rule. The roots are static and shared, so cached data, expansion and selection carry over
 * between callers. Initialize must run first so that every child has its Parent before Refresh or
 * IsHighlighted reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Models
{
    /// <summary>
    /// Each instance is one node in a category tree. It raises change notifications through
    /// OnPropertyChanged so that listeners see new counts, visibility and highlight state after a
    /// Refresh.
    /// </summary>
    public class DataManagerCategory : PropertyChangeBase
    {
        #region Private Methods

        /// <summary>
        /// Contributor Action Required node for entries. It keeps Draft, UpdateRequired,
        /// RevisionRequired and AgencyRevisionRequested entries, and its three children split exactly that set, so
        /// their counts add up to this node's count. It starts selected.
        /// </summary>
        private static DataManagerCategory ContributorEntryActionRequired()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.ActionRequired,
                HeaderName = FormLabels.ActionRequiredEntries,
                DataType = DeclarationDataType.Entry,                
                Filter = new Func<IDeclarationData, bool>(e => _contributor_action_statuses.Contains(((PR3Entry)e).Status)),
                IsExpanded = false,
                IsSelected = true,
                CanMarkReadyForSRA = true,
                CanCreateTransferPackage = false,                
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {
                        // Leaves set no HighlightedPredicate, so the default getter makes their
                        // IsHighlighted always false.
                        Name = FormLabels.Draft,
                        HeaderName = FormLabels.DraftEntries,
                        DataType = DeclarationDataType.Entry,
                        CanMarkReadyForSRA = true,
                        CanCreateTransferPackage = false,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.Draft)
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.UpdateRequired,
                        HeaderName = FormLabels.UpdateRequiredEntries,
                        DataType = DeclarationDataType.Entry,
                        CanMarkReadyForSRA = true,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.UpdateRequired)
                    },
                    new DataManagerCategory {            
                        Name = FormLabels.RevisionRequired,
                        HeaderName = FormLabels.RevisionRequiredEntries,
                        DataType = DeclarationDataType.Entry,
                        CanMarkReadyForSRA = true,
                        Filter = new Func<IDeclarationData, bool>(e => _revision_entry_statuses.Contains(((PR3Entry)e).Status))
                    }
                },
            };
        }

        /// <summary>
        /// Contributor Pending Transfer node for entries. It holds only ReadyForSRA entries and is
        /// the only contributor entry branch that allows creating a transfer package.
        /// </summary>
        private static DataManagerCategory ContributorEntryPendingTransfer()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.PendingTransfer,
                HeaderName = FormLabels.PendingTransferEntries,
                DataType = DeclarationDataType.Entry,
                Filter = new Func<IDeclarationData, bool>(e => _contributor_pending_statuses.Contains(((PR3Entry)e).Status)),
                IsExpanded = false,
                CanCreateTransferPackage = true,
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o)) && !parentData.Any(m=>_contributor_action_statuses.Contains(((PR3Entry)m).Status))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        // The only child uses the same single status as its parent's filter, so it
                        // always shows the same count as Pending Transfer.
                        Name = FormLabels.ReadyForSRA,
                        HeaderName = FormLabels.ReadyForSRAEntries,
                        DataType = DeclarationDataType.Entry,
                        CanCreateTransferPackage = true,
						Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.ReadyForSRA)
                    }
                },
            };
        }


        /// <summary>
        /// Contributor Processed node for entries. It covers six statuses, from SRAReview through
        /// Updated, and gives each its own child. It sets no HighlightedPredicate, so this branch
        /// is never highlighted.
        /// </summary>
        private static DataManagerCategory ContributorEntryProcessed()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.Processed,
                HeaderName = FormLabels.ProcessedEntries,
                DataType = DeclarationDataType.Entry,                
                Filter = new Func<IDeclarationData, bool>(e => _contributor_processed_statuses.Contains(((PR3Entry)e).Status)),
                IsExpanded = false,

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        // SRAReview sits here on the contributor side but under Action Required in
                        // the SRA entry tree, so the same entry lands in different branches
                        // depending on which tree is shown.
                        Name = FormLabels.SRAReview,
                        HeaderName = FormLabels.SRAReviewEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.SRAReview)
                    },

                    new DataManagerCategory {                            
                        Name = FormLabels.ReadyForAgency,
                        HeaderName = FormLabels.ReadyForAgencyEntries ,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.ReadyForAgency)
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.SubmittedToAgency,
                        HeaderName = FormLabels.SubmittedToAgencyEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.SubmittedToAgency)
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.AcceptedByAgency,
                        HeaderName = FormLabels.AcceptedByAgencyEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.AcceptedByAgency)
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.Updated,
                        HeaderName = FormLabels.Updated,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.Updated)
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.Cancelled,
                        HeaderName = FormLabels.Cancelled,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.Cancelled)
                    }
                },
            };
        }

        /// <summary>
        /// Contributor Action Required node for submissions. It uses _sra_action_sub_statuses, so
        /// it matches Draft, RevisionRequired and AgencyRevisionRequested submissions, the same set as
        /// SraSubmissionActionRequired.
        /// </summary>
        private static DataManagerCategory ContributorSubmissionActionRequired()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.ActionRequired,
                HeaderName = FormLabels.ActionRequiredSubmissions,
                DataType = DeclarationDataType.Submission,                
                
                Filter = new Func<IDeclarationData, bool>(e => _sra_action_sub_statuses.Contains(((PR3Submission)e).Status)),
                IsExpanded = false,
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        // Both leaves allow marking a submission ready for agency. The Revision
                        // Required leaf filters on _revision_sub_statuses, which also holds
                        // AgencyRevisionRequested, so Draft plus Revision Required together cover the parent's
                        // three statuses exactly.
                        Name = FormLabels.Draft,
                        HeaderName = FormLabels.DraftSubmissions,
                        DataType = DeclarationDataType.Submission,
                        CanMarkSubmissionReadyForAgency = true,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.Draft)
                    },
                    new DataManagerCategory {                             
                        Name = FormLabels.RevisionRequired,
                        HeaderName = FormLabels.RevisionRequiredSubmissions,
                        DataType = DeclarationDataType.Submission,
                        CanMarkSubmissionReadyForAgency = true,
                        Filter = new Func<IDeclarationData, bool>(e => _revision_sub_statuses.Contains(((PR3Submission)e).Status))
                    }
                },
            };
        }

        /// <summary>
        /// Pending Transfer for submissions holds only ReadyForAgency submissions. As with entries,
        /// it is highlighted only when no submission in the parent list is in an action status. For
        /// example, one ReadyForAgency submission and one Draft give false.
        /// </summary>
        private static DataManagerCategory ContributorSubmissionPendingTransfer()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.PendingTransfer,
                HeaderName = FormLabels.PendingTransferSubmissions,
                DataType = DeclarationDataType.Submission,
                Filter = new Func<IDeclarationData, bool>(e => _sra_pending_sub_statuses.Contains(((PR3Submission)e).Status)),
                IsExpanded = false,
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o)) && !parentData.Any(m => _sra_action_sub_statuses.Contains(((PR3Submission)m).Status))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
						Name = FormLabels.ReadyForAgency,
						HeaderName = FormLabels.ReadyForAgencySubmissions,
                        DataType = DeclarationDataType.Submission,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.ReadyForAgency)
                    }
                },
            };
        }

        /// <summary>
        /// Processed submissions are those SubmittedToAgency or AcceptedByAgency, one child each.
        /// With no HighlightedPredicate, this branch is never highlighted.
        /// </summary>
        private static DataManagerCategory ContributorSubmissionProcessed()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.Processed,
                HeaderName = FormLabels.ProcessedSubmissions,
                DataType = DeclarationDataType.Submission,
                Filter = new Func<IDeclarationData, bool>(e => _sra_processed_sub_statuses.Contains(((PR3Submission)e).Status)),
                IsExpanded = false,

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                                                        
                        Name = FormLabels.SubmittedToAgency,
                        HeaderName = FormLabels.SubmittedToAgencySubmissions,
                        DataType = DeclarationDataType.Submission,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.SubmittedToAgency)
                    },
                    new DataManagerCategory {                                                        
                        Name = FormLabels.AcceptedByAgency,
                        HeaderName = FormLabels.AcceptedByAgencySubmissions,
                        DataType = DeclarationDataType.Submission,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.AcceptedByAgency)
                    }
                },
            };
        }


        /// <summary>
        /// Built the same way as the contributor Action Required node for submissions. Separate
        /// instances are required because each node stores one Parent and one cached list; a shared
        /// child would have its Parent overwritten by whichever tree ran Initialize last.
        /// </summary>
        private static DataManagerCategory SraSubmissionActionRequired()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.ActionRequired,
                HeaderName = FormLabels.ActionRequiredSubmissions,
                DataType = DeclarationDataType.Submission,
                Filter = new Func<IDeclarationData, bool>(e => _sra_action_sub_statuses.Contains(((PR3Submission)e).Status)),
                IsExpanded = false,
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        Name = FormLabels.Draft,
                        HeaderName = FormLabels.DraftSubmissions,
                        DataType = DeclarationDataType.Submission,
                        CanMarkSubmissionReadyForAgency = true,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.Draft)
                    },
                    new DataManagerCategory {            
                        Name = FormLabels.RevisionRequired,
                        HeaderName = FormLabels.RevisionRequiredSubmissions,
                        DataType = DeclarationDataType.Submission,
                        CanMarkSubmissionReadyForAgency = true,
                        Filter = new Func<IDeclarationData, bool>(e => _revision_sub_statuses.Contains(((PR3Submission)e).Status))
                    }
                },
            };
        }

        /// <summary>
        /// Same filter and highlight rule as the contributor submission Pending Transfer node, kept
        /// as its own instance for the SRA tree.
        /// </summary>
        private static DataManagerCategory SraSubmissionPendingTransfer()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.PendingTransfer,
                HeaderName = FormLabels.PendingTransferSubmissions,
                DataType = DeclarationDataType.Submission,
                Filter = new Func<IDeclarationData, bool>(e => _sra_pending_sub_statuses.Contains(((PR3Submission)e).Status)),
                IsExpanded = false,
				HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData,bool>, bool>((parentData, filter)=> parentData.Any(o=>filter(o))  && !parentData.Any(m=>_sra_action_sub_statuses.Contains(((PR3Submission)m).Status))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                             
                        Name = FormLabels.ReadyForAgency,
                        HeaderName = FormLabels.ReadyForAgencySubmissions,
                        DataType = DeclarationDataType.Submission,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.ReadyForAgency)
                    }
                },
            };
        }

        /// <summary>
        /// Same two processed statuses and children as the contributor submission Processed node.
        /// </summary>
        private static DataManagerCategory SraSubmissionProcessed()
        {
            return new DataManagerCategory
            {
                Name =FormLabels.Processed,
                HeaderName = FormLabels.ProcessedSubmissions,
                DataType = DeclarationDataType.Submission,
                Filter = new Func<IDeclarationData, bool>(e => _sra_processed_sub_statuses.Contains(((PR3Submission)e).Status)),
                IsExpanded = false,

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        Name = FormLabels.SubmittedToAgency,
                        HeaderName = FormLabels.SubmittedToAgencySubmissions,
                        DataType = DeclarationDataType.Submission,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.SubmittedToAgency)
                    },
                    new DataManagerCategory {                                    
                        Name = FormLabels.AcceptedByAgency,
                        HeaderName = FormLabels.AcceptedByAgencySubmissions,
                        DataType = DeclarationDataType.Submission,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Submission)e).Status == PR3SubmissionStatus.AcceptedByAgency)
                    }
                },
            };
        }


        /// <summary>
        /// SRA Action Required node for entries. It keeps six statuses, adding ReadyForSRA and
        /// SRAReview to the contributor set, and its five children split them with no overlap.
        /// CanMarkReadyForSRA is false here, so that action is offered only on the leaves that set
        /// it.
        /// </summary>
        private static DataManagerCategory SraEntryActionRequired()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.ActionRequired,
                HeaderName = FormLabels.ActionRequiredEntries,
                DataType = DeclarationDataType.Entry,                
                Filter = new Func<IDeclarationData, bool>(e => _sra_action_statuses.Contains(((PR3Entry)e).Status)),
                IsExpanded = false,
                CanMarkReadyForSRA = false,
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        // Among these leaves, Draft, Update Required and Revision Required allow
                        // marking ready for SRA. ReadyForSRA carries no action flag, and SRAReview
                        // alone sets CanMarkEntryReadyForAgency.
                        Name = FormLabels.Draft,
                        HeaderName = FormLabels.DraftEntries,
                        DataType = DeclarationDataType.Entry,
                        CanMarkReadyForSRA = true,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.Draft)
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.UpdateRequired,
                        HeaderName = FormLabels.UpdateRequiredEntries,
                        DataType = DeclarationDataType.Entry,
                        CanMarkReadyForSRA = true,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.UpdateRequired)
                    },
                    new DataManagerCategory {                             
                        Name = FormLabels.RevisionRequired,
                        HeaderName = FormLabels.RevisionRequiredEntries,
                        DataType = DeclarationDataType.Entry,
                        CanMarkReadyForSRA = true,
                        Filter = new Func<IDeclarationData, bool>(e => _revision_entry_statuses.Contains(((PR3Entry)e).Status))
                    },
                    new DataManagerCategory {                            
                        Name = FormLabels.ReadyForSRA,
                        HeaderName = FormLabels.ReadyForSRAEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.ReadyForSRA)
                    },
                   new DataManagerCategory {                            
                        Name = FormLabels.SRAReview,
                        HeaderName = FormLabels.SRAReviewEntries,
                        DataType = DeclarationDataType.Entry,
						CanMarkEntryReadyForAgency = true,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.SRAReview)
                    }
                },
            };
        }

        /// <summary>
        /// SRA Pending Transfer node for entries. It holds only ReadyForAgency entries, and its
        /// highlight is held back while any of the six SRA action statuses is present. Unlike the
        /// contributor node, it does not set CanCreateTransferPackage.
        /// </summary>
        private static DataManagerCategory SraEntryPendingTransfer()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.PendingTransfer,
                HeaderName = FormLabels.PendingTransferEntries,
                DataType = DeclarationDataType.Entry,
                Filter = new Func<IDeclarationData, bool>(e => _sra_pending_statuses.Contains(((PR3Entry)e).Status)),
                IsExpanded = false,
                HighlightedPredicate = new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((parentData, filter) => parentData.Any(o => filter(o)) && !parentData.Any(m=> _sra_action_statuses.Contains(((PR3Entry)m).Status))),

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                            
                        Name = FormLabels.ReadyForAgency,
                        HeaderName = FormLabels.ReadyForAgencyEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.ReadyForAgency)
                    }
                },
            };
        }

        /// <summary>
        /// SRA Processed node for entries covers four statuses. SRAReview and ReadyForAgency are
        /// missing here because this tree places them under Action Required and Pending Transfer.
        /// </summary>
        private static DataManagerCategory SraEntryProcessed()
        {
            return new DataManagerCategory
            {
                Name = FormLabels.Processed,
                HeaderName = FormLabels.ProcessedEntries,
                DataType = DeclarationDataType.Entry,
                Filter = new Func<IDeclarationData, bool>(e => _sra_processed_statuses.Contains(((PR3Entry)e).Status)),
                IsExpanded = false,

                Categories = new List<DataManagerCategory>() { 
                    new DataManagerCategory {                                                        
                        Name = FormLabels.SubmittedToAgency,
                        HeaderName = FormLabels.SubmittedToAgencyEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.SubmittedToAgency)
                    },
                    new DataManagerCategory {                                                        
                        Name =FormLabels.AcceptedByAgency,
                        HeaderName = FormLabels.AcceptedByAgencyEntries,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.AcceptedByAgency)
                    },
                    new DataManagerCategory {                                                        
                        Name = FormLabels.Updated,
                        HeaderName = FormLabels.Updated,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.Updated)
                    },
                    new DataManagerCategory {                                                        
                        Name = FormLabels.Cancelled,
                        HeaderName = FormLabels.Cancelled,
                        DataType = DeclarationDataType.Entry,
                        Filter = new Func<IDeclarationData, bool>(e => ((PR3Entry)e).Status == PR3EntryStatus.Cancelled)
                    }
                },
            };
        }
        #endregion

        #region Lists for Entry/Submission Types
        /// <summary>
        /// Contributor entry status groups. Each array backs one top-level filter, and the action
        /// array also feeds the Pending Transfer highlight test. The three arrays share no status,
        /// so an entry falls under at most one top-level branch. An entry whose status is in none
        /// of them is counted only by the All Entries root.
        /// </summary>
        private static readonly PR3EntryStatus[] _contributor_action_statuses = { PR3EntryStatus.Draft, PR3EntryStatus.UpdateRequired, PR3EntryStatus.RevisionRequired, PR3EntryStatus.AgencyRevisionRequested };
        private static readonly PR3EntryStatus[] _contributor_pending_statuses = { PR3EntryStatus.ReadyForSRA };
        private static readonly PR3EntryStatus[] _contributor_processed_statuses = { PR3EntryStatus.SRAReview, PR3EntryStatus.ReadyForAgency, PR3EntryStatus.SubmittedToAgency, PR3EntryStatus.Cancelled, PR3EntryStatus.AcceptedByAgency, PR3EntryStatus.Updated };

        /// <summary>
        /// Used by the Revision Required leaves of both entry trees. Both statuses are also in each
        /// tree's action array, so these leaves never hold items outside their parent.
        /// </summary>
        private static readonly PR3EntryStatus[] _revision_entry_statuses = {  PR3EntryStatus.RevisionRequired, PR3EntryStatus.AgencyRevisionRequested };

        /// <summary>
        /// Contributor entry root. With Filter left null, the Filter getter yields an always-true
        /// delegate, so Refresh keeps every header it loads. Static initializers run in textual
        /// order, but the filter lambdas read the status arrays only when invoked, so arrays
        /// declared further down are already set by then.
        /// </summary>
        private static DataManagerCategory CONTRIBUTOR_ENTRY_VIEWS = new DataManagerCategory
        {
            Name = FormLabels.AllEntries,
            HeaderName = FormLabels.AllEntries,
            DataType = DeclarationDataType.Entry,      
            Filter = null,
            IsExpanded = true,
            CanMarkReadyForSRA = false,
            Categories = new List<DataManagerCategory>(){ 
                ContributorEntryActionRequired(),                
                ContributorEntryPendingTransfer(),
                ContributorEntryProcessed()
            }
        };

        /// <summary>
        /// Public static field holding the same instance that ContributorCategories returns. Its
        /// VisiblePredicate reads Data, which refreshes the node while nothing is cached, so
        /// checking Visible can trigger a repository load. A node with no submissions is hidden.
        /// </summary>
        public static DataManagerCategory CONTRIBUTOR_SUBMISSION_VIEWS = new DataManagerCategory
        {
            Name = FormLabels.AllSubmissions,
            HeaderName = FormLabels.AllSubmissions,
            DataType = DeclarationDataType.Submission,                  
            Filter = null,
            IsExpanded = true,
            VisiblePredicate = new Func<DataManagerCategory, bool>(dmc => dmc.Data != null && dmc.Data.Any()), //only show submission view if there are submissions
			Categories = new List<DataManagerCategory>() { 
                ContributorSubmissionActionRequired(),               
                ContributorSubmissionPendingTransfer(),
                ContributorSubmissionProcessed()
            }
        };

        /// <summary>
        /// Submission status groups shared by both trees. The three arrays are disjoint, and the
        /// action array also holds back the Pending Transfer highlight.
        /// </summary>
        private static readonly PR3SubmissionStatus[] _sra_action_sub_statuses = { PR3SubmissionStatus.Draft, PR3SubmissionStatus.RevisionRequired, PR3SubmissionStatus.AgencyRevisionRequested };
        private static readonly PR3SubmissionStatus[] _sra_pending_sub_statuses = { PR3SubmissionStatus.ReadyForAgency };
        private static readonly PR3SubmissionStatus[] _sra_processed_sub_statuses = { PR3SubmissionStatus.SubmittedToAgency, PR3SubmissionStatus.AcceptedByAgency };

        /// <summary>
        /// Holds AgencyRevisionRequested as well as RevisionRequired, so the Revision Required submission
        /// leaves list AgencyRevisionRequested submissions too.
        /// </summary>
        private static readonly PR3SubmissionStatus[] _revision_sub_statuses = {  PR3SubmissionStatus.AgencyRevisionRequested, PR3SubmissionStatus.RevisionRequired };
        /// <summary>
        /// SRA submission root. It has no VisiblePredicate, so Visible is always true, even with no
        /// submissions.
        /// </summary>
        public static DataManagerCategory SRA_SUBMISSION_VIEWS = new DataManagerCategory
        {
            Name = FormLabels.AllSubmissions,
            HeaderName = FormLabels.AllSubmissions,
            DataType = DeclarationDataType.Submission,      
            Filter = null,
            IsExpanded = true,
            Categories = new List<DataManagerCategory>(){ 
                SraSubmissionActionRequired(),                
                SraSubmissionPendingTransfer(),
                SraSubmissionProcessed()
            }
        };

        /// <summary>
        /// SRA entry status groups, also disjoint. ReadyForSRA and SRAReview count as needing
        /// action here, whereas the contributor arrays place them under pending and processed.
        /// </summary>
        private static readonly PR3EntryStatus[] _sra_action_statuses = { PR3EntryStatus.Draft, PR3EntryStatus.UpdateRequired, PR3EntryStatus.RevisionRequired, PR3EntryStatus.AgencyRevisionRequested, PR3EntryStatus.ReadyForSRA, PR3EntryStatus.SRAReview };
        private static readonly PR3EntryStatus[] _sra_pending_statuses = { PR3EntryStatus.ReadyForAgency };
        private static readonly PR3EntryStatus[] _sra_processed_statuses = { PR3EntryStatus.SubmittedToAgency, PR3EntryStatus.Cancelled, PR3EntryStatus.AcceptedByAgency, PR3EntryStatus.Updated };
       
        /// <summary>
        /// SRA entry root. It starts expanded and selected, and its null Filter keeps every loaded
        /// header.
        /// </summary>
        private static DataManagerCategory SRA_ENTRY_VIEWS = new DataManagerCategory
        {
            Name = FormLabels.AllEntries,
            HeaderName = FormLabels.AllEntries,
            DataType = DeclarationDataType.Entry,  
            Filter = null,
            IsExpanded = true,
            IsSelected = true,
            Categories = new List<DataManagerCategory>(){ 
                SraEntryActionRequired(),                
                SraEntryPendingTransfer(),
                SraEntryProcessed()
            }
        };        

        /// <summary>
        /// Each read builds a new two-element array around the same static roots and reruns
        /// Initialize. That only reassigns Parent links, so repeated reads leave the tree as it
        /// was, and cached data and selection state carry over.
        /// </summary>
        public static DataManagerCategory[] ContributorCategories
        {
            get { DataManagerCategory[] c = { CONTRIBUTOR_ENTRY_VIEWS, CONTRIBUTOR_SUBMISSION_VIEWS }; foreach (var cat in c) { cat.Initialize(); } return c; }
        }

        /// <summary>
        /// Same as ContributorCategories, for the SRA entry and submission roots.
        /// </summary>
        public static DataManagerCategory[] SRACategories
        {
            get { DataManagerCategory[] c = { SRA_ENTRY_VIEWS, SRA_SUBMISSION_VIEWS }; foreach (var cat in c) { cat.Initialize(); } return c; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Set by Initialize. Null marks a root; Refresh uses this to choose between loading from
        /// the repository and filtering, and IsHighlighted uses it to decide whether there is a
        /// parent list to test.
        /// </summary>
        public DataManagerCategory Parent { get; set; }

        /// <summary>
        /// Initializes a Category by Setting the Parent Reference of its Children Categories.
        /// </summary>
        public void Initialize()
        {
            // Walks the tree depth first, linking each child to this node before recursing. Leaves
            // have Categories null, which ends the recursion.
            if (Categories != null)
            {
                foreach (var cat in Categories)
                {
                    cat.Parent = this;
                    cat.Initialize();
                   
                }
            }
        }
        

        /// <summary>
        /// Refreshes the Data Collections and updates the Visibility of the Category.
        /// </summary>
        public void Refresh()
        {
            // Only a root loads from the repository. Every other node derives its list from its
            // parent.
            if (Parent == null)
            {
                // If the repository is not initialized, _data keeps whatever it held before, so an
                // earlier loaded list stays until the next successful load.
                if (DataRepository.IsInitialized)
                {
                    // Both readers are opened on every root refresh whatever the DataType, and
                    // both are disposed when the switch ends.
                    using (var subReader = new SubmissionReader(DataRepository.Current))
                    using (var entryReader = new EntryReader(DataRepository.Current))
                    switch (DataType)
                    {
                        case DeclarationDataType.Submission: 
                            // On a root, Filter is the always-true default, so every header is
                            // kept. Cast turns the result into the IDeclarationData list that the
                            // children filter.
                            _data = subReader.GetAllSubmissionHeaders().Where(this.Filter).Cast<IDeclarationData>().ToList();
                            break;

                        case DeclarationDataType.Entry:
                            _data = entryReader.GetAllEntryHeaders().Where(this.Filter).Cast<IDeclarationData>().ToList();
                            break;
                        // Any other DataType leaves the root without data, which ItemCount reports
                        // as zero.
                        default: 
                            _data = null; 
                            break;
                    }
                }
            }
            else
            {
                // The parent has already set its _data in this pass, so its cached list is read
                // without refreshing again; a parent with nothing cached is loaded only while the
                // repository is initialized. For example, a root with ten
                // entries, three of them Draft and one ReadyForSRA, gives Action Required 3, its
                // Draft leaf 3 and Pending Transfer 1.
                var parentData = Parent._data ?? (DataRepository.IsInitialized ? Parent.Data : null);
                _data = parentData == null ? null : parentData.Where(this.Filter).Cast<IDeclarationData>().ToList();
            }

            // Children are refreshed only after this node's list is set. If they were refreshed
            // first, they would filter the old list.
            if (Categories != null)
            {
                foreach (var c in Categories)
                {
                    c.Refresh();
                }
            }

            
            // These notices are raised after the whole subtree has refreshed, so a parent's
            // notices follow those of all its descendants. Visible, IsHighlighted, HasData and
            // ItemCount are computed, so they have to be announced by name.
            OnPropertyChanged("Data");            
            OnPropertyChanged("HasData");
            OnPropertyChanged("ItemCount");
            OnPropertyChanged("Visible");
            OnPropertyChanged("IsHighlighted");
        }

        /// <summary>
        /// Null means the node is always visible. In these trees only the contributor submission
        /// root sets one.
        /// </summary>
        public Func<DataManagerCategory, bool> VisiblePredicate
        {
            get;
            private set;
        }
        public bool Visible
        {
            get
            {
                return VisiblePredicate == null ? true : VisiblePredicate(this);
            }
        }

        public string HeaderName
        {
            get;
            private set;
        }
        /// <summary>
        /// Assigned only by the DataType setter.
        /// </summary>
        public string DetailsName
        {
            get;
            private set;
        }
        /// <summary>
        /// This flag and the three that follow are plain switches for which actions a category
        /// allows. They default to false, and because their setters are private they are set only
        /// in the initializers above.
        /// </summary>
        public bool CanMarkReadyForSRA
        {
            get;
            private set;
        }
        public bool CanMarkEntryReadyForAgency
        {
            get;
            private set;
        }
        public bool CanMarkSubmissionReadyForAgency
        {
            get;
            private set;
        }

        public bool CanCreateTransferPackage
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Goes through ItemCount and Data, so reading it on a node with no cached list triggers
        /// Refresh.
        /// </summary>
        public bool HasData 
        {
            get { return this.ItemCount > 0; }
        }

        bool _isExpanded;
        /// <summary>
        /// Raises a notification on every set, even when the value does not change.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }


        /// <summary>
        /// Roots, and nodes whose parent has no list, are never highlighted. Otherwise the node's
        /// predicate runs on the parent's full list together with this node's Filter.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                if (Parent == null || Parent.Data == null)
                    return false;
                else
                {
					                    
					// Parent.Data can itself run the parent's Refresh if the parent has nothing
					// cached.
					return HighlightedPredicate(Parent.Data, Filter);
                }
            }
        }

        DeclarationDataType _dataType;
        /// <summary>
        /// Object initializers set DataType, so every node built here gets its DetailsName from
        /// this setter.
        /// </summary>
        public DeclarationDataType DataType
        {
            get { return _dataType; }
            set
            {
                _dataType = value;
                // Entry selects the entry details label. Any other value, Submission included,
                // selects the submission label.
                DetailsName = _dataType == DeclarationDataType.Entry ? FormLabels.SelectedEntryDetails : FormLabels.SelectedSubmissionDetails;
                OnPropertyChanged("DataType");
            }
        }
        /// <summary>
        /// Null on leaves. Initialize and Refresh test for null before looping.
        /// </summary>
        public IEnumerable<DataManagerCategory> Categories
        {
            get;
            private set;
        }
        Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool> _HighlightedPredicate;
        public Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool> HighlightedPredicate
        {
            // A missing predicate yields a new always-false delegate on each read, so callers need
            // no null check. Leaves and the processed branches rely on this.
            get { if (_HighlightedPredicate == null) return new Func<IList<IDeclarationData>, Func<IDeclarationData, bool>, bool>((pd, f) => { return false; }); return _HighlightedPredicate; }
            private set { _HighlightedPredicate = value; }
        }
        Func<IDeclarationData, bool> _Filter;
        public Func<IDeclarationData, bool> Filter
        {
            // A missing filter yields an always-true delegate, which is how roots keep every
            // loaded header.
            get { if (_Filter == null) return new Func<IDeclarationData, bool>(e => true); return _Filter; }
            private set { _Filter = value; }
        }

        IList<IDeclarationData> _data;
        /// <summary>
        /// Loaded lazily. Any read while _data is null runs Refresh for this node and its whole
        /// subtree. The getter can still return null when nothing could be loaded.
        /// </summary>
        public IList<IDeclarationData> Data
        {
            get
            {
                if (_data == null)
                    Refresh();

                return _data;
            }
        }
        public int ItemCount 
        {
            // Counts the filtered list, or 0 when Data is null. Because sibling leaves split their
            // parent's statuses, their counts add up to the parent's count.
            get { var data = this.Data; return data == null ? 0 : data.Count; }
        }

        #endregion
    }
}
