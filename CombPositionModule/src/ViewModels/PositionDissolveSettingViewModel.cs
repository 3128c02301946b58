/*
 * Exposes the position-dissolve settings to data binding: each public property reads and writes
 * one field of a private PositionDissolveSettingData and raises a change notification when the
 * value actually changes. The view model keeps no values of its own, so the data object is the
 * single store. Bindings learn of new values only through these setters, so writing m_objModel
 * fields directly would leave the screen stale. WriteLog tags each message with the class and the
 * calling member before passing it to the module logger.
 */
namespace CombPositionModule.ViewModels
{
    using global::CombPositionModule.Models;
    using System.Runtime.CompilerServices;
    using global::CombPositionModule.Views;

    public class PositionDissolveSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Reference to the owning view; it starts null, so any code that uses it must run after
        /// something has assigned it.
        /// </summary>
        public PositionDissolveSettingView parent = null;
        public string StrategyText
        {
            get { return m_objModel.StrategyText; }
            set
            {
                // An equal value returns early, so setting the same text again raises no
                // PropertyChanged; string == compares contents and treats two nulls as equal.
                if (m_objModel.StrategyText == value) return;
                m_objModel.StrategyText = value;
                // The string passed here must match the property name exactly, or bindings to
                // StrategyText never refresh; every setter below follows the same pattern.
                OnPropertyChanged("StrategyText");
            }
        }
        public string ProductText
        {
            get { return m_objModel.ProductText; }
            set
            {
                if (m_objModel.ProductText == value) return;
                m_objModel.ProductText = value;
                OnPropertyChanged("ProductText");
            }
        }
        public string SumLongQtyText
        {
            get { return m_objModel.SumLongQtyText; }
            set
            {
                if (m_objModel.SumLongQtyText == value) return;
                m_objModel.SumLongQtyText = value;
                OnPropertyChanged("SumLongQtyText");
            }
        }
        public string SumShortQtyText
        {
            get { return m_objModel.SumShortQtyText; }
            set
            {
                if (m_objModel.SumShortQtyText == value) return;
                m_objModel.SumShortQtyText = value;
                OnPropertyChanged("SumShortQtyText");
            }
        }
        public bool LongStackPanelEnable
        {
            get { return m_objModel.LongStackPanelEnable; }
            set
            {
                if (m_objModel.LongStackPanelEnable == value) return;
                m_objModel.LongStackPanelEnable = value;
                OnPropertyChanged("LongStackPanelEnable");
            }
        }

        public bool ShortStackPanelEnable
        {
            get { return m_objModel.ShortStackPanelEnable; }
            set
            {
                if (m_objModel.ShortStackPanelEnable == value) return;
                m_objModel.ShortStackPanelEnable = value;
                OnPropertyChanged("ShortStackPanelEnable");
            }
        }
        /// <summary>
        /// Starts null because the data class gives this field no initial value, unlike the other
        /// text properties, which start empty.
        /// </summary>
        public string LongIntegerUpDownText
        {
            get { return m_objModel.LongIntegerUpDownText; }
            set
            {
                if (m_objModel.LongIntegerUpDownText == value) return;
                m_objModel.LongIntegerUpDownText = value;
                OnPropertyChanged("LongIntegerUpDownText");
            }
        }
        public string ShortIntegerUpDownText
        {
            get { return m_objModel.ShortIntegerUpDownText; }
            set
            {
                if (m_objModel.ShortIntegerUpDownText == value) return;
                m_objModel.ShortIntegerUpDownText = value;
                OnPropertyChanged("ShortIntegerUpDownText");
            }
        }
        /// <summary>
        /// Minimum and maximum both start at 1, so until a caller widens the range the only allowed
        /// value is 1; the setters do not check that the minimum stays at or below the maximum.
        /// </summary>
        public int LongIntegerUpDownMinimum
        {
            get { return m_objModel.LongIntegerUpDownMinimum; }
            set
            {
                if (m_objModel.LongIntegerUpDownMinimum == value) return;
                m_objModel.LongIntegerUpDownMinimum = value;
                OnPropertyChanged("LongIntegerUpDownMinimum");
            }
        }
        public int ShortIntegerUpDownMinimum
        {
            get { return m_objModel.ShortIntegerUpDownMinimum; }
            set
            {
                if (m_objModel.ShortIntegerUpDownMinimum == value) return;
                m_objModel.ShortIntegerUpDownMinimum = value;
                OnPropertyChanged("ShortIntegerUpDownMinimum");
            }
        }
        public int LongIntegerUpDownMaximum
        {
            get { return m_objModel.LongIntegerUpDownMaximum; }
            set
            {
                if (m_objModel.LongIntegerUpDownMaximum == value) return;
                m_objModel.LongIntegerUpDownMaximum = value;
                OnPropertyChanged("LongIntegerUpDownMaximum");
            }
        }
        public int ShortIntegerUpDownMaximum
        {
            get { return m_objModel.ShortIntegerUpDownMaximum; }
            set
            {
                if (m_objModel.ShortIntegerUpDownMaximum == value) return;
                m_objModel.ShortIntegerUpDownMaximum = value;
                OnPropertyChanged("ShortIntegerUpDownMaximum");
            }
        }
        /// <summary>
        /// Defaults to 1, and the setter accepts any integer without a range check.
        /// </summary>
        public int objectType_SettingLongShort
        {
            get { return m_objModel.objectType_SettingLongShort; }
            set
            {
                if (m_objModel.objectType_SettingLongShort == value) return;
                m_objModel.objectType_SettingLongShort = value;
                OnPropertyChanged("objectType_SettingLongShort");
            }
        }

        /// <summary>
        /// CallerMemberName fills strCaller with the calling member's name, so WriteLog("x") called
        /// inside the StrategyText setter logs "[PositionDissolveSettingViewModel][StrategyText]x".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            CombPositionModule.WriteLog("[PositionDissolveSettingViewModel][" + strCaller + "]" + strMsg, bIsException);
        }

        /// <summary>
        /// Created together with the view model, so every getter and setter can use it without a
        /// null check.
        /// </summary>
        private PositionDissolveSettingData m_objModel = new PositionDissolveSettingData();
    }
}
