/*
 * Forms the abstract base for an item in an import selection list. It holds the package item, a
 * checked flag that starts true, and a warnings collection. Each change to IsChecked makes the
 * subclass rebuild its warnings.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
  public abstract class ImportingItemModel : PropertyChangeBase
  {
    private bool _isChecked;
    private PackageItem _item;
    private ObservableCollection<ImportWarning> _warnings;

    internal ImportingItemModel(PackageItem item)
    {
      this._item = item;
      this._isChecked = true;
    }

    public bool IsChecked
    {
      get
      {
        return _isChecked;
      }
      set
      {
        if (_isChecked != value)
        {
          _isChecked = value;
          // Warnings are rebuilt before the IsChecked notification, so listeners see warnings that
          // match the new state.
          this.GenerateWarnings();
          this.OnPropertyChanged("IsChecked");
        }
      }
    }

    public PackageItem Item
    {
      get
      {
        return _item;
      }
      set
      {
        if (_item != value)
        {
          _item = value;
          this.OnPropertyChanged("Item");
        }
      }
    }

    public ObservableCollection<ImportWarning> Warnings
    {
      get
      {
        return _warnings;
      }
      set
      {
        if (_warnings != value)
        {
          _warnings = value;
          this.OnPropertyChanged("Warnings");
        }
      }
    }

    protected abstract void GenerateWarnings();
  }
}
