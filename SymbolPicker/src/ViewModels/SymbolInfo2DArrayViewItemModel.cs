/*
 * One cell of the option two-dimensional grid, wrapping an OptionSymbolInfo with check, enabled
 * and ATM state for binding. A cell whose symbol info is null reads as hidden and disabled
 * whatever flags are stored. ATMType picks the background brush and raises BGColor along with
 * itself, and dataObj refers back to the cell itself.
 */
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System.Windows.Media;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    public class SymbolInfo2DArrayViewItemModel : BindableBase
    {
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                // Combines the stored flag with the presence of symbol info, while the setter
                // compares against the stored flag alone. Storing true on a cell without symbol
                // info therefore still reads false.
                if (isEnabled && SymbolInfoBase != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool Visible
        {
            get
            {
                // Computed only from SymbolInfoBase; the setter below ignores writes.
                if (SymbolInfoBase != null) // 没有symbol的不显示
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
            }
        }
        private int _ATMType;
        /// <summary>
        /// ATM 0/1/2
        /// 0 非ATM
        /// 1 ATM
        /// 2 CP ATM
        /// </summary>
        public int ATMType
        {
            get { return _ATMType; }
            set
            {
                if (_ATMType == value)
                    return;
                _ATMType = value;
                RaisePropertyChanged("ATMType");
                // BGColor has no backing field, so raising its name here is what makes bindings
                // re-read it after ATMType changes.
                RaisePropertyChanged("BGColor");
            }
        }

        public SolidColorBrush BGColor
        {
            get
            {
                // 0 and any value other than 1 or 2 give Transparent. Values 1 and 2 parse a fixed
                // hex string into a new brush on every read.
                if (ATMType == 0)
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
                else if (ATMType == 1)
                {
                    return new BrushConverter().ConvertFromString("#99E8A420") as SolidColorBrush;
                }
                else if (ATMType == 2)
                {
                    return new BrushConverter().ConvertFromString("#99009FE8") as SolidColorBrush;
                }
                else
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// 行权价
        /// </summary>
        private decimal strike;
        public decimal Strike
        {
            get { return strike; }
            set
            {
                if (strike == value)
                    return;
                strike = value;
                RaisePropertyChanged("Strike");
            }
        }

        /// <summary>
        /// Set only by the constructor and raises no change, so it stays fixed for the cell's
        /// lifetime.
        /// </summary>
        public OptionSymbolInfo SymbolInfoBase { get; private set; }

        private object _dataObj;

        public SymbolInfo2DArrayViewItemModel(OptionSymbolInfo symbolInfoBase)
        {
            // Runs during construction, so the change it raises has no subscribers yet.
            dataObj = this;
            SymbolInfoBase = symbolInfoBase;
        }

        public object dataObj
        {
            get { return _dataObj; }
            set
            {
                _dataObj = value;
                RaisePropertyChanged("dataObj");
            }
        }
    }
}
