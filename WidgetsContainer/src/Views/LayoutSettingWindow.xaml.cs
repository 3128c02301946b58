/*
 * Runs one dialog that saves or loads a named workspace or page, with the mode picked by the
 * integer passed to the constructor. When the window loads, the list is filled either from the
 * section names of WorkSpace\Layout.ini (workspaces) or from page_ files in the WorkSpace folder
 * (pages), and each item keeps its stored name in Tag. OK turns a typed name or the selected item
 * into viewModel.SelectLayout and closes with DialogResult true. Escape, the template close button
 * and Cancel close with false. Delete buttons on loaded items remove the entry from the list and
 * from disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Reflection;
using WidgetsContainer.ViewModels;
using Xceed.Wpf.Toolkit;
using TCoreAPI;
using I4Framework;
using static WidgetsContainer.WidgetsContainerModule;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// LayoutSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LayoutSettingWindow : Window
    {
        /// <summary>
        /// Taken from the XAML DataContext; the handlers below read NewLayoutName and SelectLayout
        /// from it without a null check, so the DataContext must be a LayoutSettingWindowViewModel
        /// once InitializeComponent has run.
        /// </summary>
        public LayoutSettingWindowViewModel viewModel;
        /// <summary>
        /// Dialog mode: 1 save workspace, 2 load workspace, 3 load page, 4 save page. Any other
        /// value keeps the XAML title and size and leaves the list empty, since Window_Loaded fills
        /// it only for 1 to 4.
        /// </summary>
        int m_type = 0;
        public LayoutSettingWindow(int type)
        {
            InitializeComponent();
            viewModel = this.DataContext as LayoutSettingWindowViewModel;
            m_type = type;
            if (type == 1) //save workspace
            {
                Title = Func.GetResource("LayoutSettingWindow.k0", "Save WorkSpace").ToString();
                Height = 270;
            }
            else if (type == 2) //load workspace
            {
                Title = Func.GetResource("LayoutSettingWindow.k1", "Load WorkSpace").ToString();
                // Load modes hide the new-name area, so the user confirms by picking an existing
                // item.
                grid_new.Visibility = Visibility.Collapsed;
                Height = 270;
            }
            else if (type == 3) //load page
            {
                Title = Func.GetResource("WidgetsContainer.Menu.File.OpenFile", "Open Page").ToString();
                grid_new.Visibility = Visibility.Collapsed;
                Height = 350;
            }
            else if (type == 4) //save page
            {
                Title = Func.GetResource("WidgetsContainer.Menu.File.SavePage", "Save Page").ToString();
                Height = 350;
            }
            // With the Dark extended-resource theme the window takes the BlackWindow style from
            // resources.
            if(Func.GetAppCommonProperty("AppExtendedResources","").ToString()== "Dark")
            {
                Style = Func.GetResource("BlackWindow", null)as Style;
            }
            // Called directly so that the template's PART_Close button is wired to cancel; the
            // override checks for null in case that part is not available yet.
            OnApplyTemplate();
            this.KeyDown += LayoutSettingWindow_KeyDown;
        }

        private void LayoutSettingWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes the dialog the same way as Cancel, setting DialogResult to false.
                btn_cancel_Click(btn_cancel, null);
            }
        }

        public override void OnApplyTemplate()
        {
            // Routes the window template's own close button to the Cancel handler, so closing
            // through that button also reports false.
            Button button_Close = GetTemplateChild("PART_Close") as Button;
            if (button_Close != null)
            {
                button_Close.Click += btn_cancel_Click;
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string layout_name = "";
                if (!string.IsNullOrEmpty(viewModel.NewLayoutName))
                {
                    // Trims the typed name and removes every inner space, so " my layout " becomes
                    // "mylayout".
                    layout_name = viewModel.NewLayoutName.Trim().Replace(" ", "");
                }
                if (!string.IsNullOrEmpty(layout_name))
                {
                    Logger.Debug(this, "[btn_ok_Click] layout_name = " + layout_name);
                    // "last" and "default" are reserved names; typing either makes OK do nothing,
                    // and the dialog stays open.
                    if (layout_name == "last" || layout_name == "default")
                    {
                        return;
                    }
                    // A typed name becomes a new list item and replaces any selection, so a typed
                    // name wins over a picked one.
                    LayoutItem item = new LayoutItem();
                    item.MouseDoubleClick += Item_MouseDoubleClick;
                    item.text_name.Text = layout_name;
                    item.Tag = layout_name;
                    item.btn_close.Tag = layout_name;
                    item.text_name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    listView.Items.Add(item);

                    viewModel.SelectLayout = item;
                }

                // With no typed name and nothing selected, OK does nothing and the dialog stays
                // open.
                if (viewModel.SelectLayout == null)
                {
                    return;
                }

                // Setting DialogResult closes the dialog; viewModel.SelectLayout then holds the
                // chosen item.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click confirms only in the load modes 2 and 3. The null sender and args are
            // harmless because btn_ok_Click does not read them.
            if (m_type == 2 || m_type == 3)
            {
                btn_ok_Click(null,null);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts from an empty list, so the items come only from disk below.
                listView.Items.Clear();
                if (m_type == 1 || m_type == 2) // save or load layout
                {
                    // Paths are built from the folder of the entry executable, not from the
                    // current directory.
                    FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string sSettingPath = f.Directory.FullName + "\\WorkSpace\\" + "Layout.ini";
                    if (File.Exists(sSettingPath))
                    {
                        var sections = Util.ReadSections(sSettingPath);
                        foreach (var s in sections)
                        {
                            // The "last" section is never offered for saving or loading.
                            if (s == "last")
                                continue;
                            LayoutItem item = new LayoutItem();
                            item.MouseDoubleClick += Item_MouseDoubleClick;
                            item.text_name.Text = s;
                            // The item's Tag and its delete button's Tag both carry the section
                            // name, and Btn_close_Click matches on them.
                            item.Tag = s;
                            item.btn_close.Tag = s;

                            item.text_name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            listView.Items.Add(item);

                            item.btn_close.Click += Btn_close_Click;
                        }
                        
                    }
                }
                else if (m_type == 3 || m_type == 4) //load or save page
                {
                    FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                    // Directory.GetFiles throws if the WorkSpace folder does not exist; the catch
                    // below then only logs, and the list stays empty.
                    string[] fs = Directory.GetFiles(f.Directory.FullName + "\\WorkSpace\\");
                    foreach (var path in fs)
                    {
                        Logger.Debug(this, "[Window_Loaded] file = " + path);
                        FileInfo fp = new FileInfo(path);
                        // A file is listed only if its name starts with "page_", does not end in
                        // "_last", is not page_last or page_default, and has no same-named file in
                        // the Pages folder. For example, page_abc is shown unless Pages\page_abc
                        // exists.
                        if (fp.Name == "page_last" || fp.Name == "page_default" || fp.Name.EndsWith("_last") 
                            || File.Exists(f.Directory.FullName + "\\Pages\\" + fp.Name) || fp.Name.StartsWith("page_") == false)
                            continue;
                        LayoutItem item = new LayoutItem();
                        item.MouseDoubleClick += Item_MouseDoubleClick;
                        // Shows the name without the prefix while Tag keeps the full file name, so
                        // page_abc displays as abc. Replace removes every occurrence, so
                        // page_a_page_b shows as a_b.
                        item.text_name.Text = fp.Name.Replace("page_","");
                        item.Tag = fp.Name;
                        item.btn_close.Tag = fp.Name;

                        item.text_name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        listView.Items.Add(item);

                        item.btn_close.Click += Btn_close_Click;
                    }
                    // Logs when the WorkSpace folder holds no files at all.
                    if(fs == null || fs.Length == 0)
                        Logger.Debug(this, "[Window_Loaded] files count=0");
                }
                if (listView.Items.Count > 0)
                {
                    // Scrolls to the first item so the list opens at its top.
                    listView.ScrollIntoView(listView.Items[0]);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's Tag holds the stored name: the section name for workspaces, or
            // the full page file name for pages.
            string wsname = (sender as Button).Tag.ToString();
            // Iterates over a copy so that removing the item does not break the enumeration; the
            // break below stops after the first match.
            foreach (LayoutItem item in listView.Items.Cast<LayoutItem>().ToList())
            {
                if (item.Tag.ToString() == wsname)
                {
                    listView.Items.Remove(item);

                    FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string sSettingPath = f.Directory.FullName + "\\WorkSpace\\";
                    if (m_type == 1 || m_type == 2)
                    {
                        // Workspace mode drops the name from the shared AllWorkSpace list. It then
                        // passes that section name, with a null key and a null value, to
                        // Util.WriteString for Layout.ini.
                        if (WidgetsContainerControl.workSpaceSettings.AllWorkSpace.Contains(wsname))
                        {
                            WidgetsContainerControl.workSpaceSettings.AllWorkSpace.Remove(wsname);
                        }

                        string setting_path = sSettingPath + "Layout.ini";
                        Util.WriteString(wsname, null, null, setting_path, "utf-8");
                    }
                    else if (m_type == 3 || m_type == 4)
                    {
                        // Page mode deletes the page file and its companion "<name>_last" file
                        // from the WorkSpace folder and leaves every other file alone.
                        string[] fs = Directory.GetFiles(sSettingPath);
                        foreach (var path in fs)
                        {
                            FileInfo fp = new FileInfo(path);
                            if(fp.Name == wsname || fp.Name == wsname + "_last")
                            {
                                File.Delete(path);
                            }
                        }
                    }
                    break;
                }
            }
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex -1 means nothing is selected, for example after the selected item
                // is deleted, and it empties the name display.
                if(listView.SelectedIndex == -1 )
                {
                    text1.Text = "";
                    return;
                }
                // Reads the name from viewModel.SelectLayout rather than listView.SelectedItem, so
                // the two must be kept in step.
                if (viewModel.SelectLayout != null && viewModel.SelectLayout.text_name != null)
                {
                    text1.Text = viewModel.SelectLayout.text_name.Text;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
