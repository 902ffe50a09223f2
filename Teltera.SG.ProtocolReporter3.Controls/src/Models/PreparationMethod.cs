/*
 * Enum with two values: Submission and IndividualEntries.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public enum PreparationMethod
    {
        Submission,

        IndividualEntries
    }
}
