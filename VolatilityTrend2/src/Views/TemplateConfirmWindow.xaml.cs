/*
 * Builds modal template dialogs. One is a name-entry window for saving a template, which lists
 * existing names the user can click to reuse. The others are confirmation dialogs for replacing or
 * deleting a named template. NewTemplateWindow uses the private constructors. When the entered
 * name matches a listed one, the confirm handler shows the replace dialog as a child before it
 * settles its own result. Callers read TemplateName after ShowDialog returns true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VolatilityTrend2.Enums;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// TemplateConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TemplateConfirmWindow : Window
    {
        public string TemplateName
        {
            get
            {
                // The null-conditional gives null if the named text box does not exist yet.
                return this.input_name?.Text;
            }
        }

        private readonly TemplateConfirmWindowType _type;
        private readonly string[] _templateNameList;

        private TemplateConfirmWindow(TemplateConfirmWindowType type)
        {
            InitializeComponent();
            this._type = type;
        }

        private TemplateConfirmWindow(TemplateConfirmWindowType type, string[] templateNameList) : this(type)
        {
            // The names are copied, so later changes to the caller's array do not change the
            // duplicate check in confirmBtn_Click.
            this._templateNameList = new string[templateNameList.Length];
            templateNameList.CopyTo(this._templateNameList, 0);
        }

        public static TemplateConfirmWindow NewTemplateWindow(string[] templateNameList)
        {
            var window = new TemplateConfirmWindow(TemplateConfirmWindowType.New, templateNameList);
            foreach (var templateName in templateNameList)
            {
                var content = new TemplateItemControl(TemplateItemType.Chart, false)
                {
                    Content = templateName,
                    Height = 30,
                };

                // Clicking an existing name copies it into the input and unchecks the toggle. The
                // caret goes to the end, so "Daily" leaves the caret at index 5.
                content.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    window.input_name_toggle.IsChecked = false;
                    window.input_name.Text = templateName;
                    window.input_name.CaretIndex = templateName.Length;
                };


                window.current_template_list.Items.Add(content);
            }

            // Confirm starts disabled because the input starts empty. The next handler enables it
            // only while the text has a non-whitespace character.
            window.confirmBtn.IsEnabled = false;
            window.topText.Visibility = Visibility.Visible;
            window.centerText.Visibility = Visibility.Collapsed;


            window.input_name.TextChanged += (s, e) =>
            {

                if (e.OriginalSource is TextBox textBox)
                {
                    window.confirmBtn.IsEnabled = !string.IsNullOrWhiteSpace(textBox.Text);
                }
            };

            // With no existing names the toggle stays hidden. Otherwise a second handler shows it
            // only while the input is blank.
            if (templateNameList.Length == 0)
            {
                window.input_name_toggle.Visibility = Visibility.Collapsed;
            }
            else
            {
                window.input_name.TextChanged += (s, e) =>
                {

                    if (e.OriginalSource is TextBox textBox)
                    {
                        window.input_name_toggle.Visibility = string.IsNullOrWhiteSpace(textBox.Text) ? Visibility.Visible : Visibility.Collapsed;
                    }
                };
            }


            window.input_name.Focus();
            return window;
        }

        public static Window ReplaceTemplateWindow(string templateName)
        {
            // The localized alert text has its {{template-name}} placeholder replaced with the
            // given name.
            var replaceAlert = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Template.ReplaceAlert")
                    .Replace("{{template-name}}", templateName);

            // Only the message and the button captions are set here. The caller shows the dialog
            // and reads its DialogResult.
            return new TCoreAPI.DialogWindow(false)
            {
                txtBlock1 =
                {
                    Text = replaceAlert,
                },
                btn_ok =
                {
                    Content = I4Framework.Func.GetResource("VolatilityTrend2.Determine", "确定").ToString(),
                },
                btn_no =
                {
                    Content = I4Framework.Func.GetResource("VolatilityTrend2.Cancel", "取消").ToString(),
                },
            };
        }

        public static Window DeleteTemplateWindow(string templateName)
        {
            // Same layout as the replace dialog, built from the DeleteAlert text.
            var replaceAlert = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Template.DeleteAlert")
                .Replace("{{template-name}}", templateName);

            return new TCoreAPI.DialogWindow(false)
            {
                txtBlock1 =
                {
                    Text = replaceAlert,
                },
                btn_ok =
                {
                    Content = I4Framework.Func.GetResource("VolatilityTrend2.Determine", "确定").ToString(),
                },
                btn_no =
                {
                    Content = I4Framework.Func.GetResource("VolatilityTrend2.Cancel", "取消").ToString(),
                },
            };
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = false;
            this.Close();
        }

        private void confirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this._type == TemplateConfirmWindowType.New)
            {
                // Blank or whitespace-only names are ignored, and the window stays open.
                if (string.IsNullOrWhiteSpace(this.TemplateName)) return;

                // Contains on a string array compares exactly and case-sensitively, so "Daily" and
                // "daily" count as different templates.
                if (this._templateNameList.Contains(this.TemplateName))
                {
                    var window = ReplaceTemplateWindow(this.TemplateName);
                    // Owner is set before ShowDialog, which blocks until the user answers the
                    // replace prompt.
                    window.Owner = this;
                    window.ShowDialog();

                    //確認取代模板直接關閉此視窗並傳回結果(取代模板另由呼叫方自行處理)
                    if (window.DialogResult.GetValueOrDefault())
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        // Declining the replacement keeps this window open so another name can be
                        // entered.
                        return;
                    }
                }
                else
                {
                    //新增模板
                    this.DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                // Any type other than New confirms without checking names.
                this.DialogResult = true;
                this.Close();
            }

        }

        private enum TemplateConfirmWindowType
        {
            New,
            Replace,
            Delete,

        }
    }
}
