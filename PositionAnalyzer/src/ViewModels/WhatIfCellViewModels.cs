using Prism.Mvvm;
using System.Windows.Input;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>A cell of the what-if group table (WhatIfRow.Content).</summary>
    public class BaseCellViewModel : BindableBase
    {
    }

    /// <summary>A group's title cell (row 0), with the command that deletes the group by its title.</summary>
    public class TitleCellViewModel : BaseCellViewModel
    {
        private string _value;
        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public ICommand DeleteCommand { get; set; }
    }

    /// <summary>A group's day offset (row 1).</summary>
    public class IntegerUpDownCellViewModel : BaseCellViewModel
    {
        private int _value;
        public int Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }

    /// <summary>A group's volatility shift for one month (rows 2 and on).</summary>
    public class DecimalUpDownCellViewModel : BaseCellViewModel
    {
        private decimal _value;
        public decimal Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
