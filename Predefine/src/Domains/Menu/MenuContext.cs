/*
 * Holds a module's menu registration settings as bindable properties. Every setter goes through
 * Prism's SetProperty, which stores the value and raises PropertyChanged only when the new value
 * differs from the old one. GetClone copies the object by reflecting over its own private instance
 * fields rather than naming them, so a backing field added later is copied with no change to the
 * method. The PropertyChanged handlers live in BindableBase, outside those fields, so a clone
 * starts with no listeners even though it carries every setting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using Prism.Mvvm;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Domains.Menu
{
    /// <summary>
    /// What a module registers for its menu item: group, item index, the widget type it opens and how.
    /// </summary>
    public class MenuContext : BindableBase
    {
        private bool _autoHideTitle;
        public bool AutoHideTitle { get { return _autoHideTitle; } set { SetProperty(ref _autoHideTitle, value); } }
        private bool _checkSymbolPickerMerge;
        public bool CheckSymbolPickerMerge { get { return _checkSymbolPickerMerge; } set { SetProperty(ref _checkSymbolPickerMerge, value); } }
        private string _controlName;
        public string ControlName { get { return _controlName; } set { SetProperty(ref _controlName, value); } }
        private bool _enableFilterAccount;
        public bool EnableFilterAccount { get { return _enableFilterAccount; } set { SetProperty(ref _enableFilterAccount, value); } }
        private bool _enableMaximize;
        public bool EnableMaximize { get { return _enableMaximize; } set { SetProperty(ref _enableMaximize, value); } }
        private bool _enableSymbolPickerMerge;
        public bool EnableSymbolPickerMerge { get { return _enableSymbolPickerMerge; } set { SetProperty(ref _enableSymbolPickerMerge, value); } }
        private bool _enableSymbolPickerShowMonth;
        public bool EnableSymbolPickerShowMonth { get { return _enableSymbolPickerShowMonth; } set { SetProperty(ref _enableSymbolPickerShowMonth, value); } }
        private MenuGroup _group;
        public MenuGroup Group { get { return _group; } set { SetProperty(ref _group, value); } }
        private double _height;
        public double Height { get { return _height; } set { SetProperty(ref _height, value); } }
        private bool _isFavorite;
        public bool IsFavorite { get { return _isFavorite; } set { SetProperty(ref _isFavorite, value); } }
        private bool _isToolWindow;
        public bool IsToolWindow { get { return _isToolWindow; } set { SetProperty(ref _isToolWindow, value); } }
        private string _mdiChildMaskRegionType;
        public string MdiChildMaskRegionType { get { return _mdiChildMaskRegionType; } set { SetProperty(ref _mdiChildMaskRegionType, value); } }
        private string _mdiChildTitleRegionType;
        public string MdiChildTitleRegionType { get { return _mdiChildTitleRegionType; } set { SetProperty(ref _mdiChildTitleRegionType, value); } }
        private int _menuGroupItemIndex;
        public int MenuGroupItemIndex { get { return _menuGroupItemIndex; } set { SetProperty(ref _menuGroupItemIndex, value); } }
        private double _minHeight;
        public double MinHeight { get { return _minHeight; } set { SetProperty(ref _minHeight, value); } }
        private double _minWidth;
        public double MinWidth { get { return _minWidth; } set { SetProperty(ref _minWidth, value); } }
        private string _regionName;
        public string RegionName { get { return _regionName; } set { SetProperty(ref _regionName, value); } }
        private Type _regionType;
        /// <summary>
        /// Stores a Type rather than an instance. Whoever opens the widget creates the object from
        /// it.
        /// </summary>
        public Type RegionType { get { return _regionType; } set { SetProperty(ref _regionType, value); } }
        private string _regionTypeGroup;
        public string RegionTypeGroup { get { return _regionTypeGroup; } set { SetProperty(ref _regionTypeGroup, value); } }
        // Kept as object so that the class loads where WPF's assemblies don't (the tests under Mono).
        private object _resolveAction;
        /// <summary>
        /// Builds the views of a widget that opens several at once.
        /// </summary>
        public Func<int, List<FrameworkElement>> ResolveAction { get { return (Func<int, List<FrameworkElement>>)_resolveAction; } set { SetProperty(ref _resolveAction, value); } }
        private bool _singleInstance;
        public bool SingleInstance { get { return _singleInstance; } set { SetProperty(ref _singleInstance, value); } }
        private bool _symbolPickerFilterByTradableTime;
        public bool SymbolPickerFilterByTradableTime { get { return _symbolPickerFilterByTradableTime; } set { SetProperty(ref _symbolPickerFilterByTradableTime, value); } }
        private bool _symbolPickerMergeUsePortfolio;
        public bool SymbolPickerMergeUsePortfolio { get { return _symbolPickerMergeUsePortfolio; } set { SetProperty(ref _symbolPickerMergeUsePortfolio, value); } }
        private bool _topmost;
        public bool Topmost { get { return _topmost; } set { SetProperty(ref _topmost, value); } }
        private double _width;
        public double Width { get { return _width; } set { SetProperty(ref _width, value); } }
        private string _windowTitle;
        public string WindowTitle { get { return _windowTitle; } set { SetProperty(ref _windowTitle, value); } }
        /// <summary>
        /// A copy with the same settings and no subscribers of its own.
        /// </summary>
        public MenuContext GetClone()
        {
            // The new instance starts with default field values, and the loop below overwrites
            // every one of them.
            var clone = new MenuContext();
            // DeclaredOnly limits the loop to fields declared in MenuContext, so the event storage
            // inherited from BindableBase is not copied and the clone gets no subscribers.
            // NonPublic picks up every private backing field, including _resolveAction and the
            // fields declared below this method.
            foreach (var f in typeof(MenuContext).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // SetValue writes the field directly and skips SetProperty, so filling the clone
                // raises no PropertyChanged. The copy is shallow: the RegionType object and the
                // ResolveAction delegate are the same references in both objects. Strings are
                // immutable, so sharing them has no visible effect.
                f.SetValue(clone, f.GetValue(this));
            }
            // Changing a property on the clone afterwards raises events only to the clone's own
            // subscribers and leaves the original untouched.
            return clone;
        }
        private double _left;
        public double Left { get { return _left; } set { SetProperty(ref _left, value); } }
        private double _top;
        public double Top { get { return _top; } set { SetProperty(ref _top, value); } }
        private MenuGroupItems _widgetType;
        public MenuGroupItems WidgetType { get { return _widgetType; } set { SetProperty(ref _widgetType, value); } }
        private int _minTabCount;
        /// <summary>
        /// Defaults to 0 until a module sets it.
        /// </summary>
        public int MinTabCount { get { return _minTabCount; } set { SetProperty(ref _minTabCount, value); } }
    }
}
