using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using System.Collections;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Provides the ability to merge two sets of identical PR3 data objects:
    /// - The source collection contains new data which should replace any included fields
    ///   in the target collection
    /// - The target collection contains an older set of data which should be preserved
    ///   in cases where the fields are marked as excluded from external entities
    /// </summary>
    public static class PR3InternalDataMerge
    {       
        /// <summary>
        /// Merges an agency copy of a submission with the internal datastore's version
        /// of a submission (undoing any exclusions performed for export to the Agency)
        /// </summary>
        public static void MergeInternalData(PR3Submission agencyExportSubmission, PR3Submission internalDataSubmission)
        {
            DataObjectInitializer.InstantiateSubfields(agencyExportSubmission);
            MergeObject(internalDataSubmission, agencyExportSubmission);
        }

        /// <summary>
        /// Merges an agency copy of an entry with the internal datastore's version
        /// of the same entry (undoing any exclusions performed for export to the Agency)
        /// </summary>
        public static void MergeInternalData(PR3Entry agencyExportEntry, PR3Entry internalDataEntry)
        {
            DataObjectInitializer.InstantiateSubfields(agencyExportEntry);
            MergeObject(internalDataEntry, agencyExportEntry);
        }

        private static void MergeObject(object source, object target)
        {
            // If the source is null, just return (nothing to merge)
            if (source == null)
                return;

            Type objType = source.GetType();

            // If the class isn't flagged as exportable, ignore it
            if (AttributeCache.GetAttribute<PR3ExportableClassAttribute>(objType) == null)
                return;

            // If the source and target aren't the same type, ignore them
            if (target != null && target.GetType() != objType)
                return;

            // Internal fields are copied from source to target; other structured fields are merged recursively
            foreach (var property in objType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty))
            {
                var exportableAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(property);
                if (exportableAttr == null)
                    continue;

                var targetFieldValue = (target == null ? null : property.GetValue(target, null));
                var sourceFieldValue = property.GetValue(source, null);

                switch(exportableAttr.Structure)
                {
                    case XmlExportStructure.Attribute:
                    case XmlExportStructure.ElementCData:
                    case XmlExportStructure.ElementCDataCollection:
                    case XmlExportStructure.SingleValueElement:
                    case XmlExportStructure.SingleValueElementCollection:
                        if (exportableAttr.ExportLevel == Common.Transfer.ExportLevel.Internal
                            && target != null)
                        {
                            property.SetValue(target, sourceFieldValue, null);
                        }
                        break;
                    case XmlExportStructure.StructuredElement:
                        if (exportableAttr.ExportLevel == Common.Transfer.ExportLevel.Internal)
                        {
                            // If we have a field marked internal, the version from the source object is used
                            if (target != null)
                                property.SetValue(target, sourceFieldValue, null);
                        }
                        else 
                        {
                            // If there is a target value available, recurse.
                            if (sourceFieldValue is IEnumerable)
                            {
                                if (targetFieldValue != null && targetFieldValue is IEnumerable)
                                {
                                    // Perform the merge on each member of the collection
                                    var sourceCollection = ((IEnumerable)sourceFieldValue).Cast<object>();
                                    var targetCollection = ((IEnumerable)targetFieldValue).Cast<object>();
                                    for (int i = 0; i < sourceCollection.Count(); i++)
                                    {
                                        var source_item = sourceCollection.Skip(i).FirstOrDefault();
                                        var target_item = targetCollection.Skip(i).FirstOrDefault();

                                        // Merge each source member into the target member at the same index
                                        MergeObject(source_item, target_item);
                                    }
                                }
                            }
                            else
                            {
                                MergeObject(sourceFieldValue, targetFieldValue);
                            }
                        }
                        break;
                }
                

            }
        }
    }
}
