using System.Collections.Generic;
using TechnologyChart.DataStruct;
using TechnologyChart.Model;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// Interval picker over the shared list: minute bars from 1 to 60, plus daily bars.
    /// </summary>
    public class IntervalComboBoxViewModel : ComboBoxViewModelBase<KTypeItem>
    {
        private static readonly object lockObject = new object();

        /// <summary>
        /// Maps bar kind and interval to the shared item, so setting Interval or KType can select
        /// the matching entry.
        /// </summary>
        private static readonly Dictionary<KTypeEnum, Dictionary<int, KTypeItem>> map = new Dictionary<KTypeEnum, Dictionary<int, KTypeItem>>();

        public IntervalComboBoxViewModel()
        {
            lock (lockObject)
            {
                // Only the first instance fills the shared list and map. The lock stops two
                // constructors from adding the same keys twice, which Dictionary.Add would reject.
                if (this.ItemsSource.Count == 0)
                {
                    map.Add(KTypeEnum.Minutes, new Dictionary<int, KTypeItem>());
                    map.Add(KTypeEnum.Days, new Dictionary<int, KTypeItem>());

                    AddKTypeItem(KTypeEnum.Minutes, 1);
                    AddKTypeItem(KTypeEnum.Minutes, 3);
                    AddKTypeItem(KTypeEnum.Minutes, 5);
                    AddKTypeItem(KTypeEnum.Minutes, 10);
                    AddKTypeItem(KTypeEnum.Minutes, 15);
                    AddKTypeItem(KTypeEnum.Minutes, 30);
                    AddKTypeItem(KTypeEnum.Minutes, 60);
                    AddKTypeItem(KTypeEnum.Days, 1);
                }

                // Every instance starts on the first item, 1 minute bars.
                if (this.ItemsSource.Count > 0)
                {
                    this.SelectedItem = this.ItemsSource[0];
                }
            }

            void AddKTypeItem(KTypeEnum kType, int interval)
            {
                KTypeItem item = new KTypeItem(kType, interval);
                map[item.KType].Add(item.Interval, item);
                this.ItemsSource.Add(item);
            }
        }

        private int interval;

        public int Interval
        {
            get
            {
                return this.interval;
            }
            set
            {
                if (this.interval == value)
                {
                    return;
                }

                this.interval = value;

                RaisePropertyChanged("Interval");

                // A pair with no item, such as Days with 5, changes the value but leaves the
                // selection as it was.
                if (map.ContainsKey(this.KType) && map[this.KType].ContainsKey(value))
                {
                    this.SelectedItem = map[this.KType][value];
                }
            }
        }

        private KTypeEnum kType;

        public KTypeEnum KType
        {
            get
            {
                return this.kType;
            }
            set
            {
                if (this.kType == value)
                {
                    return;
                }

                this.kType = value;

                RaisePropertyChanged("KType");

                if (map.ContainsKey(value) && map[value].ContainsKey(this.Interval))
                {
                    this.SelectedItem = map[value][this.Interval];
                }
            }
        }

        protected override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();

            KTypeItem selectedItem = this.SelectedItem;
            if (selectedItem != null)
            {
                this.KType = selectedItem.KType;
                this.Interval = selectedItem.Interval;
            }
        }

        /// <summary>
        /// Interval is set before KType. For example, a saved Days/1 applied while on Minutes/5
        /// selects Minutes/1 first and then Days/1.
        /// </summary>
        public void SetLayoutSave(LayoutSave layoutSave)
        {
            this.Interval = layoutSave.Interval;
            this.KType = layoutSave.KType;
        }
    }
}
