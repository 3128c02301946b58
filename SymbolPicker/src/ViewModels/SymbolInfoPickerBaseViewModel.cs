/*
 * Base view models for the symbol pickers. BaseViewModel holds the bindable flags and visibility
 * switches that the view binds to, along with the symbol info service, and leaves item loading,
 * month display and selection retrieval to subclasses. ResetState rebuilds the items first and
 * then the month items. Setting MergeUseProtfolio and setting ClassInfo each start a rebuild
 * through the subclass hooks. SymbolInfoPickerBaseViewModel adds a class-type selection, and every
 * assignment to it reloads the item source.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Windows;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so RaisePropertyChanged notifies bound views. Each setter
    /// passes its property name as a string literal, so renaming a property means changing that
    /// string as well.
    /// </summary>
    public abstract class BaseViewModel : BindableBase
    {
        /// <summary>
        /// Set only by the constructor, and protected so that subclasses can query symbol data
        /// through it.
        /// </summary>
        protected ISymbolInfoService symbolInfoService;

        protected bool isReady;
        public bool IsReady
        {
            get => isReady;
            set
            {
                // Equal-value guard: assigning the current value raises no notification. The
                // unguarded setters below notify on every assignment.
                if (isReady == value)
                    return;

                isReady = value;
                RaisePropertyChanged("IsReady");
            }
        }

        protected bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                    return;

                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        bool _FilterByTradableTime;
        public bool FilterByTradableTime
        {
            get => _FilterByTradableTime;
            set
            {
                _FilterByTradableTime = value;
                RaisePropertyChanged("FilterByTradableTime");
            }
        }

        bool _MergeUseProtfolio = true;
        public bool MergeUseProtfolio
        {
            get => _MergeUseProtfolio;
            set
            {
                _MergeUseProtfolio = value;
                RaisePropertyChanged("MergeUseProtfolio");

                // Every assignment, even of the same value, calls the subclass hook
                // OnSymbolInfoUpdate after the notification. The bound view therefore already sees
                // the new flag when the items are rebuilt.
                OnSymbolInfoUpdate();
            }
        }

        Visibility _VisibilitySelectAll;
        public Visibility VisibilitySelectAll
        {
            get => _VisibilitySelectAll;
            set
            {
                _VisibilitySelectAll = value;
                RaisePropertyChanged("VisibilitySelectAll");
            }
        }

        bool _ShowMonth;
        public bool ShowMonth
        {
            get => _ShowMonth;
            set
            {
                _ShowMonth = value;
                RaisePropertyChanged("ShowMonth");
            }
        }

        /// <summary>
        /// Starts as Collapsed, like VisibilityNewStrategyMode and SelectAllVisibility. The other
        /// Visibility fields start at the enum's default value, which is Visible.
        /// </summary>
        Visibility _VisibilityMerge = Visibility.Collapsed;
        public Visibility VisibilityMerge
        {
            get => _VisibilityMerge;
            set
            {
                _VisibilityMerge = value;
                RaisePropertyChanged("VisibilityMerge");
            }
        }

        Visibility _VisibilityNewStrategyMode = Visibility.Collapsed;
        public Visibility VisibilityNewStrategyMode
        {
            get => _VisibilityNewStrategyMode;
            set
            {
                _VisibilityNewStrategyMode = value;
                RaisePropertyChanged("VisibilityNewStrategyMode");
            }
        }

        Visibility _VisibilityExchange;
        public Visibility VisibilityExchange
        {
            get => _VisibilityExchange;
            set
            {
                _VisibilityExchange = value;
                RaisePropertyChanged("VisibilityExchange");
            }
        }

        Visibility _VisibilityClassType;
        public Visibility VisibilityClassType
        {
            get => _VisibilityClassType;
            set
            {
                _VisibilityClassType = value;
                RaisePropertyChanged("VisibilityClassType");
            }
        }

        bool _IsEnableExchange = true;
        public bool IsEnableExchange
        {
            get => _IsEnableExchange;
            set
            {
                _IsEnableExchange = value;
                RaisePropertyChanged("IsEnableExchange");
            }
        }
        bool _IsEnableClassType = true;
        public bool IsEnableClassType
        {
            get => _IsEnableClassType;
            set
            {
                _IsEnableClassType = value;
                RaisePropertyChanged("IsEnableClassType");
            }
        }

        bool _IsMerge;
        public bool IsMerge
        {
            get => _IsMerge;
            set
            {
                _IsMerge = value;
                RaisePropertyChanged("IsMerge");
            }
        }
        /// <summary>
        /// No range check is made here; any int is stored and notified.
        /// </summary>
        int _SelectionType;
        public int SelectionType
        {
            get => _SelectionType;
            set
            {
                _SelectionType = value;
                RaisePropertyChanged("SelectionType");
            }
        }
        bool _ProductSelectorWindowMode;
        public bool ProductSelectorWindowMode
        {
            get => _ProductSelectorWindowMode;
            set
            {
                _ProductSelectorWindowMode = value;
                RaisePropertyChanged("ProductSelectorWindowMode");
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null. The setter replaces the list reference, so
        /// changing the list's contents in place raises no notification.
        /// </summary>
        List<string> _DefaultSelectSymbolList = new List<string>();
        public List<string> DefaultSelectSymbolList
        {
            get => _DefaultSelectSymbolList;
            set
            {
                _DefaultSelectSymbolList = value;
                RaisePropertyChanged("DefaultSelectSymbolList");
            }
        }

        Visibility _OptionVisibility;
        public Visibility OptionVisibility
        {
            get => _OptionVisibility;
            set
            {
                if (_OptionVisibility == value)
                    return;

                _OptionVisibility = value;
                RaisePropertyChanged("OptionVisibility");
            }
        }

        Visibility _StockFutureVisibility;
        public Visibility StockFutureVisibility
        {
            get => _StockFutureVisibility;
            set
            {
                if (_StockFutureVisibility == value)
                    return;
                _StockFutureVisibility = value;
                RaisePropertyChanged("StockFutureVisibility");
            }
        }

        /// <summary>
        /// Plain auto-properties without change notification, so the view is not told when they are
        /// reassigned.
        /// </summary>
        public ExchangeInfo OpenExchangeInfo { get; set; }
        public ClassTypeInfo OpenClassTypeInfo { get; set; }

        /// <summary>
        /// Each subclass decides the concrete type these return; callers receive object and must
        /// cast.
        /// </summary>
        public abstract object GetSelected();
        public abstract object GetAllSymbol();

        public BaseViewModel(ISymbolInfoService symbolInfoService)
        {
            this.symbolInfoService = symbolInfoService;
        }
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            OnSymbolInfoUpdate();
        }

        /// <summary>
        /// InitializeItemsSource builds the picker's items. OnSymbolInfoUpdate is the rebuild hook
        /// that runs whenever MergeUseProtfolio is set.
        /// </summary>
        protected abstract void InitializeItemsSource();
        protected abstract void OnSymbolInfoUpdate();

        public abstract void ShowMonthItem();

        /// <summary>
        /// Does nothing here; only overrides add behaviour.
        /// </summary>
        public virtual void Release()
        {

        }
        /// <summary>
        /// The items are rebuilt before ShowMonthItem runs, so the month display is applied to the
        /// new item source and not the old one.
        /// </summary>
        public virtual void ResetState()
        {
            InitializeItemsSource();
            ShowMonthItem();
        }

        Visibility _SelectAllVisibility = Visibility.Collapsed;
        public Visibility SelectAllVisibility
        {
            get => _SelectAllVisibility;
            set
            {
                if (_SelectAllVisibility == value)
                    return;
                _SelectAllVisibility = value;
                RaisePropertyChanged("SelectAllVisibility");
            }
        }



    }

    public abstract class SymbolInfoPickerBaseViewModel : BaseViewModel
    {
        ClassTypeInfo classInfo;
        public ClassTypeInfo ClassInfo
        {
            get => classInfo;
            // Every assignment, including null or the same object, reloads the items at once
            // through InitializeItemsSource. No change notification is raised for ClassInfo
            // itself.
            set
            {
                classInfo = value;
                InitializeItemsSource();
            }
        }
        public SymbolInfoPickerBaseViewModel(ISymbolInfoService symbolInfoService):base(symbolInfoService)
        {
        }

    }
}
