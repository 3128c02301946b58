/*
 * A zoom control that steps through nine percentages, each paired by position with a grid font
 * size. It shows the current percentage in text_Percent and saves the matching size. On load it
 * reads FontSize from UserSetting.ini and displays the matching percentage. The zoom out, zoom in
 * and 100% buttons change the text and then call ChangeFontSize. ChangeFontSize writes the size
 * for the shown percentage back to the ini file and broadcasts FuturesMarketGrid_ChangeFontSize as
 * a global message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;

namespace FuturesMarketGrid.Views
{
    /// <summary>
    /// FontZoomView.xaml 的交互逻辑
    /// </summary>
    /// <remarks>
    /// 字号调整控件
    /// </remarks>
    public partial class FontZoomView : UserControl
    {
        List<string> m_listPercent;
        List<int> m_listFontSize;
        string m_strfile = Prop.AppRootPath + @"UserSetting.ini";//用户的配置文件

        /// <summary>
        /// Parallel to m_arrFontSize by position: "100%" at index 5 pairs with 13, "50%" pairs with
        /// 7, and "150%" pairs with 20.
        /// </summary>
        string[] m_arrPercent = new string[] { "50%", "67%", "75%", "80%", "90%", "100%", "110%", "125%", "150%" };
        int[] m_arrFontSize = new int[] { 7, 8, 9, 10, 12, 13, 15, 17, 20 };

        public FontZoomView()
        {
            try
            {
                InitializeComponent();
                 
                m_listFontSize = m_arrFontSize.ToList();
                m_listPercent = m_arrPercent.ToList();

                MenuTitle.Text = Func.GetResource("FuturesMarketGridView.Zoom", "缩放").ToString();

                Loaded += FontZoomView_Loaded;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void FontZoomView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetShowPercent();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region 根据字号设置当前显示值
        /// <summary>
        /// 根据用户设置的字号设置当前的显示值
        /// </summary>
        private void SetShowPercent()
        {
            try
            {
                //读取用户配置字号
                int iFontSize;
                // A missing file or a non-numeric value leaves the text as set in XAML. A stored
                // size that is not in the list, such as 14, gives index -1, and the lookup then
                // throws, which is logged.
                if (System.IO.File.Exists(m_strfile) && int.TryParse(Util.ReadString("FuturesMarketGrid", "FontSize", "13", m_strfile, "utf-8", 10240), out iFontSize))
                {
                    int iindex = m_listFontSize.IndexOf(iFontSize);
                    text_Percent.Text = m_listPercent[iindex];
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 缩小操作事件
        /// <summary>
        /// 缩小操作事件
        /// </summary>
        private void btn_ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strPercent = text_Percent.Text;

                // Already at the smallest step. Text that is not in the list gives IndexOf -1 and
                // is stopped by the next check.
                if (m_listPercent.First().Equals(strPercent))
                {
                    return;
                }

                int iIndex = m_listPercent.IndexOf(strPercent);
                if (iIndex <= 0) return;

                // For example, "100%" at index 5 becomes "90%", which ChangeFontSize maps to 12.
                iIndex--;
                text_Percent.Text = m_listPercent[iIndex];

                ChangeFontSize();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 放大操作事件
        /// <summary>
        /// 放大操作事件
        /// </summary>
        private void btn_ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strPercent = text_Percent.Text;
                if (m_listPercent.Last().Equals(strPercent))
                {
                    return;
                }

                int iIndex = m_listPercent.IndexOf(strPercent);
                if (iIndex < 0 || iIndex > m_listPercent.Count - 1) return;

                // For example, "100%" becomes "110%", which maps to 15. The Last check above keeps
                // the incremented index inside the list.
                iIndex++;
                text_Percent.Text = m_listPercent[iIndex];                

                ChangeFontSize();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 重置操作事件
        /// <summary>
        /// 重置操作事件
        /// </summary>
        private void btn_100_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Maps to font size 13 in ChangeFontSize.
                text_Percent.Text = "100%";

                ChangeFontSize();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        /// <summary>
        /// 改变字号
        /// </summary>
        private void ChangeFontSize()
        {
            try
            {
                //获取控件当前值
                string strPercent = text_Percent.Text;
                int index = m_listPercent.IndexOf(strPercent);
                // If the text is not in the list, nothing is written and no message is sent.
                if(index >= 0)
                {
                    int iFontSize = m_listFontSize[index];
                    // The size is written before the message is sent, so a receiver that reads
                    // FontSize from the file sees the new value.
                    Util.WriteString("FuturesMarketGrid", "FontSize", iFontSize.ToString(), m_strfile, "utf-8");

                    //发送改变字体事件
                    Func.SendMessage(this, Define.MessageType.GlobalMessage, null,
                                   "FuturesMarketGrid_ChangeFontSize");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Adds the control name as a prefix before handing the message to the module logger.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            FuturesMarketGridModule.WriteLog("[FontZoomView]" + strMsg, bIsException);
        }
    }
}
