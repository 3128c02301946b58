using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// The MDI child window that hosts a widget: tabs, masks, title, settings menu and the
    /// account the window is locked to.
    /// </summary>
    public interface IMdiWindow
    {
        string StartUpParam { get; }
        List<Type> ParentRegionTypeList { get; set; }
        void AddTab(object parameter, string tabTitle = "", bool isSelect = false);
        void AddMdiChild(object parameter, string tabTitle = "");
        void AddSize(double widthValue, double heightValue);
        Size GetSize();
        void SetHeight(double height);
        void CloseMask(bool isCancel = false);
        void CloseMdiWindow();
        TradingAccount GetDefaultAccount();
        string GetLockAccount(int hashCode);
        bool? GetLockAccountStatus(int hashCode);
        string GetTitle();
        void ShowSearchMask();
        void HideSearchMask();
        void SendMessage(EventPlatformArgs eventPlatformArgs);
        void SendMessageToTitleContent(EventPlatformArgs eventPlatformArgs);
        void SetLockAccount(string accMask);
        void SetLockAccountStatus(bool lockAccount);
        void SetProductForDefaultAccount(ClassTypeInfo classTypeInfo, FrameworkElement from = null);
        void SetSelectedAccount(string accMask, bool lockAccount);
        void SetSettingItem(List<MenuItem> listMenuItem);
        void SetSettingItem2(List<object> listItem);
        Guid GetCurrentContentChannel();
        List<string> GetFilterAccount();
        void SetNoAccount(bool hasAccount);
        void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false);
    }

    /// <summary>
    /// A widget the MDI window hosts, which saves and restores its settings as a string.
    /// </summary>
    public interface IMasterWidget
    {
        IMdiWindow MdiWindow { get; }
        string GetSettingString();
        void SetSettingString(string setting);
    }

    /// <summary>
    /// A widget opened with parameters from another widget.
    /// </summary>
    public interface IMasterOpenWidget
    {
        void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs);
    }

    /// <summary>
    /// A widget that is told the MDI child it sits in.
    /// </summary>
    public interface IWidget
    {
        IMdiWindow MdiWindow { get; }
        void SetMdiWindow(IMdiWindow mdiWindow);
    }

    /// <summary>
    /// A widget that opens further tabs in its window.
    /// </summary>
    public interface IAddNewTabWidget
    {
        void SetNewTabParameter(IMdiWindow mdiWindow, object parameter);
    }

    /// <summary>
    /// An object with its own event-platform channel id.
    /// </summary>
    public interface IChannelObject
    {
        Guid GetChannelId();
        void SetChannelId(Guid channelId);
    }

    /// <summary>
    /// Content an MDI child shows beside the widget (title bar, masks).
    /// </summary>
    public interface IMdiChildAppendContent
    {
        bool IsAddNewTab { get; set; }
        bool IsAppendContent { get; set; }
        void ResetState();
        void SetFocus();
        void SetMdiWindow(IMdiWindow mdiWindow);
    }
}
