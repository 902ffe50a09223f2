/*
 * Holds the declaration data imported and the XML import messages reported as errors.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
  public class ImportResult
  {
    public IEnumerable<IDeclarationData> ImportedItems { get; set; }
    public IEnumerable<XmlImportMessage> Errors { get; set; }
  }
}
