/*
 * Backs the filter dialog as a Prism interaction-aware view model. Prism passes in the
 * notification through Notification, which is kept only when it is a
 * FilterDialogConfirmNotification, and a FinishInteraction callback that ends the dialog. Accept
 * and Cancel write the answer into the notification's Confirmed flag and then invoke that
 * callback. SelectAll copies the tri-state "all" checkbox onto every item, and the view's
 * code-behind recomputes that checkbox from the items.
 */
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Predefine.Common;
using System;

namespace Puzzle.Predefine.Notifications.ViewModels
{
    class FilterDialogConfirmViewModel : BindableBase, IInteractionRequestAware
    {
        /// <summary>
        /// This field is public so the view's code-behind can read and write the notification's
        /// fields directly.
        /// </summary>
        public FilterDialogConfirmNotification notification;

        private bool? _SelectAllChecked = false;
        public FilterDialogConfirmViewModel()
        {
            this.AcceptCommand = new DelegateCommand(this.Accept);
            this.CancelCommand = new DelegateCommand(this.Cancel);
            this.SelectAllCommand = new DelegateCommand(this.SelectAll);
            this.SelectAllChecked = false;
        }

        public DelegateCommand SelectAllCommand { get; private set; }

        public DelegateCommand AcceptCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// "全部"CheckBox选中状态
        /// </summary>
        public bool? SelectAllChecked
        {
            get
            {
                return _SelectAllChecked;
            }
            set
            {
                SetProperty(ref _SelectAllChecked, value);
            }
        }

        public void Accept()
        {
            if (notification != null)
                notification.Confirmed = true;

            FinishInteraction();
        }

        public void Cancel()
        {
            if (notification != null)
                notification.Confirmed = false;

            FinishInteraction();
        }

        private void SelectAll()
        {
            if (this.notification != null)
            {
                foreach (var item in notification.AllItems)
                {
                    // When the checkbox is indeterminate (null), every item keeps its current
                    // flag.
                    if (this.SelectAllChecked == true)
                    {
                        item.IsSelected = true;
                    }
                    else if (this.SelectAllChecked == false)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        #region IInteractionRequestAware 成员

        public Action FinishInteraction
        {
            get;
            set;
        }

        public INotification Notification
        {
            get
            {
                return notification;
            }
            set
            {
                // If any other notification type arrives, the field stays null. Accept and Cancel
                // then still close the dialog but record nothing, and SelectAll does nothing.
                notification = value as FilterDialogConfirmNotification;
                this.OnPropertyChanged(() => Notification);
            }
        }

        #endregion
    }
}
