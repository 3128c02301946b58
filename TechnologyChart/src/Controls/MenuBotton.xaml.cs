/*
 * A button that opens a popup menu and shows the selected menu entry in its own body. Each
 * FrameworkElement added to Items is cloned into a 40x40 menu button once it has initialized. The
 * clone goes into the popup's stack panel, while the hidden original goes into the body grid;
 * dictionary maps each original to its menu button. Clicking a menu button hides the previous
 * original and, unless FixContent is set, shows the new one and updates SelectedIndex,
 * SelectedItem and SelectedItemTag, then closes the menu. Setting SelectedIndex, SelectedItemTag
 * or FixContent selects by raising Click on the matching menu button, so those paths all go
 * through Button_Click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using System.Windows.Controls.Primitives;
using System.Linq;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Controls
{
    /// <summary>
    /// MenuBotton.xaml 的交互逻辑
    /// </summary>
    [ContentProperty("Items")]
    public partial class MenuBotton : Button
    {
        #region Construct

        /// <summary>
        /// Registration happens in the static constructor, so every property field is assigned
        /// before the first instance is built.
        /// </summary>
        static MenuBotton()
        {
            #region DependencyProperty

            IsMenuOpenProperty = DependencyProperty.Register("IsMenuOpen", typeof(bool), typeof(MenuBotton));
            SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(MenuBotton));
            SelectedItemTagProperty = DependencyProperty.Register("SelectedItemTag", typeof(object), typeof(MenuBotton), new PropertyMetadata(SelectedItemTagValueChanged));
            ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<FrameworkElement>), typeof(MenuBotton));
            PopupMaxHeightProperty = DependencyProperty.Register("PopupMaxHeight", typeof(double), typeof(MenuBotton), new PropertyMetadata(double.NaN));
            // The default of -1 means nothing is selected yet; MenuBotton_Loaded relies on this to
            // apply DefaultSelectedIndex.
            SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(MenuBotton), new PropertyMetadata(-1));
            FixContentProperty = DependencyProperty.Register("FixContent", typeof(bool), typeof(MenuBotton), new PropertyMetadata(false));
            #endregion

            #region OverrideMetadata

            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuBotton), new FrameworkPropertyMetadata(typeof(MenuBotton)));

            #endregion
        }
       
        public MenuBotton()
        {
            InitializeComponent();
            // Each instance gets its own collection here instead of a registered default value,
            // which would otherwise be shared by every MenuBotton.
            Items = new ObservableCollection<FrameworkElement>();
            Items.CollectionChanged += Items_CollectionChanged;
            this.Click += new RoutedEventHandler(PART_Button_Click);
            this.Loaded += new RoutedEventHandler(MenuBotton_Loaded);
            // Both the popup and the control report MouseLeave to the same handler, because moving
            // from one to the other raises MouseLeave on the one being left.
            PART_Popup.MouseLeave += new MouseEventHandler(Control_MouseLeave);
            this.MouseLeave += new MouseEventHandler(Control_MouseLeave);
        }
        #endregion

        #region Dependency Properties
        #region IsMenuOpen

        public static DependencyProperty IsMenuOpenProperty;

        /// <summary>
        /// 是否打开菜单
        /// </summary>
        public bool IsMenuOpen
        {
            get { return (bool)GetValue(IsMenuOpenProperty); }
            private set { SetValue(IsMenuOpenProperty, value); }
        }

        #endregion

        #region SelectedItem
        public static DependencyProperty SelectedItemProperty;

        /// <summary>
        /// 选中的菜单项
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                object currentValue = GetValue(SelectedItemProperty);
                // An equal value is ignored, but a current value of null never counts as equal, so
                // writing null over null still calls SetValue.
                if (currentValue != null && currentValue.Equals(value))
                {
                    return;
                }
                SetValue(SelectedItemProperty, value);
                
            }
        }
        #endregion

        #region SelectedItemTag

        /// <summary>
        /// 选中的菜单项中，Tag属性
        /// </summary>
        public object SelectedItemTag
        {
            get { return GetValue(SelectedItemTagProperty); }
            set
            {
                object currentValue = GetValue(SelectedItemTagProperty);
                if (currentValue != null && currentValue.Equals(value))
                {
                    return;
                }
                SetValue(SelectedItemTagProperty, value);
            }
        }

        public static DependencyProperty SelectedItemTagProperty;

        /// <summary>
        /// Selects the first item whose Tag equals the new value by clicking its menu button; with
        /// no match, nothing changes. The resulting Button_Click writes the same tag back, which
        /// the equality check in the setter stops.
        /// </summary>
        private static void SelectedItemTagValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            if (e.OldValue != null && e.OldValue.Equals(e.NewValue))
            {
                return;
            }
            MenuBotton menuBotton;
            if ((menuBotton = d as MenuBotton) != null)
            {
                foreach (FrameworkElement item in menuBotton.Items)
                {
                    if (item.Tag != null && item.Tag.Equals(e.NewValue))
                    {
                        // The item must already be in dictionary, which only Control_Initialized
                        // fills.
                        Button bt = menuBotton.dictionary[item];
                        bt.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, bt));
                        break;
                    }
                }
            }
        }
        #endregion

        #region Items

        public static DependencyProperty ItemsProperty;

        /// <summary>
        /// 菜单项集合
        /// </summary>
        public ObservableCollection<FrameworkElement> Items
        {
            get { return GetValue(ItemsProperty) as ObservableCollection<FrameworkElement>; }
            private set { SetValue(ItemsProperty, value); }
        }
        #endregion

        #region PopupMaxHeight

        public static DependencyProperty PopupMaxHeightProperty;
       

        /// <summary>
        /// 点开后，弹出菜单的最大高度
        /// </summary>
        public double PopupMaxHeight
        {
            get { return (double)GetValue(PopupMaxHeightProperty); }
            set { SetValue(PopupMaxHeightProperty, value); }
        }
        #endregion

        #region DefaultSelectedIndex

        /// <summary>
        /// 表示默认选中的菜单项索引
        /// </summary>
        public int DefaultSelectedIndex { get; set; }

        #endregion

        #region SelectedIndex

        public static DependencyProperty SelectedIndexProperty;

        /// <summary>
        /// 表示选中的菜单项的索引
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }

            set
            {
                // An unchanged index or an empty Items leaves selection alone. Otherwise the value
                // is clamped into range. Example: with 3 items, 7 becomes 2 and -5 becomes 0; the
                // matching menu button is then clicked.
                if ((int)GetValue(SelectedIndexProperty) == value || Items.Count == 0)
                {
                    return;
                }
                if (value < 0)
                {
                    value = 0;
                }
                if (value >= Items.Count)
                {
                    value = Items.Count - 1;
                }
                SetValue(SelectedIndexProperty, value);
                FrameworkElement item = Items[value];
                Button bt = dictionary[item];
                bt.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, bt));
            }

        }
        #endregion

        #region FixContent

        public static DependencyProperty FixContentProperty;

        /// <summary>
        /// 表示是否固定主体的内容，为false时，主体的内容会随着选择菜单项而改变
        /// </summary>
        public bool FixContent
        {
            get { return (bool)GetValue(FixContentProperty); }

            set
            {
                if ((bool)GetValue(FixContentProperty) == value)
                {
                    return;
                }
                SetValue(FixContentProperty, value);
                // Re-clicking the current item applies the new FixContent setting at once; with no
                // selection there is nothing to redo.
                if (SelectedIndex < 0)
                {
                    return;
                }

                FrameworkElement item = Items[SelectedIndex];
                Button bt = dictionary[item];
                bt.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, bt));
            }
        }
        #endregion
        #endregion

        #region Variables

        /// <summary>
        /// Maps each original element in Items to the menu button that shows its clone. An entry is
        /// added on initialization and removed when the element leaves Items.
        /// </summary>
        private Dictionary<FrameworkElement, Button> dictionary = new Dictionary<FrameworkElement, Button>();


        private void MenuBotton_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only when nothing has been selected yet. An out-of-range DefaultSelectedIndex
            // falls back to 0. Example: with 2 items, 5 becomes 0 and the first item is clicked.
            if (Items.Count != 0 && SelectedIndex == -1)
            {
                FrameworkElement item = null;
                if (DefaultSelectedIndex > Items.Count - 1 || DefaultSelectedIndex < 0)
                {
                    DefaultSelectedIndex = 0;
                }
                item = Items[DefaultSelectedIndex];
                item.Visibility = Visibility.Visible;
                Button bt = dictionary[item];
                bt.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, bt));
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed elements lose their handler, their menu button and their place in the body
            // grid, so dictionary holds only current items.
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    FrameworkElement control;
                    if ((control = item as FrameworkElement) != null)
                    {
                        Button bt = dictionary[control];
                        bt.Click -= new RoutedEventHandler(Button_Click);
                        PART_StackPanel.Children.Remove(bt);
                        PART_IConGrid.Children.Remove(control);
                        dictionary.Remove(control);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    FrameworkElement control;
                    if ((control = item as FrameworkElement) != null)
                    {
                        // Wiring is deferred to the element's Initialized event, which an element
                        // raises once. An element that has already initialized before being added
                        // never gets a menu button.
                        control.Initialized += new EventHandler(Control_Initialized);
                    }
                }
            }
        }
        #region Function

        private void Control_Initialized(object sender, EventArgs e)
        {
            FrameworkElement control = sender as FrameworkElement;
            // The handler unsubscribes itself before doing anything else, so each element is wired
            // exactly once.
            control.Initialized -= new EventHandler(Control_Initialized);
            // A copy is needed because an element can have only one visual parent, and the
            // original goes into the body grid. The clone ignores hits so clicks land on the menu
            // button, whose Tag points back to the original.
            FrameworkElement newElement = CloneFrameworkElement(control);
            control.Visibility = Visibility.Hidden;
            newElement.IsHitTestVisible = false;
            Button button = GetNewButton();
            button.Content = newElement;
            button.Tag = control;
            button.Click += new RoutedEventHandler(Button_Click);
            dictionary.Add(control, button);
            if (PART_StackPanel != null)
            {
                PART_StackPanel.Children.Add(button);
            }
            if (PART_IConGrid != null)
            {
                PART_IConGrid.Children.Add(control);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The previously shown original is hidden only when content is not fixed; with
            // FixContent set, the body content is left as it is.
            if (currentButton != null && !FixContent)
            {
                FrameworkElement control;
                if ((control = currentButton.Tag as FrameworkElement) != null)
                {
                    control.Visibility = Visibility.Hidden;
                }
            }
            currentButton = sender as Button;
            if (!FixContent)
            {
                FrameworkElement control;
                if ((control = currentButton.Tag as FrameworkElement) != null)
                {
                    control.Visibility = Visibility.Visible;
                    // SetValue is used directly rather than the SelectedIndex setter, which would
                    // raise Click again on this same button.
                    SetValue(SelectedIndexProperty, Items.IndexOf(control));
                    SelectedItem = control;
                    SelectedItemTag = control.Tag;
                    
                }
            }
            IsMenuOpen = false;
            // Handling the event stops the bubbling Click from reaching this control's own Click
            // handler, which would toggle the menu back open.
            e.Handled = true;
        }
        #endregion

        #region Variables 

        private Button currentButton;

        #endregion

        private FrameworkElement CloneFrameworkElement(FrameworkElement frameworkElement)
        {
            // The element is serialized with XamlWriter and parsed back with XamlReader, producing
            // a separate instance with the same saved property values.
            return XamlReader.Load(XmlReader.Create(new System.IO.StringReader(XamlWriter.Save(frameworkElement)))) as FrameworkElement;
        }

        private Button GetNewButton()
        {
            // Each menu button is a borderless, transparent 40x40 button with 4 pixels above and
            // below and a hand cursor.
            return new Button()
            {
                Style = null,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 4, 0, 4),
                Height = 40,
                Width = 40,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
            };
        }

        private void PART_Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the body toggles the popup. Marking the click handled keeps it from routing
            // further.
            IsMenuOpen = !IsMenuOpen;
            e.Handled = true;
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            // The menu closes only when the pointer is outside both the popup and the control, so
            // moving between them keeps it open.
            if (IsMenuOpen && IsOutOfFrameworkElement(e.MouseDevice, PART_Popup) && IsOutOfFrameworkElement(e.MouseDevice, this))
            {
                IsMenuOpen = false;
            }
        }
        private bool IsOutOfFrameworkElement(MouseDevice mouseDevice, FrameworkElement frameworkElement)
        {
            // The position is taken relative to the element, so anything left of or above its
            // origin, or at or past its actual size, counts as outside. Example: on a 40-wide
            // element, X = 40 is outside.
            Point pos = mouseDevice.GetPosition(frameworkElement);
            return pos.X < 0 || pos.X >= frameworkElement.ActualWidth || pos.Y < 0 || pos.Y >= frameworkElement.ActualHeight;
        }
        #endregion
    }
}
