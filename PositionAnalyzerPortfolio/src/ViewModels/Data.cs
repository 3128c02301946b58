/*
 * Holds the chart settings object and a chart line series view model. ChartParameters keeps
 * related values consistent inside its setters: the center price text is parsed and floored to
 * TickSize decimal places, Percent and GapPercent adjust each other, and TickSize picks the
 * CheckTypeEnum. LineRenderableSeriesViewModelEx binds a line series to the primary axes and
 * exposes commands to toggle its visibility or restyle it through a color dialog.
 */
using PositionAnalyzerPortfolio.DataStruct;
using PositionAnalyzerPortfolio.Interface;
using Prism.Mvvm;
using M2UIControl.Views;
using ColorDialog;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Windows;
using System.Windows.Input;

namespace PositionAnalyzerPortfolio.ViewModels
{
	#region ChartParameters
	public class ChartParameters : BindableBase, ICloneable
	{
		private string _centerPriceString = string.Empty;
		private int _percent = 20;
		private decimal _gapPercent = new(2);
		private DateTime _date = DateTime.Today;
		private CheckTypeEnum _checkTypeEnum = CheckTypeEnum.Average;
		private int _simPage = 1;
		private DisplayTypeEnum _displayType;
		public DisplayTypeEnum DisplayType
		{
			get => _displayType;
			set
			{
				if (_displayType == value)
					return;
				_displayType = value;
				RaisePropertyChanged(nameof(DisplayType));
			}
		}
		private ShowTypeEnum _showType;
		public ShowTypeEnum ShowType
		{
			get => _showType;
			set
			{
				if (_showType == value)
					return;
				_showType = value;
				RaisePropertyChanged(nameof(ShowType));
			}
		}
		private decimal _centerPrice;
		public decimal CenterPrice
		{
			get => _centerPrice;
			set
			{
				if (_centerPrice == value)
					return;
				_centerPrice = value;
				RaisePropertyChanged(nameof(CenterPrice));
			}
		}
		public string CenterPriceString
		{
			get => _centerPriceString;
			set
			{
				if (_centerPriceString == value)
					return;
				_centerPriceString = value;
				// Empty or null text clears CenterPrice to 0; unparseable text is kept as typed
				// while CenterPrice keeps its old value.
				if (string.IsNullOrEmpty(value))
					CenterPrice = 0;
				else
				{
					if (decimal.TryParse(value, out decimal centerPrice))
					{
						// TickSize is used as a count of decimal places. With TickSize 2,
						// "123.456" gives CenterPrice 123.45, and the text is rewritten to
						// "123.45" so it matches.
						CenterPrice = FloorDecimal(centerPrice, TickSize);
						if (centerPrice != CenterPrice)
							_centerPriceString = CenterPrice.ToString();
					}
				}
				RaisePropertyChanged(nameof(CenterPriceString));
			}
		}
		public int Percent
		{
			get => _percent;
			set
			{
				if (_percent == value)
					return;
				_percent = value;
				// Keeps the gap no larger than the range by resetting it to 2 when Percent drops
				// below it.
				if (_percent < GapPercent)
					GapPercent = 2;
				RaisePropertyChanged(nameof(Percent));
			}
		}
		public decimal GapPercent
		{
			get => _gapPercent;
			set
			{
				if (_gapPercent == value)
					return;
				_gapPercent = value;
				// A gap wider than the range pushes Percent to 100. For example, Percent 20 with
				// GapPercent set to 25 ends with Percent 100.
				if (value > Percent)
					Percent = 100;
				RaisePropertyChanged(nameof(GapPercent));
			}
		}
		public DateTime Date
		{
			get => _date;
			set
			{
				if (_date == value)
					return;
				_date = value;
				RaisePropertyChanged(nameof(Date));
			}
		}
		private int _tickSize;
		public SkewTypeEnum SkewType
		{
			get => _skewType;
			set
			{
				if (_skewType == value)
					return;
				_skewType = value;
				RaisePropertyChanged(nameof(SkewType));
			}
		}
		private SkewTypeEnum _skewType;

		public CheckTypeEnum CheckTypeEnum { get => _checkTypeEnum; set => SetProperty(ref _checkTypeEnum, value); }
		public int SimPage { get => _simPage; set => SetProperty(ref _simPage, value); }

		/// <summary>
		/// The setter raises no change notification and always re-derives CheckTypeEnum: MM when
		/// TickSize is 0, Average otherwise.
		/// </summary>
		public int TickSize
		{
			get => _tickSize;
			set
			{
				_tickSize = value;
				if (_tickSize == 0)
					CheckTypeEnum = CheckTypeEnum.MM;
				else
					CheckTypeEnum = CheckTypeEnum.Average;
			}
		}
		public object Clone()
		{
			// Fields are copied directly, so no notifications fire and no clamping or flooring
			// runs again. TickSize goes through its setter, so the clone's CheckTypeEnum comes
			// from TickSize rather than from this instance.
			return new ChartParameters()
			{
				_displayType = _displayType,
				_showType = _showType,
				_centerPrice = _centerPrice,
				_centerPriceString = _centerPriceString,
				_percent = _percent,
				_gapPercent = _gapPercent,
				_date = _date,
				_skewType = _skewType,
				_simPage = _simPage,
				TickSize = TickSize
			};
		}

		/// <summary>
		/// Floors toward negative infinity at the given number of decimals. With decimals 2,
		/// 123.456 becomes 12345.6, then 12345, then 123.45, and -1.234 becomes -1.24. Zero or
		/// negative decimals floor to a whole number.
		/// </summary>
		private decimal FloorDecimal(decimal d, int decimals)
		{
			if (decimals <= 0)
				return Math.Floor(d);
			decimal factor = (decimal)Math.Pow(10, decimals);
			d *= factor;
			d = Math.Floor(d);
			return d / factor;
		}
	}
	#endregion

	#region LineRenderableSeriesViewModelEx
	internal class LineRenderableSeriesViewModelEx : LineRenderableSeriesViewModel, IRenderableSeriesViewModelEx
	{
		/// <summary>
		/// Each read of these properties builds a new RelayCommand.
		/// </summary>
		public ICommand VisibleChangeCommand => new RelayCommand(VisibleChangeCommandExecute);
		public ICommand ColorChangeCommand => new RelayCommand(ColorCommandExecute);

		public LineRenderableSeriesViewModelEx()
		{
			this.XAxisId = "PrimaryXAxis";
			this.YAxisId = "PrimaryYAxis";
		}
		private void VisibleChangeCommandExecute()
		{
			this.IsVisible = !this.IsVisible;
		}

		private void ColorCommandExecute()
		{
			// The dialog opens with the current stroke and thickness. Its choices are applied only
			// when ShowDialog returns true.
			var dlg = new SmallColorDialog(this.Stroke.Value, this.StrokeThickness);
			if (dlg.ShowDialog() == true)
			{
				this.Stroke = dlg.SelectedColor;
				this.StrokeThickness = dlg.SelectedThickness;
			}
		}
	}
	#endregion
}
