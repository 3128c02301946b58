/*
 * Backs the user-info panel: it shows the VIP name and an API label and opens the member menu on
 * click. Menu choices become help or logout topics, window exit, a default-page restore, or a full
 * reset of stored settings. The panel also toggles an API flag that it passes to the parent
 * container. The owner must assign the parent field before the restore items and the API button
 * can act.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WidgetsContainer.ViewModels;
using System.IO;
using System.Reflection;
using static WidgetsContainer.WidgetsContainerModule;
using Newtonsoft.Json;
using TCoreAPI;
using WidgetsContainer;
using System.Diagnostics;
using TCoreService;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// UserInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class UserInfoView : UserControl
    {
        /// <summary>
        /// Points to the most recently constructed instance.
        /// </summary>
        public static UserInfoView self;
        public UserInfoViewModel viewModel;
        public WidgetsContainerControl parent;
        public UserInfoView()
        {
            InitializeComponent();
            self = this;
            viewModel = this.DataContext as UserInfoViewModel;
            // Keeps the view model's own VIP_NAME when the shared one is empty.
            if (string.IsNullOrEmpty(WidgetsContainerControl.VIP_NAME) == false)
            {
                viewModel.VIP_NAME = WidgetsContainerControl.VIP_NAME;
            }
            // The API label is blank for system names starting with the prefix below and shows the
            // localized text otherwise.
            if (WidgetsContainerControl.TCSystemName.StartsWith("mctrader"))
            {
                text_api.Text = "";
            }
            else
            {
                text_api.Text = I4Framework.Func.GetResource("WidgetsContainer.UserInfo.API", "量化版").ToString();
            }
        }

        private void text_memberID_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A left click on the member ID opens its context menu.
            text_memberID.ContextMenu.IsOpen = true;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each menu item's Tag selects the action; an unknown tag does nothing.
            string tag = (sender as MenuItem).Tag.ToString();
            if(tag == "Help")
            {
                // Help and Logout publish their topic only when the quote service exists;
                // otherwise the click is ignored.
                if(WidgetsContainerControl._quoteService != null)
                {
                    Logger.Debug(this, $"TopicPublish App_ShowHelpWindow");
                    WidgetsContainerControl._quoteService.TopicPublish("App_ShowHelpWindow", 0, "");
                }
            }
            else if (tag == "Logout")
            {
                if (WidgetsContainerControl._quoteService != null)
                {
                    Logger.Debug(this, $"TopicPublish App_AppManagerConsole");
                    WidgetsContainerControl._quoteService.TopicPublish("App_AppManagerConsole", 0, "LOG_OUT");
                }
            }
            else if (tag == "Exit")
            {
                Application.Current.MainWindow.Close();
            }
            else if (tag == "RestoreDefaultPage")
            {
                if (parent != null)
                {
                    // Runs the parent's restore-default handler first, then loads the default
                    // page.
                    parent.MenuItem_restoreDefaultPage_Click_from_MiniMode(null, null);
                    parent.LoadDefaultPage();
                }
            }
            else if (tag == "RestoreFactorySetting")
            {
                try
                {
                    //清除初次啟動設定檔，讓所有設定回到初次啟動的狀態
                    FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                    // The reset deletes UserSetting.ini next to the executable. It empties and
                    // recreates the WorkSpace folder so later saves have a place to write, then
                    // deletes the app users root folder before reloading properties.
                    string sPath = f.Directory.FullName + "\\";
                    string sSettingPath = sPath + "UserSetting.ini";
                    if (System.IO.File.Exists(sSettingPath))
                    {
                        System.IO.File.Delete(sSettingPath);
                    }
                    string sLayoutPath = sPath + "WorkSpace";
                    Common.DeleteDirectory(sLayoutPath);
                    if (System.IO.Directory.Exists(sLayoutPath) == false)
                    {
                        System.IO.Directory.CreateDirectory(sLayoutPath);
                    }
                    Common.DeleteDirectory(I4Framework.Prop.AppUsersRootPath);
                    // Both reload variants run after the files are gone, so the properties are
                    // rebuilt without the deleted settings.
                    I4Framework.Func.ReloadComponentProperty(true);
                    I4Framework.Func.ReloadComponentProperty(false);
                    if (parent != null)
                    {
                        parent.MenuItem_restoreDefaultPage_Click_from_MiniMode(null, null);
                        parent.LoadDefaultPage();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure stops the reset at that step and is only logged; files already
                    // deleted stay deleted.
                    CommonLogs.Error(this, ex);
                }
            }
        }

        /// <summary>
        /// Starts true, so the first click switches the API off and applies the off style.
        /// </summary>
        bool bApiStatus = true;
        private void btn_api_Click(object sender, RoutedEventArgs e)
        {
            bApiStatus = !bApiStatus;
            if(bApiStatus)
            {
                btn_api.Style = this.FindResource("APIButtonStyle_on") as Style;
            }
            else
            {
                btn_api.Style = this.FindResource("APIButtonStyle_off") as Style;
            }
            // parent is used here without the null check the menu handlers have, so it must be set
            // before this button is clicked.
            parent.SetApiToTCore(bApiStatus);
        }
    }
}
