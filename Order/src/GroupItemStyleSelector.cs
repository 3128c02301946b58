/*
 * Chooses the header style for a WPF collection group: a group that holds subgroups gets the
 * first-level style, and a group that holds items directly gets the second-level style. Both
 * styles are looked up in the resources of a newly created ExerciseStatus. A helper reads a
 * group's Parent through reflection.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Reflection;

namespace Order
{
    public class GroupItemStyleSelector : StyleSelector
    {

        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style;
            var group = item as CollectionViewGroup;
            var parent = abc.GetParentObject(container);
            var status = new ExerciseStatus();
            if (!group.IsBottomLevel)
                style = status.FindResource("GroupHeaderStyleFirstLevel") as Style;
            else
                style = status.FindResource("GroupHeaderStyleSecondLevel") as Style;
            return style;
        }

        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup parent = null;
            try
            {
                // The lookup includes non-public instance properties, so Parent is found even when
                // it is not public.
                parent = (CollectionViewGroup)
                    group.GetType().GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception)
            {
                // A missing property, a null value from GetProperty, or a value of another type
                // ends here as null instead of an exception.
                return null;
            }
            return parent;
        }
    }
}
