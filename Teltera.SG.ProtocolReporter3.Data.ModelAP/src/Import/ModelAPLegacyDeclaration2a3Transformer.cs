/*
 * Copies site-level fields from tracked legacy records onto a 2a3 declaration and does nothing for
 * any other declaration type. Older records name the same facts under different keys, so Execute
 * first probes which keys exist with IsKeyExist. It then picks the FirstValueForKeys call that
 * fits, passing the target field name first and the legacy key after it. Site name and code,
 * working hours, holidays and address are resolved in turn, and a field with no matching key is
 * left as it was.
 */
using System;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyDeclaration2a3Transformer : LegacyDeclarationTransformer
    {
        public ModelAPLegacyDeclaration2a3Transformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Declaration declaration)
        {
            Declaration2a3 declaration2a3 = declaration as Declaration2a3;
            if (declaration2a3 != null)
            {
                bool site = dataTracker.IsKeyExist("Site");
                bool siteName = dataTracker.IsKeyExist("Site Name");
                bool siteCode = dataTracker.IsKeyExist("Site Code");

                // Only three key combinations are handled. Any other, such as all three keys
                // present or only Site Code, leaves SiteName and SiteCode unchanged.
                if (site && !siteName && !siteCode)
                {
                    declaration2a3.SiteName = dataTracker.FirstValueForKeys("SiteName", "Site");
                }
                else if (!site && siteName && siteCode)
                {
                    declaration2a3.SiteName = dataTracker.FirstValueForKeys("SiteName", "Site Name");
                    declaration2a3.SiteCode = dataTracker.FirstValueForKeys("SiteCode", "Site Code");
                }
                else if (site && siteName && !siteCode)
                {
                    // When both Site and Site Name exist, Site Name supplies the name and the bare
                    // Site key is read as the code.
                    declaration2a3.SiteName = dataTracker.FirstValueForKeys("SiteName", "Site Name");
                    declaration2a3.SiteCode = dataTracker.FirstValueForKeys("SiteCode", "Site");
                }

                bool workingHoursFrom = dataTracker.IsKeyExist("Working Hours From");
                bool workingHoursTo = dataTracker.IsKeyExist("Working Hours To");
                bool workingHours = dataTracker.IsKeyExist("Working Hours");

                // When both ends are present they are joined with one space, e.g. From "08:00" and
                // To "17:00" give "08:00 17:00". A lone "Working Hours" key is read only when
                // neither end exists.
                if (workingHoursFrom && workingHoursTo)
                {
                    declaration2a3.WorkingHours = String.Format("{0} {1}", dataTracker.FirstValueForKeys("WorkingHours", "Working Hours From"), dataTracker.FirstValueForKeys("WorkingHours", "Working Hours To"));
                }
                else if (workingHoursFrom && !workingHoursTo)
                {
                    declaration2a3.WorkingHours = dataTracker.FirstValueForKeys("WorkingHours", "Working Hours From");
                }
                else if (!workingHoursFrom && workingHoursTo)
                {
                    declaration2a3.WorkingHours = dataTracker.FirstValueForKeys("WorkingHours", "Working Hours To");
                }
                else if (workingHours)
                {
                    declaration2a3.WorkingHours = dataTracker.FirstValueForKeys("WorkingHours", "Working Hours");
                }

                if (dataTracker.IsKeyExist("Holidays"))
                {
                    declaration2a3.SiteHolidays = dataTracker.FirstValueForKeys("SiteHolidays", "Holidays");
                }

                // This is checked after Holidays, so when both keys exist, Site Holidays
                // overwrites the earlier value.
                if (dataTracker.IsKeyExist("Site Holidays"))
                {
                    declaration2a3.SiteHolidays = dataTracker.FirstValueForKeys("SiteHolidays", "Site Holidays");
                }

                if (dataTracker.IsKeyExist("Postal Address"))
                {
                    declaration2a3.SiteAddress = dataTracker.FirstValueForKeys("SiteAddress", "Postal Address");
                }

                // In the same way, Site Address wins over Postal Address when both are present.
                if (dataTracker.IsKeyExist("Site Address"))
                {
                    declaration2a3.SiteAddress = dataTracker.FirstValueForKeys("SiteAddress", "Site Address");
                }
            }
        }
    }
}
