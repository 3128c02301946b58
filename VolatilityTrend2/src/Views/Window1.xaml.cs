/*
 * Palette window that loads series color groups from GlobalSeriesColor.ini beside the entry
 * executable. The user changes each color through a dialog, and the choice is written back to the
 * same file. The window is its own DataContext and raises PropertyChanged for its bindable
 * properties. ColorGroupItem and ColorItem are bindable models, and ColorToBrushConverter turns a
 * Color into a SolidColorBrush for display. The ini layout is a comma-separated Groups list in
 * section MonthSeriesColor, then for each group a comma-separated Names list plus a Target entry.
 */
using Puzzle.Predefine.Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using TCoreAPI;
using ColorDialog;
using M2UIControl.Views;
using Prism.Mvvm;
using System.Reflection;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// Window1.xaml 的互動邏輯
    /// </summary>
    public partial class Window1 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Built once in the constructor; both reads and writes use this path.
        /// </summary>
        private readonly string _seriesColorPath;
        private List<ColorGroupItem> _groups;
        public List<ColorGroupItem> Groups
        {
            get => _groups;
            set
            {
                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }
        private ColorGroupItem _selectedGroup;
        public ColorGroupItem SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                // Skips notification when the same reference is assigned again.
                if (_selectedGroup == value) return;
                _selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));
            }
        }

        private ICommand _colorBoxClickCommand;
        public ICommand ColorBoxClickCommand
        {
            get => _colorBoxClickCommand;
            set
            {
                _colorBoxClickCommand = value;
                OnPropertyChanged(nameof(ColorBoxClickCommand));
            }
        }
        public Window1()
        {
            InitializeComponent();
            // Lets the XAML bind directly to this window's properties.
            DataContext = this;

            // 獲取執行檔路徑
            string exePath = System.Reflection.Assembly.GetEntryAssembly().Location;

            // 獲取執行檔所在目錄
            string exeDirectory = System.IO.Path.GetDirectoryName(exePath);

            // 構建Series顏色文件路徑
            _seriesColorPath = exeDirectory + @"\GlobalSeriesColor.ini";

            // Must run before the next line because it sets Groups, which is never null
            // afterwards, so the Count check is safe.
            CreateGroupColors();
            SelectedGroup = Groups.Count > 0 ? Groups[0] : null;
            // Each color box passes its own ColorItem to ColorBoxClick.
            _colorBoxClickCommand = new RelayCommand<ColorItem>(ColorBoxClick);
        }

        //彈出調色窗
        private void ColorBoxClick(ColorItem colorItem)
        {
            // Opens modally with the current color. Cancelling leaves both the item and the file
            // unchanged.
            var dialog = new SmallColorDialog(colorItem.Color, 1);
            if (dialog.ShowDialog() == true)
            {
                colorItem.Color = dialog.SelectedColor;
                // Written under the selected group's section with the item name as key.
                // Color.ToString gives "#AARRGGBB", which ConvertStringToColor reads back.
                Util.WriteString(_selectedGroup.Name, colorItem.Name, colorItem.Color.ToString(), _seriesColorPath);
            }
        }

        private void CreateGroupColors()
        {
            // A fresh list replaces any previous one. With no Groups entry, the window ends up
            // with an empty list.
            Groups = new List<ColorGroupItem>();

            var groups = Util.ReadString("MonthSeriesColor", "Groups", "", _seriesColorPath);
            if (string.IsNullOrEmpty(groups)) return;

            foreach (var group in groups.Split(','))
            {
                var colorGroup = new ColorGroupItem(group);

                var names = Util.ReadString(group, "Names", "", _seriesColorPath);
                // A group with no Names entry is skipped entirely, including its Target color.
                if (string.IsNullOrEmpty(names)) continue;

                foreach (var name in names.Split(','))
                {
                    // A missing entry defaults to "#FF0000", and text that does not parse also
                    // becomes red.
                    var c = ConvertStringToColor(Util.ReadString(group, name, "#FF0000", _seriesColorPath));
                    colorGroup.ColorItems.Add(new ColorItem(name, c));
                }

                // Target is always appended after the named colors, under the fixed key "Target".
                var c1 = ConvertStringToColor(Util.ReadString(group, "Target", "#FF0000", _seriesColorPath));
                colorGroup.ColorItems.Add(new ColorItem("Target", c1));

                Groups.Add(colorGroup);
            }
        }

        /// <summary>
        /// 字串轉Color
        /// </summary>
        /// <param name="c"></param>
        /// <returns>color</returns>
        private static Color ConvertStringToColor(string c)
        {
            try
            {
                // Accepts anything WPF's ColorConverter parses, such as hex strings or known color
                // names. Any exception, including one for null input, yields red.
                return (Color)ColorConverter.ConvertFromString(c);
            }
            catch
            {
                return Colors.Red;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
    
    /// <summary>
    /// SetProperty raises PropertyChanged only when the new value differs from the old one.
    /// </summary>
    public class ColorGroupItem : BindableBase
    {
        public ColorGroupItem(string name)
        {
            Name = name;
            // A plain List, so items added later do not notify bindings.
            ColorItems = new List<ColorItem>();
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }


        private List<ColorItem> _colorItems;
        public List<ColorItem> ColorItems
        {
            get => _colorItems;
            set => SetProperty(ref _colorItems, value);
        }
    }

    public class ColorItem : BindableBase
    {
        public ColorItem(string name, Color color)
        {
            Name = name;
            Color = color;
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private Color _color;
        public Color Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

    }

    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color color)
            {
                // A new brush is created for every conversion.
                return new SolidColorBrush(color);
            }
            // Any non-Color input, including null, converts to null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SolidColorBrush brush)
            {
                return brush.Color;
            }
            // Values other than a SolidColorBrush convert back to null.
            return null;
        }
    }

}
