/*
 * Represents an entry in a transfer-package import list. When it is built with a container, it
 * records that submission's ID, title, article and date and sets FromSubmission. GetViewable reads
 * the entry from the package, either from the submission's declarations or directly. It does this
 * with attachment saving and merge fixup switched off, then returns a cloned preview copy and
 * switches both flags back on. GenerateWarnings runs from the constructor and on every IsChecked
 * change, and flags an entry whose InternalID already exists in the local repository.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
  public class ImportingEntryItemModel : ImportingItemModel
  {
    private string _submissionID;
    private PR3Entry _viewable;
    private string _SubmissionTitle;
    private string _SubmissionAPArticle;
    private DateTime? _SubmissionDate;

    public ImportingEntryItemModel(PackageItem item, PackageItem container = null)
      : base(item)
    {
      if (container != null)
      {
        _submissionID = container.InternalID;
        this.SubmissionTitle = container.Title;
        this.SubmissionAPArticle = container.APArticle;
        this.SubmissionDate = container.SubmissionDate;

        this.FromSubmission = true;
      }
      else
      {
        this.FromSubmission = false;
      }

      this.GenerateWarnings();
    }

    public bool FromSubmission { get; set; }

    public string SubmissionID { get { return _submissionID; } }

    public string SubmissionTitle
    {
      get
      {
        return _SubmissionTitle;
      }
      set
      {
        if (_SubmissionTitle != value)
        {
          _SubmissionTitle = value;
          this.OnPropertyChanged("SubmissionTitle");
        }
      }
    }

    public string SubmissionAPArticle
    {
      get
      {
        return _SubmissionAPArticle;
      }
      set
      {
        if (_SubmissionAPArticle != value)
        {
          _SubmissionAPArticle = value;
          this.OnPropertyChanged("SubmissionAPArticle");
        }
      }
    }

    public DateTime? SubmissionDate
    {
      get
      {
        return _SubmissionDate;
      }
      set
      {
        if (_SubmissionDate != value)
        {
          _SubmissionDate = value;
          this.OnPropertyChanged("SubmissionDate");
        }
      }
    }

    public PR3Entry GetViewable(PR3TransferPackage package)
    {
      package.DataReader.CanSaveAttachmentsOnRetrieveData = false;
      // Make sure Protocols aren't fixed up... Keep them as they came in...
      package.DataReader.CanMergeAndFixupData = false;

      if (FromSubmission)
      {
        var submission = package.DataReader.RetrieveSubmission(_submissionID, null);
        // Null when the submission is missing or none of its declarations' entries has the item's
        // InternalID; the first match wins.
        _viewable = submission == null ? null : submission.Declarations.Where(d => d.Entries != null).SelectMany(d => d.Entries).FirstOrDefault(ent => ent != null && ent.InternalID == this.Item.InternalID);
      }
      else
      {
        _viewable = package.DataReader.RetrieveEntry(this.Item.InternalID, null);
      }

      // Now make a copy - so that our changes don't hose the original.
      if (_viewable != null)
      {
        // The ID is kept and then prefixed, so the preview copy never carries the original entry's
        // InternalID.
        _viewable = DataObjectInitializer.CloneEntry(_viewable, generateNewId: false);
        _viewable.InternalID = string.Format("PREVIEW_{0}", _viewable.InternalID);

        foreach (var d in _viewable.DocumentReferences)
        {
          // Each document reference loads its attachment from the package and gets the same prefix
          // on its AttachedDataID.
          d.AttachmentTempFile = package.AttachmentReader.RetrieveAttachment(d);
          d.AttachedDataID = string.Format("PREVIEW_{0}", d.AttachedDataID);
        }

      }

      package.DataReader.CanSaveAttachmentsOnRetrieveData = true;
      package.DataReader.CanMergeAndFixupData = true;

      return _viewable;
    }

    protected override void GenerateWarnings()
    {
      if (base.Warnings == null)
      {
        // The collection is created once; later runs clear it in place, so anything bound to
        // Warnings keeps the same instance.
        base.Warnings = new System.Collections.ObjectModel.ObservableCollection<ImportWarning>();
      }
      else
      {
        base.Warnings.Clear();
      }

      // An unchecked item ends with an empty warning list.
      if (!this.IsChecked) return;

      using (var rdr = new EntryReader(DataRepository.Current))
      {
        if (rdr.EntryExists(base.Item.InternalID))
        {
          base.Warnings.Add(new ImportWarning(FormLabels.TransferPackageImportEntryExists));
        }
      }
    }
  }
}
