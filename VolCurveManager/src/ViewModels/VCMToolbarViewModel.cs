/*
 * Drives the month and stock-split toolbar of one widget instance and publishes every change on
 * channels named by product code and UniKey. InitialMonth must run first: it fetches the four
 * channels and builds one ticked MonthItem per month. It wires each item's SelectionChanged to
 * PublishMonth and fills MonthList on the view's thread. GetSetting and SetSetting save and
 * restore the toolbar through a DataObject. SetSetting silences per-item publishes with
 * m_bIsApplying, then publishes the months once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using VolCurveManager.Models;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    /// <summary>One month of the month drop-down; ticking it shows or hides that month.</summary>
    public class MonthItem : BindableBase
    {
        private bool m_bIsSelected;
        public string Month { get; set; }

        public bool IsSelected
        {
            get => m_bIsSelected;
            set
            {
                // SetProperty returns false when the value is unchanged, so SelectionChanged fires
                // only on a real tick or untick.
                if (SetProperty(ref m_bIsSelected, value))
                    SelectionChanged?.Invoke();
            }
        }

        public event Action SelectionChanged;
    }

    /// <summary>
    /// The widget's toolbar: which option months the grid and charts show, whether stock-split
    /// strikes are drawn, and collapse/expand of the grid. Each change is published on the
    /// widget's "VolCurveManager.Toolbar*-{code}-{UniKey}" channels that ProductInfoViewModel and
    /// VolatilityCurveGraphViewModel subscribe to.
    /// </summary>
    public class VCMToolbarViewModel : BindableBase
    {
        private readonly VCMToolbar m_objModel = new VCMToolbar { MonthList = new ObservableCollection<object>() };
        private string m_strVarietyNameCode = "";
        private int m_iUniKey;
        /// <summary>
        /// True only while SetSetting changes the items. PublishMonth returns early during that
        /// time, so applying ten months publishes once instead of ten times.
        /// </summary>
        private bool m_bIsApplying;
        /// <summary>The thread that made the view model (the view's), which owns the bound month list.</summary>
        private readonly Dispatcher m_objDispatcher = Dispatcher.CurrentDispatcher;
        private IEventPlatform m_objMonthChangedEventPlatform;
        private IEventPlatform m_objCollapseListEventPlatform;
        private IEventPlatform m_objExpandListEventPlatform;
        private IEventPlatform m_objIsDisplayStockSplitChangedEventPlatform;

        public VCMToolbarViewModel()
        {
            // Before InitialMonth runs, the channels are null and these commands do nothing.
            CollapseListCommand = new RelayCommand(() => m_objCollapseListEventPlatform?.Publish());
            ExpandListCommand = new RelayCommand(() => m_objExpandListEventPlatform?.Publish());
        }

        public ICommand CollapseListCommand { get; }
        public ICommand ExpandListCommand { get; }

        /// <summary>First entry is the drop-down's caption, then one MonthItem per option month.</summary>
        public ObservableCollection<object> MonthList => m_objModel.MonthList;

        public bool IsDisplayStockSplit
        {
            get => m_objModel.IsDisplayStockSplit;
            set
            {
                // Returns early on an unchanged value so nothing is republished. SetSetting
                // bypasses this setter so that it publishes regardless.
                if (m_objModel.IsDisplayStockSplit == value) return;
                m_objModel.IsDisplayStockSplit = value;
                RaisePropertyChanged();
                m_objIsDisplayStockSplitChangedEventPlatform?.Publish(value);
            }
        }

        public bool IsVisibleStockSplitControl
        {
            get => m_objModel.IsVisibleStockSplitControl;
            set { m_objModel.IsVisibleStockSplitControl = value; RaisePropertyChanged(); }
        }

        /// <summary>Lists the product's months (all ticked) and joins the widget's toolbar channels.</summary>
        public void InitialMonth(ClassTypeInfo objInfo, int iUniKey)
        {
            // Set before WriteLog and the channel names, since both embed these values.
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            WriteLog();

            IEventPlatformFactory objFactory = VolCurveManagerModule.m_objEventPlatformFactory;
            // With code "X" and key 3 this gives "VolCurveManager.ToolbarMonthChanged-X-3", so two
            // widgets on one product with different keys use different channel names.
            m_objMonthChangedEventPlatform = objFactory.FetchEventPlatform($"VolCurveManager.ToolbarMonthChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objCollapseListEventPlatform = objFactory.FetchEventPlatform($"VolCurveManager.ToolbarCollapseList-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objExpandListEventPlatform = objFactory.FetchEventPlatform($"VolCurveManager.ToolbarExpandList-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objIsDisplayStockSplitChangedEventPlatform = objFactory.FetchEventPlatform($"VolCurveManager.ToolbarIsDisplayStockSplitChanged-{m_strVarietyNameCode}-{m_iUniKey}");

            // IsSelected is set in the initializer before the handler is attached, so building the
            // items publishes nothing.
            List<MonthItem> arrItem = objInfo.MonthList.Select(strMonth => new MonthItem { Month = GlobalFunction.ConvertMonthToDisplay(strMonth), IsSelected = true }).ToList();
            foreach (MonthItem objItem in arrItem)
                objItem.SelectionChanged += PublishMonth;

            // A null symbol set counts as no split, which hides the control.
            bool bHasStockSplit = objInfo.SymbolInfoHashSet != null && objInfo.SymbolInfoHashSet.Any(objSymbol => GlobalFunction.IsStockSplit(objSymbol.Symbol));
            Action fill = () =>
            {
                // The caption string goes in at index 0, so SelectedMonths and SetSetting use
                // OfType<MonthItem> to skip it.
                MonthList.Clear();
                MonthList.Add("Month");
                foreach (MonthItem objItem in arrItem)
                    MonthList.Add(objItem);
                IsVisibleStockSplitControl = bHasStockSplit;
            };
            // Invoke is synchronous, so MonthList is filled by the time InitialMonth returns,
            // whichever thread called it.
            if (m_objDispatcher.CheckAccess())
                fill();
            else
                m_objDispatcher.Invoke(DispatcherPriority.Send, fill);
        }

        /// <summary>IsDisplayStockSplit (bool) and MonthSelection (the ticked months, comma-separated).</summary>
        public DataObject GetSetting()
        {
            DataObject objSetting = new DataObject();
            objSetting.SetData("IsDisplayStockSplit", IsDisplayStockSplit);
            // The months are the display strings from ConvertMonthToDisplay, which is the same
            // text SetSetting matches against.
            objSetting.SetData("MonthSelection", string.Join(",", SelectedMonths()));
            return objSetting;
        }

        /// <summary>
        /// Applies a saved toolbar: the stock-split switch, and the saved months that still exist
        /// (an empty or outdated selection keeps every month); then publishes the months once.
        /// </summary>
        public void SetSetting(DataObject objSetting)
        {
            // A missing or unparsable value leaves the switch false.
            bool.TryParse(objSetting.GetData("IsDisplayStockSplit")?.ToString(), out bool bIsDisplayStockSplit);
            // A missing entry gives an empty list; "A,,B" gives A and B, with the empty entry
            // dropped.
            List<string> arrSaved = (objSetting.GetData("MonthSelection")?.ToString() ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<MonthItem> arrItem = MonthList.OfType<MonthItem>().ToList();
            bool bAnyKnown = arrItem.Any(objItem => arrSaved.Contains(objItem.Month));

            m_bIsApplying = true;
            foreach (MonthItem objItem in arrItem)
                objItem.IsSelected = !bAnyKnown || arrSaved.Contains(objItem.Month);
            m_bIsApplying = false;

            // Written to the model directly so the value is published even when it did not change.
            m_objModel.IsDisplayStockSplit = bIsDisplayStockSplit;
            RaisePropertyChanged(nameof(IsDisplayStockSplit));
            m_objIsDisplayStockSplitChangedEventPlatform?.Publish(bIsDisplayStockSplit);
            PublishMonth();
        }

        private List<string> SelectedMonths()
        {
            return MonthList.OfType<MonthItem>().Where(objItem => objItem.IsSelected).Select(objItem => objItem.Month).ToList();
        }

        private void PublishMonth()
        {
            if (m_bIsApplying) return;
            List<string> arrMonth = SelectedMonths();
            WriteLog("Month:" + string.Join(",", arrMonth));
            // Publishes a List<string> of display months in MonthList order. Publishes nothing
            // before InitialMonth, because the channel is still null.
            m_objMonthChangedEventPlatform?.Publish(arrMonth);
        }


        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][VCMToolbarViewModel]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
