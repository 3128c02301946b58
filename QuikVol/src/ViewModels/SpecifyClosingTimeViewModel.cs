/*
 * Holds the closing-time choices: two preset times, a custom hour and minute, and a three-flag
 * array marking which is chosen. GetClosingTime returns the first checked choice. Clone copies
 * every field with a separate flag array, so changing the copy's flags leaves the original's
 * alone.
 */
using Prism.Mvvm;
using System;

namespace QuikVol.ViewModels
{
  internal class SpecifyClosingTimeViewModel : BindableBase, ICloneable
  {
    public DateTime ClosingTimeOption_1
    {
      get => _closingTimeOption_1; 
      set => SetProperty(ref _closingTimeOption_1, value);
    }
    public DateTime ClosingTimeOption_2
    {
      get => _closingTimeOption_2;
      set => SetProperty(ref _closingTimeOption_2, value);
    }
    public int CustomOptionHour
    {
      get => _customOptionHour;
      set => SetProperty(ref _customOptionHour, value);
    }
    public int CustomOptionMinute
    {
      get => _customOptionMinute;
      set => SetProperty(ref _customOptionMinute, value);
    }
    public bool[] OptionsChecked { get; set; } = [true, false, false];


    private DateTime _closingTimeOption_1;
    private DateTime _closingTimeOption_2;
    private int _customOptionHour;
    private int _customOptionMinute;

    public SpecifyClosingTimeViewModel()
    {
      // 預設值
      ClosingTimeOption_1 = DateTime.Now.Date.AddHours(15);
      ClosingTimeOption_2 = DateTime.Now.Date.AddHours(14).AddMinutes(57);
      CustomOptionHour = 14;
      CustomOptionMinute = 55;
    }

    public object Clone()
    {
      return new SpecifyClosingTimeViewModel
      {
        ClosingTimeOption_1 = this.ClosingTimeOption_1,
        ClosingTimeOption_2 = this.ClosingTimeOption_2,
        CustomOptionHour = this.CustomOptionHour,
        CustomOptionMinute = this.CustomOptionMinute,
        OptionsChecked = OptionsChecked.Clone() as bool[]
      };
    }

    /// <summary>
    /// 依照使用者輸入時間，獲取收盤時間。
    /// </summary>
    /// <returns></returns>
    public DateTime GetClosingTime()
    {
      if (OptionsChecked[0])
        return ClosingTimeOption_1;
      if (OptionsChecked[1])
        return ClosingTimeOption_2;
      // The custom choice is built on today's date at call time, so it moves to the next day after
      // midnight, while the presets keep the date they were set with.
      if (OptionsChecked[2])
        return DateTime.Now.Date.AddHours(CustomOptionHour).AddMinutes(CustomOptionMinute);
      // With no flag set, the first preset is used.
      return ClosingTimeOption_1;
    }

  }
}
