/*
 * Chooses a header style for each WPF collection group by its nesting level, fetching styles from
 * a lazily created shared UserControl4_1 instance.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Order
{
    public class GroupItemStyleSelector3 : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style;
            var group = item as CollectionViewGroup;
            DependencyObject parent = abc.GetParentObject(container);
            if (UserControl4_1.self == null) { UserControl4_1.self = new UserControl4_1(); }
            // Groups holding subgroups get the first-level style; bottom-level groups, whose
            // children are items, get the second-level one.
            if (!group.IsBottomLevel)
            {
                style = UserControl4_1.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            else
            {
                style = UserControl4_1.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
            }
            return style;
        }
        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup cvg = null;
            try
            {
                // Reads Parent by reflection, including non-public members; any exception, such as
                // a missing property, returns null.
                cvg = (CollectionViewGroup)group.GetType().GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception)
            {
                return null;
            }
            return cvg;
        }

    }
}
