/*
 * Models one node of a checkbox tree whose check state flows both ways between parent and
 * children. Setting IsChecked to true or false pushes that value down to every child. Each child's
 * IsChecked notification makes its parent recount its checked children and recompute its own state
 * as true, false or null (partial). The count lives in _childCheckedCount and is rebuilt under the
 * node's ReaderWriterLockSlim whenever Children changes or a child reports IsChecked. Children are
 * wired to their parent only through the collection's change events, so a child must be in
 * Children to be tracked; Parent plays no part in propagation.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using Prism.Mvvm;
using Predefine.Utilities;

namespace PositionAnalyzerPortfolio.Model
{
    public class CheckItem : BindableBase, IDisposable
    {
        public ObservableCollection<CheckItem> Children { get; } = new ObservableCollection<CheckItem>();
        /// <summary>
        /// Guards _childCheckedCount; both the recounts and the bulk CheckAll update take it for
        /// writing.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Number of children whose IsChecked is true; partial (null) children are not counted.
        /// </summary>
        private int _childCheckedCount;
        private bool? _isChecked = false;
        private string _display;
        private bool _isThreeState;

        /// <summary>
        /// true:包含全部<br></br>
        /// null:只包含部份<br></br>
        /// false:不包含<br></br>
        /// </summary>
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    // A two-state item turns null into false, so only three-state items can be set
                    // to partial through the setter.
                    _isChecked = IsThreeState ? value : value ?? false;
                    // Only a definite value cascades: setting null leaves the children as they
                    // are.
                    if (_isChecked != null)
                        CheckAll(_isChecked.Value);
                    RaisePropertyChanged(nameof(IsChecked));
                }
            }
        }

        public string Display
        {
            get => _display;
            set
            {
                _display = value;
                RaisePropertyChanged(nameof(Display));
            }
        }
        
        public CheckItem Parent { get; private set; }

        public bool IsThreeState
        {
            get => _isThreeState;
            set => SetProperty(ref _isThreeState, value);
        }

        public CheckItem() : this(null) { }

        public CheckItem(CheckItem parent)
        {
            Children.CollectionChanged += Children_CollectionChanged;
            Parent = parent;
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var itemCheckItem = (CheckItem)item;
                    itemCheckItem.PropertyChanged -= Children_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var itemCheckItem = (CheckItem)item;
                    itemCheckItem.PropertyChanged += Children_PropertyChanged;
                }
            }

            try
            {
                _readerWriterLockSlim.EnterWriteLock();
                _childCheckedCount = 0;
                if (sender is IEnumerable enumerable)
                {
                    foreach (CheckItem p in enumerable)
                    {
                        if (p.IsChecked != null)
                        {
                            if (p.IsChecked.Value)
                            {
                                _childCheckedCount++;
                            }
                        }
                    }
                }
            }
            finally
            {
                _readerWriterLockSlim.ExitWriteLock();
            }

            UpdateCheckState();
        }

        private void CheckAll(bool isCheck)
        {
            _readerWriterLockSlim.WriteThreadSafe(() =>
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    // The handler is detached while each child is set, so the parent does not
                    // recount once per child; the count is set in one step below instead.
                    Children[i].PropertyChanged -= Children_PropertyChanged;
                    Children[i].IsChecked = isCheck;
                    Children[i].PropertyChanged += Children_PropertyChanged;
                }
                _childCheckedCount = isCheck ? Children.Count : 0;
            });
        }

        /// <summary>
        /// Derives the state from the count: with 3 children and 2 checked it gives null, while
        /// with no children it gives true because 0 equals 0. It writes the field directly, so the
        /// setter's push down to the children is skipped. It raises the notification even when
        /// nothing changed, which lets a grandparent recount too.
        /// </summary>
        private void UpdateCheckState()
        {
            _readerWriterLockSlim.ReadThreadSafe(() =>
            {
                if (_childCheckedCount == Children.Count)
                {
                    _isChecked = true;
                }
                else if (_childCheckedCount == 0)
                {
                    _isChecked = false;
                }
                else
                {
                    _isChecked = null;
                }
                RaisePropertyChanged(nameof(IsChecked));
            });
        }

        private void Children_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsChecked))
            {
                if (sender is CheckItem item)
                {
                    // Checked children are recounted, since a notification may not be a change;
                    // partial children count as unchecked.
                    _readerWriterLockSlim.EnterWriteLock();
                    _childCheckedCount = 0;
                    foreach (var child in Children)
                    {
                        if (child.IsChecked == true)
                            _childCheckedCount++;
                    }
                    _readerWriterLockSlim.ExitWriteLock();
                    UpdateCheckState();
                }
            }
        }

        /// <summary>
        /// The lock is disposed last because Clear raises CollectionChanged, and that handler still
        /// enters the lock.
        /// </summary>
        public void Dispose()
        {
            Parent = null;
            Children.Clear();
            _readerWriterLockSlim.Dispose();
        }
    }
}
