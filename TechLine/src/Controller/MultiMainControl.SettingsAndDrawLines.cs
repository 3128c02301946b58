/*
 * Backs a chart control with five pieces of work: a one-row settings table that WPF controls bind
 * to, time conversion, bar-width layout, a forced reload, and a timer that batches redraw
 * requests. Most of the code manages user-drawn lines: it saves and restores them per symbol and
 * period, selects them with the mouse, deletes them, undoes the last one and redraws them. The
 * lists drawList, lineList and mylineList are kept parallel, with one entry per drawn line at the
 * same index in each. mapDrawLine maps a chart control to the indexes of its lines. remotepath and
 * remotepathlist hold the current single and Ctrl-multi selection, which the mouse handlers,
 * RestorePath and delete_path share. A setting must first be registered through TC_GetGlobalValue
 * before TC_SetGlobalValue or TC_SetGlobalBinding can act on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TCoreAPI;

namespace TechLine.Controller
{
    /// <summary>
    /// MultiMainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region Global Setting

        /// <summary>
        /// Creates the settings table for m_GlogbalBindingName on first use, then adds a column the
        /// first time a key is seen and fills it by parsing value. Later calls with a known key
        /// ignore type and value and return the stored object. Only Brush, Integer and Boolean add
        /// a column. For any other type the final Rows[0][skey] lookup hits a missing column and
        /// throws.
        /// </summary>
        public Object TC_GetGlobalValue(Components.GlobalSettingType type, String skey, String value)
        {
            if (!GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
            {
                // Each setting is a column of this table, not a row, so one DataTable holds every
                // setting for one binding name.
                DataTable globalSetting = new DataTable("SETTING");
                globalSetting.Columns.Add("RowTitle", typeof(string));
                globalSetting.DefaultView.AllowDelete = false;
                globalSetting.DefaultView.AllowEdit = false;
                globalSetting.DefaultView.AllowNew = false;
                globalSetting.DefaultView.ApplyDefaultSort = false;
                // This single row is the one every getter, setter and binding reads and writes
                // through Rows[0].
                globalSetting.Rows.Add(globalSetting.NewRow());
                GlobalSetting_db.Add(m_GlogbalBindingName, globalSetting);
            }

            if (!GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey))
            {
                switch (type)
                {
                    case Components.GlobalSettingType.BrushProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(System.Windows.Media.Brush));
                        // BrushConverter accepts text such as a colour name or a #RRGGBB value and
                        // throws on text it cannot parse; the column already exists by then, so
                        // its cell stays DBNull.
                        Brush b_set = new BrushConverter().ConvertFromString(value) as Brush;
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = b_set;
                        break;
                    case Components.GlobalSettingType.IntegerProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(int));
                        // The column is added before parsing, so non-numeric text throws and
                        // leaves the new column holding DBNull, which later calls return.
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = int.Parse(value);
                        break;
                    case Components.GlobalSettingType.BooleanProperty:
                        Components.Base.BaseProperty<Boolean> bp = new Components.Base.BaseProperty<bool>(Convert.ToBoolean(value));
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(Boolean));
                        // Convert.ToBoolean accepts "True"/"False" in any letter case and throws
                        // FormatException on other text.
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = Convert.ToBoolean(value);
                        break;
                }
            }
            return GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey];
        }

        /// <summary>
        /// Overwrites an existing setting with a parsed value. Unknown keys are ignored, and
        /// DoubleProperty is accepted but changes nothing. The table for m_GlogbalBindingName is
        /// indexed directly, so TC_GetGlobalValue must have created it first or the lookup throws.
        /// </summary>
        public void TC_SetGlobalValue(Components.GlobalSettingType type, String skey, String value)
        {
            if (GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey))
            {
                switch (type)
                {
                    case Components.GlobalSettingType.DoubleProperty:
                        break;
                    case Components.GlobalSettingType.BrushProperty:
                        Brush b_set = new BrushConverter().ConvertFromString(value) as Brush;
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = b_set;
                        break;
                    case Components.GlobalSettingType.IntegerProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = int.Parse(value);
                        break;
                    case Components.GlobalSettingType.BooleanProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = Convert.ToBoolean(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Binds a control property to a setting column, with the key name as the binding path and
        /// the whole table as the source. WPF then reads the table through its default view, whose
        /// current item is the single row. If the table or the column does not exist yet, nothing
        /// is bound and no error is raised.
        /// </summary>
        public void TC_SetGlobalBinding(System.Windows.FrameworkElement control, System.Windows.DependencyProperty dp, Components.GlobalSettingKey Key, IValueConverter BindConvert = null)
        {
            String skey = Key.ToString();
            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName) && GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey))
            {
                Binding bind_Setting = new Binding(skey);

                if (BindConvert != null)
                {
                    bind_Setting.Converter = BindConvert;
                }

                bind_Setting.Source = GlobalSetting_db[m_GlogbalBindingName];
                control.SetBinding(dp, bind_Setting);
            }
        }

        #endregion Global Setting


        public static String TC_getShowSymbol(String symbol)
        {
            return Util.GetProductShowName(symbol);
        }

        #region 時間轉換

        /// <summary>
        /// UTC時間轉換為local時間
        /// </summary>
        /// <param name="idate">YYYYMMDD</param>
        /// <param name="itime">HHMMSS</param>
        /// <returns>LOCAL時間</returns>
        public static DateTime UtcToLocal(int idate, int itime)
        {
            // Unpacks the integer date by division. idate/10000 gives the year, (idate%10000)/100
            // the month and idate%100 the day. Time is unpacked the same way, so itime 93005 gives
            // 9:30:05.
            DateTime time;
            time = new DateTime();
            try
            {
                // The DateTime built here has Kind Unspecified, which ToLocalTime treats as UTC.
                // Out-of-range parts throw, and the catch then returns default(DateTime), i.e.
                // DateTime.MinValue.
                DateTime t = new DateTime(idate / 10000, (idate % 10000) / 100, idate % 100, itime / 10000, (itime % 10000) / 100, itime % 100);
                time = t.ToLocalTime();
            }
            catch (Exception)
            {
            }
            return time;
        }

        /// <summary>
        /// Local時間轉換為UTC時間
        /// </summary>
        /// <param name="datetime">格式: yyyyMMdd hh:mm:ss (4M/時 is yyyyMMdd hh:mm)</param>
        /// <returns>UTC時間 -- 失敗回傳DateTimneMin </returns>
        public static DateTime LocalToUtc(string datetime, string format)
        {
            DateTime time;
            time = new DateTime();
            try
            {
                // ParseExact with a null provider uses the current culture. The parsed value has
                // Kind Unspecified, which ToUniversalTime treats as local time. On a parse failure
                // the stack trace is logged and DateTime.MinValue is returned.
                time = DateTime.ParseExact(datetime, format, null).ToUniversalTime();
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warn, "MainControl", new String[] { e.StackTrace });
            }
            return time;
        }

        #endregion 時間轉換


        /// <summary>
        /// Get . Return Current UserPopup
        /// </summary>
        public TechLine.Container.myPopup TC_UserPopup { get { return myPopup; } }

        #region Set body width

        /// <summary>
        /// Stores the new canvas width and recomputes the bar width and gap at once. The time-line
        /// redraw is queued on its dispatcher rather than run inline, and an exception there is
        /// only logged.
        /// </summary>
        public void TC_SetScaleWidth(double dwidth)
        {
            TC_ViewCanvasWidth = dwidth;
            SetBarWidth();

            if (timeLine != null)
            {
                timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (ThreadStart)(() =>
                {
                    try
                    {
                        timeLine.TC_DrawTech(true);
                    }
                    catch (Exception e)
                    {
                        SystemLogger(I4Framework.Define.LogStatus.Warn, this, new String[] { e.StackTrace });
                    }
                }
                ));
            }
        }

        /// <summary>
        /// Chooses the number of bar slots that share TC_ViewCanvasWidth. A positive m_viewDays
        /// wins. Otherwise, container type 2 in non-normal mode reserves TC_KbarOffset extra slots
        /// beyond m_count, and every other case uses m_count alone.
        /// </summary>
        private void SetBarWidth()
        {
            if (m_viewDays > 0)
            {
                TC_BarWidth = TC_ViewCanvasWidth / m_viewDays;
            }
            else if ((TC_ContainerType == 2) && !TC_isNormalType)
            {
                TC_BarWidth = TC_ViewCanvasWidth / (m_count + TC_KbarOffset);
            }
            else
            {
                TC_BarWidth = TC_ViewCanvasWidth / m_count;
            }

            // Bars wider than 3 units get a 1-unit gap. For example, width 600 over 120 slots
            // gives 5, so the gap is 1; 600 over 300 gives 2, so the gap is 0.
            if (TC_BarWidth > 3)
            {
                TC_BarGap = 1;
            }
            else
            {
                TC_BarGap = 0;
            }
        }

        #endregion Set body width

        #region Set forceRecovery

        /// <summary>
        /// 強制斷線重新讀取資料使用
        /// 1.壓縮圖 刪除壓縮圖cache 重壓縮取得新資料
        /// </summary>
        public void TC_forceRecovery()
        {
            // The log line names both symbols when a second symbol is set, joined by "-".
            string logMsg = "Do TC_forceRecovery:" + m_symbol;
            if (!String.IsNullOrEmpty(m_symbol2))
            {
                logMsg += "-" + m_symbol2;
            }
            SystemLogger(I4Framework.Define.LogStatus.TraceInfo, this, new String[] { logMsg });
            if (!String.IsNullOrEmpty(m_symbol))
            {
                // Maps the period to the bar-type code sent with REMOVEHISTORYCACHE: periods below
                // Minute give 3, Minute gives 2, and longer periods give 1.
                int iBarType = 0;
                if (m_type < (int)TypePeriod.Minute)
                {
                    iBarType = 3;
                }
                else if (m_type == (int)TypePeriod.Minute)
                {
                    iBarType = 2;
                }
                else
                {
                    iBarType = 1;
                }

                //先將市場的名稱儲存下來 避免 OrderData()函數重置市場名稱
                m_symbol_temp = m_symbol;
                // For each symbol, the cache removal is published and the in-progress flag cleared
                // before the reload is requested. The second symbol is handled only after the main
                // one.
                this.PublicTopic("REMOVEHISTORYCACHE", iBarType, m_symbol_temp);
                IsOrderDataIng = false;
                OrderData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, true);

                if (!String.IsNullOrEmpty(m_symbol2))
                {
                    m_symbol2_temp = m_symbol2;
                    this.PublicTopic("REMOVEHISTORYCACHE", iBarType, m_symbol2_temp);
                    IsOrderData2Ing = false;
                    OrderData2(m_symbol2);
                }
            }
        }

        #endregion Set forceRecovery

        #region 繪線

        /// <summary>
        /// 儲存線
        /// </summary>
        public void TC_SaveDrawLine()
        {
            if (String.IsNullOrEmpty(m_symbol))
            {
                return;
            }
            // Builds the per-chart file name AppUsersPath + symbol[_symbol2] + "(" + type +
            // ")line.ini". Minute charts also insert "." + interval, so symbol X at interval 5
            // gives "X(<type>.5)line.ini". TC_putDrawLine builds the same name, and the two must
            // stay in step.
            String filepath = "";
            if (String.IsNullOrEmpty(m_symbol2))
            {
                filepath = I4Framework.Prop.AppUsersPath + m_symbol + "(" + m_type;
            }
            else
            {
                filepath = I4Framework.Prop.AppUsersPath + m_symbol + "_" + m_symbol2 + "(" + m_type;
            }
            if (m_type != (int)TypePeriod.Minute)
            {
                filepath += ")line.ini";
            }
            else
            {
                filepath += "." + m_minute_interval.ToString() + ")line.ini";
            }
            // The old file is deleted first, so saving with no lines leaves no file at all rather
            // than an empty one.
            if (System.IO.File.Exists(filepath))
            {
                System.IO.File.Delete(filepath);
            }
            if (mylineList.Count != 0)
            {
                // Writes one line per drawn line, in drawing order, from saveStatus().
                // TC_putDrawLine expects the first comma-separated field of each line to be a
                // container type number.
                using (StreamWriter sw = new StreamWriter(filepath))
                {
                    for (int i = 0; i < mylineList.Count; i++)
                    {
                        sw.WriteLine(mylineList[i].saveStatus());
                    }
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// 還原線條
        /// </summary>
        public void TC_putDrawLine()
        {
            if (String.IsNullOrEmpty(m_symbol))
            {
                return;
            }
            // The path must match the one TC_SaveDrawLine builds, or the saved lines are not
            // found.
            String filepath = "";
            if (String.IsNullOrEmpty(m_symbol2))
            {
                filepath = I4Framework.Prop.AppUsersPath + m_symbol + "(" + m_type;
            }
            else
            {
                filepath = I4Framework.Prop.AppUsersPath + m_symbol + "_" + m_symbol2 + "(" + m_type;
            }
            if (m_type != (int)TypePeriod.Minute)
            {
                filepath += ")line.ini";
            }
            else
            {
                filepath += "." + m_minute_interval.ToString() + ")line.ini";
            }
            if (File.Exists(filepath))
            {
                using (StreamReader sr = new StreamReader(filepath))
                {
                    string firstLine = null;
                    while ((firstLine = sr.ReadLine()) != null)
                    {
                        // The first field is parsed with int.Parse, which throws on non-numeric
                        // text. Lines whose type has no entry in mapTechContainers are skipped.
                        // The whole field array, including the type, is handed to that container's
                        // foundation.
                        string[] japLine = firstLine.Split(',');
                        int iType = int.Parse(japLine[0]);
                        if (mapTechContainers.ContainsKey(iType))
                        {
                            mapTechContainers[iType].foundation.TC_putDrawLine(japLine);
                        }
                    }
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Fills mapLine from LineList.txt, keeping only entries with exactly four ';'-separated
        /// fields. The first field becomes an integer key and the third field its value, so
        /// "7;a;b;c" adds key 7 with value "b". Convert.ToInt32 throws on a non-numeric first
        /// field.
        /// </summary>
        public void GetmapLine()
        {
            List<string> lineList = TC_LoadLineList();
            for (int i = 0; i < lineList.Count; i++)
            {
                string[] lineSymbol = lineList[i].Split(';');
                if (lineSymbol.Length == 4)
                {
                    mapLine.Add(Convert.ToInt32(lineSymbol[0]), lineSymbol[2]);
                }
            }
        }

        /// <summary>
        /// Returns every raw line of LineList.txt under AppRootPath in file order. A missing file
        /// gives an empty list.
        /// </summary>
        public List<String> TC_LoadLineList()
        {
            List<String> list = new List<String>();
            string filepath = I4Framework.Prop.AppRootPath + "LineList.txt";
            if (filepath == "")
            {
                return list;
            }
            if (File.Exists(filepath))
            {
                using (StreamReader sr = new StreamReader(filepath))
                {
                    string firstLine = null;
                    while ((firstLine = sr.ReadLine()) != null)
                    {
                        list.Add(firstLine);
                    }
                    sr.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// 增加 線條物件集合
        /// </summary>
        /// <param name="type">類型 代號</param>
        /// <param name="lineComponent">物件</param>
        public void TC_AddLineClass(int type, DrawLine.BaseDrawLine lineComponent)
        {
            // Registers the line prototype for a type code by indexer assignment; TC_DrawLineClass
            // returns null for a code never registered.
            mapLineClass[type] = lineComponent;
        }

        /// <summary>
        /// 取得 線條物件集合 
        /// </summary>
        /// <param name="type">類型 代號</param>
        /// <returns>物件</returns>
        public DrawLine.BaseDrawLine TC_DrawLineClass(int type)
        {
            if (mapLineClass.ContainsKey(type))
            {
                return mapLineClass[type];
            }
            return null;
        }

        /// <summary>
        /// Records a finished line under the current TC_DrawLineControl. The index stored is
        /// drawList.Count, taken before the Add calls, so it equals the position the line will hold
        /// in drawList, lineList and mylineList. For example, with two lines already drawn the new
        /// key is 2.
        /// </summary>
        public void TC_AddCustomLine(Components.Base.LinePath drawline)
        {
            List<int> keys = new List<int>();
            if (mapDrawLine.ContainsKey(TC_DrawLineControl))
            {
                keys = mapDrawLine[TC_DrawLineControl];
            }

            keys.Add(drawList.Count);
            mapDrawLine[TC_DrawLineControl] = keys;
            mylineList.Add(drawline);
            lineList.Add(drawline.drawPath);
            // Hooks the control to the right-click menu builder and to left-click hit-test
            // selection of drawn paths.
            TC_DrawLineControl.PreviewMouseRightButtonDown += Mouse_Right_Event;
            TC_DrawLineControl.MouseLeftButtonDown += Select_Canvas;

            drawList.Add(TC_DrawLineControl);
        }

        /// <summary>
        /// Removes this path from its parent's canvas. Then, whenever any line is recorded, it
        /// empties all four line collections, so undo, save, selection and slider redraws no longer
        /// know of any line, while other paths stay on their canvases.
        /// </summary>
        public void TC_RemoveDrawLine(Components.Base.LinePath drawline)
        {
            drawline.TC_parent.Tech_Canvas.Children.Remove(drawline.drawPath);

            if (drawList.Count <= 0)
            {
                return;
            }

            mapDrawLine.Clear();
            drawList.Clear();
            lineList.Clear();
            mylineList.Clear();
        }

        /// <summary>
        /// Order lines are kept in their own list, which none of the selection, delete, undo or
        /// save methods here touch.
        /// </summary>
        public void TC_AddOrdermLine(Components.Base.LinePath drawline)
        {
            ordlineList.Add(drawline);
        }

        public void TC_removeOrdermLine(Components.Base.LinePath drawline)
        {
            ordlineList.Remove(drawline);
        }

        #region 回上一步用

        /// <summary>
        /// Undoes the newest line, which under the parallel-list rule is the last entry of
        /// drawList, lineList and mylineList. Its index is also the last key under its control in
        /// mapDrawLine. The path is removed from that control's canvas, and then every list drops
        /// its last entry. An empty drawList makes this a no-op.
        /// </summary>
        public void TC_drawLineReverse()
        {
            if (drawList.Count <= 0)
            {
                return;
            }

            if (mapDrawLine.ContainsKey(drawList[drawList.Count - 1]))
            {
                mapDrawLine[drawList[drawList.Count - 1]].RemoveAt(mapDrawLine[drawList[drawList.Count - 1]].Count - 1);
            }

            drawList[drawList.Count - 1].Tech_Canvas.Children.Remove(lineList[lineList.Count - 1]);
            drawList.RemoveAt(drawList.Count - 1);
            lineList.RemoveAt(lineList.Count - 1);
            mylineList[mylineList.Count - 1] = null;
            mylineList.RemoveAt(mylineList.Count - 1);
        }

        #endregion 回上一步用

        #region 刪除線條用

        /// <summary>
        /// Click handler of the "DeleteLine" menu item built in Mouse_Right_Event; it deletes the
        /// current selection.
        /// </summary>
        void MI_Click(object sender, RoutedEventArgs e)
        {
            Delete_Key();
        }

        public void Delete_Key()
        {
            delete_path();
        }

        /// <summary>
        /// Runs on the preview right-button event, before the context menu opens, so the menu set
        /// here is the one shown. A double right-click is ignored. With nothing selected the menu
        /// is removed so none appears. Otherwise a fresh one-item delete menu is built each time,
        /// with its text taken from the "TechLine.Control.DeleteLine" resource.
        /// </summary>
        private void Mouse_Right_Event(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return;
            }
            Canvas temp = sender as Canvas;
            //清除右鍵選單
            if (remotepath == null)
            {
                temp.ContextMenu = null;
                return;
            }
            MenuItem menuItem = new MenuItem();
            menuItem.Header = I4Framework.Func.GetResource("TechLine.Control.DeleteLine", "DeleteLine").ToString();
            menuItem.Click += MI_Click;
            temp.ContextMenu = new ContextMenu();
            temp.ContextMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// Hit-tests at the mouse position and walks up the visual tree toward the canvas,
        /// selecting the first Path met. If a Path is found the loop breaks with element set to
        /// that Path, so the restore below is skipped.
        /// </summary>
        private void Select_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return;
            }
            Canvas temp = sender as Canvas;
            IInputElement element = temp.InputHitTest(Mouse.GetPosition(temp));
            while (element != temp)
            {
                if (element != null && (element is System.Windows.Shapes.Path))
                {
                    Select_drawline_Canvas(element, null);
                    break;
                }
                element = VisualTreeHelper.GetParent(element as System.Windows.DependencyObject) as IInputElement;
            }
            //重畫回去
            if (remotepath != null && element == temp && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                RestorePath();
            }
        }

        /// <summary>
        /// Un-highlights the selection by setting TC_DrawLineColor as stroke, but only on canvases
        /// of controls registered in mapDrawLine. A non-empty multi-selection list takes priority:
        /// each of its paths is recoloured, then the list and remotepath are cleared. Otherwise
        /// only remotepath is recoloured, in the first canvas that holds it.
        /// </summary>
        private void RestorePath()
        {
            if (remotepathlist.Count != 0)
            {
                //restore draw line color
                foreach (System.Windows.Shapes.Path tmppath in remotepathlist)
                {
                    for (int i = 0; i < drawList.Count; i++)
                    {
                        if (drawList[i].Tech_Canvas.Children.Contains(tmppath) && mapDrawLine.ContainsKey(drawList[i]))
                        {
                            // Removing and re-adding the path moves it to the end of Children, so
                            // it is drawn above the other children.
                            drawList[i].Tech_Canvas.Children.Remove(tmppath);
                            tmppath.Stroke = TC_DrawLineColor;
                            drawList[i].Tech_Canvas.Children.Add(tmppath);
                            break;
                        }
                    }
                }
                remotepathlist.Clear();
                remotepath = null;
                return;
            }
            //restore draw line color
            for (int i = 0; i < drawList.Count; i++)
            {
                if (drawList[i].Tech_Canvas.Children.Contains(remotepath) && mapDrawLine.ContainsKey(drawList[i]))
                {
                    drawList[i].Tech_Canvas.Children.Remove(remotepath);
                    remotepath.Stroke = TC_DrawLineColor;
                    drawList[i].Tech_Canvas.Children.Add(remotepath);
                    remotepath = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Called from Select_Canvas with the hit Path as sender and a null event. With Ctrl held,
        /// the previous selection joins remotepathlist once and keeps its highlight. Without Ctrl,
        /// the previous selection is restored first. The new path is then drawn with the fixed
        /// RGB(125,124,100) highlight stroke.
        /// </summary>
        private void Select_drawline_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (!canremove)
            {
                canremove = true;
            }
            //多選
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (remotepath != null && !remotepathlist.Contains(remotepath))
                {
                    remotepathlist.Add(remotepath);
                }
            }
            else if (remotepath != null)
            {
                RestorePath();
            }
            remotepath = sender as System.Windows.Shapes.Path;
            for (int i = 0; i < drawList.Count; i++)
            {
                if (drawList[i].Tech_Canvas.Children.Contains(remotepath) && mapDrawLine.ContainsKey(drawList[i]))
                {
                    drawList[i].Tech_Canvas.Children.Remove(remotepath);
                    remotepath.Stroke = new SolidColorBrush(Color.FromRgb(125, 124, 100));
                    drawList[i].Tech_Canvas.Children.Add(remotepath);
                }
            }
        }

        /// <summary>
        /// Deletes the multi-selection if one exists, otherwise the single selection. For each path
        /// it drops the matching lineList and mylineList entries and removes the path from its
        /// canvas. Then it removes the drawList entry at the path's former lineList index, falling
        /// back to the canvas loop index i, and shifts the indexes in mapDrawLine to match. lineIdx
        /// is read before removal, because the parallel lists make it the path's drawList position
        /// too.
        /// </summary>
        private void delete_path()
        {
            // 多選
            if (remotepathlist.Count != 0)
            {
                foreach (System.Windows.Shapes.Path tmppath in remotepathlist)
                {
                    int lineIdx = lineList.IndexOf(tmppath);
                    for (int i = 0; i < lineList.Count; i++)
                    {
                        if (lineList[i].Equals(tmppath))
                        {
                            lineList.RemoveAt(i);
                        }
                    }
                    for (int i = 0; i < mylineList.Count; i++)
                    {
                        if (mylineList[i].drawPath.Equals(tmppath))
                        {
                            mylineList.RemoveAt(i);
                        }
                    }
                    for (int i = 0; i < drawList.Count; i++)
                    {
                        if (drawList[i].Tech_Canvas.Children.Contains(tmppath) && mapDrawLine.ContainsKey(drawList[i]))
                        {
                            drawList[i].Tech_Canvas.Children.Remove(tmppath);
                            RemoveDrawIndex(lineIdx >= 0 ? lineIdx : i);
                            drawList.RemoveAt(lineIdx >= 0 ? lineIdx : i);
                        }
                    }
                }
                remotepathlist.Clear();
                remotepath = null;
                return;
            }

            // 單選
            if (remotepath != null)
            {
                // Same steps as the multi-select branch, for one path. Afterwards remotepath is
                // cleared whether or not anything was deleted.
                int lineIdx = lineList.IndexOf(remotepath);
                for (int i = 0; i < lineList.Count; i++)
                {
                    if (lineList[i].Equals(remotepath))
                    {
                        lineList.RemoveAt(i);
                    }
                }
                for (int i = 0; i < mylineList.Count; i++)
                {
                    if (mylineList[i].drawPath.Equals(remotepath))
                    {
                        mylineList.RemoveAt(i);
                    }
                }
                for (int i = 0; i < drawList.Count; i++)
                {
                    if (drawList[i].Tech_Canvas.Children.Contains(remotepath) && mapDrawLine.ContainsKey(drawList[i]))
                    {
                        drawList[i].Tech_Canvas.Children.Remove(remotepath);
                        RemoveDrawIndex(lineIdx >= 0 ? lineIdx : i);
                        drawList.RemoveAt(lineIdx >= 0 ? lineIdx : i);
                    }
                }
            }
            remotepath = null;
        }

        /// <summary>
        /// Drops idx from every control's index list and shifts higher indexes down by one to
        /// follow the shortened parallel lists. For example, keys [0,2,3] with idx 2 become [0,3]
        /// after Remove and then [0,2].
        /// </summary>
        private void RemoveDrawIndex(int idx)
        {
            foreach (List<int> keys in mapDrawLine.Values)
            {
                keys.Remove(idx);
                for (int k = 0; k < keys.Count; k++)
                {
                    if (keys[k] > idx)
                    {
                        keys[k]--;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the clicked path immediately, but only while canremove is false. Both this
        /// method and Select_drawline_Canvas set the flag to true, so it acts once until the flag
        /// is cleared again.
        /// </summary>
        public void Remove_drawline_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (canremove)
            {
                return;
            }
            canremove = true;
            remotepath = sender as System.Windows.Shapes.Path;
            delete_path();
        }

        #endregion 刪除線條用

        /// <summary>
        /// Clears every child of each recorded canvas, not only line paths, and then empties all
        /// the line bookkeeping.
        /// </summary>
        public void TC_drawLineClear()
        {
            for (int i = 0; i < drawList.Count; i++)
            {
                drawList[i].Tech_Canvas.Children.Clear();
            }
            drawList.Clear();
            mapDrawLine.Clear();
            lineList.Clear();
            mylineList.Clear();
        }

        /// <summary>
        /// Redraws each line recorded for bctrl, using its mapDrawLine indexes into mylineList.
        /// This relies on those indexes still matching the parallel lists. It returns early when
        /// bctrl has no lines or no lines exist at all.
        /// </summary>
        public void TC_drawLineSlider(Components.Base.BaseControl bctrl, bool isSlider)
        {
            if (!(lineList.Count > 0 && mapDrawLine.ContainsKey(bctrl) && mapDrawLine[bctrl].Count > 0))
            {
                return;
            }
            for (int i = 0; i < mapDrawLine[bctrl].Count; i++)
            {
                int add = mapDrawLine[bctrl][i];
                mylineList[add].reDrawPath();
            }
        }
        #endregion 繪線

        /// <summary>
        /// sparam is "start,end" as bar indexes, parsed with int.Parse, and anything other than two
        /// fields is ignored. start &lt; end zooms in: for "100,149" with 300 bars and m_index 0,
        /// the view becomes 50 bars with shift 300-1-149-0=150, and "DataCount:200:50" is sent. Any
        /// other pair zooms back to shift 0 and the view size saved on the first zoom-in.
        /// </summary>
        public void TC_ZoomView(String sparam)
        {
            String[] skeys = sparam.Split(',');
            if (skeys.Count() != 2)
            {
                return;
            }
            int index_start = int.Parse(skeys[0]), index_end = int.Parse(skeys[1]);
            if (index_start < index_end)        // Zoom In
            {
                // The pre-zoom shift and view size are saved only on the first of consecutive
                // zoom-ins, so zooming back returns to the view size from before zooming began.
                if (!isZoomIn)
                {
                    isZoomIn = true;
                    m_oldShift = m_shift;
                    m_oldViewDays = m_viewDays;
                }

                int newViewDays = index_end - index_start + 1;
                int newShift = TC_DataList_All.Count - 1 - index_end - m_index;

                if (m_shift != newShift || m_viewDays != newViewDays)
                {
                    TC_SetSlider(newShift, newViewDays);
                    String s_param = String.Format("DataCount:{0}:{1}", newShift + newViewDays, newViewDays);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Set, s_param, M_ZoomIn);
                }
            }
            else    // Zoom Back
            {
                isZoomIn = false;
                if (m_shift != 0 || m_viewDays != m_oldViewDays)
                {
                    TC_SetSlider(0, m_oldViewDays);
                    String s_param = String.Format("DataCount:{0}:{1}", m_oldViewDays, m_oldViewDays);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Set, s_param, M_ZoomIn);
                }
            }
            // The bar width is recomputed after the view change.
            SetBarWidth();
        }

        /// <summary>
        /// Moves the crosshair one bar right. While the view is moving, or when the crosshair sits
        /// on the last bar, on the last visible bar or before the data, the step is queued as -1 in
        /// TC_KeyRL instead. The new index is clamped to the range of TC_DataList_All before the
        /// crosshair is redrawn.
        /// </summary>
        public void KeyRight()
        {
            if (IsMoveView)
            {
                TC_KeyRL.Add(-1);       // 目前找不到原因 直接 Call 會讓canvas消失
                return;
            }

            if (ttH == null)
            {
                return;
            }

            if (TC_GetMainScale(0) == null)
            {
                return;
            }
            if (KDataList.Count < 1 || ShowIdx >= KDataList.Count - 1)
            {
                TC_KeyRL.Add(-1);
                return;
            }
            if (ShowIdx < 0)
            {
                TC_KeyRL.Add(-1);
                return;
            }

            if (ShowIdx >= (TC_ViewBarIndex + TC_ViewBarCount - 1))
            {
                TC_KeyRL.Add(-1);
                return;
            }

            ShowIdx++;

            if (ShowIdx < 0)
            {
                ShowIdx = 0;
            }
            else if (ShowIdx >= TC_DataList_All.Count)
            {
                ShowIdx = TC_DataList_All.Count - 1;
            }

            UpdateCrossH();
        }

        /// <summary>
        /// Mirror of KeyRight for one bar left, queuing +1 in TC_KeyRL while the view moves or at
        /// the first visible bar. At index 0, or when there is no data, nothing is done or queued.
        /// </summary>
        public void KeyLeft()
        {
            if (IsMoveView)
            {
                TC_KeyRL.Add(1);
                return;
            }

            if (ttH == null)
            {
                return;
            }
            if (TC_GetMainScale(0) == null)
            {
                return;
            }
            if (KDataList.Count < 1 || ShowIdx <= 0)
            {
                return;
            }
            if (ShowIdx == TC_ViewBarIndex)
            {
                TC_KeyRL.Add(1);
                return;
            }

            ShowIdx--;
            if (ShowIdx < 0)
            {
                ShowIdx = 0;
            }
            else if (ShowIdx >= TC_DataList_All.Count)
            {
                ShowIdx = TC_DataList_All.Count - 1;
            }
            UpdateCrossH();
        }

        /// <summary>
        /// Places the horizontal crosshair at the close price of bar ShowIdx and labels it. Prices
        /// are stored scaled by 10^10, so they are divided by 10000000000 first. TC_ShiftHeader is
        /// added to the scale's Y for the crosshair and subtracted again for DrawInfo.
        /// </summary>
        public void UpdateCrossH()
        {
            if (ttH == null)
            {
                return;
            }

            Components.Base.BaseScale bScale = TC_GetMainScale(0);
            if (bScale == null)
            {
                return;
            }
            if (KDataList.Count < 1 || ShowIdx < 0)
            {
                return;
            }

            ttH.Y = bScale.GetOnlyYcoordinate(TC_DataList_All[ShowIdx].Close / 10000000000d) + TC_ShiftHeader;
            mouseMoveCollection.Add(ShowIdx);

            // Counts the digits after the dot in s_decimal, so "0.01" gives 4-1-1=2 and "0.001"
            // gives 3. The check falls back to 1 whenever the dot sits beyond the second
            // character, so "100.25" gives 1.
            int decimalPlaces = s_decimal.Length - s_decimal.IndexOf(".") - 1;
            if (decimalPlaces < s_decimal.Length - 2)
            {
                decimalPlaces = 1;
            }

            String setText = Math.Round(TC_DataList_All[ShowIdx].Close / 10000000000d, decimalPlaces, MidpointRounding.AwayFromZero).ToString();
            bScale.DrawInfo(ttH.Y - TC_ShiftHeader, ref setText);
            TC_ShowTimeInfo(ShowIdx);
        }

        /// <summary>
        /// Loads "key;value" lines from TechAppTechLineSetting.txt into MapCustSetting, but only
        /// while the map is empty, so a second call keeps what is loaded. Lines without a ';' are
        /// skipped, and any text after a second ';' is dropped.
        /// </summary>
        public void RestoreCustSetting()
        {
            string filepath = I4Framework.Prop.AppUsersPath + "TechAppTechLineSetting.txt";
            if (String.IsNullOrEmpty(filepath))
            {
                return;
            }

            if (MapCustSetting.Count > 0)
            {
                return;
            }
            if (File.Exists(filepath))
            {
                using (StreamReader sr = new StreamReader(filepath))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        String[] setting = line.Split(';');
                        if (setting.Count() > 1)
                        {
                            MapCustSetting.Add(setting[0], setting[1]);
                        }
                    }
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Writes MapCustSetting in the "key;value" form RestoreCustSetting reads back.
        /// FileMode.Create replaces the old file, and the text is written as UTF-8.
        /// m_isSettingSaved makes later calls do nothing once it is set.
        /// </summary>
        public void SaveCustSetting()
        {
            if (!m_isSettingSaved)
            {
                m_isSettingSaved = true;
                using (StreamWriter sw = new StreamWriter(new FileStream(I4Framework.Prop.AppUsersPath + "TechAppTechLineSetting.txt", FileMode.Create), Encoding.UTF8))
                {
                    foreach (KeyValuePair<String, String> item in MapCustSetting)
                    {
                        sw.WriteLine(item.Key + ";" + item.Value);
                    }
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Builds hover text: the bar's date, plus its time when TC_TimeType is 4, then one line
        /// for each indicator with non-empty info at idx. The final Substring trims the trailing
        /// newline. An empty string is returned when there are no indicators or idx is past the
        /// data.
        /// </summary>
        public string GetTechLineInfo(int idx)
        {
            if (techList.Count == 0 || KDataList.Count <= idx)
            {
                return "";
            }
            string str = "";

            KData k;
            if (TC_TimeType == 4)
            {
                k = KDataList[idx];
                str = TC_GetTimeFormat(k.Date.ToString(), 1) + " " + KDataList[idx].Time + "\n";
            }
            else
            {
                k = KDataList[idx];
                str = TC_GetTimeFormat(k.Date.ToString(), 1) + "\n";
            }
            foreach (Components.Base.BaseControl bctrl in techList)
            {
                if (bctrl.TC_GetInfo(idx) != "")
                {
                    str += bctrl.TC_GetInfo(idx) + "\n";
                }
            }
            str = str.Substring(0, str.Length - 1);
            return str;
        }

        /// <summary>
        /// Looks up the default history length from app settings, each key with its own fallback
        /// text. Minute charts are banded by interval: up to 5 minutes uses m1DefaultDay, up to 15
        /// m15DefaultDay, up to 30 m30DefaultDay, and anything longer m60DefaultDay. A 10-minute
        /// chart therefore reads m15DefaultDay, or 15 if unset. Periods not listed get 30, and a
        /// non-numeric setting makes Convert.ToInt32 throw.
        /// </summary>
        public int getDefaultDays(int type, int mins)
        {
            int days = 30;
            switch (type)
            {
                case (int)TypePeriod.Minute:
                    if (mins <= 5)
                    {
                        days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("m1DefaultDay", "5").ToString());
                    }
                    else if (mins <= 15)
                    {
                        days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("m15DefaultDay", "15").ToString());
                    }
                    else if (mins <= 30)
                    {
                        days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("m30DefaultDay", "30").ToString());
                    }
                    else
                    {
                        days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("m60DefaultDay", "60").ToString());
                    }
                    break;

                case (int)TypePeriod.Day:
                    days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("DDefaultDay", "365").ToString());
                    break;

                case (int)TypePeriod.Week:
                    days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("WDefaultDay", "730").ToString());
                    break;

                case (int)TypePeriod.Month:
                    days = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("MDefaultDay", "1460").ToString());
                    break;
            }
            return days;
        }

        /// <summary>
        /// Always false for a two-symbol chart; otherwise it applies the prefix test to m_symbol.
        /// </summary>
        private bool isTWFSymbol()
        {
            if (m_symbol2.Length > 0)
            {
                return false;
            }
            if (isTWFSymbol(m_symbol))
            {
                return true;
            }
            return false;
        }

        private bool isTWFSymbol(string symbol)
        {
            // IndexOf(...) == 0 means the symbol starts with one of the three prefixes.
            if (symbol.IndexOf("TC.F.TWF.") == 0 || symbol.IndexOf("TC.O.TWF.") == 0 || symbol.IndexOf("TC.F2.TWF.") == 0)
            {
                return true;
            }
            return false;
        }

        private void QuoteAPI_OnServerTimeDiff(int iTimeDiff)
        {
            try
            {
                this.SystemLogger(I4Framework.Define.LogStatus.TraceInfo, this, new String[] { String.Format("OnServerTimeDiff:{0}", iTimeDiff) });
                // One second is 10,000,000 ticks, so 3 gives 30,000,000 ticks. The L suffix keeps
                // the multiplication in long, so large offsets do not overflow int. A negative
                // input gives a negative span.
                m_spanServerTimeDiff = TimeSpan.FromTicks(iTimeDiff * 10000000L);  // iTimeDiff 秒轉換成 TimeSpan
            }
            catch (Exception ex)
            {
                this.SystemLogger(I4Framework.Define.LogStatus.Warn, this, new String[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// 取得 SymbolMap 的 Key
        /// </summary>
        /// <returns></returns>
        public static String GetSymbolMapKey(String symbol1, String symbol2, String formula)
        {
            // The formula is appended only when a second symbol exists. ("A","","f") gives "A",
            // ("A","B","") gives "A;B" and ("A","B","f") gives "A;B;f".
            String key = symbol1;
            if (!String.IsNullOrEmpty(symbol2))
            {
                key = key + ";" + symbol2;
                if (!String.IsNullOrEmpty(formula))
                {
                    key = key + ";" + formula;
                }
            }
            return key;
        }

        /// <summary>
        /// Timer tick that turns any number of pending draw requests into one redraw on the UI
        /// dispatcher. When no full redraw is pending but a last-bar update is, only the real-time
        /// data is refreshed.
        /// </summary>
        private void TimerDrawTechs(object sender, EventArgs e)
        {
            if (m_nDrawTechsCount > 0)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (ThreadStart)(() =>
                {
                    try
                    {
                        // Counters and flags are taken and reset before drawing. Requests that
                        // arrive during the redraw are therefore counted for the next tick, and a
                        // full redraw also covers any pending last-bar update.
                        m_nDrawTechsCount = 0;
                        m_nDrawLastBar = 0;
                        bool bRefreshData = m_bDrawTechsRefreshData;
                        m_bDrawTechsRefreshData = false;

                        bool bReDrawLines = m_bDrawTechsReDrawLines;
                        m_bDrawTechsReDrawLines = false;

                        // If the parent is hidden the redraw is skipped, but the requests were
                        // already reset, so they are dropped.
                        if (m_parent != null && !m_parent.IsVisible)
                        {
                            return;
                        }

                        if (timeLine != null)
                        {
                            try
                            {
                                timeLine.TC_DrawTech(bRefreshData);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(I4Framework.Define.LogStatus.Warn, this, new String[] { ex.StackTrace });
                            }
                        }

                        // Each indicator redraws its scale, its series and then its drawn lines.
                        // Errors are caught per indicator, so one failing indicator does not stop
                        // the rest.
                        foreach (Components.Base.BaseControl tech in techList)
                        {
                            try
                            {
                                tech.TC_ScaleInterface.TC_DrawScale(tech.TC_scaleMax, tech.TC_scaleMin, 6);
                                tech.TC_DrawTech();
                                TC_drawLineSlider(tech, true);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(I4Framework.Define.LogStatus.Warn, this, new String[] { ex.StackTrace });
                            }
                        }

                        // 將MouseIn 移動到最後一根 Bar
                        if (IsDefaultShowInfoItem)
                        {
                            IsDefaultShowInfoItem = false;
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Set, 1, "DAYTRENDMOUSEIN" + this.GetHashCode().ToString());
                            this.TC_ShowInfo(TC_ViewBarIndex + TC_ViewBarCount - 1);
                        }

                        // If new requests came in during this redraw, the timer fires again after
                        // 100 ms. Otherwise its interval is raised to 30 s, and only when it is
                        // below that.
                        if (m_nDrawTechsCount > 0)
                        {
                            m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                        }
                        else
                        {
                            if (m_timerDrawTechs.Interval.TotalSeconds < 30)
                            {
                                m_timerDrawTechs.Interval = TimeSpan.FromSeconds(30);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(I4Framework.Define.LogStatus.Warn, this, new String[] { ex.StackTrace });
                    }
                }
                ));
            }
            else if (m_nDrawLastBar > 0)
            {
                m_nDrawLastBar = 0;
                SetRealTimeData(false);
            }
        }
    }
}
