/*
 * A user control that acts as a toggle whose icon follows its checked state: each change of
 * IsChecked swaps PathTemplate between the OnPath and OffPath templates. Command, CommandParameter
 * and IsExpanded are only stored as dependency properties and have no logic in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TechChart.Controls
{
    /// <summary>
    /// Interaction logic for ExpandToggleButton.xaml
    /// </summary>
    public partial class ExpandToggleButton : UserControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpandToggleButton), new PropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty =
           DependencyProperty.Register(
             "Command",
             typeof(ICommand),
             typeof(ExpandToggleButton),
             new PropertyMetadata(null)
           );

        /// <summary>
        /// PathTemplate keeps this empty default until IsChecked first changes. The callback runs
        /// only on a change and IsChecked starts false, so OffPath is not applied at start-up.
        /// </summary>
        public static readonly DependencyProperty PathTemplateProperty = DependencyProperty.Register("PathTemplate", typeof(DataTemplate), typeof(ExpandToggleButton), new PropertyMetadata(new DataTemplate()));

        public static readonly DependencyProperty CommandParameterProperty =
           DependencyProperty.Register(
             "CommandParameter",
             typeof(object),
             typeof(ExpandToggleButton),
             new PropertyMetadata(null)
           );

        /// <summary>
        /// This is the only property with a change callback, and that callback is what drives the
        /// icon.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
            typeof(bool),
            typeof(ExpandToggleButton),
            new PropertyMetadata(false, new PropertyChangedCallback(OnIsCheckedUpdate)));

        /// <summary>
        /// These are plain CLR properties, not dependency properties, so they cannot be binding
        /// targets, and setting them does not refresh PathTemplate until IsChecked next changes.
        /// </summary>
        public DataTemplate OnPath { get; set; }
        public DataTemplate OffPath { get; set; }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        public DataTemplate PathTemplate
        {
            get { return (DataTemplate)GetValue(PathTemplateProperty); }
            set { SetValue(PathTemplateProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Reads OnPath or OffPath from the instance that changed, and a null template there leaves
        /// PathTemplate null. For example, IsChecked going from false to true sets PathTemplate to
        /// OnPath.
        /// </summary>
        private static void OnIsCheckedUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExpandToggleButton control = d as ExpandToggleButton;
            if (control != null)
            {
                if ((bool)e.NewValue)
                {
                    control.PathTemplate = control.OnPath;
                }
                else
                {
                    control.PathTemplate = control.OffPath;
                }
            }
        }


        public ExpandToggleButton()
        {
            InitializeComponent();
        }
    }
}
