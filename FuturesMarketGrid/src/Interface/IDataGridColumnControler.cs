using System.Collections.ObjectModel;

namespace FuturesMarketGrid.Interface
{
    /// <summary>
    /// What the column-settings view model asks of the grid's column controller
    /// (Model.DataGridColumnControler): the editable column rows, save, and restore to default.
    /// </summary>
    public interface IDataGridColumnControler
    {
        ObservableCollection<object> ItemsSource { get; }

        void RestoreDefaultValue();

        void Save();
    }
}
