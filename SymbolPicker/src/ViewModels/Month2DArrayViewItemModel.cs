/*
 * One month row of a two-dimensional option grid, holding the month text, two hot flags and the
 * row's cells. HOT turns the flags into a marker: "*" when IsHot is set (even if IsHot2 is too),
 * "**" for IsHot2 alone, and empty when neither is set.
 */
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System.Collections.ObjectModel;

namespace SymbolPicker.ViewModels
{
    public class Month2DArrayViewItemModel : BindableBase
    {
        private string month;
        public string Month
        {
            get { return month; }
            set
            {
                if (month == value)
                    return;
                month = value;
                RaisePropertyChanged(nameof(Month));
            }
        }

        public bool IsHot { get; set; }

        public bool IsHot2 { get; set; }

        public string Display
        {
            // Drops the first two characters, so "202406" shows as "2406". Month must hold at
            // least two characters before this is read.
            get { return Month.Substring(2); }
        }

        public string HOT
        {
            get
            {
                if (IsHot)
                {
                    return "*";
                }
                else if (IsHot2)
                {
                    return "**";
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// 从左下到右上
        /// </summary>
        public ObservableCollection<SymbolInfo2DArrayViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfo2DArrayViewItemModel>();

    }
}
