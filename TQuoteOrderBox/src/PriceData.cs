/*
 * Represents one strike-price row of the quote grid, linking the call and put symbols at that
 * strike to check-box state. Each of the four check-box setters keeps buy and sell exclusive on
 * its side. When checked, it adds the matching OptionData from the view model's dict_symbol_data
 * to the order list, and it removes that entry once both flags on that side are clear. Every
 * check-box setter then asks the quote view to recount selections. PriceString maps the decimal
 * strike through the view model's strike_strikePrice_map for display.
 */
using System;
using System.ComponentModel;
using System.Windows;
using I4Framework;
using System.Windows.Media;
using TQuoteOrderBox.ViewModels;


namespace TQuoteOrderBox
{
    public class PriceData : INotifyPropertyChanged
    {
        private TQuoteOrderBoxViewModel viewModel;
        #region 基本信息

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Needs a non-null view model, because every check-box setter and PriceString dereference
        /// it.
        /// </summary>
        public PriceData(TQuoteOrderBoxViewModel viewModel)
        {
            // The row starts as its own dataObj, so a dataObj binding path resolves to this row.
            _dataObj = this;
            this.viewModel = viewModel;
            // The brushes come from resources through an as-cast, so each is null when its
            // resource is not a SolidColorBrush.
            _PriceFG = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
            _PriceBG = Func.GetResource("OptionTrader.DataGrid.Price.Background") as SolidColorBrush;
        }


        #endregion

        #region 基本信息
        private PriceData _dataObj;
        public PriceData dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }

        /// <summary>
        /// RowTitle always reads null and discards writes.
        /// </summary>
        public string RowTitle
        {
            get { return null; }
            set { }
        }

        private Visibility _RowVisibility;
        public Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set
            {
                if (_RowVisibility == value) return;
                _RowVisibility = value;
                Notify("RowVisibility");
            }
        }
        #endregion

        #region Call Put勾选状态
        private bool _IsChecked_Call_Buy;
        public bool IsChecked_Call_Buy
        {
            get { return _IsChecked_Call_Buy; }
            set
            {
                if (_IsChecked_Call_Buy == value) return;
                // The field is set before the opposite flag is cleared. When IsChecked_Call_Sell's
                // setter then runs with false, it sees the buy flag already true and does not
                // delete the contract. The add below then passes 1.
                _IsChecked_Call_Buy = value;
                Notify("IsChecked_Call_Buy");

                if (_IsChecked_Call_Buy)
                {
                    // Clearing the sell flag runs its full setter, which raises its notification
                    // and recounts selections before this setter continues.
                    IsChecked_Call_Sell = false;

                    OptionData optionData;
                    // If the symbol is not in dict_symbol_data, the order list is left unchanged,
                    // but the selection count below is still recalculated.
                    if (viewModel.dict_symbol_data.TryGetValue(Symbol_Call, out optionData))
                    {
                        viewModel.AddContractToOrderList(optionData, 1);
                    }
                }
                else
                {
                    // Unchecking removes the contract only when the call sell flag is also clear,
                    // so the order list keeps the contract while either flag is set.
                    if (!IsChecked_Call_Sell)
                    {
                        OptionData optionData;
                        if (viewModel.dict_symbol_data.TryGetValue(Symbol_Call, out optionData))
                        {
                            viewModel.DeleteContractFromOrderList(optionData);
                        }
                    }
                }
                // Runs after every change that passed the equality check, whether or not the
                // symbol was found.
                viewModel.view.tQuoteView.CalcCallPutSelectCount();
            }
        }

        private bool _IsChecked_Call_Sell;
        public bool IsChecked_Call_Sell
        {
            get { return _IsChecked_Call_Sell; }
            set
            {
                if (_IsChecked_Call_Sell == value) return;
                _IsChecked_Call_Sell = value;
                Notify("IsChecked_Call_Sell");

                if (_IsChecked_Call_Sell)
                {
                    // Mirror of IsChecked_Call_Buy: this flag is set before the buy flag is
                    // cleared, and the contract is added with 2 instead of 1.
                    IsChecked_Call_Buy = false;

                    OptionData optionData;
                    if (viewModel.dict_symbol_data.TryGetValue(Symbol_Call, out optionData))
                    {
                        viewModel.AddContractToOrderList(optionData, 2);
                    }
                }
                else
                {
                    if (!IsChecked_Call_Buy)
                    {
                        OptionData optionData;
                        if (viewModel.dict_symbol_data.TryGetValue(Symbol_Call, out optionData))
                        {
                            viewModel.DeleteContractFromOrderList(optionData);
                        }
                    }
                }
                viewModel.view.tQuoteView.CalcCallPutSelectCount();
            }
        }

        private bool _IsChecked_Put_Buy;
        public bool IsChecked_Put_Buy
        {
            get { return _IsChecked_Put_Buy; }
            set
            {
                if (_IsChecked_Put_Buy == value) return;
                _IsChecked_Put_Buy = value;
                Notify("IsChecked_Put_Buy");

                // The put side follows the same steps as the call side, looking up Symbol_Put
                // instead of Symbol_Call.
                if (_IsChecked_Put_Buy)
                {
                    IsChecked_Put_Sell = false;

                    OptionData optionData;
                    if (viewModel.dict_symbol_data.TryGetValue(Symbol_Put, out optionData))
                    {
                        viewModel.AddContractToOrderList(optionData, 1);
                    }
                }
                else
                {
                    if (!IsChecked_Put_Sell)
                    {
                        OptionData optionData;
                        if (viewModel.dict_symbol_data.TryGetValue(Symbol_Put, out optionData))
                        {
                            viewModel.DeleteContractFromOrderList(optionData);
                        }
                    }
                }
                viewModel.view.tQuoteView.CalcCallPutSelectCount();
            }
        }

        private bool _IsChecked_Put_Sell;
        public bool IsChecked_Put_Sell
        {
            get { return _IsChecked_Put_Sell; }
            set
            {
                if (_IsChecked_Put_Sell == value) return;
                _IsChecked_Put_Sell = value;
                Notify("IsChecked_Put_Sell");

                if (_IsChecked_Put_Sell)
                {
                    // Clears the put buy flag; its setter sees this flag already true and so
                    // leaves the order list alone.
                    IsChecked_Put_Buy = false;

                    OptionData optionData;
                    if (viewModel.dict_symbol_data.TryGetValue(Symbol_Put, out optionData))
                    {
                        viewModel.AddContractToOrderList(optionData, 2);
                    }
                }
                else
                {
                    if (!IsChecked_Put_Buy)
                    {
                        OptionData optionData;
                        if (viewModel.dict_symbol_data.TryGetValue(Symbol_Put, out optionData))
                        {
                            viewModel.DeleteContractFromOrderList(optionData);
                        }
                    }
                }
                viewModel.view.tQuoteView.CalcCallPutSelectCount();
            }
        }

        #endregion

        #region 行权价

        /// <summary>
        /// Both symbols are plain auto-properties that raise no notification; the check-box setters
        /// read them to find the contract in dict_symbol_data.
        /// </summary>
        public string Symbol_Call { get; set; }
        public string Symbol_Put { get; set; }

        private decimal _Price;
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }

        public string PriceString
        {
            get
            {
                // Computed on each read from the view model's map, falling back to the decimal's
                // own ToString. The Price setter raises only "Price", not "PriceString".
                if (viewModel.strike_strikePrice_map.ContainsKey(Price))
                {
                    return viewModel.strike_strikePrice_map[Price];
                }
                else
                {
                    return Price.ToString();

                }
            }
            set { }
        }
        /// <summary>
        /// The background and foreground brushes start from resources and can be replaced; setting
        /// the same reference skips the notification.
        /// </summary>
        private SolidColorBrush _PriceBG;
        public SolidColorBrush PriceBG
        {
            get { return _PriceBG; }
            set
            {
                if (_PriceBG == value) return;
                _PriceBG = value;
                Notify("PriceBG");
            }
        }

        private SolidColorBrush _PriceFG;
        public SolidColorBrush PriceFG
        {
            get { return _PriceFG; }
            set
            {
                if (_PriceFG == value) return;
                _PriceFG = value;
                Notify("PriceFG");
            }
        }

        #endregion
    }
}
