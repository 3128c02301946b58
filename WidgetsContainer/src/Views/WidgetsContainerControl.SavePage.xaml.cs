/*
 * Resolves a page name and then either saves the current layout locally through DoSavePage or, in
 * a top-level window acting for a child, publishes a save request that carries the child's pid.
 * With use_last the name is fixed: "last", or the window name plus "_last" in a child window.
 * Otherwise a name is taken from the child's registered window name or from the main window title.
 * If a file named PAGE_FILE plus that name already exists in the Pages folder, the name is reused
 * without asking; otherwise a LayoutSettingWindow dialog asks for one. The shared fields pageName
 * and windowName are overwritten here, and pageName is what DoSavePage receives.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using System.IO.Pipes;
using Rectangle = System.Windows.Shapes.Rectangle;
using Puzzle.Interfaces.Infrastructure;
using I4Framework;

using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Markup;

using Prism.Regions;


using System.Management;



using Prism.Events;
using Prism.Ioc;
using Xceed.Wpf.Toolkit;



namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Chooses the page name and saves the layout under it. Returns false when silent mode is
        /// on, when the user cancels the dialog, when no name results, or when an exception is
        /// caught and logged. Returns true after a save or after forwarding the request to a child.
        /// </summary>
        private bool SavePage(bool use_last = false, string child_pid = "")
        {
            try
            {
                // Only the value 1 suppresses saving; any other value continues.
                if (m_silent_mode == 1)
                {
                    CommonLogs.Debug(this, "SavePage m_silent_mode=1 ---> return false");
                    return false;
                }

                CommonLogs.Debug(this, "SavePage use_last=" + use_last + " pageName=" + pageName + " m_silent_mode=" + m_silent_mode + " child_pid=" + child_pid);
                if (use_last)
                {
                    if (WidgetsContainerControl.isChildWindow)
                    {
                        // When windowName already ends in "_last", pageName keeps whatever value
                        // it already had and is saved again under that name.
                        if (!windowName.EndsWith("_last"))
                        {
                            pageName = windowName + "_last";
                            CommonLogs.Debug(this, "SavePage 1 pageName=" + pageName);
                        }
                    }
                    else
                    {
                        // A top-level window always saves to the fixed name "last".
                        pageName = "last";
                        CommonLogs.Debug(this, "SavePage 2 pageName=" + pageName);
                    }
                }
                else
                {
                    string child_window_name = "";
                    if (!string.IsNullOrEmpty(child_pid))
                    {
                        // On an unknown pid TryGetValue sets child_window_name to null, which the
                        // IsNullOrEmpty checks below treat the same as empty.
                        dict_child_window_name.TryGetValue(child_pid, out child_window_name);
                    }
                    // In a child window the title overrides any name found by pid.
                    if (isChildWindow)
                    {
                        Label lab_title = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                        // This assumes the title label exists and has content. Otherwise it
                        // throws, and the catch at the end returns false.
                        child_window_name = lab_title.Content.ToString().Replace("_last", "");
                    }
                    CommonLogs.Debug(this, "SavePage child_window_name=" + child_window_name);

                    string child_exist_window_name = "";
                    if (!string.IsNullOrEmpty(child_window_name))
                    {
                        // The path is built by plain concatenation, so AppRootPath must already
                        // end in a separator.
                        string pages_path = I4Framework.Prop.AppRootPath + "Pages";
                        if (Directory.Exists(pages_path))
                        {
                           
                            string[] files = Directory.GetFiles(pages_path);
                            if (files.Length > 0)
                            {
                                foreach (string s in files)
                                {
                                    FileInfo currentFile = new FileInfo(s);
                                    string currentFileName = currentFile.Name;
                                    // The match is exact and case-sensitive, with no extension
                                    // added: for child name "A" the file must be named PAGE_FILE
                                    // followed by "A".
                                    if (currentFileName == PAGE_FILE + child_window_name)
                                    {
                                        child_exist_window_name = child_window_name;
                                        break;
                                    }
                                }
                            }                     
                        }
                    }

                    // A matching file means the name is reused and no dialog is shown.
                    if (!string.IsNullOrEmpty(child_exist_window_name))
                    {
                        string new_window_name = child_exist_window_name;
                        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        // child_exist_window_name is non-empty here, so the else branch runs and
                        // windowName takes the reused name.
                        if (string.IsNullOrEmpty(new_window_name))
                            new_window_name = windowName;
                        else
                            windowName = new_window_name;

                        // Only a top-level window that has a child name forwards the request. For
                        // example, name "A" and pid "42" publish SAVE_PAGE followed by "A,PID=42",
                        // and the method returns true without saving locally.
                        if (!WidgetsContainerControl.isChildWindow && !string.IsNullOrEmpty(child_window_name))
                        {
                            if (!string.IsNullOrEmpty(new_window_name))
                            {
                                TopicPublish(SAVE_PAGE + new_window_name + ",PID=" + child_pid);
                                return true;
                            }
                            else
                                return false;
                        }
                        else
                        {
                            // Otherwise this window saves itself under the resolved name.
                            pageName = new_window_name;
                            CommonLogs.Debug(this, "SavePage 1 isChildWindow=" + WidgetsContainerControl.isChildWindow + " pageName=" + pageName + " windowName=" + windowName);
                        }
                    }
                    else
                    {
                        // The dialog is prefilled from the child name; in a child window the title
                        // then overwrites it.
                        pageSettingWin = new LayoutSettingWindow(LayoutSettingMode.Page);
                        if (!string.IsNullOrEmpty(child_window_name))
                        {
                            pageSettingWin.text_window_name.Text = child_window_name;
                        }
                        if (WidgetsContainerControl.isChildWindow)
                        {
                            Label lab_title = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                            pageSettingWin.text_window_name.Text = lab_title.Content.ToString().Replace("_last", "");
                        }
                        pageSettingWin.text_window_name.Visibility = Visibility.Visible;

                        if (!string.IsNullOrEmpty(pageSettingWin.text_window_name.Text))
                        {
                            // The prefill is trimmed and every space is removed, so " My Page "
                            // becomes "MyPage".
                            pageSettingWin.viewModel.NewLayoutName = pageSettingWin.text_window_name.Text.Trim().Replace(" ", "");
                        }
                        // Setting the owner lets the dialog open modally over the window that
                        // hosts this control.
                        pageSettingWin.Owner = Window.GetWindow(this);

                        // Topmost windows are cleared while the modal dialog is open so it is not
                        // covered, then restored after it closes.
                        Common.SetAllWindowTopmostStatus(false);
                        pageSettingWin.ShowDialog();
                        Common.SetAllWindowTopmostStatus(true);

                        // A null or false DialogResult counts as a cancel and returns false.
                        if (pageSettingWin.DialogResult != null && pageSettingWin.DialogResult.Value == true)
                        {
                            // The entered name gets the same space stripping as the prefill.
                            string new_window_name = pageSettingWin.viewModel.NewLayoutName.Trim().Replace(" ", "");
                            FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                            // An empty entry falls back to the current windowName. A non-empty one
                            // replaces windowName, so later saves start from it.
                            if (string.IsNullOrEmpty(new_window_name))
                                new_window_name = windowName;
                            else
                                windowName = new_window_name;

                            // This is the same forwarding rule as for a reused name, applied to
                            // the name entered in the dialog.
                            if (!WidgetsContainerControl.isChildWindow && !string.IsNullOrEmpty(child_window_name))
                            {
                                if (!string.IsNullOrEmpty(new_window_name))
                                {
                                    TopicPublish(SAVE_PAGE + new_window_name + ",PID=" + child_pid);
                                    return true;
                                }
                                else
                                    return false;
                            }
                            else
                            {
                                pageName = new_window_name;
                                CommonLogs.Debug(this, "SavePage 2 isChildWindow=" + WidgetsContainerControl.isChildWindow + " pageName=" + pageName + " windowName=" + windowName);
                            }                            
                        }
                        else
                        {
                            return false;
                        }
                    }                   
                }                

                // pageName can still be empty here, for example in a child window with use_last
                // whose windowName already ends in "_last" while pageName was never set.
                if (string.IsNullOrEmpty(pageName))
                    return false;

                // DoSavePage is reached only on paths that did not return early by forwarding or
                // cancelling.
                DoSavePage(pageName);
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing title label, is logged and turned into a false
                // result.
                CommonLogs.Error(this, ex);
                return false;
            }
            return true;
        }
    }
}
