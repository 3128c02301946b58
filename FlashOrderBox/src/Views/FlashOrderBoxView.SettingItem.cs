/*
 * Builds and handles the settings menu of a flash order box widget, with separate behaviour for
 * spread and non-spread mode. SetSettingItem fills list_menuItem only on its first call and passes
 * the list to the MDI window whenever one is attached. Checkable entries carry a string Tag, and
 * every click goes through Item_Click, which switches on that Tag. Item_Click shows or collapses a
 * panel, updates the matching "1"/"0" string flag and persists it. Flags go either to the app
 * common properties or to the "FlashOrderBox" section of user_setting_file. UpdateSettingItem
 * re-applies menu-entry and panel visibility from IsSpread and those flags.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using I4Framework;

using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

using FlashOrderBox;
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;

namespace FlashOrderBox.Views
{
	public partial class FlashOrderBoxView : SimpleSymbolWidget
	{
		/// <summary>
		/// Creates the menu entries in display order and initialises each checked state from its
		/// stored flag. The Tag strings set here must match the case labels in Item_Click and the
		/// Tag checks in UpdateSettingItem, or clicks and visibility updates will silently do
		/// nothing.
		/// </summary>
		private void SetSettingItem()
		{
			// The build runs only while the list is empty, so repeated calls never duplicate
			// entries or attach Item_Click twice. Later calls only hand the existing list to
			// mdiWindow again.
			if (list_menuItem.Count == 0)
			{
				MenuItem menuItem = null;

				// Quote, button, flat/reverse, auto-chasing and ATM entries exist only if the list
				// is first built in non-spread mode.
				if (!IsSpread)
				{
					// 顯示行情總欄
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					menuItem.IsCheckable = true;
					// StaysOpenOnClick keeps the menu open, so several options can be toggled in
					// one visit.
					menuItem.StaysOpenOnClick = true;
					// Only the exact string "1" checks the entry. Any other stored value,
					// including an empty string, leaves it unchecked.
					if (FlashOrderBox_ShowQuoteInfo == "1")
					{
						menuItem.IsChecked = true;
					}
					menuItem.Header = Func.GetResource("FlashOrderBox.Menu2", "显示行情总列").ToString();
					// This Tag is the key that Item_Click switches on and that UpdateSettingItem
					// matches when hiding entries in spread mode.
					menuItem.Tag = "QuoteInfo";
					menuItem.Click += Item_Click;
					// 顯示市價買賣按鈕
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					menuItem.IsCheckable = true;
					menuItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowMarketBidAskButton == "1")
					{
						menuItem.IsChecked = true;
					}
					menuItem.Header = Func.GetResource("FlashOrderBox.Menu8", "显示市价买卖按钮").ToString();
					menuItem.Tag = "MarketBidAskButton";
					menuItem.Click += Item_Click;
					// 顯示最佳買賣價下單按鈕
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					menuItem.IsCheckable = true;
					menuItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowBidAskButton == "1")
					{
						menuItem.IsChecked = true;
					}
					menuItem.Header = Func.GetResource("FlashOrderBox.Menu3", "显示最佳买卖价下单按钮").ToString();
					menuItem.Tag = "BidAskButton";
					menuItem.Click += Item_Click;
					// 全平反向
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					// This parent entry is neither checkable nor wired to Item_Click. Its Tag is
					// used only by UpdateSettingItem to hide or show the whole group. Each of its
					// four sub-entries is persisted separately.
					menuItem.Header = Func.GetResource("FlashOrderBox.Menu4", "显示全平反向按钮").ToString();
					menuItem.Tag = "FlatReverseButton";
					var subItem = new MenuItem();
					subItem.IsCheckable = true;
					subItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowFlatButton == "1")
					{
						subItem.IsChecked = true;
					}
					subItem.Header = Func.GetResource("FlashOrderBox.Flat", "全平").ToString();
					subItem.Tag = "FlatButton";
					// All four sub-entries end in ChangeGridFlatReverseWidth inside Item_Click, so
					// the flat/reverse area is resized whenever any one of them changes.
					subItem.Click += Item_Click;
					menuItem.Items.Add(subItem);
					subItem = new MenuItem();
					subItem.IsCheckable = true;
					subItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowCloseNetButton == "1")
					{
						subItem.IsChecked = true;
					}
					subItem.Header = Func.GetResource("FlashOrderBox.CloseNet", "平净仓").ToString();
					subItem.Tag = "CloseNetButton";
					subItem.Click += Item_Click;
					menuItem.Items.Add(subItem);
					subItem = new MenuItem();
					subItem.IsCheckable = true;
					subItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowLockNetButton == "1")
					{
						subItem.IsChecked = true;
					}
					subItem.Header = Func.GetResource("FlashOrderBox.LockNet", "锁净仓").ToString();
					subItem.Tag = "LockNetButton";
					subItem.Click += Item_Click;
					menuItem.Items.Add(subItem);
					subItem = new MenuItem();
					subItem.IsCheckable = true;
					subItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowReverseButton == "1")
					{
						subItem.IsChecked = true;
					}
					subItem.Header = Func.GetResource("FlashOrderBox.Reverse", "反向").ToString();
					subItem.Tag = "ReverseButton";
					subItem.Click += Item_Click;
					menuItem.Items.Add(subItem);
					// 顯示自動追價
					if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
					{
						menuItem = new MenuItem();
						list_menuItem.Add(menuItem);
						menuItem.IsCheckable = true;
						menuItem.StaysOpenOnClick = true;
						if (FlashOrderBox_ShowAutoChasing == "1")
						{
							menuItem.IsChecked = true;
						}
						menuItem.Header = Func.GetResource("FlashOrderBox.Menu10", "显示自动追价").ToString();
						menuItem.Tag = "AutoChasing";
						menuItem.Click += Item_Click;
					}
					// 顯示 ATM 策略
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					menuItem.IsCheckable = true;
					menuItem.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowATMStrategy == "1")
					{
						menuItem.IsChecked = true;
					}
					menuItem.Header = Func.GetResource("FlashOrderBox.Menu11", "显示 ATM 策略").ToString();
					menuItem.Tag = "ATMStrategy";
					menuItem.Click += Item_Click;
				}
				// 中間價自動至中
				menuItem = new MenuItem();
				// This parent has no Tag, so UpdateSettingItem skips it and Item_Click is never
				// attached to it. Only its sub-entries react to clicks.
				list_menuItem.Add(menuItem);
				menuItem.IsCheckable = false;
				menuItem.StaysOpenOnClick = true;
				menuItem.Header = Func.GetResource("FlashOrderBox.Menu9", "中间价自动至中").ToString();
				// Kept in a field, unlike most entries, so the enable toggle can be referred to
				// directly after the build.
				item_autoCenterPrice = new MenuItem();
				menuItem.Items.Add(item_autoCenterPrice);
				item_autoCenterPrice.IsCheckable = true;
				item_autoCenterPrice.StaysOpenOnClick = true;
				if (FlashOrderBox_AutoCenterPrice == "1")
				{
					item_autoCenterPrice.IsChecked = true;
				}
				item_autoCenterPrice.Header = Func.GetResource("FlashOrderBox.Menu9.1", "启用").ToString();
				item_autoCenterPrice.Tag = "AutoCenterMidPrice";
				item_autoCenterPrice.Click += Item_Click;

				// The separator divides the enable toggle from the two cursor-behaviour options
				// below it.
				menuItem.Items.Add(new Separator());

				// This entry and the next act as a radio pair over the single flag
				// FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid.
				item_DoAutoCenterPriceWhenCursorInGrid = new MenuItem();
				menuItem.Items.Add(item_DoAutoCenterPriceWhenCursorInGrid);
				item_DoAutoCenterPriceWhenCursorInGrid.IsCheckable = true;
				item_DoAutoCenterPriceWhenCursorInGrid.StaysOpenOnClick = true;
				// Both cursor options start disabled when auto-centering is off ("0"). A missing
				// or other value leaves them enabled.
				if (FlashOrderBox_AutoCenterPrice == "0")
				{
					item_DoAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
				}
				// The checked state is inverted relative to the flag. A flag of "0" checks this
				// "do auto-center" option, while "1" checks the "do not" option below.
				if (FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid == "0")
				{
					item_DoAutoCenterPriceWhenCursorInGrid.IsChecked = true;
				}
				item_DoAutoCenterPriceWhenCursorInGrid.Header = Func.GetResource("FlashOrderBox.Menu9.2", "鼠标停留在买/卖/买单/卖单栏位中，价格序列照样变动").ToString();
				item_DoAutoCenterPriceWhenCursorInGrid.Tag = "DoAutoCenterPriceWhenCursorInGrid";
				item_DoAutoCenterPriceWhenCursorInGrid.Click += Item_Click;

				item_DoNotAutoCenterPriceWhenCursorInGrid = new MenuItem();
				menuItem.Items.Add(item_DoNotAutoCenterPriceWhenCursorInGrid);
				item_DoNotAutoCenterPriceWhenCursorInGrid.IsCheckable = true;
				item_DoNotAutoCenterPriceWhenCursorInGrid.StaysOpenOnClick = true;
				if (FlashOrderBox_AutoCenterPrice == "0")
				{
					item_DoNotAutoCenterPriceWhenCursorInGrid.IsEnabled = false;
				}
				if (FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid == "1")
				{
					item_DoNotAutoCenterPriceWhenCursorInGrid.IsChecked = true;
				}
				item_DoNotAutoCenterPriceWhenCursorInGrid.Header = Func.GetResource("FlashOrderBox.Menu9.3", "鼠标停留在买/卖/买单/卖单栏位中，价格序列不变动").ToString();
				item_DoNotAutoCenterPriceWhenCursorInGrid.Tag = "DoNotAutoCenterPriceWhenCursorInGrid";
				item_DoNotAutoCenterPriceWhenCursorInGrid.Click += Item_Click;

				if (!IsSpread)
				{
					// 顯示群組帳號設定
					item_ShowGroupAccountSetting = new MenuItem();
					list_menuItem.Add(item_ShowGroupAccountSetting);
					item_ShowGroupAccountSetting.IsCheckable = true;
					item_ShowGroupAccountSetting.StaysOpenOnClick = true;
					if (FlashOrderBox_ShowGroupAccountSetting == "1")
					{
						item_ShowGroupAccountSetting.IsChecked = true;
					}
					item_ShowGroupAccountSetting.Header = Func.GetResource("FlashOrderBox.Menu12", "显示群组帐号设置").ToString();
					item_ShowGroupAccountSetting.Tag = "ShowGroupAccountSetting";
					item_ShowGroupAccountSetting.Click += Item_Click;
					item_ShowGroupAccountSetting.Visibility = Visibility.Collapsed;
					// 顯示「賣出平倉檢查交易成本」
					if (Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
					{
						menuItem = new MenuItem();
						list_menuItem.Add(menuItem);
						menuItem.IsCheckable = true;
						menuItem.StaysOpenOnClick = true;
						if (CheckTradeCost == "1")
						{
							menuItem.IsChecked = true;
						}
						menuItem.Header = Func.GetResource("FlashOrderBox.CheckTradeCost", "卖出平仓检查交易成本").ToString();
						menuItem.Tag = "CheckTradeCost";
						menuItem.Click += Item_Click;
					}
				}
				// 顯示下單確認視窗
				list_menuItem.Add(item_showOrderConfirm);
				item_showOrderConfirm.IsCheckable = true;
				item_showOrderConfirm.StaysOpenOnClick = true;
				item_showOrderConfirm.Header = Func.GetResource("FlashOrderBox.ShowOrderConfirmWindow", "显示下单确认视窗").ToString();
				item_showOrderConfirm.Tag = "ShowOrderConfirmWindow";
				item_showOrderConfirm.Click += Item_Click;

				if (!IsSpread)
				{
					list_menuItem.Add(new Separator());

					// 設為預設
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					menuItem.IsCheckable = false;
					// These two action entries are not checkable, and StaysOpenOnClick is false so
					// the menu closes after the action runs.
					menuItem.StaysOpenOnClick = false;
					menuItem.Header = Func.GetResource("FlashOrderBox.SetDefault", "设置为默认").ToString();
					menuItem.Tag = "SetDefault";
					menuItem.Click += Item_Click;

					// 還原預設
					menuItem = new MenuItem();
					list_menuItem.Add(menuItem);
					menuItem.IsCheckable = false;
					menuItem.StaysOpenOnClick = false;
					menuItem.Header = Func.GetResource("FlashOrderBox.RestoreDefault", "还原默认").ToString();
					menuItem.Tag = "RestoreDefault";
					menuItem.Click += Item_Click;
				}
			}
			// MDI的選單
			if (mdiWindow != null)
			{
				mdiWindow.SetSettingItem2(list_menuItem);
			}
		}

		/// <summary>
		/// Brings menu entries and panels in line with IsSpread and the stored flags. Any exception
		/// is logged through commonLogs and swallowed, so a failure leaves the visibility partly
		/// updated.
		/// </summary>
		public void UpdateSettingItem()
		{
			try
			{
				#region 檢查設定項的顯示
				//
				// menu: 顯示行情總列
				//		 顯示市價買賣按鈕
				//		 顯示最佳買賣價下單按鈕
				//		 顯示全平反向按鈕
				//		 顯示自動追價
				//		 顯示 ATM 策略
				//		 顯示「賣出平倉檢查交易成本」
				//

				foreach (var item in list_menuItem)
				{
					var menuItem = item as MenuItem;
					// The as-cast skips Separators. Untagged parents such as the auto-center group
					// are skipped next.
					if (menuItem == null) continue;
					if (menuItem.Tag == null) continue;
					// The list is built only once, so entries created while the view was
					// non-spread stay in it. This branch hides them when the view is in spread
					// mode.
					if (IsSpread)
					{
						if (menuItem.Tag.ToString() == "QuoteInfo"
							|| menuItem.Tag.ToString() == "MarketBidAskButton"
							|| menuItem.Tag.ToString() == "BidAskButton"
							|| menuItem.Tag.ToString() == "FlatReverseButton"
							|| menuItem.Tag.ToString() == "AutoChasing"
							|| menuItem.Tag.ToString() == "ATMStrategy"
							|| menuItem.Tag.ToString() == "CheckTradeCost"
							|| menuItem.Tag.ToString() == "ShowGroupAccountSetting")
						{
							menuItem.Visibility = Visibility.Collapsed;
						}
					}
					else
					{
						// In non-spread mode these entries are always re-shown. AutoChasing and
						// CheckTradeCost are shown only while their global enable settings are
						// still "1"; otherwise they keep their current visibility.
						if (menuItem.Tag.ToString() == "QuoteInfo"
							|| menuItem.Tag.ToString() == "MarketBidAskButton"
							|| menuItem.Tag.ToString() == "BidAskButton"
							|| menuItem.Tag.ToString() == "FlatReverseButton"
							|| menuItem.Tag.ToString() == "ATMStrategy")
						{
							menuItem.Visibility = Visibility.Visible;
						}
						else if (menuItem.Tag.ToString() == "AutoChasing")
						{
							if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
							{
								menuItem.Visibility = Visibility.Visible;
							}
						}
						else if (menuItem.Tag.ToString() == "CheckTradeCost")
						{
							if (Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
							{
								menuItem.Visibility = Visibility.Visible;
							}
						}
					}
				}
				//
				if (IsSpread)
				{
					// Each visibility change of a data grid is followed by its scroll-button
					// update, so the buttons match whether the grid is visible.
					dataGrid_position.Visibility = Visibility.Collapsed;
					UpdatePositionScrollButton();
					dataGrid_quote.Visibility = Visibility.Collapsed;
					UpdateQuoteScrollButton();
					grid_market_bid_ask_button.Visibility = Visibility.Collapsed;
					grid_buy_sell_button.Visibility = Visibility.Collapsed;
					grid_flat_reverse.Visibility = Visibility.Collapsed;
					checkBox_chase.Visibility = Visibility.Collapsed;
					// Spread mode also turns chasing off in OrderSetting. It sets CheckTradeCost
					// to "0" in memory only; nothing is written to user_setting_file here.
					OrderSetting.EnableChase = false;
					grid_atm_strategy.Visibility = Visibility.Collapsed;
					CheckTradeCost = "0";
				}
				else
				{
					dataGrid_position.Visibility = Visibility.Visible;
					UpdatePositionScrollButton();
					// The non-spread path only collapses the quote grid when its flag is "0" and
					// only shows the other panels when their flag is "1". A panel whose flag is
					// "0" keeps whatever visibility it already had.
					if (FlashOrderBox_ShowQuoteInfo == "0")
					{
						dataGrid_quote.Visibility = Visibility.Collapsed;
						UpdateQuoteScrollButton();
					}
					if (FlashOrderBox_ShowMarketBidAskButton == "1")
					{
						grid_market_bid_ask_button.Visibility = Visibility.Visible;
					}
					if (FlashOrderBox_ShowBidAskButton == "1")
					{
						grid_buy_sell_button.Visibility = Visibility.Visible;
					}
					// The flat/reverse area is sized from its four sub-flags instead of being
					// toggled as a whole.
					ChangeGridFlatReverseWidth();
					// Chasing needs both the per-view flag and the global EnableChasingSetting to
					// be "1".
					if (FlashOrderBox_ShowAutoChasing == "1" && Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
					{
						checkBox_chase.Visibility = Visibility.Visible;
					}
					if (FlashOrderBox_ShowATMStrategy == "1")
					{
						grid_atm_strategy.Visibility = Visibility.Visible;
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				commonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// Handles every tagged menu entry. WPF toggles IsChecked on a checkable MenuItem before
		/// Click fires, so IsChecked already holds the new state in each branch.
		/// </summary>
		private void Item_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as MenuItem;
			if (menuItem == null) return;
			if (menuItem.Tag == null) return;

			switch (menuItem.Tag.ToString())
			{
				case "QuoteInfo":
					{
						if (menuItem.IsChecked)
						{
							dataGrid_quote.Visibility = Visibility.Visible;
							// The scroll-button update is queued at ContextIdle so it runs after
							// layout has measured the newly shown grid. On the collapse path below
							// it runs at once.
							Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
							{
								UpdateQuoteScrollButton();
							}));
							FlashOrderBox_ShowQuoteInfo = "1";
							// Column widths are recomputed through a timer for the grid that has
							// just become visible.
							StartSetColumnWidthTimer(dataGrid_quote);
						}
						else
						{
							dataGrid_quote.Visibility = Visibility.Collapsed;
							UpdateQuoteScrollButton();
							FlashOrderBox_ShowQuoteInfo = "0";
						}
						// Quote, market and best-price button flags are stored as app common
						// properties. The flat/reverse sub-flags below go to user_setting_file
						// instead.
						Func.SetAppCommonProperty("FlashOrderBox_ShowQuoteInfo", FlashOrderBox_ShowQuoteInfo);
					}
					break;
				case "MarketBidAskButton":
					{
						if (menuItem.IsChecked)
						{
							grid_market_bid_ask_button.Visibility = Visibility.Visible;
							FlashOrderBox_ShowMarketBidAskButton = "1";
						}
						else
						{
							grid_market_bid_ask_button.Visibility = Visibility.Collapsed;
							FlashOrderBox_ShowMarketBidAskButton = "0";
						}
						Func.SetAppCommonProperty("FlashOrderBox_ShowMarketBidAskButton", FlashOrderBox_ShowMarketBidAskButton);
					}
					break;
				case "BidAskButton":
					{
						if (menuItem.IsChecked)
						{
							grid_buy_sell_button.Visibility = Visibility.Visible;
							FlashOrderBox_ShowBidAskButton = "1";
						}
						else
						{
							grid_buy_sell_button.Visibility = Visibility.Collapsed;
							FlashOrderBox_ShowBidAskButton = "0";
						}
						Func.SetAppCommonProperty("FlashOrderBox_ShowBidAskButton", FlashOrderBox_ShowBidAskButton);
					}
					break;
				case "FlatButton":
					{
						if (menuItem.IsChecked)
						{
							FlashOrderBox_ShowFlatButton = "1";
						}
						else
						{
							FlashOrderBox_ShowFlatButton = "0";
						}
						// Written under section "FlashOrderBox" in user_setting_file, then the
						// flat/reverse area is resized to the new set of visible buttons.
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowFlatButton", FlashOrderBox_ShowFlatButton, user_setting_file);
						ChangeGridFlatReverseWidth();
					}
					break;
				case "CloseNetButton":
					{
						if (menuItem.IsChecked)
						{
							FlashOrderBox_ShowCloseNetButton = "1";
						}
						else
						{
							FlashOrderBox_ShowCloseNetButton = "0";
						}
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowCloseNetButton", FlashOrderBox_ShowCloseNetButton, user_setting_file);
						ChangeGridFlatReverseWidth();
					}
					break;
				case "LockNetButton":
					{
						if (menuItem.IsChecked)
						{
							FlashOrderBox_ShowLockNetButton = "1";
						}
						else
						{
							FlashOrderBox_ShowLockNetButton = "0";
						}
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowLockNetButton", FlashOrderBox_ShowLockNetButton, user_setting_file);
						ChangeGridFlatReverseWidth();
					}
					break;
				case "ReverseButton":
					{
						if (menuItem.IsChecked)
						{
							FlashOrderBox_ShowReverseButton = "1";
						}
						else
						{
							FlashOrderBox_ShowReverseButton = "0";
						}
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowReverseButton", FlashOrderBox_ShowReverseButton, user_setting_file);
						ChangeGridFlatReverseWidth();
					}
					break;
				case "AutoChasing":
					{
						if (menuItem.IsChecked)
						{
							// Checking the entry while the global EnableChasingSetting is "0"
							// keeps the chase checkbox hidden and stores "0". In that case the
							// menu entry stays checked while the flag stays off.
							if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
							{
								checkBox_chase.Visibility = Visibility.Visible;
								FlashOrderBox_ShowAutoChasing = "1";
							}
							else
							{
								checkBox_chase.Visibility = Visibility.Collapsed;
								// Hiding the checkbox also turns chasing off in OrderSetting, so a
								// hidden checkbox cannot leave chasing active.
								OrderSetting.EnableChase = false;
								FlashOrderBox_ShowAutoChasing = "0";
							}
						}
						else
						{
							checkBox_chase.Visibility = Visibility.Collapsed;
							OrderSetting.EnableChase = false;
							FlashOrderBox_ShowAutoChasing = "0";
						}
						Func.SetAppCommonProperty("FlashOrderBox_ShowAutoChasing", FlashOrderBox_ShowAutoChasing);
					}
					break;
				case "ATMStrategy":
					{
						if (menuItem.IsChecked)
						{
							grid_atm_strategy.Visibility = Visibility.Visible;
							FlashOrderBox_ShowATMStrategy = "1";
						}
						else
						{
							// Unchecking clears the whole ATM selection: the strategy string, the
							// four toggle buttons and their captions, the view-model selection
							// flags, and every settings panel. Checking again only shows the outer
							// grid, with nothing selected.
							ATM_Strategy = "";
							tBtn_atm1.IsChecked = false;
							tBtn_atm2.IsChecked = false;
							tBtn_atm3.IsChecked = false;
							tBtn_atm4.IsChecked = false;
							tBtn_atm1.Content = Func.GetResource("FlashOrderBox.ATMStrategy1", "成交追踪").ToString();
							tBtn_atm2.Content = Func.GetResource("FlashOrderBox.ATMStrategy2", "网格策略").ToString();
							tBtn_atm3.Content = Func.GetResource("FlashOrderBox.ATMStrategy3", "铺价委托").ToString();
							tBtn_atm4.Content = Func.GetResource("FlashOrderBox.ATMStrategy4", "Gamma Scapling").ToString();
							viewModel.Selected_ATM1 = false;
							viewModel.Selected_ATM2 = false;
							viewModel.Selected_ATM3 = false;
							viewModel.Selected_ATM4 = false;

							grid_atm_strategy_setting1.Visibility = Visibility.Collapsed;
							grid_atm_strategy_setting2.Visibility = Visibility.Collapsed;
							grid_atm_strategy_setting3.Visibility = Visibility.Collapsed;
							grid_atm_strategy_setting4.Visibility = Visibility.Collapsed;
							grid_atm_strategy.Visibility = Visibility.Collapsed;
							FlashOrderBox_ShowATMStrategy = "0";
						}
						Func.SetAppCommonProperty("FlashOrderBox_ShowATMStrategy", FlashOrderBox_ShowATMStrategy);
					}
					break;
				case "AutoCenterMidPrice":
					{
						if (menuItem.IsChecked)
						{
							// Passes the new checked state of the enable toggle to SetCenterPrice.
							// No flag is written in this branch.
							SetCenterPrice(true);
						}
						else
						{
							SetCenterPrice(false);
						}
					}
					break;
				case "DoAutoCenterPriceWhenCursorInGrid":
					{
						// Both checks are set explicitly because clicking an already-checked entry
						// makes WPF uncheck it. This keeps exactly one of the pair checked, for
						// example after a second click on this option.
						FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid = "0";
						item_DoAutoCenterPriceWhenCursorInGrid.IsChecked = true;
						item_DoNotAutoCenterPriceWhenCursorInGrid.IsChecked = false;
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid", FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid, user_setting_file);
					}
					break;
				case "DoNotAutoCenterPriceWhenCursorInGrid":
					{
						FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid = "1";
						item_DoNotAutoCenterPriceWhenCursorInGrid.IsChecked = true;
						item_DoAutoCenterPriceWhenCursorInGrid.IsChecked = false;
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid", FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid, user_setting_file);
					}
					break;
				case "ShowGroupAccountSetting":
					{
						if (menuItem.IsChecked)
						{
							// This flag is held in memory only and is not persisted in this
							// branch.
							FlashOrderBox_ShowGroupAccountSetting = "1";
						}
						else
						{
							FlashOrderBox_ShowGroupAccountSetting = "0";
						}
						if (FlashOrderBox_ShowGroupAccountSetting == "1")
						{
							// The group panel appears only when a trading account is set and its
							// AccountGroupType is Group. For any other account, checking just
							// records the flag.
							if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.Group)
							{
								grid_group_account.Visibility = Visibility.Visible;
							}
						}
						else
						{
							grid_group_account.Visibility = Visibility.Collapsed;
						}
					}
					break;
				case "CheckTradeCost":
					{
						if (menuItem.IsChecked)
						{
							CheckTradeCost = "1";
						}
						else
						{
							CheckTradeCost = "0";
						}
						TCoreAPI.Util.WriteString("FlashOrderBox", "CheckTradeCost", CheckTradeCost, user_setting_file);
					}
					break;
				case "SetDefault":
					{
						if (mdiWindow != null)
						{
							// Saves the current MDI window Width and Height as the default size,
							// but only when mdiWindow is a FrameworkElement.
							var element = mdiWindow as FrameworkElement;
							if (element != null)
							{
								TCoreAPI.Util.WriteString("FlashOrderBoxView", "Width", element.Width.ToString(), user_setting_file);
								TCoreAPI.Util.WriteString("FlashOrderBoxView", "Height", element.Height.ToString(), user_setting_file);
							}
						}
					}
					break;
				case "RestoreDefault":
					{
						// Clears the stored default size and the user_setting_file flags by
						// writing null. Common properties are reset to the values from
						// GetAppCommonDefaultProperty. In-memory flags and menu checks are not
						// changed in this branch.
						TCoreAPI.Util.WriteString("FlashOrderBoxView", "Width", null, user_setting_file);
						TCoreAPI.Util.WriteString("FlashOrderBoxView", "Height", null, user_setting_file);
						Func.SetAppCommonProperty("FlashOrderBox_ShowQuoteInfo", Func.GetAppCommonDefaultProperty("FlashOrderBox_ShowQuoteInfo", "").ToString());
						Func.SetAppCommonProperty("FlashOrderBox_ShowMarketBidAskButton", Func.GetAppCommonDefaultProperty("FlashOrderBox_ShowMarketBidAskButton", "").ToString());
						Func.SetAppCommonProperty("FlashOrderBox_ShowBidAskButton", Func.GetAppCommonDefaultProperty("FlashOrderBox_ShowBidAskButton", "").ToString());
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowFlatButton", null, user_setting_file);
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowCloseNetButton", null, user_setting_file);
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowLockNetButton", null, user_setting_file);
						TCoreAPI.Util.WriteString("FlashOrderBox", "FlashOrderBox_ShowReverseButton", null, user_setting_file);
						Func.SetAppCommonProperty("FlashOrderBox_ShowAutoChasing", Func.GetAppCommonDefaultProperty("FlashOrderBox_ShowAutoChasing", "").ToString());
						Func.SetAppCommonProperty("FlashOrderBox_ShowATMStrategy", Func.GetAppCommonDefaultProperty("FlashOrderBox_ShowATMStrategy", "").ToString());
						Func.SetAppCommonProperty("FlashOrderBox_AutoCenterPrice", Func.GetAppCommonDefaultProperty("FlashOrderBox_AutoCenterPrice", "").ToString());
						TCoreAPI.Util.WriteString("FlashOrderBox", "CheckTradeCost", null, user_setting_file);
					}
					break;
				case "ShowOrderConfirmWindow":
					{
						if (menuItem.IsChecked)
						{
							// Spread and non-spread views keep separate confirm-window keys, so
							// toggling one mode does not change the other.
							if (IsSpread)
							{
								TCoreAPI.Util.WriteString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "1", user_setting_file);
							}
							else
							{
								TCoreAPI.Util.WriteString("FlashOrderBox", "ShowOrderConfirmWindow", "1", user_setting_file);
							}
						}
						else
						{
							if (IsSpread)
							{
								TCoreAPI.Util.WriteString("FlashOrderBox", "SpreadShowOrderConfirmWindow", "0", user_setting_file);
							}
							else
							{
								TCoreAPI.Util.WriteString("FlashOrderBox", "ShowOrderConfirmWindow", "0", user_setting_file);
							}
						}
						if (IsSpread)
						{
							// After saving, a ModifySettingProperty message names the changed
							// setting so that its listeners can reload it.
							Func.SendMessage(this, Define.MessageType.ModifySettingProperty, null, "FlashOrderBox_ChangeSpreadShowOrderConfirmWindow");
						}
						else
						{
							Func.SendMessage(this, Define.MessageType.ModifySettingProperty, null, "FlashOrderBox_ChangeShowOrderConfirmWindow");
						}
					}
					break;
				case "ReplaceChangePriceToNewOrder":
					{
						if (menuItem.IsChecked)
						{
							TCoreAPI.Util.WriteString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "1", user_setting_file);
						}
						else
						{
							TCoreAPI.Util.WriteString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file);
						}

						// Persists the flag and broadcasts the change. Every quote row then
						// refreshes its change-price cursor and raises a change notification for
						// EnableDragChangePrice, so its bindings pick up the new setting.
						Func.SendMessage(this, Define.MessageType.ModifySettingProperty, null, "FlashOrderBox_ReplaceChangePriceToNewOrder");
						foreach (QuoteDataViewModel vm in QuoteDataGridItemsSource)
						{
							vm.SetChangePriceCursor();
							vm.DoNotify("EnableDragChangePrice");
						}
					}
					break;
			}
		}
	}
}
