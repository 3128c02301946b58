/*
 * Shows a dialog listing sessions parsed from a JSON array, so the user can pick a connection to
 * remove. The constructor localizes the labels, may apply a dark window style, and turns each
 * array entry into a DCoreSessionData row in the bound collection. Clicking a grid row marks that
 * row alone with IsSelect. The OK, Cancel and close buttons end the dialog by setting
 * DialogResult, so the outcome is carried by the result and the rows' flags.
 */
using CefSharp;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// ForceLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ForceLoginWindow : Window
    {
        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor, so each Add shows up as a row; being
        /// public, it can be read after the dialog closes.
        /// </summary>
        public ObservableCollection<DCoreSessionData> datas = new ObservableCollection<DCoreSessionData>();
        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="dcoreSessions">DCore.Sess值.</param>
        public ForceLoginWindow(string dcoreSessions)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            dataGrid.ItemsSource = datas;
            Logger.Debug(this, "[ForceLoginWindow] dcoreSessions=" + dcoreSessions);
            // Called here before a template may be applied, so PART_Close can be missing; WPF
            // calls the override again once the window's template is applied, which then hooks the
            // close button.
            this.OnApplyTemplate();

            // Only the exact string Dark switches to the BlackWindow style; any other value keeps
            // the default look.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            txt1.Text = Func.GetResource("ForceLoginWindow.k07", "请选择要剔除的连线").ToString();
            col_name.Header = Func.GetResource("ForceLoginWindow.Name", "电脑名称").ToString();
            col_ip.Header = Func.GetResource("ForceLoginWindow.Ip", "IP").ToString();
            col_mac.Header = Func.GetResource("ForceLoginWindow.Mac", "Mac").ToString();
            // A null or empty argument leaves the grid empty.
            if (!string.IsNullOrEmpty(dcoreSessions))
            {
                try
                {
                    var tmpArr = JsonConvert.DeserializeObject(dcoreSessions);
                    if (tmpArr != null)
                    {
                        // The parsed value must be an array of objects: a top-level object makes
                        // the as-cast yield null and the loop throw, and a non-object element
                        // fails the JObject cast; either way the catch below ends parsing and
                        // keeps the rows already added.
                        foreach (JObject jo in tmpArr as JArray)
                        {
                            if (jo != null)
                            {
                                var sid = "";
                                var name = "";
                                var ip = "";
                                var mac = "";
                                // Missing keys become empty strings, so an entry like {"sid":"a1"}
                                // gives a row with empty name, ip and mac; the hostname key fills
                                // the Name column.
                                if (jo["sid"] != null)
                                {
                                    sid = jo["sid"].ToString();
                                }
                                if (jo["hostname"] != null)
                                {
                                    name = jo["hostname"].ToString();
                                }
                                if (jo["ip"] != null)
                                {
                                    ip = jo["ip"].ToString();
                                }
                                if (jo["mac"] != null)
                                {
                                    mac = jo["mac"].ToString();
                                }
                                var fdata = new DCoreSessionData(sid, name, ip, mac);
                                datas.Add(fdata);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 外框进行设定.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The null check covers a template without this part or one not yet applied.
            Button close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += btn_close_Click;
            }
        }
        #region 右上角按钮事件
        /// <summary>
        /// 关闭(X).
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands this value back
            // to the caller.
            this.DialogResult = false;
        }
        #endregion

        /// <summary>
        /// OK returns true; the row whose IsSelect is true is the one the user clicked last.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as when the grid clears it, leaves the flags unchanged, so the
            // last chosen row stays marked.
            if (dataGrid.SelectedItem != null)
            {
                // Clearing every row first keeps at most one IsSelect true: clicking row 2 after
                // row 1 turns row 1 off and row 2 on.
                foreach (DCoreSessionData dcsData in datas)
                {
                    dcsData.IsSelect = false;
                }
                (dataGrid.SelectedItem as DCoreSessionData).IsSelect = true;
            }
        }
    }

    /// <summary>
    /// DCore连接数据.
    /// </summary>
    public class DCoreSessionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region 通知中心
        /// <summary>
        /// 触发唯一通知的属性
        /// </summary>
        /// <param name="propName"></param>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region 属性
        private bool _IsSelect = false;
        private string _Sid = "";
        private string _Name = "";
        private string _Ip = "";
        private string _Mac = "";
        #endregion
        /// <summary>
        /// ctor.
        /// </summary>
        public DCoreSessionData(string sid, string name, string ip, string mac)
        {
            // The constructor writes the fields directly, so no PropertyChanged is raised for the
            // initial values.
            this._Sid = sid;
            this._Name = name;
            this._Ip = ip;
            this._Mac = mac;
        }
        #region 绑定属性

        /// <summary>
        /// RowTitle.
        /// </summary>
        public string RowTitle
        {
            // Always reads as an empty string and discards any assigned value, so a binding to it
            // never shows text.
            get
            {
                return "";
            }
            set { }
        }

        /// <summary>
        /// 是否选择.
        /// </summary>
        public bool IsSelect
        {
            get
            {
                return _IsSelect;
            }
            set
            {
                // Setters ignore an unchanged value, so the selection handler's reset of rows
                // already false raises no events.
                if (_IsSelect == value)
                    return;
                _IsSelect = value;
                this.Notify("IsSelect");
            }
        }

        /// <summary>
        /// sid.
        /// </summary>
        public string Sid
        {
            get
            {
                return _Sid;
            }
            set
            {
                // Compared by string value; assigning the same sid text again raises nothing.
                if (_Sid == value)
                    return;
                _Sid = value;
                this.Notify("Sid");
            }
        }

        /// <summary>
        /// name.
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                this.Notify("Name");
            }
        }

        /// <summary>
        /// ip.
        /// </summary>
        public string Ip
        {
            get
            {
                return _Ip;
            }
            set
            {
                if (_Ip == value)
                    return;
                _Ip = value;
                this.Notify("Ip");
            }
        }

        /// <summary>
        /// mac.
        /// </summary>
        public string Mac
        {
            get
            {
                return _Mac;
            }
            set
            {
                if (_Mac == value)
                    return;
                _Mac = value;
                this.Notify("Mac");
            }
        }
        #endregion
    }
}
