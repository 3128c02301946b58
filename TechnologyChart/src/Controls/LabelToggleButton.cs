/*
 * A Label that flips IsChecked on any mouse press and can act like a radio button. Buttons sharing
 * a non-empty CheckGroup uncheck themselves when another member of that group becomes checked. The
 * coordination runs through a private static event that every subscribed instance handles,
 * alongside a static, lock-guarded dictionary of group members. Instances subscribe when
 * constructed and again when loaded, and unsubscribe when unloaded or disposed. OnCheckChanging
 * can veto a change before it is stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System;
using System.Collections.Generic;
namespace TechnologyChart.Controls
{
    public class LabelToggleButton : Label, INotifyPropertyChanged, IDisposable
    {
        #region Construct
        static LabelToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelToggleButton), new FrameworkPropertyMetadata(typeof(LabelToggleButton)));
        }
        public LabelToggleButton()
        {
            this.MouseDown += new MouseButtonEventHandler(MouseDownEventHandler);
            // Each instance subscribes to the static OnSomeOneCheck event while loaded, so it is
            // referenced by it only until it is unloaded or disposed.
            OnSomeOneCheck += LabelToggleButton_OnSomeOneCheck;
            this.Loaded += LabelToggleButton_Loaded;
            this.Unloaded += LabelToggleButton_Unloaded;
        }

        private void LabelToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (disposed)
            {
                return;
            }
            // Removing before adding keeps exactly one subscription, even though the constructor
            // already subscribed and Loaded can fire more than once.
            OnSomeOneCheck -= LabelToggleButton_OnSomeOneCheck;
            OnSomeOneCheck += LabelToggleButton_OnSomeOneCheck;
            // Registering here also covers group names set from XAML or bindings, which write the
            // dependency property directly and skip the CLR setter below.
            if (CheckGroup != String.Empty)
            {
                AddToDictionnary();
            }
        }

        private void LabelToggleButton_Unloaded(object sender, RoutedEventArgs e)
        {
            OnSomeOneCheck -= LabelToggleButton_OnSomeOneCheck;
            RemoveFromDictionnary();
            // The button can now be collected; its finalizer would read CheckGroup off the UI
            // thread, which throws.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a checked button in the same non-empty group as the sender reacts, and the sender
        /// ignores its own broadcast. Example: A and B share group "x" and A is checked. Checking B
        /// broadcasts B, so A passes both checks and sets IsChecked to false, which raises A's
        /// OnUnChecked.
        /// </summary>
        void LabelToggleButton_OnSomeOneCheck(LabelToggleButton labelToggleButton)
        {
            if (!IsChecked)
            {
                return;
            }

            if (CheckGroup == string.Empty || CheckGroup != labelToggleButton.CheckGroup)
            {
                return;
            }
            if (labelToggleButton != this)
            {
                IsChecked = false;
            }
        }

        /// <summary>
        /// The finalizer goes through Dispose, which unsubscribes the instance and drops it from
        /// its group.
        /// </summary>
        ~LabelToggleButton()
        {
            Dispose();
        }
        #endregion

        #region Dependciy property

        public static DependencyProperty CheckGroupProperty = DependencyProperty.Register("CheckGroup", typeof(string), typeof(LabelToggleButton), new PropertyMetadata(string.Empty));
        public string CheckGroup
        {
            get
            {
                object value = GetValue(CheckGroupProperty);
                // A null value reads as string.Empty, so the empty-group checks elsewhere treat
                // null and "" alike.
                return value == null ? string.Empty : value.ToString();
            }
            set
            {
                object prevalue = GetValue(CheckGroupProperty);
                // Writing a value equal to the current one (null counting as empty) returns early
                // without touching group membership.
                if ((prevalue == null ? string.Empty : prevalue.ToString()) == value)
                {
                    return;
                }

                SetValue(CheckGroupProperty, value);
                RemoveFromDictionnary();
                // Only a non-empty group is registered. If this button is already checked,
                // registering it unchecks the other checked members of that group.
                if (value != String.Empty)
                {
                    AddToDictionnary();
                }
            }
        }


        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(LabelToggleButton), new PropertyMetadata(false));
        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                // The order matters: no-op if unchanged, then the veto, then store, then notify. A
                // vetoed change leaves the value and all events untouched. With several
                // OnCheckChanging handlers, only the last handler's return value decides.
                var prevalue = (bool)GetValue(IsCheckedProperty);
                if (prevalue == value)
                {
                    return;
                }
                if (OnCheckChanging != null && OnCheckChanging(this))
                    return;

                SetValue(IsCheckedProperty, value);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                }
                // Checking raises OnChecked and then the group broadcast; unchecking raises
                // OnUnChecked only, so unchecking never affects other members.
                if (value)
                {
                    if (OnChecked != null)
                        OnChecked(this);

                    if (OnSomeOneCheck != null)
                        OnSomeOneCheck(this);
                }
                else
                {
                    if (OnUnChecked != null)
                        OnUnChecked(this);
                }

                OnPropertyChanged(new DependencyPropertyChangedEventArgs(LabelToggleButton.IsCheckedProperty, prevalue, value));
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// The event is static and shared by every instance; each subscribed handler keeps its
        /// instance reachable until it unsubscribes.
        /// </summary>
        private static event Action<LabelToggleButton> OnSomeOneCheck;
        public event Action<LabelToggleButton> OnChecked;
        public event Action<LabelToggleButton> OnUnChecked;
        /// <summary>
        /// 当checked发生前触发,当返回值为True时，取消checked
        /// </summary>
        public event Func<LabelToggleButton, bool> OnCheckChanging;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Field
        private bool disposed = false;

        /// <summary>
        /// Maps a group name to its current members. It is shared by all instances and accessed
        /// only inside lock blocks.
        /// </summary>
        private static Dictionary<string, HashSet<LabelToggleButton>> _groupDictionary_ = new Dictionary<string, HashSet<LabelToggleButton>>();
        #endregion

        #region Function

        /// <summary>
        /// Any mouse button press toggles the state, not just the left button. A checked member of
        /// a group can therefore be unchecked by clicking it again.
        /// </summary>
        private void MouseDownEventHandler(object sender, MouseEventArgs e)
        {
            IsChecked = !IsChecked;
        }

        /// <summary>
        /// Repeated calls do nothing after the first. Once disposed, a later Loaded no longer
        /// re-subscribes or re-registers.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            RemoveFromDictionnary();
            OnSomeOneCheck -= LabelToggleButton_OnSomeOneCheck;
            System.GC.SuppressFinalize(this);
        }

        private void AddToDictionnary()
        {
            lock (_groupDictionary_)
            {
                if (_groupDictionary_.ContainsKey(CheckGroup))
                {
                    if (!_groupDictionary_[CheckGroup].Contains(this))
                    {
                        _groupDictionary_[CheckGroup].Add(this);
                    }
                }
                else
                {
                    _groupDictionary_.Add(CheckGroup, new HashSet<LabelToggleButton> { this });
                }
            }
            // After joining, a checked button broadcasts itself, so it stays checked and the
            // group's previously checked member gives way.
            if (IsChecked && OnSomeOneCheck != null)
            {
                OnSomeOneCheck(this);
            }
        }

        /// <summary>
        /// Removes this button from the group named by the current CheckGroup and deletes the group
        /// entry once it has no members left.
        /// </summary>
        private void RemoveFromDictionnary()
        {
            lock (_groupDictionary_)
            {
                if (_groupDictionary_.ContainsKey(CheckGroup) && _groupDictionary_[CheckGroup].Contains(this))
                {
                    _groupDictionary_[CheckGroup].Remove(this);
                    if (_groupDictionary_[CheckGroup].Count == 0)
                    {
                        _groupDictionary_.Remove(CheckGroup);
                    }
                }
            }
        }
        #endregion
    }
}
