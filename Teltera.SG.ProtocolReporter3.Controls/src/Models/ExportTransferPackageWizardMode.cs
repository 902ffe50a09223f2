/*
 * Choices of what to export, each carrying Description attribute text; FullExport's text covers
 * everything in the database.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public enum ExportTransferPackageWizardMode
    {
        [System.ComponentModel.Description("Entries")]
        Entries,

        [System.ComponentModel.Description("Submissions")]
        Submissions,

        [System.ComponentModel.Description("All Entries and Submissions in database")]
        FullExport
    }
}
