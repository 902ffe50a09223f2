/*
 * Shows a first-run settings window bound to a model built from the current settings. Save and
 * Later both set a flag and then close, so OnClosing lets the window go without a question. Any
 * other way of closing first asks the user to confirm skipping. If they confirm, the model is
 * skipped; otherwise the close is cancelled.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls
{
  /// <summary>
  /// Interaction logic for InitialSettings.xaml
  /// </summary>
  public partial class InitialSettings : Window
  {
    InitialSettingsModel _model;
    /// <summary>
    /// Set by DoClose just before closing, so OnClosing does not ask the skip question.
    /// </summary>
    bool _hasClosed = false;

    public InitialSettings()
    {
      InitializeComponent();
      _model = new InitialSettingsModel(SettingsManager.Current);
      this.DataContext = _model;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      // Unless the close came through DoClose, it is cancelled unless the user answers Yes to
      // skipping.
      if (!_hasClosed && !DoSkip())
        e.Cancel = true;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      DoSave();
      DoClose();
    }

    private void LaterButton_Click(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      DoClose();
    }

    private void SkipButton_Click(object sender, RoutedEventArgs e)
    {
      // closed from OnClosing anyway
    }

    private void DoClose()
    {
      _hasClosed = true;
      // The result is true even for Later, so it alone does not tell Save and Later apart.
      this.DialogResult = true;
      this.Close();
    }

    private void DoSave()
    {
      this.WaitForDataBindingUpdate(SaveButton, new Action(_model.Save));
    }

    private bool DoSkip()
    {
      // Yes is the default button, and only Yes skips the model and allows the close.
      if (MessageBox.Show(InitialSettingsMessageText(), FormLabels.InitialSettings, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
      {
        _model.Skip();
        return true;
      }
      return false;
    }

    private static string InitialSettingsMessageText()
    {
      var sb = new System.Text.StringBuilder();
      sb.AppendLine(FormLabels.InitialSettings_Warning);
      sb.AppendLine();
      sb.AppendLine(FormLabels.AreYouSureYouWantSkipInitialSettings);
      return sb.ToString();
    }
  }
}
