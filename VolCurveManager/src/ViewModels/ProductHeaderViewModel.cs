/*
 * Models the header row of one expiry. It keeps that expiry's child rows by fit type and turns
 * each button into an event that carries the expiry. It also moves the user row's values into and
 * out of a stored ProductHeader. Children must be added with AddChild before SetStoreData or
 * getStoreData runs; otherwise those methods find no user row and skip the copy. Save and Delete
 * only flip DeleteIsEnabled and raise their events, leaving storing and removing to the handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Puzzle.Predefine.Command;
using VolCurveManager.Enums;
using VolCurveManager.Models;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// The header row of one expiry in the product grid (autofit values), holding its settlement and
    /// user rows. Its buttons raise the events ProductInfoViewModel handles, each with the expiry.
    /// </summary>
    public class ProductHeaderViewModel : ProductBaseViewModel<ProductHeader>
    {
        /// <summary>
        /// Each expiry event passes Expiry as it reads at the moment of the click, so a later
        /// change to Expiry is reflected. OnShowMonthClick carries no argument.
        /// </summary>
        public event Action<string> OnMonthClick;
        public event Action OnShowMonthClick;
        public event Action<string> OnSnappedAutofit;
        public event Action<string> OnSnappedSettle;
        public event Action<string> OnDeleted;
        public event Action<string> OnSaved;
        public event Action<string> OnSetting;
        public event Action<string> OnRequestHistorical;

        /// <summary>
        /// Holds at most one row per FitType.
        /// </summary>
        private readonly Dictionary<FitType, ProductDataViewModel> m_mapChild = new Dictionary<FitType, ProductDataViewModel>();

        public ProductHeaderViewModel()
        {
            // The lambdas read Expiry when the command runs, not when it is created here.
            MonthClickCommand = new RelayCommand(() => OnMonthClick?.Invoke(Expiry));
            ShowMonthClickCommand = new RelayCommand(() => OnShowMonthClick?.Invoke());
            SnapAutofitCommand = new RelayCommand(() => OnSnappedAutofit?.Invoke(Expiry));
            SnapSettleCommand = new RelayCommand(() => OnSnappedSettle?.Invoke(Expiry));
            // Save and Delete go through methods because they set DeleteIsEnabled before raising
            // their events.
            SaveCommand = new RelayCommand(Save);
            DeleteCommand = new RelayCommand(Delete);
            SettingCommand = new RelayCommand(() => OnSetting?.Invoke(Expiry));
            RequestHistoricalCommand = new RelayCommand(() => OnRequestHistorical?.Invoke(Expiry));
        }

        public ICommand MonthClickCommand { get; }
        public ICommand ShowMonthClickCommand { get; }
        public ICommand SnapAutofitCommand { get; }
        public ICommand SnapSettleCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand SettingCommand { get; }
        public ICommand RequestHistoricalCommand { get; }

        public void AddChild(FitType enumFitType, ProductDataViewModel objChild)
        {
            // Assigning through the indexer replaces an earlier row of the same type instead of
            // throwing, so the last one added wins.
            m_mapChild[enumFitType] = objChild;
        }

        /// <summary>The row of that fit type, or null when the header has none.</summary>
        public ProductDataViewModel GetChild(FitType enumFitType)
        {
            return m_mapChild.TryGetValue(enumFitType, out ProductDataViewModel objChild) ? objChild : null;
        }

        /// <summary>Puts the values saved for this expiry into its user row; Delete is enabled while there are some.</summary>
        public void SetStoreData(ProductHeader objStoreData)
        {
            ProductDataViewModel objUser = GetChild(FitType.User);
            // With no user row or no stored data nothing is copied. DeleteIsEnabled still follows
            // the data: null disables Delete even when a user row exists.
            if (objUser != null && objStoreData != null)
                GlobalFunction.CopyProductData(objUser, objStoreData);
            DeleteIsEnabled = objStoreData != null;
        }

        /// <summary>The user row's values under this expiry, as they are saved.</summary>
        public ProductHeader getStoreData()
        {
            // Builds a fresh object on each call, stamped with this expiry. Without a user row it
            // carries only Expiry, but it is never null.
            ProductHeader objStoreData = new ProductHeader { Expiry = Expiry };
            ProductDataViewModel objUser = GetChild(FitType.User);
            if (objUser != null)
                GlobalFunction.CopyProductData(objStoreData, objUser);
            return objStoreData;
        }

        private void Save()
        {
            // Set first so that OnSaved handlers already see Delete enabled, the same state
            // SetStoreData gives when stored data exists.
            DeleteIsEnabled = true;
            OnSaved?.Invoke(Expiry);
        }

        private void Delete()
        {
            // Cleared before OnDeleted fires; the user row's values are not touched here.
            DeleteIsEnabled = false;
            OnDeleted?.Invoke(Expiry);
        }

        public bool IsHeader
        {
            get => m_objModel.IsHeader;
            // These flags, like the inherited columns, raise PropertyChanged on every set, even
            // when the value is unchanged.
            set { m_objModel.IsHeader = value; RaisePropertyChanged(); }
        }

        public bool IsExpand
        {
            get => m_objModel.IsExpand;
            set { m_objModel.IsExpand = value; RaisePropertyChanged(); }
        }

        public bool IsLock
        {
            get => m_objModel.IsLock;
            set { m_objModel.IsLock = value; RaisePropertyChanged(); }
        }

        public bool IsSelected
        {
            get => m_objModel.IsSelected;
            set { m_objModel.IsSelected = value; RaisePropertyChanged(); }
        }

        public bool SaveIsEnabled
        {
            get => m_objModel.SaveIsEnabled;
            set { m_objModel.SaveIsEnabled = value; RaisePropertyChanged(); }
        }

        public bool DeleteIsEnabled
        {
            get => m_objModel.DeleteIsEnabled;
            set { m_objModel.DeleteIsEnabled = value; RaisePropertyChanged(); }
        }

        public bool EditIsEnabled
        {
            get => m_objModel.EditIsEnabled;
            set { m_objModel.EditIsEnabled = value; RaisePropertyChanged(); }
        }

        public bool IsHot
        {
            get => m_objModel.IsHot;
            set { m_objModel.IsHot = value; RaisePropertyChanged(); }
        }

        public bool IsShowMonth
        {
            get => m_objModel.IsShowMonth;
            set { m_objModel.IsShowMonth = value; RaisePropertyChanged(); }
        }

        public bool IsShowMonthEnable
        {
            get => m_objModel.IsShowMonthEnable;
            set { m_objModel.IsShowMonthEnable = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The key that every event and getStoreData carry; changing it changes what the next
        /// button click reports.
        /// </summary>
        public string Expiry
        {
            get => m_objModel.Expiry;
            set { m_objModel.Expiry = value; RaisePropertyChanged(); }
        }

        public string PriceChanged
        {
            get => m_objModel.PriceChanged;
            set { m_objModel.PriceChanged = value; RaisePropertyChanged(); }
        }

        public string IVChanged
        {
            get => m_objModel.IVChanged;
            set { m_objModel.IVChanged = value; RaisePropertyChanged(); }
        }

        public string IVValueChanged
        {
            get => m_objModel.IVValueChanged;
            set { m_objModel.IVValueChanged = value; RaisePropertyChanged(); }
        }

        public string IVPercentageChanged
        {
            get => m_objModel.IVPercentageChanged;
            set { m_objModel.IVPercentageChanged = value; RaisePropertyChanged(); }
        }

        public string QuoteChanged
        {
            get => m_objModel.QuoteChanged;
            set { m_objModel.QuoteChanged = value; RaisePropertyChanged(); }
        }

        public string QuotePercentageChanged
        {
            get => m_objModel.QuotePercentageChanged;
            set { m_objModel.QuotePercentageChanged = value; RaisePropertyChanged(); }
        }

        public string StraddleChanged
        {
            get => m_objModel.StraddleChanged;
            set { m_objModel.StraddleChanged = value; RaisePropertyChanged(); }
        }

        public string StraddlePercentageChanged
        {
            get => m_objModel.StraddlePercentageChanged;
            set { m_objModel.StraddlePercentageChanged = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The ChangedType values for the IV-value and price changes sit beside their text columns
        /// and are set separately from them.
        /// </summary>
        public ChangedType IVValueChangedType
        {
            get => m_objModel.IVValueChangedType;
            set { m_objModel.IVValueChangedType = value; RaisePropertyChanged(); }
        }

        public ChangedType PriceChangedType
        {
            get => m_objModel.PriceChangedType;
            set { m_objModel.PriceChangedType = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// A SolidColorBrush belongs to the thread that created it unless it is frozen. A brush set
        /// here from another thread must be frozen first for the view to draw it.
        /// </summary>
        public SolidColorBrush ExpiryColor
        {
            get => m_objModel.ExpiryColor;
            set { m_objModel.ExpiryColor = value; RaisePropertyChanged(); }
        }
    }
}
