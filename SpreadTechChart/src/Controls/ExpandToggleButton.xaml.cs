/*
 * Shows one of two path templates depending on a checked flag, and also holds an expansion flag
 * and a command with its parameter as dependency properties. The two candidate templates sit in
 * plain fields, and PathTemplate receives whichever one matches IsChecked. That copy happens in
 * two places: when a template matching the current state is assigned, and in the IsChecked change
 * callback. A template assigned for the state that is not current is only stored, and it is picked
 * up the next time IsChecked flips to that state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SpreadTechChart.Controls
{
    /// <summary>
    /// ExpandToggleButton.xaml 的互動邏輯
    /// </summary>
    public partial class ExpandToggleButton : UserControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpandToggleButton), new PropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ExpandToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// A metadata default is one instance shared by every control. It renders nothing until
        /// the OnPath or OffPath matching IsChecked is assigned.
        /// </summary>
        public static readonly DependencyProperty PathTemplateProperty =
            DependencyProperty.Register("PathTemplate", typeof(DataTemplate), typeof(ExpandToggleButton),
                new PropertyMetadata(new DataTemplate()));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ExpandToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// The change callback runs only when the value actually changes. Setting IsChecked to the
        /// value it already has does not refresh PathTemplate.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ExpandToggleButton), new PropertyMetadata(false, OnIsCheckedUpdate));

        /// <summary>
        /// These are plain fields, so they cannot be bound or styled. Each holds a candidate
        /// template, and PathTemplate receives a copy of whichever one matches IsChecked.
        /// </summary>
        private DataTemplate onPath;
        private DataTemplate offPath;

        /// <summary>
        /// These are plain properties. Assigning the one matching the current IsChecked value
        /// also refreshes PathTemplate.
        /// </summary>
        public DataTemplate OnPath
        {
            get => onPath;
            set
            {
                onPath = value;
                // When IsChecked is false, the new template is only stored here. It reaches
                // PathTemplate once IsChecked changes to true.
                if (IsChecked) PathTemplate = value;
            }
        }
        public DataTemplate OffPath
        {
            get => offPath;
            set
            {
                offPath = value;
                if (!IsChecked) PathTemplate = value;
            }
        }

        public bool IsExpanded
        {
            get => (bool) GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public DataTemplate PathTemplate
        {
            get => (DataTemplate) GetValue(PathTemplateProperty);
            set => SetValue(PathTemplateProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool IsChecked
        {
            get => (bool) GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// For example, when IsChecked goes from false to true, PathTemplate becomes OnPath. If
        /// OnPath was never assigned, PathTemplate becomes null.
        /// </summary>
        private static void OnIsCheckedUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExpandToggleButton @this)
            {
                if ((bool) e.NewValue)
                {
                    @this.PathTemplate = @this.OnPath;
                }
                else
                {
                    @this.PathTemplate = @this.OffPath;
                }
            }
        }

        public ExpandToggleButton()
        {
            InitializeComponent();
        }
    }
}
