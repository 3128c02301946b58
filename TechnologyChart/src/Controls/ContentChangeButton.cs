using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TechnologyChart.Controls
{
    /// <summary>
    /// A button that shows its first item on load; each click reports the shown item through
    /// OnSelectionChanged (the item names the action the click performs) and shows the next one,
    /// wrapping to the first.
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
                    selectedIndex = 0;
                    Content = Items[0];
                }
            };
            Click += (s, e) =>
            {
                if (selectedIndex == -1)
                {
                    return;
                }

                var item = Items[selectedIndex];
                selectedIndex = selectedIndex + 1 < Items.Count ? selectedIndex + 1 : 0;
                Content = Items[selectedIndex];
                OnSelectionChanged?.Invoke(this, item);
            };
        }

        public event Action<ContentChangeButton, object> OnSelectionChanged;

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }
}
