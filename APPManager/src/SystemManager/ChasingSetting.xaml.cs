/*
 * Edits per-account and per-product chasing settings held by MainContent.TradeAdvAPI through
 * GetExtendOrderSetup and SetExtendOrderSetup; when the global EnableChasingSetting flag is "0",
 * the control only sets self and does nothing else. The account chosen in comboBox_account fills
 * select_broker_acc and the product chosen in listBox_product fills select_symbol, and that pair
 * is the target of every read in LoadSetting and every write in SetToTCore. Defaults are read from
 * ChasingSetting_default.ini into static dictionaries, and their "ALL" section seeds new accounts,
 * new symbols and any symbol with nothing stored. The account list is saved as comma-joined text
 * under ChasingAccount, and Reload rebuilds the combo from it each time the control is Loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
	/// <summary>
	/// ChasingSetting.xaml 的互動邏輯
	/// </summary>
	public partial class ChasingSetting : UserControl
	{
		/// <summary>
		/// Static reference to the most recently constructed instance; it is set before the
		/// EnableChasingSetting check, so it is assigned even when the feature is off.
		/// </summary>
		public static ChasingSetting self = null;

		/// <summary>
		/// Maps each INI section name to its key-to-JSON pairs, with "On" forced to "1" by
		/// ReadDefaultINI; only the "ALL" section is consulted by AddAccount, AddSymbol and
		/// LoadSetting.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> dict_account_setting_default = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Account ids shown in the combo. The list is rebuilt from the ChasingAccount text and
		/// written back comma-joined whenever AddAccount or DeleteAccount changes it.
		/// </summary>
		public static List<string> list_account = new List<string>();

		/// <summary>
		/// Per-account cache of the comma-split symbol list returned by GetExtendOrderSetup with an
		/// empty symbol; an entry is only overwritten when the backend returns non-empty text.
		/// </summary>
		public static Dictionary<string, List<string>> dict_SymbolList = new Dictionary<string, List<string>>();

		/// <summary>
		/// Passed as the setup type argument in every GetExtendOrderSetup and SetExtendOrderSetup
		/// call in this class.
		/// </summary>
		private const int SetType = 1;

		private enum ActionType
		{
			Delete,
			Add
		}

		/// <summary>
		/// The current symbol and account pair that LoadSetting reads and SetToTCore writes; the
		/// selection handlers update them.
		/// </summary>
		private string select_symbol = "";
		private string select_broker_acc = "";

		public ChasingSetting()
		{
			InitializeComponent();
			ChasingSetting.self = this;

			// With the feature off, no handlers are attached and no defaults are read, so the
			// control stays inert.
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return; 
			}

			// An empty stored value still yields a single "" entry; Reload skips blank entries.
			list_account =
				Func.GetAppPermanentData("ChasingAccount", "").Split(',').ToList();

			Loaded += ChasingSetting_Loaded;
			btn_delete.Click += btn_delete_Click;
			listBox_product.SelectionChanged += listBox_product_SelectionChanged;
			comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
			Common.ReadProductKeyName();
			// Defaults must be loaded before any AddAccount, AddSymbol or LoadSetting call,
			// because those calls copy from dict_account_setting_default.
			ReadDefaultINI();
			// Subscribes this instance to the APPM_AddChasingProduct group, which is handled in
			// OnFrameworkMessageEx.
			Func.RegisterMessage(this, "APPM_AddChasingProduct", false);

			if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
			{
				border_right.Background = Brushes.White;
				border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
				border_right.CornerRadius = new CornerRadius(3);
			}

			try
			{
				bool enable = true;

				if (File.Exists(Common.GetTCoreExeFilepath()))
				{
					FileInfo fi = new FileInfo(Common.GetTCoreExeFilepath());
					string file = fi.DirectoryName +
					              @"\Components\TCTradeChasePriceManager.dll";

					// The 32-bit name is tried first; the 64-bit name is only checked when the
					// 32-bit file is absent.
					if (!File.Exists(file))
					{
						file = fi.DirectoryName +
						       @"\Components\TCTradeChasePriceManager64.dll";
					}

					if (File.Exists(file))
					{
						string version = FileVersionInfo.GetVersionInfo(file).FileVersion;
						TCoreAPI.Logger.Debug(this, $"TCTradeChasePriceManager.dll version={version}");

						Version v = new Version("1.0.0.91");

						Version v2 = new Version(version);

						if (v > v2)
						{
							enable = false;
							TCoreAPI.Logger.Debug(this, $"TCTradeChasePriceManager.dll version={version} is less than 1.0.0.91");
						}
					}
				}

				if (enable)
				{
					grid_useOrderPrice.Visibility = Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				TCoreAPI.Logger.Exception(this, ex);
			}

			// This global flag runs after the version check and wins over it: "0" hides the option
			// even when the DLL version qualifies.
			string value = Func.GetAppGlobalPermanentData("EnableUseOrderPriceToChase", "1", false);
			TCoreAPI.Logger.Debug(this, $"EnableUseOrderPriceToChase={value}");
			if (value == "0")
			{
				grid_useOrderPrice.Visibility = Visibility.Collapsed;

			}

			text_useOrderPrice.Text = Func.GetResource("ChasingSeeting.UseOrderPriceToChase", "若没有本方价或对手价，则以【原委托价】超价加挂 N 跳，进行相应的追价")
				.ToString();

		}

		/// <summary>
		/// Makes sure the "ALL" account has enabled settings for the OPTION, FUTURE and STOCK
		/// groups. If nothing is stored at all, AddAccount("ALL") writes every "ALL" default.
		/// Otherwise each group missing from the returned comma list gets its default through
		/// AddSymbol. Each group that is present but has "On" other than "1" is rewritten with "On"
		/// set to "1", and its other fields are kept.
		/// </summary>
		public void SetDefaultToTCore()
		{
			try
			{
				if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
				{
					return;
				}

				if (MainContent.TradeAdvAPI != null)
				{
					string ret = MainContent.TradeAdvAPI.GetExtendOrderSetup("ALL", "", SetType);
					Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] GetExtendOrderSetup Account=ALL Result={ret}");
					if (string.IsNullOrEmpty(ret))
					{
						AddAccount("ALL");
					}
					else
					{
						// This is a substring test on the comma-separated list, so a symbol whose
						// name contains OPTION also counts as a match.
						if (!ret.Contains("OPTION"))
						{
							AddSymbol("ALL", "OPTION");
						}
						else
						{
							string ret2 = MainContent.TradeAdvAPI.GetExtendOrderSetup("ALL", "OPTION", SetType);
							Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] GetExtendOrderSetup acc=ALL symbol=OPTION ret={ret2}");

							// If the stored text does not deserialize to a JSON object, it is
							// replaced with the INI default for the group.
							object item = JsonConvert.DeserializeObject(ret2);
							if (item != null)
							{
								JObject jsonObject = item as JObject;
								if (jsonObject != null)
								{
									if ((jsonObject["On"]).ToString() != "1")
									{
										jsonObject["On"] = "1";
										ret2 = jsonObject.ToString(Formatting.None);
										MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "OPTION", SetType, 1, ret2);
										Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] SetExtendOrderSetup acc=ALL symbol=OPTION action=1 content={ret2}");
									}
								}
								else
								{
									AddSymbol("ALL", "OPTION");
								}
							}
							else
							{
								AddSymbol("ALL", "OPTION");
							}
						}

						if (!ret.Contains("FUTURE"))
						{
							AddSymbol("ALL", "FUTURE");
						}
						else
						{
							string ret2 = MainContent.TradeAdvAPI.GetExtendOrderSetup("ALL", "FUTURE", SetType);
							Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] GetExtendOrderSetup acc=ALL symbol=FUTURE ret={ret2}");

							object item = JsonConvert.DeserializeObject(ret2);
							if (item != null)
							{
								JObject jsonObject = item as JObject;
								if (jsonObject != null)
								{
									if ((jsonObject["On"]).ToString() != "1")
									{
										jsonObject["On"] = "1";
										ret2 = jsonObject.ToString(Formatting.None);
										MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "FUTURE", SetType, 1, ret2);
										Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] SetExtendOrderSetup acc=ALL symbol=FUTURE action=1 content={ret2}");
									}
								}
								else
								{
									AddSymbol("ALL", "FUTURE");
								}
							}
							else
							{
								AddSymbol("ALL", "FUTURE");
							}
						}

						if (!ret.Contains("STOCK"))
						{
							AddSymbol("ALL", "STOCK");
						}
						else
						{
							string ret2 = MainContent.TradeAdvAPI.GetExtendOrderSetup("ALL", "STOCK", SetType);
							Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] GetExtendOrderSetup acc=ALL symbol=STOCK ret={ret2}");

							object item = JsonConvert.DeserializeObject(ret2);
							if (item != null)
							{
								JObject jsonObject = item as JObject;
								if (jsonObject != null)
								{
									if ((jsonObject["On"]).ToString() != "1")
									{
										jsonObject["On"] = "1";
										ret2 = jsonObject.ToString(Formatting.None);
										MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "STOCK", SetType, 1, ret2);
										Func.SystemLogger(LogStatus.Debug, this, $"[SetDefaultToTCore] SetExtendOrderSetup acc=ALL symbol=STOCK action=1 content={ret2}");
									}
								}
								else
								{
									AddSymbol("ALL", "STOCK");
								}
							}
							else
							{
								AddSymbol("ALL", "STOCK");
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Removes the whole setup of the selected account from the backend and from the saved
		/// list. Setting SelectedIndex to 0 then re-enters comboBox_account_SelectionChanged, which
		/// reloads the product list for that first entry.
		/// </summary>
		private void btn_delete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				object selectItem = comboBox_account.SelectedItem;
				ComboBoxItem cbi = selectItem as ComboBoxItem;
				if (cbi != null)
				{
					string broker_acc = cbi.Tag.ToString();
					DeleteAccount(broker_acc);
					comboBox_account.Items.Remove(selectItem);
					comboBox_account.SelectedIndex = 0;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Null selection happens whenever the list is cleared or its selected row is
				// removed; returning here stops LoadSetting from running against a half-rebuilt
				// list.
				if (listBox_product.SelectedItem == null)
				{
					return;
				}

				ListBoxItem listBoxItem = listBox_product.SelectedItem as ListBoxItem;

				if (listBoxItem != null && listBoxItem.Tag != null)
				{
					// If the row has no Tag, the previous select_symbol is kept and reloaded.
					select_symbol = listBoxItem.Tag.ToString();
				}

				LoadSetting();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (comboBox_account.SelectedItem == null)
				{
					return;
				}

				// The "+" entry opens an account picker instead of selecting an account. Any other
				// entry resets the product list to its fixed group rows and appends that account's
				// stored symbols.
				if (comboBox_account.SelectedItem != null)
				{
					ComboBoxItem cbi = comboBox_account.SelectedItem as ComboBoxItem;
					if (cbi != null && cbi.Tag != null)
					{
						select_broker_acc = cbi.Tag.ToString();
					}

					if (select_broker_acc == "+")
					{
						SelectTradeAlertAccountWindow w = new SelectTradeAlertAccountWindow();
						Window win = Window.GetWindow(this);
						if (win != null)
						{
							w.Owner = win;
						}

						w.ShowDialog();

						// A new account is inserted just before the last item, the same slot
						// Reload uses, and is seeded from the "ALL" defaults. Setting
						// SelectedIndex re-enters this handler with the real account. A cancelled
						// dialog or empty choice falls back to index 0, so "+" never stays
						// selected.
						if (w.DialogResult.HasValue && w.DialogResult.Value)
						{
							if (!string.IsNullOrEmpty(w.select_broker_acc))
							{
								int find_idx = -1;
								foreach (object item in comboBox_account.Items)
								{
									ComboBoxItem cbi_find = item as ComboBoxItem;
									if (cbi_find != null && cbi_find.Tag.ToString() == w.select_broker_acc)
									{
										find_idx = comboBox_account.Items.IndexOf(item);
										break;
									}
								}

								if (find_idx < 0)
								{
									ComboBoxItem cbi_new = new ComboBoxItem();
									cbi_new.Content = w.select_account_name;
									cbi_new.Tag = w.select_broker_acc;
									AddAccount(w.select_broker_acc);
									find_idx = comboBox_account.Items.Count - 1;
									comboBox_account.Items.Insert(find_idx, cbi_new);
									comboBox_account.SelectedIndex = find_idx;
								}
								else
								{
									comboBox_account.SelectedIndex = find_idx;
								}
							}
							else
							{
								comboBox_account.SelectedIndex = 0;
							}
						}
						else
						{
							comboBox_account.SelectedIndex = 0;
						}

					}
					else
					{
						// Clearing the selection first makes listBox_product_SelectionChanged
						// return early while rows are removed. Only the "ALL", "", FUTURE, OPTION
						// and STOCK rows survive.
						listBox_product.SelectedIndex = -1;

						foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
						{
							if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "" &&
							    item.Tag.ToString() != "FUTURE" && item.Tag.ToString() != "OPTION" &&
							    item.Tag.ToString() != "STOCK")
							{
								listBox_product.Items.Remove(item);
							}
						}

						// Selecting row 0 runs LoadSetting with the new select_broker_acc before
						// the stored symbols are appended, so the selection stays on that first
						// row.
						listBox_product.SelectedIndex = 0;

						string ret = MainContent.TradeAdvAPI.GetExtendOrderSetup(select_broker_acc, "", SetType);

						if (Common.IsTW)
						{
							Func.SystemLogger(LogStatus.Debug, this, $"[comboBox_account_SelectionChanged] GetExtendOrderSetup Result={ret}");
						}
						else
						{
							Func.SystemLogger(LogStatus.Debug, this, $"[comboBox_account_SelectionChanged] GetExtendOrderSetup Account={select_broker_acc} Result={ret}");
						}

						// An empty reply leaves any earlier cached list in place, and that cached
						// list is then shown.
						if (!string.IsNullOrEmpty(ret))
						{
							List<string> list = ret.Split(',').ToList();
							dict_SymbolList[select_broker_acc] = list;
						}

						if (dict_SymbolList.ContainsKey(select_broker_acc))
						{
							// Rows are only added for symbols not already listed, so group names
							// in the reply are not duplicated. Display text is taken from
							// Common.dict_product_name, then from Util.GetSymbolName, and
							// otherwise is the raw symbol.
							foreach (string symbol in dict_SymbolList[select_broker_acc])
							{
								int find_idx = -1;
								foreach (ListBoxItem item in listBox_product.Items)
								{
									if (item.Tag.ToString() == symbol)
									{
										find_idx = listBox_product.Items.IndexOf(item);
										break;
									}
								}

								if (find_idx < 0)
								{
									ListBoxItem listBoxItem = new ListBoxItem();
									listBoxItem.Content = symbol;
									if (Common.dict_product_name.ContainsKey(symbol))
									{
										listBoxItem.Content = Common.dict_product_name[symbol];
									}
									else
									{
										string ret2 = Util.GetSymbolName(symbol);
										if (!string.IsNullOrEmpty(ret2))
										{
											listBoxItem.Content = ret2;
										}
									}
									listBoxItem.Tag = symbol;
									listBox_product.Items.Add(listBoxItem);
								}
							}
						}
					}

				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Unsubscribing before subscribing, as ChasingSetting_Loaded does, keeps repeated loads
		/// from attaching a handler twice, which would make SetToTCore run twice per edit.
		/// </summary>
		private void SetEvents()
		{
			intUpDown_timeout.ValueChanged += IntUpDown_timeout_ValueChanged;
			radioBtn_type1.Click += RadioBtn_type1_Click;
			radioBtn_type2.Click += RadioBtn_type2_Click;
			combobox_price.SelectionChanged += Combobox_price_SelectionChanged;
			intUpDown_tick.ValueChanged += IntUpDown_tick_ValueChanged;
			intUpDown_time.ValueChanged += IntUpDown_time_ValueChanged;
		}

		private void UnSetEvents()
		{
			intUpDown_timeout.ValueChanged -= IntUpDown_timeout_ValueChanged;
			radioBtn_type1.Click -= RadioBtn_type1_Click;
			radioBtn_type2.Click -= RadioBtn_type2_Click;
			combobox_price.SelectionChanged -= Combobox_price_SelectionChanged;
			intUpDown_tick.ValueChanged -= IntUpDown_tick_ValueChanged;
			intUpDown_time.ValueChanged -= IntUpDown_time_ValueChanged;
		}

		private void ChasingSetting_Loaded(object sender, RoutedEventArgs e)
		{
			UnSetEvents();
			SetEvents();
			Reload();
		}

		private void IntUpDown_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetToTCore();
		}

		private void IntUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetToTCore();
		}

		private void Combobox_price_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetToTCore();
		}

		private void RadioBtn_type2_Click(object sender, RoutedEventArgs e)
		{
			SetToTCore();
		}

		private void RadioBtn_type1_Click(object sender, RoutedEventArgs e)
		{
			SetToTCore();
		}

		private void RadioBtn_disable_Click(object sender, RoutedEventArgs e)
		{
			SetToTCore();
		}

		private void RadioBtn_enable_Click(object sender, RoutedEventArgs e)
		{
			SetToTCore();
		}

		private void IntUpDown_timeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetToTCore();
		}

		/// <summary>
		/// Writes the whole setting for the current account and symbol from the controls on every
		/// edit, with "On" always "1". For example, timeout 5, ticks 2, times 3, type1 with price
		/// index 2, and the box checked send
		/// {"On":"1","TimeOut":"5","Ticks":"2","Times":"3","AddType":"2","UseOrderPrice":"1"}. An
		/// empty up-down or an indeterminate check box throws, and the exception is logged without
		/// writing anything.
		/// </summary>
		private void SetToTCore()
		{
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return;
			}

			try
			{
				JObject jsonObject = new JObject();
				jsonObject["On"] = "1";
				jsonObject["TimeOut"] = intUpDown_timeout.Value.Value.ToString();
				jsonObject["Ticks"] = intUpDown_tick.Value.Value.ToString();
				jsonObject["Times"] = intUpDown_time.Value.Value.ToString();
				// For type1, AddType is the price combo index itself; LoadSetting maps the stored
				// AddType back to SelectedIndex with the same numbering.
				if (radioBtn_type1.IsChecked.GetValueOrDefault())
				{
					jsonObject["AddType"] = combobox_price.SelectedIndex.ToString();
				}
				else if (radioBtn_type2.IsChecked.GetValueOrDefault())
				{
					jsonObject["AddType"] = "4"; 
				}

				// UseOrderPrice is omitted rather than set to "0" when the box is unchecked;
				// LoadSetting reads a missing key as unchecked.
				if (checkBox_useOrderPrice.IsChecked.Value)
				{
					jsonObject["UseOrderPrice"] = "1";
				}

				string content = jsonObject.ToString(Formatting.None);

				MainContent.TradeAdvAPI.SetExtendOrderSetup(select_broker_acc, select_symbol, SetType, 1, content);

				Func.SystemLogger(LogStatus.Debug, this,
					$"[SetToTCore] SetExtendOrderSetup acc={select_broker_acc} symbol={select_symbol} action=1 content={content}");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		private void btn_add_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				RiskSettingProductSelectWindow w = null;
				// An existing RiskSettingProductSelectWindow.self3 is reused rather than a new
				// window being built each time.
				if (RiskSettingProductSelectWindow.self3 == null)
				{
					w = new RiskSettingProductSelectWindow(3);
				}
				else
				{
					w = RiskSettingProductSelectWindow.self3;
				}

				Window win = Window.GetWindow(this);
				w.parent_win = win;
				w.Owner = win;
				w.ShowDialog();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// The fixed group rows cannot be removed. For any other row, the selection moves to the
		/// row above it, or to row 0 when the removed row was first; for example, removing row 5
		/// selects row 4.
		/// </summary>
		private void btn_remove_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (select_symbol == "" || select_symbol == "ALL" || select_symbol == "FUTURE" ||
				    select_symbol == "OPTION" || select_symbol == "STOCK")
				{
					return;
				}

				int selidx = 0;
				foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
				{
					if (item.Tag.ToString() == select_symbol)
					{
						selidx = listBox_product.Items.IndexOf(item) - 1;
						// Removing the selected row raises a null-selection change that returns
						// early, so select_symbol still holds the removed symbol for DeleteSymbol
						// below.
						listBox_product.Items.Remove(item);
					}
				}

				DeleteSymbol(select_broker_acc, select_symbol);

				if (selidx >= 0)
				{
					listBox_product.SelectedIndex = selidx;
				}
				else
				{
					listBox_product.SelectedIndex = 0;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Records a real account in list_account and the ChasingAccount text, but never "ALL". It
		/// then writes every entry of the "ALL" default section under that account, one
		/// SetExtendOrderSetup per key.
		/// </summary>
		private void AddAccount(string broker_acc)
		{
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return;
			}

			if (broker_acc != "ALL")
			{
				if (!list_account.Contains(broker_acc))
				{
					list_account.Add(broker_acc);
					Func.SetAppPermanentData("ChasingAccount", string.Join(",", list_account));
				}
			}

			foreach (string default_broker_acc in dict_account_setting_default.Keys)
			{
				if (default_broker_acc == "ALL")
				{
					foreach (string key in dict_account_setting_default[default_broker_acc].Keys)
					{
						string content = dict_account_setting_default[default_broker_acc][key];
						MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, key, SetType, 1, content);

						Func.SystemLogger(LogStatus.Debug, this,
							$"[AddAccount] SetExtendOrderSetup acc={broker_acc} symbol={key} action=1 content={content}");
					}
				}
			}
		}

		/// <summary>
		/// Copies the "ALL" default matching the symbol's type onto the symbol. Prefixes TC.S, TC.F
		/// and TC.O map to STOCK, FUTURE and OPTION, so "TC.F.X" uses the FUTURE default. Other
		/// symbols, including the group names themselves, look up their own name as the key.
		/// Nothing is written when no default matches.
		/// </summary>
		private void AddSymbol(string broker_acc, string symbol)
		{
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return;
			}

			if (dict_account_setting_default.ContainsKey("ALL"))
			{
				string symbol_type = symbol;

				if (symbol.StartsWith("TC.S"))
				{
					symbol_type = "STOCK";
				}
				else if (symbol.StartsWith("TC.F"))
				{
					symbol_type = "FUTURE";
				}
				else if (symbol.StartsWith("TC.O"))
				{
					symbol_type = "OPTION";
				}

				if (dict_account_setting_default["ALL"].ContainsKey(symbol_type))
				{
					string content = dict_account_setting_default["ALL"][symbol_type];
					MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, symbol, SetType, 1, content);

					Func.SystemLogger(LogStatus.Debug, this,
						$"[AddSymbol] SetExtendOrderSetup acc={broker_acc} symbol={symbol} action=1 content={content}");
				}
			}
		}

		private void DeleteAccount(string broker_acc)
		{
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return;
			}

			try
			{
				// Action 0 with an empty symbol and empty content is the form used to drop the
				// account's setup. The saved list is only updated if that call does not throw.
				MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, "", SetType, 0, "");

				Func.SystemLogger(LogStatus.Debug, this,
					$"[DeleteAccount] SetExtendOrderSetup acc={broker_acc} symbol= action=0");

				list_account.Remove(broker_acc);
				Func.SetAppPermanentData("ChasingAccount", string.Join(",", list_account));
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		private void DeleteSymbol(string broker_acc, string symbol)
		{
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return;
			}

			try
			{
				MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, symbol, SetType, 0, "");

				Func.SystemLogger(LogStatus.Debug, this,
					$"[DeleteAccount] SetExtendOrderSetup acc={broker_acc} symbol={symbol} action=0");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Fills the controls from the stored setup of the current pair. When nothing is stored and
		/// an "ALL" default exists for the symbol type, that default is first written to the
		/// backend, so the screen and the stored value match. Event handlers are detached
		/// throughout, because setting Value or SelectedIndex would otherwise call SetToTCore and
		/// write back partial values.
		/// </summary>
		private void LoadSetting()
		{
			if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0")
			{
				return;
			}

			UnSetEvents();

			try
			{
				string ret = MainContent.TradeAdvAPI.GetExtendOrderSetup(select_broker_acc, select_symbol, SetType);

				Func.SystemLogger(LogStatus.Debug, this,
					$"[LoadSetting] GetExtendOrderSetup acc={select_broker_acc} symbol={select_symbol} ret={ret}");

				// Symbol types come from the same TC.S, TC.F and TC.O prefix mapping as AddSymbol.
				if (string.IsNullOrEmpty(ret) && dict_account_setting_default.ContainsKey("ALL"))
				{
					string symbol_type = select_symbol;

					if (select_symbol.StartsWith("TC.S"))
					{
						symbol_type = "STOCK";
					}
					else if (select_symbol.StartsWith("TC.F"))
					{
						symbol_type = "FUTURE";
					}
					else if (select_symbol.StartsWith("TC.O"))
					{
						symbol_type = "OPTION";
					}

					if (dict_account_setting_default["ALL"].ContainsKey(symbol_type))
					{
						ret = dict_account_setting_default["ALL"][symbol_type];
						MainContent.TradeAdvAPI.SetExtendOrderSetup(select_broker_acc, select_symbol, SetType, 1, ret);
					}
				}

				JObject jo = JsonConvert.DeserializeObject(ret) as JObject;
					
				if (jo != null)
				{
					if (jo["TimeOut"] != null)
					{
						int outuv;
						if (Int32.TryParse(jo["TimeOut"].ToString(), out outuv))
						{
							intUpDown_timeout.Value = outuv;
						}
					}

					if (jo["AddType"] != null)
					{
						string AddType = jo["AddType"].ToString();
						// AddType "1" to "3" select type1 and use the number as the price combo
						// index. AddType "4" selects type2 and puts the combo on index 1. Other
						// values leave both controls unchanged.
						if (AddType == "1" || AddType == "2" || AddType == "3")
						{
							radioBtn_type1.IsChecked = true;
							int add_type;
							if (Int32.TryParse(AddType, out add_type))
							{
								combobox_price.SelectedIndex = add_type;
							}
						}
						else if (AddType == "4")
						{
							radioBtn_type2.IsChecked = true;
							combobox_price.SelectedIndex = 1;
						}
					}

					if (jo["Ticks"] != null)
					{
						int outuv;
						if (Int32.TryParse(jo["Ticks"].ToString(), out outuv))
						{
							intUpDown_tick.Value = outuv;
						}
					}

					if (jo["Times"] != null)
					{
						int outuv;
						if (Int32.TryParse(jo["Times"].ToString(), out outuv))
						{
							intUpDown_time.Value = outuv;
						}
					}

					if (jo["UseOrderPrice"] != null)
					{
						int outuv;
						// Any integer value checks the box; a non-integer or missing value
						// unchecks it.
						if (Int32.TryParse(jo["UseOrderPrice"].ToString(), out outuv))
						{
							checkBox_useOrderPrice.IsChecked = true;
						}
						else
						{
							checkBox_useOrderPrice.IsChecked = false;
						}
					}
					else
					{
						checkBox_useOrderPrice.IsChecked = false;
					}
				}

				// The action buttons are hidden for the "ALL" account and shown for any other
				// account.
				if (select_broker_acc == "ALL")
				{
					grid_buttons.Visibility = Visibility.Collapsed;
				}
				else
				{
					grid_buttons.Visibility = Visibility.Visible;
				}

			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}

			// This call sits outside the try block, so handlers are reattached even when reading
			// or parsing throws.
			SetEvents();
		}

		/// <summary>
		/// Rebuilds the account combo from list_account and keeps only the "ALL" and "+" entries
		/// already there. New entries go before the last item. The previous selection is restored
		/// by Tag, and index 0 is used when it is gone. Clearing the selection first makes the
		/// combo handler return early while items are removed.
		/// </summary>
		public void Reload()
		{
			try
			{
				string broker_acc = "";

				if (comboBox_account.SelectedIndex != -1)
				{
					broker_acc = (comboBox_account.SelectedItem as ComboBoxItem).Tag.ToString();
				}

				comboBox_account.SelectedIndex = -1;

				foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
				{
					if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "+")
					{
						comboBox_account.Items.Remove(item);
					}
				}

				foreach (string ba in list_account)
				{
					if (ba.Trim() != "" && ba.Trim() != "ALL")
					{
						ComboBoxItem cbi = new ComboBoxItem();
						cbi.Tag = ba;
						if (TradeAccount.dict_showName.ContainsKey(ba))
						{
							cbi.Content = TradeAccount.dict_showName[ba];
						}
						else
						{
							// Without a registered show name, the part before the first '-' is
							// dropped for display, so "AB-12345" shows as "12345".
							string[] arr = ba.Split('-');
							if (arr.Length > 0)
							{
								cbi.Content = ba.Replace(arr[0] + "-", "");
							}
							else
							{
								cbi.Content = ba;
							}
						}

						comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, cbi);
					}
				}

				foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
				{
					if (item.Tag.ToString() == broker_acc)
					{
						comboBox_account.SelectedItem = item;
						return;
					}
				}

				comboBox_account.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Each INI section becomes a dictionary of key to JSON text, split on '=' per line. Every
		/// value that parses as a JSON object is saved with "On" set to "1". Anything else is
		/// logged and kept as read.
		/// </summary>
		private void ReadDefaultINI()
		{
			try
			{
				string path = Prop.AppRootPath + "ChasingSetting_default.ini";
				if (File.Exists(path))
				{
					string[] sections = Common.ReadSections(path);

					if (sections == null)
					{
						return;
					}

					for (int i = 0; i < sections.Length; i++)
					{
						string section = sections[i];
						Dictionary<string, string> dict = new Dictionary<string, string>();

						string[] key_values = Common.ReadKeyValuePairs(section, path);
						if (key_values != null)
						{
							foreach (string key_value in key_values)
							{
								Func.SystemLogger(LogStatus.Debug, this, $"[ReadDefaultINI] key_value={key_value}");
								string[] key_value_arr = key_value.Split('=');
								string key = key_value_arr[0];
								string value = key_value_arr[1];

								try
								{
									JObject jo = JsonConvert.DeserializeObject(value) as JObject;

									if (jo["On"] == null || jo["On"].ToString() != "1")
									{
										jo["On"] = "1";
										value = jo.ToString(Formatting.None);
									}
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.Error, this,
										ex.Message + Environment.NewLine +
										ex.StackTrace);
								}

								dict[key] = value;
							}

							dict_account_setting_default[section] = dict;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Sends action 0 with empty content for the three group symbols and the blank symbol of
		/// the "ALL" account.
		/// </summary>
		private void btn_test_Click(object sender, RoutedEventArgs e)
		{
			MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "OPTION", SetType, 0, "");
			MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "STOCK", SetType, 0, "");
			MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "FUTURE", SetType, 0, "");
			MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "", SetType, 0, "");
		}

		/// <summary>
		/// Handles the APPM_AddChasingProduct message, whose data is "symbol,name" split on ','. A
		/// symbol already listed is selected. Otherwise a row is appended with the name as text and
		/// the symbol as Tag, then selected. In both cases the selection change runs LoadSetting,
		/// which may seed the symbol from the "ALL" defaults.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
		{
			try
			{
				if (Group.ToString() == "APPM_AddChasingProduct")
				{
					string[] arr = MsgData.ToString().Split(',');
					int idx = -1;
					foreach (ListBoxItem item in listBox_product.Items)
					{
						if (item.Tag.ToString() == arr[0])
						{
							idx = listBox_product.Items.IndexOf(item);
							break;
						}
					}

					if (idx >= 0)
					{
						listBox_product.SelectedIndex = idx;
					}
					else
					{
						ListBoxItem listBoxItem = new ListBoxItem();
						listBoxItem.Content = arr[1];
						listBoxItem.Tag = arr[0];
						listBox_product.Items.Add(listBoxItem);
						listBox_product.SelectedItem = listBoxItem;
					}
				}

			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this,
					ex.Message + Environment.NewLine +
					ex.StackTrace);
			}
		}

		/// <summary>
		/// Lets a click on the label toggle the box. A programmatic IsChecked change does not raise
		/// Click, so the setting is written here explicitly.
		/// </summary>
		private void text_useOrderPrice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			checkBox_useOrderPrice.IsChecked = !checkBox_useOrderPrice.IsChecked.Value;
			SetToTCore();
		}

		private void checkBox_useOrderPrice_Click(object sender, RoutedEventArgs e)
		{
			SetToTCore();
		}
	}
}
