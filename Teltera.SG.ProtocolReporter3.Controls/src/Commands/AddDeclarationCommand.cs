/*
 * Adds a new declaration to a submission. Execute looks up the plugin for the submission's data
 * template code and builds the declaration through DataObjectInitializer, passing the command
 * parameter as a string. It then appends the declaration, refreshes the submission's child data
 * and renumbers the declarations. Afterwards it raises OnDeclarationCreated and then refreshes the
 * optional editor model, in that order.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Models;

namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    /// <summary>This command adds a new empty <see cref="PR3Declaration"/> object to the submission, with the plugin
    /// object given as command parameter.</summary>
    public class AddDeclarationCommand: ICommand
    {
        public AddDeclarationCommand(PR3Submission submission, SubmissionEditorModel model = null)
        {
            _submission = submission;
            _model = model;
        }

        private PR3Submission _submission;
        private SubmissionEditorModel _model;

        /// <summary>Occurs when a declaration is created</summary>
        public event Action<PR3Declaration> OnDeclarationCreated;

        public bool CanExecute(object parameter)
        {
            return (_submission != null);
        }

        /// <summary>Actually adds the new declaration to the current submission</summary>
        public void Execute(object parameter)
        {
            // If no plugin is registered for the template code, Execute does nothing: no
            // declaration is added and no event fires.
            var plugin = PluginManager.Current.GetPlugin(_submission.DataTemplateCode);
            if (plugin != null)
            {
                var declaration = DataObjectInitializer.InitializeDeclaration(_submission, plugin, parameter as string);
                _submission.Declarations.Add(declaration);
                _submission.RefreshChildObjectData();
                // Renumbering runs after the add, so the new declaration is included in the
                // numbering.
                _submission.RenumberDeclarations();

                if (OnDeclarationCreated != null)
                    OnDeclarationCreated(declaration);
                if (_model != null)
                    _model.RefreshDeclarationArticles();
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
