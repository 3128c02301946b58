/*
 * A clickable toggle item with two separate selection flags: a dependency property named
 * IsSelected on the control, and the IsSelected flag of its CallPutViewModel. Whenever the
 * dependency property changes, its callback writes "1" or "0" into the css element's Text. The
 * button toggles only the view model's flag, not the dependency property.
 */
using System;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PositionTracker.Views
{
    /// <summary>
    /// View_CallPutItem.xaml 的互動邏輯
    /// </summary>
    public partial class CallPutItem : UserControl
    {
        #region 宣告共用變數

        // 存放ViewModel的變數
        public CallPutViewModel viewModel;     //(模板)存放產生的Item

        /// <summary>
        /// The getter converts the stored value with Convert.ToBoolean; the registration sets the
        /// default to false.
        /// </summary>
        public bool IsSelected
        {
            get { return Convert.ToBoolean(GetValue(IsSelectedProperty)); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(CallPutItem), new PropertyMetadata(false, On_IsSelectedChanged));

        /// <summary>
        /// The callback runs only for CallPutItem instances. It records true as "1" and false as
        /// "0" in css.Text.
        /// </summary>
        public static void On_IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CallPutItem)
            {
                CallPutItem box = d as CallPutItem;
                Boolean val = Convert.ToBoolean(e.NewValue);
                if (val)
                {
                    box.css.Text = "1";
                }
                else
                {
                    box.css.Text = "0";
                }
            }
        }

        #endregion
        public CallPutItem()
        {
            InitializeComponent();

            // DataContext is read straight after InitializeComponent and again whenever it changes;
            // while none is set, viewModel stays null and the click handler's catch swallows the failure.
            viewModel = base.DataContext as CallPutViewModel;
            DataContextChanged += (s, args) => viewModel = args.NewValue as CallPutViewModel;
        }

        /// <summary>
        /// Each click flips viewModel.IsSelected. The control's own IsSelected dependency property
        /// is left unchanged.
        /// </summary>
        private void Button_PART_BtnSelected_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!viewModel.IsSelected)
                {

                    viewModel.IsSelected = true;
                }
                else
                {
                    viewModel.IsSelected = false;
                }
            }
            catch { }
        }
    }
}
