/*
 * Holds the editable list of trading-time sessions for a chart and a menu of named templates that
 * can be applied to it. TradingTimes is re-indexed after every change. Templates come from two
 * places: "chart" templates, stored as strings in the user settings file along with a comma-joined
 * name list, and "global" templates, parsed from the JSON that MainControl.GetTimeTemplate returns
 * and cached by name. UpdateTemplateItems rebuilds the menu at construction and whenever the
 * shared template-updated event is published, which saving and deleting both do. A stored template
 * is a ";"-joined list of "title,enabled,H:M:S~H:M:S" sessions, and ApplyTemplate turns it back
 * into rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using ChartSetting;
using IntercommoditySpread.Enums;
using IntercommoditySpread.Utilities;
using IntercommoditySpread.Views;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using IntercommoditySpread.Models;
using M2UIControl.Models;

namespace IntercommoditySpread.ViewModels
{
    internal class ChartSettingViewModel : BindableBase
    {
        private ObservableCollection<CustomTradingTime> _tradingTimes;
        public ObservableCollection<CustomTradingTime> TradingTimes
        {
            get => _tradingTimes;
            set
            {
                if (_tradingTimes != value)
                {
                    _tradingTimes = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds TemplateItemControl entries and Separator controls. defaultItem sits at index 0
        /// and saveItem at index 1 after every rebuild.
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

        /// <summary>
        /// Starts at -1, and the setter always stores -1 again, so the bound selector never keeps a
        /// selection and the same entry can be picked twice in a row.
        /// </summary>
        private int _templateSelectedIndex = -1;
        public int TemplateSelectedIndex
        {
            get => _templateSelectedIndex;
            set
            {
                // A Separator at the chosen index fails the type check below, so picking one only
                // resets the index.
                if (value != -1 && TemplateItems.Count > value)
                {
                    if (TemplateItems[value] is TemplateItemControl item)
                    {
                        item.IsSelected = false;

                        // Indexes 0 and 1 are the default and save entries, which act through
                        // their own mouse handlers, and index 2 is a separator whenever any
                        // template exists. Only later entries apply a template.
                        if (value > 2)
                        {
                            ApplyTemplate(item.Content.ToString(), item.Type);
                        }

                        // Closes the template popup by unchecking the toggle named
                        // "templateToggle" in the hosting window, when the window has one.
                        var window = Window.GetWindow(item);
                        if (window?.FindName("templateToggle") is ToggleButton toggle)
                        {
                            toggle.IsChecked = false;
                        }
                    }
                }

                SetProperty(ref _templateSelectedIndex, -1);
            }
        }

        public ICommand RemoveTradingTimeCommand { get; set; }
        public ICommand AddTradingTimeCommand { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so these are ready when the
        /// constructor fetches the event and the title prefix.
        /// </summary>
        private readonly ILanguageSupport LanguageSupport = IntercommoditySpreadModule.LanguageSupport;
        private readonly IEventPlatformFactory EventPlatformFactory = IntercommoditySpreadModule.EventPlatformFactory;

        /// <summary>
        /// Maps a global template name to its ";"-joined session string. GetChartSettingTemplate
        /// fills it and ApplyTemplate reads it for Global entries.
        /// </summary>
        private readonly Dictionary<string, string> m_objTemplateByName = new Dictionary<string, string>();
        private readonly IEventPlatform TemplateUpdatedEvent;
        private readonly string m_titlePrefix;

        public ChartSettingViewModel()
        {
            // The event is looked up by name, and each subscribed instance rebuilds its menu
            // through OnTemplateUpdated when an update is published.
            TemplateUpdatedEvent = EventPlatformFactory.FetchEventPlatform("CustomTradingTime_Template_Updated");
            TemplateUpdatedEvent.Subscribe(OnTemplateUpdated);

            m_titlePrefix = LanguageSupport.GetString("IntercommoditySpread.TradingTime");

            TradingTimes = new ObservableCollection<CustomTradingTime>();
            TradingTimes.CollectionChanged += TradingTimes_CollectionChanged;

            TemplateItems = new ObservableCollection<Control>();
            ShowPriceLabel = true;

            // The save and default entries are built once and re-added on each menu rebuild. They
            // act on mouse down, not through TemplateSelectedIndex.
            saveItem = new TemplateItemControl(TemplateItemType.None, false)
            {
                Content = LanguageSupport.GetString("IntercommoditySpread.Template.Save")
            };
            saveItem.PreviewMouseLeftButtonDown += SaveItem_PreviewMouseLeftButtonDown;

            defaultItem = new TemplateItemControl(TemplateItemType.None, false)
            {
                Content = LanguageSupport.GetString("IntercommoditySpread.Template.Default")
            };
            defaultItem.PreviewMouseLeftButtonDown += DefaultItem_PreviewMouseLeftButtonDown;

            TemplateItems.Add(defaultItem);
            TemplateItems.Add(saveItem);

            RemoveTradingTimeCommand = new RelayCommand<CustomTradingTime>(RemoveTradingTime);
            AddTradingTimeCommand = new RelayCommand(() =>
            {
                AddTradingTime(new TradingTimeInfo());
            });

            // Clears the two entries just added and adds them again, followed by any template
            // entries.
            UpdateTemplateItems();
        }

        /// <summary>
        /// Parses each JSON template and caches its sessions as one string. For example, a session
        /// named Day, checked, running from 8:45:0 to 13:45:0 becomes "Day,True,08:45:00~13:45:00".
        /// Names are returned in JSON order, and a repeated name overwrites the cached value but
        /// appears twice in the list.
        /// </summary>
        private List<string> GetChartSettingTemplate()
        {
            var settingStr = MainControl.GetTimeTemplate();
            var setting = (JsonConvert.DeserializeObject(settingStr) as JObject);
            var templates = setting.Value<JArray>("templates");
            var list = new List<string>();
            foreach (var item in templates)
            {
                var value = "";
                var name = item.Value<string>("name");
                foreach (var session in item.Value<JArray>("sessions"))
                {
                    var sessionName = session.Value<string>("name");
                    var isEnable = session.Value<bool>("checked");
                    var from = session.Value<JObject>("from");
                    var to = session.Value<JObject>("to");
                    var h1 = from.Value<int>("hour");
                    var m1 = from.Value<int>("minute");
                    var s1 = from.Value<int>("second");
                    var h2 = to.Value<int>("hour");
                    var m2 = to.Value<int>("minute");
                    var s2 = to.Value<int>("second");
                    var sessionStr = string.Format("{0},{1},{2:00}:{3:00}:{4:00}~{5:00}:{6:00}:{7:00}", sessionName, isEnable, h1, m1, s1, h2, m2, s2);
                    value += sessionStr + ";";
                }

                // Each session string ends with ";", and the last one is trimmed here. A template
                // with an empty "sessions" array leaves value empty, and it is stored as is.
                m_objTemplateByName[name] = value.Length > 0 ? value.Remove(value.Length - 1) : value;
                list.Add(name);
            }

            return list;
        }

        /// <summary>
        /// Runs after any add, remove or clear. With three rows, row 0 shows only the add button
        /// and rows 1 and 2 show only the delete button, so the first row can't be removed from the
        /// row buttons. Index is rewritten to 0, 1 and 2.
        /// </summary>
        private void TradingTimes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < TradingTimes.Count; i++)
            {
                TradingTimes[i].AddButtonVisibility = i == 0 ? Visibility.Visible : Visibility.Hidden;
                TradingTimes[i].DeleteButtonVisibility = i != 0 ? Visibility.Visible : Visibility.Hidden;

                TradingTimes[i].Index = i;
            }
        }

        private void DefaultItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var window = Window.GetWindow(sender as TemplateItemControl);

            ApplyDefaultTemplate();
        }

        /// <summary>
        /// The dialog receives the existing chart template names and returns the chosen name only
        /// when it closes with true.
        /// </summary>
        private void SaveItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var window = Window.GetWindow(sender as TemplateItemControl);

            var w = TemplateConfirmWindow.NewTemplateWindow(GetTemplateNameList());
            w.Owner = window;
            if (w.ShowDialog() == true)
            {
                SaveAsTemplate(w.TemplateName);
            }
        }

        public void AddTradingTime(CustomTradingTime objCustomTradingTime)
        {
            TradingTimes.Add(objCustomTradingTime);
        }

        /// <summary>
        /// The title number is the row count before adding. With two rows present the new row gets
        /// the prefix plus "3". Titles are not renumbered when rows are removed.
        /// </summary>
        public void AddTradingTime(TradingTimeInfo objTradingTimeInfo)
        {
            var t = new CustomTradingTime(objTradingTimeInfo);
            t.Title = $"{m_titlePrefix}{TradingTimes.Count + 1}";

            TradingTimes.Add(t);
        }

        private void RemoveTradingTime(CustomTradingTime objCustomTradingTime)
        {
            TradingTimes.Remove(objCustomTradingTime);
        }

        private List<CustomTradingTime> _defaultTradingTimes = new List<CustomTradingTime>();
        /// <summary>
        /// The new instance runs the full constructor, so it subscribes to the update event and
        /// rebuilds its own menu. Rows and defaults are cloned item by item, and cloned rows keep
        /// their titles. Private fields are written directly, so no change notifications are raised
        /// on the copy.
        /// </summary>
        public ChartSettingViewModel DeepClone()
        {
            var vm = new ChartSettingViewModel();

            vm._defaultTradingTimes.Clear();
            foreach (var item in TradingTimes)
            {
                vm.AddTradingTime(item.DeepClone());
            }
            foreach (var item in _defaultTradingTimes)
            {
                vm._defaultTradingTimes.Add(item.DeepClone());
            }

            vm._priceLabelDisplayType = this.PriceLabelDisplayType;
            vm._showPriceLabel = this.ShowPriceLabel;
            vm._templateSelectedIndex = this.TemplateSelectedIndex;

            return vm;
        }

        /// <summary>
        /// Fills the rows only when the list is empty. Otherwise the call changes nothing.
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
        /// Replaces the defaults that ApplyDefaultTemplate restores. Titles are numbered 1 to n
        /// here, separately from TradingTimes.
        /// </summary>
        public void SetDefaultTimeRange(List<TradingTimeInfo> arrTimeRange)
        {
            _defaultTradingTimes.Clear();
            foreach (var item in arrTimeRange)
            {
                var t = new CustomTradingTime(item);
                t.Title = $"{m_titlePrefix}{_defaultTradingTimes.Count + 1}";

                _defaultTradingTimes.Add(t);
            }
        }

        /// <summary>
        /// A new name is appended to the name list, and an existing name keeps its place while its
        /// value is overwritten. Times are written without padding, for example
        /// "Session1,True,8:45:0~13:45:0", which ApplyTemplate still parses with int.Parse.
        /// </summary>
        private void SaveAsTemplate(string name)
        {
            var currentTemplateNames = GetTemplateNameList();
            if (!currentTemplateNames.Contains(name))
            {
                var newNameList = currentTemplateNames.Concat(new string[] { name }).ToArray();
                SetTemplateNameList(newNameList);
            }

            var value = new List<string>();
            foreach (var item in TradingTimes.ToArray())
            {
                var s = $"{item.Title},{item.IsEnable},{item.StartHour}:{item.StartMinute}:{item.StartSecond}~{item.EndHour}:{item.EndMinute}:{item.EndSecond}";
                value.Add(s);
            }
            SetTemplate(name, String.Join(";", value));

            // Publishing lets subscribers rebuild their menus so the new name shows up.
            TemplateUpdatedEvent?.Publish();
        }
        /// <summary>
        /// Removing the last remaining name writes an empty list. A name that isn't in the list
        /// changes nothing, but the update is still published.
        /// </summary>
        private void DeleteTemplate(string name)
        {
            var currentTemplateNames = GetTemplateNameList();
            if (currentTemplateNames.Contains(name))
            {
                if (currentTemplateNames.Length == 1)
                {
                    ClearTemplateNameList();
                }
                else
                {
                    var newNameList = currentTemplateNames.Where(i => i != name).ToArray();
                    SetTemplateNameList(newNameList);
                }
            }

            TemplateUpdatedEvent?.Publish();
        }

        /// <summary>
        /// Clones the defaults so that edits to the rows never change the stored defaults.
        /// </summary>
        private void ApplyDefaultTemplate()
        {
            TradingTimes.Clear();
            TradingTimes.AddRange(_defaultTradingTimes.Select(i => i.DeepClone()));
        }
        /// <summary>
        /// Clears the rows and rebuilds them from the template string. An unknown global name
        /// returns before clearing. A None type keeps the empty value and leaves no rows.
        /// </summary>
        private void ApplyTemplate(string name, TemplateItemType type)
        {
            var value = "";
            if (type == TemplateItemType.Chart)
            {
                // An unknown chart template name reads back as "", which gives no sessions.
                value = GetTemplate(name);
            }
            else if (type == TemplateItemType.Global)
            {
                if (!m_objTemplateByName.TryGetValue(name, out value))
                    return;
            }

            TradingTimes.Clear();
            // A template without sessions is stored as "", so empty entries are skipped.
            var valueArray = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in valueArray)
            {
                // Splits one session such as "Day,True,08:45:00~13:45:00" into its title, the
                // "True" flag and the start and end times in H:M:S form.
                var info = item.Split(',');
                var title = info[0];
                var isEnable = bool.Parse(info[1]);
                var timeArray = info[2].Split('~');
                var startTimeStr = timeArray[0].Split(':');
                var endTimeStr = timeArray[1].Split(':');

                var t = new CustomTradingTime(int.Parse(startTimeStr[0]), int.Parse(startTimeStr[1]), int.Parse(startTimeStr[2]), int.Parse(endTimeStr[0]), int.Parse(endTimeStr[1]), int.Parse(endTimeStr[2]))
                {
                    Title = title,
                    IsEnable = isEnable,
                };

                TradingTimes.Add(t);
            }
        }

        /// <summary>
        /// Chart templates share one settings section, where each template name is a key and its
        /// session string is the value.
        /// </summary>
        private void SetTemplate(string name, string value)
        {
            TCoreAPI.Util.WriteString("CustomTradingTime_Template", name, value, GlobalDefine.USER_SETTING_PATH, "utf-8");
        }
        private string GetTemplate(string name)
        {
            var value = TCoreAPI.Util.ReadString("CustomTradingTime_Template", name, "", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);

            return value;
        }
        /// <summary>
        /// A null array is ignored, and an empty array writes an empty value.
        /// </summary>
        private void SetTemplateNameList(string[] names)
        {
            if (names == null) return;

            string value = (names.Length == 0) ? "" : string.Join(",", names);
            TCoreAPI.Util.WriteString("CustomTradingTime_Template", "Template_Name_List", value, GlobalDefine.USER_SETTING_PATH, "utf-8");
        }
        /// <summary>
        /// An empty or whitespace value gives an empty array, and anything else is split on commas.
        /// </summary>
        private string[] GetTemplateNameList()
        {
            var value = TCoreAPI.Util.ReadString("CustomTradingTime_Template", "Template_Name_List", "", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
            if (String.IsNullOrWhiteSpace(value)) return new string[] { };

            var names = value.Split(',');
            return names;
        }
        private void ClearTemplateNameList()
        {
            TCoreAPI.Util.WriteString("CustomTradingTime_Template", "Template_Name_List", "", GlobalDefine.USER_SETTING_PATH, "utf-8");
        }

        private readonly TemplateItemControl saveItem;
        private readonly TemplateItemControl defaultItem;
        /// <summary>
        /// Only chart templates get a delete button. After the confirmation dialog returns true,
        /// the entry is deleted by its displayed content.
        /// </summary>
        private TemplateItemControl AddTemplateItem(string name, TemplateItemType type, bool showDeleteButton)
        {
            var item = new TemplateItemControl(type, showDeleteButton)
            {
                Content = name,
            };

            if (showDeleteButton)
            {
                item.DeleteButtonClick += new Action(() =>
                {
                    var window = Window.GetWindow(item);

                    var w = TemplateConfirmWindow.DeleteTemplateWindow(name);
                    w.Owner = window;
                    w.ShowDialog();
                    if (w.DialogResult == true)
                    {
                        DeleteTemplate(item.Content.ToString());
                    }
                });
            }

            TemplateItems.Add(item);
            return item;
        }

        private void OnTemplateUpdated(object obj)
        {
            UpdateTemplateItems();
        }

        /// <summary>
        /// Both name sources are read on the calling thread, and the menu is rebuilt through the
        /// application dispatcher. Global templates come before chart templates, and each group is
        /// preceded by a separator only when it isn't empty. Exceptions raised during the rebuild
        /// are swallowed.
        /// </summary>
        private void UpdateTemplateItems()
        {
            var nameList = GetTemplateNameList();
            var chartSettingNameList = GetChartSettingTemplate();

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    this.TemplateItems.Clear();

                    this.TemplateItems.Add(defaultItem);
                    this.TemplateItems.Add(saveItem);

                    if (chartSettingNameList.Count > 0)
                    {
                        this.TemplateItems.Add(new Separator());
                        foreach (var item in chartSettingNameList)
                        {
                            var templateItemControl = this.AddTemplateItem(item, TemplateItemType.Global, false);
                        }
                    }

                    if (nameList.Length > 0)
                    {
                        this.TemplateItems.Add(new Separator());
                        foreach (var item in nameList)
                        {
                            var templateItemControl = this.AddTemplateItem(item, TemplateItemType.Chart, true);
                        }
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Joins the enabled rows as zero-padded HH:MM ranges and drops the seconds. An enabled
        /// 8:45:30 to 13:45:00 row and a disabled row give "08:45~13:45", and two enabled rows give
        /// "08:45~11:30;13:30~15:00".
        /// </summary>
        public string GetSession()
        {
            var templateTimes = TradingTimes.ToList();

            var times = "";
            foreach (var item in templateTimes)
            {
                if (item.IsEnable)
                {
                    times += ($"{item.StartHour:00}:{item.StartMinute:00}~{item.EndHour:00}:{item.EndMinute:00};");
                }
            }

            // When no row is enabled the result is "", and there is no trailing ";" to remove.
            if (String.IsNullOrEmpty(times))
                return times;

            return times.Remove(times.Length - 1);
        }
    }
}
