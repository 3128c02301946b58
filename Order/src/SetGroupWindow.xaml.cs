/*
 * Lets the user choose fields to group a report by, shown as an indented chain of toggle buttons.
 * The constructor fills a grid with a fixed list of localized field names: ten for type 1, four
 * otherwise. The window hides instead of closing, so one instance is reused, and self points to
 * the most recently built one. Each time it becomes visible it rebuilds grouplist and the chain
 * from the group_list of whichever parent is set; the add and delete buttons edit both. Submit
 * maps each chosen name by its grid index to a property name and passes the result to
 * parent_position2.SetGroup.
 */
using I4Framework;
using I4Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Order
{
    /// <summary>
    /// SetGroupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SetGroupWindow : Window
    {
        /// <summary>
        /// Chosen field names in display order; it must stay in step with the rows of stackPanel,
        /// because delete rebuilds the rows from it and submit reads it.
        /// </summary>
        List<String> grouplist = new List<String>();
        /// <summary>
        /// Scratch list used only inside btn_del_Click and emptied there after use.
        /// </summary>
        List<String> dellist = new List<String>();
        /// <summary>
        /// Overwritten by every constructor call, so it refers to the last window created.
        /// </summary>
        public static SetGroupWindow self;
        /// <summary>
        /// Row order matters: btn_submit_Click maps names to properties by their index in this
        /// collection.
        /// </summary>
        private ObservableCollection<FieldData> fData;

        /// <summary>
        /// When both are set, parent_report takes precedence in SetGroupWindow_IsVisibleChanged and
        /// btn_submit_Click.
        /// </summary>
        public UserControl2 parent_report;
        /// <summary>
        /// Read only when the window is shown, to load its groups; submit never passes results back
        /// to it.
        /// </summary>
        public UserControl4 parent_position;
        public UserControl4_1 parent_position2;

        /// <summary>
        /// 1 selects the ten-field list and its mapping; any other value selects the four-field
        /// list.
        /// </summary>
        private int m_type;

        public SetGroupWindow(int type)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            self = this;
            m_type = type;

            try
            {
                // Any exception from setting the owner is ignored, leaving the window without an
                // owner.
                this.Owner = System.Windows.Application.Current.MainWindow;
            }
            catch (Exception)
            {
                
            }

            this.IsVisibleChanged += SetGroupWindow_IsVisibleChanged;
            btn_submit.Click += btn_submit_Click;
            btn_cancel.Click += btn_cancel_Click;
            btn_add.Click += btn_add_Click;
            btn_del.Click += btn_del_Click;

            fData = new ObservableCollection<FieldData>();
            myDataGrid.ItemsSource = fData;

            // The order of these rows must match the switch cases in btn_submit_Click.
            if (type == 1)//委托成交報表
            {
                fData.Add(new FieldData(Func.GetResource("TradeReport.k12", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k13", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k14", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k16", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k17", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k18", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k181", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k19", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k53", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k59", null).ToString()));
            }
            else
            {
                fData.Add(new FieldData(Func.GetResource("PositionReport.k03", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("PositionReport.k04", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("PositionReport.k45", null).ToString()));
                fData.Add(new FieldData(Func.GetResource("PositionReport.k42", null).ToString()));
            }

            grouplist.Clear();
            // Called directly so the template parts are wired if the template is already applied;
            // lookups that return null attach nothing.
            OnApplyTemplate();
            Closing += SetGroupWindow_Closing;

            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
                line.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance and its parent references
        /// alive for the next show.
        /// </summary>
        private void SetGroupWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            System.Windows.Application.Current.MainWindow.Activate();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += btn_close_Click;
            }

            Border titlebar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
            {
                titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            System.Windows.Application.Current.MainWindow.Activate();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Runs on both hide and show; both clear the chain, but only a show rebuilds it, giving
        /// the parent's list priority in the order report, position, then position2.
        /// </summary>
        private void SetGroupWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            stackPanel.Children.Clear();
            grouplist.Clear();

            if ((bool)e.NewValue == true)
            {
                if (parent_report != null)
                {
                    for (int i = 0; i < parent_report.group_list.Count; i++)
                    {
                        SetGroupList(parent_report.group_list[i]);
                        grouplist.Add(parent_report.group_list[i]);
                    }
                }
                else if (parent_position != null)
                {
                    for (int i = 0; i < parent_position.group_list.Count; i++)
                    {
                        SetGroupList(parent_position.group_list[i]);
                        grouplist.Add(parent_position.group_list[i]);
                    }
                }
                else if (parent_position2 != null)
                {
                    for (int i = 0; i < parent_position2.group_list.Count; i++)
                    {
                        SetGroupList(parent_position2.group_list[i]);
                        grouplist.Add(parent_position2.group_list[i]);
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A row is deleted when the toggle button named "toggleButton_" plus its field name is
        /// checked; a button that cannot be found counts as unchecked.
        /// </summary>
        private void btn_del_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < grouplist.Count; i++)
            {
                var togglebtn = UIHelper.FindChild<ToggleButton>(this, "toggleButton_" + grouplist[i]);
                if (togglebtn != null)
                {
                    if (togglebtn.IsChecked == true)
                    {
                        dellist.Add(grouplist[i]);
                    }
                }
            }

            // Removal happens in a second pass so grouplist is not changed while the first loop
            // walks it.
            for (int i = 0; i < dellist.Count; i++)
            {
                grouplist.Remove(dellist[i]);
            }
            dellist.Clear();

            // All rows are rebuilt so the indentation and the "└" marks are recomputed for the
            // remaining order.
            stackPanel.Children.Clear();
            for (int i = 0; i < grouplist.Count; i++)
            {
                SetGroupList(grouplist[i]);
            }
        }

        /// <summary>
        /// Needs a selected grid row and fewer than three rows on screen; with three rows the click
        /// does nothing, and a field already in grouplist is skipped.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            if (myDataGrid.SelectedIndex >= 0 && stackPanel.Children.Count < 3)
            {
                FieldData fd = fData[myDataGrid.SelectedIndex];

                if (grouplist.Contains(fd.C1))
                {
                    return;
                }

                SetGroupList(fd.C1);
                grouplist.Add(fd.C1);
            }
        }

        /// <summary>
        /// Each row gets one wide blank per existing row, then "└", or a single blank for the first
        /// row, then the button; the third row therefore shows two blanks, "└" and the button.
        /// </summary>
        private void SetGroupList(String fieldName)
        {
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            for (int i = 0; i < stackPanel.Children.Count; i++)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = "　　";
                textBlock.Margin = new Thickness(0, 0, 0, 0);
                sp.Children.Add(textBlock);
            }

            if (stackPanel.Children.Count > 0)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = "└";
                textBlock.FontSize = 15;
                textBlock.Margin = new Thickness(0, 0, 0, 0);
                sp.Children.Add(textBlock);
            }
            else
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = "　";
                textBlock.FontSize = 15;
                textBlock.Margin = new Thickness(0, 0, 0, 0);
                sp.Children.Add(textBlock);
            }

            ToggleButton tb = new ToggleButton();
            tb.Content = fieldName;
            tb.Style = (Style)Func.GetResource("MyToggleButtonStyle");
            tb.Width = 80;
            // btn_del_Click finds the button by exactly this name.
            tb.Name = "toggleButton_" + fieldName;

            sp.Children.Add(tb);
            stackPanel.Children.Add(sp);
        }

        /// <summary>
        /// Maps each chosen name back to its index in fData and then to a property name; names not
        /// found in fData add nothing. The position view applies the result through its SetGroup;
        /// the order report has no such method, so its choice is not applied.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // Entries follow grouplist order, so the first chosen field becomes the first grouping
            // key.
            List<String> buttonlist = new List<String>();

            for (int i = 0; i < grouplist.Count; i++)
            {
                for (int j = 0; j < fData.Count; j++)
                {
                    FieldData fd = fData[j];

                    if (grouplist[i] == fd.C1)
                    {
                        // Type 1: grid indexes 0 to 9 map to the ten property names in the same
                        // order as the rows added in the constructor.
                        if (m_type == 1)
                        {
                            switch (j)
                            {
                                case 0:
                                    buttonlist.Add("Date");
                                    break;
                                case 1:
                                    buttonlist.Add("Time");
                                    break;
                                case 2:
                                    buttonlist.Add("Account");
                                    break;
                                case 3:
                                    buttonlist.Add("Product");
                                    break;
                                case 4:
                                    buttonlist.Add("BuySell");
                                    break;
                                case 5:
                                    buttonlist.Add("PositionEffectString");
                                    break;
                                case 6:
                                    buttonlist.Add("C14");
                                    break;
                                case 7:
                                    buttonlist.Add("Status");
                                    break;
                                case 8:
                                    buttonlist.Add("TimeInForceString");
                                    break;
                                case 9:
                                    buttonlist.Add("OrderTypeString");
                                    break;
                            }
                        }
                        else
                        {
                            switch (j)
                            {
                                case 0:
                                    buttonlist.Add("ShowAccount");
                                    break;
                                case 1:
                                    buttonlist.Add("Product");
                                    break;
                                case 2:
                                    buttonlist.Add("ProductName");
                                    break;
                                case 3:
                                    buttonlist.Add("CurrencyToClient");
                                    break;
                            }
                        }
                        // Stops at the first grid row with a matching name.
                        break;
                    }
                }
            }

            // Only parent_position2 receives the result, and only when parent_report is null; the
            // window hides in every case.
            if (parent_report == null && parent_position2 != null)
            {
                parent_position2.SetGroup(buttonlist, grouplist);
            }
            this.Hide();
        }

        /// <summary>
        /// Edits made since the window was shown are discarded at the next show, because that
        /// rebuilds grouplist from the parent.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }

    /// <summary>
    /// One row of the field grid; setting C1 raises PropertyChanged so the bound grid refreshes.
    /// </summary>
    public class FieldData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skips raising the event when nothing is subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Sets the backing field directly, so construction raises no change notification.
        /// </summary>
        public FieldData(string c1)
        {
            _C1 = c1;
        }

        private string _C1;
        public string C1
        {
            get { return _C1; }
            set
            {
                _C1 = value;
                Notify("C1");
            }
        }
    }
}
