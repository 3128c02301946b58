/*
 * Holds the filled-report rows of type T for data binding. FilledReportList raises PropertyChanged
 * through SetProperty when it is replaced, and a second collection and a dictionary keyed by
 * string sit beside it. ReportReset empties the dictionary, clears the bound list and starts a new
 * second collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace FilledReportModule
{
    public class xFilledReportLists<T> : BindableBase where T : IReportTemplate
    {
        private ObservableCollection<T> _filledReportList;
        public ObservableCollection<T> FilledReportList
        {
            set { SetProperty(ref _filledReportList, value); }
            get { return _filledReportList; }
        }

        private ObservableCollection<T> _filledReportListTemp = new ObservableCollection<T>();
        private Dictionary<string, T> _filledReportDict = new Dictionary<string, T>();

        /// <summary>
        /// Setting FilledReportList to null goes through SetProperty, so bound views are notified
        /// and show no rows until a new list is assigned.
        /// </summary>
        public void ReportReset()
        {
            _filledReportDict.Clear();
            FilledReportList = null; 
            _filledReportListTemp = new ObservableCollection<T>(); 
        }

        public void Feed(T report, string reportId, bool isLast, bool fromQuery)
        {
        }

        public void Feed(T report, string reportId, bool isLast, T parentReport)
        {
        }
    }
}
