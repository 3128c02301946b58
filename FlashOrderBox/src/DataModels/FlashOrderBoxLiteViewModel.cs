/*
 * Stores the bindable state of a compact order panel. That state covers the quantity and font
 * size, the bid and offer display strings, enable flags for the order and position buttons,
 * captions and enable flags for the cancel buttons, and visibility switches. It also holds the
 * selections and integer parameters for four ATM choices. Every property stores its value through
 * Prism's SetProperty, so PropertyChanged is raised only when the stored value changes. The only
 * logic is UpdateSelectAllAccountStatus, which reads the account list on the assigned view and
 * folds it into SelectAllAccount, so view must be set before that method is called.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Views;
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Media;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using Predefine;
using FlashOrderBox.ViewModels;

namespace FlashOrderBox.DataModels
{
    public class FlashOrderBoxLiteViewModel : BindableBase
    {
        /// <summary>
        /// This is a public field, not a property, so assigning it raises no change notification.
        /// UpdateSelectAllAccountStatus dereferences it directly, so calling that method while view
        /// is null throws a NullReferenceException.
        /// </summary>
        public FlashOrderBoxLite view;

        #region Value

        /// <summary>
        /// The quantity is held as a string rather than a number, so whatever is assigned is shown
        /// as is, with no parsing or range check. It starts at "1".
        /// </summary>
        private string _Qty = "1";
        /// <summary>
        /// The default font size of 13 applies until a caller assigns btn_Fontsize.
        /// </summary>
        private int _Fontsize = 13;

        private string _OfferShow;
        private string _BidShow;

        private bool _LockAccount;
        private bool _EnableFlat;
        private bool _EnableCloseNet;
        private bool _EnableLockNet;
        private bool _EnableReverse;
        /// <summary>
        /// This field has no initializer, so it starts as Visibility.Visible, the enum's zero
        /// value. The loading and sync-quantity switches below are explicitly started as Collapsed.
        /// </summary>
        private Visibility _QtyVisibility;
        private Visibility _LoadingVisibility = Visibility.Collapsed;
        private Visibility _SyncQtyVisibility = Visibility.Collapsed;

        /// <summary>
        /// The three cancel captions are looked up through Func.GetResource once, when the object
        /// is constructed, and converted with ToString(). Changing the resource afterwards does not
        /// update them unless the caption setters are called.
        /// </summary>
        private string _CancelBuyText = Func.GetResource("FastOrderBox.k001", null).ToString();
        private string _CancelSellText = Func.GetResource("FastOrderBox.k004", null).ToString();
        private string _CancelAllText = Func.GetResource("FastOrderBox.k002", null).ToString();
        private bool _CancelBuyEnable;
        private bool _CancelSellEnable;
        private bool _CancelAllEnable;
        /// <summary>
        /// The brush is read once from the static FlashOrderBoxView.OM_FG_Par during construction.
        /// Reassigning that static field later does not change MergeTickColor on objects that
        /// already exist.
        /// </summary>
        private SolidColorBrush _MergeTickColor = FlashOrderBoxView.OM_FG_Par;

        //ATM後端
        private bool _Selected_ATM1 = false;
        /// <summary>
        /// Like the first selection, the other three ATM selections start unselected.
        /// </summary>
        private bool _Selected_ATM2 = false;
        private bool _Selected_ATM3 = false;
        private bool _Selected_ATM4 = false;

        /// <summary>
        /// These ATM parameters are plain ints with no range checks in their setters, so zero or
        /// negative values are stored and published unchanged. The defaults here are what a fresh
        /// panel shows before anything is assigned.
        /// </summary>
        private int _ATM_StopLoss = 10;
        private int _ATM_TrackStep = 5;
        private int _ATM_UpParam = 10;
        private int _ATM_DownParam = 10;
        private int _ATM_CycleCount = 10;
        private int _ATM_Count = 1;
        private int _ATM_Gear = 10;
        private bool _ATM_Enable_AddVolume = false;
        private int _ATM_AddVolume = 1;
        /// <summary>
        /// Unlike the neighbouring counts, which start at 1 or more, this one starts at 0.
        /// </summary>
        private int _ATM_AddVolume2 = 0;
        private int _ATM_Gamma_Tick = 1;
        private int _ATM_Gamma_Time = 1;

        /// <summary>
        /// This text is resolved once at construction through Func.GetResource, with a second
        /// argument supplied, unlike the cancel captions, which pass null.
        /// </summary>
        private string _UpdateTime = Func.GetResource("FlashOrderBox.Price", "价格").ToString();
        private bool _EnableBuy;
        private bool _EnableSell;
        private bool _EnableBuySTP;
        private bool _EnableSellSTP;
        #endregion Value

        #region init

        //报单点差Number Control
        public NumberSetterControlViewModel NumberSetterControlViewModel { get; } = new NumberSetterControlViewModel();

        /// <summary>
        /// AutoCenter starts false.
        /// </summary>
        private bool _AutoCenter;
        #endregion init

        public string btn_ShowQty
        {
            get
            {
                return this._Qty;
            }
            set
            {
                // Prism's SetProperty compares the old and new values and returns without raising
                // PropertyChanged when they are equal. This is why assigning the same quantity
                // twice causes no redundant UI refresh.
                this.SetProperty(ref _Qty, value);
            }
        }

        public int btn_Fontsize
        {
            get
            {
                return this._Fontsize;
            }
            set
            {
                this.SetProperty(ref _Fontsize, value);
            }
        }

        public string BidShow
        {
            get
            {
                return this._BidShow;
            }
            set
            {
                this.SetProperty(ref _BidShow, value);
            }
        }

        public string OfferShow
        {
            get
            {
                return this._OfferShow;
            }
            set
            {
                this.SetProperty(ref _OfferShow, value);
            }
        }

        public Visibility LoadingVisibility
        {
            get
            {
                return this._LoadingVisibility;
            }
            set
            {
                if(this._LoadingVisibility == value)
                {
                    return;
                }

                // SetProperty raises PropertyChanged for LoadingVisibility only after the field
                // has been written.
                this.SetProperty(ref _LoadingVisibility, value);
            }
        }

        public bool LockAccount
        {
            get
            {
                return this._LockAccount;
            }
            set
            {
                this.SetProperty(ref _LockAccount, value);
            }
        }

        public bool EnableFlat
        {
            get
            {
                return this._EnableFlat;
            }
            set
            {
                this.SetProperty(ref _EnableFlat, value);
            }
        }

        public bool EnableCloseNet
        {
            get
            {
                return this._EnableCloseNet;
            }
            set
            {
                this.SetProperty(ref _EnableCloseNet, value);
            }
        }

        public bool EnableLockNet
        {
            get
            {
                return this._EnableLockNet;
            }
            set
            {
                this.SetProperty(ref _EnableLockNet, value);
            }
        }

        public bool EnableReverse
        {
            get
            {
                return this._EnableReverse;
            }
            set
            {
                this.SetProperty(ref _EnableReverse, value);
            }
        }

        public Visibility QtyVisibility
        {
            get
            {
                return this._QtyVisibility;
            }
            set
            {
                this.SetProperty(ref _QtyVisibility, value);
            }
        }

        public Visibility SyncQtyVisibility
        {
            get
            {
                return this._SyncQtyVisibility;
            }
            set
            {
                this.SetProperty(ref _SyncQtyVisibility, value);
            }
        }

        public string CancelBuyText
        {
            get
            {
                return this._CancelBuyText;
            }
            set
            {
                this.SetProperty(ref _CancelBuyText, value);
            }
        }

        public string CancelSellText
        {
            get
            {
                return this._CancelSellText;
            }
            set
            {
                this.SetProperty(ref _CancelSellText, value);
            }
        }

        public string CancelAllText
        {
            get
            {
                return this._CancelAllText;
            }
            set
            {
                this.SetProperty(ref _CancelAllText, value);
            }
        }

        public bool CancelBuyEnable
        {
            get
            {
                return this._CancelBuyEnable;
            }
            set
            {
                this.SetProperty(ref _CancelBuyEnable, value);
            }
        }

        public bool CancelSellEnable
        {
            get
            {
                return this._CancelSellEnable;
            }
            set
            {
                this.SetProperty(ref _CancelSellEnable, value);
            }
        }

        public bool CancelAllEnable
        {
            get
            {
                return this._CancelAllEnable;
            }
            set
            {
                this.SetProperty(ref _CancelAllEnable, value);
            }
        }

        public SolidColorBrush MergeTickColor
        {
            get
            {
                return this._MergeTickColor;
            }
            set
            {
                this.SetProperty(ref _MergeTickColor, value);
            }
        }

        public bool Selected_ATM1
        {
            get
            {
                return this._Selected_ATM1;
            }
            set
            {
                this.SetProperty(ref _Selected_ATM1, value);
            }
        }

        public bool Selected_ATM2
        {
            get
            {
                return this._Selected_ATM2;
            }
            set
            {
                this.SetProperty(ref _Selected_ATM2, value);
            }
        }

        public bool Selected_ATM3
        {
            get
            {
                return this._Selected_ATM3;
            }
            set
            {
                this.SetProperty(ref _Selected_ATM3, value);
            }
        }

        public bool Selected_ATM4
        {
            get
            {
                return this._Selected_ATM4;
            }
            set
            {
                this.SetProperty(ref _Selected_ATM4, value);
            }
        }

        public int ATM_StopLoss
        {
            get
            {
                return this._ATM_StopLoss;
            }
            set
            {
                this.SetProperty(ref _ATM_StopLoss, value);
            }
        }

        public int ATM_TrackStep
        {
            get
            {
                return this._ATM_TrackStep;
            }
            set
            {
                this.SetProperty(ref _ATM_TrackStep, value);
            }
        }

        public int ATM_UpParam
        {
            get
            {
                return this._ATM_UpParam;
            }
            set
            {
                this.SetProperty(ref _ATM_UpParam, value);
            }
        }

        public int ATM_DownParam
        {
            get
            {
                return this._ATM_DownParam;
            }
            set
            {
                this.SetProperty(ref _ATM_DownParam, value);
            }
        }

        public int ATM_CycleCount
        {
            get
            {
                return this._ATM_CycleCount;
            }
            set
            {
                this.SetProperty(ref _ATM_CycleCount, value);
            }
        }

        public int ATM_Count
        {
            get
            {
                return this._ATM_Count;
            }
            set
            {
                this.SetProperty(ref _ATM_Count, value);
            }
        }

        public int ATM_Gear
        {
            get
            {
                return this._ATM_Gear;
            }
            set
            {
                this.SetProperty(ref _ATM_Gear, value);
            }
        }

        public bool ATM_Enable_AddVolume
        {
            get
            {
                return this._ATM_Enable_AddVolume;
            }
            set
            {
                this.SetProperty(ref _ATM_Enable_AddVolume, value);
            }
        }

        //[EN]ATM (Profit-Taking) lot size [CN][i18n]ATM(止盈)口数
        public int ATM_AddVolume
        {
            get
            {
                return this._ATM_AddVolume;
            }
            set
            {
                this.SetProperty(ref _ATM_AddVolume, value);
            }
        }

        //[EN]ATM 【Trailing Stop Profit Threshold(Tick Offset)】
        //CN[i18n] ATM 【移动止损利润门槛[报价刻度数]】
        public int ATM_AddVolume2
        {
            get
            {
                return this._ATM_AddVolume2;
            }
            set
            {
                this.SetProperty(ref _ATM_AddVolume2, value);
            }
        }

        public int ATM_Gamma_Tick
        {
            get
            {
                return this._ATM_Gamma_Tick;
            }
            set
            {
                this.SetProperty(ref _ATM_Gamma_Tick, value);
            }
        }

        public int ATM_Gamma_Time
        {
            get
            {
                return this._ATM_Gamma_Time;
            }
            set
            {
                this.SetProperty(ref _ATM_Gamma_Time, value);
            }
        }

        public string UpdateTime
        {
            get
            {
                return this._UpdateTime;
            }
            set
            {
                this.SetProperty(ref _UpdateTime, value);
            }
        }

        public bool EnableBuy
        {
            get
            {
                return this._EnableBuy;
            }
            set
            {
                this.SetProperty(ref _EnableBuy, value);
            }
        }

        public bool EnableSell
        {
            get
            {
                return this._EnableSell;
            }
            set
            {
                this.SetProperty(ref _EnableSell, value);
            }
        }

        public bool EnableBuySTP
        {
            get
            {
                return this._EnableBuySTP;
            }
            set
            {
                this.SetProperty(ref _EnableBuySTP, value);
            }
        }

        public bool EnableSellSTP
        {
            get
            {
                return this._EnableSellSTP;
            }
            set
            {
                this.SetProperty(ref _EnableSellSTP, value);
            }
        }

        public bool AutoCenter
        {
            get
            {
                return this._AutoCenter;
            }
            set
            {
                this.SetProperty(ref _AutoCenter, value);
            }
        }

        /// <summary>
        /// The flag starts true, so the select-all state reads as checked until
        /// UpdateSelectAllAccountStatus runs for the first time.
        /// </summary>
        private bool _SelectAllAccount = true;
        public bool SelectAllAccount
        {
            get
            {
                return this._SelectAllAccount;
            }
            set
            {
                this.SetProperty(ref _SelectAllAccount, value);
            }
        }

        /// <summary>
        /// Sets SelectAllAccount to true only when every entry in view.accountDatas has Enable set.
        /// A single disabled account makes it false. For example, three accounts with Enable true,
        /// false and true give false. An empty list leaves the result true. The accounts themselves
        /// are only read, never changed.
        /// </summary>
        public void UpdateSelectAllAccountStatus()
        {
            // The value starts optimistic and can only be turned off inside the loop. The loop
            // does not stop at the first disabled account, but the outcome is the same.
            bool temp = true;
            foreach (var item in this.view.accountDatas)
            {
                if (!item.Enable)
                {
                    temp = false;
                }
            }

            // Writing through the property rather than the field lets bound controls refresh. No
            // PropertyChanged is raised if the value is unchanged.
            this.SelectAllAccount = temp;
        }
    }
}
