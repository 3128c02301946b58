using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace NewOrderBox
{
    /// <summary>
    /// The account side of the ticket's data, filled from the ticket's account and symbol messages: the quote
    /// account (fund) name, the account check, the account's positions split into long and short, futures and options.
    /// </summary>
    public partial class OrderBoxData
    {
        private Visibility _FlashEntryVis = Visibility.Collapsed;
        private Visibility _SliceTypeVisibility = Visibility.Visible;

        public CheckTradeAPI AccountCtrl { get; set; }
        public string FundName { get; set; }
        public string CoverageOffsetFlag { get; private set; } = "";
        public decimal T3SpreadMid { get; set; }
        public decimal T3SpreadMin { get; set; }
        public decimal T3SpreadMax { get; set; }

        public Visibility FlashEntryVis
        {
            get { return _FlashEntryVis; }
            set { _FlashEntryVis = value; Notify("FlashEntryVis"); }
        }

        public Visibility SliceTypeVisibility
        {
            get { return _SliceTypeVisibility; }
            set { _SliceTypeVisibility = value; Notify("SliceTypeVisibility"); }
        }

        /// <summary>The account's long (up) and short (down) positions, futures/stocks and options apart.</summary>
        public ObservableCollection<PositionData> Positionup { get; } = new ObservableCollection<PositionData>();
        public ObservableCollection<PositionData> Postiondown { get; } = new ObservableCollection<PositionData>();
        public ObservableCollection<PositionData> OptionUp { get; } = new ObservableCollection<PositionData>();
        public ObservableCollection<PositionData> OptionDown { get; } = new ObservableCollection<PositionData>();

        /// <summary>Empties the position lists (a new account is being loaded).</summary>
        public ICommand OnInitComponentCommand => new Command(() =>
        {
            Positionup.Clear();
            Postiondown.Clear();
            OptionUp.Clear();
            OptionDown.Clear();
        });

        /// <summary>Fills the position lists from the account's positions in MutilControl.dict_position.</summary>
        public ICommand OnAccountChangedCommand => new Command(() =>
        {
            OnInitComponentCommand.Execute(null);
            List<PositionData> positions;
            if (!MutilControl.dict_position.TryGetValue(BrokerID + "-" + Account, out positions))
                return;
            foreach (PositionData position in positions.ToList())
            {
                bool option = position.Symbol != null && position.Symbol.StartsWith("TC.O.");
                if (position.Available > 0)
                    (option ? OptionUp : Positionup).Add(position);
                else if (position.Available < 0)
                    (option ? OptionDown : Postiondown).Add(position);
            }
        });

        /// <summary>The ticket's contract changed to symbol (productId: its product, symbolId: the picker's id).</summary>
        public void SymbolChanged(string symbol, string productId, string symbolId)
        {
            Symbol = symbol;
            Product = productId;
        }

        /// <summary>The position effect (open/close/cover tag of combobox_PositionEffect) chosen for the order.</summary>
        public void CoverageOffsetFlagChanged(string flag)
        {
            CoverageOffsetFlag = flag;
        }

        private class Command : ICommand
        {
            private readonly Action action;

            public Command(Action action)
            {
                this.action = action;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                action();
            }
        }
    }
}
