using System.Windows;

namespace SpreadSetting.Views
{
	/// <summary>
	/// Freezable so it inherits the DataContext even when declared as a resource, letting elements
	/// outside the visual tree bind through Data.
	/// </summary>
	public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this factory; it must return the derived type or clones lose the Data
        /// property.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
