using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// Holds one item list per element type T, shared by every instance of that closed type; only
    /// the selection belongs to each instance.
    /// </summary>
    public abstract class ComboBoxViewModelBase<T> : BindableBase
    {
        private static readonly ObservableCollection<T> itemsSource = new ObservableCollection<T>();

        public ObservableCollection<T> ItemsSource
        {
            get
            {
                return itemsSource;
            }
        }

        private T selectedItem;

        public T SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Setting the item already selected raises no change notification.
                if (object.Equals(this.selectedItem, value))
                {
                    return;
                }

                // A true result from this hook vetoes the change and keeps the old item.
                if (OnSelectedItemChanging(this.selectedItem, value))
                {
                    return;
                }

                this.selectedItem = value;

                RaisePropertyChanged("SelectedItem");
                OnSelectedItemChanged();
            }
        }

        protected virtual bool OnSelectedItemChanging(T oldValue, T newValue)
        {
            return false;
        }

        protected virtual void OnSelectedItemChanged()
        {

        }
    }
}
