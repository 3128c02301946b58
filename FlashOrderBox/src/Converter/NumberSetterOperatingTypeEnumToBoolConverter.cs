/*
 * Lets bool-bound buttons, each tagged "Set" or "Add" as the parameter, show and choose a
 * NumberSetterOperatingTypeEnum mode. Convert reports whether the parameter names the current
 * mode. ConvertBack returns the mode named by the parameter when a button becomes checked.
 */
using System;
using System.Windows.Data;
using FlashOrderBox.DataModels;

namespace FlashOrderBox.Converter
{
	[ValueConversion(typeof(NumberSetterOperatingTypeEnum), typeof(bool))]
	class NumberSetterOperatingTypeEnumToBoolConverter : IValueConverter
	{
		public object Convert(object value , Type targetType , object parameter , System.Globalization.CultureInfo culture)
		{
			if(parameter != null)
			{
				string sParam = parameter.ToString();
				// Value Add with parameter "Add" gives true, and with "Set" gives false; a null
				// parameter or a non-enum value gives false.
				if(value is NumberSetterOperatingTypeEnum v)
				{
					switch(v)
					{
						case NumberSetterOperatingTypeEnum.Set:
							return sParam == "Set";
						case NumberSetterOperatingTypeEnum.Add:
							return sParam == "Add";
						default:
							break;
					}
				}
			}
			return false;
		}

		public object ConvertBack(object value , Type targetType , object parameter , System.Globalization.CultureInfo culture)
		{
			// A button being unchecked (false) leaves the mode as the checked button set it.
			if(value is bool isChecked && !isChecked)
			{
				return Binding.DoNothing;
			}
			// With an unrecognised or null parameter, ConvertBack falls back to Set.
			NumberSetterOperatingTypeEnum returnValue = NumberSetterOperatingTypeEnum.Set;

			if(parameter != null)
			{
				// Matching is exact and case-sensitive, so "add" hits the default branch and keeps
				// Set.
				switch(parameter.ToString())
				{
					case "Add":
						returnValue = NumberSetterOperatingTypeEnum.Add;
						break;
					case "Set":
						returnValue = NumberSetterOperatingTypeEnum.Set;
						break;
					default:
						break;
				}
			}

			return returnValue;
		}
	}
}
