/*
 * Wraps each string-headed column of a WPF DataGrid in a DataGridColumnSetting. Each setting is
 * keyed by the display index its column had when this object was built. The column order,
 * visibility and width are saved as JSON through the config store. The constructor runs Init,
 * which enables locked cross-thread access to ItemsSource, fills the map and the list, and hooks
 * the grid's ColumnReordered event so that every drag by the user triggers Save. Apply reads the
 * stored JSON back and passes each entry to the setting with the same default index.
 * RestoreDefaultValue returns every column to the state captured at construction, and Dispose
 * unhooks the events and disposes every setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Predefine.Interfaces.Infrastructure.Config;
using FuturesMarketGrid.Interface;
using Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Utilities;
using System.Windows.Data;

namespace FuturesMarketGrid.Model
{
  public  class DataGridColumnControler : IDataGridColumnControler, IDisposable
    {
        private readonly IConfigStore configStore;
        private readonly DataGrid dataGrid;
        /// <summary>
        /// Bindable list of the column settings. EnableCollectionSynchronization ties it to
        /// itemsSourceLocker, so WPF binding takes that lock when it reads the list, which lets
        /// changes be made from threads other than the UI thread.
        /// </summary>
        public ObservableCollection<object> ItemsSource { get; } = new ObservableCollection<object>();
        
        /// <summary>
        /// Maps each column's display index at construction time to its setting. Save, Apply and
        /// RestoreDefaultValue all work from this map, and the key is what matches a saved record
        /// to its column.
        /// </summary>
        private readonly Dictionary<int, DataGridColumnSetting> defaultIndexMap = new Dictionary<int, DataGridColumnSetting>();

        private readonly object itemsSourceLocker = new object();

        public DataGridColumnControler(IConfigStore configStore, DataGrid dataGrid,
            [CallerMemberName] string callerMemberName = "",
            [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            this.configStore = configStore;
            this.dataGrid = dataGrid;
            Init(this.dataGrid);
        }

        private void Init(DataGrid dataGrid)
        {
            try
            {
                BindingOperations.EnableCollectionSynchronization(ItemsSource, this.itemsSourceLocker);
                ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                dataGrid.ColumnReordered += DataGrid_ColumnReordered;
                foreach (DataGridColumn dataGridColumn in dataGrid.Columns)
                    if (dataGridColumn.Header is string _ && !defaultIndexMap.ContainsKey(dataGridColumn.DisplayIndex))
                    {
                        DataGridColumnSetting dataGridColumnSetting = new DataGridColumnSetting(dataGrid, dataGridColumn);
                        defaultIndexMap.Add(dataGridColumn.DisplayIndex, dataGridColumnSetting);
                        ItemsSource.Add(dataGridColumnSetting);
                    }
            }
            catch (Exception e)
            {
                // A failure partway through leaves the map and the list partly filled; the error
                // is logged, not rethrown.
                FuturesMarketGridModule.Logger.Error(this, e);
            }
           
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            Save();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Disposing a removed setting unhooks its own ColumnReordered handler from the grid.
            if (e.OldItems != null)
                foreach (object item in e.OldItems)
                    if (item is DataGridColumnSetting dataGridColumnSetting)
                        dataGridColumnSetting.Dispose();
        }
        private void PushLogger(string message)
        {
            FuturesMarketGridModule.Logger.Debug(message);
        }

        /// <summary>
        /// The key is the class name, so every instance reads and writes under the same key.
        /// </summary>
        private static readonly string configStoreKey = nameof(DataGridColumnControler);

        public void Dispose()
        {
            dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
            // Clear raises a Reset event whose OldItems is null, so the CollectionChanged handler
            // would dispose nothing. The settings are disposed here first, and that handler is
            // removed only after Clear.
            foreach (object item in ItemsSource)
                if (item is DataGridColumnSetting dataGridColumnSetting)
                    dataGridColumnSetting.Dispose();
            ItemsSource.Clear();
            ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
        }

        public void RestoreDefaultValue()
        {
            try
            {
                foreach (DataGridColumnSetting dataGridColumnSetting in defaultIndexMap.Values) dataGridColumnSetting.RestoreDefault();
            }
            catch (Exception e)
            {
                FuturesMarketGridModule.Logger.Error(this, e);
            }
        }

        public void Save()
        {
            try
            {
                // One record per mapped column, in the map's enumeration order. An Auto-width
                // column saves its Width as NaN.
                DataGridColumnSave[] dataGridColumnSaves = new DataGridColumnSave[defaultIndexMap.Count];
                int index = 0;
                foreach (DataGridColumnSetting dataGridColumnSetting in defaultIndexMap.Values)
                    dataGridColumnSaves[index++] = new DataGridColumnSave
                    {
                        DefaultDisplayIndex = dataGridColumnSetting.DefaultDisplayIndex,
                        DisplayIndex = dataGridColumnSetting.DisplayIndex,
                        IsShow = dataGridColumnSetting.IsShow,
                        Width = dataGridColumnSetting.Width
                    };
                configStore.SavePrivateConfig(configStoreKey, dataGridColumnSaves.SerializableToJson());
            }
            catch (Exception e)
            {
                FuturesMarketGridModule.Logger.Error(this, e);
            }
        }

        public async void Apply()
        {
            try
            {
                string configString = configStore.GetPrivateConfig(configStoreKey);
                // When nothing has been saved yet (null or empty), the grid is left untouched.
                if (string.IsNullOrEmpty(configString)) return;
                IReadOnlyList<DataGridColumnSave> dataGridCoulumnSaves = configString.DeserializableFromJson<DataGridColumnSave[]>();
                foreach (DataGridColumnSave dataGridCoulumnSave in dataGridCoulumnSaves)
                    if (defaultIndexMap.ContainsKey(dataGridCoulumnSave.DefaultDisplayIndex))
                        defaultIndexMap[dataGridCoulumnSave.DefaultDisplayIndex].Update(dataGridCoulumnSave);
            }
            catch (Exception e)
            {
                FuturesMarketGridModule.Logger.Error(this, e);
            }
        }
    }
}
