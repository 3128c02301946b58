/*
 * A bindable menu entry: setting DisplayName or IsChecked raises a property-changed notification
 * through SetProperty, while replacing Items raises none.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace QuikVol.Models
{
  public class SelectionMenuInfo : BindableBase
  {
    private string _displayName;
    private bool _isChecked;
    public string DisplayName { get { return _displayName; } set { SetProperty(ref _displayName, value); } }
    public bool IsChecked { get { return _isChecked; } set { SetProperty(ref _isChecked, value); } }
    public ObservableCollection<string> Items { get; set; }
  }
}
