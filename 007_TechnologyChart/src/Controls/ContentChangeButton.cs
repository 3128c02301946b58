using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TechnologyChart.Controls
{
    /// <summary>
    /// A button that steps through its Items on each click (wrapping to the first), shows the
    /// current one and reports it through OnSelectionChanged. (067's OptionQuoteSheets holds the
    /// same control; that part is not in the build, so the chart has its own.)
    /// </summary>
    [ContentProperty("Items")]
    public class ContentChangeButton : Button
    {
        private int selectedIndex = -1;

        public ContentChangeButton()
        {
            Loaded += (s, e) =>
            {
                if (selectedIndex == -1 && Items.Count != 0)
                {
                    Select(0);
                }
            };
            Click += (s, e) => Select(selectedIndex + 1 < Items.Count ? selectedIndex + 1 : 0);
        }

        public event Action<ContentChangeButton, object> OnSelectionChanged;

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        private void Select(int index)
        {
            if (index >= Items.Count)
            {
                return;
            }

            selectedIndex = index;
            Content = Items[index];
            OnSelectionChanged?.Invoke(this, Items[index]);
        }
    }
}
