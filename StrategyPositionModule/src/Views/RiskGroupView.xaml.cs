/*
 * Runs a dialog that adds a risk group to a StrategyPositionView. In create mode the constructor
 * fills the account drop-down from the Name entries of two INI files and keeps a map from each
 * name to its section ID. Sections that are already groups in the parent's m_dicTopicPublish are
 * left out. When the user confirms a name, the dialog adds matching move and delete menu items to
 * the parent, each tagged with the section ID, and records the new group in the parent's view
 * model. Closing is cancelled and turned into hiding.
 */
using I4Framework;
using Puzzle.Predefine.Interfaces.Services;
using StrategyPositionModule.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StrategyPositionModule.Views
{
    public partial class RiskGroupView : Window
    {
        /// <summary>
        /// 父窗体
        /// </summary>
        public StrategyPositionView parent;
        /// <summary>
        /// 新增还是重命名
        /// </summary>
        RiskGroupingTypeEnum m_enumType;
        /// <summary>
        /// 界面模型
        /// </summary>
        RiskGroupViewModel viewModel;
        /// <summary>
        /// 当前选择的名称
        /// </summary>
        string m_strSelectName;
        /// <summary>
        /// 价差下单配置文件
        /// </summary>
        private string m_strOrderSpreadFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\OrderSpread.ini";
        /// <summary>
        /// 策略下单配置文件
        /// </summary>
        private string m_strOrderStrategyFile = $@"{Prop.AppRootPath}OrderStrategy.ini";
        /// <summary>
        /// 展示分组和账户信息
        /// </summary>
        Dictionary<string, string> m_dicNameAndID = new Dictionary<string, string>();
        /// <summary>
        /// The view model comes from the DataContext and must be a RiskGroupViewModel, since it is
        /// used at once. SelectedValuePath and DisplayMemberPath both name AccountName, so
        /// SelectedValue is the account name string that the selection handler stores. Only Create
        /// mode sets a title and loads accounts.
        /// </summary>
        public RiskGroupView(StrategyPositionView view, RiskGroupingTypeEnum type)
        {
            this.InitializeComponent();
            this.m_dicNameAndID.Clear();
            viewModel = this.DataContext as RiskGroupViewModel;
            this.ComboBox_AccountName.ItemsSource = viewModel.listComboBox;
            this.ComboBox_AccountName.SelectedItem = viewModel.SelectAccountName;
            this.ComboBox_AccountName.SelectedValuePath = "AccountName";
            this.ComboBox_AccountName.DisplayMemberPath = "AccountName";
            this.ComboBox_AccountName.SelectedIndex = 0;
            parent = view;
            m_enumType = type;
            if (m_enumType == RiskGroupingTypeEnum.Create)
            {
                this.Title = $"{I4Framework.Func.GetResource("StrategyPositionModule.RiskGroup.Create", "新增分组")}";
                this.SetComboBoxItem();
            }
            this.Icon = Application.Current.MainWindow.Icon;
            this.Closing += ColumnSetting_Closing;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
            }
        }
        /// <summary>
        /// 读取登录信息
        /// </summary>
        private void SetComboBoxItem()
        {
            try
            {
                // The spread file is found beside the entry assembly and the strategy file under
                // Prop.AppRootPath; accounts from both go into one list.
                this.AddComboBoxItemsFromFile(m_strOrderSpreadFile);
                this.AddComboBoxItemsFromFile(m_strOrderStrategyFile);
            }
            catch (Exception ex)
            {
                this.WriteLog($"SetComboBoxItem:{ex}", true);
            }
        }
        /// <summary>
        /// 从配置文件读取账户加入下拉框
        /// </summary>
        /// <param name="strFile"></param>
        private void AddComboBoxItemsFromFile(string strFile)
        {
            // A missing file, or one with no sections, adds nothing.
            if (!System.IO.File.Exists(strFile))
            {
                return;
            }
            string[] arrSections = TCoreAPI.Util.ReadSections(strFile);
            if (arrSections == null)
            {
                return;
            }
            foreach (string strSection in arrSections)
            {
                // The ACCOUNT section and sections that are already groups in the parent are
                // skipped, so only accounts without a group are offered.
                if (strSection.Equals("ACCOUNT") || parent.ViewModel.m_dicTopicPublish.ContainsKey(strSection))
                {
                    continue;
                }
                string strName = TCoreAPI.Util.ReadString(strSection ?? "", "Name", "", strFile, "utf-8", 1024);
                viewModel.listComboBox.Add(new ComboBoxDataViewModel() { AccountName = strName });
                // The map is keyed by the Name value. If two sections share a name, both appear in
                // the list, but the later section's ID replaces the earlier one.
                m_dicNameAndID[strName] = strSection;
            }
        }
        /// <summary>
        /// Wires the template's close button and title bar by part name, skipping any part the
        /// style does not define.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button button_Close = this.GetTemplateChild("PART_Close") as Button;
                if (button_Close != null)
                {
                    button_Close.Click += Button_Close_Click;
                }
                Border border_TitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (border_TitleBar != null)
                {
                    border_TitleBar.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"OnApplyTemplate:{ex}", true);
            }
        }
        /// <summary>
        /// 点击叉叉按钮关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 点击标题栏可移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// 窗口关闭的时候隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Hiding and cancelling keeps the window object alive so it can be shown again.
                // Because of this handler, the Close calls in the button handlers only hide the
                // window.
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                this.WriteLog($"ColumnSetting_Closing:{ex}", true);
            }
        }
        /// <summary>
        /// 点击取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_UnCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                this.WriteLog($"Button_UnCheck_Click:{ex}", true);
            }
        }
        /// <summary>
        /// 点击确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Check_Click(object sender, RoutedEventArgs e)
        {
            // Click handlers run on the UI thread, so Dispatcher.Invoke executes this body
            // immediately and synchronously.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    //新增分组
                    if (m_enumType == RiskGroupingTypeEnum.Create)
                    {
                        // With no selection, or with an ID already used as a group key, the dialog
                        // closes without changes.
                        if (string.IsNullOrEmpty(m_strSelectName) || m_strSelectName == "")
                        {
                            this.Close();
                            return;
                        }
                        if (parent.ViewModel.m_dicTopicPublish.ContainsKey(m_dicNameAndID[m_strSelectName] ?? ""))
                        {
                            this.Close();
                            return;
                        }
                        // The section ID placed in Tag identifies the group for the parent's
                        // handlers; the header only shows the account name.
                        MenuItem item1ToMoveMenu = new MenuItem();
                        item1ToMoveMenu.Header = m_strSelectName;
                        item1ToMoveMenu.Tag = m_dicNameAndID[m_strSelectName] ?? "";
                        item1ToMoveMenu.FontSize = 13;
                        item1ToMoveMenu.Click += new RoutedEventHandler(parent.RiskMoveClick);
                        parent.m_ItemRiskGroupMove.Items.Add(item1ToMoveMenu);
                        MenuItem item1ToDeleteMenu = new MenuItem();
                        item1ToDeleteMenu.Header = m_strSelectName;
                        item1ToDeleteMenu.Tag = m_dicNameAndID[m_strSelectName] ?? "";
                        item1ToDeleteMenu.FontSize = 13;
                        item1ToDeleteMenu.Click += new RoutedEventHandler(parent.RiskDeleteClick);
                        parent.m_ItemRiskGroupDelete.Items.Add(item1ToDeleteMenu);
                        // The new group starts with an empty list in m_dicTopicPublish, which also
                        // makes its section skipped the next time accounts are loaded.
                        parent.ViewModel.m_dicTopicPublish[m_dicNameAndID[m_strSelectName] ?? ""] = new List<string>() { };
                        parent.ViewModel.m_dicAccountIDAccountName[this.m_dicNameAndID[m_strSelectName]] = m_strSelectName;

                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    this.WriteLog($"Button_Check_Click:{ex}", true);
                }
            });
        }
        private void ComboBox_AccountName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // If nothing is selected, SelectedValue is null and ToString throws; the catch
                // logs it and m_strSelectName keeps its previous value.
                m_strSelectName = this.ComboBox_AccountName.SelectedValue.ToString();
            }
            catch (Exception ex)
            {
                this.WriteLog($"ComboBox_AccountName_SelectionChanged:{ex}", true);
            }
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Log lines carry the tag RiskGroupCreatView inside the module prefix.
            StrategyPositionModule.WriteLog($"[RiskGroupCreatView]{strMsg}", bIsException);
        }
    }
}
