/*
 * Builds a spread of two to five legs, each a LegItem control in its own grid column, and turns
 * them into a SpreadSetting that is passed to the view model's greeksService. On load it restores
 * a saved spread from an INI section named by the window's guid, or else starts with two empty
 * legs and a random colour. Each time a leg is added or removed, the legs are re-lettered A to E
 * by position and the formula text is rebuilt. EditSpread(0) sends a preview and resubscribes
 * quotes. OK writes the INI section and then calls EditSpread(1) to store the spread. Closing
 * unsubscribes, releases the service and asks the parent view to reload its spreads.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using SpreadManager.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using Xceed.Wpf;


using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;

using Newtonsoft.Json.Serialization;

namespace SpreadManager.Views
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        #region Public Var
        /// <summary>
        /// Taken from DataContext in the constructor; the view model keeps a back reference to this
        /// window through its view field.
        /// </summary>
        public SettingWindowViewModel viewModel;
        public ProductSelectorWindow productSelectorWin;
        /// <summary>
        /// Must be set by whoever opens the window, because Window_Closed calls parent.LoadSpread()
        /// without a null check.
        /// </summary>
        public SpreadManagerView parent;
        public ICommonLogs commonLogs = SpreadManagerModule.CommonLogs;
        /// <summary>
        /// Leg controls in display order. Leg i sits in grid column i+1 and is named "Leg A", "Leg
        /// B" and so on by its index. AddLeg stops at five and DeleteLeg will not go below two.
        /// </summary>
        public List<LegItem> list_leg = new List<LegItem>();
        #endregion

        #region Private Var
        /// <summary>
        /// Static so that every window shares one generator; it is used only to pick the default
        /// spread colour.
        /// </summary>
        private static Random r = new Random();
        /// <summary>
        /// INI section name for this spread. When it is empty, Window_Loaded replaces it with a new
        /// Guid, so a new spread never collides with a saved one.
        /// </summary>
        private string m_guid = "";
        /// <summary>
        /// OrderSpread.ini in the entry assembly's folder; each spread is one section named by its
        /// guid, with one key per leg plus Name, SpreadSymbol, Color, Formula and Modified.
        /// </summary>
        private string file = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\OrderSpread.ini";
        /// <summary>
        /// True while LoadSpread fills in legs, so EditSpread returns at once until LoadSpread
        /// makes a single call at the end.
        /// </summary>
        private bool isLoadingSpread = false;
        #endregion

        #region Window_Init
        public SettingWindow(string guid = "")
        {
            InitializeComponent();
            m_guid = guid;
            // After InitializeComponent the DataContext must already be a SettingWindowViewModel;
            // otherwise viewModel is null and the next line throws.
            viewModel = DataContext as SettingWindowViewModel;
            viewModel.view = this;
            // The grid is bound to the view model's collection, which ResetDataGrid refills with
            // blank rows whenever the visible row count changes.
            myDataGrid.ItemsSource = viewModel.QuoteDataGridItemsSource;
            // Called directly so that the close button and title bar from the window template get
            // their handlers; a template part that is missing is skipped by the null checks below.
            OnApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            // Looks up the template's close button by name and routes its click to Close.
            Button PART_CloseButton = GetTemplateChild("PART_Close") as Button;
            if (PART_CloseButton != null)
            {
                PART_CloseButton.Click += new RoutedEventHandler(Btn_close_Click);
            }

            // The title bar border starts a window drag, which stands in for the standard caption
            // bar.
            Border PART_TitlebarBorder = GetTemplateChild("PART_TITLEBAR") as Border;
            if (PART_TitlebarBorder != null)
            {
                PART_TitlebarBorder.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException if the left button is no longer pressed,
            // so the exception is logged here instead of crashing the window.
            try { DragMove(); }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_addLeg_Click(object sender, RoutedEventArgs e)
        {
            AddLeg();
        }

        /// <summary>
        /// Appends a leg in a new column and returns it, or returns null once five legs already
        /// exist. Only the first leg ever added starts as active; later legs start inactive.
        /// </summary>
        private LegItem AddLeg()
        {
            if (list_leg.Count >= 5) return null;
            // A column is added for each leg; UpdateLegItemIndex then moves leg i into column i+1,
            // so the number of column definitions must stay in step with list_leg.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            LegItem legItem = new LegItem(this);
            Grid.SetColumn(legItem, grid.ColumnDefinitions.Count - 1);
            Grid.SetRow(legItem, 0);
            // The large row span lets the leg control cover every row of the grid, however many
            // there are.
            Grid.SetRowSpan(legItem, 100);
            grid.Children.Add(legItem);
            list_leg.Add(legItem);

            if (list_leg.Count == 1)
                legItem.viewModel.Active = true;
            else
                legItem.viewModel.Active = false;

            // Re-letters the legs, sets delete-button visibility and rebuilds the formula for the
            // new leg count.
            UpdateLegItemIndex();
            return legItem;
        }

        /// <summary>
        /// Removes a leg unless only two remain. If the removed leg was active, the first remaining
        /// leg takes over so that an active leg still exists.
        /// </summary>
        public void DeleteLeg(LegItem legItem)
        {
            if (list_leg.Count <= 2) return;
            if (list_leg.Contains(legItem))
            {
                list_leg.Remove(legItem);
                if (legItem.viewModel.Active) list_leg[0].viewModel.Active = true;
            }
            grid.Children.Remove(legItem);
            // Drops the column definition at the removed leg's column. For example, with legs in
            // columns 1, 2 and 3, removing the leg in column 2 drops definition 2, and
            // UpdateLegItemIndex then moves the former column-3 leg to column 2.
            grid.ColumnDefinitions.RemoveAt(Grid.GetColumn(legItem));
            UpdateLegItemIndex();
        }

        /// <summary>
        /// Renames the legs by position (index 0 is "Leg A", index 4 is "Leg E"). These names are
        /// the keys that EditSpread uses to fill slots A–E and that SaveSpraed uses as INI keys, so
        /// renaming after a delete shifts later legs into the earlier slots.
        /// </summary>
        private void UpdateLegItemIndex()
        {
            for (int i = 0; i < list_leg.Count; i++)
            {
                Grid.SetColumn(list_leg[i], i + 1);

                string s = "Leg ";
                switch (i)
                {
                    case 0: s += "A"; break;
                    case 1: s += "B"; break;
                    case 2: s += "C"; break;
                    case 3: s += "D"; break;
                    case 4: s += "E"; break;
                }
                list_leg[i].viewModel.LegName = s;
            }

            // With two legs the delete buttons are hidden, which keeps the UI in line with the
            // lower bound that DeleteLeg enforces.
            if (list_leg.Count <= 2)
            {
                foreach (LegItem legItem in list_leg)
                    legItem.btn_delete.Visibility = Visibility.Collapsed;
            }
            else
            {
                foreach (LegItem legItem in list_leg)
                    legItem.btn_delete.Visibility = Visibility.Visible;
            }

            // The formula depends on leg names, order and sides, so it is rebuilt after every
            // renumbering.
            SetFormula();
        }
        #endregion

        #region Init_Spread
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets up the service first, because LoadSpread ends in EditSpread, which calls
            // viewModel.greeksService.
            viewModel.SetService();
            if (string.IsNullOrEmpty(m_guid)) m_guid = Guid.NewGuid().ToString();
            viewModel.Guid = m_guid;

            // A saved spread is loaded only if the INI file exists and contains a section named
            // after this guid; otherwise the window falls through to a fresh two-leg spread.
            if (File.Exists(file))
            {
                string[] sections = Util.ReadSections(file);
                if (sections != null)
                {
                    if (sections.Contains(m_guid))
                    {
                        LoadSpread(m_guid);
                        return;
                    }
                }
            }

            // Random.Next(1, 255) excludes 255, so each channel lies between 1 and 254.
            viewModel.LegColor = new SolidColorBrush(Color.FromRgb(((byte)r.Next(1, 255)), ((byte)r.Next(1, 255)), ((byte)r.Next(1, 255))));
            AddLeg();
            AddLeg();
        }

        /// <summary>
        /// Rebuilds legs from every key in the section that starts with "Leg ", in the order the
        /// keys are read. Each leg's value is a JSON object with exactly the fields that SaveSpraed
        /// writes.
        /// </summary>
        private void LoadSpread(string guid)
        {
            string name = Util.ReadString(guid, "Name", null, file);
            string color = Util.ReadString(guid, "Color", null, file);
            string[] keys = Util.ReadKeys(guid, file);
            if (keys != null)
            {
                isLoadingSpread = true;
                foreach (string key in keys)
                {
                    if (key.StartsWith("Leg "))
                    {
                        string Name = Util.ReadString(guid, "Name", "", file);
                        if (!string.IsNullOrEmpty(Name)) viewModel.SpreadName = Name;

                        try
                        {
                            // A colour string that BrushConverter cannot parse throws; the
                            // exception is only logged, and the previous colour stays.
                            string Color = Util.ReadString(guid, "Color", "", file);
                            if (!string.IsNullOrEmpty(Color)) viewModel.LegColor = new BrushConverter().ConvertFromString(Color) as SolidColorBrush;
                        }
                        catch (Exception e1)
                        {
                            commonLogs.Error(this, e1);
                        }

                        // Reads the leg's JSON value as UTF-8. A value that does not deserialise
                        // to a JObject gives null, and that key is skipped.
                        string json = Util.ReadString(guid, key, null, file, "utf-8", 10240);
                        JObject obj = JsonConvert.DeserializeObject(json) as JObject;
                        if (obj != null)
                        {
                            // The JObject indexer returns null for a missing property, so every
                            // field listed here must be present in the stored JSON, or ToString
                            // throws.
                            string s_Symbol = obj["Symbol"].ToString();
                            string s_BrokerId = obj["BrokerId"].ToString();
                            string s_AccountId = obj["AccountId"].ToString();
                            string s_Side = obj["Side"].ToString();
                            string s_Active = obj["Active"].ToString();
                            string s_HedgeRound = obj["HedgeRound"].ToString();
                            string s_InsideQuote = obj["InsideQuote"].ToString();
                            string s_Lean = obj["Lean"].ToString();
                            string s_Multiplier = obj["Multiplier"].ToString();
                            string s_QuoteLimit = obj["QuoteLimit"].ToString();
                            string s_Ratio = obj["Ratio"].ToString();
                            string s_VolumeMultiplier = obj["VolumeMultiplier"].ToString();

                            // AddLeg renames legs by position, so the saved key is written back as
                            // the name straight afterwards.
                            LegItem legItem = AddLeg();

                            legItem.viewModel.LegName = key;
                            legItem.viewModel.Symbol = s_Symbol;
                            legItem.viewModel.BrokerID = s_BrokerId;
                            legItem.viewModel.Account = s_AccountId;
                            // SaveSpraed stores Side as an int and Active and HedgeRound as 1 or
                            // 0, so "1" is compared here. Any other side value becomes 2.
                            legItem.viewModel.Side = (s_Side == "1" ? 1 : 2);
                            legItem.viewModel.Active = (s_Active == "1" ? true : false);
                            legItem.viewModel.HedgeRound = (s_HedgeRound == "1" ? true : false);

                            int iv;
                            // A field that does not parse as an int leaves the leg's existing
                            // value in place.
                            if (int.TryParse(s_InsideQuote, out iv)) legItem.viewModel.InsideQuote = iv;
                            if (int.TryParse(s_Lean, out iv)) legItem.viewModel.Lean = iv;
                            if (int.TryParse(s_Multiplier, out iv)) legItem.viewModel.Multiplier = iv;
                            if (int.TryParse(s_QuoteLimit, out iv)) legItem.viewModel.QuoteLimit = iv;
                            if (int.TryParse(s_Ratio, out iv)) legItem.viewModel.Ratio = iv;
                            if (int.TryParse(s_VolumeMultiplier, out iv)) legItem.viewModel.VolumeMultiplier = iv;

                            // Reselects the account combo entry whose Tag matches the saved broker
                            // and account; if nothing matches, the selection is left unchanged.
                            // With no saved broker or account, the first available account is
                            // chosen instead.
                            if (!string.IsNullOrEmpty(legItem.viewModel.BrokerID) && !string.IsNullOrEmpty(legItem.viewModel.Account))
                            {
                                foreach (ComboBoxItem comboBoxItem in legItem.comboBox_account.Items)
                                {
                                    TradingAccount tradingAccount = comboBoxItem.Tag as TradingAccount;
                                    if (tradingAccount != null)
                                    {
                                        if (tradingAccount.BrokerId == s_BrokerId && tradingAccount.AccountId == s_AccountId)
                                        {
                                            legItem.comboBox_account.SelectedItem = comboBoxItem;
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (legItem.viewModel.ListTradingAccount.Count > 0)
                                legItem.comboBox_account.SelectedIndex = 0;
                        }
                    }
                }
                isLoadingSpread = false;
                // One preview is sent for the whole restored spread, now that the loading flag no
                // longer blocks EditSpread.
                EditSpread();
            }
        }
        #endregion

        #region Edit_Spread
        /// <summary>
        /// Builds a SpreadSetting from the legs and sends it to greeksService. With store 0 it is a
        /// preview under the current symbol, after which quote data is cleared and resubscribed.
        /// With store 1 the symbol prefix "SpreadManager." becomes "SpreadTrade.", Order becomes 1,
        /// the old spread is removed first, and every field is logged.
        /// </summary>
        public void EditSpread(int store = 0)
        {
            if (isLoadingSpread) return;
            if (list_leg.Count == 0) return;
            SpreadSetting setting = new SpreadSetting();
            if (store == 1)
                setting.Symbol = viewModel.Symbol.Replace("SpreadManager.", "SpreadTrade.");
            else
                setting.Symbol = viewModel.Symbol;
            setting.SymbolName = viewModel.SpreadName;

            foreach (LegItem legItem in list_leg)
            {
                // The letter in each leg's name selects slot A–E of the setting. A name outside
                // A–E matches no case, and that leg is ignored.
                switch (legItem.viewModel.LegName.Replace("Leg ", ""))
                {
                    case "A":
                    {
                        // A leg without a symbol aborts the whole edit, so nothing is sent until
                        // every leg has a symbol.
                        if (string.IsNullOrEmpty(legItem.viewModel.Symbol)) return;
                        setting.SymbolA = legItem.viewModel.Symbol;
                        if (legItem.viewModel.TradingAccount != null)
                        {
                            // The account is sent as "BrokerId:AccountId". It is left unset when
                            // no trading account is chosen.
                            setting.AccountA = legItem.viewModel.TradingAccount.BrokerId + ":" + legItem.viewModel.TradingAccount.AccountId;
                        }
                        setting.MultiplierA = legItem.viewModel.Multiplier;
                        setting.RatioA = legItem.viewModel.Ratio;
                        setting.ActiveA = (legItem.viewModel.Active ? 1 : 0);
                        setting.LeanVolA = legItem.viewModel.Lean;

                        if (store == 1)
                        {
                            commonLogs.Debug(this, "[EditSpread] SymbolA=" + setting.SymbolA);
                            commonLogs.Debug(this, "[EditSpread] AccountA=" + setting.AccountA);
                            commonLogs.Debug(this, "[EditSpread] MultiplierA=" + setting.MultiplierA.ToString());
                            commonLogs.Debug(this, "[EditSpread] RatioA=" + setting.RatioA.ToString());
                            commonLogs.Debug(this, "[EditSpread] ActiveA=" + setting.ActiveA.ToString());
                            commonLogs.Debug(this, "[EditSpread] LeanVolA=" + setting.LeanVolA.ToString());
                            // ChasePriceA is not assigned in this method, so the log shows the
                            // value SpreadSetting already holds.
                            commonLogs.Debug(this, "[EditSpread] ChasePriceA=" + setting.ChasePriceA);
                        }
                        break;
                    }
                    case "B":
                    {
                        if (string.IsNullOrEmpty(legItem.viewModel.Symbol)) return;
                        setting.SymbolB = legItem.viewModel.Symbol;
                        if (legItem.viewModel.TradingAccount != null)
                        {
                            setting.AccountB = legItem.viewModel.TradingAccount.BrokerId + ":" + legItem.viewModel.TradingAccount.AccountId;
                        }
                        setting.MultiplierB = legItem.viewModel.Multiplier;
                        setting.RatioB = legItem.viewModel.Ratio;
                        setting.ActiveB = (legItem.viewModel.Active ? 1 : 0);
                        setting.LeanVolB = legItem.viewModel.Lean;

                        if (store == 1)
                        {
                            commonLogs.Debug(this, "[EditSpread] SymbolB=" + setting.SymbolB);
                            commonLogs.Debug(this, "[EditSpread] AccountB=" + setting.AccountB);
                            commonLogs.Debug(this, "[EditSpread] MultiplierB=" + setting.MultiplierB.ToString());
                            commonLogs.Debug(this, "[EditSpread] RatioB=" + setting.RatioB.ToString());
                            commonLogs.Debug(this, "[EditSpread] ActiveB=" + setting.ActiveB.ToString());
                            commonLogs.Debug(this, "[EditSpread] LeanVolB=" + setting.LeanVolB.ToString());
                            commonLogs.Debug(this, "[EditSpread] ChasePriceB=" + setting.ChasePriceB);
                        }
                        break;
                    }
                    case "C":
                    {
                        if (string.IsNullOrEmpty(legItem.viewModel.Symbol)) return;
                        setting.SymbolC = legItem.viewModel.Symbol;
                        if (legItem.viewModel.TradingAccount != null)
                        {
                            setting.AccountC = legItem.viewModel.TradingAccount.BrokerId + ":" + legItem.viewModel.TradingAccount.AccountId;
                        }
                        setting.MultiplierC = legItem.viewModel.Multiplier;
                        setting.RatioC = legItem.viewModel.Ratio;
                        setting.ActiveC = (legItem.viewModel.Active ? 1 : 0);
                        setting.LeanVolC = legItem.viewModel.Lean;

                        if (store == 1)
                        {
                            commonLogs.Debug(this, "[EditSpread] SymbolC=" + setting.SymbolC);
                            commonLogs.Debug(this, "[EditSpread] AccountC=" + setting.AccountC);
                            commonLogs.Debug(this, "[EditSpread] MultiplierC=" + setting.MultiplierC.ToString());
                            commonLogs.Debug(this, "[EditSpread] RatioC=" + setting.RatioC.ToString());
                            commonLogs.Debug(this, "[EditSpread] ActiveC=" + setting.ActiveC.ToString());
                            commonLogs.Debug(this, "[EditSpread] LeanVolC=" + setting.LeanVolC.ToString());
                            commonLogs.Debug(this, "[EditSpread] ChasePriceC=" + setting.ChasePriceC);
                        }
                        break;
                    }
                    case "D":
                    {
                        if (string.IsNullOrEmpty(legItem.viewModel.Symbol)) return;
                        setting.SymbolD = legItem.viewModel.Symbol;
                        if (legItem.viewModel.TradingAccount != null)
                        {
                            setting.AccountD = legItem.viewModel.TradingAccount.BrokerId + ":" + legItem.viewModel.TradingAccount.AccountId;
                        }
                        setting.MultiplierD = legItem.viewModel.Multiplier;
                        setting.RatioD = legItem.viewModel.Ratio;
                        setting.ActiveD = (legItem.viewModel.Active ? 1 : 0);
                        setting.LeanVolD = legItem.viewModel.Lean;

                        if (store == 1)
                        {
                            commonLogs.Debug(this, "[EditSpread] SymbolD=" + setting.SymbolD);
                            commonLogs.Debug(this, "[EditSpread] AccountD=" + setting.AccountD);
                            commonLogs.Debug(this, "[EditSpread] MultiplierD=" + setting.MultiplierD.ToString());
                            commonLogs.Debug(this, "[EditSpread] RatioD=" + setting.RatioD.ToString());
                            commonLogs.Debug(this, "[EditSpread] ActiveD=" + setting.ActiveD.ToString());
                            commonLogs.Debug(this, "[EditSpread] LeanVolD=" + setting.LeanVolD.ToString());
                            commonLogs.Debug(this, "[EditSpread] ChasePriceD=" + setting.ChasePriceD);
                        }
                        break;
                    }
                    case "E":
                    {
                        if (string.IsNullOrEmpty(legItem.viewModel.Symbol)) return;
                        setting.SymbolE = legItem.viewModel.Symbol;
                        if (legItem.viewModel.TradingAccount != null)
                        {
                            setting.AccountE = legItem.viewModel.TradingAccount.BrokerId + ":" + legItem.viewModel.TradingAccount.AccountId;
                        }
                        setting.MultiplierE = legItem.viewModel.Multiplier;
                        setting.RatioE = legItem.viewModel.Ratio;
                        setting.ActiveE = (legItem.viewModel.Active ? 1 : 0);
                        setting.LeanVolE = legItem.viewModel.Lean;

                        if (store == 1)
                        {
                            commonLogs.Debug(this, "[EditSpread] SymbolE=" + setting.SymbolE);
                            commonLogs.Debug(this, "[EditSpread] AccountE=" + setting.AccountE);
                            commonLogs.Debug(this, "[EditSpread] MultiplierE=" + setting.MultiplierE.ToString());
                            commonLogs.Debug(this, "[EditSpread] RatioE=" + setting.RatioE.ToString());
                            commonLogs.Debug(this, "[EditSpread] ActiveE=" + setting.ActiveE.ToString());
                            commonLogs.Debug(this, "[EditSpread] LeanVolE=" + setting.LeanVolE.ToString());
                            commonLogs.Debug(this, "[EditSpread] ChasePriceE=" + setting.ChasePriceE);
                        }
                        break;
                    }
                }
            }

            // CalBidAsk is sent as 1 in both modes.
            setting.CalBidAsk = 1;
            // Quote-level settings come from the first active leg only. If no leg is active, they
            // keep SpreadSetting's defaults.
            foreach (LegItem legItem in list_leg)
            {
                if (legItem.viewModel.Active)
                {
                    setting.InsideQuote = legItem.viewModel.InsideQuote;
                    setting.QuoteLimit = legItem.viewModel.QuoteLimit;
                    setting.HedgeRound = (legItem.viewModel.HedgeRound ? 1 : 0);
                    break;
                }
            }

            setting.Storage = store;
            if (store == 1)
                setting.Order = 1;
            else
                setting.Order = 0;

            // Strips spaces from the formula, so "(A.Price * A.Multiplier) - (B.Price *
            // B.Multiplier)" is sent as "(A.Price*A.Multiplier)-(B.Price*B.Multiplier)".
            setting.Formula = viewModel.Formula.Replace(" ", "");

            if (store == 1)
            {
                commonLogs.Debug(this, "[EditSpread] CalBidAsk=" + setting.CalBidAsk.ToString());
                commonLogs.Debug(this, "[EditSpread] Order=" + setting.Order.ToString());
                commonLogs.Debug(this, "[EditSpread] InsideQuote=" + setting.InsideQuote.ToString());
                commonLogs.Debug(this, "[EditSpread] QuoteLimit=" + setting.QuoteLimit.ToString());
                commonLogs.Debug(this, "[EditSpread] HedgeRound=" + setting.HedgeRound.ToString());
                commonLogs.Debug(this, "[EditSpread] Storage=" + setting.Storage.ToString());
                commonLogs.Debug(this, "[EditSpread] Formula=" + setting.Formula);
            }

            if (store == 1)
            {
                // Removes the spread registered under the preview symbol before the setting is
                // sent under the "SpreadTrade." symbol.
                viewModel.greeksService.RemoveSpread(viewModel.Symbol);
            }
            viewModel.greeksService.EditSpread(setting);

            // After a preview, old quote rows are cleared and the symbol is resubscribed so the
            // grid reflects the edited spread.
            if (store == 0)
            {
                viewModel.ClearData();
                viewModel.UnSubSymbol();
                viewModel.SubSymbol();
            }
        }
        #endregion

        #region 儲存設定
        /// <summary>
        /// Returns false, before anything is written, if any leg lacks a symbol or trading account.
        /// Otherwise it writes the section and stores the spread through EditSpread(1).
        /// </summary>
        private bool SaveSpraed()
        {
            foreach (LegItem leg in list_leg)
            {
                if (string.IsNullOrEmpty(leg.viewModel.Symbol) || leg.viewModel.TradingAccount == null) return false;
            }
            // Called with a null key and value for this spread's section before any leg keys are
            // written.
            Util.WriteString(viewModel.Guid, null, null, file);
            foreach (LegItem legItem in list_leg)
            {
                if (string.IsNullOrEmpty(legItem.viewModel.Symbol)) return false;
                if (legItem.viewModel.TradingAccount == null) return false;

                // Holds the same fields that LoadSpread reads back, with booleans written as 1 or
                // 0 to match its "1" comparisons.
                JToken json = new JObject
                {
                    ["Symbol"] = legItem.viewModel.Symbol,
                    ["BrokerId"] = legItem.viewModel.TradingAccount.BrokerId,
                    ["AccountId"] = legItem.viewModel.TradingAccount.AccountId,
                    ["Side"] = legItem.viewModel.Side,
                    ["Active"] = (legItem.viewModel.Active ? 1 : 0),
                    ["HedgeRound"] = (legItem.viewModel.HedgeRound ? 1 : 0),
                    ["InsideQuote"] = legItem.viewModel.InsideQuote,
                    ["Lean"] = legItem.viewModel.Lean,
                    ["Multiplier"] = legItem.viewModel.Multiplier,
                    ["QuoteLimit"] = legItem.viewModel.QuoteLimit,
                    ["Ratio"] = legItem.viewModel.Ratio,
                    ["VolumeMultiplier"] = legItem.viewModel.VolumeMultiplier
                };
                string legName = legItem.viewModel.LegName;
                // Each leg is stored under its name, such as "Leg A", and LoadSpread finds it
                // again through the "Leg " prefix.
                Util.WriteString(viewModel.Guid, legName, json.ToString(Formatting.None), file);
            }
            Util.WriteString(viewModel.Guid, "Name", viewModel.SpreadName, file);
            // Stored in the "SpreadTrade." form, the same symbol EditSpread(1) registers.
            Util.WriteString(viewModel.Guid, "SpreadSymbol", viewModel.Symbol.Replace("SpreadManager.", "SpreadTrade."), file);
            // Color.ToString yields a "#AARRGGBB" string, which BrushConverter parses back in
            // LoadSpread.
            Util.WriteString(viewModel.Guid, "Color", viewModel.LegColor.Color.ToString(), file);
            Util.WriteString(viewModel.Guid, "Formula", viewModel.Formula, file);
            Util.WriteString(viewModel.Guid, "Modified", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), file);
            // The spread is stored with the service only after the INI section has been fully
            // written.
            EditSpread(1);

            return true;
        }

        /// <summary>
        /// Closes only when the save succeeds. Otherwise a dialog with just its confirm button
        /// reports that the settings are incomplete, and the window stays open.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (SaveSpraed())
            {
                Close();
                return;
            }

            DialogWindow dialog = new DialogWindow(false);
            dialog.btn_no.Visibility = Visibility.Collapsed;
            dialog.txtBlock1.Text = Func.GetResource("SpreadManager.Setting.SettingError", "设定值不完整").ToString();
            dialog.Owner = this;
            dialog.ShowDialog();
        }
        #endregion

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Set_Formula
        /// <summary>
        /// Builds the formula from the legs in list order. A side-1 term is joined with " + ",
        /// except when it comes first; any other side is always prefixed " - ". For example, A side
        /// 1 and B side 2 give "(A.Price * A.Multiplier) - (B.Price * B.Multiplier)". If A is side
        /// 2, the trimmed result starts "- (A.Price * A.Multiplier)".
        /// </summary>
        public void SetFormula()
        {
            string formula = "";
            foreach (LegItem legItem in list_leg)
            {
                string legName = legItem.viewModel.LegName.ToString().Replace("Leg ", "").Replace(" ", "");
                string term = $"({legName}.Price * {legName}.Multiplier)";
                if (legItem.viewModel.Side == 1)
                {
                    if (!string.IsNullOrEmpty(formula)) term = " + " + term;
                }
                else
                    term = " - " + term;
                formula += term;
            }
            viewModel.Formula = formula.Trim();
        }
        #endregion

        /// <summary>
        /// Unsubscribes before releasing the service, then has the parent reload its spread list,
        /// then brings the owner window forward if it is still loaded.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            viewModel.UnSubSymbol();
            viewModel.UnSetService();

            parent.LoadSpread();
            Window win = this.Owner;
            if(win != null)
                if (win.IsLoaded == true)
                    win.Activate();
        }

        /// <summary>
        /// The visible row count is the grid height divided by RowHeight, rounded up. For example,
        /// 250/25 gives 10 rows, and 260/25 = 10.4 gives 11. The centre row is rows/2 in integer
        /// division, so 11 rows give a centre of 5.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int rows = 0;
            if (myDataGrid.ActualHeight % myDataGrid.RowHeight == 0)
                rows = (int)(myDataGrid.ActualHeight / myDataGrid.RowHeight);
            else
                rows = (int)(myDataGrid.ActualHeight / myDataGrid.RowHeight) + 1;
            if (rows != viewModel.rows)
            {
                viewModel.rows = rows;
                viewModel.center = (viewModel.rows / 2);
                ResetDataGrid();
            }
            else
            {
                // With the row count unchanged, the grid is refilled only if its rows were cleared
                // elsewhere.
                if (viewModel.QuoteDataGridItemsSource.Count == 0)
                    ResetDataGrid();
            }
        }

        /// <summary>
        /// Replaces every row with a blank QuoteDataViewModel, matching the current viewModel.rows
        /// count.
        /// </summary>
        public void ResetDataGrid()
        {
            viewModel.QuoteDataGridItemsSource.Clear();
            for (int i = 0; i < viewModel.rows; i++)
            {
                viewModel.QuoteDataGridItemsSource.Add(new QuoteDataViewModel());
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Clears the selection, then passes the view model's TradingPrice to SetPrice and
            // refreshes bid/ask volume.
            myDataGrid.SelectedIndex = -1;
            viewModel.SetPrice(viewModel.TradingPrice);
            viewModel.SetBidAskVolume();
        }

        private void dataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            myDataGrid.SelectedIndex = -1;
            // The wheel event is marked handled only when ResetData returns true; otherwise the
            // DataGrid scrolls normally.
            if (viewModel.ResetData(e.Delta)) e.Handled = true;
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Round-trips the colour through its string form so that BrushConverter can build a
            // SolidColorBrush from it.
            string str = colorPicker.SelectedColor.ToString(); // Gets the selected color
            // The event can fire before the constructor assigns viewModel, hence the null check.
            if (viewModel != null)
            {
                viewModel.LegColor = new BrushConverter().ConvertFrom(str) as SolidColorBrush;
            }
        }
    }
}
