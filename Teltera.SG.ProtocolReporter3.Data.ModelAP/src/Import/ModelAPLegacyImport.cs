/*
 * Maps the protocol article read from a legacy entry to the article key that selects that entry's
 * converter. The entry can be given as a field dictionary or as an XML element. Both overloads
 * apply the same rules and differ only in how the article and status are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Xsl;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyImport : LegacyImportBase
    {
        /// <summary>
        /// Reads the article from the "Protocol Article" field, so a missing key throws
        /// KeyNotFoundException. For example "2.a.(viii)(b)" becomes "2.a.(viii) Processing", while
        /// "2.c" passes through unchanged. The returned strings match the keys of the entry
        /// transformer table in ModelAPLegacyTransform.
        /// </summary>
        public override string DetermineEntryArticle(Dictionary<String, String> entryItem)
        {
            string retStr;
            string legacyArticle = entryItem["Protocol Article"];
            switch (legacyArticle)
            {
                // Article 2.a.(v) is split in two by the Status field. A status in
                // PR2_ARTICLE_STATE_TOTAL_STATUSES gives the State Total key, and any other status
                // gives the Mine/Plant key.
                case "2.a.(v)":
                    string legacyStatus = entryItem["Status"];
                    retStr = (PR2_ARTICLE_STATE_TOTAL_STATUSES.Contains(legacyStatus)) ? "2.a.(v) State Total" : "2.a.(v) Mine/Plant";
                    break;
                case "2.a.(viii)(a)": retStr = "2.a.(viii) Location Change"; break;
                case "2.a.(viii)(b)": retStr = "2.a.(viii) Processing"; break;
                default: retStr = legacyArticle; break;
            }
            return retStr;
        }

        public override string DetermineEntryArticle(XNamespace ns, XElement entryElem, XElement entryInfoElem)
        {
            string retStr;
            string legacyArticle = entryInfoElem.Value;
            switch (legacyArticle)
            {
                case "2.a.(v)":
                    string legacyStatus = entryElem.Element(ns + "Status").Value;
                    retStr = (PR2_ARTICLE_STATE_TOTAL_STATUSES.Contains(legacyStatus)) ? "2.a.(v) State Total" : "2.a.(v) Mine/Plant";
                    break;
                case "2.a.(viii)(a)": retStr = "2.a.(viii) Location Change"; break;
                case "2.a.(viii)(b)": retStr = "2.a.(viii) Processing"; break;
                default: retStr = entryInfoElem.Value; break;
            }
            return retStr;
        }
    }
}
