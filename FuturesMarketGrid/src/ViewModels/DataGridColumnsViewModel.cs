/*
 * View models for a column settings view and for an expander. DataGridColumnsViewModel forwards to
 * an IDataGridColumnControler: it exposes that controller's ItemsSource for binding and passes
 * restore-default and save requests straight through. ExpanderModel holds two bindable flags that
 * raise change notifications only when their value differs.
 */
namespace FuturesMarketGrid.ViewModels
{
    using FuturesMarketGrid.Interface;
    using Prism.Mvvm;
    using Puzzle.Predefine.Command;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    public class DataGridColumnsViewModel : BindableBase
    {
        /// <summary>
        /// Static, so a single collection is shared by every instance of this view model.
        /// </summary>
        public static readonly ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        private readonly IDataGridColumnControler dataGridColumnsView;

        public ObservableCollection<object> ItemsSource { get; }

        /// <summary>
        /// The expression-bodied getter builds a new RelayCommand on each read.
        /// </summary>
        public ICommand RestoreDefaultCommand => new RelayCommand(RestoreDefaultCommandExecute);

        public DataGridColumnsViewModel(IDataGridColumnControler dataGridColumnsView)
        {
            // If reading ItemsSource throws, for example on a null controller, the error is logged
            // through the static Logger, which OnInitialized must already have set. ItemsSource
            // then stays null.
            try
            {
                this.dataGridColumnsView = dataGridColumnsView;
                ItemsSource = this.dataGridColumnsView.ItemsSource;
            }
            catch (System.Exception ex)
            {
                                FuturesMarketGridModule.Logger.Error(this, ex);
                            }
        }

        private void RestoreDefaultCommandExecute()
        {
            dataGridColumnsView.RestoreDefaultValue();
        }

        public void Save()
        {
            dataGridColumnsView.Save();
        }
    }
}
namespace FuturesMarketGrid.ViewModels
{
    #region

    using System.Windows.Controls;

    #endregion

    /// <summary>
    ///     The expander model.
    /// </summary>
    public class ExpanderModel : Prism.Mvvm.BindableBase
    {
        #region Fields

        /// <summary>
        /// The is expanded.
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// The is show.
        /// </summary>
        private bool isShow;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets a value indicating whether is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => this.isExpanded;

            set
            {
                // Equal values are ignored, so RaisePropertyChanged fires only on a real change;
                // IsShow below behaves the same way and is virtual so subclasses can override it.
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.RaisePropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether is show.
        /// </summary>
        public virtual bool IsShow
        {
            get => this.isShow;

            set
            {
                if (this.isShow != value)
                {
                    this.isShow = value;
                    this.RaisePropertyChanged("IsShow");
                }
            }
        }

        #endregion
    }
}
