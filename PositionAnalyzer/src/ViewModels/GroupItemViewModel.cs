using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// A month's (or the underlying's) header row among the position rows of a filter, with the rows under it.
    /// The rows are sorted by strike, then calls before puts.
    /// </summary>
    public class GroupItemViewModel : BindableBase
    {
        /// <summary>Made for the filter's row list it heads rows in; the filter itself puts the rows there.</summary>
        public GroupItemViewModel(ObservableCollection<BindableBase> arrItemsSource)
        {
        }

        private string m_strGroupName;
        public string GroupName
        {
            get => m_strGroupName;
            set => SetProperty(ref m_strGroupName, value);
        }

        public List<PositionItemViewModel> PositionItems { get; } = new List<PositionItemViewModel>();

        public int Count => PositionItems.Count;

        public void AddPositionItem(PositionItemViewModel objItem)
        {
            PositionItems.Add(objItem);
        }

        public void RemovePositionItem(PositionItemViewModel objItem)
        {
            PositionItems.Remove(objItem);
        }

        public void SortPositionItem()
        {
            PositionItems.Sort((x, y) =>
            {
                decimal.TryParse(x.Strike, out decimal dX);
                decimal.TryParse(y.Strike, out decimal dY);
                int iResult = dX.CompareTo(dY);
                return iResult != 0 ? iResult : string.CompareOrdinal(x.CallPut, y.CallPut);
            });
        }
    }
}
