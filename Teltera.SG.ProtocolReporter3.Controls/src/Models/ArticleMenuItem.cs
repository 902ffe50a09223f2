/*
 * Describes one article in the add-declaration menu. It counts how many declarations in the
 * model's submission have an APArticle equal to ID, and compares that count with Minimum and
 * Maximum to produce IsOptional, CanBeAdded and a tooltip. Refresh recounts and raises change
 * notifications for all three, so call it whenever the submission's declarations change.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
  public class ArticleMenuItem : PropertyChangeBase
  {
    /// <summary>
    /// Stays null when there is no model or submission, which makes CanBeAdded false and leaves
    /// IsOptional true only when Minimum is 0.
    /// </summary>
    private int? _currentCount = null;
    private SubmissionEditorModel _model = null;
    public string ID { get; private set; }
    public string DisplayName { get; private set; }
    public int Minimum { get; private set; }
    public int? Maximum { get; private set; }

    public void Refresh()
    {
      // The count is cleared first, so an item that has lost its submission falls back to the
      // null-count rules.
      this._currentCount = null;
      if (this._model != null 
        && this._model.Submission != null)
      {
        this._currentCount = this._model.Submission.Declarations.Where(d => d.APArticle == ID).Count();
      }
      this.OnPropertyChanged("IsOptional");
      this.OnPropertyChanged("CanBeAdded");
      this.OnPropertyChanged("Tooltip");
    }

    public string Tooltip
    {
      get
      {
        //Prompt: Maximum of X Declarations of Article 7.1.c can be added.
        //Prompt: At least X Declarations of Article 7.1.c must be added.
        //Prompt: Declarations for Article 7.1.c are optional and may be added.
        //Prompt: Unlimited Declarations of Article 7.1.c can be added.
        List<string> tips = new List<string>();
        if (!this.IsOptional)
        {
          // Exactly one of the first pair and exactly one of the second pair always applies, so
          // the tooltip always has two tips.
          tips.Add(string.Format(FormLabels.AddDeclarationMenuTooltip_Minimum, this.ID, this.Minimum));
        }
        if (this.Maximum.HasValue)
        {
          tips.Add(string.Format(FormLabels.AddDeclarationMenuTooltip_Maximum, this.ID, this.Maximum));
        }
        if (this.IsOptional)
        {
          tips.Add(string.Format(FormLabels.AddDeclarationMenuTooltip_Optional, this.ID));
        }
        if (!this.Maximum.HasValue)
        {
          tips.Add(string.Format(FormLabels.AddDeclarationMenuTooltip_Unlimited, this.ID));
        }

        // The tips are separated by a blank line.
        return string.Join(Environment.NewLine + Environment.NewLine, tips.ToArray());
      }
    }

    public bool IsOptional
    {
      get
      {
        // With Minimum 2, a count of 1 gives false and a count of 2 gives true.
        return Minimum == 0 || (this._currentCount != null && this._currentCount >= this.Minimum);
      }
    }

    public bool CanBeAdded
    {
      get
      {
        // With Maximum 3, a count of 2 allows adding and a count of 3 does not. With no Maximum,
        // any known count allows it.
        if (this._currentCount == null)
          return false;
        else if (!this.Maximum.HasValue)
          return true;
        else if (this._currentCount < this.Maximum.Value)
          return true;   
        else
          return false;
      }
    }

    public ArticleMenuItem(DeclarationArticleInfo info, SubmissionEditorModel model)
    {
      this.ID = info.ID;
      this.DisplayName = info.ToString();
      this.Minimum = info.MinimumRequired;
      this.Maximum = info.MaximumAllowable;
      this._model = model;
      // Takes the initial count and notifies.
      this.Refresh();
    }
  }
}
