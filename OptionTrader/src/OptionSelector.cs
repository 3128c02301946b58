using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TCoreAPI;

namespace OptionTrader
{
    /// <summary>
    /// Chooses the board's underlying and option month and fills the T-board: the underlying typed in (a stock, ETF or
    /// future symbol, e.g. TC.S.SSE.510050) is subscribed by the quote panel; its options are looked up by their symbol
    /// head (TC.O.&lt;exchange&gt;.&lt;product&gt;), grouped by month, and the chosen month's strikes, calls and puts
    /// become the board's rows (Common.priceDatas, optionDatasCall/Put and their maps), whose quotes TQuote then
    /// subscribes. m_symbol is one option of the month (its trading date is the board's).
    /// </summary>
    public class OptionSelector : UserControl
    {
        public static OptionSelector self;
        public static string m_symbol = "";

        public TextBox textBox_underlying = new TextBox { MinWidth = 140, Margin = new Thickness(0, 0, 6, 0) };
        public ComboBox combobox_month = new ComboBox { MinWidth = 90 };
        private Dictionary<string, List<string>> monthSymbols = new Dictionary<string, List<string>>();

        public OptionSelector()
        {
            self = this;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            panel.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.Underlying", "Underlying").ToString(), Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(textBox_underlying);
            panel.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.Month", "Month").ToString(), Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(combobox_month);
            Content = panel;
            textBox_underlying.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter)
                    SelectUnderlying(textBox_underlying.Text.Trim());
            };
            combobox_month.SelectionChanged += combobox_month_SelectionChanged;
        }

        /// <summary>The option symbol head of an underlying: TC.O.&lt;exchange&gt;.&lt;product&gt;.</summary>
        public static string OptionHead(string underlying)
        {
            string[] parts = (underlying ?? "").Split('.');
            return parts.Length >= 4 ? "TC.O." + parts[2] + "." + parts[3] + "." : "";
        }

        /// <summary>Option symbols grouped by month (TC.O.&lt;exchange&gt;.&lt;product&gt;.&lt;month&gt;.&lt;C|P&gt;.&lt;strike&gt;);
        /// entries that are not options of the head are skipped.</summary>
        public static Dictionary<string, List<string>> GroupByMonth(IEnumerable<string> symbols, string head)
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
            foreach (string entry in symbols)
            {
                string symbol = entry.Split(',')[0].Trim();
                string[] parts = symbol.Split('.');
                if (head == "" || !symbol.StartsWith(head) || parts.Length < 7)
                    continue;
                List<string> list;
                if (!result.TryGetValue(parts[4], out list))
                    result[parts[4]] = list = new List<string>();
                list.Add(symbol);
            }
            return result;
        }

        public void SelectUnderlying(string underlying)
        {
            if (string.IsNullOrEmpty(underlying))
                return;
            Common.Underlying = underlying;
            if (TargetQuote.self != null)
                TargetQuote.self.SubUnderlying(underlying);
            string head = OptionHead(underlying);
            monthSymbols = GroupByMonth(Util.SymbolLookup((int)TCoreAPI.Define.TWUFOPLookupType.CONTRACT_SYMBOL, "0||9999||" + head), head);
            combobox_month.ItemsSource = monthSymbols.Keys.OrderBy(m => m).ToList();
            combobox_month.SelectedIndex = monthSymbols.Count > 0 ? 0 : -1;
        }

        public void combobox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string month = combobox_month.SelectedItem as string;
                List<string> symbols;
                if (month == null || !monthSymbols.TryGetValue(month, out symbols))
                    return;
                m_symbol = symbols.FirstOrDefault() ?? "";
                FillBoard(symbols);
                if (TQuote.self != null)
                    TQuote.self.SubQuote(symbols);
                Func.SendMessage(this, Define.MessageType.Update, "", "OptionTrader_TQuoteClassificationsUpdate");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Makes the board's rows for the month's options: one strike row each, with its call and put.</summary>
        public static void FillBoard(List<string> symbols)
        {
            Common.priceDatas.Clear();
            Common.optionDatasCall.Clear();
            Common.optionDatasPut.Clear();
            Common.dict_priceDatas.Clear();
            Common.dict_optionDatas_call.Clear();
            Common.dict_optionDatas_put.Clear();
            Common.strike_strikePrice_map.Clear();
            Common.list_price.Clear();
            foreach (string symbol in symbols)
            {
                string[] parts = symbol.Split('.');
                string strikeText = string.Join(".", parts.Skip(6));
                decimal strike;
                if (!decimal.TryParse(strikeText, NumberStyles.Number, CultureInfo.InvariantCulture, out strike))
                    continue;
                if (!Common.dict_priceDatas.ContainsKey(strike))
                {
                    int digits = strikeText.Contains(".") ? strikeText.Length - strikeText.IndexOf('.') - 1 : 0;
                    PriceData row = new PriceData(strike, TQuote.fontsize, digits);
                    Common.dict_priceDatas[strike] = row;
                    Common.strike_strikePrice_map[strike] = strikeText;
                    Common.list_price.Add(strike);
                }
                OptionData option = new OptionData(symbol, strike) { CallPut = parts[5], SecurityName = Util.GetSymbolName(symbol), BidAskButtonMaxHeight = TQuote.fontsize };
                if (parts[5].ToUpper() == "C")
                    Common.dict_optionDatas_call[strike] = option;
                else
                    Common.dict_optionDatas_put[strike] = option;
            }
            Common.list_price.Sort();
            foreach (decimal strike in Common.list_price)
            {
                Common.priceDatas.Add(Common.dict_priceDatas[strike]);
                OptionData option;
                if (Common.dict_optionDatas_call.TryGetValue(strike, out option))
                    Common.optionDatasCall.Add(option);
                if (Common.dict_optionDatas_put.TryGetValue(strike, out option))
                    Common.optionDatasPut.Add(option);
            }
        }
    }
}
