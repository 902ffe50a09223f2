using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
  /// <summary>
  /// The model for the import legacy data wizard.  It provides the 
  /// business behavior, but no state information.  That information
  /// is correctly stored in the state machine controller.
  /// </summary>
  public class BulkImportLegacyDataWizardModel : PropertyChangeBase
  {
    private bool _setEntryStatus;
    private string _submissionTitle;
    private string _selectedDataTemplateID;
    /// <summary>
    /// List of the possible LegacyFileSpecifications that can be read from.
    /// </summary>
    private List<LegacyFileSpecification> _importFileSpecifications;
    /// <summary>
    /// LegacyFileSpecification file that is being read from.
    /// </summary>
    private LegacyFileSpecification _selectedImportFileSpec;
    /// <summary>
    /// Currently specified folder to select the files to import from
    /// </summary>
    private string _folderName;
    /// <summary>
    /// Collection of the actual files to import
    /// </summary>
    private ObservableCollection<string> _filesToImport;
    /// <summary>
    /// Currently specified file to import.
    /// </summary>
    private string _fileName;
    /// <summary>
    /// Submission that has just been imported from the legacy file.
    /// </summary>
    private LegacySubmission _importedSubmission;
    /// <summary>
    /// Did the import cause a stopping error?
    /// </summary>
    private bool _importError;
    /// <summary>
    /// Did the import create a warning?
    /// </summary>
    private bool _importWarning;
    /// <summary>
    /// What was the feedback to the user about the import (include error & warning information).
    /// </summary>
    private string _userMessage;
    /// <summary>
    /// What is the ultimate PR3 Submission that's to be imported...
    /// </summary>
    private PR3Submission _transformedSubmission;

    /// <summary>
    /// Results of the transformation - an indication of how well it fit the current data model.
    /// </summary>
    private List<DataObjectInitializer.LegacySubmissionResults> _results;
    private PR3EntryStatus _newEntryStatus = PR3EntryStatus.AcceptedByAgency;
    private PR3SubmissionStatus _newSubmissionStatus = PR3SubmissionStatus.AcceptedByAgency;
    private int _progressTotal;
    private int _progressCurrent;
    private List<PR3Submission> _transformedSubmissions = new List<PR3Submission>();

    /// <summary>
    /// Instantiates the model and gathers a default set of information
    /// that assists in making the user experience easier.
    /// </summary>
    public BulkImportLegacyDataWizardModel()
    {
      if (PluginManager.Current.Plugins.Count() > 0)
      {
        this.DataTemplates = PluginManager.Current.Plugins.Where(dtp => DataTemplateFeatureSupport.SupportsLegacyImport(dtp.Info.ID)).ToList();
        if (this.DataTemplates.Any(dt => dt.Info.ID == PluginManager.Current.DefaultPlugin.Info.ID))
        {
          // Our preferred type is the default
          this.SelectedDataTemplateID = PluginManager.Current.DefaultPlugin.Info.ID;
        }
        else
        {
          // Otherwise, pick the first one we find.
          this.SelectedDataTemplateID = this.DataTemplates.Any() ? this.DataTemplates.First().Info.ID : null;
        }

        FilesToImport = new ObservableCollection<string>();
      }
    }

    public bool SetEntryStatus
    {
      get
      {
        return _setEntryStatus;
      }
      set
      {
        if (_setEntryStatus != value)
        {
          _setEntryStatus = value;
          this.OnPropertyChanged("SetEntryStatus");
        }
      }
    }

    /// <summary>
    /// Once with an Entry, it's set the status.  Independent of the submission.
    /// Defaults to "Approved".
    /// </summary>
    public PR3EntryStatus NewEntryStatus
    {
      get
      {
        return _newEntryStatus;
      }
      set
      {
        if (_newEntryStatus != value)
        {
          _newEntryStatus = value;
          this.OnPropertyChanged("NewEntryStatus");
        }
      }
    }

    /// <summary>
    /// With bulk import and no entries, set the submission status for resulting submissions.
    /// Defaults to "Approved".
    /// </summary>
    public PR3SubmissionStatus NewSubmissionStatus
    {
      get
      {
        return _newSubmissionStatus;
      }
      set
      {
        if (_newSubmissionStatus != value)
        {
          _newSubmissionStatus = value;
          this.OnPropertyChanged("NewSubmissionStatus");
        }
      }
    }

    public IEnumerable<EntryStatusSelection> EntryStatusOptions { get { return EntryStatusSelection.GenerateWithoutNullOption(); } }
    public IEnumerable<SubmissionStatusSelection> SubmissionStatusOptions { get { return SubmissionStatusSelection.GenerateWithoutNullOption(); } }

    /// <summary>
    /// The title of the new submission.
    /// </summary>
    public string SubmissionTitle
    {
      get { return _submissionTitle; }
      set
      {
        _submissionTitle = value;
        this.OnPropertyChanged("SubmissionTitle");
      }
    }

    public void SetSubmissionTitle()
    {
      // If there isn't a value - then build one...
      if (string.IsNullOrWhiteSpace(this.SubmissionTitle))
      {
        SubmissionTitle = string.Format(FormLabels.LegacyImport_SubmissionTitleFormat, "{FileName}", DateTime.Now.ToString("yyyy-MMM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// The currently selected data templated.  This determines which 
    /// LegacyFileSpecifications are supported for reading.
    /// </summary>
    public string SelectedDataTemplateID
    {
      get
      {
        return _selectedDataTemplateID;
      }
      set
      {
        if (_selectedDataTemplateID != value)
        {
          _selectedDataTemplateID = value;
          this.OnPropertyChanged("SelectedDataTemplateID");
          this.UpdateImportFileSpecifications();
        }
      }
    }

    /// <summary>
    /// The DataTemplatePluginBase that have Legacy data imports.
    /// </summary>
    public List<DataTemplatePluginBase> DataTemplates { get; private set; }

    /// <summary>
    /// Change the import file specifications based upon the current data template.
    /// </summary>
    private void UpdateImportFileSpecifications()
    {
      if (string.IsNullOrWhiteSpace(this.SelectedDataTemplateID))
      {
        this._importFileSpecifications = null;
        this.OnPropertyChanged("ImportFileSpecifications");
        this.SelectedImportFileSpec = null;
        return;
      }

      var template = PluginManager.Current.GetPlugin(this.SelectedDataTemplateID);
      if (template == null ||
        template.LegacyDataObjectFactory == null ||
        template.LegacyDataObjectFactory.LegacyImport == null ||
        template.LegacyDataObjectFactory.LegacyImport.SupportedFileSpecs == null)
      {
        this._importFileSpecifications = null;
        this.OnPropertyChanged("ImportFileSpecifications");
        this.SelectedImportFileSpec = null;
        return;
      }

      this._importFileSpecifications = template.LegacyDataObjectFactory.LegacyImport.SupportedFileSpecs.ToList();
      this.OnPropertyChanged("ImportFileSpecifications");

      if (!_importFileSpecifications.Contains(_selectedImportFileSpec))
      {
        _selectedImportFileSpec = _selectedImportFileSpec = ImportFileSpecifications.FirstOrDefault();
      }

      this.OnPropertyChanged("SelectedImportFileSpec");
    }

    /// <summary>
    /// The list of LegacyFileSpecifications that indicates the possible list 
    /// of files we can read from.
    /// </summary>
    public List<LegacyFileSpecification> ImportFileSpecifications
    {
      get { return _importFileSpecifications; }
    }

    /// <summary>
    /// The LegacyFileSpecification that's used to determine how to import the file.
    /// </summary>
    public LegacyFileSpecification SelectedImportFileSpec
    {
      get
      {
        return _selectedImportFileSpec;
      }
      set
      {
        if (_selectedImportFileSpec != value)
        {
          _selectedImportFileSpec = value;
          this.OnPropertyChanged("SelectedImportFileSpec");
        }
      }
    }

    /// <summary>
    /// The Folder to process for legacy files
    /// </summary>
    public string FolderName
    {
      get
      {
        return _folderName;
      }
      set
      {
        if (_folderName != value)
        {
          _folderName = value;
          this.OnPropertyChanged("FolderName");
          this.OnPropertyChanged("FolderSelected");
        }
      }
    }

    /// <summary>
    /// Has the FolderName been specified?  Drives visibility conditions.
    /// </summary>
    public bool FolderSelected
    {
      get { return !string.IsNullOrWhiteSpace(this.FolderName); }
    }

    /// <summary>
    /// Collection of Files to Import into PR3
    /// </summary>
    public ObservableCollection<string> FilesToImport
    {
      get { return _filesToImport; }
      set { 
        _filesToImport = value;
        OnPropertyChanged("FilesToImport");
      }
    }

    /// <summary>
    /// The file name to use when processing the import.
    /// </summary>
    public string FileName
    {
      get
      {
        return _fileName;
      }
    }

    /// <summary>
    /// Results of the import of the raw data (e.g. CSV or WPF Legacy PR2 data)
    /// </summary>
    public LegacySubmission ImportedSubmission
    {
      get
      {
        return _importedSubmission;
      }
      set
      {
        if (_importedSubmission != value)
        {
          _importedSubmission = value;
          this.OnPropertyChanged("ImportedSubmission");
        }
      }
    }

    /// <summary>
    /// Was an error encountered as a result of the import?
    /// That should make the system prevent the user from continuing.
    /// </summary>
    public bool ImportError
    {
      get
      {
        return _importError;
      }
      set
      {
        if (_importError != value)
        {
          _importError = value;
          this.OnPropertyChanged("ImportError");
          this.OnPropertyChanged("ImportSuccess");
          this.OnPropertyChanged("CanFinish");
        }
      }
    }

    /// <summary>
    /// Was a warning encountered as a result of the import?
    /// That should prompt the user, but it will allow them to 
    /// continue.
    /// </summary>
    public bool ImportWarning
    {
      get
      {
        return _importWarning;
      }
      set
      {
        if (_importWarning != value)
        {
          _importWarning = value;
          this.OnPropertyChanged("ImportWarning");
          this.OnPropertyChanged("ImportSuccess");
        }
      }
    }

    /// <summary>
    /// The results were positive.  The import went without issue.
    /// </summary>
    public bool ImportSuccess
    {
      get
      {
        return !this.ImportWarning && !this.ImportError;
      }
    }

    /// <summary>
    /// A user feedback message with respect to the status of the import.
    /// Can be warning and error indicators.
    /// </summary>
    public string UserMessage
    {
      get
      {
        return _userMessage;
      }
      set
      {
        if (_userMessage != value)
        {
          _userMessage = value;
          this.OnPropertyChanged("UserMessage");
        }
      }
    }

    /// <summary>
    /// The Transformed PR3 Submission that may or may not be used as a result of
    /// the import.  The nature of how it is used depends upon the LastState of the
    /// StateMachineController
    /// </summary>
    public PR3Submission TransformedSubmission
    {
      get
      {
        return _transformedSubmission;
      }
      set
      {
        if (_transformedSubmission != value)
        {
          _transformedSubmission = value;
          this.OnPropertyChanged("TransformedSubmission");
          this.OnPropertyChanged("CanFinish");
        }
      }
    }

    public bool CanFinish { get { return !this.ImportError && this.TransformedSubmission != null; } }

    public List<DataObjectInitializer.LegacySubmissionResults> Results
    {
      get { return _results; }
      set
      {
        _results = value;
        this.OnPropertyChanged("Results");
      }
    }

    public List<PR3Submission> TransformedSubmissions
    {
      get { return _transformedSubmissions; }
      set
      {
        _transformedSubmissions = value;
        this.OnPropertyChanged("TransformedSubmissions");
      }
    }

    public int ProgressCurrent
    {
      get { return _progressCurrent; }
      set { _progressCurrent = value; this.OnPropertyChanged("ProgressCurrent"); }
    }

    public int ProgressTotal
    {
      get { return _progressTotal; }
      set { _progressTotal = value; this.OnPropertyChanged("ProgressTotal"); }
    }

    /// <summary>
    /// Handles the Importing of the File.
    /// Based upon the LegacyFileSpecification, it sends the file to the correct
    /// transformation utility.
    /// 
    /// This method sets the TransformedSubmission.ObjectTitle with the substitutions applied.
    /// </summary>
    public void ImportFile(LegacyDataObjectFactoryBase factory, string fileName)
    {
      System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
      _fileName = Path.Combine(this.FolderName, fileName);

      switch (Path.GetExtension(_fileName).ToLower())
      {
        case ".txt":
          this.SelectedImportFileSpec = ImportFileSpecifications.FirstOrDefault(sp => sp.Description == "Delimited Text");
          break;
        case ".xml":
          this.SelectedImportFileSpec = ImportFileSpecifications.FirstOrDefault(sp => sp.Description == "Protocol Reporter 2 Agency XML");
          break;
        default:
          this.SelectedImportFileSpec = new LegacyFileSpecification() { Description = string.Empty };
          break;
      }

      using (FileStream stream = System.IO.File.OpenRead(_fileName))
      {
        this.ImportedSubmission = factory.LegacyImport.ImportLegacySubmission(this.SelectedImportFileSpec, _fileName, stream);
      }

      PR3EntryStatus? entryStatus = (this.SetEntryStatus) ? (PR3EntryStatus?)this.NewEntryStatus : this.NewSubmissionStatus.ToEntryStatus();
      this.TransformedSubmission = factory.LegacyTransform.TransformLegacySubmission(this.ImportedSubmission, this.NewSubmissionStatus, entryStatus ?? PR3EntryStatus.AcceptedByAgency, ci);

      this.TransformedSubmission.ObjectTitle = this.SubmissionTitle.Replace("{FileName}", fileName);
    }
  }
}
