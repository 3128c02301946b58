using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;
using TechChart.Models;

namespace TechChart.Managers
{
    /// <summary>
    /// Auto adobe indicator setting with value of setting object
    /// such as combobox radiobutton...
    /// </summary>
    public class IndicatorSettingManager : BindableBase
    {
        /// <summary>
        /// StyleModels keeps rows in the order they were added. The dictionary holds the same row
        /// instances for lookup by name.
        /// </summary>
        public ObservableCollection<StyleRowModel> StyleModels { get; }

        private readonly Dictionary<string, StyleRowModel> _rowNameToCollectionDict;

        public ICommand ResetCommand { get; set; }

        public IndicatorSettingManager()
        {
            _rowNameToCollectionDict = new Dictionary<string, StyleRowModel>();
            StyleModels = new ObservableCollection<StyleRowModel>();
        }

        /// <summary>
        /// One row contains a list of objects thats extend SettingModelBase
        /// </summary>
        /// <param name="name"></param>
        /// <param name="title"></param>
        public void AddRow(string name, string title)
        {
            // A repeated row name throws instead of replacing the row, so row names stay unique.
            if (_rowNameToCollectionDict.ContainsKey(name))
                throw new Exception($"{name} is already exists.");
            _rowNameToCollectionDict.Add(name, new StyleRowModel(name, title));
            StyleModels.Add(_rowNameToCollectionDict[name]);
        }

        /// <summary>
        /// The row must already exist, and a SettingName may appear only once per row. Either
        /// violation throws.
        /// </summary>
        public void AddColumn(string rowName, SettingModelBase settingModel)
        {
            if (!_rowNameToCollectionDict.ContainsKey(rowName))
                throw new Exception($"Cannot find row:\"{rowName}\" in Dictionary.");
            if (_rowNameToCollectionDict[rowName].ContainsMember(settingModel.SettingName))
                throw new Exception($"{rowName} already contains {settingModel.SettingName}.");
            _rowNameToCollectionDict[rowName].AddMember(settingModel);
        }

        /// <summary>
        /// Get the settingModel via name, specific type required
        /// Specific ViewModel go along with specific View
        /// </summary>
        /// <typeparam name="T">Specific type base on SettingModelBase</typeparam>
        /// <param name="rowName">Row name of setting</param>
        /// <param name="settingName">SettingName of setting</param>
        /// <returns></returns>
        public T GetSettingModel<T>(string rowName, string settingName) where T : SettingModelBase, new()
        {
            // If the row or setting is missing, a new blank T is returned instead of null. That
            // object is not added to any row, so edits to it are not kept. A stored setting of a
            // different type throws InvalidCastException.
            if (_rowNameToCollectionDict.ContainsKey(rowName) && _rowNameToCollectionDict[rowName].ContainsMember(settingName))
            {
                return (T)_rowNameToCollectionDict[rowName].GetMember(settingName);
            }
            return new T();
        }
        
        /// <summary>
        /// Return a completly new object of self
        /// Since the this object is used to create a new
        /// indicator setting
        /// </summary>
        /// <returns></returns>
        public IndicatorSettingManager Clone()
        {
            // Rows and settings are rebuilt through AddRow and AddColumn with cloned settings, so
            // editing the copy leaves this instance unchanged. Arrays inside settings, such as
            // combo values, are still shared.
            var result = new IndicatorSettingManager();

            foreach (var row in _rowNameToCollectionDict.Values)
            {
                result.AddRow(row.Name, row.Title);
                foreach (var settingModel in row.RowMembers)
                {
                    result.AddColumn(row.Name, settingModel.Clone());
                }
            }
            // ResetCommand is shared rather than copied, so both managers hold the same command
            // instance.
            result.ResetCommand = ResetCommand;

            return result;
        }
    }
}
