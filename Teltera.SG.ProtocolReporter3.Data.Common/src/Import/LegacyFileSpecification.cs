/*
 * Pairs a display description with a file-dialog filter for one importable format.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyFileSpecification
    {
        public string Description { get; set; }
        public string FileFilter { get; set; }
    }
}
