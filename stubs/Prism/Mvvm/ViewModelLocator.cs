// Stand-in for Prism: Prism.Mvvm.ViewModelLocator, the attached property AutoWireViewModel that XAML views set to
// get their view model by naming convention (Xxx.Views.NameView -> Xxx.ViewModels.NameViewModel).
using System;
using System.Windows;
using CommonServiceLocator;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool?)e.NewValue != true || !(d is FrameworkElement view))
            {
                return;
            }
            Type viewModelType = FindViewModelType(view.GetType());
            if (viewModelType != null)
            {
                view.DataContext = ServiceLocator.IsLocationProviderSet
                    ? ServiceLocator.Current.GetInstance(viewModelType)
                    : Activator.CreateInstance(viewModelType, true);
            }
        }

        /// <summary>The view model type beside the view: namespace ".Views" becomes ".ViewModels", and the name gets
        /// "Model" when it already ends with "View", else "ViewModel". Null when the assembly has no such type.</summary>
        internal static Type FindViewModelType(Type viewType)
        {
            string ns = viewType.Namespace ?? string.Empty;
            if (ns.EndsWith(".Views", StringComparison.Ordinal))
            {
                ns = ns.Substring(0, ns.Length - ".Views".Length) + ".ViewModels";
            }
            else
            {
                ns = ns.Replace(".Views.", ".ViewModels.");
            }
            string name = viewType.Name + (viewType.Name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel");
            return viewType.Assembly.GetType(ns + "." + name);
        }
    }
}
