/*
 * Holds the tab list of the option lottery window and creates or removes tabs on request. Each tab
 * pairs a TabItemViewModel header with a new OpenLotteryView built from the parent view and the
 * tab name. m_listTabNameExist mirrors the open headers so the same name is never opened twice.
 * Removal paths take a tab out of both lists and call UnSetServiceEvents on its view's view model
 * first, and RemoveAndDeleteTabItem also passes the header key to TCoreAPI.Util.WriteString for
 * the parent's file. Setters raise OnPropertyChanged so bound controls refresh, and errors are
 * caught and logged through the module logger.
 */
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using OptionLottery.Views;

namespace OptionLottery.ViewModels
{
    public class OptionLotteryViewModel : ViewModelBase
    {
        /// <summary>
        /// Owning view, passed to every OpenLotteryView created here and read for its m_strFile
        /// path, so it must be set before tabs are added or deleted.
        /// </summary>
        public OptionLotteryView parent;

        private TabItemViewModel _SelectTabItem;
        private string _tabName;
        public ComboBoxDataViewModel _ComboBoxItem;
        public ComboBoxDataViewModel _OpenComboBoxItem;
        /// <summary>
        /// Currently selected tab; each non-null change is logged with its header, and the
        /// parameterless removal paths act on this tab.
        /// </summary>
        public TabItemViewModel SelectTabItem
        {
            get
            {
                return _SelectTabItem;
            }
            set
            {
                if (_SelectTabItem == value)
                    return;
                _SelectTabItem = value;
                if (_SelectTabItem != null)
                    WriteLog("Change Tab：" + value.Header, false, "SelectTabItem");
                OnPropertyChanged("SelectTabItem");
            }
        }


        /// <summary>
        /// 綁定Tab列表的物件
        /// </summary>
        private ObservableCollection<TabItemViewModel> _listTabItem = new ObservableCollection<TabItemViewModel>();
        public ObservableCollection<TabItemViewModel> listTabItem
        {
            get
            {
                return _listTabItem;
            }
            set
            {
                if (_listTabItem == value)
                    return;
                _listTabItem = value;
                OnPropertyChanged("listTabItem");
            }
        }

        /// <summary>
        /// 新增Tab名稱
        /// </summary>
        public string TabName
        {
            get
            {
                return _tabName;
            }
            set
            {
                if (_tabName == value)
                    return;
                _tabName = value;
                OnPropertyChanged("TabName");
            }
        }


        /// <summary>
        /// ComboBoxItem and OpenComboBoxItem are selections bound to views; this class only stores
        /// them and raises change notifications, and never fills the two combo box lists.
        /// </summary>
        public ComboBoxDataViewModel ComboBoxItem
        {
            get
            {
                return _ComboBoxItem;
            }
            set
            {
                if (_ComboBoxItem == value)
                    return;
                _ComboBoxItem = value;
                OnPropertyChanged("ComboBoxItem");
            }
        }

        public ObservableCollection<ComboBoxDataViewModel> _listcombobox = new ObservableCollection<ComboBoxDataViewModel>();
        public ObservableCollection<ComboBoxDataViewModel> listComboBox
        {
            get
            {
                return _listcombobox;
            }
            set
            {
                if (_listcombobox == value)
                    return;
                _listcombobox = value;
                OnPropertyChanged("listComboBox");
            }
        }

        public ComboBoxDataViewModel OpenComboBoxItem
        {
            get
            {
                return _OpenComboBoxItem;
            }
            set
            {
                if (_OpenComboBoxItem == value)
                    return;
                _OpenComboBoxItem = value;
                OnPropertyChanged("OpenComboBoxItem");
            }
        }

        public ObservableCollection<ComboBoxDataViewModel> _listopencombobox = new ObservableCollection<ComboBoxDataViewModel>();
        public ObservableCollection<ComboBoxDataViewModel> listOpenComboBox
        {
            get
            {
                return _listopencombobox;
            }
            set
            {
                if (_listopencombobox == value)
                    return;
                _listopencombobox = value;
                OnPropertyChanged("listOpenComboBox");
            }
        }
        /// <summary>
        /// Headers of the open tabs, used as a duplicate guard; every path here that adds or
        /// removes a tab updates this list alongside listTabItem.
        /// </summary>
        public List<string> m_listTabNameExist = new List<string>();

        /// <summary>
        /// 新增Tab
        /// </summary>
        public bool AddTabItem(string strTabName = null)
        {
            try
            {
                // The argument wins over the bound TabName, which is tried only when the argument
                // is empty or already open. Example: with tab A open, AddTabItem("A") while
                // TabName is "B" skips A and opens B.
                if (!string.IsNullOrEmpty(strTabName) && !m_listTabNameExist.Contains(strTabName))
                {
                    //用來判斷Table名稱使否存在
                    m_listTabNameExist.Add(strTabName);

                    TabItemViewModel item = new TabItemViewModel();
                    UserControl newControl = new OpenLotteryView(parent, strTabName);
                    
                    item.Update(strTabName, newControl);
                    listTabItem.Add(item);
                    
                    // Returns false after adding a tab and also after a caught exception; true
                    // means neither name was usable because both were empty or already open.
                    return false;
                }

                if (!string.IsNullOrEmpty(TabName) && !m_listTabNameExist.Contains(TabName))
                {
                    //用來判斷Table名稱使否存在
                    m_listTabNameExist.Add(TabName);

                    TabItemViewModel item = new TabItemViewModel();
                    UserControl newControl = new OpenLotteryView(parent, TabName);
                  
                    item.Update(TabName, newControl);
                    listTabItem.Add(item);
                    
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return false;
        }

        /// <summary>
        /// 移除
        /// </summary>
        public void RemoveTabItem(string TabName = null)
        {
            try
            {
                // With no name the selected tab is removed; the count check keeps an empty list
                // from being touched.
                if (TabName == null)
                {
                    //陣列小於0不能在否則會報錯
                    if (listTabItem.Count > 0)
                    {
                        m_listTabNameExist.Remove(SelectTabItem.Header);

                        (SelectTabItem.userControl as OpenLotteryView).ViewModel.UnSetServiceEvents();
                        //移除Tab
                        listTabItem.Remove(SelectTabItem);
                    }
                }
                else
                {
                    // A name that is not in m_listTabNameExist is ignored, so listTabItem is not
                    // searched.
                    if (m_listTabNameExist.Contains(TabName))
                    {
                        m_listTabNameExist.Remove(TabName);
                        // The break right after Remove is required, because continuing to
                        // enumerate an ObservableCollection after it changes throws
                        // InvalidOperationException.
                        foreach(var item in listTabItem)
                        {
                            if (item.Header.Equals(TabName))
                            {
                                (item.userControl as OpenLotteryView).ViewModel.UnSetServiceEvents();
                                listTabItem.Remove(item);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Like RemoveTabItem, this path calls UnSetServiceEvents on the tab's view model
        /// before removing it.
        /// </summary>
        public void RemoveAndDeleteTabItem()
        {
            try
            {
                if (listTabItem.Count > 0)
                {
                    // Before removal, the key built from the header is passed to WriteString with
                    // null values for the parent's file; then the tab leaves both lists.
                    TCoreAPI.Util.WriteString("OptionLottery_" + SelectTabItem.Header, null, null, parent.m_strFile, "utf-8");
                    m_listTabNameExist.Remove(SelectTabItem.Header);
                    (SelectTabItem.userControl as OpenLotteryView).ViewModel.UnSetServiceEvents();
                    listTabItem.Remove(SelectTabItem);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// CallerMemberName fills strCaller with the calling member, so each entry is prefixed with
        /// the class and method name; bIsException is forwarded to the module logger.
        /// </summary>
        void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            OptionLotteryModule.WriteLog("[OptionLotteryViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
