/*
 * Keeps an observable list of custom trading windows that the dialog edits through two commands,
 * one appending a default window and one removing a given window. The constructor creates the list
 * and both commands by writing the backing fields, so no change notification fires during
 * construction. CloneCustomTradingTimes copies every window into a new collection in the same
 * order. LanguageSupport is read from SellAndBuyDevModule when the instance is created, and it
 * supplies the default title.
 */
using M2UIControl.Models;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Culture;
using System.Collections.ObjectModel;
using SellAndBuyDev.Models;
using SellAndBuyDev.Commands;
using RelayCommand = Puzzle.Predefine.Command.RelayCommand;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace SellAndBuyDev.ViewModels
{
    /// <summary>
    /// Holds the editable custom trading windows shown by the chart settings dialog; the view reads
    /// and writes TradingTimes.
    /// </summary>
    class ChartSettingViewModel : BindableBase
    {
        #region property        
        private ObservableCollection<CustomTradingTime> _tradingTimes;
        public ObservableCollection<CustomTradingTime> TradingTimes
        {
            get { return _tradingTimes; }
            // SetProperty raises PropertyChanged only when a different collection instance is
            // assigned. Adding or removing items is reported through the collection's own change
            // events instead.
            set { SetProperty(ref _tradingTimes, value); }
        }

        private RelayCommand _addTradingTimeCommand;
        public RelayCommand AddTradingTimeCommand
        {
            get { return _addTradingTimeCommand; }
            set { SetProperty(ref _addTradingTimeCommand, value); }
        }

        private RelayCommand<CustomTradingTime> _deleteCommand;
        public RelayCommand<CustomTradingTime> DeleteCommand
        {
            get { return _deleteCommand; }
            set { SetProperty(ref _deleteCommand, value); }
        }

        /// <summary>
        /// This field is initialised before the constructor body runs, so OnAddTradingTimeCommand
        /// can use it on any later call.
        /// </summary>
        private ILanguageSupport LanguageSupport = SellAndBuyDevModule.LanguageSupport;
        #endregion property
        #region Constructor

        public ChartSettingViewModel()
        {
            _tradingTimes = new ObservableCollection<CustomTradingTime>();
            _addTradingTimeCommand = new RelayCommand(OnAddTradingTimeCommand);
            _deleteCommand = new RelayCommand<CustomTradingTime>(OnDeleteCommand);
        }

        #endregion Constructor   

        #region Private Function
        private void OnAddTradingTimeCommand()
        {
            // New windows start disabled, at 09:30 to 15:00, so they have no effect on the chart
            // until they are enabled.
            this._tradingTimes.Add(new CustomTradingTime
            {
                IsEnable = false,
                Title = LanguageSupport.GetString("SellAndBuyDev.Untitled"),
                EndHour = 15,
                EndMinute = 0,
                EndSecond = 0,
                StartHour = 9,
                StartMinute = 30,
                StartSecond = 0,
            });
        }
        private void OnDeleteCommand(CustomTradingTime customTradingTime)
        {
            // If the window is not in the list, nothing changes, because Remove then returns
            // false, which is ignored here.
            _tradingTimes.Remove(customTradingTime);
        }

        /// <summary>
        /// A field-by-field copy, so that changes made in the dialog do not reach this snapshot.
        /// </summary>
        public ObservableCollection<CustomTradingTime> CloneCustomTradingTimes()
        {
            var clone = new ObservableCollection<CustomTradingTime>();            
            // Reads through the property, so a collection assigned to TradingTimes after
            // construction is the one that is copied.
            foreach (var t in TradingTimes)
            {
                CustomTradingTime customTradingTime = new CustomTradingTime()
                {
                    Title = t.Title,
                    IsEnable = t.IsEnable,
                    EndHour = t.EndHour,
                    EndMinute = t.EndMinute,
                    EndSecond = t.EndSecond,
                    StartHour = t.StartHour,
                    StartMinute = t.StartMinute,
                    StartSecond = t.StartSecond,
                };
                // Items are appended in enumeration order, so index i of the clone matches index i
                // of TradingTimes.
                clone.Add(customTradingTime);
            }
            return clone;
        }
        #endregion Private Function  
    }
}
