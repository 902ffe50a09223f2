/*
 * Contract for one settings window section: it raises property change notifications, holds the
 * full set of sections through AllSections, reports unsaved changes, and returns a bool from
 * SaveChanges.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public interface ISettingsWindowSection: System.ComponentModel.INotifyPropertyChanged
    {
        IEnumerable<ISettingsWindowSection> AllSections { get; set; }

        bool HasChanges { get; }
        bool SaveChanges();
    }
}
