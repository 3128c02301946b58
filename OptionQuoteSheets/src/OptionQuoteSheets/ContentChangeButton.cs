/*
 * Button that shows one entry of its Items collection at a time and moves to the next entry on
 * each click, wrapping to the first after the last. SelectedIndex and Content are kept in step in
 * both directions. A new index copies Items[index] into Content. New Content is appended to Items
 * if absent, its index is written back to SelectedIndex, and OnSelectionChanged is then raised.
 * Loaded picks the first entry when nothing is selected, and IsChecked follows the index.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace OptionQuoteSheets
{
    /// <summary>
    /// Child elements written inside the button in XAML go into Items rather than replacing
    /// Content.
    /// </summary>
    [ContentProperty("Items")]
    public class ContentChangeButton : Button, INotifyPropertyChanged
    {
        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ContentChangeButton));
        public static DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<object>), typeof(ContentChangeButton));
        /// <summary>
        /// Defaults to -1, meaning nothing is selected; SelectionChange runs whenever the stored
        /// value changes.
        /// </summary>
        public static DependencyProperty SelectIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ContentChangeButton), new PropertyMetadata(-1, SelectionChange));

        public event Action<ContentChangeButton, Object> OnSelectionChanged;

        private static void SelectionChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = sender as ContentChangeButton;
            if (button != null)
            {
                if (e.OldValue.Equals(e.NewValue))
                {
                    return;
                }

                int selectedIndex = (int)e.NewValue;
                // An in-range index copies its item into Content. Any other index, e.g. 5 with
                // three items, clears Content; if Content had a value, OnContentChanged then
                // resets SelectedIndex to -1.
                if (selectedIndex >= 0 && selectedIndex < button.Items.Count)
                {
                    button.SetContent();
                }
                else
                {
                    button.Content = null;
                }
                // Both 0 and -1 leave IsChecked false; only later entries such as 1 or 2 set it
                // true.
                button.IsChecked = selectedIndex > 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectIndexProperty); }
            set { SetValue(SelectIndexProperty, value); }
        }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public ObservableCollection<object> Items
        {
            get { return GetValue(ItemsProperty) as ObservableCollection<object>; }
            private set
            {
                this.SetValue(ItemsProperty, value);
                FirePropertyChanged(nameof(Items));
            }
        }

        static ContentChangeButton()
        {
            // Reuses the plain Button style, so the control looks like a standard Button without a
            // template of its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentChangeButton), new FrameworkPropertyMetadata(typeof(Button)));
        }

        public ContentChangeButton()
        {
            this.Cursor = Cursors.Hand;
            // Created here so Items exists before Loaded or any click reads it. The setter is
            // private, so this instance stays for the button's life while its contents may change.
            Items = new ObservableCollection<object>();
            this.Loaded += ContentChangeToggleButton_Loaded;
            this.Click += ContentChangeToggleButton_Click;
        }

        private void ContentChangeToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // A button whose items were filled in XAML but whose index was never set shows its
            // first item once loaded.
            if (SelectedIndex == -1 && Items.Count != 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (newContent == null)
            {
                SelectedIndex = -1;
                return;
            }

            // Content set directly, e.g. through a binding, is appended to the end of Items when
            // absent, so the index lookup below always finds it.
            if (!Items.Contains(newContent))
            {
                Items.Add(newContent);
            }

            SelectedIndex = Items.IndexOf(newContent);
            // Fires for every non-null Content change, whether it came from a click, a
            // SelectedIndex write or a direct Content set.
            if (OnSelectionChanged != null)
            {
                OnSelectionChanged(this, newContent);
            }
        }

        private void SetContent()
        {
            Content = Items[SelectedIndex];
        }

        private void ContentChangeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            MoveNext();
        }

        private void MoveNext()
        {
            // With three items the clicks go 0 → 1 → 2; at 2, newIndex 3 is out of range and the
            // index wraps to 0. From -1 the first click selects 0. With empty Items the index
            // becomes 0, but Content is cleared because 0 is out of range.
            var newIndex = SelectedIndex + 1;
            if (newIndex < Items.Count)
            {
                SelectedIndex++;
            }
            else if (newIndex < 0 || newIndex >= Items.Count)
            {
                // 到達最後一個元素就回到第一個元素
                SelectedIndex = 0;
            }
        }

        private void FirePropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
