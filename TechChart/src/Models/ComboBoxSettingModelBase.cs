/*
 * Keeps an array of choices and the selected one, and both raise change notification. The
 * constructor keeps the selection among the choices when it can.
 */
using System.Linq;

namespace TechChart.Models
{
    public abstract class ComboBoxSettingModelBase<T> : SettingModelBase
    {
        private T _value;

        private T[] _values;

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public T[] Values
        {
            get => _values;
            set => SetProperty(ref _values, value);
        }

        public ComboBoxSettingModelBase(string name, string displayName, T[] values, T selectedValue) : base(name, displayName)
        {
            // If selectedValue is not among values, the first entry is used instead. For example,
            // values {3, 5, 7} with selectedValue 4 gives Value 3. An empty array leaves Value at
            // its default.
            if (values.Contains(selectedValue))
            {
                Value = selectedValue;
            }
            else if (values.Length > 0)
            {
                Value = values[0];
            }
            Values = values;
        }

        public ComboBoxSettingModelBase()
        {
        }
    }
}
