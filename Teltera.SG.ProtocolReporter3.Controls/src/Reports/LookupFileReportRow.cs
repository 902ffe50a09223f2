/*
 * Builds one row of a report on the loaded lookup files: the constructor copies a
 * LookupTableCollection's filename and header details and names its slot by matching the file
 * against the configured agency, state and contributor files.
 */
using System;
using System.IO;

using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    public class LookupFileReportRow
    {
        public string Slot { get; set; }
        public string Filename { get; set; }
        public string Author { get; set; }
        public DateTime? ReleaseDate { get; set; }

        /// <summary>
        /// Compares only file names, ignoring directories and case, so "C:\a\Agency.xml" matches a
        /// setting of "D:\b\agency.XML". Agency is checked first and wins if settings share a name;
        /// no match gives null.
        /// </summary>
        private static string GetLookupFileSlot(string filename)
        {
            if (Path.GetFileName(filename).ToLower() == Path.GetFileName(SettingsManager.Current.LookupFileSettings.AgencyFile).ToLower())
            {
                return ReportResources.Agency;
            }
            if (Path.GetFileName(filename).ToLower() == Path.GetFileName(SettingsManager.Current.LookupFileSettings.StateFile).ToLower())
            {
                return ReportResources.State;
            }
            if (Path.GetFileName(filename).ToLower() == Path.GetFileName(SettingsManager.Current.LookupFileSettings.ContributorFile).ToLower())
            {
                return ReportResources.Contributor;
            }
            return null;
        }

        public LookupFileReportRow(LookupTableCollection ltc)
        {
            Slot = GetLookupFileSlot(ltc.Filename);
            Filename = ltc.Filename;
            // A collection without a FileHeader leaves both Author and ReleaseDate null.
            Author = ltc.FileHeader != null ? ltc.FileHeader.Author : null;
            ReleaseDate = ltc.FileHeader != null ? ltc.FileHeader.ReleaseDate : null;
        }
    }
}
