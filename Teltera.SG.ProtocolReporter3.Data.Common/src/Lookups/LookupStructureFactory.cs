/*
 * Builds the fixed definitions of the shared lookup tables. Each static method returns a new
 * LookupStructure with a set ID, display name, primary key, editability and column list, and some
 * also add bool flag columns with defaults. Every call creates a new object, so a caller may
 * change one without affecting others.
 */
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    /// <summary>
    /// Creates the structures of the lookup tables shared by all templates. The first column of each
    /// table is its primary key.
    /// </summary>
    public abstract class LookupStructureFactory
    {
        public static LookupStructure CreateStates()
        {
            // The only structure here marked non-editable. Its key column is also listed as the
            // first column.
            return new LookupStructure("States", "States", "TELTERACode", LookupTableType.NonEditable,
                new[] { "TELTERACode", "Name" });
        }

        /// <summary>
        /// Keyed by organization, so two rows for the same organization cannot coexist: when a file
        /// is loaded, the later row replaces the earlier one.
        /// </summary>
        public static LookupStructure CreateContributors()
        {
            return new LookupStructure("Contributors", "Contributors", "Organization", LookupTableType.Editable,
                new[] { "Organization", "Address", "POCName", "POCEmail", "POCPhone" });
        }

        public static LookupStructure CreateFacilities()
        {
            // Active is a bool flag column whose default is true, so a row added without that
            // value gets true.
            return new LookupStructure("Facilities", "Facilities", "FacilityCode", LookupTableType.Editable,
                new[] { "FacilityCode" },
                new[] { "Active" },
                new Dictionary<string, object> { { "Active", true } });
        }

        public static LookupStructure CreateBuildings()
        {
            return new LookupStructure("Buildings", "Buildings", "BuildingID", LookupTableType.Editable,
                new[] { "BuildingID", "BuildingName" });
        }

        public static LookupStructure CreateLOFs()
        {
            // Its ID differs from its display name, and it has the same Active flag, defaulting to
            // true, as Facilities.
            return new LookupStructure("LOFs", "Locations Outside Facilities", "LOFCode", LookupTableType.Editable,
                new[] { "LOFCode", "MBACode", "KMPCode", "LOCID" },
                new[] { "Active" },
                new Dictionary<string, object> { { "Active", true } });
        }

        public static LookupStructure CreateMinePlant()
        {
            // RequiresActualProduction is a flag with no default, so rows without it hold DBNull
            // rather than false.
            return new LookupStructure("MinePlant", "Mines and Plants", "MinePlantName", LookupTableType.Editable,
                new[] { "MinePlantName" },
                new[] { "RequiresActualProduction" });
        }

        public static LookupStructure CreateLocations()
        {
            // BuildingID and FacilityLofCode are plain text columns; nothing here links them to
            // the Buildings or Facilities tables.
            return new LookupStructure("Locations", "Locations", "Name", LookupTableType.Editable,
                new[] { "Name", "Address", "Building", "BuildingID", "Room", "Subarea", "FacilityLofCode" });
        }

        public static LookupStructure CreateSiteNames()
        {
            return new LookupStructure("SiteNames", "Site Names", "SiteName", LookupTableType.Editable,
                new[] { "SiteName", "SiteCode" });
        }
    }
}
