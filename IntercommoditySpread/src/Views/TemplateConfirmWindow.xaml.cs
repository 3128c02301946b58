/*
 * Builds modal dialogs for saving, replacing and deleting chart templates. NewTemplateWindow lists
 * existing names as clickable items that fill the name box, and it enables confirm only for text
 * that is not blank. On confirm, a name that already exists is accepted only after a second dialog
 * asks about replacing it. The replace and delete prompts are DialogWindow instances whose message
 * has the template name put into a localized text. Callers read DialogResult, and for a new
 * template TemplateName, after ShowDialog returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using IntercommoditySpread.Enums;
using IntercommoditySpread.ViewModels;
using TCoreAPI;

namespace IntercommoditySpread.Views;

/// <summary>
/// TemplateConfirmWindow.xaml
/// </summary>
public partial class TemplateConfirmWindow : Window
{
    private enum TemplateConfirmWindowType
    {
        New,
        Replace,
        Delete
    }

    private readonly TemplateConfirmWindowType _type;

    public string TemplateName => input_name?.Text;

    private readonly string[] _templateNameList;

    private TemplateConfirmWindow(
        TemplateConfirmWindowType type)
    {
        InitializeComponent();
        _type = type;
    }

    private TemplateConfirmWindow(
        TemplateConfirmWindowType type,
        string[] templateNameList) : this(type)
    {
        // Copies the caller's array so later changes to it do not alter the duplicate check in
        // confirmBtn_Click.
        _templateNameList = new string[templateNameList.Length];

        templateNameList.CopyTo(_templateNameList, 0);
    }

    public static TemplateConfirmWindow NewTemplateWindow(
        string[] templateNameList)
    {
        TemplateConfirmWindow win = new(TemplateConfirmWindowType.New, templateNameList);

        foreach (var name in templateNameList)
        {
            TemplateItemControl control = new(TemplateItemType.Chart, false)
            {
                Content = name,
                Height = 30
            };
            // Clicking an existing name unchecks the toggle and fills the box with that name,
            // caret at its end, so saving under it brings up the replace prompt.
            control.PreviewMouseLeftButtonDown += (s, e) =>
            {
                win.input_name_toggle.IsChecked = false;
                win.input_name.Text = name;
                win.input_name.CaretIndex = name.Length;
            };

            win.current_template_list.Items.Add(control);
        }

        // Starts disabled because the box is empty; the TextChanged handler below enables it once
        // the text is not whitespace.
        win.confirmBtn.IsEnabled = false;

        win.topText.Visibility = Visibility.Visible;
        win.centerText.Visibility = Visibility.Collapsed;

        win.input_name.TextChanged += (s, e) =>
        {
            if (e.OriginalSource is TextBox ss)
            {
                win.confirmBtn.IsEnabled = !string.IsNullOrWhiteSpace(ss.Text);
            }
        };

        // With no existing templates the toggle stays hidden; otherwise it shows only while the
        // name box is blank, so typing hides it.
        if (!templateNameList.Any())
        {
            win.input_name_toggle.Visibility = Visibility.Collapsed;
        }
        else
        {
            win.input_name.TextChanged += (s, e) =>
            {
                if (e.OriginalSource is TextBox ss)
                {
                    win.input_name_toggle.Visibility =
                        string.IsNullOrWhiteSpace(ss.Text)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                }
            };
        }

        win.input_name.Focus();

        return win;
    }

    public static Window ReplaceTemplateWindow(
        string templateName)
    {
        // The localized alert text has its {{template-name}} placeholder replaced with the given
        // name.
        var info =
            IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.Template.ReplaceAlert")
                .Replace("{{template-name}}", templateName);

        var btn1Info = Func.GetResource("IntercommoditySpread.Determine", "确定");
        var btn2Info = Func.GetResource("IntercommoditySpread.Cancel", "取消");

        return new DialogWindow(false)
        {
            txtBlock1 = { Text = info },
            btn_ok = { Content = btn1Info.ToString() },
            btn_no = { Content = btn2Info.ToString() }
        };
    }

    public static Window DeleteTemplateWindow(
        string templateName)
    {
        // Built the same way as ReplaceTemplateWindow; only the alert key differs.
        var info =
            IntercommoditySpreadModule.LanguageSupport.GetString("IntercommoditySpread.Template.DeleteAlert")
                .Replace("{{template-name}}", templateName);

        var btn1Info = Func.GetResource("IntercommoditySpread.Determine", "确定");
        var btn2Info = Func.GetResource("IntercommoditySpread.Cancel", "取消");

        return new DialogWindow(false)
        {
            txtBlock1 = { Text = info },
            btn_ok = { Content = btn1Info.ToString() },
            btn_no = { Content = btn2Info.ToString() }
        };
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
        switch (_type)
        {
            case TemplateConfirmWindowType.New:
                // Guards the New case against a blank name even though the confirm button is
                // disabled for blank text.
                if (string.IsNullOrWhiteSpace(TemplateName)) return;
                // A name that matches an existing template needs confirmation: this dialog closes
                // with true only if the replace prompt returns true, and declining leaves it open
                // so another name can be entered.
                if (_templateNameList.Contains(TemplateName))
                {
                    var win = ReplaceTemplateWindow(TemplateName);
                    win.Owner = this;

                    if (win.ShowDialog() ?? false)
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

                break;
            // Other window types accept with no further check.
            default:
                DialogResult = true;
                Close();
                break;
        }
    }
}
