/*
 * Maps a submission type string to a freshly built editor configuration. The configuration fixes
 * whether a reporting period is allowed, which declaration types the submission accepts, and
 * article-specific overrides for individual declaration kinds. CreateConfiguration is the only
 * entry point: it picks one of the nested builder classes by exact string match and calls its
 * Create method. No state is shared between calls, and every call returns a new object graph.
 * Every builder adds a "Note" declaration that accepts only Initial, and an unrecognized type
 * yields null, which callers must handle.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    /// <summary>
    /// Holds no fields, so a single instance can serve any number of calls.
    /// </summary>
    public class SubmissionEditorConfigurationFactory : ISubmissionEditorConfigurationFactory
    {
        /// <summary>
        /// Matching follows C# string switch rules: exact, case-sensitive and ordinal, so "3.A" or
        /// "3.a " fall through. A null apArticle matches no case and also returns null, because
        /// there is no default branch.
        /// </summary>
        public SubmissionEditorConfiguration? CreateConfiguration(string apArticle)
        {
            // Starts as null so that any type not listed below returns null instead of throwing.
            SubmissionEditorConfiguration? c = null;
            switch (apArticle)
            {
                case "3.a":
                    c = new Article3aConfiguration().Create();
                    break;
                case "3.b":
                    c = new Article3bConfiguration().Create();
                    break;
                case "3.c":
                // "3.c" and "3.d" share one builder and so get identical settings; changing
                // DefaultConfiguration changes both.
                case "3.d":
                    c = new DefaultConfiguration().Create();
                    break;
                case "3.e":
                    c = new Article3eConfiguration().Create();
                    break;
                case "3.f":
                    c = new Article3fConfiguration().Create();
                    break;
                case "3.g":
                    c = new Article3gConfiguration().Create();
                    break;
                // Non-article submission types are keyed by their full display text, so the
                // caller's string must match exactly, spaces included.
                case "Response to Agency Request":
                    c = new ResponseConfiguration().Create();
                    break;
                case "General":
                    c = new GeneralConfiguration().Create();
                    break;
            }
            return c;
        }
        /// <summary>
        /// The only builder that allows an as-of reporting period; every other builder sets it to
        /// Disallowed.
        /// </summary>
        public class Article3aConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                // Accepts Initial and Update but not Final. Because each call builds a new
                // instance, a caller can modify the result without affecting later calls.
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.AsOfDate,
                    AllowedDeclarationTypes = new PR3DeclarationType[2] { PR3DeclarationType.NewInformation, PR3DeclarationType.NoChange },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            // The Note override restricts notes to Initial, although the
                            // submission itself also accepts Update.
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Accepts Initial and Final at submission level and disallows a reporting period.
        /// </summary>
        public class Article3bConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[2] { PR3DeclarationType.NewInformation, PR3DeclarationType.NothingToDeclare },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            // These two article overrides list Update as well, although the
                            // submission-level list for 3.b does not; the two lists are set
                            // independently of each other.
                            APArticle = "2.a.(iii)",
                            AllowedDeclarationTypes = new PR3DeclarationType[3] { PR3DeclarationType.NewInformation, PR3DeclarationType.NothingToDeclare, PR3DeclarationType.NoChange }
                        },
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "2.a.(vi)",
                            AllowedDeclarationTypes = new PR3DeclarationType[3] { PR3DeclarationType.NewInformation, PR3DeclarationType.NothingToDeclare, PR3DeclarationType.NoChange }
                        },
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Same submission-level settings as DefaultConfiguration, plus an override for 2.a.(viii).
        /// </summary>
        public class Article3eConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[2] { PR3DeclarationType.NewInformation, PR3DeclarationType.NoChange },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            // ReportingPeriodNotRequired is set only on this override, so it
                            // applies to 2.a.(viii) declarations and not to the Note declaration
                            // of this submission.
                            APArticle = "2.a.(viii)",
                            AllowedDeclarationTypes = new PR3DeclarationType[2] { PR3DeclarationType.NewInformation, PR3DeclarationType.NoChange },
                            ReportingPeriodNotRequired = true
                        },
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Only Initial declarations and no reporting period, with no article-specific override
        /// besides Note.
        /// </summary>
        public class Article3fConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Matches 3.f at submission level but adds an override for 2.a.(ix) that also accepts
        /// Update.
        /// </summary>
        public class Article3gConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            // Both overrides in this builder set ReportingPeriodNotRequired, the
                            // Note one included; this is the only builder whose Note override sets
                            // it.
                            APArticle = "2.a.(ix)",
                            AllowedDeclarationTypes = new PR3DeclarationType[2] { PR3DeclarationType.NewInformation, PR3DeclarationType.NoChange },
                            ReportingPeriodNotRequired = true
                        },
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation },
                            ReportingPeriodNotRequired = true
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Builds the same settings as Article3fConfiguration, but as a separate class, so a change
        /// to one does not carry over to the other.
        /// </summary>
        public class ResponseConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Serves both 3.c and 3.d: no reporting period, Initial and Update declarations, and only
        /// the Note override.
        /// </summary>
        public class DefaultConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[2] { PR3DeclarationType.NewInformation, PR3DeclarationType.NoChange },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Has the widest submission-level list, accepting Initial, Update and Final.
        /// </summary>
        public class GeneralConfiguration
        {
            public SubmissionEditorConfiguration Create()
            {
                return new SubmissionEditorConfiguration()
                {
                    ReportingPeriod = SubmissionEditorConfiguration.ReportingPeriodType.ReportingPeriod,
                    AllowedDeclarationTypes = new PR3DeclarationType[3] { PR3DeclarationType.NewInformation, PR3DeclarationType.NoChange, PR3DeclarationType.NothingToDeclare },
                    DeclarationSpecificConfigurations = new DeclarationEditorConfiguration[]
                    {
                        new DeclarationEditorConfiguration()
                        {
                            // This override and the 2.a.(ix) one set only
                            // ReportingPeriodNotRequired and leave AllowedDeclarationTypes
                            // unassigned. For them it keeps whatever default
                            // DeclarationEditorConfiguration gives it.
                            APArticle = "2.a.(viii)",
                            ReportingPeriodNotRequired = true
                        },
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "2.a.(ix)",
                            ReportingPeriodNotRequired = true
                        },
                        new DeclarationEditorConfiguration()
                        {
                            APArticle = "Note",
                            AllowedDeclarationTypes = new PR3DeclarationType[1] { PR3DeclarationType.NewInformation }
                        }
                    }
                };
            }
        }
    }
}
