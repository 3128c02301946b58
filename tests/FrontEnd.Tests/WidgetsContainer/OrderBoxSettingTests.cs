/*
 * Checks that GobalSetting reads the order box type and click type from UserSetting.ini under the
 * app root, and that the menu manager resolves that type to the widget of the same name. Each case
 * writes the ini into a new temporary folder set as AppGlobalRootPath and registers the
 * OrderTicket and FlashOrderBoxView menu entries. It then builds a new GobalSetting. In finally it
 * clears the root path and deletes the folder, so no other test reads this ini.
 */
using System;
using System.IO;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using WidgetsContainer.Services;
using Xunit;

namespace FrontEnd.Tests.WidgetsContainerTests
{
    // A click on a quote or position opens the order box the app manager's general setting chose (APPManager GeneralSetting
    // writes [AppManager] OrderBoxType and OrderBoxClickType "0"/"1" into UserSetting.ini); the workspace looks the
    // widget up by that type in its menu (WidgetsContainerControl.WidgetOpening OnOpenWidget).
    public class OrderBoxSettingTests
    {
        /// <summary>
        /// "0" selects OrderTicket opened on a single click, and "1" selects FlashOrderBoxView
        /// opened on a click that is not single.
        /// </summary>
        [Theory]
        [InlineData("0", "0", MenuGroupItems.OrderTicket, true)]
        [InlineData("1", "1", MenuGroupItems.FlashOrderBoxView, false)]
        public void The_app_managers_order_box_setting_opens_that_order_box_on_the_click_it_names(string boxType, string clickType, MenuGroupItems expected, bool singleClick)
        {
            string root = Path.Combine(Path.GetTempPath(), "ws_orderbox_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            try
            {
                // The root path is set and the file is written before GobalSetting is created,
                // because the setting is read from this folder.
                I4Framework.Prop.AppGlobalRootPath = root;
                File.WriteAllText(root + "UserSetting.ini", "[AppManager]\r\nOrderBoxType=" + boxType + "\r\nOrderBoxClickType=" + clickType + "\r\n");
                var menuManager = new MenuManagerFactory().FetchMenuManager();
                var ticket = new MenuContext { ControlName = "OrderTicket", WidgetType = MenuGroupItems.OrderTicket };
                var flash = new MenuContext { ControlName = "FlashOrderBoxView", WidgetType = MenuGroupItems.FlashOrderBoxView };
                // Each entry is registered under its own group, so a lookup by OrderBoxType can
                // find either box.
                menuManager.UpdateMenuItem(MenuGroup.Orders, (int)MenuGroupItems.OrderTicket, ticket);
                menuManager.UpdateMenuItem(MenuGroup.FlashOrderBox, (int)MenuGroupItems.FlashOrderBoxView, flash);

                var setting = new GobalSetting();

                Assert.Equal(expected, setting.OrderBoxType);
                // The resolved entry's control name equals the enum name, which ties the setting
                // to the widget that opens.
                Assert.Equal(expected.ToString(), menuManager.GetMenuContext(setting.OrderBoxType).ControlName);
                Assert.Equal(singleClick, setting.OrderBoxClickType == OrderBoxClickTypeEnum.SingleClick);
            }
            finally
            {
                I4Framework.Prop.AppGlobalRootPath = null;
                Directory.Delete(root, true);
            }
        }
    }
}
