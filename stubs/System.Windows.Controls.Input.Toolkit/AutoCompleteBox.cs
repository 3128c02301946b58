// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit): a text box that asks its
// owner for suggestions (Populating) as the user types, shows ItemsSource in a drop-down, and takes the clicked one.
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "System.Windows.Controls")]

namespace System.Windows.Controls
{
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter, RoutedEvent routedEvent) : base(routedEvent)
        {
            Parameter = parameter;
        }

        /// <summary>The text the suggestions are asked for.</summary>
        public string Parameter { get; }

        public bool Cancel { get; set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>Tells of a property about to change; a handler may cancel the change.</summary>
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangingEventArgs(DependencyProperty property, T oldValue, T newValue, bool isCancelable, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
            IsCancelable = isCancelable;
        }

        public DependencyProperty Property { get; }

        public T OldValue { get; }

        public T NewValue { get; set; }

        public bool IsCancelable { get; }

        /// <summary>
        /// Any value is accepted here. In the toolkit, setting Cancel to true when IsCancelable is
        /// false throws InvalidOperationException.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    [TemplatePart(Name = "Selector", Type = typeof(Selector))]
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            "IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox), new PropertyMetadata(false, OnIsDropDownOpenChanged));

        public static readonly RoutedEvent PopulatingEvent = EventManager.RegisterRoutedEvent(
            "Populating", RoutingStrategy.Bubble, typeof(PopulatingEventHandler), typeof(AutoCompleteBox));

        public static readonly RoutedEvent DropDownClosingEvent = EventManager.RegisterRoutedEvent(
            "DropDownClosing", RoutingStrategy.Bubble, typeof(RoutedPropertyChangingEventHandler<bool>), typeof(AutoCompleteBox));

        private TextBox _textBox;
        private Selector _selector;
        private bool _settingText;
        private bool _revertingDropDown;

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        public event PopulatingEventHandler Populating
        {
            add => AddHandler(PopulatingEvent, value);
            remove => RemoveHandler(PopulatingEvent, value);
        }

        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing
        {
            add => AddHandler(DropDownClosingEvent, value);
            remove => RemoveHandler(DropDownClosingEvent, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_textBox != null) _textBox.TextChanged -= OnTextBoxTextChanged;
            if (_selector != null) _selector.PreviewMouseLeftButtonUp -= OnSelectorClicked;
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("Text") as TextBox;
            _selector = GetTemplateChild("Selector") as Selector;
            if (_textBox != null)
            {
                _textBox.Text = Text;
                _textBox.TextChanged += OnTextBoxTextChanged;
            }
            if (_selector != null) _selector.PreviewMouseLeftButtonUp += OnSelectorClicked;
        }

        /// <summary>Typing asks for suggestions; a change made in code does not.</summary>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_settingText) return;
            _settingText = true;
            try { Text = _textBox.Text; }
            finally { _settingText = false; }
            SelectedItem = null;
            if (string.IsNullOrEmpty(Text))
            {
                IsDropDownOpen = false;
                return;
            }
            var args = new PopulatingEventArgs(Text, PopulatingEvent);
            // After raising the event, this stub never reads Cancel, and it neither filters
            // ItemsSource nor opens the drop-down itself, so a handler must set ItemsSource and
            // IsDropDownOpen. The toolkit control, when the event is not cancelled, filters
            // ItemsSource by the typed text and opens the drop-down if anything matches.
            RaiseEvent(args);
        }

        private void OnSelectorClicked(object sender, MouseButtonEventArgs e)
        {
            if (_selector.SelectedItem == null) return;
            Commit(_selector.SelectedItem);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || !IsDropDownOpen || _selector == null) return;
            switch (e.Key)
            {
                case Key.Down:
                    if (_selector.SelectedIndex < _selector.Items.Count - 1) _selector.SelectedIndex++;
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (_selector.SelectedIndex > 0) _selector.SelectedIndex--;
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (_selector.SelectedItem != null) Commit(_selector.SelectedItem);
                    else IsDropDownOpen = false;
                    break;
                case Key.Escape:
                    IsDropDownOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>Takes a suggestion: it becomes SelectedItem and its text the box's text, and the drop-down closes.</summary>
        private void Commit(object item)
        {
            SelectedItem = item;
            _settingText = true;
            try
            {
                // The item's text always comes from ToString here. The toolkit uses
                // ValueMemberBinding or ValueMemberPath first, when one is set.
                Text = item.ToString();
                if (_textBox != null) _textBox.CaretIndex = _textBox.Text.Length;
            }
            finally { _settingText = false; }
            IsDropDownOpen = false;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            if (box._textBox != null && box._textBox.Text != (string)e.NewValue)
            {
                bool setting = box._settingText;
                box._settingText = true;
                try { box._textBox.Text = (string)e.NewValue; }
                finally { box._settingText = setting; }
            }
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            if (box._revertingDropDown || (bool)e.NewValue) return;
            var args = new RoutedPropertyChangingEventArgs<bool>(IsDropDownOpenProperty, true, false, true, DropDownClosingEvent);
            box.RaiseEvent(args);
            if (args.Cancel)
            {
                box._revertingDropDown = true;
                try { box.IsDropDownOpen = true; }
                finally { box._revertingDropDown = false; }
            }
        }
    }
}
