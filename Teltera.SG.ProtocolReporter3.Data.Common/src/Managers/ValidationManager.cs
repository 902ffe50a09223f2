/*
 * Validates either a single entry or a whole submission and returns the results collected on a
 * ValidationContext. Each public call opens a ValidationReader for database checks, builds a root
 * context, and looks up the template plugin by data template code. It then walks the object tree:
 * submission, each declaration, and each entry within a declaration. At every level the generic
 * rule set runs first and the template validator second. Child contexts from GetContextForSubfield
 * carry the field path, so all results land in one result set. A missing plugin or template
 * validator is recorded as an error or a warning, and the generic rules still run.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    /// <summary>
    /// Class for managing validation of entries or submissions
    /// </summary>
    public class ValidationManager : IDisposable
    {
        private readonly DataRepository _repository;
        /// <summary>
        /// Non-null only when this manager opened the transaction, so Dispose leaves any outer
        /// transaction alone.
        /// </summary>
        private readonly Transaction _trans;

        /// <summary>
        /// Constructs a validation manager and starts a transaction if one has not already been initiated.
        /// </summary>
        /// <param name="repository"></param>
        public ValidationManager(DataRepository repository)
        {
            _repository = repository;
            //start a transaction if we don't already have one
            if (_repository != null && !_repository.DataSource.IsInTransaction)
            {
                _trans = _repository.StartTransaction();
            }
        }

        /// <summary>
        /// Validates the specified entry and returns a set of validation results
        /// </summary>
        /// <param name="entry">The entry to validate</param>
        /// <param name="declaration">The declaration object containing the entry</param>
        /// <param name="submission">The submission object containing the declaration object.</param>
        /// <returns></returns>
        public ValidationResultSet ValidateEntry(PR3Entry entry, PR3Declaration declaration = null, PR3Submission submission = null)
        {
            // The reader exists only when there is a repository; without one the context is given
            // null.
            ValidationReader v = null;
            if (_repository != null)
            {
                //first create a context specifically for validating the entry fields
                v = new ValidationReader(_repository);
            }

            // Root context for a lone entry: the path prefix is empty, and the optional
            // declaration and submission are attached only as surrounding context for the rules.
            var ctx = new ValidationContext(v) { ValidatedObjectType = ValidationMessages.Entry, InternalID = entry.InternalID, FieldPathPrefix = string.Empty, ContainingEntry = entry, ContainingDeclaration = declaration, ContainingSubmission = submission };
            // If no plugin is found, an error is added to ctx and the generic entry rules still
            // run, with no template validator.
            var plugin = GetPlugin(entry.DataTemplateCode, ctx);
            ValidateEntryInternal(entry, ctx, plugin, GetTemplateValidator(plugin, ctx));

            if (_repository != null)
            {
                // The results live on ctx, so they stay usable after the reader is disposed.
                v.Dispose();
            }
            return ctx.Results;
        }

        /// <summary>
        /// Validates the specified submission and returns the results of validation as a result set.
        /// </summary>
        /// <param name="submission"></param>
        /// <returns></returns>
        public ValidationResultSet ValidateSubmission(PR3Submission submission)
        {
            ValidationReader v = null;
            if (_repository != null)
            {
                //first create a context specifically for validating the submission fields
                v = new ValidationReader(_repository);
            }

            // At submission level there is no containing entry or declaration; the child contexts
            // built during the walk supply those.
            var ctx = new ValidationContext(v) { ValidatedObjectType = ValidationMessages.Submission, InternalID = submission.InternalID, FieldPathPrefix = string.Empty, ContainingEntry = null, ContainingDeclaration = null, ContainingSubmission = submission };
            var plugin = GetPlugin(submission.DataTemplateCode, ctx);
            ValidateSubmissionInternal(submission, ctx, plugin, GetTemplateValidator(plugin, ctx));

            if (_repository != null)
            {
                v.Dispose();
            }

            return ctx.Results;
        }
        
        #region Private member

        /// <summary>
        /// Generic rules always run before the template's rules, so template checks add to the
        /// generic results in the same context.
        /// </summary>
        private void ValidateEntryInternal(PR3Entry entry, ValidationContext ctx, DataTemplatePluginBase plugin, TemplateValidatorBase templateValidator)
        {
            //execute the rule set
            EntryValidationRules.ExecuteRuleSet(entry, ctx);

            //add the template's rules
            if(templateValidator != null)
            {
                templateValidator.ValidateEntry(entry, ctx);
            }
        }

        /// <summary>
        /// Unlike the entry rule set, the declaration rule set also receives the plugin, which may
        /// be null.
        /// </summary>
        private void ValidateDeclarationInternal(PR3Declaration dec, ValidationContext ctx, DataTemplatePluginBase plugin, TemplateValidatorBase templateValidator)
        {
            //execute the rule set
            DeclarationValidationRules.ExecuteRuleSet(dec, ctx, plugin);

            //add the template's rules
            if (templateValidator != null)
            {
                templateValidator.ValidateDeclaration(dec, ctx);
            }
            // A null Entries collection is skipped without any result being added.
            if (dec.Entries != null)
            {
                // Each entry gets a child context under "Entries", keyed by its internal ID and
                // entry number, with the entry as its containing entry.
                foreach (var entry in dec.Entries)
                {
                    //create a sub context for each entry in the list
                    ValidateEntryInternal(entry, ctx.GetContextForSubfield("Entries", ValidationMessages.Entry, entry.InternalID, entry.EntryNumber, entry), plugin, templateValidator);
                }
            }
        }

        private void ValidateSubmissionInternal(PR3Submission sub, ValidationContext ctx, DataTemplatePluginBase plugin,
                                                TemplateValidatorBase templateValidator)
        {
            //execute the rule set
            SubmissionValidationRules.ExecuteRuleSet(sub, ctx, plugin);

            //add the template's rules
            if (templateValidator != null)
            {
                templateValidator.ValidateSubmission(sub, ctx);
            }

            //add declaration level validation
            if (sub.Declarations != null)
            {
                // Each declaration gets a child context under "Declarations" with its declaration
                // number; null is passed for the entry and the declaration is passed as the
                // containing declaration.
                foreach (PR3Declaration dec in sub.Declarations)
                {
                    //create a sub context for each declaration in the list
                    ValidateDeclarationInternal(dec, ctx.GetContextForSubfield("Declarations", ValidationMessages.Declaration, dec.InternalID, dec.DeclarationNumber, null, dec), plugin,
                                                templateValidator);
                }
            }
        }

        private DataTemplatePluginBase GetPlugin(string dataTemplateCode, ValidationContext ctx)
        {
            //get the plugin from the plugin manager
            var plugin = PluginManager.Current.GetPlugin(dataTemplateCode);

            //check for the plugin
            if (plugin == null)
            {
                // The error is recorded against DataTemplateCode instead of throwing, so
                // validation can continue with a null plugin.
                ctx.AddResult("DataTemplateCode", ValidationMessageType.Error, string.Format(ValidationMessages.TemplateNotFound, dataTemplateCode));
                return null;
            }

            return plugin;
        }

        private TemplateValidatorBase GetTemplateValidator(DataTemplatePluginBase plugin, ValidationContext ctx)
        {
            // A missing plugin was already reported by GetPlugin, so it returns null here without
            // adding another result.
            if (plugin == null) return null;
            if (plugin.TemplateValidator == null)
            {
                // A plugin without a template validator is only a warning, which names the
                // plugin's display name.
                ctx.AddResult("DataTemplateCode", ValidationMessageType.Warning,
                              string.Format(ValidationMessages.TemplateDoesNotSupportValidation, plugin.Info.DisplayName));
                return null;
            }
            return plugin.TemplateValidator;

        }

        #endregion

        /// <summary>
        /// Ends only the transaction opened by the constructor, if any.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_trans != null) _trans.Dispose();
            }
        }
    }
}
