/*
 * Import choices, each with Description attribute text: a full submission or entries only.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public enum SubmissionImportType
    {
        [System.ComponentModel.Description("Full Submission")]
        FullSubmission,
        [System.ComponentModel.Description("Entries Only")]
        EntriesOnly
    }
}
