/*
 * Redirects JSON type-name binding so that FacilityLofIdentifier, when recorded under the ModelAP
 * assembly and namespace, resolves to the type of the same name in the Common assembly; every
 * other assembly and type name binds as usual.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    public class NamespaceMigrationSerializationBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var isFacilityLofIdentifierChange = assemblyName == "Teltera.SG.ProtocolReporter3.Data.ModelAP" 
                        && typeName == "Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes.FacilityLofIdentifier";

            return isFacilityLofIdentifierChange
                ? base.BindToType("Teltera.SG.ProtocolReporter3.Data.Common", "Teltera.SG.ProtocolReporter3.Data.Common.DataTypes.FacilityLofIdentifier")
                : base.BindToType(assemblyName, typeName);                   
        }
    }
}
