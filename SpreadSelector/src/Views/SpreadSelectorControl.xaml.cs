/*
 * Shows a combo box of spreads read from OrderSpread.ini beside the entry assembly, and reports
 * the user's pick to the hosting window as an add-new-tab event. The list is rebuilt on
 * construction, on a SpreadSetting_UpdateOrderSpread framework message, and when an add-new-tab
 * event on this widget's channel brings a new GUID. A spread-apply event on the channel selects
 * the matching item, or a hidden placeholder, with the selection handler detached. m_SpreadGuid
 * holds the last GUID chosen or received, so RealodList can restore the selection and
 * comboBox_SelectionChanged can skip republishing an unchanged choice.
 */
using I4Framework;
using static I4Framework.Define;
using Prism.Regions;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using SpreadSelector.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using System.Reflection;
using System.IO;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;

namespace SpreadSelector.Views
{
    /// <summary>
    /// SpreadSelectorControl.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadSelectorControl : Widget, IMdiChildAppendContent
    {
        private SpreadSelectorControlViewModel viewModel;

        private bool _IsAppendContent;
        private string file = "";

        public bool IsAppendContent
        {
            get { return _IsAppendContent; }
            set { _IsAppendContent = value; }
        }

        private bool _IsAddNewTab;

        public bool IsAddNewTab
        {
            get { return _IsAddNewTab; }
            set { _IsAddNewTab = value; }
        }

        /// <summary>
        /// An empty value means no spread is remembered. It is compared with item tags to restore
        /// the selection and to suppress duplicate publishes.
        /// </summary>
        private string m_SpreadGuid = "";

        public SpreadSelectorControl()
        {

            InitializeComponent();
            // The cast uses as, so a DataContext that is not this view model makes the next line
            // throw.
            viewModel = this.DataContext as SpreadSelectorControlViewModel;
            comboBox.ItemsSource = viewModel.ListSpread;

            if (string.IsNullOrEmpty(file))
            {
                FileInfo fileinfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                // For example, an entry assembly in folder D gives D\OrderSpread.ini.
                file = fileinfo.Directory.FullName + "\\OrderSpread.ini";
            }

            // m_SpreadGuid is still empty at this point, so the first load selects nothing.
            RealodList();
            // Messages of this group arrive in OnFrameworkMessageEx; Dispose removes every
            // registration.
            Func.RegisterMessage(this, "SpreadSetting_UpdateOrderSpread");
        }

        public override void Dispose()
        {
            base.Dispose();
            Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// Rebuilds ListSpread with one item per section except ACCOUNT, showing its Name value and
        /// tagged with the section name, which acts as the spread GUID. A missing file or null
        /// section list leaves the list empty. Clearing first also drops any placeholder items.
        /// </summary>
        private void RealodList()
        {
            viewModel.ListSpread.Clear();
            if (File.Exists(file))
            {
                string[] sections = Util.ReadSections(file);
                if (sections != null)
                {
                    foreach (string section in sections)
                    {
                        if (section == "ACCOUNT")
                        {
                            continue;
                        }
                        string spreadname = Util.ReadString(section, "Name", "", file, "utf-8");
                        ComboBoxItem comboboxItem = new ComboBoxItem();
                        comboboxItem.Content = spreadname;
                        comboboxItem.Tag = section;
                        viewModel.ListSpread.Add(comboboxItem);
                        if (comboBox != null)
                        {
                            // Each matching section overwrites SelectedSpreadIndex, so the last
                            // match wins.
                            if (comboboxItem.Tag.ToString() == this.m_SpreadGuid)
                            {
                                viewModel.SelectedSpreadIndex = viewModel.ListSpread.IndexOf(comboboxItem);
                            }
                        }
                    }
                }
            }
        }
        protected override void OnEventPlatformMessage(object obj)
        {
            
            if (obj is EventPlatformArgs)
            {
                EventPlatformArgs eventplatformargs = obj as EventPlatformArgs;
                // Any other EventPlatformArgs falls through to the spread-apply check below.
                if (eventplatformargs.Guid==this.channel&&eventplatformargs.EventPlatformChannel==EventPlatformChannelEnum.EventPlatform_AddNewTab)
                {
                    object spreadguid = eventplatformargs.Args;
                    if (spreadguid is string)
                    {
                        string guid = spreadguid as string;
                        // The GUID is stored before the reload is queued, so the reload selects
                        // it.
                        if (!string.IsNullOrEmpty(guid) && this.m_SpreadGuid != guid)
                        {
                            this.m_SpreadGuid = guid;
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                RealodList();
                            }));
                        }
                    }
                    // Returns even when Args is not a usable string, so a matching add-new-tab
                    // event never reaches the spread-apply branch.
                    return;
                }
            }
            if(obj is SpreadApplyEventPlatformArgs)
            {
                var args = obj as SpreadApplyEventPlatformArgs;
                if(args.Guid==this.channel)
                {
                    // The queued delegate reads viewModel.SpreadGuid when it runs, not this
                    // event's value directly.
                    viewModel.SpreadGuid = args.SpreadGuid;
                  
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        
                        // Detached so that setting the selection here does not publish an
                        // add-new-tab event back; it is reattached after the matching.
                        comboBox.SelectionChanged -= comboBox_SelectionChanged;
                        bool isMatch = false;
                        foreach (ComboBoxItem item in viewModel.ListSpread)
                        {
                            if (item.Tag != null && item.Tag.ToString() == viewModel.SpreadGuid)
                            {
                                isMatch = true;
                                comboBox.SelectedItem = item;
                                break;
                            }
                        }
                        if (isMatch == false)
                        {

                            if (string.IsNullOrEmpty(viewModel.SpreadGuid))
                            {
                                comboBox.SelectedIndex = -1;
                                this.m_SpreadGuid = "";
                            }
                            else
                            {
                                // An unknown GUID becomes an untagged item showing the GUID text,
                                // selected and then collapsed so it is not listed in the
                                // drop-down.
                                var commboxItem = new ComboBoxItem();
                                commboxItem.Content = args.SpreadGuid;
                               
                                viewModel.ListSpread.Add(commboxItem);
                                comboBox.SelectedItem = commboxItem;

                                commboxItem.Visibility = Visibility.Collapsed;

                                viewModel.SpreadGuid = "";
                                viewModel.WasterMaskVisibility = Visibility.Collapsed;

                                // Iterates over a copy because items are removed inside the loop.
                                // Earlier untagged placeholders are dropped, keeping the new one
                                // and every tagged spread.
                                var deletelist = viewModel.ListSpread.ToList();

                                foreach(var item in deletelist)
                                {
                                    if (item.Tag==null && item!=commboxItem)
                                    {
                                        viewModel.ListSpread.Remove(item);     
                                    }
                                }
                            }

                         }
                        comboBox.SelectionChanged += comboBox_SelectionChanged;
                        // Recomputes the state from the current selection the way
                        // comboBox_SelectionChanged does, but without publishing. An untagged
                        // placeholder clears SpreadGuid and leaves the mask as set above.
                        if (comboBox.SelectedItem == null)
                        {
                            
                            viewModel.SpreadGuid = "";
                            viewModel.WasterMaskVisibility = Visibility.Visible;
                        }
                        else
                        {
                            ComboBoxItem selectedItem = comboBox.SelectedItem as ComboBoxItem;
                            
                            if (selectedItem.Tag == null)
                            {
                                viewModel.SpreadGuid = "";
                               
                            }
                            else
                            {
                                viewModel.SpreadGuid = selectedItem.Tag.ToString();
                                viewModel.WasterMaskVisibility = Visibility.Collapsed;
                                this.m_SpreadGuid = selectedItem.Tag.ToString();
                               
                            }
                           
                        }
                      

                    }));
                 

                }


            }
            
        }

        public void SetFocus()
        {

        }

        /// <summary>
        /// Only Symbol and SpreadGuid are reset; the list, the selection and m_SpreadGuid stay as
        /// they are.
        /// </summary>
        public void ResetState()
        {
            viewModel.Symbol = null;
            viewModel.SpreadGuid = null;
        }

        /// <summary>
        /// Publishes the picked GUID unless an untagged placeholder or the already remembered
        /// spread was picked. A cleared selection publishes an empty GUID but keeps m_SpreadGuid,
        /// so picking that same spread again returns early.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox.SelectedItem == null)
            {
                viewModel.SpreadGuid = "";
                viewModel.WasterMaskVisibility = Visibility.Visible;
              
            }
            else
            {
                ComboBoxItem selectedItem = comboBox.SelectedItem as ComboBoxItem;
                if (selectedItem.Tag == null)
                {
                    viewModel.SpreadGuid = "";
                    return;
                }
                viewModel.SpreadGuid = selectedItem.Tag.ToString();
                viewModel.WasterMaskVisibility = Visibility.Collapsed;

                if (this.m_SpreadGuid == selectedItem.Tag.ToString())
                {
                    return;
                }
                this.m_SpreadGuid = selectedItem.Tag.ToString();
            }

            AddNewTabEventPlatformArgs args = new AddNewTabEventPlatformArgs(this, this.channel);
            args.Args = viewModel.SpreadGuid;
            args.IsAddNewTab = this.IsAddNewTab;
            args.SetChannel(EventPlatformChannelEnum.EventPlatform_AddNewTab);
            // With neither an MDI window nor an event platform, nothing is sent.
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SendMessage(args);
            }
            else if(this.eventPlatform!=null)
            {
                this.eventPlatform.Publish(args);
            }
        }

        /// <summary>
        /// No settings are stored; SetSettingString and SetNewTabParameter ignore their input.
        /// </summary>
        public override string GetSettingString()
        {
            return String.Empty;
        }

        public override void SetSettingString(string setting)
        {

        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        private void comboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking wheel events as handled stops scrolling over the combo box from changing the
            // spread.
            e.Handled = true;
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            // Requests the SpreadSetting widget as a topmost tab through the open-widget event
            // platform, with this widget's MDI window as its origin.
            OpenAddNewTabWidgetEventPlatformArgs eventPlatformArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, this.channel);
            eventPlatformArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatform_Open_Widget);
            eventPlatformArgs.Args = MenuGroupItems.SpreadSetting;
            eventPlatformArgs.IsAddNewTab = this.IsAddNewTab;
            eventPlatformArgs.IsTopmost = true;
            eventPlatformArgs.From = this.mdiWindow;
            this.EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatform_Open_Widget).Publish(eventPlatformArgs);
            
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Group must not be null, since ToString is called on it.
            if(Group.ToString()== "SpreadSetting_UpdateOrderSpread")
            {
                RealodList();
            }
            
        }


       
    }
}
