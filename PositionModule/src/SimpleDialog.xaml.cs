/*
 * Modal dialog for editing an ordered list of StringItems. Its bound commands add an item with
 * value "1", remove the selected item, move it up or down one place, and close the dialog with
 * DialogResult true or false. SelectedItem is set by the binding and read by the remove and move
 * commands, which change ListItems in place. Each command object is created on first access and
 * reused afterwards.
 */
using PositionModule.DataStruct;
using Puzzle.Predefine.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace PositionModule
{
    public partial class SimpleDialog : Window, INotifyPropertyChanged
    {
        public SimpleDialog()
        {
            InitializeComponent();
            // The window is its own binding source for ListItems, SelectedItem and the commands.
            DataContext = this;
        }

        StringItems _selectedItem;
        /// <summary>
        /// Raises no change notification, so setting it from code does not update the UI.
        /// </summary>
        public StringItems SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; }
        }

        ObservableCollection<StringItems> _listItems = new ObservableCollection<StringItems>();
        public ObservableCollection<StringItems> ListItems
        {
            get { return _listItems; }
            // Replacing the collection notifies bindings; changes inside it are reported by the
            // ObservableCollection itself.
            set { _listItems = value; FirePropertyChanged("ListItems"); }
        }

        RelayCommand _addCommand;
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                    _addCommand = new RelayCommand(AddNewOne);
                return _addCommand;
            }
        }
        public void AddNewOne()
        {
            // New items always start with Value "1".
            ListItems.Add(new StringItems() { Value = "1" });
            FirePropertyChanged("ListItems");
        }

        RelayCommand _removeCommand;
        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                    _removeCommand = new RelayCommand(RemoveSelected);
                return _removeCommand;
            }
        }
        /// <summary>
        /// With nothing selected the list is unchanged, but both notifications still fire.
        /// Reassigning ListItems to itself raises the property change a second time.
        /// </summary>
        public void RemoveSelected()
        {
            if (SelectedItem != null)
            {
                ListItems.Remove(SelectedItem);
            }
            FirePropertyChanged("ListItems");
            ListItems = ListItems;
            
        }

        RelayCommand _moveUpCommand;
        public ICommand MoveUpCommand
        {
            get
            {
                if (_moveUpCommand == null)
                    _moveUpCommand = new RelayCommand(MoveUp);
                return _moveUpCommand;
            }
        }
        /// <summary>
        /// Moves the selected item one place earlier. The first item (index 0) stays put, and an
        /// item not in the list gives IndexOf -1, so it is not moved.
        /// </summary>
        private void MoveUp()
        {
            if (ListItems != null && SelectedItem != null)
            {
                int index = ListItems.IndexOf(SelectedItem);
                if (index > 0)
                {
                    ListItems.Move(index, index - 1);
                }
            }
        }

        RelayCommand _moveDownCommand;
        public ICommand MoveDownCommand
        {
            get
            {
                if (_moveDownCommand == null)
                    _moveDownCommand = new RelayCommand(MoveDown);
                return _moveDownCommand;
            }
        }
        /// <summary>
        /// Moves the selected item one place later unless it is already last; in a list of 3, only
        /// indexes 0 and 1 move.
        /// </summary>
        private void MoveDown()
        {
            if (ListItems != null && SelectedItem != null)
            {
                int index = ListItems.IndexOf(SelectedItem);
                if (index < ListItems.Count - 1)
                {
                    ListItems.Move(index, index + 1);
                }
            }
        }

        RelayCommand _acceptCommand;
        public ICommand AcceptCommand
        {
            get
            {
                if (_acceptCommand == null)
                    _acceptCommand = new RelayCommand(AcceptConn);
                return _acceptCommand;
            }
        }
        /// <summary>
        /// DialogResult can be set only when the window was opened with ShowDialog; the value
        /// becomes that call's return value.
        /// </summary>
        private void AcceptConn()
        {
            DialogResult = true;
            Close();
        }

        RelayCommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(Cancel);
                return _cancelCommand;
            }
        }
        private void Cancel()
        {
            DialogResult = false;
            Close();
        }



        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is passed.
        /// </summary>
        void FirePropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
