/*
 * Carries an alias, a title and a display value for a chart series, with brushes for the value and
 * the title. Value and both brushes notify a bound view on change, while Alias and Title raise no
 * notification.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace TechChart.Models
{
	public class SeriesInfoModel : BindableBase
	{
		private string _value;
		private Brush _valueColor;
		private Brush _titleColor;

		public string Alias { get; set; }
		public string Title { get; set; }

		public string Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		public Brush ValueColor
		{
			get => _valueColor;
			set => SetProperty(ref _valueColor, value);
		}

		public Brush TitleColor
		{
			get => _titleColor;
			set => SetProperty(ref _titleColor, value);
		}

		public SeriesInfoModel(string alias, string title = "")
		{
			Alias = alias;
			Title = title;
			// Each model gets its own brush instances.
			ValueColor = new SolidColorBrush(Colors.White);
			TitleColor = new SolidColorBrush(Colors.White);
		}
	}
}
