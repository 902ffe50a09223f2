/*
 * Computes a checksum for a PR3Submission by hashing a prepared deep copy of it into a tree of
 * PR3ChecksumValue nodes. The constructor copies the submission, clears fields that are excluded
 * from the checksum, and renumbers and refreshes the copy. It then calls HashObject, which walks
 * public properties marked PR3ExportableField by reflection, hashing each scalar with MD5 and
 * recursing into structured members. Each node's ComputedValue hashes its own value together with
 * its children's key=hash pairs, so the root's ComputedValue, exposed as Value, covers the whole
 * tree. ToXmlFile writes that tree and its result to an XML file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using System.Xml.Linq;
using System.Collections;
using System.Reflection;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using System.Security.Cryptography;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    public class PR3Checksum
    {
        /// <summary>
        /// Node of the checksum tree: Key is the element name (indexed as Name[i] for collection
        /// members), Value holds a leaf hash or null for object nodes, and Children holds nested
        /// nodes.
        /// </summary>
        public class PR3ChecksumValue
        {
            /// <summary>
            /// Caches ComputedValue after the first non-empty result, so later changes to Value or
            /// Children are not reflected once it is set; a node with nothing to hash keeps null
            /// here and is recomputed on each read.
            /// </summary>
            string _computedValue;
            public override string ToString()
            {
                return ComputedValue;
            }

            /// <summary>
            /// Writes this node's Key and its leaf Value, not the computed hash, then nests each
            /// child's element inside it, mirroring the tree's shape.
            /// </summary>
            internal void ToXml(XElement root)
            {
                XElement checksumValue = new XElement("ChecksumValue");
                checksumValue.Add(
                    new XAttribute("Key", this.Key));
                if (this.Value != null)
                    checksumValue.Add(new XAttribute("Value", this.Value));
                if (this.Children != null)
                {
                    foreach (var child in this.Children)
                    {
                        child.ToXml(checksumValue);
                    }
                }
                root.Add(checksumValue);
            }

            public string Key { get; set; }

            public string Value { get; set; }

            public string ComputedValue
            {
                get
                {
                    if (_computedValue == null)
                    {
                        // For a node with Value null and children A (computed h1) and B (computed
                        // empty), the list becomes just "A=h1", which is then hashed; a leaf with
                        // Value v and no children hashes just v, so a leaf's result is a hash of
                        // the already hashed field text.
                        var nonEmptyKeysAndValues = new List<string>();

                        // Add the node's own value first, followed by the children's
                        if (!string.IsNullOrWhiteSpace(this.Value))
                            nonEmptyKeysAndValues.Add(this.Value);

                        foreach (var cv in this.Children)
                        {
                            if (!string.IsNullOrWhiteSpace(cv.ComputedValue))
                                nonEmptyKeysAndValues.Add(string.Format("{0}={1}", cv.Key, cv.ComputedValue));
                        }

                        // When neither the value nor any child contributes, nothing is cached and
                        // the getter returns an empty string, which in turn makes the parent skip
                        // this node.
                        if (nonEmptyKeysAndValues.Any())
                            _computedValue = HashString(string.Join("\n", nonEmptyKeysAndValues.ToArray()));
                    }

                    if (_computedValue == null)
                        return string.Empty;
                    return _computedValue;
                }
            }

            public List<PR3ChecksumValue> Children { get; set; }

            public PR3ChecksumValue(string key, string value)
            {
                this.Key = key;
                this.Value = value;
                this.Children = new List<PR3ChecksumValue>();
            }
        }

        private PR3Submission _target;
        private DataRepository _attachRepo;
        private PR3ChecksumValue _value;
        private Helpers.ReferenceDataCache _referenceResolver;

        /// <summary>
        /// Null when the constructor's deep copy returned null; otherwise the root node's combined
        /// hash.
        /// </summary>
        public string Value
        {
            get
            {
                if (_value == null)
                    return null;
                return _value.ComputedValue;
            }
        }

        /// <summary>
        /// attachRepo and referenceResolver are optional: without the repository, document
        /// attachment contents are left out of the hash, and without the resolver, entry references
        /// are hashed as they stand on the copy.
        /// </summary>
        public PR3Checksum(PR3Submission submission, DataRepository attachRepo = null, Helpers.ReferenceDataCache referenceResolver = null)
        {
            _target = submission;
            _attachRepo = attachRepo;
            _referenceResolver = referenceResolver;

            // Make a deep copy of the data. We'll want to wipe out certain fields that don't
            // count toward the checksum, but we can't wipe out actual submission data
            var submissionCopy = DataObjectInitializer.DeepCopySubmission(submission);
            if (submissionCopy != null)
            {
                // Clear the checksum value itself
                submissionCopy.REPORT_ChecksumValue = null;

                // The checksum is supposed to include all fields, so make sure everything is instantiated
                DataObjectInitializer.InstantiateSubfields(submissionCopy);

                // Certain values are supposed to be exempted from the checksum. Clear them out
                submissionCopy.SubmissionDate = null;

                // Prepare for checksum - calculates version numbers, renumbers, and recalculates entry lists
                submissionCopy.StampVersion();
                submissionCopy.RenumberDeclarations();
                submissionCopy.RenumberEntries();
                submissionCopy.RefreshChildObjectData();

                // Make sure all references are up to date as per the current state of data
                if (submissionCopy.Declarations != null && _referenceResolver != null)
                {
                    // Flattens the references of every entry across all declarations of the copy,
                    // skipping declarations or entries whose lists are null, into one sequence for
                    // the resolver.
                    _referenceResolver.UpdateReferencesPermanent(submissionCopy.Declarations
                        .Where(d => d.Entries != null)
                        .SelectMany(d => d.Entries)
                        .Where(e => e.References != null)
                        .SelectMany(e => e.References));
                }

                // Now hash the contents of the submission
                _value = HashObject(string.Empty, submissionCopy);
            }
        }

        /// <summary>
        /// One MD5 instance is shared by HashString and HashStream across all PR3Checksum objects;
        /// each hash is 16 bytes, so the Base64 strings are 24 characters.
        /// </summary>
        private static MD5 hashAlgo = MD5.Create();
        private static string HashString(string text)
        {
            // Text is encoded as UTF-32 before hashing, so a given string always yields the same
            // bytes.
            return Convert.ToBase64String(hashAlgo.ComputeHash(UnicodeEncoding.UTF32.GetBytes(text)));
        }

        private static string HashStream(MemoryStream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return Convert.ToBase64String(hashAlgo.ComputeHash(stream.ToArray()));
        }

        /// <summary>
        /// Reads the attachment identified by attachedDataID into memory and adds a CONTENTS child
        /// holding the hash of its bytes, so changed attachment contents change the document's
        /// checksum even if its other fields stay the same.
        /// </summary>
        private void AppendAttachmentDataTo(PR3ChecksumValue checksum, string attachedDataID)
        {
            using (var reader = new AttachmentReader(_attachRepo))
            {
                using (var attach = new MemoryStream())
                {
                    reader.RetrieveAttachment(attachedDataID, attach);
                    checksum.Children.Add(new PR3ChecksumValue("CONTENTS", HashStream(attach)));
                }
            }
        }

        /// <summary>
        /// Writes a Checksum root element holding the whole node tree, with the final hash in its
        /// Result attribute; it relies on the constructor having built a tree.
        /// </summary>
        public void ToXmlFile(string filename)
        {
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"));
            XElement root = new XElement("Checksum");
            doc.Add(root);
            _value.ToXml(root);
            root.SetAttributeValue("Result", Value);
            doc.Save(filename);
        }

        private PR3ChecksumValue HashObject(string key, object obj)
        {
            Type objType = obj.GetType();
            // Every object reached, including nested structured values and collection members,
            // must carry PR3ExportableClass; otherwise hashing stops with an exception naming the
            // type and element key.
            if (AttributeCache.GetAttribute<PR3ExportableClassAttribute>(objType) == null)
                throw new InvalidOperationException(string.Format("Could not export type {0} to element {1}. The class is not marked PR3ExportableClass.", objType.FullName, key));

            if (key == null)
                key = string.Empty;

            PR3ChecksumValue currentValue = new PR3ChecksumValue(key, null);

            // If we're hashing a PR3Document and we have an attachment reader, we'll want to grab
            // the contents of the attachment and hash it as well.
            if (obj is PR3Document && _attachRepo != null && !string.IsNullOrWhiteSpace((obj as PR3Document).AttachedDataID))
            {
                AppendAttachmentDataTo(currentValue, (obj as PR3Document).AttachedDataID);
            }

            // A property counts only when it is marked PR3ExportableField, is not at Internal
            // export level, is not marked IgnoredInChecksum, and is non-null at run time.
            foreach (PropertyInfo c in objType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
            {
                var exportableAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(c);
                if (exportableAttr == null)
                    continue;

                if(exportableAttr.ExportLevel == ExportLevel.Internal)
                    continue;

                if (AttributeCache.GetAttribute<Data.Common.DataTypes.IgnoredInChecksumAttribute>(c) != null)
                    continue;

                if (string.IsNullOrWhiteSpace(exportableAttr.ElementName))
                    exportableAttr.ElementName = c.Name;

                object fieldValue = c.GetValue(obj, null);

                if (fieldValue == null)
                    continue;

                switch (exportableAttr.Structure)
                {
                    case XmlExportStructure.Attribute:
                    case XmlExportStructure.ElementCData:
                    case XmlExportStructure.SingleValueElement:
                        // Empty or whitespace strings are skipped, so they hash the same as a null
                        // property.
                        if (fieldValue is string && string.IsNullOrWhiteSpace((string)fieldValue))
                            continue;
            
                        if (fieldValue is DateTime)
                        {
                            // round-trip format "o" is used to store a date/time string
                            var dateTimeValue = (DateTime)fieldValue;
                            // Converting to UTC before formatting with "o" makes values that
                            // denote the same instant produce the same string; ToUniversalTime
                            // treats an Unspecified kind as local time.
                            dateTimeValue = dateTimeValue.ToUniversalTime();
                            currentValue.Children.Add(new PR3ChecksumValue(exportableAttr.ElementName, HashString(dateTimeValue.ToString("o"))));
                            continue;
                        }

                        currentValue.Children.Add(new PR3ChecksumValue(exportableAttr.ElementName, HashString(fieldValue.ToString())));
                        continue;
                    case XmlExportStructure.SingleValueElementCollection:
                    case XmlExportStructure.ElementCDataCollection:
                        // The index starts at -1 and is incremented before the null check, so null
                        // members leave gaps: a list [a, null, b] gives keys Name[0] and Name[2],
                        // keeping each member's position in the hash.
                        int elementCollectionIndex = -1;
                        var fieldCollection = (fieldValue as IEnumerable);
                        if (fieldCollection == null)
                            continue;
                        foreach (object child in fieldCollection)
                        {
                            elementCollectionIndex++;

                            if (child == null)
                                continue;

                            // elementName[i] is inserted as the vector name for each member of the collection
                            string idxElementName = string.Format("{0}[{1}]", exportableAttr.ElementName, elementCollectionIndex);
                            currentValue.Children.Add(new PR3ChecksumValue(idxElementName, HashString(child.ToString())));
                        }
                        continue;
                    case XmlExportStructure.StructuredElement:
                        // A collection of structured objects recurses into each non-null member
                        // with an indexed key; a single object recurses under the element name.
                        if (XmlExportHelpers.IsCollectionType(c.PropertyType))
                        {
                            int childElementCtr = -1;
                            var childCollection = (fieldValue as IEnumerable);
                            if (childCollection == null)
                                continue;
                            foreach (object child in childCollection)
                            {
                                childElementCtr++;

                                if (child == null)
                                    continue;

                                string idxElementName = string.Format("{0}[{1}]", exportableAttr.ElementName, childElementCtr);
                                currentValue.Children.Add(HashObject(idxElementName, child));
                            }
                        }
                        else
                        {
                            currentValue.Children.Add(HashObject(exportableAttr.ElementName, fieldValue));
                        }
                        break;
                }
            }

            // Order the children by key
            currentValue.Children = currentValue.Children.Where(c => c != null).OrderBy(c => c.Key).ToList();

            // A node that has its own value but no children is dropped
            if (!string.IsNullOrWhiteSpace(currentValue.Value) && !currentValue.Children.Any())
                return null;

            return currentValue;
        }
    }
}
