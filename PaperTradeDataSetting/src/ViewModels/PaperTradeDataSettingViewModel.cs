/*
 * Holds a margin text and position lists for binding, and once SetService is called it records the
 * latest positive price of each held symbol, taken from quote events, into a static dictionary
 * keyed by symbol.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace PaperTradeDataSetting.ViewModels
{
    public class PaperTradeDataSettingViewModel : BindableBase
    {
        public string _InitMarginText;
        public ObservableCollection<PositionData> old_positionDatas = new ObservableCollection<PositionData>();
			public ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        public PaperTradeDataSettingViewModel()
        {
        }

        public string InitMarginText
        {
            get
            {
                return _InitMarginText;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the new value differs from the
                // stored one.
                this.SetProperty(ref _InitMarginText, value);
            }
        }

        public void SetService()
        {
            PaperTradeDataSettingModule.SymbolInfoService.ServiceReady += new Action(SymbolInfoService_ServiceReady);

            PaperTradeDataSettingModule.QuoteService.OnQuoteData += new Action<string, Puzzle.Predefine.Domains.Services.Quote.QuoteData>(QuoteService_OnQuoteData);

        }
        private void QuoteService_OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quote)
        {
            // ToList iterates a snapshot, so changes to positionDatas during the loop don't break
            // enumeration.
            foreach (PositionData p in positionDatas.Cast<PositionData>().ToList())
            {
                if (p.Symbol == symbol)
                {
                    decimal priceValue;
                    priceValue = 0;

                    // TryParse leaves 0 on failure, so if both strings fail nothing is stored;
                    // e.g. non-numeric trading text with reference "12.5" stores 12.5.
                    if(!decimal.TryParse(quote.TradingPriceString, out priceValue))
                    {
                        decimal.TryParse(quote.ReferencePriceString, out priceValue);
                    }

                    if(priceValue > 0)
                        dict_symbol_price[symbol] = priceValue;

                  
                }
            }

           
        }

        public void UnSetService()
        {
            // A new delegate to the same method and target compares equal, so this removes the
            // handler added in SetService.
            PaperTradeDataSettingModule.SymbolInfoService.ServiceReady -= new Action(SymbolInfoService_ServiceReady);
        }



        private void SymbolInfoService_ServiceReady()
        {

        }

        /// <summary>
        /// Static, so all instances share one price per symbol; the last positive quote wins.
        /// </summary>
        public static Dictionary<string, decimal> dict_symbol_price = new Dictionary<string, decimal>();


    }
}
