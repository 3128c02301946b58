/*
 * Backs a chart settings panel that edits a list of trading-time sessions and a dropdown of
 * templates that can refill that list. Templates come from two places: global ones parsed from the
 * JSON returned by ChartSetting.MainControl.GetTimeTemplate and cached by name, and user ones
 * stored as strings in the user settings file under the "CustomTradingTime_Template" section. Both
 * use one text form, sessions joined by ';' with each written as "title,enabled,h:m:s~h:m:s",
 * which ApplyTemplate parses back into row view models. Saving or deleting a user template
 * publishes a shared event whose handler rebuilds the dropdown items. Dispose removes that
 * subscription.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TCoreAPI;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Views;

namespace VolatilityTrend2.ViewModels
{
    public class ChartSettingViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Fetched and subscribed in the constructor. It is published after a user template is
        /// saved or deleted, and received back through OnTemplateUpdated.
        /// </summary>
        private readonly IEventPlatform m_objTemplateUpdatedEvent;

        private readonly Models.ChartSetting m_objModel = new();
        private readonly ILanguageSupport m_objLanguageSupport = VolatilityTrend2Module.m_objLanguageSupport;
        private readonly IEventPlatformFactory m_objEventPlatformFactory = VolatilityTrend2Module.m_objEventPlatformFactory;
        private readonly string m_titlePrefix;
        /// <summary>
        /// Global template name to session string, filled by GetChartSettingTemplate on each
        /// dropdown rebuild. Entries are overwritten by name.
        /// </summary>
        private readonly Dictionary<string, string> m_objTemplateByName = new();
        /// <summary>
        /// Rows set by SetDefaultTimeRange. ApplyDefaultTemplate copies them as clones, so editing
        /// the visible rows leaves these unchanged.
        /// </summary>
        private List<CustomTradingTimeSettingViewModel> _defaultTradingTimes = [];
        private int _templateSelectedIndex = -1;
        private bool _filterIVOut;

        /// <summary>
        /// Fixed dropdown entries that every rebuild puts back first: defaultItem at index 0 and
        /// saveItem at index 1. They act through their mouse-down handlers rather than through
        /// TemplateSelectedIndex.
        /// </summary>
        private readonly TemplateItemControl saveItem;
        private readonly TemplateItemControl defaultItem;
        
        /// <summary>
        /// The outlier filter option is shown only when the global BDMode setting equals 1.
        /// </summary>
        public bool ShowFilterSetting => VolatilityTrend2Module.m_objIGobalSetting.BDMode == 1;

        public ObservableCollection<CustomTradingTimeSettingViewModel> TradingTimes
        {
            get => m_objModel.TradingTimes;
            set
            {
                if (m_objModel.TradingTimes == value)
                    return;

                m_objModel.TradingTimes = value;
                this.RaisePropertyChanged(nameof(TradingTimes));
            }
        }

        public ObservableCollection<Control> TemplateItems
        {
            get => m_objModel.TemplateItems;
            set
            {
                if (m_objModel.TemplateItems == value)
                    return;

                m_objModel.TemplateItems = value;
                this.RaisePropertyChanged(nameof(TemplateItems));
            }
        }

        /// <summary>
        /// Works as a trigger rather than stored state. Choosing an entry applies it and then
        /// resets the index to -1, so the same entry can be chosen again. Indexes 0 to 2 hold
        /// default, save and the first separator, so only indexes above 2 apply a template.
        /// Separators are not TemplateItemControl and fail the type check.
        /// </summary>
        public int TemplateSelectedIndex
        {
            get => _templateSelectedIndex;
            set
            {
                if (value != -1)
                {
                    if (TemplateItems.Count > value)
                    {
                        if (TemplateItems[value] is TemplateItemControl box)
                        {
                            box.IsSelected = false;

                            if (value > 2)
                                ApplyTemplate(box.Content.ToString(), box.Type);

                            // Closes the dropdown by unchecking the toggle named "templateToggle"
                            // in the window that hosts the item.
                            if (Window.GetWindow(box)?.FindName("templateToggle") is ToggleButton toggle)
                                toggle.IsChecked = false;
                        }
                    }
                }

                // Always stores -1 whatever value was passed, so the bound selector shows nothing
                // selected.
                SetProperty(ref _templateSelectedIndex, -1);
            }
        }

        /// <summary>
        /// 是否濾除IV離群值
        /// </summary>
        public bool FilterIVOut
        {
            get => _filterIVOut;
            set
            {
                SetProperty(ref _filterIVOut, value);
            }
        }

        public ICommand RemoveTradingTimeCommand { get; set; }

        public ICommand AddTradingTimeCommand { get; set; }

        public ChartSettingViewModel()
        {
            this.m_objTemplateUpdatedEvent = this.m_objEventPlatformFactory.FetchEventPlatform("CustomTradingTime_Template_Updated");
            this.m_objTemplateUpdatedEvent.Subscribe(OnTemplateUpdated);
            this.m_titlePrefix = this.m_objLanguageSupport.GetString("VolatilityTrend2.TradingTime");

            // The renumbering handler is attached to this collection object only. A collection
            // assigned later through the setter does not get it.
            TradingTimes = [];
            TradingTimes.CollectionChanged += TradingTimes_CollectionChanged;

            TemplateItems = [];
            saveItem = new TemplateItemControl(TemplateItemType.None, false) { Content = m_objLanguageSupport.GetString("VolatilityTrend2.Template.Save") };
            saveItem.PreviewMouseLeftButtonDown += SaveItem_PreviewMouseLeftButtonDown;
            defaultItem = new TemplateItemControl(TemplateItemType.None, false) { Content = m_objLanguageSupport.GetString("VolatilityTrend2.Template.Default") };
            defaultItem.PreviewMouseLeftButtonDown += DefaultItem_PreviewMouseLeftButtonDown;

            RemoveTradingTimeCommand = new RelayCommand<CustomTradingTimeSettingViewModel>(RemoveTradingTime);
            // The Add button creates a row from a default TradingTimeInfo, titled by its position.
            AddTradingTimeCommand = new RelayCommand(() => AddTradingTime(objTradingTimeInfo: new TradingTimeInfo()));

            // Builds the dropdown during construction, which reads both template sources
            // immediately.
            UpdateTemplateItems();
        }

        /// <summary>
        /// Expects JSON shaped as templates[].sessions[], each session having name, checked and
        /// from/to objects with hour, minute and second. For example, a session "Day", checked,
        /// from 8:45:0 to 13:45:0 becomes "Day,True,08:45:00~13:45:00". The bool prints as "True",
        /// which bool.Parse in ApplyTemplate reads back.
        /// </summary>
        private List<string> GetChartSettingTemplate()
        {
            var str = ChartSetting.MainControl.GetTimeTemplate();
            var jObj = JsonConvert.DeserializeObject(str) as JObject;
            var jArray = jObj!.Value<JArray>("templates");
            List<string> names = [];
            foreach (var template in jArray)
            {
                string val = "";
                string templateName = template.Value<string>("name");
                var sessionArr = template.Value<JArray>("sessions");
                foreach (var session in sessionArr)
                {
                    string sessionName = session.Value<string>("name");
                    bool check = session.Value<bool>("checked");
                    var fromJObj = session.Value<JObject>("from");
                    var toJObj = session.Value<JObject>("to");

                    int h1 = fromJObj.Value<int>("hour");
                    int m1 = fromJObj.Value<int>("minute");
                    int s1 = fromJObj.Value<int>("second");

                    int h2 = toJObj.Value<int>("hour");
                    int m2 = toJObj.Value<int>("minute");
                    int s2 = toJObj.Value<int>("second");

                    var fromStr = $"{sessionName},{check},{h1:00}:{m1:00}:{s1:00}~{h2:00}:{m2:00}:{s2:00}";

                    val = $"{val}{fromStr};";
                }
                // This drops the trailing ';' from the built string. A template with an empty
                // "sessions" array keeps an empty string.
                m_objTemplateByName[templateName] = val.Length > 0 ? val.Remove(val.Length - 1) : val;
                names.Add(templateName);
            }
            return names;
        }

        /// <summary>
        /// Runs after every add, remove or clear. It renumbers Index to match the row's position
        /// and shows the Add button only on the first row and Delete on every other row, so the
        /// first row cannot be removed from the UI.
        /// </summary>
        private void TradingTimes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < TradingTimes.Count; i++)
            {
                TradingTimes[i].AddButtonVisibility = (i == 0) ? Visibility.Visible : Visibility.Hidden;
                TradingTimes[i].DeleteButtonVisibility = (i == 0) ? Visibility.Hidden : Visibility.Visible;
                TradingTimes[i].Index = i;
            }
        }

        // 系統樣本
        private void DefaultItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var parentWindow = Window.GetWindow(sender as TemplateItemControl);

            ApplyDefaultTemplate();
        }

        // 儲存
        private void SaveItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var parentWindow = Window.GetWindow(sender as TemplateItemControl);

            // The dialog receives the existing user template names.
            var confirm = TemplateConfirmWindow.NewTemplateWindow(GetTemplateNameList());
            confirm.Owner = parentWindow;
            if (confirm.ShowDialog() == true)
                SaveAsTemplate(confirm.TemplateName);
        }

        public void AddTradingTime(CustomTradingTimeSettingViewModel objCustomTradingTime)
        {
            TradingTimes.Add(objCustomTradingTime);
        }

        private void RemoveTradingTime(CustomTradingTimeSettingViewModel objCustomTradingTime)
        {
            TradingTimes.Remove(objCustomTradingTime);
        }

        /// <summary>
        /// The title is the localized prefix plus a 1-based count: a third row gets prefix + "3".
        /// Titles are not renumbered when rows are removed.
        /// </summary>
        public void AddTradingTime(TradingTimeInfo objTradingTimeInfo)
        {
            var objCustomTradingTimeSettingViewModel = new CustomTradingTimeSettingViewModel(objTradingTimeInfo);
            objCustomTradingTimeSettingViewModel.Title = $"{this.m_titlePrefix}{TradingTimes.Count + 1}";
            TradingTimes.Add(objCustomTradingTimeSettingViewModel);
        }

        /// <summary>
        /// The copy is a new instance, so it subscribes to the template event and builds its own
        /// dropdown, and it also needs Dispose. Rows are cloned through the overload that keeps
        /// their existing titles.
        /// </summary>
        public ChartSettingViewModel DeepClone()
        {
            var objChartSettingViewModel = new ChartSettingViewModel();

            foreach (var item in this.TradingTimes)
            {
                objChartSettingViewModel.AddTradingTime(item.DeepClone());
            }
            foreach (var item in this._defaultTradingTimes)
            {
                objChartSettingViewModel._defaultTradingTimes.Add(item.DeepClone());
            }
            objChartSettingViewModel.FilterIVOut = this.FilterIVOut;
            return objChartSettingViewModel;
        }

        /// <summary>
        /// Fills rows only when the list is empty, so a call made after rows exist is ignored and
        /// current edits survive.
        /// </summary>
        public void SetTimeRange(List<TradingTimeInfo> arrTimeRange)
        {
            if (TradingTimes.Count == 0)
            {
                foreach (var item in arrTimeRange)
                {
                    AddTradingTime(item);
                }
            }
        }

        /// <summary>
        /// Replaces the defaults, titling them 1 to n in list order.
        /// </summary>
        public void SetDefaultTimeRange(List<TradingTimeInfo> arrTimeRange)
        {
            _defaultTradingTimes.Clear();
            foreach (var item in arrTimeRange)
            {
                var vm = new CustomTradingTimeSettingViewModel(item)
                {
                    Title = $"{this.m_titlePrefix}{_defaultTradingTimes.Count + 1}",
                };
                _defaultTradingTimes.Add(vm);
            }
        }

        /// <summary>
        /// Adds the name to the stored name list only if it is new, then writes or overwrites that
        /// name's session string. Times here are not zero-padded, for example
        /// "Session1,True,8:45:0~13:45:0". int.Parse in ApplyTemplate accepts both padded and
        /// unpadded forms.
        /// </summary>
        private void SaveAsTemplate(string name)
        {
            var list = GetTemplateNameList();
            if (!list.Contains(name))
            {
                var newList = list.Concat([name]).ToArray();
                SetTemplateNameList(newList);
            }
            var items = TradingTimes.ToArray();
            var sessions = new List<string>();
            foreach (var item in items)
            {
                var val = $"{item.Title},{item.IsEnable},{item.StartHour}:{item.StartMinute}:{item.StartSecond}~{item.EndHour}:{item.EndMinute}:{item.EndSecond}";
                sessions.Add(val);
            }
            SetTemplate(name, String.Join(";", sessions));
            m_objTemplateUpdatedEvent?.Publish();
        }

        /// <summary>
        /// Only the stored name list changes, and the session string stored under the name stays in
        /// the file. The event is published even when the name was not listed.
        /// </summary>
        private void DeleteTemplate(string name)
        {
            var list = GetTemplateNameList();
            if (list.Contains(name))
            {
                if (list.Length == 1)
                {
                    ClearTemplateNameList();
                }
                else
                {
                    var newList = list.Where(i => i != name).ToArray();
                    SetTemplateNameList(newList);
                }
            }
            m_objTemplateUpdatedEvent?.Publish();
        }

        // apply template.
        public void ApplyDefaultTemplate()
        {
            // Clearing and refilling fires CollectionChanged, which renumbers the cloned rows.
            TradingTimes.Clear();
            TradingTimes.AddRange(_defaultTradingTimes.Select(i=>i.DeepClone()));
        }

        /// <summary>
        /// Chart items read the user store and Global items read the cache. Any other type leaves
        /// the string empty, as does a missing or blank entry, and the method returns without
        /// touching the current rows.
        /// </summary>
        public void ApplyTemplate(string name, TemplateItemType type)
        {
            string str = "";
            if (type == TemplateItemType.Chart)
            {
                str = GetTemplate(name);
            }
            else if (type == TemplateItemType.Global)
            {
                if (!m_objTemplateByName.TryGetValue(name, out str))
                    return;
            }

            if (string.IsNullOrWhiteSpace(str))
                return;

            // Runs synchronously on the UI thread. The entry "A,True,8:45:0~13:45:0" splits by ','
            // into title "A", enabled true and the time pair. That pair splits by '~' and then by
            // ':' into 8,45,0 and 13,45,0.
            Application.Current.Dispatcher.Invoke(() =>
            {
                TradingTimes.Clear();
                var vals = str.Split(';');
                foreach (var val in vals)
                {
                    var val2 = val.Split(',');
                    var mainTitle = val2[0];
                    var isEnable = bool.Parse(val2[1]);
                    var time = val2[2];
                    var time2 = time.Split('~');
                    var start = time2[0].Split(':');
                    var end = time2[1].Split(':');
                    var sHour = int.Parse(start[0]);
                    var sMin = int.Parse(start[1]);
                    var sSec = int.Parse(start[2]);
                    var eHour = int.Parse(end[0]);
                    var eMin = int.Parse(end[1]);
                    var eSec = int.Parse(end[2]);

                    var a = new CustomTradingTimeSettingViewModel()
                    {
                        StartHour = sHour,
                        StartMinute = sMin,
                        StartSecond = sSec,
                        EndHour = eHour,
                        EndMinute = eMin,
                        EndSecond = eSec,
                        Title = mainTitle,
                        IsEnable = isEnable,
                    };
                    TradingTimes.Add(a);
                }
            });
        }

        /// <summary>
        /// Uses enabled rows only and keeps hours and minutes, dropping seconds. For example,
        /// enabled rows 8:45–13:45 and 15:00–5:00 give "08:45~13:45;15:00~05:00". When no row is
        /// enabled, the result is an empty string.
        /// </summary>
        private string GetSessionHelper(List<CustomTradingTimeSettingViewModel> tradingTimes)
        {
            string val = "";
            foreach (var item in tradingTimes)
            {
                if (item.IsEnable)
                    val += $"{item.StartHour:00}:{item.StartMinute:00}~{item.EndHour:00}:{item.EndMinute:00};";
            }

            if (string.IsNullOrEmpty(val))
                return val;

            return val.Remove(val.Length - 1);
        }

        public string GetDefaultSession()
        {
            return GetSessionHelper(_defaultTradingTimes);
        }

        public string GetSession()
        {
            // Copies to a list to fit the helper's parameter type.
            return GetSessionHelper(TradingTimes.ToList());
        }

        private void SetTemplate(string name, string value)
        {
            Util.WriteString("CustomTradingTime_Template", name, value, GlobalDefine.USER_SETTING_PATH);
        }

        private string GetTemplate(string name)
        {
            return Util.ReadString("CustomTradingTime_Template", name, "", GlobalDefine.USER_SETTING_PATH);
        }

        /// <summary>
        /// A null array writes nothing, and an empty array writes an empty list string.
        /// </summary>
        private void SetTemplateNameList(string[] names)
        {
            if (names == null)
                return;

            string newNames;
            if (names.Length == 0)
            {
                newNames = "";
            }
            else
            {
                newNames = string.Join(",", names);
            }
            Util.WriteString("CustomTradingTime_Template", "Template_Name_List", newNames, GlobalDefine.USER_SETTING_PATH);
        }

        /// <summary>
        /// A blank stored value yields an empty array. Otherwise the names are split by ',' without
        /// trimming.
        /// </summary>
        private string[] GetTemplateNameList()
        {
            var strNames = Util.ReadString("CustomTradingTime_Template", "Template_Name_List", "", GlobalDefine.USER_SETTING_PATH);

            if (string.IsNullOrWhiteSpace(strNames))
                return [];

            var names = strNames.Split(',');

            return names;
        }

        private void ClearTemplateNameList()
        {
            Util.WriteString("CustomTradingTime_Template", "Template_Name_List", "", GlobalDefine.USER_SETTING_PATH);
        }

        /// <summary>
        /// Only items created with showDeleteButton get the delete handler. The confirm dialog
        /// shows the captured name, and the deletion uses the item's current content.
        /// </summary>
        private TemplateItemControl AddTemplateItem(string name, TemplateItemType type, bool showDeleteButton)
        {
            var item = new TemplateItemControl(type, showDeleteButton) { Content = name };
            if (showDeleteButton)
            {
                item.DeleteButtonClick += () => {
                    var parentWindow = Window.GetWindow(item);

                    var confirm = TemplateConfirmWindow.DeleteTemplateWindow(name);
                    confirm.Owner = parentWindow;
                    confirm.ShowDialog();
                    if (confirm.DialogResult == true)
                        DeleteTemplate(item.Content.ToString());
                };
            }
            TemplateItems.Add(item);
            return item;
        }

        /// <summary>
        /// The event payload is ignored, and every update rebuilds the whole dropdown.
        /// </summary>
        private void OnTemplateUpdated(object obj)
        {
            UpdateTemplateItems();
        }

        public void Dispose()
        {
            this.m_objTemplateUpdatedEvent?.Unsubscribe(OnTemplateUpdated);
        }

        /// <summary>
        /// Both sources are read before dispatching, outside the try block, so their exceptions
        /// reach the caller. The resulting order is default, save, then a separator and global
        /// items, then a separator and user items. Empty groups add no separator.
        /// </summary>
        void UpdateTemplateItems()
        {
            var nameList = GetTemplateNameList();
            var chartSettingNameList = GetChartSettingTemplate();
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Any exception while rebuilding is swallowed, which leaves whatever items were
                // added up to that point.
                try
                {
                    TemplateItems.Clear();

                    // add template item - default
                    TemplateItems.Add(defaultItem);

                    // add template item - save
                    TemplateItems.Add(saveItem);

                    // add chart setting templates
                    if (chartSettingNameList.Count > 0)
                    {
                        TemplateItems.Add(new Separator());
                        foreach (var item in chartSettingNameList)
                        {
                            AddTemplateItem(item, TemplateItemType.Global, false);
                        }
                    }

                    // add custom templates
                    if (nameList.Length > 0)
                    {
                        TemplateItems.Add(new Separator());
                        foreach (var item in nameList)
                        {
                            var img = AddTemplateItem(item, TemplateItemType.Chart, true);
                        }
                    }
                }
                catch { }
            });
        }
    }
}
