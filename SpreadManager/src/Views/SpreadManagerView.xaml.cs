/*
 * Lists the spreads kept as sections of OrderSpread.ini beside the entry assembly and carries out
 * the toolbar and row actions on them. LoadSpread rebuilds the view model's spreadItems, which the
 * data grid shows, from the file; create and modify open a SettingWindow that holds a reference
 * back to this view. Delete drops a section and tells the greeks service to remove its symbol,
 * copy clones sections under new Guids and pushes each clone to the service through EditSpread,
 * and launch publishes an open-widget event on the SpreadOrder channel. Each bulk action walks a
 * snapshot of the list and acts only on selected rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SpreadManager.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using I4Framework;

namespace SpreadManager.Views
{
    /// <summary>
    /// SpreadManagerView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadManagerView : UserControl
    {
         /// <summary>
         /// Supplied by the constructor; LaunchSpread fetches the SpreadOrder platform from it for
         /// every launch.
         /// </summary>
         public IEventPlatformFactory eventPlatformFactory;

        /// <summary>
        /// Taken from DataContext in the constructor; its spreadItems collection is the grid's
        /// source and the list every handler here reads or changes.
        /// </summary>
        private SpreadManagerViewModel viewModel;

        /// <summary>
        /// Both services are read from the static SpreadManagerModule when the view is constructed,
        /// so they must be set there beforehand; a later change in the module does not reach an
        /// existing view.
        /// </summary>
        private IGreeksService greeksService = SpreadManagerModule.GreeksService;
        private ICommonLogs commonLogs = SpreadManagerModule.CommonLogs;

        /// <summary>
        /// The file sits in the entry assembly's directory rather than the working directory, so
        /// every instance of this view reads and writes the same file.
        /// </summary>
        private string file = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\OrderSpread.ini";
        public SpreadManagerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            // DataContext must already hold a SpreadManagerViewModel once InitializeComponent
            // returns; the grid is then bound to its collection in code.
            this.viewModel = this.DataContext as SpreadManagerViewModel;

            this.dataGrid.ItemsSource = viewModel.spreadItems;
        }

        /// <summary>
        /// Loaded can fire each time the control enters the visual tree, so LoadSpread replaces the
        /// list rather than adding to it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSpread();
        }

        private void btn_createSpread_Click(object sender, RoutedEventArgs e)
        {
            ShowSettingWindow();
        }

        /// <summary>
        /// Rebuilds the list from scratch: one SpreadItem per section that has a Name and a Color,
        /// with the section name as its Guid and Modified passed through even when absent. A
        /// missing file or a file with no sections leaves the list empty. Copy calls it again after
        /// writing, and it is public, so it can also be called from outside the view.
        /// </summary>
        public void LoadSpread()
        {
            viewModel.spreadItems.Clear();

            if (System.IO.File.Exists(file))
            {
                //對所有分組段落迴圈
                String[] Sections = Util.ReadSections(file);
                if (Sections != null)
                    foreach (String Section in Sections)
                    {
                        // A section's name is the spread's Guid, the key every other action uses
                        // to find the spread in the file.
                        String Guid = Section;
                        String Name = Util.ReadString(Section, "Name", null, file, "utf-8");
                        String Color = Util.ReadString(Section, "Color", null, file, "utf-8");
                        String Modified = Util.ReadString(Section, "Modified", null, file, "utf-8");
                        // The file is shared with the spread editor (SpreadEditor), whose sections have no Color: only this
                        // window's spreads are listed.
                        if (!string.IsNullOrEmpty(Guid) && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Color))
                        {
                            SpreadItem item = new SpreadItem(Guid, Name, Color, Modified);
                            viewModel.spreadItems.Add(item);
                        }
                    }
            }
        }

        /// <summary>
        /// Each row's button carries its SpreadItem in Tag; a Tag that is not a SpreadItem makes
        /// the click do nothing.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            SpreadItem item = (sender as Button).Tag as SpreadItem;
            if (item != null)
            {
                ShowSettingWindow(item.Guid);
            }
        }

        /// <summary>
        /// Opens the editor without blocking; an empty guid comes from the create button and a
        /// section Guid from a row's modify button. Owner keeps the window above the host window
        /// and minimizes it along with it, and parent hands the window this view.
        /// </summary>
        private void ShowSettingWindow(string guid = "")
        {
            var w = new SettingWindow(guid);
            w.Owner = Window.GetWindow(this);
            w.parent = this;
            w.Show();
        }

        /// <summary>
        /// Iterates a copy of the list because matching rows are removed from spreadItems inside
        /// the loop, and enumerating the live collection while removing would throw. A row whose
        /// section cannot be written away stays listed.
        /// </summary>
        private void btn_deleteSpread_Click(object sender, RoutedEventArgs e)
        {
            List<SpreadItem> spreadItemsList = viewModel.spreadItems.Cast<SpreadItem>().ToList();
            foreach (var spreadItem in spreadItemsList)
            {
                if (spreadItem.Selected == true && !string.IsNullOrEmpty(spreadItem.Guid) && System.IO.File.Exists(file))
                {
                    // The symbol must be read before the section is removed, since it cannot be
                    // read afterwards; it defaults to empty, and in that case the service is not
                    // called.
                    string symbol = Util.ReadString(spreadItem.Guid, "SpreadSymbol", "", file, "utf-8");
                    // A null key and value ask for the whole section to go; the row and the
                    // service spread are removed only when this call returns true.
                    if (Util.WriteString(spreadItem.Guid, null, null, file, "utf-8"))
                    {
                        viewModel.spreadItems.Remove(spreadItem);

                        //通知套利服務移除套利商品
                        if (!string.IsNullOrEmpty(symbol))
                        {
                            greeksService.RemoveSpread(symbol);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Each selected spread is duplicated key by key under a fresh Guid, with " Copy" (or its
        /// localized text) appended to the name, the modified time reset to now and the Guid in
        /// SpreadSymbol replaced by the new one. Other keys keep their values.
        /// </summary>
        private void btn_copySpread_Click(object sender, RoutedEventArgs e)
        {
            // Walks a snapshot of the list, as delete does. The list is reloaded once after all
            // copies, so the new sections appear only when the loop ends. A selected row whose
            // section has no keys is skipped.
            List<SpreadItem> spreadItemsList = viewModel.spreadItems.Cast<SpreadItem>().ToList();
            foreach (var spreadItem in spreadItemsList)
            {
                if (spreadItem.Selected == true && !string.IsNullOrEmpty(spreadItem.Guid) && System.IO.File.Exists(file))
                {
                    String[] Keys = Util.ReadKeys(spreadItem.Guid, file);
                    if (Keys != null)
                    {
                        // One new Guid per copied spread, shared by every key written for it, so
                        // all its keys land in one new section.
                        String NewGuid = Guid.NewGuid().ToString();
                        foreach (String Key in Keys)
                        {
                            // Missing values read as empty strings, so each key is written back,
                            // possibly empty.
                            string Value = Util.ReadString(spreadItem.Guid, Key, "", file, "utf-8");
                            if (Key == "Name")
                            {
                                Value = Value + " " + Func.GetResource("SpreadManager.Copy", "Copy").ToString();
                            }
                            if (Key == "Modified")
                            {
                                // Uses local time; in this custom format, '/' and ':' are the
                                // current culture's date and time separators, not fixed
                                // characters.
                                Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss").ToString();
                            }
                            // The service symbol carries the section's Guid, so the copy gets its own.
                            if (Key == "SpreadSymbol")
                            {
                                // Replace swaps every occurrence of the old Guid; a symbol that
                                // does not contain it is copied unchanged, so the copy then shares
                                // the original's service symbol.
                                Value = Value.Replace(spreadItem.Guid, NewGuid);
                            }
                            // Keys are written in the order ReadKeys returned them.
                            Util.WriteString(NewGuid, Key, Value, file, "utf-8");
                        }
                        // Sends the copied spread to the greeks service as soon as its section is
                        // complete, before the list is reloaded.
                        EditSpread(NewGuid);
                    }
                }
            }
            LoadSpread();
        }

        /// <summary>
        /// Reads one section and sends its spread to the greeks service as a SpreadSetting. Symbol,
        /// name and formula come from plain keys, one block of fields per leg comes from the JSON
        /// in keys named "Leg A" through "Leg E", and three spread-wide values come from the active
        /// leg. Order and Storage are sent as 1. A missing file or a section with no keys sends
        /// nothing.
        /// </summary>
        private void EditSpread(string guid)
        {
            if (!System.IO.File.Exists(file))
                return;

            //讀取Key
            String[] Keys = Util.ReadKeys(guid, file);
            if (Keys != null)
            {
                string Symbol = Util.ReadString(guid, "SpreadSymbol", "", file, "utf-8");
                string Name = Util.ReadString(guid, "Name", "", file, "utf-8");
                string Formula = Util.ReadString(guid, "Formula", "", file, "utf-8");

                SpreadSetting spreadSetting = new SpreadSetting();
                spreadSetting.Symbol = Symbol;
                spreadSetting.SymbolName = Name;
                spreadSetting.Formula = Formula;
                spreadSetting.Order = 1;
                spreadSetting.Storage = 1;

                commonLogs.Debug(this, "[EditSpread] Symbol=" + spreadSetting.Symbol);
                commonLogs.Debug(this, "[EditSpread] SymbolName=" + spreadSetting.SymbolName);
                commonLogs.Debug(this, "[EditSpread] Formula=" + spreadSetting.Formula);
                commonLogs.Debug(this, "[EditSpread] Order=" + spreadSetting.Order);
                commonLogs.Debug(this, "[EditSpread] Storage=" + spreadSetting.Storage);

                // Spread-wide defaults: they stay "0" unless some leg has Active "1". If several
                // legs are active, the last one in key order sets all three.
                string HedgeRound = "0";
                string InsideQuote = "0";
                string QuoteLimit = "0";

                foreach (String key in Keys)
                {
                    if (key.StartsWith("Leg "))
                    {
                        // Strips the prefix to get the leg letter, e.g. "Leg B" gives "B"; any
                        // name other than A to E falls to the default case and is ignored.
                        string legname = key.Replace("Leg ", "");
                        // A value that is not a JSON object, such as an array or a bare number,
                        // yields null from the cast, and the leg is skipped.
                        var jsonObj = JsonConvert.DeserializeObject(Util.ReadString(guid, key, null, file, "utf-8", 10240)) as JObject;
                        if (jsonObj != null)
                        {
                            // ToString on a JSON value gives its raw text, so Active written as 1
                            // or as "1" compares equal to "1" either way.
                            var symbol = jsonObj["Symbol"].ToString();
                            var brokerid = jsonObj["BrokerId"].ToString();
                            var userid = jsonObj["AccountId"].ToString();
                            var active = jsonObj["Active"].ToString();
                            var lean = jsonObj["Lean"].ToString();
                            var multiplier = jsonObj["Multiplier"].ToString();
                            var ratio = jsonObj["Ratio"].ToString();
                            if (active == "1")
                            {
                                HedgeRound = jsonObj["HedgeRound"].ToString();
                                InsideQuote = jsonObj["InsideQuote"].ToString();
                                QuoteLimit = jsonObj["QuoteLimit"].ToString();
                            }

                            switch (legname)
                            {
                                case "A":
                                    spreadSetting.SymbolA = symbol;
                                    // The account is stored as broker and account joined by a
                                    // colon, e.g. broker 8000 and account 12345 give "8000:12345".
                                    spreadSetting.AccountA = brokerid + ":" + userid;
                                    int MultiplierA;
                                    // Each numeric field is set only when its text parses as an
                                    // int: Ratio "2" sets RatioA to 2, while "" or "1.5" leaves
                                    // SpreadSetting's own value in place.
                                    if (int.TryParse(multiplier, out MultiplierA))
                                    {
                                        spreadSetting.MultiplierA = MultiplierA;
                                    }
                                    int RatioA;
                                    if (int.TryParse(ratio, out RatioA))
                                    {
                                        spreadSetting.RatioA = RatioA;
                                    }
                                    int ActiveA;
                                    if (int.TryParse(active, out ActiveA))
                                    {
                                        spreadSetting.ActiveA = ActiveA;
                                    }
                                    int LeanA;
                                    if (int.TryParse(lean, out LeanA))
                                    {
                                        spreadSetting.LeanVolA = LeanA;
                                    }
                                    commonLogs.Debug(this, "[EditSpread] SymbolA=" + spreadSetting.SymbolA);
                                    commonLogs.Debug(this, "[EditSpread] AccountA=" + spreadSetting.AccountA);
                                    commonLogs.Debug(this, "[EditSpread] MultiplierA=" + spreadSetting.MultiplierA);
                                    commonLogs.Debug(this, "[EditSpread] RatioA=" + spreadSetting.RatioA);
                                    commonLogs.Debug(this, "[EditSpread] ActiveA=" + spreadSetting.ActiveA);
                                    commonLogs.Debug(this, "[EditSpread] LeanVolA=" + spreadSetting.LeanVolA);
                                    // ChasePrice is never read from the file, so this logs
                                    // whatever SpreadSetting holds by itself.
                                    commonLogs.Debug(this, "[EditSpread] ChasePriceA=" + spreadSetting.ChasePriceA);
                                    break;
                                // Legs B to E repeat leg A's mapping, each into its own lettered
                                // fields.
                                case "B":
                                    spreadSetting.SymbolB = symbol;
                                    spreadSetting.AccountB = brokerid + ":" + userid;
                                    int MultiplierB;
                                    if (int.TryParse(multiplier, out MultiplierB))
                                    {
                                        spreadSetting.MultiplierB = MultiplierB;
                                    }
                                    int RatioB;
                                    if (int.TryParse(ratio, out RatioB))
                                    {
                                        spreadSetting.RatioB = RatioB;
                                    }
                                    int ActiveB;
                                    if (int.TryParse(active, out ActiveB))
                                    {
                                        spreadSetting.ActiveB = ActiveB;
                                    }
                                    int LeanB;
                                    if (int.TryParse(lean, out LeanB))
                                    {
                                        spreadSetting.LeanVolB = LeanB;
                                    }
                                    commonLogs.Debug(this, "[EditSpread] SymbolB=" + spreadSetting.SymbolB);
                                    commonLogs.Debug(this, "[EditSpread] AccountB=" + spreadSetting.AccountB);
                                    commonLogs.Debug(this, "[EditSpread] MultiplierB=" + spreadSetting.MultiplierB);
                                    commonLogs.Debug(this, "[EditSpread] RatioB=" + spreadSetting.RatioB);
                                    commonLogs.Debug(this, "[EditSpread] ActiveB=" + spreadSetting.ActiveB);
                                    commonLogs.Debug(this, "[EditSpread] LeanVolB=" + spreadSetting.LeanVolB);
                                    commonLogs.Debug(this, "[EditSpread] ChasePriceB=" + spreadSetting.ChasePriceB);
                                    break;
                                case "C":
                                    spreadSetting.SymbolC = symbol;
                                    spreadSetting.AccountC = brokerid + ":" + userid;
                                    int MultiplierC;
                                    if (int.TryParse(multiplier, out MultiplierC))
                                    {
                                        spreadSetting.MultiplierC = MultiplierC;
                                    }
                                    int RatioC;
                                    if (int.TryParse(ratio, out RatioC))
                                    {
                                        spreadSetting.RatioC = RatioC;
                                    }
                                    int ActiveC;
                                    if (int.TryParse(active, out ActiveC))
                                    {
                                        spreadSetting.ActiveC = ActiveC;
                                    }
                                    int LeanC;
                                    if (int.TryParse(lean, out LeanC))
                                    {
                                        spreadSetting.LeanVolC = LeanC;
                                    }
                                    commonLogs.Debug(this, "[EditSpread] SymbolC=" + spreadSetting.SymbolC);
                                    commonLogs.Debug(this, "[EditSpread] AccountC=" + spreadSetting.AccountC);
                                    commonLogs.Debug(this, "[EditSpread] MultiplierC=" + spreadSetting.MultiplierC);
                                    commonLogs.Debug(this, "[EditSpread] RatioC=" + spreadSetting.RatioC);
                                    commonLogs.Debug(this, "[EditSpread] ActiveC=" + spreadSetting.ActiveC);
                                    commonLogs.Debug(this, "[EditSpread] LeanVolC=" + spreadSetting.LeanVolC);
                                    commonLogs.Debug(this, "[EditSpread] ChasePriceC=" + spreadSetting.ChasePriceC);
                                    break;
                                case "D":
                                    spreadSetting.SymbolD = symbol;
                                    spreadSetting.AccountD = brokerid + ":" + userid;
                                    int MultiplierD;
                                    if (int.TryParse(multiplier, out MultiplierD))
                                    {
                                        spreadSetting.MultiplierD = MultiplierD;
                                    }
                                    int RatioD;
                                    if (int.TryParse(ratio, out RatioD))
                                    {
                                        spreadSetting.RatioD = RatioD;
                                    }
                                    int ActiveD;
                                    if (int.TryParse(active, out ActiveD))
                                    {
                                        spreadSetting.ActiveD = ActiveD;
                                    }
                                    int LeanD;
                                    if (int.TryParse(lean, out LeanD))
                                    {
                                        spreadSetting.LeanVolD = LeanD;
                                    }
                                    commonLogs.Debug(this, "[EditSpread] SymbolD=" + spreadSetting.SymbolD);
                                    commonLogs.Debug(this, "[EditSpread] AccountD=" + spreadSetting.AccountD);
                                    commonLogs.Debug(this, "[EditSpread] MultiplierD=" + spreadSetting.MultiplierD);
                                    commonLogs.Debug(this, "[EditSpread] RatioD=" + spreadSetting.RatioD);
                                    commonLogs.Debug(this, "[EditSpread] ActiveD=" + spreadSetting.ActiveD);
                                    commonLogs.Debug(this, "[EditSpread] LeanVolD=" + spreadSetting.LeanVolD);
                                    commonLogs.Debug(this, "[EditSpread] ChasePriceD=" + spreadSetting.ChasePriceD);
                                    break;
                                case "E":
                                    spreadSetting.SymbolE = symbol;
                                    spreadSetting.AccountE = brokerid + ":" + userid;
                                    int MultiplierE;
                                    if (int.TryParse(multiplier, out MultiplierE))
                                    {
                                        spreadSetting.MultiplierE = MultiplierE;
                                    }
                                    int RatioE;
                                    if (int.TryParse(ratio, out RatioE))
                                    {
                                        spreadSetting.RatioE = RatioE;
                                    }
                                    int ActiveE;
                                    if (int.TryParse(active, out ActiveE))
                                    {
                                        spreadSetting.ActiveE = ActiveE;
                                    }
                                    int LeanE;
                                    if (int.TryParse(lean, out LeanE))
                                    {
                                        spreadSetting.LeanVolE = LeanE;
                                    }
                                    commonLogs.Debug(this, "[EditSpread] SymbolE=" + spreadSetting.SymbolE);
                                    commonLogs.Debug(this, "[EditSpread] AccountE=" + spreadSetting.AccountE);
                                    commonLogs.Debug(this, "[EditSpread] MultiplierE=" + spreadSetting.MultiplierE);
                                    commonLogs.Debug(this, "[EditSpread] RatioE=" + spreadSetting.RatioE);
                                    commonLogs.Debug(this, "[EditSpread] ActiveE=" + spreadSetting.ActiveE);
                                    commonLogs.Debug(this, "[EditSpread] LeanVolE=" + spreadSetting.LeanVolE);
                                    commonLogs.Debug(this, "[EditSpread] ChasePriceE=" + spreadSetting.ChasePriceE);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                // The spread-wide values are parsed after all legs are read, so the last active
                // leg's text is what counts; text that is not an int keeps SpreadSetting's own
                // value.
                if (int.TryParse(HedgeRound, out int IntHedgeRound))
                {
                    spreadSetting.HedgeRound = IntHedgeRound;
                }
                if (int.TryParse(InsideQuote, out int IntInsideQuote))
                {
                    spreadSetting.InsideQuote = IntInsideQuote;
                }
                if (int.TryParse(QuoteLimit, out int IntQuoteLimit))
                {
                    spreadSetting.QuoteLimit = IntQuoteLimit;
                }
                commonLogs.Debug(this, "[EditSpread] HedgeRound=" + spreadSetting.HedgeRound);
                commonLogs.Debug(this, "[EditSpread] InsideQuote=" + spreadSetting.InsideQuote);
                commonLogs.Debug(this, "[EditSpread] QuoteLimit=" + spreadSetting.QuoteLimit);

                // The setting is sent as a whole; in this view, only copying a spread reaches this
                // call.
                greeksService.EditSpread(spreadSetting);
            }
        }

        /// <summary>
        /// Launches every selected row in list order; unlike delete and copy, it does not check
        /// that the file exists.
        /// </summary>
        private void btn_launchSpread_Click(object sender, RoutedEventArgs e)
        {
            List<SpreadItem> spreadItemsList = viewModel.spreadItems.Cast<SpreadItem>().ToList();
            foreach (var spreadItem in spreadItemsList)
            {
                if (spreadItem.Selected == true && !string.IsNullOrEmpty(spreadItem.Guid))
                {
                    LaunchSpread(spreadItem.Guid);
                }
            }
        }

        /// <summary>
        /// Asks the platform to open an order widget for the spread. Symbol carries the section
        /// Guid itself, not SpreadSymbol, with one lot and symbol syncing turned off.
        /// </summary>
        private void LaunchSpread(string guid)
        {
            commonLogs.Debug(this, "[LaunchSpread] " + guid);

            var eventData = new OpenWidgetEventPlatformArgs(this, new System.Guid());
            eventData.Symbol = guid;
            eventData.Lots = 1;
            eventData.Args = (Puzzle.Predefine.Enum.Menu.MenuGroupItems)90022;
            eventData.SyncSymbol = false;
            // The channel must be set before the next line, which fetches the platform by the
            // event's own channel.
            eventData.SetChannel(EventPlatformChannelEnum.SpreadOrder);
            eventPlatformFactory.FetchEventPlatform(eventData.EventPlatformChannel).Publish(eventData);
        }

        /// <summary>
        /// Does the same as the toolbar launch, but for the one row whose button was clicked.
        /// </summary>
        private void btn_launch_Click(object sender, RoutedEventArgs e)
        {
            SpreadItem item = (sender as Button).Tag as SpreadItem;
            if (item != null)
            {
                LaunchSpread(item.Guid);
            }
        }
    }
}
