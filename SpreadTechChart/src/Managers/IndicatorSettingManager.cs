/*
 * Keeps named rows of setting models and exposes them as an observable collection in the order
 * they were added. One dictionary finds a row by its name. A second one finds a single setting by
 * a composite "row-setting" key. A row must be added before settings can be added to it. Clone
 * rebuilds the whole structure through the same add methods, using cloned setting models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;
using SpreadTechChart.Models;

namespace SpreadTechChart.Managers
{
    public class IndicatorSettingManager : BindableBase
    {
        private readonly Dictionary<string, StyleRowModel> _rowNameToCollectionDict;
        /// <summary>
        /// Keys combine the row name and the setting name with a hyphen; for example, row "MA" with
        /// setting "Period" is stored under "MA-Period".
        /// </summary>
        private readonly Dictionary<string, SettingModelBase> _rowStyleNameToStyleModelDict;

        public ObservableCollection<StyleRowModel> StyleModels
        {
            get;
        }

        public ICommand ResetCommand { get; set; }

        public IndicatorSettingManager()
        {
            _rowNameToCollectionDict = new Dictionary<string, StyleRowModel>();
            _rowStyleNameToStyleModelDict = new Dictionary<string, SettingModelBase>();
            StyleModels = new ObservableCollection<StyleRowModel>();
        }

        public void AddRow(string name, string title)
        {
            // A duplicate row name throws. This leaves both the dictionary and StyleModels
            // unchanged.
            if (_rowNameToCollectionDict.ContainsKey(name))
            {
                throw new Exception($"{name} is already exists.");
            }

            _rowNameToCollectionDict.Add(name, new StyleRowModel(name, title));
            StyleModels.Add(_rowNameToCollectionDict[name]);
        }

        public void AddColumn(string rowName, SettingModelBase styleModel)
        {
            if (!_rowNameToCollectionDict.ContainsKey(rowName))
            {
                throw new Exception($"Cannot find row:\"{rowName}\" in Dictionary.");
            }

            // The same setting name may appear in different rows, but not twice in one row.
            if (_rowStyleNameToStyleModelDict.ContainsKey($"{rowName}-{styleModel.SetingName}"))
            {
                throw new Exception($"{rowName} is already contain {styleModel.SetingName}.");
            }

            _rowStyleNameToStyleModelDict.Add($"{rowName}-{styleModel.SetingName}", styleModel);
            _rowNameToCollectionDict[rowName].RowMembers.Add(styleModel);
        }

        /// <summary>
        /// Returns null for an unknown key. If the stored model is not a T, the cast throws
        /// InvalidCastException.
        /// </summary>
        public T GetSettingModel<T>(string rowName, string styleName) where T : SettingModelBase
        {
            string combinedName = $"{rowName}-{styleName}";
            if (_rowStyleNameToStyleModelDict.ContainsKey(combinedName))
            {
                return (T)_rowStyleNameToStyleModelDict[combinedName];
            }

            return null;
        }

        public IndicatorSettingManager Clone()
        {
            IndicatorSettingManager clone = new IndicatorSettingManager();

            // Rows are re-added in dictionary enumeration order, and each member goes through its
            // own Clone. ResetCommand is shared by reference, not copied.
            foreach (StyleRowModel styleRow in _rowNameToCollectionDict.Values)
            {
                clone.AddRow(styleRow.Name, styleRow.Title);

                foreach (SettingModelBase styleRowMember in styleRow.RowMembers)
                {
                    clone.AddColumn(styleRow.Name, styleRowMember.Clone());
                }
            }

            clone.ResetCommand = ResetCommand;
            return clone;
        }
    }
}
