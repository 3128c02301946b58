using I4Framework;
using OptionChains.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Prism.Ioc;

namespace OptionChains.Views
{
    /// <summary>
    /// FontZoomView.xaml 的互動邏輯
    /// </summary>
    public partial class FontZoomView : UserControl
    {
        public FontZoomView()
        {
            InitializeComponent();
            // The two tables are parallel: percentLabels[i] is the label shown for font size fontSizes[i], so
            // both must keep the same length and order.
            percentLabelList = percentLabels.ToList();
            fontSizeList = fontSizes.ToList();
            text.Text = Func.GetResource("OptionChains.Zoom", "缩放").ToString();
            this.Loaded += FontZoomView_Loaded;
        }

        /// <summary>
        /// Labels must match text_percent exactly, since the handlers find the current step by
        /// string lookup; "100%" is also hard-coded in the XAML and btn_100_Click.
        /// </summary>
        private string[] percentLabels = { "50%", "67%", "75%", "80%", "90%", "100%", "110%", "125%", "150%" };
        private int[] fontSizes = { 7, 8, 9, 10, 12, 13, 15, 17, 20 };
        private List<string> percentLabelList;
        private List<int> fontSizeList;
        private void FontZoomView_Loaded(object sender, RoutedEventArgs e)
        {
            SetShowPercent();
        }

        private void btn_zoomin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = text_percent.Text;
                // At the last step ("150%") there is nothing to step up to, so the click does
                // nothing.
                if (percentLabelList.Last() == text) { return; }

                int index = percentLabelList.IndexOf(text);
                if (index < 0 || index > percentLabelList.Count - 1) { return; }
                index++;

                text_percent.Text = percentLabelList[index];
                ChangeFontSize();
            }
            catch (Exception ex)
            {
            }
        }

        private void btn_zoomout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = text_percent.Text;
                if (percentLabelList.First() == text) { return; }

                int index = percentLabelList.IndexOf(text);
                // A label not in the list (-1) or the first step stops here, so percentLabelList[index] below
                // stays in range.
                if (index <= 0) { return; }
                index--;

                text_percent.Text = percentLabelList[index];
                ChangeFontSize();
            }
            catch (Exception ex)
            {
            }
        }

        private void btn_100_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                text_percent.Text = "100%";
                ChangeFontSize();
            }
            catch (Exception ex)
            {
            }
        }

        private void ChangeFontSize()
        {
            try
            {
                string text = text_percent.Text;
                int index = percentLabelList.IndexOf(text);
                if (index >= 0)
                {
                    // The size comes from fontSizes at the label's position, e.g. "125%" gives 17, and
                    // that number is what is written to the file.
                    int size = fontSizes[index];
                    string iniFile = Prop.AppRootPath + "UserSetting.ini";
                    TCoreAPI.Util.WriteString("OptionChains", "FontSize", size.ToString(), iniFile);
                    // The setting is written before the message goes out, so whatever handles the
                    // message can read the new size from the file.
                    Func.SendMessage(this, Define.MessageType.UserDefine, null, "OptionChains_ChangeFontSize");
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void SetShowPercent()
        {
            try
            {
                string iniFile = Prop.AppRootPath + "UserSetting.ini";

                int value;
                // With no file or an unreadable value the label keeps its XAML default of "100%";
                // a missing key reads as 13, which maps to "100%".
                if (System.IO.File.Exists(iniFile) && 
                    int.TryParse(TCoreAPI.Util.ReadString("OptionChains", "FontSize", "13", iniFile), out value))
                {
                    // A size that is not in fontSizes gives -1, percentLabelList[-1] throws, and the catch leaves
                    // the label unchanged.
                    int index = fontSizeList.IndexOf(value);
                    text_percent.Text = percentLabelList[index];
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
