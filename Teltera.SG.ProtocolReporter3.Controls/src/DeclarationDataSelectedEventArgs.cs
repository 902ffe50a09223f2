/*
 * Event data derived from EventArgs that hands a sequence of IDeclarationData items to handlers.
 */
using System;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls {
    public class DeclarationDataSelectedEventArgs : EventArgs { 
        /// <summary>
        /// A public field with no initializer, so it stays null unless the sender assigns it.
        /// </summary>
        public IEnumerable<IDeclarationData> SelectedItems; 
    }
}
