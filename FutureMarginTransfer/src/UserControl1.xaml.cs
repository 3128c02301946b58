/*
 * Runs a WPF control that sends money-transfer and balance-query requests between a trading
 * account and bank accounts, in two modes chosen by tabControl into m_func and compared against
 * FUNCTION.F0 and FUNCTION.F1. Data arrives in TradeAPI_OnAccountUpdate, which fills static
 * dictionaries keyed by the same text shown in the combo boxes; the selection handlers and buttons
 * read those dictionaries back to build queries and transfer requests sent through TradeAPI. The
 * Get*Item factories create the COM data objects, first through ApiLoader64.dll beside the
 * executable found by GetTCoreExeFilepath, then by CLSID. Amounts travel as long values scaled by
 * 1,000,000 and are shown with two decimals. The margin and bank password boxes share one popup
 * keypad whose digit layout is reshuffled each time one of them gets focus.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CommonControl;
using I4Framework;
using Microsoft.Win32;
using TCTradeWrapperAPILib;

namespace FutureMarginTransfer
{
    /// <summary>
    /// Defines UserControl1.
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Defines TradeAPI.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI = null;

        /// <summary>
        /// Defines dict_AcctData.
        /// </summary>
        public static Dictionary<string, adiAccountItem> dict_AcctData = new Dictionary<string, adiAccountItem>();

        /// <summary>
        /// Defines dict_BankData.
        /// </summary>
        public static Dictionary<string, adiBankItem> dict_BankData = new Dictionary<string, adiBankItem>();

        /// <summary>
        /// Defines dict_Currency.
        /// </summary>
        public static Dictionary<string, List<string>> dict_Currency = new Dictionary<string, List<string>>();

        /// <summary>
        /// Defines dict_Currency2.
        /// </summary>
        public static Dictionary<string, List<string>> dict_Currency2 = new Dictionary<string, List<string>>();

        /// <summary>
        /// Defines dict_MarginData.
        /// </summary>
        public static Dictionary<string, ADIMargin> dict_MarginData = new Dictionary<string, ADIMargin>();

        /// <summary>
        /// Defines bankInOutDataList.
        /// </summary>
        public static ObservableCollection<BankInOutData> bankInOutDataList = new ObservableCollection<BankInOutData>();

        /// <summary>
        /// Defines m_nQueryCnt.
        /// </summary>
        private int m_nQueryCnt = 0;

        /// <summary>
        /// Defines myMsgBox.
        /// </summary>
        private MyMessageBox myMsgBox = new MyMessageBox();

        /// <summary>
        /// Defines IsMarginPasswordEnter.
        /// </summary>
        private bool IsMarginPasswordEnter = false;

        /// <summary>
        /// Defines IsBankPasswordEnter.
        /// </summary>
        private bool IsBankPasswordEnter = false;

        /// <summary>
        /// Defines IsKeyNumEnter.
        /// </summary>
        private bool IsKeyNumEnter = false;

        /// <summary>
        /// Defines pbSet.
        /// </summary>
        private PasswordBox pbSet = null;

        /// <summary>
        /// Defines listBtnNums.
        /// </summary>
        private List<Button> listBtnNums = new List<Button>();

        /// <summary>
        /// Defines dict_BankidAndBankName.
        /// </summary>
        private static Dictionary<string, string> dict_BankidAndBankName = new Dictionary<string, string>();

        /// <summary>
        /// Defines InternalTransfer.
        /// </summary>
        private bool InternalTransfer = false;

        /// <summary>
        /// Defines Assign_BANKACCOUNT.
        /// </summary>
        private string Assign_BANKACCOUNT = "";

        /// <summary>
        /// Defines Assign_BANKBRCHID.
        /// </summary>
        private string Assign_BANKBRCHID = "";

        /// <summary>
        /// Defines ApiLoader_is_ready.
        /// </summary>
        public static bool ApiLoader_is_ready = true;

        /// <summary>
        /// Defines closePopUpTimer.
        /// </summary>
        private DispatcherTimer closePopUpTimer;

        /// <summary>
        /// Defines dict_BankBalance.
        /// </summary>
        private ConcurrentDictionary<string, long> dict_BankBalance = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// Defines tcore_exefile.
        /// </summary>
        public static string tcore_exefile = "";

        /// <summary>
        /// Defines bNeedBankPwd_in.
        /// </summary>
        private bool bNeedBankPwd_in = true;

        /// <summary>
        /// Defines bNeedBankPwd_out.
        /// </summary>
        private bool bNeedBankPwd_out = true;

        /// <summary>
        /// Defines bNeedBankPwd_query.
        /// </summary>
        private bool bNeedBankPwd_query = true;

        /// <summary>
        /// Defines isFirstTime.
        /// </summary>
        private bool isFirstTime = true;

        /// <summary>
        /// Defines m_func.
        /// </summary>
        private int m_func = -1;

        /// <summary>
        /// Defines m_action.
        /// </summary>
        private int m_action = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControl1"/> class.
        /// </summary>
        public UserControl1()
        {
            // InitializeComponent must run first, because everything below reads or rewrites
            // controls it creates, such as grid4, grid2, the dgDetail columns and the keypad
            // buttons.
            this.InitializeComponent();

            try
            {
                string strApiLoader = Prop.AppGlobalRootPath + "TCoreRelease\\Components\\ApiLoader.dll";
                // ApiLoader.dll is preferred; ApiLoader64.dll is checked only when the first file
                // is absent.
                if (!File.Exists(strApiLoader))
                {
                    strApiLoader = Prop.AppGlobalRootPath + "TCoreRelease\\Components\\ApiLoader64.dll";
                }

                // If neither file exists, nothing is logged and ApiLoader_is_ready keeps whatever
                // value it already had.
                if (File.Exists(strApiLoader))
                {
                    string a = FileVersionInfo.GetVersionInfo(strApiLoader).FileVersion;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "ApiLoader.dll version=" + a });
                    Version ver_valid = new Version("1.0.0.20");
                    Version ver_dll = new Version(a);
                    if (ver_valid > ver_dll)
                    {
                        ApiLoader_is_ready = false;
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "ApiLoader.dll version=" + a + " is less than 1.0.0.20" });
                    }
                }
            }
            catch(Exception ex)
            {
            }

            // A stored setting of "1" shows the tab strip and moves grid1 down by 25 pixels so
            // that it sits below the tabs. Any other value leaves both controls as they are.
            if(Func.GetAppGlobalPermanentData("FutureMarginTransfer_Function", "0", false) == "1")
            {
                this.tabControl.Visibility = Visibility.Visible;
                this.grid1.Margin = new Thickness(0, 25, 0, 0);
            }

            // For the en-US culture the label grid is rebuilt from a compact width list of seven
            // tokens. "Auto" gives GridLength.Auto, a token containing '*' gives a star width
            // ("100*" gives 100 star), and any other token is parsed as pixels ("0" gives a
            // zero-width column).
            if (Func.GetAppGlobalPermanentData("AppCulture", "", false).ToString().CompareTo("en-US") == 0)
            {
                this.grid4.ColumnDefinitions.Clear();
                string[] widths = "Auto,100*,0,Auto,100*,0,Auto".Split(',');
                for (int i = 0; i < widths.Length; i++)
                {
                    ColumnDefinition colDef = new ColumnDefinition();
                    if (widths[i] == "Auto")
                    {
                        colDef.Width = GridLength.Auto;
                    }
                    else if (widths[i].IndexOf('*') >= 0)
                    {
                        // Only the '*' is removed, so the rest must be an integer for int.Parse;
                        // "100*" yields 100.
                        string strWidth = widths[i].Replace("*", "");
                        colDef.Width = new GridLength(int.Parse(strWidth), GridUnitType.Star);
                    }
                    else
                    {
                        colDef.Width = new GridLength(int.Parse(widths[i]), GridUnitType.Pixel);
                    }

                    this.grid4.ColumnDefinitions.Add(colDef);
                }

                // Setting Width to NaN makes the button size to its content (Auto in WPF).
                // Clearing the label margin lets the English text start at the column edge.
                this.lbQueryBank.Margin = new Thickness(0, 0, 0, 0);
                this.btnModifyPassword.Width = double.NaN;

                // Up to seven leading children of grid2 that are Grids get a two-column layout: a
                // 60-star label column and a fixed 195-pixel input column. Children in that range
                // that are not Grids are skipped, not replaced.
                for (int i = 0; i < 7 && i < this.grid2.Children.Count; i++)
                {
                    Grid g = this.grid2.Children[i] as Grid;
                    if (g != null)
                    {
                        g.ColumnDefinitions.Clear();
                        ColumnDefinition colDef1 = new ColumnDefinition();
                        colDef1.Width = new GridLength(60, GridUnitType.Star);
                        g.ColumnDefinitions.Add(colDef1);
                        ColumnDefinition colDef2 = new ColumnDefinition();
                        colDef2.Width = new GridLength(195, GridUnitType.Pixel);
                        g.ColumnDefinitions.Add(colDef2);
                    }
                }
            }

            // Labels come from GetResourceString, which returns the given fallback text when the
            // key is not found or its value is empty. This keeps every label filled even without a
            // resource dictionary.
            this.lbFutAccount.Content = this.GetResourceString("FutureMarginTransfer.k01", "交易帳號");
            this.lbBankAccount.Content = this.GetResourceString("FutureMarginTransfer.k02", "選擇銀行");
            this.lbMarginPassword.Content = this.GetResourceString("FutureMarginTransfer.k03", "資金密碼");
            this.lbBankPassword.Content = this.GetResourceString("FutureMarginTransfer.k04", "銀行密碼");
            this.lbAmount.Content = this.GetResourceString("FutureMarginTransfer.k05", "轉帳金額");
            this.lbCurrency.Content = this.GetResourceString("FutureMarginTransfer.k06", "選擇幣別");
            this.btnFutureToBank.Content = this.GetResourceString("FutureMarginTransfer.k08", "期貨轉銀行");
            this.btnBankToFuture.Content = this.GetResourceString("FutureMarginTransfer.k09", "銀行轉期貨");
            this.lbQueryFuture.Content = GetResourceString("FutureMarginTransfer.k35", "期貨餘額");
            this.lbQueryBank.Content = GetResourceString("FutureMarginTransfer.k36", "銀行餘額");
            // The query buttons show find.png only when the file exists in the dictionaries folder
            // and GetBitmapImage produced a source; otherwise they fall back to the k10 text.
            Image img = new Image();
            if (System.IO.File.Exists(I4Framework.Prop.AppDictionariesAPath + "Images\\find.png"))
            {
                img.Source = I4Framework.Func.GetBitmapImage(this, "find.png", true, true);
            }

            if (img.Source != null)
            {
                this.btnQueryFuture.Content = img;
            }
            else
            {
                this.btnQueryFuture.Content = this.GetResourceString("FutureMarginTransfer.k10", "查詢");
            }

            // A new Image is needed because the first one is already the content of
            // btnQueryFuture, and a WPF element can have only one visual parent.
            img = new Image();
            if (System.IO.File.Exists(I4Framework.Prop.AppDictionariesAPath + "Images\\find.png"))
            {
                img.Source = I4Framework.Func.GetBitmapImage(this, "find.png", true, true);
            }

            if (img.Source != null)
            {
                this.btnQueryBank.Content = img;
            }
            else
            {
                this.btnQueryBank.Content = this.GetResourceString("FutureMarginTransfer.k10", "查詢");
            }

            this.tbMarginAmount.Text = this.GetResourceString("FutureMarginTransfer.k11", "點擊查詢");
            this.btnModifyPassword.Content = this.GetResourceString("FutureMarginTransfer.Window1.k02", "修改資金密碼");
            this.lbTransferDetail.Content = this.GetResourceString("FutureMarginTransfer.k13", "轉帳記錄");
            this.btnQueryTransfer.Content = this.GetResourceString("FutureMarginTransfer.k14", "重新查詢");

            // Headers are assigned by column index 0 to 6, so dgDetail must declare at least seven
            // columns in this order; reordering the columns would mislabel them.
            this.dgDetail.Columns[0].Header = this.GetResourceString("FutureMarginTransfer.k15", "銀行簡稱");
            this.dgDetail.Columns[1].Header = this.GetResourceString("FutureMarginTransfer.k16", "操作時間");
            this.dgDetail.Columns[2].Header = this.GetResourceString("FutureMarginTransfer.k17", "類別");
            this.dgDetail.Columns[3].Header = this.GetResourceString("FutureMarginTransfer.k18", "金額");
            this.dgDetail.Columns[4].Header = this.GetResourceString("FutureMarginTransfer.Currency", "幣別");
            this.dgDetail.Columns[5].Header = this.GetResourceString("FutureMarginTransfer.k19", "狀態");
            this.dgDetail.Columns[6].Header = this.GetResourceString("FutureMarginTransfer.k20", "結果");

            // The query option and btnQuery both join two resource strings ('query' and 'bank
            // balance') through Func.GetResource rather than GetResourceString, so their fallback
            // handling is whatever that framework call does.
            this.comboBoxItem_query.Content = I4Framework.Func.GetResource("FutureMarginTransfer.Query", "查询") + I4Framework.Func.GetResource("FutureMarginTransfer.k36", "银行余额").ToString();

            this.btnQuery.Content = I4Framework.Func.GetResource("FutureMarginTransfer.Query", "查询") + I4Framework.Func.GetResource("FutureMarginTransfer.k36", "银行余额").ToString();

            // 設定靠下
            this.popUpKeyNum.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            // 除了主框架，其他有顯示數字鍵盤Popup的PasswordBox都要註冊此事件
            this.pbMarginPassword.MouseEnter += new MouseEventHandler(pbMarginPassword_MouseEnter);
            this.pbMarginPassword.MouseLeave += new MouseEventHandler(pbMarginPassword_MouseLeave);

            // The bank password box gets the same enter/leave pair as the margin box. These
            // handlers set IsMarginPasswordEnter and IsBankPasswordEnter, which the 300 ms close
            // timers check before hiding the keypad.
            this.pbBankPassword.MouseEnter += new MouseEventHandler(pbBankPassword_MouseEnter);
            this.pbBankPassword.MouseLeave += new MouseEventHandler(pbBankPassword_MouseLeave);

            // The popup's own enter/leave handlers maintain IsKeyNumEnter. Moving the pointer from
            // a password box onto the keypad therefore does not close it when the box's close
            // timer fires.
            this.popUpKeyNum.MouseEnter += new MouseEventHandler(popUpKeyNum_MouseEnter);
            this.popUpKeyNum.MouseLeave += new MouseEventHandler(popUpKeyNum_MouseLeave);

            // listBtnNums holds the digit buttons in grid order. Random writes a shuffled digit
            // into entries 0 to 9 by index, so this list needs at least ten buttons.
            this.listBtnNums.Add(this.btnR1C1);
            this.listBtnNums.Add(this.btnR1C2);
            this.listBtnNums.Add(this.btnR1C3);
            this.listBtnNums.Add(this.btnR2C1);
            this.listBtnNums.Add(this.btnR2C2);
            this.listBtnNums.Add(this.btnR2C3);
            this.listBtnNums.Add(this.btnR3C1);
            this.listBtnNums.Add(this.btnR3C2);
            this.listBtnNums.Add(this.btnR3C3);
            this.listBtnNums.Add(this.btnR4C1);

            // The last two keypad buttons keep fixed labels and are not shuffled. Their click
            // handlers remove the last character and clear the password, respectively.
            this.btnR4C2.Content = "←";
            this.btnR4C3.Content = "清除";

            // A preset TransferFuBrokerID fills tbBrokerID and locks it. The BankID that
            // TransferInOut sends for internal transfers and the FuBrokerID that DoQueryBank sends
            // then come from this setting.
            string BrokerID_readonly = Func.GetAppGlobalPermanentData("TransferFuBrokerID", "", false).Trim();
            if(!string.IsNullOrEmpty(BrokerID_readonly))
            {
                this.tbBrokerID.Text = BrokerID_readonly;
                this.tbBrokerID.IsEnabled = false;
            }
        }

        /// <summary>
        /// TryFindResource searches this element, its ancestors and then the application resources.
        /// The method returns defaultVal when nothing is found or the found value's text is empty;
        /// a non-string resource is returned as its ToString() text.
        /// </summary>
        private string GetResourceString(string key, string defaultVal)
        {
            object o = this.TryFindResource(key);
            if (o == null || o.ToString() == "")
            {
                return defaultVal;
            }

            return o.ToString();
        }

        /// <summary>
        /// One row of the transfer-record grid. Each setter compares with the stored value and
        /// raises PropertyChanged only on a real change, so bound cells refresh without redundant
        /// notifications. Rows are built with the eight-argument constructor in the BANKTRANSFER
        /// case of TradeAPI_OnAccountUpdate and added to the static bankInOutDataList.
        /// </summary>
        public class BankInOutData : INotifyPropertyChanged
        {
            /// <summary>
            /// Defines _BankName.
            /// </summary>
            private string _BankName;

            /// <summary>
            /// Defines _OPTime.
            /// </summary>
            private long _OPTime;

            /// <summary>
            /// Defines _OPTimeS.
            /// </summary>
            private string _OPTimeS;

            /// <summary>
            /// Defines _Kind.
            /// </summary>
            private string _Kind;

            /// <summary>
            /// Defines _Amount.
            /// </summary>
            private string _Amount;

            /// <summary>
            /// Defines _State.
            /// </summary>
            private string _State;

            /// <summary>
            /// Defines _Result.
            /// </summary>
            private string _Result;

            /// <summary>
            /// Defines _Currency.
            /// </summary>
            private string _Currency;

            /// <summary>
            /// Defines PropertyChanged.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets or sets the RowTitle.
            /// </summary>
            public string RowTitle { get { return ""; } set { } }

            /// <summary>
            /// Gets or sets the BankName.
            /// </summary>
            public string BankName
            {
                get { return this._BankName; }
                set
                {
                    if (this._BankName == value)
                    {
                        return;
                    }

                    this._BankName = value;
                    this.Notify("BankName");
                }
            }

            /// <summary>
            /// Gets or sets the OPTime.
            /// </summary>
            public long OPTime
            {
                get { return this._OPTime; }
                set
                {
                    if (this._OPTime == value)
                    {
                        return;
                    }

                    this._OPTime = value;
                    this.Notify("OPTime");
                }
            }

            /// <summary>
            /// Gets or sets the OPTimeS.
            /// </summary>
            public string OPTimeS
            {
                get { return this._OPTimeS; }
                set
                {
                    if (this._OPTimeS == value)
                    {
                        return;
                    }

                    this._OPTimeS = value;
                    this.Notify("OPTimeS");
                }
            }

            /// <summary>
            /// Gets or sets the Kind.
            /// </summary>
            public string Kind
            {
                get { return this._Kind; }
                set
                {
                    if (this._Kind == value)
                    {
                        return;
                    }

                    this._Kind = value;
                    this.Notify("Kind");
                }
            }

            /// <summary>
            /// Gets or sets the Amount.
            /// </summary>
            public string Amount
            {
                get { return this._Amount; }
                set
                {
                    if (this._Amount == value)
                    {
                        return;
                    }

                    this._Amount = value;
                    this.Notify("Amount");
                    // AmountString is computed from Amount and has no field of its own, so it must
                    // be notified here for its bound cell to refresh when Amount changes.
                    this.Notify("AmountString");
                }
            }

            /// <summary>
            /// Gets the AmountString.
            /// </summary>
            public string AmountString
            {
                get
                {
                    // Amount holds a plain decimal string such as "1234.5". Parsing uses the
                    // current culture. Text that fails to parse leaves amt at 0, so the cell shows
                    // 0.00 instead of throwing. Under en-US, "1234.5" is shown as "1,234.50".
                    decimal amt;
                    decimal.TryParse(Amount, out amt);
                    return amt.ToString("N2");
                }
            }

            /// <summary>
            /// Gets or sets the State.
            /// </summary>
            public string State
            {
                get { return this._State; }
                set
                {
                    if (this._State == value)
                    {
                        return;
                    }

                    this._State = value;
                    this.Notify("State");
                }
            }

            /// <summary>
            /// Gets or sets the Result.
            /// </summary>
            public string Result
            {
                get { return this._Result; }
                set
                {
                    if (this._Result == value)
                    {
                        return;
                    }

                    this._Result = value;
                    this.Notify("Result");
                }
            }

            /// <summary>
            /// Gets or sets the Currency.
            /// </summary>
            public string Currency
            {
                get { return this._Currency; }
                set
                {
                    if (this._Currency == value)
                    {
                        return;
                    }

                    this._Currency = value;
                    this.Notify("Currency");
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="BankInOutData"/> class.
            /// </summary>
            public BankInOutData()
            {
                // _Currency is not assigned here and stays null, while the other string fields
                // start empty.
                this._BankName = "";
                this._OPTime = 0;
                this._OPTimeS = "";
                this._Kind = "";
                this._Amount = "";
                this._State = "";
                this._Result = "";
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="BankInOutData"/> class.
            /// </summary>
            /// <param name="BankName">The BankName<see cref="string"/>.</param>
            /// <param name="OPTime">The OPTime<see cref="long"/>.</param>
            /// <param name="OPTimeS">The OPTimeS<see cref="string"/>.</param>
            /// <param name="Kind">The Kind<see cref="string"/>.</param>
            /// <param name="Amount">The Amount<see cref="string"/>.</param>
            /// <param name="State">The State<see cref="string"/>.</param>
            /// <param name="Result">The Result<see cref="string"/>.</param>
            /// <param name="currency">The currency<see cref="string"/>.</param>
            public BankInOutData(string BankName, long OPTime, string OPTimeS, string Kind, string Amount, string State, string Result, string currency)
            {
                // Fields are written directly, bypassing the setters, so no PropertyChanged is
                // raised while a row is built, before any binding exists.
                this._BankName = BankName;
                this._OPTime = OPTime;
                this._OPTimeS = OPTimeS;
                this._Kind = Kind;
                this._Amount = Amount;
                this._State = State;
                this._Result = Result;
                this._Currency = currency;
            }

            /// <summary>
            /// The Notify.
            /// </summary>
            /// <param name="propName">The propName<see cref="string"/>.</param>
            protected void Notify(string propName)
            {
                // Raising is skipped when no binding has subscribed to PropertyChanged.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }
        }

        /// <summary>
        /// The SetDllDirectory.
        /// </summary>
        /// <param name="lpPathName">The lpPathName<see cref="string"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "SetDllDirectory")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetDllDirectory([MarshalAs(UnmanagedType.LPTStr)] string lpPathName);

        /// <summary>
        /// The LoadApi.
        /// </summary>
        /// <param name="TCorePath">The TCorePath<see cref="string"/>.</param>
        /// <param name="DllName">The DllName<see cref="string"/>.</param>
        /// <returns>The <see cref="IDispatch"/>.</returns>
        [DllImport("ApiLoader64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "LoadApi")]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        /// <summary>
        /// Import of the loader's release entry point, bound to ApiLoader64.dll in the same way as
        /// LoadApi, so it resolves through the same DLL search path.
        /// </summary>
        [DllImport("ApiLoader64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "FreeApiLib")]
        private static extern void FreeApiLib();

        /// <summary>
        /// Minimal COM declaration with the standard IDispatch interface ID, used as the return
        /// type of LoadApi. The shown code calls none of its methods; the Get*Item factories cast
        /// the returned object straight to the wanted data interface, which makes the runtime query
        /// the COM object for that interface.
        /// </summary>
        [ComImport]
        [Guid("00020400-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDispatch
        {
            int GetTypeInfoCount();

            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo([In, MarshalAs(UnmanagedType.U4)] int iTInfo, [In, MarshalAs(UnmanagedType.U4)] int lcid);

            void GetIDsOfNames([In] ref Guid riid, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszNames, [In, MarshalAs(UnmanagedType.U4)] int cNames, [In, MarshalAs(UnmanagedType.U4)] int lcid, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)] int[] rgDispId);
        }

        /// <summary>
        /// The GetAccountItem.
        /// </summary>
        /// <returns>The <see cref="ADIAccount"/>.</returns>
        public static ADIAccount GetAccountItem()
        {
            // When ApiLoader_is_ready is true, the load runs on a new thread and the caller blocks
            // on Join, so value has been written through the closure before the null check below.
            // The path needs the executable from GetTCoreExeFilepath and ApiLoader64.dll in its
            // Components folder. SetDllDirectory puts that folder on the process-wide DLL search
            // path before LoadApi is first called, so the P/Invoke can resolve ApiLoader64.dll
            // there. Any failure is logged and leaves value null.
            ADIAccount value = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + "\\Components");
                                IDispatch dispatch = LoadApi(fi.DirectoryName, "TCore.TradeDataAccount.1");
                                value = (ADIAccount)dispatch;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });

                t.Start();
                t.Join();
            }

            // Fallback: create the COM class by its CLSID. The debug line is written only when the
            // loader path was tried and produced nothing. Exceptions from GetTypeFromCLSID or
            // CreateInstance are not caught here and reach the caller, which is
            // TradeAPI_OnAccountUpdate.
            if (value == null)
            {
                Guid guid = new Guid("758B63D4-D8C9-492B-AB2B-A1014AAC1FA3");
                value = (ADIAccount)Activator.CreateInstance(Marshal.GetTypeFromCLSID(guid));

                if (ApiLoader_is_ready) { Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { "[GetAccountItem] new api" }); }
            }

            return value;
        }

        /// <summary>
        /// The GetMarginItem.
        /// </summary>
        /// <returns>The <see cref="ADIMargin"/>.</returns>
        public static ADIMargin GetMarginItem()
        {
            // Same two-stage creation as GetAccountItem, loading "TCore.TradeDataMarginItem.1"
            // through LoadApi. TradeAPI_OnAccountUpdate calls this once per item in both the
            // MARGIN_LIST and MARGIN cases, so each item costs a thread start and join when the
            // loader is enabled.
            ADIMargin value = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + "\\Components");
                                IDispatch dispatch = LoadApi(fi.DirectoryName, "TCore.TradeDataMarginItem.1");
                                value = (ADIMargin)dispatch;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });

                t.Start();
                t.Join();
            }

            // CLSID fallback for the margin item, used whenever the loader is disabled, no
            // executable path was found, or LoadApi failed or returned null.
            if (value == null)
            {
                Guid guid = new Guid("000F4D92-9D84-4B59-AFEF-8EBCDE144D36");
                value = (ADIMargin)Activator.CreateInstance(Marshal.GetTypeFromCLSID(guid));

                if (ApiLoader_is_ready) { Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { "[GetMarginItem] new api" }); }
            }

            return value;
        }

        /// <summary>
        /// The GetBankItem.
        /// </summary>
        /// <returns>The <see cref="adiBankItem"/>.</returns>
        public static adiBankItem GetBankItem()
        {
            // Same pattern for bank items, loading "TCore.BankItem.1". The BANK case keeps each
            // returned object in dict_BankData, so every call must yield a distinct object.
            adiBankItem value = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + "\\Components");
                                IDispatch dispatch = LoadApi(fi.DirectoryName, "TCore.BankItem.1");
                                value = (adiBankItem)dispatch;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });

                t.Start();
                t.Join();
            }

            // CLSID fallback for bank items, with the same logging rule as the other factories.
            if (value == null)
            {
                Guid guid = new Guid("5782D96A-C1EB-4B76-B890-3BB7830A71D4");
                value = (adiBankItem)Activator.CreateInstance(Marshal.GetTypeFromCLSID(guid));

                if (ApiLoader_is_ready) { Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { "[GetBankItem] new api" }); }
            }

            return value;
        }

        /// <summary>
        /// The GetBankTransferItem.
        /// </summary>
        /// <returns>The <see cref="adiBankTransfer"/>.</returns>
        public static adiBankTransfer GetBankTransferItem()
        {
            // Same pattern for transfer-record items, loading "TCore.BankTransfer.1". These
            // objects are read once in the BANKTRANSFER case and copied into BankInOutData rows.
            adiBankTransfer value = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + "\\Components");
                                IDispatch dispatch = LoadApi(fi.DirectoryName, "TCore.BankTransfer.1");
                                value = (adiBankTransfer)dispatch;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });

                t.Start();
                t.Join();
            }

            // CLSID fallback for transfer-record items.
            if (value == null)
            {
                Guid guid = new Guid("89EE20A3-4802-4733-924D-477994292BC3");
                value = (adiBankTransfer)Activator.CreateInstance(Marshal.GetTypeFromCLSID(guid));

                if (ApiLoader_is_ready) { Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { "[GetBankTransferItem] new api" }); }
            }

            return value;
        }

        /// <summary>
        /// The GetBankFutTransferItem.
        /// </summary>
        /// <returns>The <see cref="nopBankFutTransfer"/>.</returns>
        public static nopBankFutTransfer GetBankFutTransferItem()
        {
            // Same pattern for the outgoing transfer request object, loading
            // "TCore.BankFutTransfer.1". Transfer and TransferInOut fill its fields and pass it to
            // TradeAPI.NewBankFutTransfer.
            nopBankFutTransfer value = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                            {
                                SetDllDirectory(fi.DirectoryName + "\\Components");
                                IDispatch dispatch = LoadApi(fi.DirectoryName, "TCore.BankFutTransfer.1");
                                value = (nopBankFutTransfer)dispatch;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });

                t.Start();
                t.Join();
            }

            // CLSID fallback for the outgoing transfer request object.
            if (value == null)
            {
                Guid guid = new Guid("26513241-B185-4848-BB11-74A81195C5E0");
                value = (nopBankFutTransfer)Activator.CreateInstance(Marshal.GetTypeFromCLSID(guid));

                if (ApiLoader_is_ready) { Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { "[GetBankFutTransferItem] new api" }); }
            }

            return value;
        }

        /// <summary>
        /// The GetTCoreExeFilepath.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public static string GetTCoreExeFilepath()
        {
            // Any exception during the lookup is logged, and the current cached value, possibly
            // empty, is returned.
            try
            {
                // tcore_exefile is static and caches the result across calls and instances. Only
                // an empty value triggers the lookup, so a lookup that ends with no file is
                // repeated on every call.
                if (string.IsNullOrEmpty(tcore_exefile))
                {
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    // In a SIM session the system name gets a "_SIM" suffix, so "ABC" is looked up
                    // as "ABC_SIM" and the simulated and live installs are found under separate
                    // registry keys.
                    if (Func.GetAppGlobalPermanentData("SessionType", "", false) == "SIM")
                    {
                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM";
                    }

                    // Registry.GetValue returns null when the key does not exist, and returns the
                    // given default "" when the key exists without a TCore value. Only null moves
                    // on to the WOW6432Node view, where 32-bit software registers on 64-bit
                    // Windows.
                    object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                    if (o != null)
                    {
                        tcore_exefile = o.ToString();
                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { @"[GetTCoreExeFilepath] HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName });
                    }
                    else
                    {
                        o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName, "TCore", "");
                        if (o != null)
                        {
                            tcore_exefile = o.ToString();
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { @"[GetTCoreExeFilepath] HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName });
                        }
                    }

                    // Fallback order when the registry gave nothing: TCore.exe under
                    // AppGlobalRootPath\TCoreRelease, then TCore64.exe there. A registry path
                    // whose file does not exist skips the TCore.exe step and is replaced directly
                    // by the TCore64.exe path. If that file does not exist either, the result
                    // becomes empty.
                    if (string.IsNullOrEmpty(tcore_exefile))
                    {
                        tcore_exefile = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                    }

                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";
                    }

                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = "";
                    }

                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { "[GetTCoreExeFilepath] tcore_exefile=" + tcore_exefile });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return tcore_exefile;
        }

        /// <summary>
        /// The UserControl_Loaded.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // bankInOutDataList is static, so it is emptied on every load; otherwise rows from an
            // earlier instance would show in this grid.
            bankInOutDataList.Clear();
            this.dgDetail.UpdateLayout();

            // TradeAPI is static and shared across instances. InitTradeAPI is started on a
            // background thread only while it is still null, so later loads reuse the existing
            // instance.
            if (TradeAPI == null)
            {
                new Thread(new ThreadStart(this.InitTradeAPI)).Start();
            }

            // Both double-click-to-maximize flags are turned off once this control has loaded.
            I4Framework.Prop.IsDoubleClickToMaximize = false;
            CommonControl.MainControl.IsDoubleClickToMaximize = false;
        }

        /// <summary>
        /// The TradeAPI_OnCommandMsg.
        /// </summary>
        /// <param name="MsgType">The MsgType<see cref="int"/>.</param>
        /// <param name="MsgCode">The MsgCode<see cref="int"/>.</param>
        /// <param name="MsgString">The MsgString<see cref="string"/>.</param>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only INFO-type messages are handled. A disconnect clears the account and bank lists,
            // the cached bank balances, the currencies and both password boxes. A connect is only
            // logged.
            if (MsgType == (int)DATA_SYSTEMSTATE_TYPE.SYSTEM_DATA_STATE_TYPE_INFO)
            {
                if (MsgCode == (int)SYSTEM_DATA_STATE_CODE.SYSTEM_DATA_STATE_CODE_ENV_DISCONNECT)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnCommandMsg] Disconnected" });
                    this.btnQueryFuture.IsEnabled = false;
                    try
                    {
                        // The clearing is queued at ContextIdle with BeginInvoke, so it runs later
                        // on the UI thread and this handler returns without waiting.
                        // btnQueryFuture is re-enabled both at the end of the queued work and
                        // right after queuing. dict_MarginData, dict_Currency, dict_Currency2 and
                        // dict_BankidAndBankName are not touched here.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                        {
                            try
                            {
                                this.cbFutAccount.Items.Clear();
                                dict_AcctData.Clear();
                                this.cbBankAccount.Items.Clear();
                                dict_BankData.Clear();
                                this.pbMarginPassword.Clear();
                                this.pbBankPassword.Clear();
                                this.dict_BankBalance.Clear();
                                this.tbMarginAmount.Text = GetResourceString("FutureMarginTransfer.k11", "點擊查詢");
                                this.cbCurrency.Items.Clear();
                                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnCommandMsg] Disconnected dict_AcctData clear" });
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }

                            this.btnQueryFuture.IsEnabled = true;
                        });
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                    this.btnQueryFuture.IsEnabled = true;
                }
                else if (MsgCode == (int)SYSTEM_DATA_STATE_CODE.SYSTEM_DATA_STATE_CODE_ENV_CONNECTED)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnCommandMsg] Connected" });
                }
            }
        }

        /// <summary>
        /// The GetMaskAccount.
        /// </summary>
        /// <param name="strAccount">The strAccount<see cref="string"/>.</param>
        /// <param name="nShow">The nShow<see cref="int"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private string GetMaskAccount(string strAccount, int nShow)
        {
            // 遮蔽前面，只顯示末4碼
            string str = strAccount;
            // All but the last four characters become '*', and the result is then cut to its last
            // 14 characters. "1234567890" becomes "******7890". A 20-character account becomes 16
            // stars plus its last four, then is cut to 10 stars plus those four. Accounts of four
            // or fewer characters are returned unchanged.
            if(strAccount.Length > 4)
            {
                string a = "";
                for (int i = 0; i < strAccount.Length - 4; i++)
                    a += "*";
                string b = strAccount.Substring(strAccount.Length - 4, 4);
                str = a + b;
            }

            // 最多顯示最後14碼
            if (str.Length > 14)
            {
                str = str.Substring(str.Length - 14);
            }

            return str;
        }

        /// <summary>
        /// The UtcToLocal.
        /// </summary>
        /// <param name="idate">The idate<see cref="int"/>.</param>
        /// <param name="itime">The itime<see cref="int"/>.</param>
        /// <returns>The <see cref="DateTime"/>.</returns>
        private static DateTime UtcToLocal(int idate, int itime)
        {
            // Splits two packed integers: idate as yyyymmdd and itime as hhmmss. For example,
            // itime 93005 gives hour 9, minute 30, second 5. The new DateTime has unspecified
            // kind, which ToLocalTime treats as UTC. An out-of-range part, such as itime 250000,
            // makes the constructor throw; the error is logged and the default DateTime value is
            // returned.
            DateTime result = new DateTime();
            try
            {
                int y = idate / 10000;
                int m = (idate % 10000) / 100;
                int d = (idate % 100);
                int hh = itime / 10000;
                int mm = (itime % 10000) / 100;
                int ss = (itime % 100);
                DateTime dt_utc = new DateTime(y, m, d, hh, mm, ss);
                result = dt_utc.ToLocalTime();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "MainControl", new string[] { ex.StackTrace });
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, "UtcToLocal:", new string[] { idate.ToString() + "Time:" + itime.ToString() });
            }

            return result;
        }

        /// <summary>
        /// The TradeAPI_OnAccountUpdate.
        /// </summary>
        /// <param name="dataType">The dataType<see cref="int"/>.</param>
        /// <param name="AccMask">The AccMask<see cref="string"/>.</param>
        /// <param name="itemCount">The itemCount<see cref="int"/>.</param>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // dataType selects what kind of items to read. Each handled case pulls itemCount items
            // by index with TradeAPI.GetAccountData into a fresh COM object from the matching
            // factory. Cases that touch controls run through Dispatcher.Invoke, which blocks this
            // caller until the UI thread has finished them. MARGIN_LIST and MARGIN read items on
            // the calling thread. AccMask has the form BrokerID-Account. Exceptions are logged and
            // not rethrown.
            int ret = 0;
            try
            {
                switch (dataType)
                {
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount + " AccMask=" + AccMask });
                            // The account list is rebuilt from scratch. The bank combo and
                            // dict_BankData are cleared along with it, so bank entries come back
                            // only through a later BANK update for the selected account.
                            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                try
                                {
                                    this.cbBankAccount.Items.Clear();
                                    dict_BankData.Clear();
                                    this.cbFutAccount.Items.Clear();
                                    dict_AcctData.Clear();
                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] dict_AcctData clear" });
                                    for (int i = 0; i < itemCount; i++)
                                    {
                                        // A new object is created for every index because
                                        // dict_AcctData keeps the reference. Reusing one object
                                        // would leave every key pointing at the last item read.
                                        ADIAccount item = GetAccountItem();
                                        ret = TradeAPI.GetAccountData(dataType, i, "", item);
                                        // Only a return value of 1 is accepted. The combo text and
                                        // the dict_AcctData key are the same string: BrokerName, a
                                        // space, Account, '-', AccountName, e.g. "BrokerX
                                        // 12345-Name". Two accounts producing the same text both
                                        // appear in the combo, but the later item replaces the
                                        // earlier one in the dictionary.
                                        if (ret == 1)
                                        {
                                            string key = item.BrokerName + " " + item.Account + "-" + item.AccountName;
                                            this.cbFutAccount.Items.Add(key);
                                            dict_AcctData[key] = (adiAccountItem)item;
                                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] key=" + key + " BrokerID=" + item.BrokerID + " Account=" + item.Account });
                                        }
                                    }
                                    // Clearing the items has reset the selection, so the first
                                    // account is selected whenever the rebuilt list is not empty.
                                    if (this.cbFutAccount.Items.Count > 0 && this.cbFutAccount.SelectedIndex < 0)
                                    {
                                        this.cbFutAccount.SelectedIndex = 0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            });
                        }

                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN_LIST:
                        // Collects the distinct CurrencyToSystem values of the margin items per
                        // AccMask. comboAccount_SelectionChanged later fills cbCurrency from this
                        // list in FUNCTION.F1. Nothing in this control clears these lists, so
                        // currencies from earlier updates remain. The GetAccountData result is not
                        // checked in this case.
                        if (!dict_Currency2.ContainsKey(AccMask))
                        {
                            dict_Currency2[AccMask] = new List<string>();
                        }
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIMargin item = GetMarginItem();
                            TradeAPI.GetAccountData(dataType, i, AccMask, item);
                            string cur = item.CurrencyToSystem;
                            if (!dict_Currency2[AccMask].Contains(cur))
                            {
                                dict_Currency2[AccMask].Add(cur);
                            }
                        }
                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_BANK:
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] ....................ADT_BANK itemCount=" + itemCount + " AccMask=" + AccMask });
                            // An empty bank list returns before any UI work, so the bank combo
                            // stays as comboAccount_SelectionChanged left it, which is cleared.
                            if (itemCount < 1)
                            {
                                return;
                            }

                            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                try
                                {
                                    // An account is selected before its mask is built. With no
                                    // accounts, strAcctMask becomes "-" and matches only an
                                    // AccMask of "-".
                                    if (this.cbFutAccount.Items.Count > 0 && this.cbFutAccount.SelectedIndex < 0)
                                    {
                                        this.cbFutAccount.SelectedIndex = 0;
                                    }

                                    string strBrokerID = string.Empty;
                                    string strAccount = string.Empty;
                                    if (this.cbFutAccount.Items.Count > 0)
                                    {
                                        string key = this.cbFutAccount.SelectedItem.ToString();
                                        if (dict_AcctData.ContainsKey(key))
                                        {
                                            adiAccountItem Account = dict_AcctData[key];
                                            if (Account != null)
                                            {
                                                strBrokerID = Account.BrokerID;
                                                strAccount = Account.Account;
                                            }
                                        }
                                    }

                                    string strAcctMask = strBrokerID + "-" + strAccount;
                                    // Updates for any account other than the selected one are
                                    // dropped. With BrokerID "B1" and Account "A9" only AccMask
                                    // "B1-A9" is accepted, so a late reply for a previously
                                    // selected account cannot fill this account's bank list.
                                    if (strAcctMask != AccMask)
                                    {
                                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] {
                                            "[TradeAPI_OnAccountUpdate] Different AcctMask="+ strAcctMask});
                                        return;
                                    }

                                    for (int i = 0; i < itemCount; i++)
                                    {
                                        adiBankItem item = GetBankItem();
                                        ret = TradeAPI.GetAccountData(dataType, i, AccMask, item);
                                        if (ret != 1)
                                        {
                                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] {
                                            "[TradeAPI_OnAccountUpdate] GetBankData Ret="+ ret
                                            });
                                            continue;
                                        }

                                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] {
                                            "[TradeAPI_OnAccountUpdate] BankData index=" + i
                                            + " BankBalance=" + item.BankBalance
                                            + " BankBalanceTime=" + item.BankBalanceTime
                                            + " BankID=" + item.BankID
                                            + " BankName=" + item.BankName
                                            + " BankAccount=" + item.BankAccount
                                            + " Currency=" + item.Currency
                                            + " BankBrchID=" + item.BankBrchID
                                        });
                                        // Mode filter on BankID "Assign": FUNCTION.F0 skips such
                                        // entries and FUNCTION.F1 keeps only them. Any other
                                        // m_func, including the initial -1, keeps every entry.
                                        if (m_func == (int)FUNCTION.F0)
                                        {
                                            if (item.BankID == "Assign")
                                                continue;
                                        }
                                        else if (m_func == (int)FUNCTION.F1)
                                        {
                                            if (item.BankID != "Assign")
                                                continue;
                                        }

                                        // Assign_BANKACCOUNT and Assign_BANKBRCHID end up holding
                                        // the values of the last accepted item; TransferInOut
                                        // sends them as the bank side of a transfer.
                                        // dict_BankidAndBankName is static and only added to here.
                                        // It maps BankID to BankName for the record grid.
                                        Assign_BANKACCOUNT = item.BankAccount;
                                        Assign_BANKBRCHID = item.BankBrchID;
                                        dict_BankidAndBankName[item.BankID] = item.BankName;
                                        // The combo text and dict_BankData key is BankName plus
                                        // the masked account, e.g. "BankY ******7890". While that
                                        // key is already taken, show is raised and the key
                                        // rebuilt; the loop stops once show reaches the account
                                        // length. If the key is still taken then, the assignment
                                        // below replaces the earlier bank item under it.
                                        int show = 4;
                                        string strBankAccount = GetMaskAccount(item.BankAccount, show);
                                        string key = item.BankName + " " + strBankAccount;
                                        while (dict_BankData.ContainsKey(key) && show < item.BankAccount.Length)
                                        {
                                            show++;
                                            strBankAccount = GetMaskAccount(item.BankAccount, show);
                                            key = item.BankName + " " + strBankAccount;
                                        }

                                        dict_BankData[key] = item;
                                        // Balances are cached per account-and-bank pair under
                                        // "<account text>,<bank text>", and only non-negative
                                        // values are stored. comboBankAccount_SelectionChanged and
                                        // the branch below read this cache to show a balance again
                                        // without a new query.
                                        string key2 = this.cbFutAccount.SelectedItem.ToString();
                                        if (item.BankBalance >= 0)
                                        {
                                            dict_BankBalance[key2 + "," + key] = item.BankBalance;
                                        }

                                        // dict_Currency gets an entry for every key written to
                                        // dict_BankData, on the same code path, so
                                        // btnQueryTransfer_Click can index it for any bank in the
                                        // combo. Each list holds the distinct Currency values seen
                                        // for that key.
                                        if (!dict_Currency.ContainsKey(key))
                                        {
                                            dict_Currency[key] = new List<string>();
                                        }

                                        if (!dict_Currency[key].Contains(item.Currency))
                                        {
                                            dict_Currency[key].Add(item.Currency);
                                        }

                                        // IndexOf keeps a key that repeats within one update, or
                                        // across updates, from being added to the combo twice.
                                        if (this.cbBankAccount.Items.IndexOf(key) < 0)
                                        {
                                            this.cbBankAccount.Items.Add(key);
                                        }
                                    }

                                    // After the loop the first bank is selected if none is, and
                                    // the balance of the current selection is shown.
                                    if (this.cbBankAccount.SelectedIndex < 0)
                                    {
                                        this.cbBankAccount.SelectedIndex = 0;
                                    }

                                    if (this.cbBankAccount.SelectedItem != null)
                                    {
                                        string strFromBank = this.cbBankAccount.SelectedItem.ToString();
                                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] CurrentSelectedBank=" + strFromBank });
                                        if (dict_BankData.ContainsKey(strFromBank))
                                        {
                                            adiBankItem item = dict_BankData[strFromBank];
                                            if (item != null && item.BankBalance >= 0)
                                            {
                                                // BankBalance is scaled by 1,000,000 and formatted
                                                // with N2, so 1234567890 shows as "1,234.57".
                                                this.tbBankAmount.Text = item.BankBalance == long.MinValue ? "" : ((decimal)item.BankBalance / 1000000).ToString("N2");
                                                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] BankBalance=" + tbBankAmount.Text });
                                            }
                                        }
                                        else
                                        {
                                            // When the selected text is not a dict_BankData key,
                                            // the balance cached for this account and bank is
                                            // shown instead, if one was stored.
                                            try
                                            {
                                                string key2 = this.cbFutAccount.SelectedItem.ToString();
                                                long bankBalance;
                                                if (dict_BankBalance.TryGetValue(key2 + "," + strFromBank, out bankBalance) && bankBalance >= 0)
                                                {
                                                    this.tbBankAmount.Text = bankBalance == long.MinValue ? "" : ((decimal)bankBalance / 1000000).ToString("N2");
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] (之前查過儲存的數值) BankBalance=" + tbBankAmount.Text });
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            }
                                        }
                                    }                                    
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            });
                        }

                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN:
                        {
                            // Each margin item is stored under three keys: BrokerID-Account, and
                            // that key with CurrencyToSystem or with CurrencyToClient appended,
                            // e.g. "B1-A9", "B1-A9-USD" and "B1-A9-USD" again when both currencies
                            // match. With several items, the account-only key holds the last item,
                            // which btnModifyPassword_Click and the fallback in
                            // UpdateWithdrawQuota read.
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIMargin item = GetMarginItem();
                                if (TradeAPI.GetAccountData(dataType, i, AccMask, item) == 1)
                                {
                                    string key = item.BrokerID + "-" + item.Account;
                                    dict_MarginData[key] = item;
                                    key = item.BrokerID + "-" + item.Account + "-" + item.CurrencyToSystem;
                                    dict_MarginData[key] = item;

                                    key = item.BrokerID + "-" + item.Account + "-" + item.CurrencyToClient;
                                    dict_MarginData[key] = item;

                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] {
                                        "[TradeAPI_OnAccountUpdate] MarginData key="+ key
                                        + " WithdrawQuota=" + item.WithdrawQuota
                                        + " TransactTime=" + item.TransactTime});
                                }
                            }
                            // Refreshes the withdraw quota text and re-enables btnQueryFuture,
                            // which btnQueryFuture_Click left disabled while waiting for this
                            // reply.
                            UpdateWithdrawQuota();
                        }

                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_BANKTRANSFER:
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] ....................ADT_BANKTRANSFER itemCount=" + itemCount + " AccMask=" + AccMask });
                            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                try
                                {
                                    // The grid is detached and the shared list emptied before
                                    // refilling. The list is attached again after each row is
                                    // added below.
                                    this.dgDetail.ItemsSource = null;
                                    bankInOutDataList.Clear();
                                    string strBrokerID = string.Empty;
                                    string strAccount = string.Empty;
                                    string strBankID = string.Empty;
                                    string strBankAccount = string.Empty;
                                    string strCurrency = string.Empty;
                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 cbFutAccount.Items.Count=" + this.cbFutAccount.Items.Count });
                                    // The selected account and bank supply the values used to
                                    // filter records. If no bank is selected, strBankID,
                                    // strBankAccount and strCurrency stay empty.
                                    if (this.cbFutAccount.Items.Count > 0)
                                    {
                                        string key = this.cbFutAccount.SelectedItem.ToString();
                                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 key=" + key });
                                        if (dict_AcctData.ContainsKey(key))
                                        {
                                            adiAccountItem Account = dict_AcctData[key];
                                            if (Account != null)
                                            {
                                                strBrokerID = Account.BrokerID;
                                                strAccount = Account.Account;

                                                if (this.cbBankAccount.Items.Count > 0)
                                                {
                                                    string key2 = this.cbBankAccount.SelectedItem.ToString();
                                                    if (dict_BankData.ContainsKey(key2))
                                                    {
                                                        adiBankItem BankData = dict_BankData[key2];
                                                        if (BankData != null)
                                                        {
                                                            strBankID = BankData.BankID;
                                                            strBankAccount = BankData.BankAccount;
                                                            strCurrency = BankData.Currency;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 dict_AcctData no contain " + key });
                                        }
                                    }

                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 strBankID=" + strBankID + " strAccount=" + strAccount + " strBankID=" + strBankID + " strBankAccount=" + strBankAccount + " strCurrency=" + strCurrency });
                                    string strAcctMask = strBrokerID + "-" + strAccount;
                                    // Same account check as in the BANK case: a reply for another
                                    // account leaves the grid empty and returns.
                                    if (strAcctMask != AccMask)
                                    {
                                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 帳號不符合 strAcctMask=" + strAcctMask + " AccMask=" + AccMask });
                                        return;
                                    }

                                    for (int i = 0; i < itemCount; i++)
                                    {
                                        adiBankTransfer item = GetBankTransferItem();
                                        ret = TradeAPI.GetAccountData(dataType, i, AccMask, item);
                                        if (ret != 1)
                                        {
                                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] nRet=" + ret });
                                        }
                                        else
                                        {
                                            // FUNCTION.F0 keeps only non-"Assign" records whose
                                            // broker, account, bank ID and bank account all match
                                            // the current selections. FUNCTION.F1 keeps only
                                            // "Assign" records of the selected account, whatever
                                            // the bank. Any other m_func keeps every record that
                                            // was read.
                                            if (m_func == (int)FUNCTION.F0)
                                            {
                                                if (item.BankID == "Assign")
                                                    continue;
                                                if (strBrokerID != item.BrokerID
                                                    || strAccount != item.Account
                                                    || strBankID != item.BankID
                                                    || strBankAccount != item.BankAccount)
                                                {
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 (轉帳)帳號過滤掉了 strBrokerID=" + strBrokerID + " transfer.BrokerID=" + item.BrokerID });
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 (轉帳)帳號過滤掉了 strAccount=" + strAccount + " transfer.Account=" + item.Account });
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 (轉帳)帳號過滤掉了 strBankID=" + strBankID + " transfer.BankID=" + item.BankID });
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 (轉帳)帳號過滤掉了 strBankAccount=" + strBankAccount + " transfer.BankAccount=" + item.BankAccount });
                                                    continue;
                                                }
                                            }
                                            else if (m_func == (int)FUNCTION.F1)
                                            {
                                                // 過濾不是劃撥，同時也不是自己帳號的記錄
                                                if (item.BankID != "Assign")
                                                    continue;

                                                if (strBrokerID != item.BrokerID
                                                    || strAccount != item.Account)
                                                {
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 (劃撥)帳號過滤掉了 strBrokerID=" + strBrokerID + " transfer.BrokerID=" + item.BrokerID });
                                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAPI_OnAccountUpdate] 13 (劃撥)帳號過滤掉了 strAccount=" + strAccount + " transfer.Account=" + item.Account });
                                                    continue;
                                                }
                                            }

                                            // FunCode 1 to 4 are shown with resource keys k21,
                                            // k22, TransferIn and TransferOut. These are the codes
                                            // sent by btnBankToFuture_Click (1),
                                            // btnFutureToBank_Click (2), btn_in_Click (3) and
                                            // btn_out_Click (4). Any other code is shown as its
                                            // number.
                                            string strFunCode;
                                            strFunCode = item.FunCode.ToString();
                                            switch (item.FunCode)
                                            {
                                                case 1:
                                                    strFunCode = GetResourceString("FutureMarginTransfer.k21", "入金");
                                                    break;
                                                case 2:
                                                    strFunCode = GetResourceString("FutureMarginTransfer.k22", "出金");
                                                    break;
                                                case 3:
                                                    strFunCode = GetResourceString("FutureMarginTransfer.TransferIn", "汇入");
                                                    break;
                                                case 4:
                                                    strFunCode = GetResourceString("FutureMarginTransfer.TransferOut", "汇出");
                                                    break;
                                            }

                                            // AvailabilityFlag 0 to 4 is shown with resource keys
                                            // k23, k24, k25, k33 and k34; any other value is shown
                                            // as its number.
                                            string strAvailabilityFlag;
                                            strAvailabilityFlag = item.AvailabilityFlag.ToString();
                                            switch (item.AvailabilityFlag)
                                            {
                                                case 0:
                                                    strAvailabilityFlag = GetResourceString("FutureMarginTransfer.k23", "未確認");
                                                    break;
                                                case 1:
                                                    strAvailabilityFlag = GetResourceString("FutureMarginTransfer.k24", "有效");
                                                    break;
                                                case 2:
                                                    strAvailabilityFlag = GetResourceString("FutureMarginTransfer.k25", "沖正");
                                                    break;
                                                case 3:
                                                    strAvailabilityFlag = GetResourceString("FutureMarginTransfer.k33", "沖正未確認");
                                                    break;
                                                case 4:
                                                    strAvailabilityFlag = GetResourceString("FutureMarginTransfer.k34", "作廢");
                                                    break;
                                            }

                                            // TradeDate and TradeTime are packed UTC integers
                                            // converted by UtcToLocal and shown as HH:mm:ss, while
                                            // OPTime keeps the raw TradeTime.
                                            DateTime time1 = UtcToLocal(item.TradeDate, item.TradeTime);
                                            string strTime = string.Format("{0:HH:mm:ss}", time1);

                                            // The bank column shows the name recorded by the BANK
                                            // case when one is known, otherwise the BankID itself.
                                            // The amount is TradeAmount divided by 1,000,000 as an
                                            // unformatted decimal string, so 500000000 becomes
                                            // "500" and 12345678 becomes "12.345678"; AmountString
                                            // formats it for display.
                                            BankInOutData emp = new BankInOutData(dict_BankidAndBankName.ContainsKey(item.BankID) ? dict_BankidAndBankName[item.BankID] : item.BankID, item.TradeTime, strTime, strFunCode, ((decimal)item.TradeAmount / 1000000).ToString(), strAvailabilityFlag, item.ErrorMsg, item.Currency);
                                            bankInOutDataList.Add(emp);
                                            this.dgDetail.ItemsSource = bankInOutDataList;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            });
                        }

                        break;
                    // The remaining data types are accepted and ignored.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_TRANSPORTSTATE:
                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_COMMANDMSG:
                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_SYSTEMSTATE:
                        break;
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_UI_EVENT:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The comboAccount_SelectionChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="SelectionChangedEventArgs"/>.</param>
        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs when a different trading account is chosen; tabControl_SelectionChanged also
            // calls it directly with null arguments. It resets everything tied to the previous
            // account and requests the new account's bank list. The reply arrives as a BANK update
            // in TradeAPI_OnAccountUpdate, which refills cbBankAccount. btnQueryFuture is disabled
            // while this runs and re-enabled at the end, whatever happens.
            this.btnQueryFuture.IsEnabled = false;
            try
            {
                try
                {
                    if (m_func == (int)FUNCTION.F0)
                    {
                        // In FUNCTION.F0 the bank balance text is cleared, because it belonged to
                        // a bank of the previous account.
                        tbBankAmount.Text = "";
                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboAccount_SelectionChanged] 清除餘額" });
                    }

                    this.cbBankAccount.Items.Clear();
                    dict_BankData.Clear();
                    this.pbMarginPassword.Clear();
                    this.pbBankPassword.Clear();
                    this.tbMarginAmount.Text = this.GetResourceString("FutureMarginTransfer.k11", "點擊查詢");
                    // InternalTransfer and the Assign_ bank fields are reset before the new
                    // account is read. If the lookup below fails, they stay off and empty instead
                    // of keeping the previous account's values.
                    this.InternalTransfer = false;
                    Assign_BANKACCOUNT = "";
                    Assign_BANKBRCHID = "";

                    if (this.cbFutAccount.Items.Count > 0)
                    {
                        string key = this.cbFutAccount.SelectedItem.ToString();
                        adiAccountItem ItemData;
                        if (dict_AcctData.TryGetValue(key, out ItemData))
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboAccount_SelectionChanged] key=" + key + " InternalTransfer=" + ItemData.GetStringItem("InternalTransfer") });
                            if (ItemData != null)
                            {
                                // InternalTransfer is read from the account's "InternalTransfer"
                                // string item; only "1" turns it on.
                                if (ItemData.GetStringItem("InternalTransfer") == "1")
                                {
                                    InternalTransfer = true;
                                }
                                else
                                {
                                    InternalTransfer = false;
                                }

                                TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_BANK, ItemData.BrokerID, ItemData.Account);
                                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboAccount_SelectionChanged] QueryAccountData 3," + ItemData.BrokerID + "," + ItemData.Account });
                            }

                            // In FUNCTION.F1 the currency list comes from dict_Currency2 under the
                            // BrokerID-Account key filled by MARGIN_LIST updates. CNY is selected
                            // when present, otherwise the first entry. If no list exists yet for
                            // this account, cbCurrency keeps its previous items.
                            if(m_func == (int)FUNCTION.F1)
                            {
                                string strKey = ItemData.BrokerID + "-" + ItemData.Account;                                
                                if(dict_Currency2.ContainsKey(strKey))
                                {
                                    this.cbCurrency.Items.Clear();
                                    foreach(string cur in dict_Currency2[strKey])
                                    {
                                        this.cbCurrency.Items.Add(cur);
                                        if (cur == "CNY")
                                        {
                                            this.cbCurrency.SelectedIndex = this.cbCurrency.Items.Count - 1;
                                        }
                                    }
                                    if (this.cbCurrency.Items.Count > 0 && this.cbCurrency.SelectedIndex == -1)
                                    {
                                        this.cbCurrency.SelectedIndex = 0;
                                    }
                                }
                            }
                        }
                    }
                    
                    // In FUNCTION.F1, DoQueryBank checks the inputs of these two rows only when
                    // they are visible, so hiding them for non-internal accounts also removes
                    // those checks.
                    if (m_func == (int)FUNCTION.F1)
                    {
                        // 劃撥功能內，非內部轉帳時不顯示 BANKID 和密碼
                        if(InternalTransfer)
                        {
                            this.grid_bankid_account.Visibility = Visibility.Visible;
                            this.grid_password.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.grid_bankid_account.Visibility = Visibility.Collapsed;
                            this.grid_password.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                this.btnQueryFuture.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            this.btnQueryFuture.IsEnabled = true;
        }

        /// <summary>
        /// The comboBankAccount_SelectionChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="SelectionChangedEventArgs"/>.</param>
        private void comboBankAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A bank change clears both passwords and the record grid. In FUNCTION.F0 it also
                // clears the currency list, which btnQueryTransfer_Click rebuilds for the chosen
                // bank.
                this.pbMarginPassword.Clear();
                this.pbBankPassword.Clear();

                this.dgDetail.ItemsSource = null;
                bankInOutDataList.Clear();
                if (m_func == (int)FUNCTION.F0)
                {
                    this.cbCurrency.Items.Clear();
                }

                // The record query runs about two seconds later. A background thread sleeps, then
                // marshals btnQueryTransfer_Click back to the UI thread. Each selection change
                // schedules its own delayed query, so quick changes produce several queries.
                new Thread(new ThreadStart(() =>
                {
                    Thread.Sleep(2000);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        this.btnQueryTransfer_Click(this.btnQueryTransfer, null);
                    }));
                })).Start();
                // All three bank-password requirements are reset to required. In FUNCTION.F0,
                // SetBankPasswordVisibility then relaxes them from the selected bank's
                // BankBalanceTime. In FUNCTION.F1 an automatic balance query is sent instead,
                // which skips the input checks.
                bNeedBankPwd_in = true;
                bNeedBankPwd_out = true;
                bNeedBankPwd_query = true;
                if (m_func == (int)FUNCTION.F0)
                {
                    if (this.cbBankAccount.SelectedItem != null)
                    {
                        SetBankPasswordVisibility();
                    }
                }
                else if (m_func == (int)FUNCTION.F1)
                {
                    DoQueryBank(true);
                }

                // 轉帳时(当 cbBankAccount 选项改变的话)需要清除金额显示，避免混淆
                if (m_func == (int)FUNCTION.F0)
                {
                    this.tbBankAmount.Text = "";
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboBankAccount_SelectionChanged] 清除餘額" });
                    // The cleared balance is refilled from dict_BankBalance when the BANK case
                    // cached a non-negative value under "<account text>,<bank text>"; otherwise it
                    // stays blank until queried.
                    if (cbFutAccount.SelectedItem != null && this.cbBankAccount.SelectedItem != null)
                    {
                        string key2 = this.cbFutAccount.SelectedItem.ToString();
                        string strFromBank = this.cbBankAccount.SelectedItem.ToString();
                        long bankBalance;
                        if (dict_BankBalance.TryGetValue(key2 + "," + strFromBank, out bankBalance) && bankBalance >= 0)
                        {
                            this.tbBankAmount.Text = bankBalance == long.MinValue ? "" : ((decimal)bankBalance / 1000000).ToString("N2");
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboBankAccount_SelectionChanged] (之前查過儲存的數值) BankBalance=" + tbBankAmount.Text });
                        }
                    }
                    else
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboBankAccount_SelectionChanged] 沒有 cbFutAccount or cbBankAccount"});
                    }
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The SetBankPasswordVisibility.
        /// </summary>
        private void SetBankPasswordVisibility()
        {
            // Decides which bank operations need the bank password from the selected bank's
            // BankBalanceTime. It then shows or hides the password rows for the action chosen in
            // comboBox_action: 0 future-to-bank, 1 bank-to-future, 2 balance query. Nothing
            // changes when no bank is selected.
            if (this.cbBankAccount.SelectedItem != null)
            {
                string key = this.cbBankAccount.SelectedItem.ToString();

                bool bHasValue = false;
                adiBankItem item;
                if (dict_BankData.TryGetValue(key, out item))
                {
                    int BankBalanceTime = item.BankBalanceTime;
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[SetBankPasswordVisibility] key=" + key + " BankBalanceTime=" + BankBalanceTime });
                    // BankBalanceTime 特殊標記，規則如下:
                    // BankBalanceTime = -1 : 不需要密碼
                    // BankBalanceTime = 0 or 111 : 要密碼
                    // BankBalanceTime = 其餘 : 轉入，轉出，查詢，依個位數進行判斷 111 : 要密碼, 110 : 轉入，轉出要密碼, 011 : 轉出與查詢要密碼，101 : 轉入與查詢要密碼，100 : 轉入要密碼，010 : 轉出要密碼，001 : 查詢要密碼
                    if (BankBalanceTime == -1)
                    {
                        bHasValue = true;
                        bNeedBankPwd_in = false;
                        bNeedBankPwd_out = false;
                        bNeedBankPwd_query = false;
                    }
                    else if (BankBalanceTime == 0 || BankBalanceTime == 111 || BankBalanceTime == int.MinValue)
                    {
                        // int.MinValue is handled like 0: every password is required and bHasValue
                        // stays false. Only 111 sets bHasValue in this branch.
                        if (BankBalanceTime == 111)
                        {
                            bHasValue = true;
                        }

                        bNeedBankPwd_in = true;
                        bNeedBankPwd_out = true;
                        bNeedBankPwd_query = true;
                    }
                    else
                    {
                        // Any other value is read digit by digit from the hundreds down. 101 needs
                        // the password for in and query but not out (101 ≥ 100; 101 % 100 = 1 <
                        // 10; 1 ≥ 1), and 10 needs it for out only. A negative value other than -1
                        // and int.MinValue passes none of the checks, so no password is required.
                        bHasValue = true;
                        bNeedBankPwd_in = false;
                        bNeedBankPwd_out = false;
                        bNeedBankPwd_query = false;
                        if (BankBalanceTime >= 100)
                        {
                            bNeedBankPwd_in = true;
                        }

                        BankBalanceTime %= 100;

                        if (BankBalanceTime >= 10)
                        {
                            bNeedBankPwd_out = true;
                        }

                        BankBalanceTime %= 10;

                        if (BankBalanceTime >= 1)
                        {
                            bNeedBankPwd_query = true;
                        }
                    }
                }
                else
                {
                    // A bank text that is not in dict_BankData keeps the flags as
                    // comboBankAccount_SelectionChanged set them (all required) and leaves
                    // bHasValue false.
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[SetBankPasswordVisibility] not have key=" + key });
                }

                int curBtnIndex = this.comboBox_action.SelectedIndex;
                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[SetBankPasswordVisibility] key=" + key + " action=" + curBtnIndex + " bHasValue=" + bHasValue });
                // With no action selected (index -1) the bank password row keeps its current
                // visibility.
                if (curBtnIndex >= 0)
                {
                    if (curBtnIndex == 0 && bNeedBankPwd_out)
                    {
                        this.grid_bankPassword.Visibility = Visibility.Visible;
                    }
                    else if (curBtnIndex == 1 && bNeedBankPwd_in)
                    {
                        this.grid_bankPassword.Visibility = Visibility.Visible;
                    }
                    else if (curBtnIndex == 2 && bNeedBankPwd_query)
                    {
                        this.grid_bankPassword.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.grid_bankPassword.Visibility = Visibility.Collapsed;
                    }
                }

                // When bHasValue is false, including an unknown bank key, the margin password row
                // stays visible for every action. Otherwise it is shown only for action 0,
                // future-to-bank.
                if (bHasValue)
                {
                    if (curBtnIndex == 0)
                    {
                        this.grid_marginpassword.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.grid_marginpassword.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.grid_marginpassword.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The Transfer.
        /// </summary>
        /// <param name="lFunCode">The lFunCode<see cref="int"/>.</param>
        private void Transfer(int lFunCode)
        {
            // Sends a transfer request for the selected account and bank with lFunCode: 1 from
            // btnBankToFuture_Click, 2 from btnFutureToBank_Click. A password is demanded only
            // when its row is visible, so SetBankPasswordVisibility decides what must be typed. An
            // absent selection or dictionary entry ends the method without a message.
            if (this.grid_marginpassword.Visibility == Visibility.Visible && this.pbMarginPassword.Password == "")
            {
                MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbMarginPassword.Content);
                return;
            }

            if (this.grid_bankPassword.Visibility == Visibility.Visible && this.pbBankPassword.Password == "")
            {
                MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbBankPassword.Content);
                return;
            }

            if (this.cbFutAccount.Items.Count > 0)
            {
                string key = this.cbFutAccount.SelectedItem.ToString();
                if (dict_AcctData.ContainsKey(key))
                {
                    adiAccountItem ItemData = dict_AcctData[key];
                    if (ItemData != null)
                    {
                        if (this.cbBankAccount.Items.Count > 0)
                        {
                            string key2 = this.cbBankAccount.SelectedItem.ToString();
                            if (dict_BankData.ContainsKey(key2))
                            {
                                adiBankItem BankData = dict_BankData[key2];
                                if (BankData != null)
                                {
                                    decimal amt;
                                    // The amount is scaled by 1,000,000 and truncated toward zero.
                                    // "12.5" becomes 12500000 and "0.0000004" becomes 0.
                                    // Unparseable text, such as "1.2.3", gives 0. An amount too
                                    // large for long throws OverflowException and becomes
                                    // long.MinValue. All of these fail the > 0 check and show the
                                    // k26 message.
                                    decimal.TryParse(tbAmount.Text, out amt);
                                    long lAmount = 0;
                                    try
                                    {
                                        lAmount = (long)(amt * 1000000);
                                    }
                                    catch (Exception ex)
                                    {
                                        lAmount = long.MinValue;
                                    }

                                    if (lAmount > 0)
                                    {
                                        nopBankFutTransfer val = GetBankFutTransferItem();
                                        val.BrokerID = ItemData.BrokerID;
                                        val.Account = ItemData.Account;
                                        val.Password = this.pbMarginPassword.Password;
                                        val.BankID = BankData.BankID;
                                        val.BankBrchID = BankData.BankBrchID;
                                        val.BankAccount = BankData.BankAccount;
                                        val.BankPassword = this.pbBankPassword.Password;
                                        // The selected currency is sent when there is one;
                                        // otherwise the bank item's own Currency is sent.
                                        if (this.cbCurrency.SelectedItem != null)
                                        {
                                            val.Currency = this.cbCurrency.SelectedItem.ToString();
                                        }
                                        else
                                        {
                                            val.Currency = BankData.Currency;
                                        }

                                        val.TradeAmount = lAmount;
                                        val.FunCode = lFunCode;
                                        TradeAPI.NewBankFutTransfer(lFunCode, val);

                                        // Both password boxes are cleared once the request has
                                        // been passed to TradeAPI, so every transfer needs the
                                        // passwords typed again.
                                        this.pbMarginPassword.Password = "";
                                        this.pbBankPassword.Password = "";
                                    }
                                    else
                                    {
                                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k26", "金額錯誤"));
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The btnFutureToBank_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnFutureToBank_Click(object sender, RoutedEventArgs e)
        {
            // Code 2 is the code the record grid labels with resource key k22.
            Transfer(2);
        }

        /// <summary>
        /// The btnBankToFuture_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnBankToFuture_Click(object sender, RoutedEventArgs e)
        {
            // Code 1 is the code the record grid labels with resource key k21.
            Transfer(1);
        }

        /// <summary>
        /// The btnQueryFuture_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnQueryFuture_Click(object sender, RoutedEventArgs e)
        {
            // Sends a margin query for the selected account and returns with btnQueryFuture still
            // disabled. The MARGIN reply in TradeAPI_OnAccountUpdate calls UpdateWithdrawQuota,
            // which re-enables the button on the UI thread. If no query can be sent, the button is
            // re-enabled here at once. The prompt text is restored first, so no earlier quota is
            // shown while waiting.
            btnQueryFuture.IsEnabled = false;
            try
            {
                try
                {
                    this.tbMarginAmount.Text = GetResourceString("FutureMarginTransfer.k11", "點擊查詢");
                    if (this.cbFutAccount.Items.Count > 0)
                    {
                        string key = this.cbFutAccount.SelectedItem.ToString();
                        if (dict_AcctData.ContainsKey(key))
                        {
                            adiAccountItem ItemData = dict_AcctData[key];
                            if (ItemData != null)
                            {
                                TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, ItemData.BrokerID, ItemData.Account);
                                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[btnQueryFuture_Click] QueryAccountData 5," + ItemData.BrokerID + "," + ItemData.Account });
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                this.btnQueryFuture.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            this.btnQueryFuture.IsEnabled = true;
        }

        /// <summary>
        /// The UpdateWithdrawQuota.
        /// </summary>
        private void UpdateWithdrawQuota()
        {
            // Runs synchronously on the UI thread through Dispatcher.Invoke. The quota is looked
            // up first under BrokerID-Account-currency, using cbCurrency.SelectedValue (e.g.
            // "B1-A9-USD"). It falls back to the account-only key "B1-A9" when no currency is
            // selected or that key is absent. If neither matches, the prompt text stays.
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
            {
                try
                {
                    this.tbMarginAmount.Text = GetResourceString("FutureMarginTransfer.k11", "點擊查詢");
                    if (this.cbFutAccount.Items.Count > 0)
                    {
                        string key = this.cbFutAccount.SelectedItem.ToString();
                        if (dict_AcctData.ContainsKey(key))
                        {
                            adiAccountItem ItemData = dict_AcctData[key];
                            if (ItemData != null)
                            {
                                string currency = "";
                                if (cbCurrency.SelectedValue != null)
                                {
                                    currency = cbCurrency.SelectedValue.ToString();
                                }

                                string key2 = ItemData.BrokerID + "-" + ItemData.Account + "-" + currency;
                                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[UpdateWithdrawQuota] 1 key2=" + key2 });
                                if (currency.Length > 0 && dict_MarginData.ContainsKey(key2) && dict_MarginData[key2] != null)
                                {
                                    ADIMargin MarginData = dict_MarginData[key2];
                                    // WithdrawQuota is scaled by 1,000,000, so 250000000 shows as
                                    // "250.00"; long.MinValue is shown as empty text.
                                    tbMarginAmount.Text = MarginData.WithdrawQuota == long.MinValue ? "" : ((decimal)MarginData.WithdrawQuota / 1000000).ToString("N2");
                                }
                                else
                                {
                                    key2 = ItemData.BrokerID + "-" + ItemData.Account;
                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[UpdateWithdrawQuota] 2 key2=" + key2 });
                                    if (dict_MarginData.ContainsKey(key2))
                                    {
                                        ADIMargin MarginData = dict_MarginData[key2];
                                        if (MarginData != null)
                                        {
                                            tbMarginAmount.Text = MarginData.WithdrawQuota == long.MinValue ? "" : ((decimal)MarginData.WithdrawQuota / 1000000).ToString("N2");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                // Always re-enables btnQueryFuture, ending the wait begun in btnQueryFuture_Click.
                this.btnQueryFuture.IsEnabled = true;
            });
        }

        /// <summary>
        /// The btnQueryBank_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnQueryBank_Click(object sender, RoutedEventArgs e)
        {
            // A click validates the inputs, unlike the automatic calls, which pass true.
            DoQueryBank(false);
        }

        /// <summary>
        /// The DoQueryBank.
        /// </summary>
        /// <param name="isAutoQuery">The isAutoQuery<see cref="bool"/>.</param>
        private void DoQueryBank(bool isAutoQuery)
        {
            // Requests the bank balance for the selected account and bank through
            // TradeAPI.GeneralQuery. When isAutoQuery is false, visible input rows must be filled.
            // In FUNCTION.F0 these are the margin and bank passwords. In FUNCTION.F1 with
            // InternalTransfer they are the two passwords, the account and the broker ID.
            // Automatic calls skip these checks and send whatever the fields hold, possibly empty.
            if(m_func == (int)FUNCTION.F0)
            {
                if (!isAutoQuery)
                {
                    if (this.grid_marginpassword.Visibility == Visibility.Visible && this.pbMarginPassword.Password == "")
                    {
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbMarginPassword.Content);
                        return;
                    }

                    if (this.grid_bankPassword.Visibility == Visibility.Visible && this.pbBankPassword.Password == "")
                    {
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbBankPassword.Content);
                        return;
                    }
                }
            }
            else if (m_func == (int)FUNCTION.F1)
            {
                if (!isAutoQuery && InternalTransfer)
                {
                    if (this.grid_bankid_account.Visibility == Visibility.Visible && this.pbPassword2.Password == "")
                    {
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbPassword2.Content);
                        return;
                    }

                    if (this.grid_bankid_account.Visibility == Visibility.Visible && this.tbAccount.Text == "")
                    {
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbAccount.Content);
                        return;
                    }

                    if (this.grid_password.Visibility == Visibility.Visible && this.pbPassword1.Password == "")
                    {
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbPassword1.Content);
                        return;
                    }

                    if (this.grid_password.Visibility == Visibility.Visible && this.tbBrokerID.Text == "")
                    {
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k42", "請輸入") + this.lbBrokerID.Content);
                        return;
                    }
                }
            }

            if (this.cbFutAccount.Items.Count > 0)
            {
                string key = this.cbFutAccount.SelectedItem.ToString();
                if (dict_AcctData.ContainsKey(key))
                {
                    adiAccountItem ItemData = dict_AcctData[key];
                    if (ItemData != null)
                    {
                        if (this.cbBankAccount.Items.Count > 0)
                        {
                            string key2 = this.cbBankAccount.SelectedItem.ToString();
                            if (dict_BankData.ContainsKey(key2))
                            {
                                adiBankItem BankData = dict_BankData[key2];
                                if (BankData != null)
                                {
                                    // m_nQueryCnt runs 1, 2, ..., 99, then 0 again. It fills the
                                    // two lowest digits of QueryID, which the millisecond term
                                    // (multiplied by 100) leaves free, so queries sent within the
                                    // same millisecond get different IDs.
                                    this.m_nQueryCnt += 1;
                                    if (this.m_nQueryCnt >= 100)
                                    {
                                        this.m_nQueryCnt = 0;
                                    }

                                    DateTime nw = DateTime.Now;
                                    // QueryID packs the time of day. At 13:45:30.250 with counter
                                    // 7 it is 1300000000 + 45000000 + 300000 + 25000 + 7 =
                                    // 1345325007.
                                    int QueryID = nw.Hour * 100000000 + nw.Minute * 1000000 + nw.Second * 10000 + nw.Millisecond * 100 + this.m_nQueryCnt;
                                    // Para is a key=value string joined with '&'. FUNCTION.F0 adds
                                    // the margin and bank passwords. FUNCTION.F1 adds pbPassword2
                                    // as PASSWORD and pbPassword1 as BANKPASSWORD, the broker ID
                                    // and account text as FuBrokerID and FuInvestor, and the
                                    // selected currency or else the bank's own Currency.
                                    string Para = "BANKID=" + BankData.BankID + "&BANKBRCHID=" + BankData.BankBrchID + "&BANKACCOUNT=" + BankData.BankAccount;
                                    if (m_func == (int)FUNCTION.F0)
                                    {
                                        Para += "&PASSWORD=" + this.pbMarginPassword.Password;
                                        Para += "&BANKPASSWORD=" + this.pbBankPassword.Password;
                                    }

                                    if (m_func == (int)FUNCTION.F1)
                                    {
                                        Para += "&PASSWORD=" + this.pbPassword2.Password;
                                        Para += "&BANKPASSWORD=" + this.pbPassword1.Password;
                                        Para += "&FuBrokerID=" + this.tbBrokerID.Text;
                                        Para += "&FuInvestor=" + this.tbAccount.Text;
                                        if (this.cbCurrency.SelectedItem != null)
                                        {
                                            Para += "&CurrencyID=" + this.cbCurrency.SelectedItem.ToString();
                                        }
                                        else
                                        {
                                            Para += "&CurrencyID=" + BankData.Currency;
                                        }
                                    }

                                    // The query is tagged with the ACCOUNT data type and the
                                    // account mask BrokerID-Account.
                                    TradeAPI.GeneralQuery(QueryID, "BANKBALANCE", Para, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT,
                                        ItemData.BrokerID + "-" + ItemData.Account);
                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[DoQueryBank] GeneralQuery BANKBALANCE 1 " + ItemData.BrokerID + "-" + ItemData.Account });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The btnModifyPassword_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnModifyPassword_Click(object sender, RoutedEventArgs e)
        {
            // Opens Window1 modally. On OK it publishes a change-password request on the
            // TRADE.CHANGE_PASSWORD topic. The request needs the margin item stored under the
            // account-only key BrokerID-Account, which exists only after a MARGIN update. The
            // published text is BrokerID-LoginID, the old and new passwords and a trailing 1,
            // joined with "[,]", e.g. "B1-L7[,]old[,]new[,]1".
            Window1 win = new Window1();
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                if (this.cbFutAccount.Items.Count > 0)
                {
                    string key = this.cbFutAccount.SelectedItem.ToString();
                    if (dict_AcctData.ContainsKey(key))
                    {
                        adiAccountItem account = dict_AcctData[key];
                        string accKey = account.BrokerID + "-" + account.Account;
                        if (account != null && dict_MarginData.ContainsKey(accKey))
                        {
                            ADIMargin MarginData = dict_MarginData[accKey];
                            if (MarginData != null)
                            {
                                string gs = MarginData.BrokerID + "-" + MarginData.LoginID + "[,]" + win.pbOldPassword.Password + "[,]" + win.pbNewPassword.Password + "[,]1";
                                object o = null;
                                TradeAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 1, gs, ref o);
                            }
                            else
                            {
                                MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k27", "找不到銀行帳號資料，請重新登入！"));
                            }
                        }
                    }
                    else
                    {
                        // Shown when the selected account text has no dict_AcctData entry.
                        MessageBox.Show(this.GetResourceString("FutureMarginTransfer.k28", "找不到交易帳號資料，請重新登入！"));
                    }
                }
            }
        }

        /// <summary>
        /// The btnQueryTransfer_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnQueryTransfer_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the transfer records for the selected account. It also re-runs the margin
            // query and, in FUNCTION.F1, an automatic bank balance query. Replies arrive as
            // BANKTRANSFER updates, which TradeAPI_OnAccountUpdate filters and shows in dgDetail.
            // Besides the button, comboBankAccount_SelectionChanged calls it about two seconds
            // after a bank change.
            if (this.cbFutAccount.Items.Count > 0)
            {
                string key = this.cbFutAccount.SelectedItem.ToString();
                if (dict_AcctData.ContainsKey(key))
                {
                    adiAccountItem ItemData = dict_AcctData[key];
                    if (ItemData != null)
                    {
                        btnQueryFuture_Click(btnQueryFuture, null);
                        if (m_func == (int)FUNCTION.F1)
                        {
                            DoQueryBank(true);
                        }

                        if (m_func == (int)FUNCTION.F1)
                        {// 查询转帐记录的划拨部分：期货在账户的相应银行账号作为转出方划拨到自己账户然后转到客户银行账户的记录
                            // This QueryID has no counter: 13:45:30.250 gives 134530 × 1000 + 250
                            // = 134530250.
                            int QueryID = DateTime.Now.Hour * 10000 + DateTime.Now.Minute * 100 + DateTime.Now.Second;
                            QueryID *= 1000;
                            QueryID += DateTime.Now.Millisecond;
                            // FUNCTION.F1 queries with all three bank fields set to "Assign", the
                            // BankID that the BANKTRANSFER case keeps in that mode. It returns
                            // before the bank-specific query below.
                            string strBankID = "Assign";
                            string strBankBrchID = "Assign";
                            string strBankAccount = "Assign";
                            string Para = "BANKID=" + strBankID + "&BANKBRCHID=" + strBankBrchID + "&BANKACCOUNT=" + strBankAccount;
                            Para += "&PASSWORD=" + this.pbMarginPassword.Password;
                            Para += "&BANKPASSWORD=" + this.pbBankPassword.Password;
                            TradeAPI.GeneralQuery(QueryID, "BANKTRANSFER", Para, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_BANKTRANSFER,
                                ItemData.BrokerID + "-" + ItemData.Account);
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[btnQueryTransfer_Click] GeneralQuery BANKTRANSFER 13 " + ItemData.BrokerID + "-" + ItemData.Account });

                            return;
                        }

                        if (this.cbBankAccount.Items.Count > 0)
                        {
                            string key2 = this.cbBankAccount.SelectedItem.ToString();
                            if (dict_BankData.ContainsKey(key2))
                            {
                                adiBankItem BankData = dict_BankData[key2];
                                if (BankData != null)
                                {
                                    if (m_func == (int)FUNCTION.F0)
                                    {
                                        // In FUNCTION.F0 the currency list is rebuilt from
                                        // dict_Currency for the selected bank, but only a "CNY"
                                        // entry is added and selected. For a bank without CNY,
                                        // cbCurrency stays empty, and Transfer then sends the
                                        // bank's own Currency.
                                        this.cbCurrency.Items.Clear();
                                        this.cbCurrency.SelectedIndex = -1;
                                        foreach (string cur in dict_Currency[key2])
                                        {
                                            if (cur == "CNY")
                                            {
                                                this.cbCurrency.Items.Add(cur);
                                                if (cur == "CNY")
                                                {
                                                    this.cbCurrency.SelectedIndex = this.cbCurrency.Items.Count - 1;
                                                }
                                            }
                                        }

                                        if (this.cbCurrency.Items.Count > 0 && this.cbCurrency.SelectedIndex == -1)
                                        {
                                            this.cbCurrency.SelectedIndex = 0;
                                        }
                                    }

                                    int QueryID = DateTime.Now.Hour * 10000 + DateTime.Now.Minute * 100 + DateTime.Now.Second;
                                    QueryID *= 1000;
                                    QueryID += DateTime.Now.Millisecond;
                                    string strBankID = BankData.BankID;
                                    string strBankBrchID = BankData.BankBrchID;
                                    string strBankAccount = BankData.BankAccount;
                                    string Para = "BANKID=" + strBankID + "&BANKBRCHID=" + strBankBrchID + "&BANKACCOUNT=" + strBankAccount;
                                    // The current password box contents are included. After a bank
                                    // change they are empty, because
                                    // comboBankAccount_SelectionChanged clears both boxes before
                                    // the delayed call.
                                    Para += "&PASSWORD=" + this.pbMarginPassword.Password;
                                    Para += "&BANKPASSWORD=" + this.pbBankPassword.Password;
                                    TradeAPI.GeneralQuery(QueryID, "BANKTRANSFER", Para, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_BANKTRANSFER,
                                        ItemData.BrokerID + "-" + ItemData.Account);
                                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[btnQueryTransfer_Click] GeneralQuery BANKTRANSFER 13 " + ItemData.BrokerID + "-" + ItemData.Account });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The imgQueryFuture_MouseLeftButtonUp.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseButtonEventArgs"/>.</param>
        private void imgQueryFuture_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes null for sender and args; btnQueryFuture_Click uses neither.
            btnQueryFuture_Click(null, null);
        }

        /// <summary>
        /// The imgQueryBank_MouseLeftButtonUp.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseButtonEventArgs"/>.</param>
        private void imgQueryBank_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Validating balance query, the same as btnQueryBank_Click.
            DoQueryBank(false);
        }

        /// <summary>
        /// The pbMarginPassword_GotFocus.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void pbMarginPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // PasswordBox不同, 會重設PopUp鍵盤畫面
            if (this.popUpKeyNum.PlacementTarget != this.pbMarginPassword)
            {
                this.popUpKeyNum.IsOpen = false;
            }

            // The popup is anchored under this box and opened.
            this.popUpKeyNum.PlacementTarget = this.pbMarginPassword;
            this.popUpKeyNum.IsOpen = true;

            // 陣列亂數
            if (e != null)
            {
                // Random also sets pbSet, so keypad digits go to this box from now on. A call with
                // null e moves the popup but keeps the current digit layout and the previous
                // pbSet.
                Random(this.pbMarginPassword);
            }
        }

        /// <summary>
        /// The pbBankPassword_GotFocus.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void pbBankPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // PasswordBox不同, 會重設PopUp鍵盤畫面
            if (this.popUpKeyNum.PlacementTarget != this.pbBankPassword)
            {
                this.popUpKeyNum.IsOpen = false;
            }

            // The popup is anchored under the bank password box and opened.
            this.popUpKeyNum.PlacementTarget = this.pbBankPassword;
            this.popUpKeyNum.IsOpen = true;

            // 陣列亂數
            if (e != null)
            {
                // The digits are reshuffled and pbSet points at the bank box, so keypad clicks now
                // edit it.
                Random(this.pbBankPassword);
            }
        }

        /// <summary>
        /// The MouseEnter.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseEventArgs"/>.</param>
        private void pbMarginPassword_MouseEnter(object sender, MouseEventArgs e)
        {
            // Records that the pointer is over the box and reopens the keypad if the box still has
            // focus.
            this.IsMarginPasswordEnter = true;
            if (this.pbMarginPassword.IsFocused)
            {
                popUpKeyNum.IsOpen = true;
            }
        }

        /// <summary>
        /// The MouseLeave.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseEventArgs"/>.</param>
        private void pbMarginPassword_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving starts the close timer only if the box is focused; an unfocused box leaves
            // the popup as it is.
            this.IsMarginPasswordEnter = false;
            if (this.pbMarginPassword.IsFocused)
            {
                // 300毫秒後，如果PasswordBox和Popup都沒有滑鼠，就消失Popup
                if (this.closePopUpTimer != null)
                {
                    // closePopUpTimer is shared by all three leave handlers. Any pending timer is
                    // stopped first, so only the latest leave can close the popup. Setting
                    // IsEnabled to true starts the new timer.
                    this.closePopUpTimer.Stop();
                    this.closePopUpTimer = null;
                }

                this.closePopUpTimer = new DispatcherTimer();
                this.closePopUpTimer.Interval = TimeSpan.FromMilliseconds(300);
                this.closePopUpTimer.IsEnabled = true;
                this.closePopUpTimer.Tick += delegate (object timerSender, EventArgs timerArgs)
                {
                    this.closePopUpTimer.Stop();
                    this.closePopUpTimer = null;
                    if (!this.IsMarginPasswordEnter && !this.IsKeyNumEnter)
                    {
                        this.popUpKeyNum.IsOpen = false;
                    }
                };
            }
        }

        /// <summary>
        /// The MouseEnter.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseEventArgs"/>.</param>
        private void pbBankPassword_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same as the margin box, for the bank box and IsBankPasswordEnter.
            this.IsBankPasswordEnter = true;
            if (this.pbBankPassword.IsFocused)
            {
                popUpKeyNum.IsOpen = true;
            }
        }

        /// <summary>
        /// The MouseLeave.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseEventArgs"/>.</param>
        private void pbBankPassword_MouseLeave(object sender, MouseEventArgs e)
        {
            // Same 300 ms grace as the margin box, except that the tick checks IsBankPasswordEnter
            // together with IsKeyNumEnter.
            this.IsBankPasswordEnter = false;
            if (this.pbBankPassword.IsFocused)
            {
                if (this.closePopUpTimer != null)
                {
                    this.closePopUpTimer.Stop();
                    this.closePopUpTimer = null;
                }

                this.closePopUpTimer = new DispatcherTimer();
                this.closePopUpTimer.Interval = TimeSpan.FromMilliseconds(300);
                this.closePopUpTimer.IsEnabled = true;
                this.closePopUpTimer.Tick += delegate (object timerSender, EventArgs timerArgs)
                {
                    this.closePopUpTimer.Stop();
                    this.closePopUpTimer = null;
                    if (!this.IsBankPasswordEnter && !this.IsKeyNumEnter)
                    {
                        this.popUpKeyNum.IsOpen = false;
                    }
                };
            }
        }

        /// <summary>
        /// The popUpKeyNum_MouseEnter.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseEventArgs"/>.</param>
        private void popUpKeyNum_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the keypad sets IsKeyNumEnter, which stops a pending box timer from hiding
            // it. The keypad is reopened if either password box is focused.
            this.IsKeyNumEnter = true;
            if (this.pbMarginPassword.IsFocused || this.pbBankPassword.IsFocused)
            {
                if (!this.popUpKeyNum.IsOpen)
                {
                    this.popUpKeyNum.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// The popUpKeyNum_MouseLeave.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="MouseEventArgs"/>.</param>
        private void popUpKeyNum_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the keypad replaces any pending timer with one that closes the popup 300 ms
            // later, without checking where the pointer went.
            this.IsKeyNumEnter = false;
            if (this.closePopUpTimer != null)
            {
                this.closePopUpTimer.Stop();
                this.closePopUpTimer = null;
            }

            this.closePopUpTimer = new DispatcherTimer();
            this.closePopUpTimer.Interval = TimeSpan.FromMilliseconds(300);
            this.closePopUpTimer.IsEnabled = true;
            this.closePopUpTimer.Tick += delegate (object timerSender, EventArgs timerArgs)
            {
                this.closePopUpTimer.Stop();
                this.closePopUpTimer = null;
                this.popUpKeyNum.IsOpen = false;
            };
        }

        /// <summary>
        /// The Random.
        /// </summary>
        /// <param name="pb">The pb<see cref="PasswordBox"/>.</param>
        public void Random(PasswordBox pb)
        {
            // Fills the ten keypad buttons with the digits 0 to 9 in random order, using a
            // cryptographic generator. Bytes 250 to 255 are discarded so the remaining 250 values
            // map evenly onto ten digits through % 10, 25 byte values per digit. A digit already
            // placed is skipped, so the loop keeps drawing until all ten distinct digits are
            // assigned, in draw order, to listBtnNums[0] to [9].
            pbSet = pb;
            Dictionary<int, int> arrNum = new Dictionary<int, int>();
            int nCnt = 0;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buf = new byte[1];
                while (nCnt < 10)
                {
                    rng.GetBytes(buf);
                    if (buf[0] >= 250)
                    {
                        continue;
                    }

                    int nNum = buf[0] % 10; // [0,10)
                    if (!arrNum.ContainsKey(nNum))
                    {
                        arrNum[nNum] = nNum;
                        this.listBtnNums[nCnt].Content = nNum.ToString();
                        nCnt++;
                    }
                }
            }
        }

        /// <summary>
        /// The btnR1C1_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR1C1_Click(object sender, RoutedEventArgs e)
        {
            // Appends the button's current label, set by Random, to the box in pbSet and moves the
            // caret to the end. Nothing happens before a password box has taken focus, because
            // pbSet starts null.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR1C1.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR1C2_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR1C2_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR1C2.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR1C3_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR1C3_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR1C3.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR2C1_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR2C1_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR2C1.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR2C2_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR2C2_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR2C2.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR2C3_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR2C3_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR2C3.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR3C1_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR3C1_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR3C1.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR3C2_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR3C2_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR3C2.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR3C3_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR3C3_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR3C3.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR4C1_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR4C1_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnR1C1_Click, with this button's digit; this is the tenth shuffled button.
            if (this.pbSet != null)
            {
                this.pbSet.Password = this.pbSet.Password + this.btnR4C1.Content;
                SetSelection(this.pbSet, this.pbSet.Password.Length, this.pbSet.Password.Length);
            }
        }

        /// <summary>
        /// The btnR4C2_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR4C2_Click(object sender, RoutedEventArgs e)
        {
            // Removes the last character of the password in pbSet; an empty password is left as it
            // is.
            if (this.pbSet.Password.Length > 0)
            {
                this.pbSet.Password = this.pbSet.Password.Substring(0, this.pbSet.Password.Length - 1);
            }
        }

        /// <summary>
        /// The btnR4C3_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btnR4C3_Click(object sender, RoutedEventArgs e)
        {
            // Clears the whole password of the box in pbSet.
            this.pbSet.Password = string.Empty;
        }

        /// <summary>
        /// The SetSelection.
        /// </summary>
        /// <param name="passwordBox">The passwordBox<see cref="PasswordBox"/>.</param>
        /// <param name="start">The start<see cref="int"/>.</param>
        /// <param name="length">The length<see cref="int"/>.</param>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public selection API, so its non-public Select method is called
            // through reflection. The keypad callers pass the current password length for both
            // arguments.
            passwordBox.GetType()
                .GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// The IsTextAllowed_PosNum.
        /// </summary>
        /// <param name="text">The text<see cref="string"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private static bool IsTextAllowed_PosNum(string text)
        {
            // Accepts text made only of digits and dots; an empty string also passes. "12.5"
            // passes, while "-3" and "1,000" do not. Only the typed fragment is checked, so
            // several dots can still end up in the box; Transfer's TryParse then yields 0 and the
            // amount error is shown.
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// The tbAmount_PreviewTextInput.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="TextCompositionEventArgs"/>.</param>
        private void tbAmount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps rejected characters from reaching the TextBox.
            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// The tbAmount_KeyDown.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="KeyEventArgs"/>.</param>
        private void tbAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // 最多兩位小數
            TextBox tbx = (sender as TextBox);
            // Once the text contains a dot followed by two digits, every further key on this box
            // is marked handled. The whole text is checked, not the caret position, so "12.34"
            // blocks keys anywhere in the box.
            Regex reg = new Regex(@"\.\d\d");
            bool bMatch = reg.IsMatch(tbx.Text);
            if (bMatch)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The tab index becomes m_func, which the rest of the class compares with FUNCTION.F0 and
        /// FUNCTION.F1. The first selection change only records the index. Later ones apply
        /// SetFunctionLayout, reset the action to its first entry in FUNCTION.F0, and rerun
        /// comboAccount_SelectionChanged so the bank list is reloaded under the new mode's "Assign"
        /// filter.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_func = this.tabControl.SelectedIndex;
            if (!isFirstTime)
            {
                SetFunctionLayout();
                if (m_func == (int)FUNCTION.F0)
                {
                    this.comboBox_action.SelectedIndex = 0;
                }

                comboAccount_SelectionChanged(null, null);
            }

            isFirstTime = false;
        }     

        /// <summary>
        /// Switches controls and labels between the two modes. FUNCTION.F0 shows the action
        /// selector, the bank account row, the margin password row and the first amount row with
        /// grid_btn1. FUNCTION.F1 hides those and shows grid_amount2 and grid_btn2; it also hides
        /// the first dgDetail column and relabels the balance fields. Rows that
        /// comboAccount_SelectionChanged and SetBankPasswordVisibility toggle later start collapsed
        /// here.
        /// </summary>
        private void SetFunctionLayout()
        {
            if (m_func == (int)FUNCTION.F0)
            {
                this.grid_btn1.Visibility = Visibility.Visible;
                this.grid_btn2.Visibility = Visibility.Collapsed;

                this.btnModifyPassword.Visibility = Visibility.Visible;
                this.dgDetail.Columns[0].Visibility = Visibility.Visible;

                this.lbTransferDetail.Content = I4Framework.Func.GetResource("FutureMarginTransfer.k13", "转帐纪录");
                this.lbQueryFuture.Content = GetResourceString("FutureMarginTransfer.k35", "期货余额");
                this.lbQueryBank.Content = GetResourceString("FutureMarginTransfer.k36", "银行余额");

                this.comboBox_action.Visibility = Visibility.Visible;
                this.grid_bankaccount.Visibility = Visibility.Visible;
                this.grid_bankid_account.Visibility = Visibility.Collapsed;
                this.grid_marginpassword.Visibility = Visibility.Visible;
                this.grid_password.Visibility = Visibility.Collapsed;
                this.grid_bankPassword.Visibility = Visibility.Collapsed;
                this.grid_amount.Visibility = Visibility.Visible;
                this.grid_amount2.Visibility = Visibility.Collapsed;
            }
            else if (m_func == (int)FUNCTION.F1)
            {
                this.grid_btn1.Visibility = Visibility.Collapsed;
                this.grid_btn2.Visibility = Visibility.Visible;

                this.btnModifyPassword.Visibility = Visibility.Collapsed;
                this.dgDetail.Columns[0].Visibility = Visibility.Collapsed;


                this.lbTransferDetail.Content = I4Framework.Func.GetResource("FutureMarginTransfer.TransferRecord", "划拨纪录");
                this.lbQueryFuture.Content = GetResourceString("FutureMarginTransfer.OutAvailable", "账户余额");
                this.lbQueryBank.Content = GetResourceString("FutureMarginTransfer.InAvailable", "可划拨金额");
                this.lbBrokerID.Content = I4Framework.Func.GetResource("FutureMarginTransfer.BrokerID", "经纪公司代码");
                this.lbAccount.Content = I4Framework.Func.GetResource("FutureMarginTransfer.FutAccount", "期货帐号");
                this.lbPassword1.Content = I4Framework.Func.GetResource("FutureMarginTransfer.Password1", "期货资金密码");
                this.lbPassword2.Content = I4Framework.Func.GetResource("FutureMarginTransfer.Password2", "资金密码");

                this.comboBox_action.Visibility = Visibility.Collapsed;
                this.grid_bankaccount.Visibility = Visibility.Collapsed;
                this.grid_bankid_account.Visibility = Visibility.Collapsed;
                this.grid_marginpassword.Visibility = Visibility.Collapsed;
                this.grid_password.Visibility = Visibility.Collapsed;
                this.grid_bankPassword.Visibility = Visibility.Collapsed;
                this.grid_amount.Visibility = Visibility.Collapsed;
                this.grid_amount2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The btn_in_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btn_in_Click(object sender, RoutedEventArgs e)
        {
            // Code 3 is the code the record grid labels with resource key TransferIn.
            TransferInOut(3);
        }

        /// <summary>
        /// The btn_out_Click.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void btn_out_Click(object sender, RoutedEventArgs e)
        {
            // Code 4 is the code the record grid labels with resource key TransferOut.
            TransferInOut(4);

        }

        /// <summary>
        /// The TransferInOut.
        /// </summary>
        /// <param name="funcCode">The funcCode<see cref="int"/>.</param>
        private void TransferInOut(int funcCode)
        {
            // Sends a transfer with funcCode for the selected account, without checking any
            // password field. textBox_amount is parsed, multiplied by 1,000,000 and truncated as
            // in Transfer; a result not above zero is only logged and the user sees no message.
            // All failures are logged.
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TransferInOut] funcCode=" + funcCode + " InternalTransfer" + InternalTransfer });
            try
            {
                if (cbFutAccount.SelectedItem != null)
                {
                    string key = cbFutAccount.SelectedItem.ToString();
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TransferInOut] key=" + key });
                    adiAccountItem lAccount;
                    if (dict_AcctData.TryGetValue(key, out lAccount))
                    {
                        decimal amt;
                        decimal.TryParse(textBox_amount.Text, out amt);
                        long lAmount = 0;
                        try
                        {
                            lAmount = (long)(amt * 1000000);
                        }
                        catch (Exception ex)
                        {
                            lAmount = long.MinValue;
                        }
                        if (lAmount > 0)
                        {
                            nopBankFutTransfer val = GetBankFutTransferItem();
                            val.BrokerID = lAccount.BrokerID;
                            val.Account = lAccount.Account;

                            // Currency is set only when one is selected; otherwise the request
                            // object keeps its own value.
                            if (cbCurrency.SelectedItem != null)
                            {
                                val.Currency = cbCurrency.SelectedItem.ToString();
                            }

                            val.TradeAmount = lAmount;
                            val.FunCode = funcCode;

                            // 不用期貨帳號，改用選取的銀行資訊
                            val.BankBrchID = this.Assign_BANKBRCHID;
                            val.BankAccount = this.Assign_BANKACCOUNT;
                            // For internal transfers, the typed broker ID and account replace
                            // BankID and BankAccount, and both passwords are added. Otherwise
                            // BankID and the passwords are not set. BankBrchID and BankAccount
                            // then come from the last item accepted by the BANK case, which in
                            // FUNCTION.F1 is an "Assign" entry.
                            if (InternalTransfer)
                            {
                                val.BankID = this.tbBrokerID.Text;
                                val.BankAccount = this.tbAccount.Text;
                                val.Password = this.pbPassword2.Password;
                                val.BankPassword = this.pbPassword1.Password;
                            }
                            TradeAPI.NewBankFutTransfer(funcCode, val);

                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] {
                                "[TransferInOut] NewBankFutTransfer funcCode=" + funcCode
                                + " BrokerID="+ val.BrokerID
                                + " Account="+ val.Account
                                + " Currency="+ val.Currency
                                + " TradeAmount="+ val.TradeAmount
                                + " FunCode="+ val.FunCode
                                + " BankBrchID="+ val.BankBrchID
                                + " BankAccount="+ val.BankAccount
                                + " BankID="+ val.BankID
                            });
                        }
                        else
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TransferInOut] lAmount not valid lAmount=" + lAmount });
                        }
                    }
                    else
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TransferInOut] dict_AcctData do not have key=" + key });
                    }
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TransferInOut] cbFutAccount.SelectedItem is null" });
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void tbBrokerID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        private void tbBrokerID_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void tbAccount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        private void tbAccount_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void pbPassword2_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void pbPassword1_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void btnQueryFutureAndBank_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The work is queued at ContextIdle with BeginInvoke, so it runs later on the UI thread.
        /// All three action buttons are hidden, then one is shown: index 0 btnFutureToBank and 1
        /// btnBankToFuture, both with the amount and currency rows; index 2 btnQuery, with those
        /// rows hidden. m_action records the index, and SetBankPasswordVisibility reapplies the
        /// password rows for it.
        /// </summary>
        private void comboBox_action_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
            {
                this.btnFutureToBank.Visibility = Visibility.Collapsed;
                this.btnBankToFuture.Visibility = Visibility.Collapsed;
                this.btnQuery.Visibility = Visibility.Collapsed;
                int curBtnIndex = this.comboBox_action.SelectedIndex;
                m_action = curBtnIndex;
                if (curBtnIndex >= 0)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[comboBox_action_SelectionChanged] action=" + curBtnIndex + " " + ((ComboBoxItem)comboBox_action.SelectedItem).Content.ToString() });
                    if (curBtnIndex == 0)
                    {
                        this.btnFutureToBank.Visibility = Visibility.Visible;
                        this.grid_amount.Visibility = Visibility.Visible;
                        this.grid_currency.Visibility = Visibility.Visible;
                    }
                    else if (curBtnIndex == 1)
                    {
                        this.btnBankToFuture.Visibility = Visibility.Visible;
                        this.grid_amount.Visibility = Visibility.Visible;
                        this.grid_currency.Visibility = Visibility.Visible;
                    }
                    else if (curBtnIndex == 2)
                    {
                        this.btnQuery.Visibility = Visibility.Visible;
                        this.grid_amount.Visibility = Visibility.Collapsed;
                        this.grid_currency.Visibility = Visibility.Collapsed;
                    }

                    SetBankPasswordVisibility();
                }
            });
        }

        /// <summary>
        /// Balance query from the action area, with the same input checks as btnQueryBank_Click.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            DoQueryBank(false);
        }
    }
}
