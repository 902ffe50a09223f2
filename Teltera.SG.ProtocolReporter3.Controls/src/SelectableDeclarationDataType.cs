/*
 * Distinguishes a submission from an entry as the selectable data type.
 */
namespace Teltera.SG.ProtocolReporter3.Controls
{
    public enum SelectableDeclarationDataType
    {
        Submission,
        Entry
    }
}
