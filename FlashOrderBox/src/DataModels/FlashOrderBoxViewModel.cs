/*
 * Holds the bindable state behind a flash order box view. It covers quantity and font size,
 * bid/offer text, button enable flags, cancel captions, ATM strategy parameters, spread quantities
 * and P&L text, a start/end time window, and up to five symbol rows with status lights. Every
 * settable property goes through Prism's SetProperty, which stores the value and raises
 * PropertyChanged under the property's own name only when the value actually changes. The Status
 * setters also raise notices for the read-only LightBrush and StatusString properties computed
 * from them, so bound indicators repaint. The public view field must be assigned before
 * FilterPositionReportByAccount is set or UpdateSelectAllAccountStatus runs, because both
 * dereference it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using FlashOrderBox.ViewModels;
using I4Framework;
using Prism.Mvvm;

namespace FlashOrderBox.DataModels
{
    public class FlashOrderBoxViewModel : BindableBase
    {
        /// <summary>
        /// Back-reference to the owning view, which this class never assigns. The
        /// FilterPositionReportByAccount setter and UpdateSelectAllAccountStatus read it, so both
        /// throw NullReferenceException while it is still null.
        /// </summary>
        public Views.FlashOrderBoxView view;

        /// <summary>
        /// The quantity is kept as text, starting at "1". SetProperty raises the change as
        /// btn_ShowQty because it uses the caller's member name, not the field name.
        /// </summary>
        private string _Qty = "1";
        public string btn_ShowQty
        {
            get { return _Qty; }
            set { SetProperty(ref _Qty, value); }
        }

        /// <summary>
        /// Plain int with no range check, so zero or negative sizes are stored as given.
        /// </summary>
        private int _Fontsize = 13;
        public int btn_Fontsize
        {
            get { return _Fontsize; }
            set { SetProperty(ref _Fontsize, value); }
        }
        /// <summary>
        /// Both quote texts start null and stay so until first assigned.
        /// </summary>
        private string _OfferShow;
        private string _BidShow;
        public string BidShow
        {
            get { return _BidShow; }
            set { SetProperty(ref _BidShow, value); }
        }

        public string OfferShow
        {
            get { return _OfferShow; }
            set { SetProperty(ref _OfferShow, value); }
        }

        private Visibility _LoadingVisibility = Visibility.Collapsed;

        public Visibility LoadingVisibility
        {
            get => _LoadingVisibility;
            set
            {
                // Returns early on an equal value. SetProperty would also skip an equal value, so
                // either way no PropertyChanged fires for an unchanged visibility.
                if (_LoadingVisibility == value)
                    return;
                SetProperty(ref _LoadingVisibility, value);
            }
        }

        /// <summary>
        /// Created once per instance and exposed without a setter, so bindings always reach the
        /// same child view model.
        /// </summary>
        public NumberSetterControlViewModel NumberSetterControlViewModel { get; } = new NumberSetterControlViewModel();

        private bool _LockAccount;

        public bool LockAccount
        {
            get { return _LockAccount; }
            set { SetProperty(ref _LockAccount, value); }
        }

        private bool _EnableFlat;

        public bool EnableFlat
        {
            get { return _EnableFlat; }
            set { SetProperty(ref _EnableFlat, value); }
        }

        private bool _EnableCloseNet;

        public bool EnableCloseNet
        {
            get { return _EnableCloseNet; }
            set { SetProperty(ref _EnableCloseNet, value); }
        }

        private bool _EnableLockNet;

        public bool EnableLockNet
        {
            get { return _EnableLockNet; }
            set { SetProperty(ref _EnableLockNet, value); }
        }

        private bool _EnableReverse;

        public bool EnableReverse
        {
            get { return _EnableReverse; }
            set { SetProperty(ref _EnableReverse, value); }
        }

        /// <summary>
        /// The main quantity row starts visible and the synced quantity row starts collapsed; the
        /// two are set independently, and nothing here keeps them opposite.
        /// </summary>
        private Visibility _QtyVisibility = Visibility.Visible;
        public Visibility QtyVisibility
        {
            get => _QtyVisibility;
            set => SetProperty(ref _QtyVisibility, value);
        }

        private Visibility _SyncQtyVisibility = Visibility.Collapsed;

        public Visibility SyncQtyVisibility
        {
            get => _SyncQtyVisibility;
            set => SetProperty(ref _SyncQtyVisibility, value);
        }

        /// <summary>
        /// This caption and the next two are read from resources once, in the field initializers at
        /// construction. A later change to the resource is not seen until the property is
        /// reassigned.
        /// </summary>
        private string _CancelBuyText = Func.GetResource("FastOrderBox.k001").ToString();
        public string CancelBuyText
        {
            get => _CancelBuyText;
            set => SetProperty(ref _CancelBuyText, value);
        }

        private string _CancelSellText = Func.GetResource("FastOrderBox.k004").ToString();
        public string CancelSellText
        {
            get => _CancelSellText;
            set => SetProperty(ref _CancelSellText, value);
        }

        private string _CancelAllText = Func.GetResource("FastOrderBox.k002").ToString();
        public string CancelAllText
        {
            get => _CancelAllText;
            set => SetProperty(ref _CancelAllText, value);
        }

        /// <summary>
        /// The three cancel buttons start disabled, the bool default.
        /// </summary>
        private bool _CancelBuyEnable;

        public bool CancelBuyEnable
        {
            get => _CancelBuyEnable;
            set { SetProperty(ref _CancelBuyEnable, value); }
        }

        private bool _CancelSellEnable;

        public bool CancelSellEnable
        {
            get => _CancelSellEnable;
            set { SetProperty(ref _CancelSellEnable, value); }
        }

        private bool _CancelAllEnable;

        public bool CancelAllEnable
        {
            get => _CancelAllEnable;
            set { SetProperty(ref _CancelAllEnable, value); }
        }

        /// <summary>
        /// The initial colour is read from the view's static OM_FG_Par member when this object is
        /// constructed.
        /// </summary>
        private SolidColorBrush _MergeTickColor = Views.FlashOrderBoxView.OM_FG_Par;
        public SolidColorBrush MergeTickColor
        {
            get => _MergeTickColor;
            set
            {
                SetProperty(ref _MergeTickColor, value);
            }
        }

        /// <summary>
        /// Four independent flags; setting one does not clear the others.
        /// </summary>
        private bool _Selected_ATM1;
        public bool Selected_ATM1
        {
            get => _Selected_ATM1;
            set => SetProperty(ref _Selected_ATM1, value);
        }

        private bool _Selected_ATM2;
        public bool Selected_ATM2
        {
            get => _Selected_ATM2;
            set => SetProperty(ref _Selected_ATM2, value);
        }

        private bool _Selected_ATM3;
        public bool Selected_ATM3
        {
            get => _Selected_ATM3;
            set => SetProperty(ref _Selected_ATM3, value);
        }

        private bool _Selected_ATM4;
        public bool Selected_ATM4
        {
            get => _Selected_ATM4;
            set => SetProperty(ref _Selected_ATM4, value);
        }

        /// <summary>
        /// These ATM defaults equal those LayoutSave declares for the same names: stop loss 10, up
        /// and down parameters 10, cycle count 10, count 1, gear 10. ATM_TrackStep has no
        /// LayoutSave counterpart.
        /// </summary>
        private int _ATM_StopLoss = 10;
        public int ATM_StopLoss
        {
            get => _ATM_StopLoss;
            set => SetProperty(ref _ATM_StopLoss, value);
        }

        private int _ATM_TrackStep = 5;
        public int ATM_TrackStep
        {
            get => _ATM_TrackStep;
            set => SetProperty(ref _ATM_TrackStep, value);
        }

        private int _ATM_UpParam = 10;
        public int ATM_UpParam
        {
            get => _ATM_UpParam;
            set => SetProperty(ref _ATM_UpParam, value);
        }

        private int _ATM_DownParam = 10;
        public int ATM_DownParam
        {
            get => _ATM_DownParam;
            set => SetProperty(ref _ATM_DownParam, value);
        }

        private int _ATM_CycleCount = 10;
        public int ATM_CycleCount
        {
            get => _ATM_CycleCount;
            set => SetProperty(ref _ATM_CycleCount, value);
        }

        private int _ATM_Count = 1;
        public int ATM_Count
        {
            get => _ATM_Count;
            set => SetProperty(ref _ATM_Count, value);
        }

        private int _ATM_Gear = 10;
        public int ATM_Gear
        {
            get => _ATM_Gear;
            set => SetProperty(ref _ATM_Gear, value);
        }

        /// <summary>
        /// Starts false, while ATM_AddVolume below starts at 1 and ATM_AddVolume2 at 0, the int
        /// default.
        /// </summary>
        private bool _ATM_Enable_AddVolume;
        public bool ATM_Enable_AddVolume
        {
            get => _ATM_Enable_AddVolume;
            set => SetProperty(ref _ATM_Enable_AddVolume, value);
        }

        private int _ATM_AddVolume = 1;
        public int ATM_AddVolume
        {
            get => _ATM_AddVolume;
            set => SetProperty(ref _ATM_AddVolume, value);
        }

        private int _ATM_AddVolume2;
        public int ATM_AddVolume2
        {
            get => _ATM_AddVolume2;
            set => SetProperty(ref _ATM_AddVolume2, value);
        }

        /// <summary>
        /// Both gamma values start at 1 and, like the other ATM numbers, take any int without
        /// validation.
        /// </summary>
        private int _ATM_Gamma_Tick = 1;
        public int ATM_Gamma_Tick
        {
            get => _ATM_Gamma_Tick;
            set => SetProperty(ref _ATM_Gamma_Tick, value);
        }

        private int _ATM_Gamma_Time = 1;
        public int ATM_Gamma_Time
        {
            get => _ATM_Gamma_Time;
            set => SetProperty(ref _ATM_Gamma_Time, value);
        }

        /// <summary>
        /// The initial text comes from the FlashOrderBox.Price resource through the two-argument
        /// GetResource overload. It is evaluated once at construction.
        /// </summary>
        private string _UpdateTime = Func.GetResource("FlashOrderBox.Price", "价格").ToString();
        public string UpdateTime
        {
            get => _UpdateTime;
            set => SetProperty(ref _UpdateTime, value);
        }

        /// <summary>
        /// Buy, sell and both STP buttons start disabled.
        /// </summary>
        private bool _EnableBuy;

        public bool EnableBuy
        {
            get { return _EnableBuy; }
            set { SetProperty(ref _EnableBuy, value); }
        }

        private bool _EnableSell;

        public bool EnableSell
        {
            get { return _EnableSell; }
            set { SetProperty(ref _EnableSell, value); }
        }

        private bool _EnableBuySTP;

        public bool EnableBuySTP
        {
            get { return _EnableBuySTP; }
            set { SetProperty(ref _EnableBuySTP, value); }
        }

        private bool _EnableSellSTP;

        public bool EnableSellSTP
        {
            get { return _EnableSellSTP; }
            set { SetProperty(ref _EnableSellSTP, value); }
        }

        /// <summary>
        /// Spread quantities start at 0 and the P&amp;L strings start null, so bound text shows
        /// nothing until first set.
        /// </summary>
        private int _SpreadQty = 0;
        public int SpreadQty
        {
            get { return _SpreadQty; }
            set { SetProperty(ref _SpreadQty, value); }
        }

        private int _SpreadSumLongQty = 0;
        public int SpreadSumLongQty
        {
            get { return _SpreadSumLongQty; }
            set { SetProperty(ref _SpreadSumLongQty, value); }
        }

        private int _SpreadSumShortQty = 0;
        public int SpreadSumShortQty
        {
            get { return _SpreadSumShortQty; }
            set { SetProperty(ref _SpreadSumShortQty, value); }
        }

        private string _SpreadPnl;
        public string SpreadPnl
        {
            get { return _SpreadPnl; }
            set { SetProperty(ref _SpreadPnl, value); }
        }

        private string _SpreadPnl2;
        public string SpreadPnl2
        {
            get { return _SpreadPnl2; }
            set { SetProperty(ref _SpreadPnl2, value); }
        }

        /// <summary>
        /// A separate field: nothing in this class derives it from SpreadQty or SpreadPnl.
        /// </summary>
        private int _SpreadQty_AllAccount = 0;
        public int SpreadQty_AllAccount
        {
            get => _SpreadQty_AllAccount;
            set => SetProperty(ref _SpreadQty_AllAccount, value);
        }

        private string _SpreadPnl_AllAccount;
        public string SpreadPnl_AllAccount
        {
            get => _SpreadPnl_AllAccount;
            set => SetProperty(ref _SpreadPnl_AllAccount, value);
        }

        /// <summary>
        /// OrderCopy and OrderMultiple both start at 1 and accept any int.
        /// </summary>
        private int _OrderCopy = 1;
        public int OrderCopy
        {
            get { return _OrderCopy; }
            set { SetProperty(ref _OrderCopy, value); }
        }

        private int _OrderMultiple = 1;
        public int OrderMultiple
        {
            get { return _OrderMultiple; }
            set { SetProperty(ref _OrderMultiple, value); }
        }

        /// <summary>
        /// LockOrder and SidePanel default to true, unlike most flags here, which start false.
        /// </summary>
        private bool _LockOrder = true;
        public bool LockOrder
        {
            get { return _LockOrder; }
            set { SetProperty(ref _LockOrder, value); }
        }

        private bool _SidePanel = true;
        public bool SidePanel
        {
            get { return _SidePanel; }
            set { SetProperty(ref _SidePanel, value); }
        }

        private bool _AutoCenter;
        public bool AutoCenter
        {
            get { return _AutoCenter; }
            set
            {
                SetProperty(ref _AutoCenter, value);
            }
        }

        /// <summary>
        /// The two time-window switches start off, so StartTime and EndTime are stored but both
        /// switches read false until turned on.
        /// </summary>
        private bool _EnableStartTime;

        public bool EnableStartTime
        {
            get { return _EnableStartTime; }
            set { SetProperty(ref _EnableStartTime, value); }
        }

        private bool _EnableEndTime;

        public bool EnableEndTime
        {
            get { return _EnableEndTime; }
            set { SetProperty(ref _EnableEndTime, value); }
        }

        /// <summary>
        /// ParseExact with a time-only format fills in the current date. The value is therefore
        /// 21:00 on the day this object is constructed.
        /// </summary>
        private DateTime _StartTime = DateTime.ParseExact("21:00", "HH:mm", CultureInfo.InvariantCulture);

        public DateTime StartTime
        {
            get { return _StartTime; }
            set { SetProperty(ref _StartTime, value); }
        }

        /// <summary>
        /// Parsed the same way, giving 15:00 on the construction day. Compared as full DateTimes,
        /// this is earlier than StartTime (21:00 the same day).
        /// </summary>
        private DateTime _EndTime = DateTime.ParseExact("15:00", "HH:mm", CultureInfo.InvariantCulture);

        public DateTime EndTime
        {
            get { return _EndTime; }
            set { SetProperty(ref _EndTime, value); }
        }

        /// <summary>
        /// The initializer writes the field directly, so construction does not run the setter or
        /// its report reload.
        /// </summary>
        private bool _FilterPositionReportByAccount = true;
        public bool FilterPositionReportByAccount
        {
            get => _FilterPositionReportByAccount;
            set
            {
                // SetProperty skips notification when the value is unchanged, but the reload on
                // the next line still runs on every assignment.
                SetProperty(ref _FilterPositionReportByAccount, value);
                // Asks the view to reload the position report for the new filter setting; this
                // throws if view has not been assigned yet.
                view.DoReLoadReportByFilterAccountSetting();
            }
        }

        private int _ChaseTimes = 5;
        public int ChaseTimes
        {
            get { return _ChaseTimes; }
            set { SetProperty(ref _ChaseTimes, value); }
        }

        /// <summary>
        /// Starts at 1, the same default as LayoutSave.MergeTick.
        /// </summary>
        private int _MergeTick = 1;
        public int MergeTick
        {
            get { return _MergeTick; }
            set { SetProperty(ref _MergeTick, value); }
        }

        /// <summary>
        /// SpreadTickSize starts at 0 and ModifiedSpreadTickSize starts false. LayoutSave has a
        /// pair with the same names and types.
        /// </summary>
        private decimal _SpreadTickSize;
        public decimal SpreadTickSize
        {
            get { return _SpreadTickSize; }
            set { SetProperty(ref _SpreadTickSize, value); }
        }

        private bool _ModifiedSpreadTickSize;
        public bool ModifiedSpreadTickSize
        {
            get { return _ModifiedSpreadTickSize; }
            set { SetProperty(ref _ModifiedSpreadTickSize, value); }
        }

        //是否显示数量/倍数的另外一行
        private Visibility _QtyOrMultiplier2Visibility = Visibility.Collapsed;
        public Visibility QtyOrMultiplier2Visibility
        {
            get => _QtyOrMultiplier2Visibility;
            set => SetProperty(ref _QtyOrMultiplier2Visibility, value);
        }

        /// <summary>
        /// Starts true until UpdateSelectAllAccountStatus recomputes it from the account list.
        /// </summary>
        private bool _SelectAllAccount = true;
        public bool SelectAllAccount
        {
            get => _SelectAllAccount;
            set => SetProperty(ref _SelectAllAccount, value);
        }

        /// <summary>
        /// Sets SelectAllAccount to true only when every entry in view.accountDatas has Enable set.
        /// For example, three accounts with one disabled give false, and an empty list gives true.
        /// A null view or null list throws.
        /// </summary>
        public void UpdateSelectAllAccountStatus()
        {
            var flag_enable = true;
            foreach (var item in view.accountDatas)
            {
                if (!item.Enable)
                {
                    // One disabled account is enough to make the result false; later entries
                    // cannot set it back to true.
                    flag_enable = false;
                }
            }
            SelectAllAccount = flag_enable;
        }

        /// <summary>
        /// All six statuses start at -1. That value falls to the final branch of each mapping,
        /// giving a gray light and, for Status1 to Status5, an empty status string.
        /// </summary>
        private int _Status = -1;
        private int _Status1 = -1;
        private int _Status2 = -1;
        private int _Status3 = -1;
        private int _Status4 = -1;
        private int _Status5 = -1;
        /// <summary>
        /// Computed on every read from Status: 0 gives the OM_FG_Up resource, 1 gives OM_FG_Down, 2
        /// gives DarkOrange, and any other value gives Gray. The "as" cast returns null if the
        /// resource is not a SolidColorBrush. The setter discards whatever it is given.
        /// </summary>
        public SolidColorBrush LightBrush
        {
            get
            {
                if (Status == 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (Status == 1)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (Status == 2)
                {
                    return Brushes.DarkOrange;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set { }
        }
        /// <summary>
        /// Same mapping as LightBrush but driven by Status1; LightBrush2 to LightBrush5 repeat it
        /// for Status2 to Status5.
        /// </summary>
        public SolidColorBrush LightBrush1
        {
            get
            {
                if (Status1 == 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (Status1 == 1)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (Status1 == 2)
                {
                    return Brushes.DarkOrange;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set { }
        }
        public SolidColorBrush LightBrush2
        {
            get
            {
                if (Status2 == 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (Status2 == 1)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (Status2 == 2)
                {
                    return Brushes.DarkOrange;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set { }
        }
        public SolidColorBrush LightBrush3
        {
            get
            {
                if (Status3 == 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (Status3 == 1)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (Status3 == 2)
                {
                    return Brushes.DarkOrange;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set { }
        }
        public SolidColorBrush LightBrush4
        {
            get
            {
                if (Status4 == 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (Status4 == 1)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (Status4 == 2)
                {
                    return Brushes.DarkOrange;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set { }
        }
        public SolidColorBrush LightBrush5
        {
            get
            {
                if (Status5 == 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (Status5 == 1)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (Status5 == 2)
                {
                    return Brushes.DarkOrange;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set { }
        }
        /// <summary>
        /// SetProperty notifies Status only on a real change, but LightBrush is re-raised on every
        /// assignment, even for a repeated value. Status has no StatusString counterpart, so only
        /// the brush is raised here.
        /// </summary>
        public int Status
        {
            get { return _Status; }
            set
            {
                SetProperty(ref _Status, value);
                RaisePropertyChanged("LightBrush");
            }
        }
        /// <summary>
        /// LightBrush1 and StatusString1 have no backing fields and are computed from Status1, so
        /// they are raised here by name. Without these calls their bindings would keep showing the
        /// old state. Status2 to Status5 follow the same pattern for their own numbers.
        /// </summary>
        public int Status1
        {
            get { return _Status1; }
            set
            {
                SetProperty(ref _Status1, value);
                RaisePropertyChanged("LightBrush1");
                RaisePropertyChanged("StatusString1");
            }
        }
        public int Status2
        {
            get { return _Status2; }
            set
            {
                SetProperty(ref _Status2, value);
                RaisePropertyChanged("LightBrush2");
                RaisePropertyChanged("StatusString2");
            }
        }
        public int Status3
        {
            get { return _Status3; }
            set
            {
                SetProperty(ref _Status3, value);
                RaisePropertyChanged("LightBrush3");
                RaisePropertyChanged("StatusString3");
            }
        }
        public int Status4
        {
            get { return _Status4; }
            set
            {
                SetProperty(ref _Status4, value);
                RaisePropertyChanged("LightBrush4");
                RaisePropertyChanged("StatusString4");
            }
        }
        public int Status5
        {
            get { return _Status5; }
            set
            {
                SetProperty(ref _Status5, value);
                RaisePropertyChanged("LightBrush5");
                RaisePropertyChanged("StatusString5");
            }
        }
        /// <summary>
        /// Maps Status1 to text: 0 gives "off", 1 gives "on", 2 gives a fixed Chinese label, and
        /// anything else, including the initial -1, gives "". With the brush mapping, "off" pairs
        /// with OM_FG_Up and "on" with OM_FG_Down.
        /// </summary>
        public string StatusString1
        {
            get
            {
                if (Status1 == 0)
                {
                    return "off";
                }
                else if (Status1 == 1)
                {
                    return "on";
                }
                else if (Status1 == 2)
                {
                    return "熔断";
                }
                else
                {
                    return "";
                }
            }
            set { }
        }
        /// <summary>
        /// Same mapping as StatusString1, for Status2; StatusString3 to StatusString5 repeat it for
        /// their own statuses.
        /// </summary>
        public string StatusString2
        {
            get
            {
                if (Status2 == 0)
                {
                    return "off";
                }
                else if (Status2 == 1)
                {
                    return "on";
                }
                else if (Status2 == 2)
                {
                    return "熔断";
                }
                else
                {
                    return "";
                }
            }
            set { }
        }
        public string StatusString3
        {
            get
            {
                if (Status3 == 0)
                {
                    return "off";
                }
                else if (Status3 == 1)
                {
                    return "on";
                }
                else if (Status3 == 2)
                {
                    return "熔断";
                }
                else
                {
                    return "";
                }
            }
            set { }
        }
        public string StatusString4
        {
            get
            {
                if (Status4 == 0)
                {
                    return "off";
                }
                else if (Status4 == 1)
                {
                    return "on";
                }
                else if (Status4 == 2)
                {
                    return "熔断";
                }
                else
                {
                    return "";
                }
            }
            set { }
        }
        public string StatusString5
        {
            get
            {
                if (Status5 == 0)
                {
                    return "off";
                }
                else if (Status5 == 1)
                {
                    return "on";
                }
                else if (Status5 == 2)
                {
                    return "熔断";
                }
                else
                {
                    return "";
                }
            }
            set { }
        }

        /// <summary>
        /// The five symbol names start null and carry no derived properties; setting one raises
        /// only its own name.
        /// </summary>
        private string _SymbolName1;
        public string SymbolName1
        {
            get
            {
                return _SymbolName1;
            }
            set
            {
                SetProperty(ref _SymbolName1, value);
            }
        }

        private string _SymbolName2;
        public string SymbolName2
        {
            get
            {
                return _SymbolName2;
            }
            set
            {
                SetProperty(ref _SymbolName2, value);
            }
        }

        private string _SymbolName3;
        public string SymbolName3
        {
            get
            {
                return _SymbolName3;
            }
            set
            {
                SetProperty(ref _SymbolName3, value);
            }
        }

        private string _SymbolName4;
        public string SymbolName4
        {
            get
            {
                return _SymbolName4;
            }
            set
            {
                SetProperty(ref _SymbolName4, value);
            }
        }

        private string _SymbolName5;
        public string SymbolName5
        {
            get
            {
                return _SymbolName5;
            }
            set
            {
                SetProperty(ref _SymbolName5, value);
            }
        }

        /// <summary>
        /// SymbolVisibility3 to SymbolVisibility5 start at default(Visibility), which is Visible.
        /// Only rows 3 to 5 have a visibility property in this class.
        /// </summary>
        private Visibility _SymbolVisibility3;
        public Visibility SymbolVisibility3
        {
            get
            {
                return _SymbolVisibility3;
            }
            set
            {
                SetProperty(ref _SymbolVisibility3, value);
            }
        }

        private Visibility _SymbolVisibility4;
        public Visibility SymbolVisibility4
        {
            get
            {
                return _SymbolVisibility4;
            }
            set
            {
                SetProperty(ref _SymbolVisibility4, value);
            }
        }

        private Visibility _SymbolVisibility5;
        public Visibility SymbolVisibility5
        {
            get
            {
                return _SymbolVisibility5;
            }
            set
            {
                SetProperty(ref _SymbolVisibility5, value);
            }
        }
    }
}
