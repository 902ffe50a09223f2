/*
 * Imports legacy submissions from either XML or backslash-delimited text into LegacySubmission
 * objects made of declarations and entries. ImportLegacySubmission dispatches on the spec's
 * Description. The XML path maps the root element name to an article and builds one declaration
 * per child whose name starts with "Declaration". The text path reads rows into dictionaries keyed
 * by header column, groups them by "Declaration Number" and builds one declaration per group,
 * using the row with Entry "0" as its header. Subclasses supply DetermineEntryArticle for both
 * formats and may override either CreateLegacyDeclaration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public abstract class LegacyImportBase
    {
        /// <summary>
        /// Separates fields in the text format; a header row must begin with "Protocol Article"
        /// followed by this character.
        /// </summary>
        private const char DELIMITER = '\\';

        /// <summary>
        /// Marks the points where physical lines were joined into one record, and becomes
        /// Environment.NewLine when the row dictionary is built. Any value that already contains
        /// this text is converted too.
        /// </summary>
        private const string TMP_MULTILINE_DELIMITER = "PR3_MULTILINE";

        /// <summary>
        /// Article codes given to a submission according to its XML root element name; the text
        /// format always uses ARTICLE_GENERAL.
        /// </summary>
        private const string ARTICLE_3A = "3.a";
        private const string ARTICLE_3B = "3.b";
        private const string ARTICLE_3C = "3.c";
        private const string ARTICLE_3D = "3.d";
        private const string ARTICLE_3E = "3.e";
        private const string ARTICLE_3F = "3.f";
        private const string ARTICLE_3G = "3.g";
        private const string ARTICLE_RESPONSE = "Response to Agency Request";
        private const string ARTICLE_GENERAL = "General";

        /// <summary>
        /// Wrapped with AsReadOnly, so adding to these shared lists throws instead of changing them
        /// for every caller.
        /// </summary>
        public static IList<string> PR2_ARTICLE_2A5_MINE_PLANT_STATUSES =
            new List<string>() { "operating", "closed-down", "abandoned" }.AsReadOnly();

        public static IList<string> PR2_ARTICLE_STATE_TOTAL_STATUSES =
            new List<string>() { "total" }.AsReadOnly();

        /// <summary>
        /// The filter becomes "Protocol Reporter 2 Agency XML(.xml)|*.xml". Only the Description is
        /// used to route an import.
        /// </summary>
        public static LegacyFileSpecification AGENCY_XML_SPEC = new LegacyFileSpecification() { Description = LegacyXmlFileDescription, FileFilter = string.Format("{0}{1}", LegacyXmlFileDescription, @"(.xml)|*.xml") };
        public static LegacyFileSpecification DELIMITED_TEXT_SPEC = new LegacyFileSpecification() { Description = LegacyTxtFileDescription, FileFilter = string.Format("{0}{1}", LegacyTxtFileDescription, @"(.txt)|*.txt") };

        public const string LegacyXmlFileDescription = "Protocol Reporter 2 Agency XML";
        public const string LegacyTxtFileDescription = "Delimited Text";


        public const string PR2_ARTICLE_2A1 = "2.a.(i)";
        public const string PR2_ARTICLE_2A2 = "2.a.(ii)";
        public const string PR2_ARTICLE_2A3 = "2.a.(iii)";
        public const string PR2_ARTICLE_2A4 = "2.a.(iv)";
        public const string PR2_ARTICLE_2A4A = "2.a.(iv)(a)";
        public const string PR2_ARTICLE_2A4B = "2.a.(iv)(b)";
        public const string PR2_ARTICLE_2A5 = "2.a.(v)";
        public const string PR2_ARTICLE_2A6A = "2.a.(vi)(a)";
        public const string PR2_ARTICLE_2A6B = "2.a.(vi)(b)";
        public const string PR2_ARTICLE_2A7A = "2.a.(vii)(a)";
        public const string PR2_ARTICLE_2A7B = "2.a.(vii)(b)";
        public const string PR2_ARTICLE_2A8A = "2.a.(viii)(a)";
        public const string PR2_ARTICLE_2A8B = "2.a.(viii)(b)";

        /// <summary>
        /// Matches a line starting with 2 or 3, a dot, a letter a to g, and optionally ".(" plus
        /// any run of i, v and x, then ")". Only the start is anchored, so "2.a.(iv)(a)\..." and
        /// "3.b\..." both match.
        /// </summary>
        private static Regex newRecordRegex = new Regex(@"^[23]\.[a-g](\.\([ivx]*\))?", RegexOptions.None);

        private LegacyFileSpecification[] _supportedFileSpecs;

        public abstract string DetermineEntryArticle(XNamespace ns, XElement entryElem, XElement entryInfoElem);
        public abstract string DetermineEntryArticle(Dictionary<string, string> entryItem);

        /// <summary>
        /// Built lazily on first read and cached for later calls.
        /// </summary>
        public virtual LegacyFileSpecification[] SupportedFileSpecs
        {
            get
            {
                if (_supportedFileSpecs == null)
                {
                    _supportedFileSpecs = new LegacyFileSpecification[] { AGENCY_XML_SPEC, DELIMITED_TEXT_SPEC };
                }
                return _supportedFileSpecs;
            }
        }

        /// <summary>
        /// The spec must be non-null. The text branch disposes its StreamReader, which also closes
        /// inputStream, while the XML branch leaves the stream open.
        /// </summary>
        public LegacySubmission ImportLegacySubmission(LegacyFileSpecification spec, string filename, Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentException("Input stream must be specified", "inputStream");
            }
            if (!inputStream.CanRead)
            {
                throw new ArgumentException(string.Format("{0} is not readable.", filename));
            }

            switch (spec.Description)
            {
                case LegacyXmlFileDescription:
                    return ImportLegacySubmissionXml(filename, XElement.Load(inputStream));
                case LegacyTxtFileDescription:
                    using (StreamReader reader = new StreamReader(inputStream, Encoding.Default))
                    {
                        return ImportLegacySubmissionDelimitedText(filename, reader);
                    }
                default:
                    throw new ImportException("Unrecognized file specification.");
            }
        }

        /// <summary>
        /// The default namespace of the root is used for every child element lookup. An
        /// unrecognised root name stops the import before any declaration is read.
        /// </summary>
        private LegacySubmission ImportLegacySubmissionXml(string filename, XElement rootElement)
        {
            LegacySubmission submission = new LegacySubmission();
            submission.InternalID = Guid.NewGuid().ToString();
            submission.FileName = filename;

            submission.APArticle = LegacySubmissionTypeToAPArticle(rootElement.Name.LocalName);
            if (submission.APArticle == null)
            {
                throw new ImportException("Import format not recognized: Root node does not appear to be of the appropriate type.");
            }

            XNamespace ns = rootElement.GetDefaultNamespace();
            foreach (var declElement in rootElement.Elements()
                                                   .Where(declElement => declElement.Name.LocalName.StartsWith("Declaration")))
            {
                submission.Declarations.Add(CreateLegacyDeclaration(ns, declElement));
            }
            return submission;
        }

        /// <summary>
        /// Header and Entries are both optional, so an element with neither yields an empty
        /// declaration. Header children other than Article, Attachments and EntryNumber go to
        /// DeclarationData in document order, and only when their text is not blank.
        /// </summary>
        public virtual LegacyDeclaration CreateLegacyDeclaration(XNamespace ns, XElement declElement)
        {
            LegacyDeclaration declaration = new LegacyDeclaration();
            declaration.InternalID = Guid.NewGuid().ToString();

            if (declElement.Element(ns + "Header") != null)
            {
                XElement header = declElement.Element(ns + "Header");
                if (header.Element(ns + "Article") != null)
                {
                    declaration.APArticle = header.Element(ns + "Article").Value;
                }

                foreach (var elem in header.Elements()
                                           .Where(e => !e.Name.LocalName.In("Article", "Attachments", "EntryNumber")))
                {
                    if (!string.IsNullOrWhiteSpace(elem.Value))
                    {
                        declaration.DeclarationData.Add(Tuple.Create(elem.Name.LocalName, elem.Value));
                    }
                }

                // Each Attachments element becomes one document and must contain a FileName child,
                // whose value is read without a null check.
                foreach (var elem in header.Elements()
                                           .Where(e => e.Name.LocalName == "Attachments"))
                {
                    PR3Document documentReference = new PR3Document();
                    documentReference.Title = elem.Element(ns + "FileName").Value;
                    if (elem.Element(ns + "Description") != null)
                    {
                        documentReference.Description = elem.Element(ns + "Description").Value;
                    }
                    declaration.DocumentReferences.Add(documentReference);
                }

            }
            if (declElement.Element(ns + "Entries") != null)
            {
                // Descendants collects Entry elements at any depth under Entries, not only direct
                // children.
                foreach (var entryElem in declElement.Element(ns + "Entries").Descendants(ns + "Entry"))
                {
                    LegacyEntry entry = new LegacyEntry();
                    entry.InternalID = Guid.NewGuid().ToString();

                    foreach (var elem in entryElem.Elements().Where(e => !e.Name.LocalName.In("Attachments")))
                    {
                        // The Article child goes through the subclass even when its text is blank.
                        // Every other child is stored only when it has non-blank text.
                        if (elem.Name.LocalName == "Article")
                        {
                            entry.APArticle = DetermineEntryArticle(ns, entryElem, elem);
                        }
                        else if (!string.IsNullOrWhiteSpace(elem.Value))
                        {
                            entry.EntryData.Add(Tuple.Create(elem.Name.LocalName, elem.Value));
                        }
                    }

                    foreach (var elem in entryElem.Elements()
                                           .Where(e => e.Name.LocalName == "Attachments"))
                    {
                        PR3Document documentReference = new PR3Document();
                        documentReference.Title = elem.Element(ns + "FileName").Value;
                        if (elem.Element(ns + "Description") != null)
                        {
                            documentReference.Description = elem.Element(ns + "Description").Value;
                        }
                        entry.DocumentReferences.Add(documentReference);
                    }
                    declaration.Entries.Add(entry);
                }
            }

            return declaration;
        }

        /// <summary>
        /// Returns null for any other root name, which the caller turns into an ImportException.
        /// </summary>
        private static string LegacySubmissionTypeToAPArticle(string name)
        {
            switch (name)
            {
                case "Submission3a":
                    return ARTICLE_3A;
                case "Submission3b":
                    return ARTICLE_3B;
                case "Submission3c":
                    return ARTICLE_3C;
                case "Submission3d":
                    return ARTICLE_3D;
                case "Submission3e":
                    return ARTICLE_3E;
                case "Submission3f":
                    return ARTICLE_3F;
                case "Submission3g":
                    return ARTICLE_3G;
                case "SubmissionGeneral":
                    return ARTICLE_GENERAL;
                case "SubmissionByAgencyRequest":
                    return ARTICLE_RESPONSE;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every row must have a "Declaration Number" column. The value is trimmed, so " 1" and "1"
        /// fall into the same declaration. GroupBy keeps declarations in the order their first rows
        /// appear.
        /// </summary>
        private LegacySubmission ImportLegacySubmissionDelimitedText(string filename, StreamReader reader)
        {
            LegacySubmission submission = new LegacySubmission();
            submission.InternalID = Guid.NewGuid().ToString();
            submission.FileName = filename;

            submission.APArticle = ARTICLE_GENERAL;

            var data = ReadDelimitedFileTo(reader);

            foreach (var group in data.GroupBy(x => x["Declaration Number"].Trim()))
            {
                submission.Declarations.Add(CreateLegacyDeclaration(group));
            }

            return submission;
        }

        /// <summary>
        /// Only the first row whose Entry is exactly "0", untrimmed, is the header, and it must
        /// have a "Protocol Article" column. Any further "0" rows are excluded from both the header
        /// and the entries.
        /// </summary>
        public virtual LegacyDeclaration CreateLegacyDeclaration(IGrouping<string, Dictionary<string, string>> group)
        {
            LegacyDeclaration declaration = new LegacyDeclaration();
            declaration.InternalID = Guid.NewGuid().ToString();

            var headerData = group.FirstOrDefault(x => x["Entry"] == "0");
            if (headerData == null)
            {
                throw new ImportException(string.Format("Declaration Header not found for declaration {0}", group.Key));
            }

            declaration.APArticle = headerData["Protocol Article"];

            if (headerData.Keys.Contains("Attachments"))
            {
                foreach (var reference in ParseDocumentReferences(headerData["Attachments"]))
                {
                    declaration.DocumentReferences.Add(reference);
                }
            }

            // Unlike entry data, header values are copied even when blank, and "Declaration
            // Number" is kept among them.
            foreach (var data in headerData.Where(x => !x.Key.In("Protocol Article", "Attachments", "Entry")))
            {
                declaration.DeclarationData.Add(Tuple.Create(data.Key, data.Value));
            }

            foreach (var item in group.Where(x => x["Entry"] != "0"))
            {
                LegacyEntry entry = new LegacyEntry();
                entry.InternalID = Guid.NewGuid().ToString();

                entry.APArticle = DetermineEntryArticle(item);

                if (item.Keys.Contains("Attachments"))
                {
                    foreach (var reference in ParseDocumentReferences(item["Attachments"]))
                    {
                        entry.DocumentReferences.Add(reference);
                    }
                }

                // Blank values are dropped, while the "Entry" and "Declaration Number" columns
                // stay in the entry data.
                foreach (var data in item.Where(x => !string.IsNullOrWhiteSpace(x.Value) && !x.Key.In("Protocol Article", "Attachments")))
                {
                    entry.EntryData.Add(Tuple.Create(data.Key, data.Value));
                }

                declaration.Entries.Add(entry);
            }

            return declaration;
        }

        /// <summary>
        /// Turns the text into one dictionary per record, keyed by the most recent header row. A
        /// record may span several physical lines, which are joined with the placeholder until the
        /// value count fits. For example, with 5 columns, "3.a\1\1\Some text" has 4 values. If the
        /// next line "continued\x" does not look like a new record, it is joined on, giving 5
        /// values, with the fourth becoming "Some text", a newline, and "continued".
        /// </summary>
        private List<Dictionary<string, string>> ReadDelimitedFileTo(StreamReader reader)
        {
            var legacySubmissionRows = new List<Dictionary<string, string>>();

            // Reading of the rows starts here:

            string[] columns = null;
            string line;
            string[] values = null;

            PeekableStreamReaderAdapter peekableReader = new PeekableStreamReaderAdapter(reader);

            while ((line = peekableReader.ReadLine()) != null)
            {
                // Blank lines are skipped, so they never count as continuation lines.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // A later header row replaces the earlier columns for the rows that follow. Empty
                // header pieces are removed, so a trailing backslash in the header is tolerated.
                if (line.StartsWith("Protocol Article" + DELIMITER))
                {
                    columns = line.Split(new char[] { DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    // Empty pieces are kept here so blank fields hold their column position.
                    values = line.Split(DELIMITER);

                    if (columns == null)
                    {
                        throw new ImportException("No columns found in the text file, or this is not a delimited file. Columns should start with 'Protocol Article'");
                    }

                    // do all this multiline mess ONLY if there is no room for the next value.

                    while (peekableReader.PeekLine() != null && values.Length < columns.Length)
                    {
                        // If the line still lacks values and the next line does not start a new record, append the next line
                        if (!IsNewRecord(peekableReader.PeekLine()))
                        {
                            // The joined text is split again from scratch, because the appended
                            // line may carry further delimiters.
                            line += TMP_MULTILINE_DELIMITER + peekableReader.ReadLine();
                            values = line.Split(DELIMITER);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // A following line with no backslash is always joined, even when the count
                    // already matches, because it cannot be a record of its own. This can push the
                    // count past the number of columns and cause the mismatch error.
                    while (peekableReader.PeekLine() != null && !peekableReader.PeekLine().Contains(DELIMITER))
                    {
                        line += TMP_MULTILINE_DELIMITER + peekableReader.ReadLine();
                        values = line.Split(DELIMITER);
                    }

                    if (columns.Count() == values.Count())
                    {
                        // Values map to columns by position, so column names must be unique or
                        // ToDictionary throws.
                        legacySubmissionRows.Add(values.Select((x, i) => Tuple.Create(columns[i], x.Replace(TMP_MULTILINE_DELIMITER, Environment.NewLine))).ToDictionary(t => t.Item1, t => t.Item2));
                    }
                    else
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.AppendLine("Error reading file");
                        builder.AppendLine();
                        builder.AppendLine("Number of columns does not match number of values.");
                        builder.AppendLine();
                        // The offending line is reported with any placeholders still in it.
                        builder.AppendLine(line);

                        throw new ImportException(builder.ToString());
                    }
                }
            }

            return legacySubmissionRows;
        }

        /// <summary>
        /// Be lax in the decision that a line is the start of a new record
        /// </summary>
        internal static bool IsNewRecord(string line)
        {
            return newRecordRegex.IsMatch(line) || line.StartsWith("Protocol Article");
        }

        /// <summary>
        /// Adds one line of lookahead over a StreamReader. PeekLine fills a single-line buffer and
        /// returns the same line until ReadLine takes it. A null buffer means nothing is held, so
        /// at end of stream each PeekLine asks the reader again.
        /// </summary>
        internal class PeekableStreamReaderAdapter
        {
            private StreamReader _streamReader;
            private string _buffer;

            public PeekableStreamReaderAdapter(StreamReader streamReader)
            {
                this._streamReader = streamReader;
                this._buffer = null;
            }

            public string PeekLine()
            {
                if (_buffer == null)
                {
                    _buffer = StreamHelpers.SafeReadLine(_streamReader);
                }
                return _buffer;
            }

            public string ReadLine()
            {
                string value;
                if (_buffer != null)
                {
                    value = _buffer;
                    _buffer = null;
                }
                else
                {
                    value = StreamHelpers.SafeReadLine(_streamReader);
                }
                return value;
            }
        }

        /// <summary>
        /// Splits on commas, trims each piece, then divides it at the last " - " into title and
        /// description. For example, "Report - Annual - Final" gives the title "Report - Annual"
        /// and the description "Final". A null or blank input yields an empty sequence.
        /// </summary>
        public IEnumerable<PR3Document> ParseDocumentReferences(string attachmentsNode)
        {
            if (string.IsNullOrWhiteSpace(attachmentsNode))
            {
                return Enumerable.Empty<PR3Document>();
            }

            List<PR3Document> results = new List<PR3Document>();
            // A whitespace-only piece such as the middle of "a, ,b" is not removed by the split
            // and becomes a document with an empty title.
            foreach (var attachmentCtx in attachmentsNode.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries))
            {
                string value = attachmentCtx.Trim();
                string title, description;
                if (value.Contains(" - "))
                {
                    title = value.Substring(0, value.LastIndexOf(" - "));
                    description = value.Substring(value.LastIndexOf(" - ") + 3);
                }
                else
                {
                    title = value;
                    description = null;
                }

                results.Add(new PR3Document()
                {
                    Title = title,
                    Description = description
                });
            }

            return results;
        }


    }
}
