using Ionic.Zip;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
	public class PR3TransferPackageDataManager
	{
		private readonly PR3TransferPackage _package;
		private PR3XmlExporter _exporter;
		private DataRepository _attachRepo;
		private DataRepository _declarationRepo;
		private ReferenceDataCache _referenceResolver;

		/// <summary>
		/// Occurs when data has been removed from the specified ZIP file.
		/// </summary>
		public event Action<ZipFile, List<string>> DataRemoved;

		private void TriggerDataRemoved(ZipFile zip, List<string> internalIds)
		{
			if (DataRemoved != null)
			{
				DataRemoved(zip, internalIds);
			}
		}

        /// <summary>
		/// Deletes data from the package.
		/// </summary>
		/// <param name="internalIds">The entry internal IDs.</param>
		public void DeleteData(IEnumerable<string> internalIds)
		{
			using (ZipFile zip = _package.CreateZipFile())
			{
				LoggingWrapper.Info("Deleting items from the transfer package with internal IDs: {0}", string.Join(", ", internalIds));
				zip.RemoveEntries(internalIds.Select(x => GetDataFilename(x)).ToList());
				TriggerDataRemoved(zip, internalIds.ToList());
			}
		}

		/// <summary>
		/// Adds the attachments to the specified ZIP file.
		/// </summary>
		/// <param name="zip">The zip.</param>
		/// <param name="attachmentIds">The attachment ids.</param>
		/// <param name="attachmentReader">The attachment reader.</param>
        public void AddAttachmentsTo(ZipFile zip, IEnumerable<string> attachmentIds, AttachmentReader attachmentReader)
        {
            foreach (var attachId in attachmentIds)
            {
                AddAttachmentTo(zip, attachId, attachmentReader);
            }
        }

		private void AddAttachmentTo(ZipFile zip, string attachmentId, AttachmentReader attachmentReader)
		{
			string filename = GetAttachmentFilename(attachmentId);
			if (zip.ContainsEntry(filename)) { return; }

			LoggingWrapper.Debug("Saving {0}", filename);
			try
			{
				string tempFile = Path.GetTempFileName();
				try
				{
				using (FileStream tempStream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
				{
					try
					{
						attachmentReader.RetrieveAttachment(attachmentId, tempStream);
					}
					catch (Exception attachmentEx)
					{
						LoggingWrapper.Error(string.Format("Error retrieving attachment {0}", attachmentId), attachmentEx);
						return;
					}

					tempStream.Seek(0, SeekOrigin.Begin);
					zip.AddEntry(filename, tempStream);
					zip.Save();
				}
				}
				finally
				{
					File.Delete(tempFile);
				}
			}
			catch (ZipException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
			catch (IOException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
			catch (ArgumentException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
			catch (NotSupportedException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
			catch (System.Security.SecurityException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
			catch (ObjectDisposedException ex)
			{
				LoggingWrapper.Error(string.Format("Error saving attachment to transport package {0}", attachmentId), ex);
			}
		}

        /// <summary>
        /// Occurs when a submission has been written to the package.
        /// </summary>
		public event Action<PR3Submission> SubmissionWritten;

		private void TriggerSubmissionWritten(PR3Submission sub)
		{
			if (SubmissionWritten != null)
			{
				SubmissionWritten(sub);
			}
		}

		/// <summary>
		/// Adds the submission to package.
		/// </summary>
		/// <param name="submission">The submission.</param>
		public void AddSubmissionToPackage(PR3Submission submission)
		{
			LoggingWrapper.Info("Attempting write a submission to the transfer package");
			SaveData(null, new PR3Submission[] { submission });
		}

		/// <summary>
		/// Adds the submission data to specified ZIP file and exports.
		/// </summary>
		/// <param name="zip">The zip.</param>
		/// <param name="submission">The submission.</param>
		private void AddSubmissionDataTo(ZipFile zip, PR3Submission submission)
		{
			var filename = GetDataFilename(submission.InternalID);
			LoggingWrapper.Debug("Saving {0}", filename);
			System.Xml.Linq.XDocument xdoc = null;

			if (!_package.IsAgencyExport)
			{
				//If the data will become part of the database, we must make a copy of existing PR3 objects, before renumbering, 
				//such that the GUIDs will be preserved.

				var deepCopySubmission = DataObjectInitializer.DeepCopySubmission(submission);

				//The submission will be transported as a replacement for the same submission in the database, and therefore we 
				//must automatically re-number all the content prior to export.
				if (deepCopySubmission != null)
				{
					deepCopySubmission.RenumberEntries();
					deepCopySubmission.RenumberDeclarations();

					//Refresh data that must be moved into XML elements.
					deepCopySubmission.RefreshChildObjectData();

					var referencesInSubmission = deepCopySubmission.Declarations
						.SelectMany(d => d.Entries)
						.Where(e => e.References != null)
						.SelectMany(e => e.References)
						.ToList();
					if (referencesInSubmission != null && _referenceResolver != null)
					{
						_referenceResolver.UpdateReferencesPermanent(referencesInSubmission);
					}

					xdoc = _exporter.Export(deepCopySubmission);
					using (MemoryStream ms = new MemoryStream())
					{
						xdoc.Save(ms);
						ms.Flush();
						zip.UpdateEntry(filename, ms.ToArray());
					}
				}
			}
			else
			{
				//If the package is to be exported to an agency, we can use the source GUIDs, and ignore any content-specific numbering.
				xdoc = _exporter.Export(submission);
				using (MemoryStream ms = new MemoryStream())
				{
					xdoc.Save(ms);
					ms.Flush();
					zip.UpdateEntry(filename, ms.ToArray());
				}
			}
		}

		/// <summary>
		/// Gets the attachment ids for submission.
		/// </summary>
		/// <param name="submissionn">The submissionn.</param>
		/// <returns></returns>
		private IEnumerable<string> GetAttachmentIdsFor(PR3Submission submissionn)
		{
			//Reports
			var submissionAttachmentIds = submissionn.DocumentReferences == null ? new string[] { } :
				submissionn.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);

			//Declarations
			var declarations = submissionn.Declarations == null ? new Teltera.SG.ProtocolReporter3.Data.Common.DataTypes.PR3Declaration[] { } : submissionn.Declarations.ToArray();
			var declarationAttachmentIds = declarations.Where(d => d.DocumentReferences != null).SelectMany(d => d.DocumentReferences).Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);

			//Entry
			var entryAttachmentIds = declarations.Where(d => d.Entries != null).SelectMany(d => d.Entries).Where(e => e.DocumentReferences != null).SelectMany(e => e.DocumentReferences).Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);

			//Attach reports from previous entry
			var attachReportsFromPrevEntry = declarations.Where(d => d.Entries != null).SelectMany(d => d.Entries).Where(e => e.PreviousEntry != null && e.PreviousEntry.DocumentReferences != null).SelectMany(e => e.PreviousEntry.DocumentReferences).Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);

			return entryAttachmentIds.Union(declarationAttachmentIds).Union(submissionAttachmentIds).Union(attachReportsFromPrevEntry);
		}

		/// <summary>
		/// Occurs when an entry has been written to the package.
		/// </summary>
		public event Action<PR3Entry> EntryWritten;

		private void TriggerEntryWritten(PR3Entry entry)
		{
			if (EntryWritten != null)
			{
				EntryWritten(entry);
			}
		}

		/// <summary>
		/// Adds the entry to package.
		/// </summary>
		/// <param name="entry">The entry.</param>
		public void AddEntryToPackage(PR3Entry entry)
		{
			LoggingWrapper.Info("Attempting write an entry to the transfer package");
			SaveData(new PR3Entry[] { entry }, null);
		}

		/// <summary>
		/// Adds the entry data to specified ZIP file and exports.
		/// </summary>
		/// <param name="zip">The zip.</param>
		/// <param name="entry">The entry.</param>
		private void AddEntryDataTo(ZipFile zip, PR3Entry entry)
		{
			var filename = GetDataFilename(entry.InternalID);
			LoggingWrapper.Debug("Saving {0}", filename);

			var deepCopyEntry = DataObjectInitializer.DeepCopyEntry(entry);
			if (deepCopyEntry == null) { return; }

			if (deepCopyEntry.References != null && _referenceResolver != null)
			{
				_referenceResolver.UpdateReferencesPermanent(deepCopyEntry.References);
			}

			var xdoc = _exporter.Export(deepCopyEntry);
			using (MemoryStream ms = new MemoryStream())
			{
				xdoc.Save(ms);
				ms.Flush();
				zip.UpdateEntry(filename, ms.ToArray());
			}
		}

		/// <summary>
		/// Gets the attachment ids for entry.
		/// </summary>
		/// <param name="entry">The entry.</param>
		/// <returns></returns>
		private IEnumerable<string> GetAttachmentIdsFor(PR3Entry entry)
		{
			var entryAttachmentIds = entry.DocumentReferences == null ? Enumerable.Empty<string>() : entry.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);
			var attachReportsFromPrevEntry = entry.PreviousEntry == null || entry.PreviousEntry.DocumentReferences == null ? new string[] { } : entry.PreviousEntry.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);
			return entryAttachmentIds.ToList().Union(attachReportsFromPrevEntry.Where(r => !entryAttachmentIds.Contains(r))).ToList();
		}

		/// <summary>
		/// Gets or sets a function that will allow requests to cancel the packaging or extraction of a package.
		/// </summary>
		/// <value>The detect cancellation.</value>
		public Func<bool> DetectCancellation { get; set; }

		/// <summary>
		/// Occurs when data has been written to the specified ZIP file.
		/// </summary>
		public event Action<ZipFile> DataSaved;

		private void TriggerDataSaved(ZipFile zip)
		{
			if (DataSaved != null)
			{
				DataSaved(zip);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PR3TransferPackageDataManager"/> class.
		/// </summary>
		/// <param name="exportLevel">The export level.</param>
		public PR3TransferPackageDataManager(PR3TransferPackage package, ExportLevel exportLevel, DataRepository attachRepo, DataRepository declarationRepo, ReferenceDataCache referenceResolver)
		{
			_package = package;
			_attachRepo = attachRepo;
			_declarationRepo = declarationRepo;
			_exporter = new PR3XmlExporter(exportLevel);
			_referenceResolver = referenceResolver;
		}

		/// <summary>
		/// Save list of entries and/or submissions to the specified ZIP file.
		/// </summary>
    public void SaveData(IEnumerable<PR3Entry> entries, IEnumerable<PR3Submission> submissions)
		{
			bool cancel = false;
			LoggingWrapper.Info("Attempting write {0} entries and {1} submissions to transfer package", entries == null ? 0 : entries.Count(), submissions == null ? 0 : submissions.Count());
			using (AttachmentReader attachmentReader = new AttachmentReader(_attachRepo))
			using (ZipFile zip = _package.CreateZipFile())
			{
				if (entries != null)
				{
					foreach (PR3Entry entry in entries)
					{
						//Submit only those attachments that are associated with this entry (and the previous entry)
						if (entry.PreviousEntry != null) { entry.PreviousEntry.PreviousEntry = null; } //Make no reference to previous entry's attachments.
						AddEntryDataTo(zip, entry);
						AddAttachmentsTo(zip, GetAttachmentIdsFor(entry), attachmentReader);
						TriggerEntryWritten(entry);

						if (DetectCancellation != null) { cancel = DetectCancellation(); }
						if (cancel) { break; }
					}
				}

				if (submissions != null)
				{
					foreach (PR3Submission submission in submissions)
					{
						AddSubmissionDataTo(zip, submission);
						AddAttachmentsTo(zip, GetAttachmentIdsFor(submission), attachmentReader);
						TriggerSubmissionWritten(submission);

						if (DetectCancellation != null) { cancel = DetectCancellation(); }
						if (cancel) { break; }
					}
				}

				if (!cancel)
				{
					TriggerDataSaved(zip);
				}
			}
		}

		/// <summary>
		/// Gets the attachment filename.
		/// </summary>
		/// <param name="attachmentId">The attachment id.</param>
		/// <returns></returns>
		private string GetAttachmentFilename(string attachmentId)
		{
			return string.Format("{0}.attachment", attachmentId);
		}

		/// <summary>
		/// Gets the data filename.
		/// </summary>
		/// <param name="internalId">The internal id.</param>
		/// <returns></returns>
		private string GetDataFilename(string internalId)
		{
			return string.Format("{0}.xml", PathHelpers.ToUniqueSantizedFilename(internalId));
		}
	}
}
