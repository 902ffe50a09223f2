/*
 * Turns an article key into a new, empty declaration entry and builds the fixed set of entry-type
 * groups offered by the entry wizard. CreateEntry maps each known key to one concrete entry type
 * and gives every result the same three stamps: a fresh GUID string as InternalID, the article
 * code in APArticle, and "ModelAP" as DataTemplateCode. Only the 2.a.(iii) entry also reads shared
 * state, a site name taken from SessionDataManager, so whatever stored that session value must run
 * first for it to be prefilled. CreateEntryWizardEntryGroup is independent of CreateEntry and
 * holds no state; it builds its groups from ArticleInfoFactory info objects.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class EntryFactory
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "2.a.(I)" or a key with extra spaces fails.
        /// Each call builds a new object with a new GUID, so two calls with the same key give two
        /// entries with distinct InternalID values. A null key matches no case and falls through to
        /// the default branch.
        /// </summary>
        public static Common.DataTypes.PR3Entry CreateEntry(string key)
        {
            switch (key)
            {
                case "2.a.(i)":
                {
                    return new Entry2a1 {InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP"};
                }
                case "2.a.(ii)":
                {
                    return new Entry2a2 { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(iii)":
                {
                    // This is the only branch that pulls a value from session data; the returned
                    // entry's SiteName is whatever SessionDataManager holds under
                    // "Entry2a3SiteName" at the moment of creation, not a live link to it.
                    return new Entry2a3
                    {
                        SiteName = SessionDataManager.GetValue<string>("Entry2a3SiteName"),
                        InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP"
                    };
                }
                case "2.a.(iv)":
                {
                    return new Entry2a4 { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                // The text after the article code picks one of two entry types for the same
                // article; APArticle keeps the full key, suffix included, so the suffix stays
                // visible on the entry.
                case "2.a.(v) Mine/Plant":
                {
                    return new Entry2a5MinePlant() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(v) State Total":
                {
                    return new Entry2a5StateTotal() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(vi)(a)":
                {
                    return new Entry2a6a { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(vi)(b)":
                {
                    return new Entry2a6b { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(vi)(c)":
                {
                    return new Entry2a6c { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(vii)":
                {
                    return new Entry2a7 { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                // As with 2.a.(v), the two 2.a.(viii) keys share an article code and differ only
                // by suffix, each giving its own entry type.
                case "2.a.(viii) Location Change":
                {
                    return new Entry2a8Location { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" }; 
                }
                case "2.a.(viii) Processing":
                {
                    return new Entry2a8Processing { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(ix)(a)":
                {
                    return new Entry2a9a { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(ix)(b)":
                {
                    return new Entry2a9b { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.a.(x)":
                {
                    return new Entry2a10 { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.b.(i)":
                {
                    return new Entry2b1 { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.b.(ii)":
                {
                    return new Entry2b2 { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "2.c":
                {
                    return new Entry2c { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                case "Note":
                {
                    return new EntryNote { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                }
                // Upper-case "NOTE" is accepted as a second spelling, but APArticle is written as
                // "Note" rather than copied from the key, so both spellings yield identical
                // entries. No other key has such an alias; "note" still throws.
                case "NOTE":
                {
                    return new EntryNote { InternalID = Guid.NewGuid().ToString(), APArticle = "Note", DataTemplateCode = "ModelAP" };
                }
                default:
                {
                    // Reached for any unrecognised key. With a null key, string.Format inserts an
                    // empty string, so the message shows ''.
                    throw new ArgumentException(string.Format("Entry article type '{0}' not recognized by entry factory",key));


                }

            }
        }

        /// <summary>
        /// Returns newly built arrays and info objects on every call, so a caller may change its
        /// copy without touching later results. Groups and their items come out in the order
        /// written here. Some articles appear in more than one group: 2.a.(vi)(b) and 2.a.(vi)(c)
        /// in both materials/waste and import/export, and 2.a.(viii) Processing in both
        /// materials/waste and operations. Each appearance gets its own info object from a separate
        /// factory call. Not every key CreateEntry accepts is listed; the Note entry has no wizard
        /// item.
        /// </summary>
        public static EntryWizardEntryGroup[] CreateEntryWizardEntryGroup()
        {
            return new EntryWizardEntryGroup[]
            {
                new EntryWizardEntryGroup(FormLabels.RandD) 
                {
                    // The group's label is passed to the constructor, while its items are assigned
                    // afterwards through the object initializer.
                    GroupEntries = new EntryWizardEntryItem[]
                    {
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a1Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2b1Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a10Info())
                    }
                },
                new EntryWizardEntryGroup(FormLabels.MaterialsOrWaste) 
                {
                    GroupEntries = new EntryWizardEntryItem[]
                    {
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a6aInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a6bInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a6cInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a7Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a8LocationInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a8ProcessingInfo())
                    }
                },   
                new EntryWizardEntryGroup(FormLabels.Operations) 
                {
                    GroupEntries = new EntryWizardEntryItem[]
                    {
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a3Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a4Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a5MinePlantInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a5TotalInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a8ProcessingInfo())
                    }
                },   
                new EntryWizardEntryGroup(FormLabels.ImportOrExport) 
                {
                    GroupEntries = new EntryWizardEntryItem[]
                    {
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a6bInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a6cInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a9aInfo()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a9bInfo())
                    }
                },   
                new EntryWizardEntryGroup(FormLabels.AgencyRequestsOrAgreements) 
                {
                    GroupEntries = new EntryWizardEntryItem[]
                    {
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2a2Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2b2Info()),
                        new EntryWizardEntryItem(ArticleInfoFactory.CreateArticle2cInfo()),
                    }
                }   
            };
        }
    }
}
