/*
 * Builds the dialogs used to save, replace and delete named templates. NewTemplateWindow creates a
 * name-entry window listing existing names as clickable items that fill the text box. It wires
 * TextChanged handlers so the confirm button is enabled only for a non-blank name and the name
 * picker toggle appears only while the box is blank. On confirm, a name that matches an existing
 * one opens a replace dialog owned by this window, and this window closes with a true result only
 * if that dialog is accepted. ReplaceTemplateWindow and DeleteTemplateWindow return a framework
 * dialog filled with localized text and the template name.
 */
using I4Framework;
using static QuikVol.QuikVolModule;
using QuikVol.Enums;
using QuikVol.ViewModels;
using System.Linq;
using System.Windows;

namespace QuikVol.Views
{
    public partial class TemplateConfirmWindow : Window
    {
        /// <summary>
        /// Yields null instead of throwing when input_name is null.
        /// </summary>
        public string TemplateName => input_name?.Text;

        private readonly TemplateConfirmWindowType _type;
        /// <summary>
        /// Private copy of the names passed to NewTemplateWindow, checked by confirmBtn_Click to
        /// detect a clash with an existing template.
        /// </summary>
        private readonly string[] _templateNameList;
        public static TemplateConfirmWindow NewTemplateWindow(string[] templateNameList)
        {
            var win = new TemplateConfirmWindow(TemplateConfirmWindowType.New, templateNameList);
            foreach (var name in templateNameList)
            {
                var item = new TemplateItemControl(TemplateItemType.Chart, false)
                {
                    Content = name,
                    Height = 30
                };
                // Clicking an existing name copies it into the text box, unchecks the toggle and
                // puts the caret at the end, so saving overwrites that template. The Preview event
                // runs before the item's own click handling.
                item.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    win.input_name_toggle.IsChecked = false;
                    win.input_name.Text = name;
                    win.input_name.CaretIndex = name.Length;
                };
                win.current_template_list.Items.Add(item);
            }
            // 确定按钮
            win.confirmBtn.IsEnabled = false;
            // 字样
            win.topText.Visibility = Visibility.Visible;
            win.centerText.Visibility = Visibility.Hidden;
            // 文本框
            win.input_name.TextChanged += (s, e) =>
            {
                // Enables confirm only for a name with at least one non-whitespace character; for
                // example, "   " keeps it disabled.
                if (e.OriginalSource is System.Windows.Controls.TextBox textBox)
                {
                    win.confirmBtn.IsEnabled = !string.IsNullOrWhiteSpace(textBox.Text);
                }
            };
            // 下拉按钮
            if (templateNameList.Length == 0)
            {
                // With no saved names there is nothing to pick, so the toggle is hidden and no
                // second TextChanged handler is attached.
                win.input_name_toggle.Visibility = Visibility.Collapsed;
            }
            else
            {
                win.input_name.TextChanged += (s, e) =>
                {
                    if (e.OriginalSource is System.Windows.Controls.TextBox textBox)
                    {
                        // The toggle is visible only while the box is blank, so typing hides the
                        // picker and clearing the text brings it back.
                        win.input_name_toggle.Visibility = string.IsNullOrWhiteSpace(textBox.Text) ? Visibility.Visible : Visibility.Collapsed;
                    }
                };
            }
            // 始终聚焦输入框
            win.input_name.Focus();
            // Returned without being shown; the caller shows it, then reads DialogResult and
            // TemplateName.
            return win;
        }
        public static Window ReplaceTemplateWindow(string templateName)
        {
            // Fetches the localized alert and substitutes the {{template-name}} placeholder with
            // the given name.
            var alertStr = LanguageSupport.GetString(new string[] { "QuikVol.Template.ReplaceAlert" }).Replace("{{template-name}}", templateName);
            return new TCoreAPI.DialogWindow(false)
            {
                txtBlock1 = { Text = alertStr },
                btn_ok = { Content = Func.GetResource("QuikVol.Determine", "确定").ToString() },
                btn_no = { Content = Func.GetResource("QuikVol.Cancel", "取消").ToString() }
            };
        }
        public static Window DeleteTemplateWindow(string templateName)
        {
            var alertStr = LanguageSupport.GetString(new string[] { "QuikVol.Template.DeleteAlert" }).Replace("{{template-name}}", templateName);
            return new TCoreAPI.DialogWindow(false)
            {
                txtBlock1 = { Text = alertStr },
                btn_ok = { Content = Func.GetResource("QuikVol.Determine", "确定").ToString() },
                btn_no = { Content = Func.GetResource("QuikVol.Cancel", "取消").ToString() }
            };
        }

        private TemplateConfirmWindow(TemplateConfirmWindowType type)
        {
            InitializeComponent();
            _type = type;
        }
        private TemplateConfirmWindow(TemplateConfirmWindowType type, string[] templateNameList) : this(type)
        {
            // Copies the array, so later changes to the caller's array do not affect the clash
            // check.
            _templateNameList = new string[templateNameList.Length];
            templateNameList.CopyTo(_templateNameList, 0);
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void confirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the New type validates the name; the other types confirm directly.
            if (_type == TemplateConfirmWindowType.New)
            {
                if (string.IsNullOrWhiteSpace(TemplateName))
                {
                    return;
                }
                else if (_templateNameList.Contains(TemplateName))
                {
                    // Contains uses an exact, case-sensitive match, so "Default" and "default"
                    // count as different names. If the user declines the replace dialog, this
                    // window stays open for another name.
                    var window = ReplaceTemplateWindow(TemplateName);
                    window.Owner = this;
                    if (window.ShowDialog() == true)
                    {
                        DialogResult = true;
                        Close();
                    }
                }
                else
                {
                    DialogResult = true;
                    Close();
                }
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Chooses how confirmBtn_Click treats a click; only New triggers name validation.
        /// </summary>
        private enum TemplateConfirmWindowType
        {
            New,
            Replace,
            Delete
        }
    }
}
