/*
 * Runs a price-ladder grid for one subscribed symbol, and keeps each leg's trading-account choices
 * up to date. SetService hooks the quote and account events, and SubSymbol records the symbol that
 * OnQuoteData accepts. Each accepted quote sets the tick size and decimal digits once, re-centres
 * the ladder through SetPrice when the last trade nears an edge, and highlights the traded row. It
 * then rebuilds the ask and bid price-to-volume maps and copies them into the rows with
 * SetBidAskVolume. ResetData shifts the ladder on a mouse wheel turn, and ClearData restores the
 * long.MinValue markers so the next quote sets everything up again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Prism.Mvvm;
using SpreadManager.Views;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Interfaces.Infrastructure;

namespace SpreadManager.ViewModels
{
	public class SettingWindowViewModel : BindableBase
	{
		public IGreeksService greeksService = SpreadManagerModule.GreeksService;
		public IQuoteService quoteService = SpreadManagerModule.QuoteService;
		public IOrderService orderService = SpreadManagerModule.OrderService;
		public ICommonLogs commonLogs = SpreadManagerModule.CommonLogs;
		public SettingWindow view;

		//list using for (dataGrid)Price
		public int rows = 18;
		/// <summary>
		/// Index of the row that holds centerPrice; rows above it step up by TickSize and rows
		/// below step down.
		/// </summary>
		public int center;

		/// <summary>
		/// Ticks moved per wheel step in ResetData; with TickSize 5 the centre moves by 10.
		/// </summary>
		int WheelScrollLine = 2;

		public ObservableCollection<QuoteDataViewModel> QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();

		string _Guid = string.Empty;
		/// <summary>
		/// Setting Guid also rebuilds Symbol, which changes what SubSymbol subscribes to next.
		/// </summary>
		public string Guid { get { return _Guid; } set { SetProperty(ref _Guid, value); Symbol = "TC.SP.Algo.SpreadManager." + _Guid; } }
		string _Symbol = string.Empty;
		public string Symbol { get { return _Symbol; } set { SetProperty(ref _Symbol, value); } }
		string _SpreadName = "MySpread";
		public string SpreadName { get { return _SpreadName; } set { SetProperty(ref _SpreadName, value); } }
		SolidColorBrush _LegColor = Brushes.White;
		public SolidColorBrush LegColor { get { return _LegColor; } set { SetProperty(ref _LegColor, value); } }
		string _Formula;
		public string Formula { get { return _Formula; } set { SetProperty(ref _Formula, value); } }
		/// <summary>
		/// long.MinValue means "not yet known" for TradingPrice and TickSize; OnQuoteData fills
		/// both from the first quote.
		/// </summary>
		long _TradingPrice = long.MinValue;
		public long TradingPrice { get { return _TradingPrice; } set { SetProperty(ref _TradingPrice, value); } }
		long _TickSize = long.MinValue;
		public long TickSize { get { return _TickSize; } set { SetProperty(ref _TickSize, value); } }
		/// <summary>
		/// Decimal places taken from the tick size and passed to ConvertToDisplay2 for every row
		/// label.
		/// </summary>
		int digit;
		public long centerPrice;

		public long[] AskPrice = new long[0];
		public long[] BidPrice = new long[0];
		/// <summary>
		/// Hold only the latest quote's levels; both maps are cleared on each quote before
		/// refilling.
		/// </summary>
		public Dictionary<long, int> AskPriceVolume = new Dictionary<long, int>();
		public Dictionary<long, int> BidPriceVolume = new Dictionary<long, int>();

		/// <summary>
		/// Row offset from the top and bottom at which a new trade price re-centres the ladder; a
		/// negative value turns re-centring off.
		/// </summary>
		int auto_to_last_price_margin = 1;//設1會顯示大家比較習慣的和專業下單軟體相反的方式
		/// <summary>
		/// Empty means nothing is subscribed; OnQuoteData drops quotes for any other symbol.
		/// </summary>
		string SubbedSymbol = "";

		public void SetService()
		{
			quoteService.OnQuoteData += OnQuoteData;
			orderService.OnAccountUpdate += OnAccountUpdate;
			// Called once right away so the account combo boxes are filled before any account
			// event arrives.
			OnAccountUpdate();
		}

		public void UnSetService()
		{
			quoteService.OnQuoteData -= OnQuoteData;
			orderService.OnAccountUpdate -= OnAccountUpdate;
		}

		void OnAccountUpdate()
		{
			// Accounts are read on the calling thread; the shared lists and controls are changed
			// only inside the dispatcher delegate.
			var accounts = orderService.GetTradingAccount().ToList();

			view.Dispatcher.BeginInvoke(
				DispatcherPriority.ContextIdle,
				new ThreadStart(delegate
				{
					// Rebuilt from scratch; the inner loop skips an account whose broker and
					// account id pair is already listed.
					Common.list_tradingAccount.Clear();
					foreach (var item in accounts)
					{
						bool isExist = false;
						foreach (var target in Common.list_tradingAccount)
						{
							if (target.BrokerId == item.BrokerId && target.AccountId == item.AccountId)
							{
								isExist = true;
								break;
							}
						}
						if (!isExist)
						{
							Common.list_tradingAccount.Add(item);
						}
					}

					foreach (var item in view.list_leg)
					{
						item.viewModel.ListTradingAccount.Clear();
						// Keeps the leg's earlier account selection if that account is still
						// present, else selects the first; with no accounts the selection is left
						// as it is.
						int sameIndex = -1;
						foreach (var ta in Common.list_tradingAccount)
						{
							var comboBoxItem = new ComboBoxItem();
							comboBoxItem.Content = ta.DisplayName;
							comboBoxItem.Tag = ta;
							item.viewModel.ListTradingAccount.Add(comboBoxItem);
							if (ta.BrokerId == item.viewModel.BrokerID && ta.AccountId == item.viewModel.Account) sameIndex = item.viewModel.ListTradingAccount.Count - 1;
						}
						if (item.viewModel.ListTradingAccount.Count > 0)
						{
							if (sameIndex >= 0)
							{
								item.comboBox_account.SelectedIndex = sameIndex;
							}
							else
							{
								item.comboBox_account.SelectedIndex = 0;
							}
						}
					}
				}));
		}

		void OnQuoteData(string symbol, QuoteData quote)
		{
			if (symbol != SubbedSymbol) return;
			if (TickSize == long.MinValue)
			{
				TickSize = quote.TickSize;
				// Tick sizes are scaled by 10^10; for example 500000000 gives 0.05, the text
				// "0.05", and digit 2. A whole-number tick has no dot, so digit keeps its previous
				// value.
				decimal TickSizeInDecimal = (decimal)TickSize / 10000000000;

				// 先以decimal存結果，再轉型成string去判斷小數位數
				// 解法: TickSizeInDecimal.ToString()，而不是TickSizeInDecimal

				string sTickSize = TickSizeInDecimal.ToString();

				if (sTickSize.IndexOf(".") > 0)
				{
					string[] arrayTickSize = sTickSize.Split('.');
					digit = arrayTickSize[1].Length;
				}
			}
			// The first valid trade price centres the ladder.
			if (TradingPrice == long.MinValue && quote.TradingPrice != long.MinValue)
			{
				TradingPrice = quote.TradingPrice;
				SetPrice(quote.TradingPrice);
			}
			// With 18 rows and margin 1, the ladder re-centres when the trade is at or above row
			// 1's price or at or below row 16's price.
			if (auto_to_last_price_margin >= 0 && QuoteDataGridItemsSource.Count >= rows)
			{
				if (QuoteDataGridItemsSource[auto_to_last_price_margin].PriceLong <= quote.TradingPrice || QuoteDataGridItemsSource[rows - 1 - auto_to_last_price_margin].PriceLong >= quote.TradingPrice)
				{
					TradingPrice = quote.TradingPrice;
					SetPrice(quote.TradingPrice);
				}
			}
			// Updated on every quote so the highlight follows the trade even without re-centring.
			TradingPrice = quote.TradingPrice;
			for (int i = 0; i < rows && i < QuoteDataGridItemsSource.Count; i++)
			{
				if (QuoteDataGridItemsSource[i].PriceLong == TradingPrice)
				{
					QuoteDataGridItemsSource[i].ColorPrice = 1;
				}
				else
				{
					QuoteDataGridItemsSource[i].ColorPrice = 0;
				}
			}

			// Ten levels per side. Levels at long.MinValue stay in the arrays but are left out of
			// the maps, and a repeated price keeps the later level's volume.
			AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
			BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

			AskPriceVolume.Clear();
			BidPriceVolume.Clear();

			if (quote.Ask != long.MinValue) AskPriceVolume[quote.Ask] = quote.AskVolume;
			if (quote.Ask1 != long.MinValue) AskPriceVolume[quote.Ask1] = quote.AskVolume1;
			if (quote.Ask2 != long.MinValue) AskPriceVolume[quote.Ask2] = quote.AskVolume2;
			if (quote.Ask3 != long.MinValue) AskPriceVolume[quote.Ask3] = quote.AskVolume3;
			if (quote.Ask4 != long.MinValue) AskPriceVolume[quote.Ask4] = quote.AskVolume4;
			if (quote.Ask5 != long.MinValue) AskPriceVolume[quote.Ask5] = quote.AskVolume5;
			if (quote.Ask6 != long.MinValue) AskPriceVolume[quote.Ask6] = quote.AskVolume6;
			if (quote.Ask7 != long.MinValue) AskPriceVolume[quote.Ask7] = quote.AskVolume7;
			if (quote.Ask8 != long.MinValue) AskPriceVolume[quote.Ask8] = quote.AskVolume8;
			if (quote.Ask9 != long.MinValue) AskPriceVolume[quote.Ask9] = quote.AskVolume9;

			if (quote.Bid != long.MinValue) BidPriceVolume[quote.Bid] = quote.BidVolume;
			if (quote.Bid1 != long.MinValue) BidPriceVolume[quote.Bid1] = quote.BidVolume1;
			if (quote.Bid2 != long.MinValue) BidPriceVolume[quote.Bid2] = quote.BidVolume2;
			if (quote.Bid3 != long.MinValue) BidPriceVolume[quote.Bid3] = quote.BidVolume3;
			if (quote.Bid4 != long.MinValue) BidPriceVolume[quote.Bid4] = quote.BidVolume4;
			if (quote.Bid5 != long.MinValue) BidPriceVolume[quote.Bid5] = quote.BidVolume5;
			if (quote.Bid6 != long.MinValue) BidPriceVolume[quote.Bid6] = quote.BidVolume6;
			if (quote.Bid7 != long.MinValue) BidPriceVolume[quote.Bid7] = quote.BidVolume7;
			if (quote.Bid8 != long.MinValue) BidPriceVolume[quote.Bid8] = quote.BidVolume8;
			if (quote.Bid9 != long.MinValue) BidPriceVolume[quote.Bid9] = quote.BidVolume9;

			SetBidAskVolume();
		}

		public void SubSymbol()
		{
			if (string.IsNullOrEmpty(Symbol)) return;

			SubbedSymbol = Symbol;
			quoteService.SubSymbol(SubbedSymbol);
		}

		public void UnSubSymbol()
		{
			if (string.IsNullOrEmpty(SubbedSymbol)) return;

			quoteService.UnSubSymbol(SubbedSymbol);
			SubbedSymbol = "";
		}

		/// <summary>
		/// Writes the centre row, then walks upward adding TickSize and downward subtracting it.
		/// Example with center 9, rows 18, TickSize 5 and centre 100: row 0 shows 145 and row 17
		/// shows 60.
		/// </summary>
		public void SetPrice(long center_price)
		{
			try
			{
				//If data is abnormal, don't setprice
				//檢查報價是否有缺，報價價格可能變成 -9223372036854775808，會導致下方價格計算出錯
				if (center_price == long.MinValue) return;

				// An unchanged centre skips the rebuild; ClearData sets centerPrice to
				// long.MinValue, so any valid price after it counts as a change.
				if (center_price == centerPrice) return;

				centerPrice = center_price;

				if (center > QuoteDataGridItemsSource.Count - 1)
				{
					return;
				}

				QuoteDataGridItemsSource[center].PriceLong = centerPrice;
				QuoteDataGridItemsSource[center].Price = TCoreAPI.Util.ConvertToDisplay2(Symbol, centerPrice, true, digit);
				if (centerPrice == TradingPrice)
				{
					QuoteDataGridItemsSource[center].ColorPrice = 1;
				}
				else
				{
					QuoteDataGridItemsSource[center].ColorPrice = 0;
				}

				var price = centerPrice;

				for (int i = center - 1; i >= 0; i--)
				{
					price += TickSize;
					QuoteDataGridItemsSource[i].PriceLong = price;
					QuoteDataGridItemsSource[i].Price = TCoreAPI.Util.ConvertToDisplay2(Symbol, price, true, digit);
					if (price == TradingPrice)
					{
						QuoteDataGridItemsSource[i].ColorPrice = 1;
					}
					else
					{
						QuoteDataGridItemsSource[i].ColorPrice = 0;
					}
				}

				price = centerPrice;

				for (int i = center + 1; i < rows; i++)
				{
					price -= TickSize;
					QuoteDataGridItemsSource[i].PriceLong = price;
					QuoteDataGridItemsSource[i].Price = TCoreAPI.Util.ConvertToDisplay2(Symbol, price, true, digit);

					if (price == TradingPrice)
					{
						QuoteDataGridItemsSource[i].ColorPrice = 1;
					}
					else
					{
						QuoteDataGridItemsSource[i].ColorPrice = 0;
					}
				}
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed, so rows already written before the error keep
				// their new values.
				commonLogs.Error(this, e);
				return;
			}
		}

		/// <summary>
		/// Matches each row's PriceLong against the latest maps; a row with no match or a negative
		/// volume shows 0.
		/// </summary>
		public void SetBidAskVolume()
		{
			for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
			{
				QuoteDataViewModel viewModel = QuoteDataGridItemsSource[i];
				var price = viewModel.PriceLong;

				int bidVolume;
				if (BidPriceVolume.TryGetValue(price, out bidVolume) && bidVolume >= 0)
				{
					viewModel.Bid = bidVolume;
				}
				else
				{
					viewModel.Bid = 0;
				}

				int askVolume;
				if (AskPriceVolume.TryGetValue(price, out askVolume) && askVolume >= 0)
				{
					viewModel.Ask = askVolume;
				}
				else
				{
					viewModel.Ask = 0;
				}
			}
		}

		/// <summary>
		/// The sign of delta picks the direction: negative lowers the centre by WheelScrollLine
		/// ticks, positive raises it, and zero does nothing. The method returns true in all cases.
		/// </summary>
		public bool ResetData(int delta)
		{
			if (delta < 0)
			{
				long target_price = centerPrice - TickSize * WheelScrollLine;
				SetPrice(target_price);
				SetBidAskVolume();
			}
			else if (delta > 0)
			{
				long target_price = centerPrice + TickSize * WheelScrollLine;
				SetPrice(target_price);
				SetBidAskVolume();
			}
			return true;
		}

		/// <summary>
		/// Resets the markers so the next quote sets the tick size and centre again, then blocks
		/// until ResetDataGrid has run on the view's dispatcher.
		/// </summary>
		public void ClearData()
		{
			TradingPrice = long.MinValue;
			TickSize = long.MinValue;
			centerPrice = long.MinValue;

			//在UI執行緒呼叫ResetDataGrid
			view.Dispatcher.BeginInvoke(
				DispatcherPriority.ContextIdle,
				new ThreadStart(delegate
				{
					view.ResetDataGrid();
				})).Wait();
		}
	}
}
