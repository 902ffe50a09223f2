/*
 * Resolves help topics for the entry editor and the submission editor. It translates an article or
 * submission type string into a HelpIdentifier built from a topic name and the shared model name.
 * The two lookup methods are independent, keep no state and build a new identifier on each call.
 * Any string not listed returns null. The topic names are public constants, so they can be
 * referenced from outside the class without repeating the literal text.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class ModelAPComponentHelpFactory : IComponentHelpFactory
    {
        /// <summary>
        /// Passed as the second HelpIdentifier argument in every case below, so all topics produced
        /// here share this one value.
        /// </summary>
        public const System.String HELP_MODELAP = "ModelAP";

        // EntryEditor help topic identifiers
        public const System.String HELP_ENTRY2A1 = "Entry2a1EditorAll";
        public const System.String HELP_ENTRY2A2 = "Entry2a2EditorAll";
        public const System.String HELP_ENTRY2A3 = "Entry2a3EditorAll";
        public const System.String HELP_ENTRY2A4 = "Entry2a4EditorAll";
        public const System.String HELP_ENTRY2A5_MINEPLANT = "Entry2a5MinePlantEditorAll";
        public const System.String HELP_ENTRY2A5_STATETOTAL = "Entry2a5StateTotalEditorAll";
        public const System.String HELP_ENTRY2A6A = "Entry2a6aEditorAll";
        public const System.String HELP_ENTRY2A6B = "Entry2a6bEditorAll";
        public const System.String HELP_ENTRY2A6C = "Entry2a6cEditorAll";
        public const System.String HELP_ENTRY2A7 = "Entry2a7EditorAll";
        public const System.String HELP_ENTRY2A8_LOCATION = "Entry2a8LocationEditorAll";
        public const System.String HELP_ENTRY2A8_PROCESSING = "Entry2a8ProcessingEditorAll";
        public const System.String HELP_ENTRY2A9A = "Entry2a9aEditorAll";
        public const System.String HELP_ENTRY2A9B = "Entry2a9bEditorAll";
        public const System.String HELP_ENTRY2A10 = "Entry2a10EditorAll";
        public const System.String HELP_ENTRY2B1 = "Entry2b1EditorAll";
        public const System.String HELP_ENTRY2B2 = "Entry2b2EditorAll";
        public const System.String HELP_ENTRY2C = "Entry2cEditorAll";
        public const System.String HELP_ENTRYNOTE = "EntryNoteEditorAll";

        // SubmissionEditor help topic identifiers
        public const System.String HELP_SUBMISSION3A = "SubmissionEditor_3a";
        public const System.String HELP_SUBMISSION3B = "SubmissionEditor_3b";
        public const System.String HELP_SUBMISSION3C = "SubmissionEditor_3c";
        public const System.String HELP_SUBMISSION3D = "SubmissionEditor_3d";
        public const System.String HELP_SUBMISSION3E = "SubmissionEditor_3e";
        public const System.String HELP_SUBMISSION3F = "SubmissionEditor_3f";
        public const System.String HELP_SUBMISSION3G = "SubmissionEditor_3g";
        public const System.String HELP_SUBMISSION_RESPONSE = "SubmissionEditor_Response";
        public const System.String HELP_SUBMISSION_GENERAL = "SubmissionEditor_General";

        /// <summary>
        /// Uses an exact, case-sensitive match on the full article text. A null or unlisted article
        /// returns null rather than a default topic.
        /// </summary>
        public HelpIdentifier? CreateEntryEditorHelpTopic(System.String apArticle)
        {
            HelpIdentifier? h = null;
            switch (apArticle)
            {
                case "2.a.(i)": h = new HelpIdentifier(HELP_ENTRY2A1, HELP_MODELAP); break;
                case "2.a.(ii)": h = new HelpIdentifier(HELP_ENTRY2A2, HELP_MODELAP); break;
                case "2.a.(iii)": h = new HelpIdentifier(HELP_ENTRY2A3, HELP_MODELAP); break;
                case "2.a.(iv)": h = new HelpIdentifier(HELP_ENTRY2A4, HELP_MODELAP); break;
                // Article 2.a.(v) has two variants told apart by the text after the article
                // number, and the bare "2.a.(v)" string has no case and returns null. The same
                // holds for 2.a.(vi), 2.a.(viii) and 2.a.(ix), whose bare forms also return null.
                case "2.a.(v) Mine/Plant": h = new HelpIdentifier(HELP_ENTRY2A5_MINEPLANT, HELP_MODELAP); break;
                case "2.a.(v) State Total": h = new HelpIdentifier(HELP_ENTRY2A5_STATETOTAL, HELP_MODELAP); break;
                case "2.a.(vi)(a)": h = new HelpIdentifier(HELP_ENTRY2A6A, HELP_MODELAP); break;
                case "2.a.(vi)(b)": h = new HelpIdentifier(HELP_ENTRY2A6B, HELP_MODELAP); break;
                case "2.a.(vi)(c)": h = new HelpIdentifier(HELP_ENTRY2A6C, HELP_MODELAP); break;
                case "2.a.(vii)": h = new HelpIdentifier(HELP_ENTRY2A7, HELP_MODELAP); break;
                case "2.a.(viii) Location Change": h = new HelpIdentifier(HELP_ENTRY2A8_LOCATION, HELP_MODELAP); break;
                case "2.a.(viii) Processing": h = new HelpIdentifier(HELP_ENTRY2A8_PROCESSING, HELP_MODELAP); break;
                case "2.a.(ix)(a)": h = new HelpIdentifier(HELP_ENTRY2A9A, HELP_MODELAP); break;
                case "2.a.(ix)(b)": h = new HelpIdentifier(HELP_ENTRY2A9B, HELP_MODELAP); break;
                case "2.a.(x)": h = new HelpIdentifier(HELP_ENTRY2A10, HELP_MODELAP); break;
                case "2.b.(i)": h = new HelpIdentifier(HELP_ENTRY2B1, HELP_MODELAP); break;
                case "2.b.(ii)": h = new HelpIdentifier(HELP_ENTRY2B2, HELP_MODELAP); break;
                case "2.c": h = new HelpIdentifier(HELP_ENTRY2C, HELP_MODELAP); break;
                // Note entries, which every submission configuration in
                // SubmissionEditorConfigurationFactory adds, all map to this single topic.
                case "Note": h = new HelpIdentifier(HELP_ENTRYNOTE, HELP_MODELAP); break;
            }
            return h;
        }
        /// <summary>
        /// Its keys mirror those of SubmissionEditorConfigurationFactory.CreateConfiguration, so a
        /// type added there needs a matching case here to get a help topic. Unlisted or null types
        /// return null.
        /// </summary>
        public HelpIdentifier? CreateSubmissionEditorHelpTopic(System.String apArticle)
        {
            HelpIdentifier? h = null;
            switch (apArticle)
            {
                case "3.a": h = new HelpIdentifier(HELP_SUBMISSION3A, HELP_MODELAP); break;
                case "3.b": h = new HelpIdentifier(HELP_SUBMISSION3B, HELP_MODELAP); break;
                // Unlike in the configuration factory, 3.c and 3.d resolve to separate topics even
                // though they share one editor configuration.
                case "3.c": h = new HelpIdentifier(HELP_SUBMISSION3C, HELP_MODELAP); break;
                case "3.d": h = new HelpIdentifier(HELP_SUBMISSION3D, HELP_MODELAP); break;
                case "3.e": h = new HelpIdentifier(HELP_SUBMISSION3E, HELP_MODELAP); break;
                case "3.f": h = new HelpIdentifier(HELP_SUBMISSION3F, HELP_MODELAP); break;
                case "3.g": h = new HelpIdentifier(HELP_SUBMISSION3G, HELP_MODELAP); break;
                // Keyed by the full display text, so it must stay identical to the string used in
                // SubmissionEditorConfigurationFactory.
                case "Response to Agency Request": h = new HelpIdentifier(HELP_SUBMISSION_RESPONSE, HELP_MODELAP); break;
                case "General": h = new HelpIdentifier(HELP_SUBMISSION_GENERAL, HELP_MODELAP); break;
            }
            return h;
        }
    }
}
