/*
 * WPF control for editing simulated positions: a margin value plus rows of symbol, long and short
 * quantity and average price, kept in a text file four directory levels above the assembly. The
 * view model holds two lists, the rows being edited and a snapshot of what was last read or saved.
 * IsDifferent compares the two by index to switch the save button. Rows are added from symbols
 * published on the SymbolSelected channel for this widget's channel id; each symbol is subscribed
 * to quotes once, and all subscriptions are released in Dispose. When UserSetting.ini gives a
 * PaperTradeCount above one, an account selector appears and each account reads and writes its own
 * file.
 */
#pragma warning disable CS1591
#pragma warning disable 1591

namespace PaperTradeDataSetting.Views {
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Services;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Xceed.Wpf.Toolkit;
    using System.IO;
    
    
    /// <summary>
    /// PaperTradeDataSettingView
    /// </summary>
    public partial class PaperTradeDataSettingView : System.Windows.Controls.UserControl, Puzzle.Predefine.Interfaces.IMasterWidget, System.IDisposable, Puzzle.Predefine.Interfaces.IChannelObject, Puzzle.Predefine.Interfaces.IWidget {
        /// <summary>
        /// Host window set through SetMdiWindow; the add button does nothing while it is null.
        /// </summary>
        private Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow;

        /// <summary>
        /// The guid
        /// </summary>
        public System.Guid channel = System.Guid.Empty;

        public Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Default collection view of positionDatas, sorted by Symbol in SortData; the underlying
        /// list keeps insertion order, and that order is the one IsDifferent compares.
        /// </summary>
        public ICollectionView View;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatformSymbolSelected;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatform;
        PaperTradeDataSetting.ViewModels.PaperTradeDataSettingViewModel viewModel;
        /// <summary>
        /// Full path of the assembly file; GetUpLevelDirectory starts from its folder to find where
        /// the save files live.
        /// </summary>
        string currentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Margin text as last read or saved; InitMarginText_TextChanged compares the text box
        /// against it.
        /// </summary>
        string old_margin;
        /// <summary>
        /// Symbols already subscribed to quotes, so each is subscribed only once; the list is not
        /// reduced when rows are deleted.
        /// </summary>
        List<string> list_sub_symbol = new List<string>();
        int iPaperTradeCount = 0;//模擬回單數量
        /// <summary>
        /// Loaded can fire more than once; the account list is built only on the first load.
        /// </summary>
        bool isFirstLoaded = true;
        /// <summary>
        /// Tag of the selected account item, "1" to PaperTradeCount; it becomes the file suffix
        /// when there is more than one account.
        /// </summary>
        string account_index = "";

        public Puzzle.Predefine.Interfaces.IMdiWindow MdiWindow {
            get {
                return mdiWindow;
            }
        }

        /// <summary>
        /// The view model comes from the DataContext created by InitializeComponent; if it is not
        /// that type, the cast yields null and SetService throws.
        /// </summary>
        public PaperTradeDataSettingView(Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting) {
            this.InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            viewModel = DataContext as PaperTradeDataSetting.ViewModels.PaperTradeDataSettingViewModel;
            viewModel.SetService();

            this.dataGrid.ItemsSource = viewModel.positionDatas;
            intUpDown_longQty.ValueChanged += intUpDown_longQty_ValueChanged;
            intUpDown_shortQty.ValueChanged += intUpDown_shortQty_ValueChanged;
        }

        /// <summary>
        /// Unsubscribes every symbol ever subscribed, including ones whose rows were deleted, then
        /// detaches both event-platform handlers.
        /// </summary>
        public void Dispose() {
            foreach (string item in list_sub_symbol)
            {
                PaperTradeDataSetting.PaperTradeDataSettingModule.QuoteService.UnSubSymbol(item);
            }
            viewModel.UnSetService();
            if (this.eventPlatform != null) this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            if (this.eventPlatformSymbolSelected != null) this.eventPlatformSymbolSelected.Unsubscribe(OnSymbolSelected);
        }

        public System.Guid GetChannelId() {
            return this.channel;
        }

        /// <summary>
        /// The old handlers are detached before the new ones are attached, so a repeated call does
        /// not deliver each message twice. The SymbolSelected platform is shared by all channels,
        /// which is why OnSymbolSelected checks the Guid.
        /// </summary>
        public void SetChannelId(System.Guid channel) {
            if (this.eventPlatform != null) {
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            this.channel = channel;
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(OnEventPlatformMessage);

            if (this.eventPlatformSymbolSelected != null) this.eventPlatformSymbolSelected.Unsubscribe(OnSymbolSelected);
            this.eventPlatformSymbolSelected = this.eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SymbolSelected);
            this.eventPlatformSymbolSelected.Subscribe(OnSymbolSelected); 
        }

        private void OnSymbolSelected(object obj) {
            try
            {
                var subscribeObject = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                // Only messages for this widget's channel and the SymbolSelected event are
                // handled.
                if (subscribeObject != null && subscribeObject.Guid == channel && subscribeObject.EventPlatformChannel == Puzzle.Predefine.Enum.EventPlatformChannelEnum.SymbolSelected)
                {
                    object args = subscribeObject.Args;

                    if (args is List<Puzzle.Predefine.Domains.SymbolInfoBase> list_SymbolInfoBase)
                    {
                        // Runs on the UI thread because positionDatas is bound to the grid.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            foreach (Puzzle.Predefine.Domains.SymbolInfoBase item in list_SymbolInfoBase)
                            {
                                if (item != null)
                                {
                                    // A row is added even when the symbol is already in the grid.
                                    // The zero values equal the defaults, so the setters return
                                    // early and no cached price is filled in.
                                    viewModel.positionDatas.Add(new PositionData(this, item.Symbol) { LongQty = 0, ShortQty = 0, LongAvgPrice = decimal.Zero, ShortAvgPrice = decimal.Zero });

                                    if (!list_sub_symbol.Contains(item.Symbol))
                                    {
                                        list_sub_symbol.Add(item.Symbol);
                                        PaperTradeDataSetting.PaperTradeDataSettingModule.QuoteService.SubSymbol(item.Symbol);
                                    }
                                }
                            }
                            //排序
                            SortData();
                            // New rows make the edited list differ in length from the snapshot,
                            // which enables saving.
                            IsDifferent();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Messages on the widget's own channel are received but not acted on.
        /// </summary>
        private void OnEventPlatformMessage(object obj) {
        }

        public void SetMdiWindow(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow) {
            this.mdiWindow = mdiWindow;
        }

        /// <summary>
        /// No settings are handed to the host; SetSettingString ignores what it is given.
        /// </summary>
        string Puzzle.Predefine.Interfaces.IMasterWidget.GetSettingString() {
            return null;
        }

        void Puzzle.Predefine.Interfaces.IMasterWidget.SetSettingString(string setting) {

        }

        private void btn_delete_Click(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                // Removes the selected row; with nothing selected, null is passed to Remove.
                viewModel.positionDatas.Remove((PositionData)dataGrid.SelectedItem);
                IsDifferent();
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        private void btn_add_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (mdiWindow != null)
            {
                mdiWindow.ShowProductSelector();
            }
        }

        private void btn_deleteAll_Click(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                viewModel.positionDatas.Clear();
                IsDifferent();
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// The snapshot gets new PositionData objects rather than the grid's rows, so later edits
        /// in the grid do not change it. Dispatcher.Invoke is synchronous, so each lambda reads the
        /// current i before the loop moves on.
        /// </summary>
        private void btn_save_Click(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                viewModel.old_positionDatas.Clear();
                for (int i = 0; i < viewModel.positionDatas.Count; i++)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        viewModel.old_positionDatas.Add(new PositionData(this, viewModel.positionDatas[i].Symbol)
                        {
                            LongQty = viewModel.positionDatas[i].LongQty,
                            LongAvgPrice = viewModel.positionDatas[i].LongAvgPrice,
                            ShortQty = viewModel.positionDatas[i].ShortQty,
                            ShortAvgPrice = viewModel.positionDatas[i].ShortAvgPrice
                        });
                    });
                }
                // Records the margin as saved, so the margin box no longer counts as changed.
                old_margin = viewModel.InitMarginText;
                //存檔
                SaveSetting();

                // After the snapshot copy, every row matches, so the save button turns off.
                IsDifferent();
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Imports another file into the edited rows only. The snapshot is left alone, so the save
        /// button shows whether the imported data differs from what was saved.
        /// </summary>
        private void btn_load_Click(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                string outPath = GetUpLevelDirectory(currentPath, 4);
                Microsoft.Win32.OpenFileDialog saveFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    InitialDirectory = outPath,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = "txt",
                    Filter = "txt files (*.txt)|*.txt",
                    FilterIndex = 2,
                    RestoreDirectory = true,
                    ShowReadOnly = true,
                    ReadOnlyChecked = true
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    using (StreamReader dummyFileStream = new StreamReader(saveFileDialog.OpenFile()))
                    {
                        InputOtherData(dummyFileStream);
                    }
                    IsDifferent();
                }
            }
            catch (Exception ex)
            {
               this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// The channel is taken from the host the first time the control loads without one.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            if (channel == Guid.Empty)
            {
                SetChannelId(Predefine.Utilities.ExtensionMethods.TryGetChannel(this));
            }

            if (isFirstLoaded)
            {
                isFirstLoaded = false;
                string filePath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
               // A missing or non-numeric PaperTradeCount leaves iPaperTradeCount at 0, which
               // hides the account selector.
               int.TryParse(TCoreAPI.Util.ReadString("Common", "PaperTradeCount", "", filePath, "utf-8", 1024), out iPaperTradeCount);

                if (iPaperTradeCount > 1)
                {
                    for (int i = 1; i <= iPaperTradeCount; i++)
                    {
                        System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                        this.comboBox_account.Items.Add(item);
                        string strIndex = comboBox_account.Items.Count.ToString();
                        // Each item is labelled with the localized text followed by its 1-based
                        // position, and its Tag holds that same number.
                        item.Content = $"{I4Framework.Func.GetResource("PaperTradeDataSetting.PaperTrade", "自回单")}{ strIndex}";
                        item.Tag = strIndex;
                    }
                    // Selecting the first item raises SelectionChanged, whose handler sets
                    // account_index and reads that account's file.
                    if (comboBox_account.Items.Count > 0)
                        this.comboBox_account.SelectedIndex = 0;
                }
                else
                    this.comboBox_account.Visibility = System.Windows.Visibility.Collapsed;
            }
            // With a single account there is no selection change to trigger a read, so the file is
            // read here on every load.
            if(iPaperTradeCount < 2)
                ReadSetting();
        }

        /// <summary>
        /// Reads the save file for the current account into both lists, or clears everything when
        /// the file is missing. The save button ends up off because the two lists then match. For
        /// example, with three accounts and account 2 selected, the file is
        /// PaperTradeDataSave_2.txt; with one account it is PaperTradeDataSave.txt.
        /// </summary>
        private void ReadSetting()
        {
            try
            {
                if (viewModel == null) return;

                string outPath = GetUpLevelDirectory(currentPath, 4);
                //讀撿或初始化

                string strIndex = "";
                if (iPaperTradeCount > 1)
                    strIndex = $"_{account_index}";

                if (System.IO.File.Exists(outPath + @"\PaperTradeDataSave" + strIndex + ".txt"))
                {
                    using (StreamReader dummyFileStream = new StreamReader(outPath + @"\PaperTradeDataSave" + strIndex + ".txt"))
                    {
                        InputData(dummyFileStream);
                    }
                }
                else
                {
                    viewModel.old_positionDatas.Clear();
                    viewModel.positionDatas.Clear();
                    viewModel.InitMarginText = null;
                }
                btn_save.IsEnabled = false;
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// The first line is the margin text; each later line is
        /// symbol,longQty,longAvg,shortQty,shortAvg. Reading stops at the first line that does not
        /// split into five fields. A value that will not convert throws, leaving the rows read so
        /// far, and the exception is logged by the caller. Each row is added twice as separate
        /// objects, one to the snapshot and one to the grid.
        /// </summary>
        private void InputData(StreamReader streamReader)
        {
            viewModel.old_positionDatas.Clear();
            viewModel.positionDatas.Clear();
            viewModel.InitMarginText = null;

            string line = streamReader.ReadLine();
            viewModel.InitMarginText = line;
            old_margin = viewModel.InitMarginText;

            line = streamReader.ReadLine();
            while (line != null)
            {
                string[] lineSplit = line.Split(',');
                if (lineSplit.Length != 5)
                    break;

                string symbol = lineSplit[0];
                if (!list_sub_symbol.Contains(symbol))
                {
                    list_sub_symbol.Add(symbol);
                    PaperTradeDataSetting.PaperTradeDataSettingModule.QuoteService.SubSymbol(symbol);
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The quantity is set before its price, so a cached price may be filled in
                    // first and is then replaced by the price from the file.
                    viewModel.old_positionDatas.Add(new PositionData(this, lineSplit[0])
                    {
                        LongQty = Convert.ToInt32(lineSplit[1]),
                        LongAvgPrice = Convert.ToDecimal(lineSplit[2]),
                        ShortQty = Convert.ToInt32(lineSplit[3]),
                        ShortAvgPrice = Convert.ToDecimal(lineSplit[4])
                    });

                    viewModel.positionDatas.Add(new PositionData(this, lineSplit[0])
                    {
                        LongQty = Convert.ToInt32(lineSplit[1]),
                        LongAvgPrice = Convert.ToDecimal(lineSplit[2]),
                        ShortQty = Convert.ToInt32(lineSplit[3]),
                        ShortAvgPrice = Convert.ToDecimal(lineSplit[4])
                    });
                });

                line = streamReader.ReadLine();
            }
            //排序
            SortData();
        }

        /// <summary>
        /// Same format and stop rule as InputData, but only the edited rows are replaced, and no
        /// quote subscriptions are added for the imported symbols.
        /// </summary>
        private void InputOtherData(StreamReader streamReader)
        {
            viewModel.positionDatas.Clear();
            viewModel.InitMarginText = null;

            string line = streamReader.ReadLine();
            viewModel.InitMarginText = line;
            old_margin = viewModel.InitMarginText;

            line = streamReader.ReadLine();
            while (line != null)
            {
                string[] lineSplit = line.Split(',');
                if (lineSplit.Length != 5)
                    break;

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    viewModel.positionDatas.Add(new PositionData(this, lineSplit[0])
                    {
                        LongQty = Convert.ToInt32(lineSplit[1]),
                        LongAvgPrice = Convert.ToDecimal(lineSplit[2]),
                        ShortQty = Convert.ToInt32(lineSplit[3]),
                        ShortAvgPrice = Convert.ToDecimal(lineSplit[4])
                    });
                });
                line = streamReader.ReadLine();
            }
            SortData();
        }

        /// <summary>
        /// Each call adds a Symbol ascending sort to the grid's default view; the order of
        /// positionDatas itself is unchanged.
        /// </summary>
        private void SortData()
        {
            View = System.Windows.Data.CollectionViewSource.GetDefaultView(viewModel.positionDatas);
            View.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Overwrites the file for the current account (append is false), using the same name rule
        /// as ReadSetting.
        /// </summary>
        private void SaveSetting()
        {
            try
            {
                string outPath = GetUpLevelDirectory(currentPath, 4);
                string strIndex = "";
                if (iPaperTradeCount > 1)
                    strIndex = $"_{account_index}";

                StreamWriter streamWriter = new StreamWriter(outPath + @"\PaperTradeDataSave" + strIndex + ".txt", false);
                SaveData(streamWriter);
            }
            catch (Exception ex)
            {
                this.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Starts from the folder itself when path is a directory, or from its parent folder when
        /// it is a file, then climbs upLevel more levels; a negative count is treated as 0. For
        /// example, root\a\b\c\d\bin\x.dll with 4 gives root\a. Climbing past the drive root yields
        /// null.
        /// </summary>
        private string GetUpLevelDirectory(string path, int upLevel)
        {
            var directory = File.GetAttributes(path).HasFlag(System.IO.FileAttributes.Directory) ? path : Path.GetDirectoryName(path);

            upLevel = upLevel < 0 ? 0 : upLevel;
            for (int i = 0; i < upLevel; i++)
            {
                directory = Path.GetDirectoryName(directory);
            }
            return directory;
        }

        /// <summary>
        /// Writes the margin line, using an empty line when it is null, then one comma-separated
        /// line per grid row in collection order. Decimals are written and later read back with the
        /// current culture.
        /// </summary>
        private void SaveData(StreamWriter streamWriter)
        {
            string str = viewModel.InitMarginText ?? "";
            streamWriter.WriteLine(str);

            for (int i = 0; i < viewModel.positionDatas.Count; i++)
            {
                str = $"{viewModel.positionDatas[i].Symbol},{viewModel.positionDatas[i].LongQty},{viewModel.positionDatas[i].LongAvgPrice},{viewModel.positionDatas[i].ShortQty},{viewModel.positionDatas[i].ShortAvgPrice}";
                streamWriter.WriteLine(str);
            }

            streamWriter.Close();
        }

        /// <summary>
        /// Allows single digits and at most one decimal point in the box; any other typed character
        /// is marked handled so it is not inserted.
        /// </summary>
        private void TextBoxInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text != "." && IsNumber(e.Text) == false)
            {
                e.Handled = true;
                return;
            }
            if ((e.Text == ".") && (((TextBox)sender).Text.IndexOf(e.Text) > -1))
            {
                e.Handled = true;
                return;
            }
        }

        private bool IsNumber(string Text)
        {
            int n;
            return int.TryParse(Text, out n);
        }

        /// <summary>
        /// Enables saving when the two lists differ in length. Otherwise it compares the rows'
        /// comma-joined text at each index and disables saving only when every pair matches. The
        /// margin text is not part of this check; InitMarginText_TextChanged handles it separately.
        /// </summary>
        public void IsDifferent()
        {
            bool isDifferent = true;

            if (viewModel.old_positionDatas.Count != viewModel.positionDatas.Count)
            {
                btn_save.IsEnabled = true;
            }
            else
            {
                for (int i = 0; i < viewModel.positionDatas.Count; i++)
                {
                    string old_str = $"{viewModel.old_positionDatas[i].Symbol},{viewModel.old_positionDatas[i].LongQty},{viewModel.old_positionDatas[i].LongAvgPrice},{viewModel.old_positionDatas[i].ShortQty},{viewModel.old_positionDatas[i].ShortAvgPrice}";
                    string str = $"{viewModel.positionDatas[i].Symbol},{viewModel.positionDatas[i].LongQty},{viewModel.positionDatas[i].LongAvgPrice},{viewModel.positionDatas[i].ShortQty},{viewModel.positionDatas[i].ShortAvgPrice}";

                    if (old_str != str)
                    {
                        btn_save.IsEnabled = true;
                        isDifferent = false;
                        break;
                    }
                }
                if (isDifferent)
                    btn_save.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the save button from the margin comparison alone, whatever the state of the rows.
        /// </summary>
        private void InitMarginText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (old_margin != InitMarginText.Text)
                btn_save.IsEnabled = true;
            else
                btn_save.IsEnabled = false;
        }

        public void WriteLog(string strMsg, bool bIsException = false)
        {
            // Adds the view name as a prefix and passes the message to the module logger.
            PaperTradeDataSettingModule.WriteLog($"[{nameof(PaperTradeDataSettingView)}]" + strMsg, bIsException);
        }

        private void comboBox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // When nothing is selected, the previous account_index is kept, and that account's
            // file is reloaded.
            if (this.comboBox_account.SelectedItem != null)
            {
                ComboBoxItem item = this.comboBox_account.SelectedItem as ComboBoxItem;
                account_index = item.Tag.ToString();
            }
            ReadSetting();
        }

        private void intUpDown_longQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // An empty spinner makes Value.Value throw; the empty catch then leaves all rows
                // unchanged.
                int i3Qty = intUpDown_longQty.Value.Value;
                foreach (PositionData data in viewModel.positionDatas)
                {
                    // The existing comment marks "TC.S" symbols as stocks; they get 100 times the
                    // spinner value, so 3 sets LongQty to 300, while other symbols get 3. The same
                    // value goes to every row.
                    if (data.Symbol.StartsWith("TC.S"))//股票
                        data.LongQty = i3Qty * 100;
                    else
                        data.LongQty = i3Qty;
                }
            }
            catch { }
        }

        private void intUpDown_shortQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int i3Qty = intUpDown_shortQty.Value.Value;
                foreach (PositionData data in viewModel.positionDatas)
                {
                    // Same rule as the long spinner: rows for "TC.S" symbols get the value times
                    // 100, and all other rows get the value as entered.
                    if (data.Symbol.StartsWith("TC.S"))//股票
                        data.ShortQty = i3Qty * 100;
                    else
                        data.ShortQty = i3Qty;
                }
            }
            catch { }
        }
    }
}
