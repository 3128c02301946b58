using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace WPF.MDI.Behavior
{
    /// <summary>
    /// Attached ItemsSource of an MdiChild's tab control: the widgets are the tab items, so each
    /// generated tab keeps its widget when the tab strip is re-templated.
    /// </summary>
    public static class PersistTabBehavior
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached(
            "ItemsSource", typeof(IEnumerable), typeof(PersistTabBehavior), new PropertyMetadata(null, OnItemsSourceChanged));

        public static IEnumerable GetItemsSource(DependencyObject obj)
        {
            return (IEnumerable)obj.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject obj, IEnumerable value)
        {
            obj.SetValue(ItemsSourceProperty, value);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TabControl tabControl)
            {
                tabControl.ItemsSource = e.NewValue as IEnumerable;
            }
        }
    }
}
