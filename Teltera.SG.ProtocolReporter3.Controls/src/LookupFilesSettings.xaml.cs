/*
 * Lets the user manage three lookup files (agency, state and contributor), each held in a
 * LookupFileViewModel that a read-only text box binds to. The split-button commands map their
 * string parameter to a LookupSlot and ask for a file or a confirmation. AddOrReplaceLookupFile or
 * RemoveLookupFile then edits that slot's view model and calls SaveChanges right away. SaveChanges
 * uninstalls cleared or replaced files, installs new ones and writes their names into
 * SettingsManager's lookup settings, reloads through LookupLoader, and Initialize rebuilds the
 * view models from what LookupManager reports. Nothing is set up until both SettingsManager and
 * LookupManager are initialized, and the slot map must be filled by Initialize before any command
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

using Teltera.SG.ProtocolReporter3.Controls.Models;

using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;

using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls
{
  /// <summary>
  /// Interaction logic for LookupFilesSettings.xaml
  /// </summary>
  public partial class LookupFilesSettings : UserControl, ISettingsWindowSection, INotifyPropertyChanged
  {
    /// <summary>
    /// Backing store for HasChanges, which defaults to false. SaveChanges does nothing unless it is
    /// true, so every edit path sets it before saving.
    /// </summary>
    public static readonly DependencyProperty HasChangesProperty = DependencyProperty.Register("HasChanges", typeof(Boolean), typeof(LookupFilesSettings), new PropertyMetadata(false));
    
    public IEnumerable<ISettingsWindowSection> AllSections { get; set; }

    private enum LookupSlot { Agency, State, Contributor }
    /// <summary>
    /// Lets the command handlers and FixTargetFilename reach a slot's view model by enum instead of
    /// by property. InitializeLookupSlots refills it each time Initialize runs.
    /// </summary>
    private Dictionary<LookupSlot, LookupFileViewModel> _lookupDataSlots = new Dictionary<LookupSlot, LookupFileViewModel>();

    private LookupFileViewModel _agencyLookup;
    private LookupFileViewModel _stateLookup;
    private LookupFileViewModel _contributorLookup;

    #region Constructors

    public LookupFilesSettings()
    {
      InitializeComponent();
      // Loads the current lookup files into the view models. It returns without doing anything if
      // the settings or lookup managers aren't ready yet.
      Initialize();
    }

    #endregion Constructors

    #region Public Properties

    public Boolean HasChanges
    {
      get { return (Boolean)GetValue(HasChangesProperty); }
      set { SetValue(HasChangesProperty, value); }
    }

    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Uninstalls the file the slot held when it was last loaded, but only when the slot was
    /// cleared or a replacement is pending. An unchanged slot, or one that never had a file, is
    /// left alone. RemoveLookupFile clears everything except OriginalFilename, which is what lets
    /// this method see the cleared case.
    /// </summary>
    private void RemoveLookupFileData(LookupFileViewModel file)
    {
      if (file.OriginalFilename != null)
      {
        if (file.IsEmpty || file.ReplacePath != null)
        {
          LookupManager.Current.UninstallLookupFile(file.OriginalFilename);
        }
      }
    }

    /// <summary>
    /// Gives the value to store in settings. An emptied slot gives null. A pending replacement
    /// gives the name InstallNewLookupFile returns. Otherwise it gives defaultValue, the current
    /// setting, unchanged, so an untouched Contributor slot keeps its stored value even if that
    /// value is a full path.
    /// </summary>
    private String SaveLookupFileData(LookupFileViewModel file, String defaultValue)
    {
      if (file.IsEmpty)
        return null;

      if (file.ReplacePath != null)
      {
        return LookupManager.Current.InstallNewLookupFile(file.ReplacePath, file.TargetFilename);
      }

      return defaultValue;
    }

    /// <summary>
    /// Applies the pending slot edits and always returns false, meaning no restart is needed. Old
    /// files are uninstalled first, so a replacement whose target name equals the old name isn't
    /// removed after it is installed. Then settings are updated, the lookups are reloaded, and
    /// Initialize re-reads everything and clears HasChanges.
    /// </summary>
    public Boolean SaveChanges()
    {
      if (!HasChanges)
        return false;

      RemoveLookupFileData(this.AgencyLookup);
      RemoveLookupFileData(this.StateLookup);
      RemoveLookupFileData(this.ContributorLookup);

      // Installs the replacements and writes the new names into the settings object.
      ModifySettings();

      // Now that everything is installed, let's reload the file.  We can't just use SettingsManager.Current.LookupFileSettings
      // because it probably contains the path to the lookup file, not just a filename.
      LookupLoader.Current.Reload();

      // Rebuilds the view models from what LookupManager now reports, which drops any ReplacePath
      // and resets HasChanges.
      Initialize();
      return false; // No restart needed.
    }

    private void ModifySettings()
    {
      // data is the live settings object, and its three properties are overwritten in place.
      var data = SettingsManager.Current.LookupFileSettings;

      data.AgencyFile = this.SaveLookupFileData(this.AgencyLookup, data.AgencyFile);
      data.StateFile = this.SaveLookupFileData(this.StateLookup, data.StateFile);
      data.ContributorFile = this.SaveLookupFileData(this.ContributorLookup, data.ContributorFile);
    }

    /// <summary>
    /// Fills vm from the LookupManager entry whose Filename equals the setting's file name. The
    /// directory is stripped because the setting may hold a full path. The match is exact and
    /// case-sensitive, and no match marks the slot empty with every field null. ReplacePath is
    /// always cleared, so any staged replacement is discarded.
    /// </summary>
    private void InitializeLookupFileViewModel(LookupFileViewModel vm, String filename)
    {
      filename = System.IO.Path.GetFileName(filename);
      var fileData = LookupManager.Current.LookupFileData.Where(lfd => lfd.Filename == filename).FirstOrDefault();
      
      vm.ReplacePath = null;

      if (fileData == null)
      {
        vm.Author = null;
        vm.IsEmpty = true;
        vm.OriginalFilename = null;
        vm.ReleaseDate = null;
        vm.TargetFilename = null;
        return;
      }

      // A file without a header leaves the author and release date null.
      vm.Author = fileData.FileHeader == null ? null : fileData.FileHeader.Author;
      vm.IsEmpty = false;
      vm.OriginalFilename = fileData.Filename;
      vm.ReleaseDate = fileData.FileHeader == null ? null : fileData.FileHeader.ReleaseDate;
      // Original and target names start out equal and only differ once a replacement is staged.
      vm.TargetFilename = fileData.Filename;
    }

    private void Initialize()
    {
      if (!SettingsManager.IsInitialized)
        return;

      if (!LookupManager.IsInitialized)
        return;

      var data = SettingsManager.Current.LookupFileSettings;

      // Existing view models are reused, so the text-box bindings and the slot map keep pointing
      // to the same instances. New ones are created only on the first successful run, and the
      // setters raise PropertyChanged so the bindings pick them up.
      if (this.AgencyLookup == null)
        this.AgencyLookup = new LookupFileViewModel();
      if (this.StateLookup == null)
        this.StateLookup = new LookupFileViewModel();
      if (this.ContributorLookup == null)
        this.ContributorLookup = new LookupFileViewModel();

      InitializeLookupFileViewModel(this.AgencyLookup, data.AgencyFile);
      InitializeLookupFileViewModel(this.StateLookup, data.StateFile);
      InitializeLookupFileViewModel(this.ContributorLookup, data.ContributorFile);

      // The map is filled only after all three view models exist.
      this.InitializeLookupSlots();

      this.HasChanges = false;
    }

    private void InitializeLookupSlots()
    {
      _lookupDataSlots.Clear();
      _lookupDataSlots[LookupSlot.Agency]      = AgencyLookup;
      _lookupDataSlots[LookupSlot.State]       = StateLookup;
      _lookupDataSlots[LookupSlot.Contributor] = ContributorLookup;
    }

    /// <summary>
    /// Compares a slot's target name without regard to case. A null slot or a null target never
    /// matches, and ourFilename must not be null.
    /// </summary>
    private Boolean MatchesFilename(LookupFileViewModel fileToCheck, String ourFilename)
    {
      if (fileToCheck == null || fileToCheck.TargetFilename == null)
        return false;

      return fileToCheck.TargetFilename.ToLower() == ourFilename.ToLower();
    }

    /// <summary>
    /// Turns a chosen path into the name the file gets in the data folder. Example: picking
    /// "C:\in\codes.txt" for State while Agency's target is "Codes.pr3l". The name becomes
    /// "codes.txt", then "codes.pr3l", which matches Agency regardless of case, so it becomes
    /// "codes-State.pr3l". The recursive call finds no match and returns that name. Only the other
    /// two slots are checked, so re-picking the current name for the same slot keeps it.
    /// </summary>
    private String FixTargetFilename(String filename, LookupSlot slot)
    {
      //
      // Two things we must do here.  
      //    1) Remove any paths.  The data won't go there normally.  
      //    2) Ensure the file has a pr3l extension.
      //    
      filename = System.IO.Path.GetFileName(filename);
      // The test is case-sensitive, so a ".PR3L" extension is also rewritten to ".pr3l".
      if (System.IO.Path.GetExtension(filename) != ".pr3l")
        filename = System.IO.Path.ChangeExtension(filename, ".pr3l");

      //
      // Now, there is a case where the user can select the same file
      // for more than one lookup file (useless but don't artificially
      // prevent it).  So, we need to determine the lookup file and
      // potentially add that information to the filename.
      //
      Boolean needsLookupType = false;
      switch(slot)
      {
        case LookupSlot.Agency:
          if (MatchesFilename(_lookupDataSlots[LookupSlot.Contributor], filename) ||
              MatchesFilename(_lookupDataSlots[LookupSlot.State], filename))
          {
            needsLookupType = true;
          }
          break;

        case LookupSlot.Contributor:
          if (MatchesFilename(_lookupDataSlots[LookupSlot.Agency], filename) ||
              MatchesFilename(_lookupDataSlots[LookupSlot.State], filename))
          {
            needsLookupType = true;
          }
          break;

        case LookupSlot.State:
          if (MatchesFilename(_lookupDataSlots[LookupSlot.Contributor], filename) ||
              MatchesFilename(_lookupDataSlots[LookupSlot.Agency], filename))
          {
            needsLookupType = true;
          }
          break;

      }

      if (!needsLookupType)
        return filename;

      // The slot name is added before the extension, and the result is checked again because the
      // new name could itself collide. Each pass makes the name longer.
      filename = String.Format("{0}-{1}{2}", System.IO.Path.GetFileNameWithoutExtension(filename), slot.ToString(), System.IO.Path.GetExtension(filename));

      String newFilename = FixTargetFilename(filename, slot);
      return newFilename == null ? filename : newFilename;
    }

    #endregion Private Methods

    #region Public Properties

    public LookupFileViewModel AgencyLookup
    {
      get
      {
        return _agencyLookup;
      }

      set
      {
        _agencyLookup = value;
        OnPropertyChanged("AgencyLookup");
      }
    }

    public LookupFileViewModel StateLookup
    {
      get
      {
        return _stateLookup;
      }

      set
      {
        _stateLookup = value;
        OnPropertyChanged("StateLookup");
      }
    }

    public LookupFileViewModel ContributorLookup
    {
      get
      {
        return _contributorLookup;
      }

      set
      {
        _contributorLookup = value;
        OnPropertyChanged("ContributorLookup");
      }
    }

    /// <summary>
    /// Stages filename into the slot and saves at once. When fileData is supplied, the file isn't
    /// read a second time; the change command and the template installers already hold it. A file
    /// that can't be read leaves the slot untouched and shows an error. ReplacePath keeps the full
    /// source path used for installing, and TargetFilename is the data-folder name from
    /// FixTargetFilename.
    /// </summary>
    private void AddOrReplaceLookupFile(LookupSlot slot, String filename, LookupFile fileData = null)
    {
      var fileVM = _lookupDataSlots[slot];

      if (fileData == null)
        fileData = LookupLoader.Current.ReadFile(filename);

      if (fileData != null)
      {
        fileVM.IsEmpty = false;
        fileVM.ReplacePath = filename;
        fileVM.TargetFilename = this.FixTargetFilename(filename, slot);

        // A file without a header clears the author and date, so values from the previous file
        // don't linger.
        if (fileData.Header != null)
        {
          fileVM.Author = fileData.Header.Author;
          fileVM.ReleaseDate = fileData.Header.ReleaseDate;
        }
        else
        {
          fileVM.Author = null;
          fileVM.ReleaseDate = null;
        }

        this.HasChanges = true;
        this.SaveChanges();
      }
      else
        MessageBox.Show(String.Format(FormLabels.LookupFileCannotBeRead, filename), FormLabels.SettingsManager, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Clears every field except OriginalFilename, which RemoveLookupFileData needs to uninstall
    /// the old file, then saves at once.
    /// </summary>
    private void RemoveLookupFile(LookupSlot slot)
    {
      var fileVM = _lookupDataSlots[slot];
      
      fileVM.IsEmpty = true;
      fileVM.Author = null;
      fileVM.ReleaseDate = null;
      fileVM.ReplacePath = null;
      fileVM.TargetFilename = null;

      this.HasChanges = true;
      this.SaveChanges();
    }

    /// <summary>
    /// Callers treat a null result as the user choosing no file.
    /// </summary>
    private String PromptForLookupFile(String title)
    {
      return WindowHelpers.ShowOpenFileSelector(null, LookupLoader.LOOKUP_FILTER, ".pr3l", true, title);
    }

    /// <summary>
    /// Add and change are always enabled. Marking the preview pass handled keeps the bubbling
    /// CanExecute from running as well.
    /// </summary>
    private void CanExecuteLookupCommands(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
      e.Handled = true;
    }

    /// <summary>
    /// Maps the button's string parameter to a slot and a prompt, and an unknown parameter returns
    /// without marking the event handled. Unlike change, add asks for no confirmation.
    /// </summary>
    private void ExecuteAddLookupCommand(object sender, ExecutedRoutedEventArgs e)
    {
      LookupSlot slot;
      String prompt;

      switch (e.Parameter as String)
      {
        case "Agency":
          slot = LookupSlot.Agency;
          prompt = FormLabels.ChooseAgencyLookupFile;
          break;

        case "State":
          slot = LookupSlot.State;
          prompt = FormLabels.ChooseStateLookupFile;
          break;

        case "Contributor":
          slot = LookupSlot.Contributor;
          prompt = FormLabels.ChooseContributorLookupFile;
          break;

        default:
          return;
      }

      String filename = PromptForLookupFile(prompt);
      if (filename != null)
      {
        this.AddOrReplaceLookupFile(slot, filename);
      }

      // Handling the preview pass stops the bubbling Executed from calling this handler a second
      // time.
      e.Handled = true;
    }

    /// <summary>
    /// Picks a file and reads it. If the slot already holds a file, it either offers a reload when
    /// the same file was picked or asks to confirm the swap. It then hands the already-read data to
    /// AddOrReplaceLookupFile. An empty slot shows the no-file label, so both checks are skipped.
    /// </summary>
    private void ExecuteChangeLookupCommand(object sender, ExecutedRoutedEventArgs e)
    {
      LookupSlot slot;
      String prompt;
      String previousLookupPath;
      String previousLookupFile;

      switch (e.Parameter as String)
      {
        case "Agency":
          slot = LookupSlot.Agency;
          prompt = FormLabels.ChooseAgencyLookupFile;
          previousLookupPath = this.AgencyLookup.TargetFilename;
          previousLookupFile = this.AgencyLookup.DisplayText;
          break;

        case "State":
          slot = LookupSlot.State;
          prompt = FormLabels.ChooseStateLookupFile;
          previousLookupPath = this.StateLookup.TargetFilename;
          previousLookupFile = this.StateLookup.DisplayText;
          break;

        case "Contributor":
          slot = LookupSlot.Contributor;
          prompt = FormLabels.ChooseContributorLookupFile;
          previousLookupPath = this.ContributorLookup.TargetFilename;
          previousLookupFile = this.ContributorLookup.DisplayText;
          break;

        default:
          return;
      }

      String filename = PromptForLookupFile(prompt);
      if (filename != null)
      {
        // The file is read before any confirmation, so an unreadable file is rejected before the
        // user is asked and the dialog can describe the new file through fileData.ToString().
        LookupFile fileData = LookupLoader.Current.ReadFile(filename);
        if (fileData == null)
        {
          MessageBox.Show(String.Format(FormLabels.LookupFileCannotBeRead, filename), FormLabels.SettingsManager, MessageBoxButton.OK, MessageBoxImage.Error);
          e.Handled = true;
          return;
        }

        if (!previousLookupFile.Equals(FormLabels.NoLookupFile))
        {
          // The stored target is a bare file name, so it is joined to the data folder before it is
          // compared with the full path the user picked.
          if (this.SameLookupFile(
                    System.IO.Path.Combine(LookupLoader.Current.LookupDataPath, previousLookupPath),
                    filename))
          {
            e.Handled = true;
            return;
          }

          if (!this.ConfirmLoadNewLookupFile(previousLookupFile, fileData.ToString()))
          {
            e.Handled = true;
            return;
          }
        }

        this.AddOrReplaceLookupFile(slot, filename, fileData);
      }

      e.Handled = true;
    }

    /// <summary>
    /// Compares the full paths as exact strings, so a difference only in letter case counts as a
    /// different file. On a match the user may reload all lookups. Either answer returns true, so
    /// the caller stops and nothing is replaced.
    /// </summary>
    private Boolean SameLookupFile(String previousFilename, String newFilename)
    {
      String previousFile = System.IO.Path.GetFullPath(previousFilename);
      String newFile = System.IO.Path.GetFullPath(newFilename);

      if (previousFile == newFile)
      {
        if (MessageBox.Show(string.Format(FormLabels.LookupFileSelectedCurrent, newFile),
              FormLabels.ChangeLookupFile, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK, MessageBoxStyleHelper.OkToChangeLookupFile()) == MessageBoxResult.OK)
        {
          // The user wanted to reload the same lookup again.  This
          // can be useful, believe it or not.
          LookupLoader.Current.Reload();

          this.Initialize();
        }
        return true;
      }
      
      return false;
    }

    /// <summary>
    /// Returns true only when the user presses OK.
    /// </summary>
    private Boolean ConfirmLoadNewLookupFile(String previousLookupFile, String newLookupFile)
    {
      return (MessageBox.Show(ConfirmationMessageText(previousLookupFile, newLookupFile),
              FormLabels.ChangeLookupFile, 
              MessageBoxButton.OKCancel, 
              MessageBoxImage.Question, 
              MessageBoxResult.OK,
              MessageBoxStyleHelper.OkToChangeLookupFile()
              ) == MessageBoxResult.OK);
    }

    /// <summary>
    /// Builds the dialog text as the warning, a blank line, then the question.
    /// </summary>
    private String ConfirmationMessageText(String previousLookupFile, String newLookupFile)
    {
      var message = String.Format(FormLabels.LookupFileChangeWarning, previousLookupFile, newLookupFile);
      var builder = new StringBuilder();
      builder.AppendLine(message);
      builder.AppendLine();
      builder.AppendLine(FormLabels.AreYouSureYouWantToDoThis);
      return builder.ToString();
    }

    /// <summary>
    /// Asks for confirmation, and on OK the slot is cleared and saved right away.
    /// </summary>
    private void ExecuteUninstallLookupCommand(object sender, ExecutedRoutedEventArgs e)
    {
      LookupSlot slot;
      String previousLookupFile;

      switch (e.Parameter as String)
      {
        case "Agency":
          slot = LookupSlot.Agency;
          previousLookupFile = this.AgencyLookup.DisplayText;
          break;

        case "State":
          slot = LookupSlot.State;
          previousLookupFile = this.StateLookup.DisplayText;
          break;

        case "Contributor":
          slot = LookupSlot.Contributor;
          previousLookupFile = this.ContributorLookup.DisplayText;
          break;
        default:
          return;
      }

      if (!ConfirmUninstallLookupFile(previousLookupFile))
      {
        e.Handled = true;
        return;
      }

      this.RemoveLookupFile(slot);

      e.Handled = true;
    }

    private Boolean ConfirmUninstallLookupFile(String previousLookupFile)
    {
      return (MessageBox.Show(String.Format(FormLabels.ConfirmLookupUninstall, previousLookupFile),
              FormLabels.UninstallLookupFile, 
              MessageBoxButton.OKCancel, 
              MessageBoxImage.Question, 
              MessageBoxResult.OK,
              MessageBoxStyleHelper.OkToUninstall()
              ) == MessageBoxResult.OK);
    }

    #endregion Private Methods
    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The three lookup setters call this so that bindings through AgencyLookup, StateLookup and
    /// ContributorLookup refresh.
    /// </summary>
    protected void OnPropertyChanged(String property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
    
    #endregion

    /// <summary>
    /// These are public static so the XAML can reference them with x:Static. Each command's
    /// behaviour comes from this control's CommandBindings.
    /// </summary>
    public static RoutedCommand AddLookupCommand = new RoutedCommand();
    public static RoutedCommand ChangeLookupCommand = new RoutedCommand();
    public static RoutedCommand UninstallLookupCommand = new RoutedCommand();
    public static RoutedCommand InstallAgencyLookupFromTemplatesCommand = new RoutedCommand();
    public static RoutedCommand InstallRussianAgencyLookupFromTemplatesCommand = new RoutedCommand();
    public static RoutedCommand InstallFrenchAgencyLookupFromTemplatesCommand = new RoutedCommand();
    public static RoutedCommand InstallSpanishAgencyLookupFromTemplatesCommand = new RoutedCommand();
    public static RoutedCommand InstallGermanAgencyLookupFromTemplatesCommand = new RoutedCommand();

    /// <summary>
    /// Enabled only while the slot's text box isn't showing the no-file label, that is, while a
    /// file is loaded. An unknown parameter is left unhandled, which keeps CanExecute at its
    /// default of false.
    /// </summary>
    private void CanExecuteUninstallLookupCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      switch (e.Parameter as String)
      {
        case "Agency":
          e.CanExecute = !this.AgencyLookupTextBox.Text.Equals(FormLabels.NoLookupFile);
          e.Handled = true;
          break;
        case "Contributor":
          e.CanExecute = !this.ContributorLookupTextBox.Text.Equals(FormLabels.NoLookupFile);
          e.Handled = true;
          break;
        case "State":
          e.CanExecute = !this.StateLookupTextBox.Text.Equals(FormLabels.NoLookupFile);
          e.Handled = true;
          break;
      }
    }

    /// <summary>
    /// Templates can only fill an empty agency slot.
    /// </summary>
    private void CanExecuteInstallAgencyLookupFromTemplatesCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.AgencyLookupTextBox.Text.Equals(FormLabels.NoLookupFile);
      e.Handled = true;
    }

    /// <summary>
    /// Builds an agency lookup from templates and saves it under its own Filename. Only when no
    /// error text comes back is it staged into the agency slot, and the built data is passed along
    /// so it isn't read again.
    /// </summary>
    private void ExecuteInstallAgencyLookupFromTemplatesCommand(object sender, ExecutedRoutedEventArgs e)
    {
      String error;
      var lookupCollection = LookupManager.Current.GetAgencyLookupFileCreatedFromTemplates();
      LookupManager.Current.SaveLookupFile(lookupCollection.Filename, lookupCollection, out error);

      if (String.IsNullOrEmpty(error))
      {
        this.AddOrReplaceLookupFile(LookupSlot.Agency, lookupCollection.Filename, lookupCollection);
      }
      else
      {
        MessageBox.Show(error, FormLabels.SettingsManager, MessageBoxButton.OK, MessageBoxImage.Error);
      }

      e.Handled = true;
    }

    /// <summary>
    /// Besides an empty agency slot, this also needs a loaded plugin whose ID is "ModelAP".
    /// </summary>
    private void CanExecuteInstallRussianAgencyLookupFromTemplatesCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.AgencyLookupTextBox.Text.Equals(FormLabels.NoLookupFile) &&
        PluginManager.Current.Plugins.FirstOrDefault(p => p.Info.ID == "ModelAP") != null;
      e.Handled = true;
    }

    /// <summary>
    /// Follows the same flow as the plain template install, but uses the Russian template set.
    /// </summary>
    private void ExecuteInstallRussianAgencyLookupFromTemplatesCommand(object sender, ExecutedRoutedEventArgs e)
    {
      String error;
      var lookupCollection = LookupManager.Current.GetRussianAgencyLookupFileCreatedFromTemplates();
      LookupManager.Current.SaveLookupFile(lookupCollection.Filename, lookupCollection, out error);

      if (String.IsNullOrEmpty(error))
      {
        this.AddOrReplaceLookupFile(LookupSlot.Agency, lookupCollection.Filename, lookupCollection);
      }
      else
      {
        MessageBox.Show(error, FormLabels.SettingsManager, MessageBoxButton.OK, MessageBoxImage.Error);
      }

      e.Handled = true;
    }

    private void CanExecuteInstallFrenchAgencyLookupFromTemplatesCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      e.Handled = true;
    }

    private void ExecuteInstallFrenchAgencyLookupFromTemplatesCommand(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
    }

    private void CanExecuteInstallSpanishAgencyLookupFromTemplatesCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      e.Handled = true;
    }

    private void ExecuteInstallSpanishAgencyLookupFromTemplatesCommand(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
    }

    private void CanExecuteInstallGermanAgencyLookupFromTemplatesCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      e.Handled = true;
    }

    private void ExecuteInstallGermanAgencyLookupFromTemplatesCommand(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
    }
  }
}
