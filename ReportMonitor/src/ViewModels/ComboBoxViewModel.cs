/*
 * Wraps a ComboBoxData model as a bindable item that holds display text and a Tag, notifying only
 * on real changes. Equality between items is defined by Tag alone.
 */
using ReportMonitor.Models;
using System;

namespace ReportMonitor.ViewModels
{
    public class ComboBoxViewModel: ViewModelBase, IEquatable<ComboBoxViewModel>
    {
        ComboBoxData m_objModel = new ComboBoxData();
        public ComboBoxViewModel()
        {
        }
        public string ComboBoxItem
        {
            get
            {
                return this.m_objModel.ComboBoxItem;
            }
            set
            {
                if (this.m_objModel.ComboBoxItem == value)
                    return;
                this.m_objModel.ComboBoxItem = value;
                this.OnPropertyChanged("ComboBoxItem");
            }
        }

        public string Tag
        {
            get
            {
                return this.m_objModel.Tag;
            }
            set
            {
                if (this.m_objModel.Tag == value)
                    return;
                this.m_objModel.Tag = value;
                this.OnPropertyChanged("Tag");
            }
        }

        public bool Equals(ComboBoxViewModel other)
        {
            // Uses string.Equals, which is ordinal and case-sensitive. Two items with different
            // ComboBoxItem text but the same Tag count as equal. Both this Tag and other must be
            // non-null.
            return Tag.Equals(other.Tag);
        }
    }
}
