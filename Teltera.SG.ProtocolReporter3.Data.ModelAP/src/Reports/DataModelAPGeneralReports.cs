/*
 * Builds the child data sets that nested report sections render beneath one parent declaration
 * entry. Each class is a SubfieldListSubreportFile whose constructor hands the base a name, an
 * assembly holding an embedded template resource, an entry type and an optional resource type.
 * When GetSubreportData is called with a parent object, the override casts the parent to the entry
 * type it reads from and wraps one of that entry's members in a single named ReportData. A null
 * parent, or a parent of any other type, gives null rather than an empty sequence. The name
 * strings ("Locations", "ForeignCollaboration", "OrgInvolvements", "FacilityLofs") are shared
 * across several classes, so changing one changes the key that the returned data is published
 * under. No state is kept between calls.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Resources;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;

using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Reports;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Reports
{
    /// <summary>
    /// SubfieldListSubreportFile for 2.a.i locations objects.
    /// </summary>
    public class Entry2a1LocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a1LocationsReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a1), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Reads the parent with as, so a null parent or one of another entry type becomes null
            // here instead of raising the InvalidCastException that a direct cast would throw.
            var e2a1 = parent as Entry2a1;
            // Null is returned for the whole subreport, not an empty array. For example, an
            // Entry2b1 passed to this report yields null, not a set holding an empty "Locations"
            // item.
            if (e2a1 == null)
                return null;

            // Exactly one ReportData is produced, named "Locations", and it holds the entry's
            // Locations value as it stands. If that property is null, the single item carries
            // null, because nothing here substitutes an empty collection.
            return new ReportData[]
            {
                new ReportData("Locations", e2a1.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.i foreign cooperations objects.
    /// </summary>
    public class Entry2a1ForeignCollaborationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a1ForeignCollaborationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a1), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The same guard as the 2.a.i locations report: only an Entry2a1 parent produces data.
            var e2a1 = parent as Entry2a1;
            // Any other parent ends the call before ForeignCollaboration is read, so the ToArray
            // call below is reached only for an actual Entry2a1.
            if (e2a1 == null)
                return null;

            // The result of ToArray is passed here rather than the collection itself, so the
            // "ForeignCollaboration" item holds an array. The 2.b.i and 2.a.10 collaboration
            // reports pass their members directly instead.
            return new ReportData[]
            {
                new ReportData("ForeignCollaboration", e2a1.ForeignCollaboration.ToArray()),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.i org involvements objects.
    /// </summary>
    public class Entry2a1OrgInvolveReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a1OrgInvolveReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a1), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Shares the Entry2a1 parent type with the locations and collaboration reports, so one
            // entry can feed all three nested sections.
            var e2a1 = parent as Entry2a1;
            // Returning null here means the organisation section gets no data set at all for a
            // parent that is not an Entry2a1.
            if (e2a1 == null)
                return null;

            // The data comes from the Organizations member but is published under
            // "OrgInvolvements", which is the same key the 2.a.10 and 2.b.i organisation reports
            // use. Like the 2.a.i collaboration report, it goes through ToArray first.
            return new ReportData[]
            {
                new ReportData("OrgInvolvements", e2a1.Organizations.ToArray()),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.3 facility LOF objects.
    /// </summary>
    public class Entry2a3FacilityLofReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a3FacilityLofReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a3), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Only an Entry2a3 parent is accepted. Every other type, including the other entry
            // classes in this namespace, falls through to the null return.
            var e2a3 = parent as Entry2a3;
            // Null stands for "nothing to report" for a wrong or absent parent, as in every other
            // report here.
            if (e2a3 == null)
                return null;

            // This is the only report here that uses the key "FacilityLofs". It carries
            // FacilityLofCodes unchanged, so the shape of the item is whatever that member's type
            // is.
            return new ReportData[]
            {
                new ReportData("FacilityLofs", e2a3.FacilityLofCodes),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.4 locations objects.
    /// </summary>
    public class Entry2a4LocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a4LocationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a4), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent is read as an Entry2a4. Anything that is not an Entry2a4 gives null on
            // the next step.
            var e2a4 = parent as Entry2a4;
            // With no Entry2a4, no data set is returned and the Locations member is never touched.
            if (e2a4 == null)
                return null;

            // Publishes the Entry2a4 Locations member under "Locations", the key shared by every
            // location report here.
            return new ReportData[]
            {
                new ReportData("Locations", e2a4.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.5 locations objects.
    /// </summary>
    public class Entry2a5MinePlantLocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a5MinePlantLocationsReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a5MinePlant), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent is read as an Entry2a5MinePlant, the same type passed to the base
            // constructor for this report.
            var e2a5mp = parent as Entry2a5MinePlant;
            // A null parent, or a parent of another type, gives null before any member is read.
            if (e2a5mp == null)
                return null;

            // The mine or plant's Locations member is passed as is under "Locations", so an empty
            // collection gives one item holding an empty collection rather than a null result.
            return new ReportData[]
            {
                new ReportData("Locations", e2a5mp.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.6a location objects.
    /// </summary>
    public class Entry2a6aLocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a6aLocationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a6a), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Only an Entry2a6a parent is reported. The 2.a.6c entry has its own report class with
            // the same layout.
            var e2a6a = parent as Entry2a6a;
            // Returning null leaves the caller to handle a missing data set, as for all the other
            // reports here.
            if (e2a6a == null)
                return null;

            // One "Locations" item holding the entry's Locations member, with no filtering,
            // ordering or conversion.
            return new ReportData[]
            {
                new ReportData("Locations", e2a6a.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.6c locations objects.
    /// </summary>
    public class Entry2a6cLocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a6cLocationsReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a6c), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent is read as an Entry2a6c, matching the type given to the base constructor
            // above.
            var e2a6c = parent as Entry2a6c;
            // A non-Entry2a6c parent yields null.
            if (e2a6c == null)
                return null;

            // The Entry2a6c Locations member is published under the shared "Locations" key,
            // exactly as it is for 2.a.6a.
            return new ReportData[]
            {
                new ReportData("Locations", e2a6c.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.7 locations objects.
    /// </summary>
    public class Entry2a7LocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a7LocationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a7), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Only an Entry2a7 parent is accepted here.
            var e2a7 = parent as Entry2a7;
            // For any other parent, null is returned and no ReportData is built.
            if (e2a7 == null)
                return null;

            // The Entry2a7 Locations member is passed through unchanged as the single "Locations"
            // item.
            return new ReportData[]
            {
                new ReportData("Locations", e2a7.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.8 RFL New location objects.
    /// </summary>
    public class Entry2a8LocationNewLocationReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a8LocationNewLocationReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a8Location), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent must be an Entry2a8Location. Both the new-location and previous-location
            // reports read this same type and differ only in the property they take.
            var e2a8L = parent as Entry2a8Location;
            // Null for a wrong or absent parent, before NewLocation is read.
            if (e2a8L == null)
                return null;

            // NewLocation holds a single PR3Location, so it is wrapped in a one-element array to
            // match the list shape that the other "Locations" items have. If NewLocation is null,
            // the array has length 1 with a null element, not length 0.
            return new ReportData[]
            {
                new ReportData("Locations", new PR3Location[] { e2a8L.NewLocation }),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.8 RFL Previous location objects.
    /// </summary>
    public class Entry2a8LocationPreviousLocationReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a8LocationPreviousLocationReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a8Location), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Same parent type as the new-location report. Only which location goes into the item
            // differs.
            var e2a8L = parent as Entry2a8Location;
            // A non-Entry2a8Location parent gives null, so PreviousLocation is read only for an
            // actual Entry2a8Location.
            if (e2a8L == null)
                return null;

            // PreviousLocation is wrapped the same way as NewLocation, in a one-element
            // PR3Location array under "Locations". A null PreviousLocation still gives an array
            // with one null element.
            return new ReportData[]
            {
                new ReportData("Locations", new PR3Location[] {e2a8L.PreviousLocation}),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.8 RFL Processing location objects.
    /// </summary>
    public class Entry2a8ProcessingLocationReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a8ProcessingLocationReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a8Processing), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent is read as an Entry2a8Processing. This class and the next both read that
            // type, one taking its single processing location and the other its location list.
            var e2a8P = parent as Entry2a8Processing;
            // Null is returned before ProcessingLocation is read when the parent is not an
            // Entry2a8Processing.
            if (e2a8P == null)
                return null;

            // The single ProcessingLocation becomes a one-element PR3Location array, so a section
            // that reads "Locations" sees a list here just as it does for the plural report below.
            return new ReportData[]
            {
                new ReportData("Locations", new PR3Location[] {e2a8P.ProcessingLocation}),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.8 RFL Processing locations objects.
    /// </summary>
    public class Entry2a8ProcessingLocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a8ProcessingLocationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a8Processing), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // This is the same parent type as the single processing-location report above, but
            // this report reads the Locations collection.
            var e2a8P = parent as Entry2a8Processing;
            // Any other parent yields null.
            if (e2a8P == null)
                return null;

            // The Locations collection of the processing entry is passed through as is. The single
            // ProcessingLocation is not added to it here.
            return new ReportData[]
            {
                new ReportData("Locations", e2a8P.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.9b locations objects.
    /// </summary>
    public class Entry2a9bLocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a9bLocationsReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a9b), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Only an Entry2a9b parent is reported.
            var e2a9b = parent as Entry2a9b;
            // A wrong or null parent gives null before LocationsOfIntendedUse is read.
            if (e2a9b == null)
                return null;

            // LocationsOfIntendedUse is published under the generic "Locations" key, so a section
            // expecting "Locations" can show it without knowing the member's own name.
            return new ReportData[]
            {
                new ReportData("Locations", e2a9b.LocationsOfIntendedUse),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.10 foreign cooperations objects.
    /// </summary>
    public class Entry2a10ForeignCollaborationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a10ForeignCollaborationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a10), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent must be an Entry2a10. The collaboration and organisation reports for
            // 2.a.10 both read this type.
            var e2a10 = parent as Entry2a10;
            // A parent of another type produces null, not an empty collaboration list.
            if (e2a10 == null)
                return null;

            // The Collaboration member goes out under "ForeignCollaboration", the key used by the
            // 2.a.i and 2.b.i collaboration reports. Unlike 2.a.i, no ToArray conversion is made,
            // so the item holds the member's own collection object.
            return new ReportData[]
            {
                new ReportData("ForeignCollaboration", e2a10.Collaboration),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.a.10 org involvements objects.
    /// </summary>
    public class Entry2a10OrgInvolveReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2a10OrgInvolveReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2a10), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Reads the same Entry2a10 parent as the collaboration report above.
            var e2a10 = parent as Entry2a10;
            // Null is returned when the parent is not an Entry2a10.
            if (e2a10 == null)
                return null;

            // Organizations is published directly under "OrgInvolvements", without the ToArray
            // step that the 2.a.i organisation report applies.
            return new ReportData[]
            {
                new ReportData("OrgInvolvements", e2a10.Organizations),
            };
        }
    }
    
    /// <summary>
    /// SubfieldListSubreportFile for 2.b.i locations objects.
    /// </summary>
    public class Entry2b1LocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2b1LocationsReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2b1), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Only an Entry2b1 parent is accepted. It feeds this locations report and the two
            // 2.b.i reports after it.
            var e2b1 = parent as Entry2b1;
            // Null for any other parent, matching the 2.a.i locations report.
            if (e2b1 == null)
                return null;

            // The Entry2b1 Locations member is passed unchanged as the single "Locations" item.
            return new ReportData[]
            {
                new ReportData("Locations", e2b1.Locations),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.b.i foreign cooperations objects.
    /// </summary>
    public class Entry2b1ForeignCollaborationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2b1ForeignCollaborationsReport(string name, Assembly assembly, string embeddedResourcePath, 
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2b1), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent is read as an Entry2b1, the same type as the 2.b.i locations report.
            var e2b1 = parent as Entry2b1;
            // A non-Entry2b1 parent gives null before ForeignCollaboration is read.
            if (e2b1 == null)
                return null;

            // ForeignCollaboration is passed directly, so the item holds the member's own
            // collection rather than an array copy as in the 2.a.i version.
            return new ReportData[]
            {
                new ReportData("ForeignCollaboration", e2b1.ForeignCollaboration),
            };
        }
    }

    /// <summary>
    /// SubfieldListSubreportFile for 2.b.i org involvements objects.
    /// </summary>
    public class Entry2b1OrgInvolveReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2b1OrgInvolveReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2b1), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // Reads the Entry2b1 parent shared by all three 2.b.i reports.
            var e2b1 = parent as Entry2b1;
            // A null parent, or a parent of any other type, returns null.
            if (e2b1 == null)
                return null;

            // Organizations goes out directly under "OrgInvolvements", the same key as the 2.a.i
            // and 2.a.10 organisation reports.
            return new ReportData[]
            {
                new ReportData("OrgInvolvements", e2b1.Organizations),
            };
        }
    }
    
    /// <summary>
    /// SubfieldListSubreportFile for 2.b.2 locations objects.
    /// </summary>
    public class Entry2b2LocationsReport : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        /// <param name="assembly">The calling assembly.</param>
        /// <param name="embeddedResourcePath">Path to embedded resource.</param>
        /// <param name="resourceFile">
        /// The resource file corresponding to this report or null if there is no 
        /// resource file.
        /// </param>
        public Entry2b2LocationsReport(string name, Assembly assembly, string embeddedResourcePath,
            Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2b2), resourceFile)
        {
        }

        /// <summary>
        /// Get the subreport data.
        /// </summary>
        /// <param name="data">The data being reported.</param>
        /// <param name="parent">The parent of the data.</param>
        /// <param name="parameters">Override parameters.</param>
        /// <returns>The subreport data.</returns>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent,
            Dictionary<string, object> parameters)
        {
            // The parent must be an Entry2b2, which has a single Location rather than a
            // collection.
            var e2b2 = parent as Entry2b2;
            // Null is returned for a wrong or absent parent before Location is read.
            if (e2b2 == null)
                return null;

            // The single Location is wrapped in a one-element PR3Location array, so "Locations" is
            // list-shaped here just as in the collection-based reports. A null Location gives an
            // array containing one null element.
            return new ReportData[]
            {
                new ReportData("Locations", new PR3Location[] { e2b2.Location }),
            };
        }
    }
}
