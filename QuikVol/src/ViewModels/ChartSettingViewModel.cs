/*
 * Holds the editable state of a chart's settings dialog: a list of trading-time sessions,
 * price-label options, an IV filter flag and a menu of session templates. Templates come from two
 * sources. Global ones are parsed from the JSON returned by
 * ChartSetting.MainControl.GetTimeTemplate and cached by name. User ones are stored as strings in
 * the user settings file under the "CustomTradingTime_Template" section, next to a comma-joined
 * list of their names. Both kinds are encoded as "title,enabled,H:M:S~H:M:S" entries joined by
 * ';', which ApplyTemplate parses back into TradingTimes. Saving or deleting a user template
 * publishes a shared event, and each instance, subscribed in its constructor, then rebuilds its
 * template menu.
 */
using M2UIControl.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Culture;
using QuikVol.Enums;
using QuikVol.Models;
using QuikVol.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace QuikVol.ViewModels
{
    internal class ChartSettingViewModel : BindableBase
    {
        private readonly ILanguageSupport LanguageSupport = QuikVolModule.LanguageSupport;
        private readonly Puzzle.Interfaces.Infrastructure.IEventPlatformFactory EventPlatformFactory = QuikVolModule.EventPlatformFactory;
        /// <summary>
        /// Shared event fetched by name in the constructor. It is published after a user template
        /// is saved or deleted and handled by OnTemplateUpdated.
        /// </summary>
        private readonly Puzzle.Interfaces.Infrastructure.IEventPlatform TemplateUpdatedEvent;
        /// <summary>
        /// Maps a global template name to its encoded session string. GetChartSettingTemplate
        /// refills it, and ApplyTemplate reads it for Global items. If two templates share a name,
        /// the later one's sessions win.
        /// </summary>
        private readonly Dictionary<string, string> m_objTemplateByName = new Dictionary<string, string>();
        /// <summary>
        /// Localized prefix for generated session titles; the row number is appended to it, so the
        /// third row gets the prefix followed by 3.
        /// </summary>
        string m_titlePrefix;
        public SpecifyClosingTimeViewModel SpecifyClosingTimeViewModel { get; set; }
        private ObservableCollection<CustomTradingTime> _tradingTimes;
        public ObservableCollection<CustomTradingTime> TradingTimes
        {
            get { return _tradingTimes; }
            set
            {
                if (_tradingTimes != value)
                {
                    _tradingTimes = value;
                    this.RaisePropertyChanged("TradingTimes");
                }
            }
        }

        /// <summary>
        /// Sessions restored by ApplyDefaultTemplate. They are filled only through
        /// SetDefaultTimeRange and copied item by item in DeepClone.
        /// </summary>
        private List<CustomTradingTime> _defaultTradingTimes = new List<CustomTradingTime>();
        /// <summary>
        /// Menu entries in a fixed order: the default item, the save item, then optionally a
        /// separator with the global templates, then optionally a separator with the user
        /// templates.
        /// </summary>
        private ObservableCollection<Control> _templateItems;
        public ObservableCollection<Control> TemplateItems
        {
            get => _templateItems;
            set => SetProperty(ref _templateItems, value);
        }
        private bool _showPriceLabel;
        public bool ShowPriceLabel
        {
            get => _showPriceLabel;
            set => SetProperty(ref _showPriceLabel, value);
        }
        private int _priceLabelDisplayType;
        public int PriceLabelDisplayType
        {
            get => _priceLabelDisplayType;
            set => SetProperty(ref _priceLabelDisplayType, value);
        }
        private int _settingSelectedIndex;
        public int SettingSelectedIndex
        {
            get => _settingSelectedIndex;
            set => SetProperty(ref _settingSelectedIndex, value);
        }
        private int _templateSelectedIndex = -1;
        public int TemplateSelectedIndex
        {
            get => _templateSelectedIndex;
            // The setter acts as a trigger rather than a store: it applies the picked entry and
            // then always resets to -1, so picking the same entry again still raises a change.
            // Index 0 (default) and index 1 (save) are left to their mouse handlers, and index 2
            // is always a separator, so only indexes above 2 apply a template.
            set
            {
                if (value != -1 && TemplateItems.Count > value)
                {
                    if (TemplateItems[value] is TemplateItemControl item)
                    {
                        item.IsSelected = false;
                        if (value > 2)
                        {
                            ApplyTemplate(item.Content.ToString(), item.Type);
                        }
                        // Closes the template drop-down by unchecking the window's toggle button
                        // named "templateToggle", when the item is hosted in a window that has
                        // one.
                        if (Window.GetWindow(item)?.FindName("templateToggle") is System.Windows.Controls.Primitives.ToggleButton btn)
                        {
                            btn.IsChecked = false;
                        }
                    }
                }
                SetProperty(ref _templateSelectedIndex, -1);
            }
        }

        private bool _filterIVOut;
        public bool FilterIVOut
        {
            get => _filterIVOut;
            set => SetProperty(ref _filterIVOut, value);
        }
        private bool _showFilterSetting;
        public bool ShowFilterSetting
        {
            get => _showFilterSetting;
            set
            {
                // ShowFilterSetting can become true only while the global BDMode setting is 1; any
                // other mode forces it to false.
                value &= QuikVolModule.GobalSetting.BDMode == 1;
                SetProperty(ref _showFilterSetting, value);
            }
        }

        public System.Windows.Input.ICommand RemoveTradingTimeCommand { get; set; }
        public System.Windows.Input.ICommand AddTradingTimeCommand { get; set; }

        public ChartSettingViewModel()
        {
            // The subscription lives as long as the event platform keeps it, so each constructed
            // instance, clones included, is refreshed on template changes.
            TemplateUpdatedEvent = EventPlatformFactory.FetchEventPlatform("CustomTradingTime_Template_Updated");
            TemplateUpdatedEvent.Subscribe(OnTemplateUpdated);
            m_titlePrefix = LanguageSupport.GetString("QuikVol.TradingTime");
            TradingTimes = new ObservableCollection<CustomTradingTime>();
            TradingTimes.CollectionChanged += TradingTimes_CollectionChanged;
            TemplateItems = new ObservableCollection<Control>();
            ShowPriceLabel = true;
            SpecifyClosingTimeViewModel = new SpecifyClosingTimeViewModel();
            saveItem = new TemplateItemControl(TemplateItemType.None, false)
            {
                Content = LanguageSupport.GetString("QuikVol.Template.Save"),
            };
            saveItem.PreviewMouseLeftButtonDown += SaveItem_PreviewMouseLeftButtonDown;
            defaultItem = new TemplateItemControl(TemplateItemType.None, false)
            {
                Content = LanguageSupport.GetString("QuikVol.Template.Default"),
            };
            defaultItem.PreviewMouseLeftButtonDown += DefaultItem_PreviewMouseLeftButtonDown;
            RemoveTradingTimeCommand = new RelayCommand<CustomTradingTime>(RemoveTradingTime);
            AddTradingTimeCommand = new Puzzle.Predefine.Command.RelayCommand(() => { AddTradingTime(new TradingTimeInfo()); });
            // Runs last because it places defaultItem and saveItem, created above, at the top of
            // the menu.
            UpdateTemplateItems();
        }

        /// <summary>
        /// Reads the shape
        /// {"templates":[{"name","sessions":[{"name","checked","from":{hour,minute,second},"to":{...}}]}]}
        /// and converts each template into the same encoding that user templates use. Each result
        /// is cached in m_objTemplateByName, and the names are returned in order. For example, a
        /// checked session "A" from 8:45:00 to 13:45:00 becomes "A,True,08:45:00~13:45:00".
        /// </summary>
        private List<string> GetChartSettingTemplate()
        {
            List<string> result = new List<string>();
            JObject json = JsonConvert.DeserializeObject(ChartSetting.MainControl.GetTimeTemplate()) as JObject;
            JArray templates = json.Value<JArray>("templates");
            foreach (JToken template in templates)
            {
                string timeString = "";
                string name = template.Value<string>("name");
                JArray sessions = template.Value<JArray>("sessions");
                foreach (JToken session in sessions)
                {
                    string sessionName = session.Value<string>("name");
                    bool isEnabled = session.Value<bool>("checked");
                    JObject from = session.Value<JObject>("from");
                    JObject to = session.Value<JObject>("to");
                    int startHour = from.Value<int>("hour");
                    int startMinute = from.Value<int>("minute");
                    int startSecond = from.Value<int>("second");
                    int endHour = to.Value<int>("hour");
                    int endMinute = to.Value<int>("minute");
                    int endSecond = to.Value<int>("second");
                    var time = $"{sessionName},{isEnabled},{startHour:00}:{startMinute:00}:{startSecond:00}~{endHour:00}:{endMinute:00}:{endSecond:00}";
                    timeString += time + ";";
                }
                // Drops the trailing ';'. A template with no sessions leaves an empty string, which
                // is stored as it is.
                m_objTemplateByName[name] = timeString.Length > 0 ? timeString.Remove(timeString.Length - 1) : timeString;
                result.Add(name);
            }
            return result;
        }

        /// <summary>
        /// Renumbers every row on each change so that Index matches position. Only row 0 shows the
        /// add button and only later rows show delete, so the first row has no delete button. Three
        /// rows get Index 0, 1 and 2, with add on row 0 and delete on rows 1 and 2.
        /// </summary>
        private void TradingTimes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < TradingTimes.Count; i++)
            {
                TradingTimes[i].AddButtonVisibility = i == 0 ? Visibility.Visible : Visibility.Hidden;
                TradingTimes[i].DeleteButtonVisibility = i != 0 ? Visibility.Visible : Visibility.Hidden;
                TradingTimes[i].Index = i;
            }
        }
        private void DefaultItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var curWindow = Window.GetWindow(sender as TemplateItemControl);
            ApplyDefaultTemplate();
        }
        /// <summary>
        /// Asks for a name in a modal dialog owned by the current window, passing it the existing
        /// names. Only a true dialog result saves.
        /// </summary>
        private void SaveItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var curWindow = Window.GetWindow(sender as TemplateItemControl);
            var window = Views.TemplateConfirmWindow.NewTemplateWindow(GetTemplateNameList());
            window.Owner = curWindow;
            if (window.ShowDialog().GetValueOrDefault())
            {
                var name = window.TemplateName;
                SaveAsTemplate(name);
            }
        }
        /// <summary>
        /// Adds the row with whatever title it already carries, unlike the TradingTimeInfo
        /// overload, which generates one.
        /// </summary>
        public void AddTradingTime(CustomTradingTime objCustomTradingTime)
        {
            this.TradingTimes.Add(objCustomTradingTime);
        }
        private void RemoveTradingTime(CustomTradingTime objCustomTradingTime)
        {
            this.TradingTimes.Remove(objCustomTradingTime);
        }

        /// <summary>
        /// The title uses the count before adding, plus one; two existing rows give the prefix
        /// followed by 3. Titles are not renumbered when rows are removed.
        /// </summary>
        public void AddTradingTime(TradingTimeInfo objTradingTimeInfo)
        {
            CustomTradingTime objCustomTradingTime = new CustomTradingTime(objTradingTimeInfo);
            objCustomTradingTime.Title = m_titlePrefix + (this.TradingTimes.Count + 1);
            this.TradingTimes.Add(objCustomTradingTime);
        }
        /// <summary>
        /// Builds a fresh instance, which subscribes to the template event and builds its own menu,
        /// and copies the sessions and defaults as deep clones, so edits to the copy don't reach
        /// this one. The price-label values are written to backing fields directly and raise no
        /// change notifications. ShowFilterSetting goes through its setter, so the BDMode check is
        /// applied again.
        /// </summary>
        public ChartSettingViewModel DeepClone()
        {
            ChartSettingViewModel objCloneObject = new ChartSettingViewModel();
            objCloneObject._defaultTradingTimes.Clear();

            foreach (CustomTradingTime objCustomTradingTime in this.TradingTimes)
                objCloneObject.AddTradingTime(objCustomTradingTime.DeepClone());
            foreach (CustomTradingTime objCustomTradingTime in this._defaultTradingTimes)
                objCloneObject._defaultTradingTimes.Add(objCustomTradingTime.DeepClone());
            objCloneObject._priceLabelDisplayType = this.PriceLabelDisplayType;
            objCloneObject._showPriceLabel = this.ShowPriceLabel;
            objCloneObject._templateSelectedIndex = this.TemplateSelectedIndex;
            objCloneObject.SpecifyClosingTimeViewModel = this.SpecifyClosingTimeViewModel.Clone() as SpecifyClosingTimeViewModel;
            objCloneObject.FilterIVOut = FilterIVOut;
            objCloneObject.ShowFilterSetting = _showFilterSetting;
            return objCloneObject;
        }
        /// <summary>
        /// Seeds the list only when it is empty, so sessions already loaded or edited are kept.
        /// </summary>
        public void SetTimeRange(List<TradingTimeInfo> arrTimeRange)
        {
            if (this.TradingTimes.Count == 0)
            {
                foreach (TradingTimeInfo objTradingTimeInfo in arrTimeRange)
                    AddTradingTime(objTradingTimeInfo);
            }
        }
        /// <summary>
        /// Replaces the defaults outright and numbers their titles from 1.
        /// </summary>
        public void SetDefaultTimeRange(List<TradingTimeInfo> arrTimeRange)
        {
            _defaultTradingTimes.Clear();
            foreach (TradingTimeInfo objTradingTimeInfo in arrTimeRange)
            {
                CustomTradingTime objCustomTradingTime = new CustomTradingTime(objTradingTimeInfo);
                objCustomTradingTime.Title = m_titlePrefix + (_defaultTradingTimes.Count + 1);
                _defaultTradingTimes.Add(objCustomTradingTime);
            }
        }
        /// <summary>
        /// Adds the name to the stored list only if it is new; an existing name keeps its position
        /// and has its value overwritten. Fields are written without zero padding, for example
        /// "Session1,True,9:0:0~11:30:0", which int.Parse in ApplyTemplate still reads.
        /// </summary>
        private void SaveAsTemplate(string name)
        {
            var ary = GetTemplateNameList();
            if (!ary.Contains(name))
                SetTemplateNameList(ary.Concat(new string[] { name }).ToArray());

            List<string> arr = new List<string>();
            foreach (var item in TradingTimes.ToArray())
            {
                string args = $"{item.Title},{item.IsEnable},{ item.StartHour}:{item.StartMinute}:{ item.StartSecond}~{item.EndHour}:{item.EndMinute}:{item.EndSecond}";
                arr.Add(args);
            }
            SetTemplate(name, string.Join(";", arr));
            TemplateUpdatedEvent?.Publish();
        }
        /// <summary>
        /// Drops the name from the stored list, clearing the list entirely when it was the only
        /// entry. The session string stored under that name stays in the file. The event is
        /// published even when the name was not listed.
        /// </summary>
        private void DeleteTemplate(string name)
        {
            var ary = GetTemplateNameList();
            if (ary.Contains(name))
            {
                if (ary.Length == 1)
                    ClearTemplateNameList();
                else
                {
                    var result = ary.Where(i => i != name).ToArray();
                    SetTemplateNameList(result);
                }
            }
            TemplateUpdatedEvent?.Publish();
        }
        /// <summary>
        /// Deep clones the defaults so that later edits to TradingTimes leave them unchanged.
        /// </summary>
        public void ApplyDefaultTemplate()
        {
            TradingTimes.Clear();
            TradingTimes.AddRange(_defaultTradingTimes.Select(i => i.DeepClone()));
        }
        /// <summary>
        /// Chart items read the stored user template, which is an empty string when missing. Global
        /// items come from the cache, and an unknown name returns before TradingTimes is touched.
        /// Each ';' entry is split on ',' into title, enabled flag and range, and the range is
        /// split at '~' and then at ':' into hours, minutes and seconds.
        /// </summary>
        public void ApplyTemplate(string name, TemplateItemType type)
        {
            string proper = "";
            if (type == TemplateItemType.Chart)
                proper = GetTemplate(name);
            else if (type == TemplateItemType.Global)
            {
                if (!m_objTemplateByName.TryGetValue(name, out proper))
                    return;
            }
            TradingTimes.Clear();
            var i = proper.Split(';');
            foreach (var item in i)
            {
                var config = item.Split(',');
                var tradingTimeName = config[0];
                var tradingTimeIsChecked = bool.Parse(config[1]);
                var tradingTimeTimestring = config[2].Split('~');
                var tradingTimeStartTimestring = tradingTimeTimestring[0].Split(':');
                var tradingTimeEndTimestring = tradingTimeTimestring[1].Split(':');
                CustomTradingTime tradingTime = new CustomTradingTime(int.Parse(tradingTimeStartTimestring[0]), int.Parse(tradingTimeStartTimestring[1]), int.Parse(tradingTimeStartTimestring[2]),
                                                                        int.Parse(tradingTimeEndTimestring[0]), int.Parse(tradingTimeEndTimestring[1]), int.Parse(tradingTimeEndTimestring[2]))
                                                                        { Title = tradingTimeName, IsEnable = tradingTimeIsChecked };
                TradingTimes.Add(tradingTime);
            }
        }
        private void SetTemplate(string name, string value)
        {
            Util.WriteString("CustomTradingTime_Template", name, value, GlobalDefine.USER_SETTING_PATH, "utf-8");
        }
        private string GetTemplate(string name)
        {
            return Util.ReadString("CustomTradingTime_Template", name, "", GlobalDefine.USER_SETTING_PATH, "utf-8");
        }
        /// <summary>
        /// A null array is ignored, and an empty array writes an empty string.
        /// </summary>
        private void SetTemplateNameList(string[] names)
        {
            if (names == null)
                return;
            var proper = names.Length == 0 ? "" : string.Join(",", names);
            Util.WriteString("CustomTradingTime_Template", "Template_Name_List", proper, GlobalDefine.USER_SETTING_PATH, "utf-8");
        }
        /// <summary>
        /// A blank or whitespace value gives an empty array; anything else is split on ','.
        /// </summary>
        private string[] GetTemplateNameList()
        {
            var res = Util.ReadString("CustomTradingTime_Template", "Template_Name_List", "", GlobalDefine.USER_SETTING_PATH, "utf-8");
            if (string.IsNullOrWhiteSpace(res))
                return new string[] { };
            else
                return res.Split(',');
        }

        private void ClearTemplateNameList()
        {
            Util.WriteString("CustomTradingTime_Template", "Template_Name_List", "", GlobalDefine.USER_SETTING_PATH, "utf-8");
        }
        TemplateItemControl saveItem;
        TemplateItemControl defaultItem;
        /// <summary>
        /// Creates a menu entry and appends it to TemplateItems. Only user templates get a delete
        /// button, which asks for confirmation in a modal dialog and then deletes by the item's
        /// content. That publishes the event and rebuilds this menu.
        /// </summary>
        private TemplateItemControl AddTemplateItem(string name, TemplateItemType type, bool showDeleteButton)
        {
            var item = new TemplateItemControl(type, showDeleteButton) { Content = name };
            if (showDeleteButton)
                item.DeleteButtonClick += () =>
                {
                    var curWindow = Window.GetWindow(item);
                    var window = Views.TemplateConfirmWindow.DeleteTemplateWindow(name);
                    window.Owner = curWindow;
                    window.ShowDialog();
                    if (window.DialogResult.GetValueOrDefault())
                    {
                        DeleteTemplate(item.Content.ToString());
                    }
                };
            TemplateItems.Add(item);
            return item;
        }
        private void OnTemplateUpdated(object obj)
        {
            UpdateTemplateItems();
        }

        /// <summary>
        /// Reads both name sources on the calling thread, then rebuilds the menu through the
        /// application dispatcher. Any exception during the rebuild is swallowed, leaving the menu
        /// as far as it got.
        /// </summary>
        private void UpdateTemplateItems()
        {
            string[] nameList = GetTemplateNameList();
            List<string> chartSettingNameList = GetChartSettingTemplate();
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    TemplateItems.Clear();
                    TemplateItems.Add(defaultItem);
                    TemplateItems.Add(saveItem);
                    // Each group gets a leading separator only when it has entries, so the list
                    // shape matches the index rule in TemplateSelectedIndex.
                    if (chartSettingNameList.Count > 0)
                    {
                        TemplateItems.Add(new System.Windows.Controls.Separator());
                        foreach (string name in chartSettingNameList)
                        {
                            AddTemplateItem(name, TemplateItemType.Global, false);
                        }
                    }
                    if (nameList.Length > 0)
                    {
                        TemplateItems.Add(new System.Windows.Controls.Separator());
                        foreach (string name in nameList)
                        {
                            AddTemplateItem(name, TemplateItemType.Chart, true);
                        }
                    }
                }
                catch
                {;}
            });
        }

        /// <summary>
        /// Uses only enabled rows and drops seconds. For example, enabled rows 9:00-11:30 and
        /// 13:00-15:00 give "09:00~11:30;13:00~15:00". If no row is enabled, the result is an empty
        /// string.
        /// </summary>
        private string GetSessionHelper(List<CustomTradingTime> tradingTimes)
        {
            string result = "";
            foreach (CustomTradingTime time in tradingTimes)
            {
                if (time.IsEnable)
                {
                    result += string.Format("{0:00}:{1:00}~{2:00}:{3:00};", time.StartHour, time.StartMinute, time.EndHour, time.EndMinute);
                }
            }
            if (string.IsNullOrEmpty(result))
                return result;
            return result.Remove(result.Length - 1);
        }
        public string GetDefaultSession()
        {
            return GetSessionHelper(this._defaultTradingTimes);
        }
        public string GetSession()
        {
            return GetSessionHelper(this.TradingTimes.ToList());
        }

    }
}
