/*
 * Chooses a header style for grouped items: groups that contain subgroups get the first-level
 * style, and bottom-level groups get the second-level one, both looked up as named resources.
 * GetParent reads a group's non-public Parent property by reflection.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace StrategyMonitor.Views
{
	public class GroupItemStyleSelector : StyleSelector
	{
		public override
		Style SelectStyle(object item, DependencyObject container)
		{
			CollectionViewGroup group = item as CollectionViewGroup;
			DependencyObject ob = container.GetParentObject();

			if (group.IsBottomLevel == false)
			{
				//GroupHeader
				return I4Framework.Func.GetResource("StrategyManager_GroupHeaderStyleFirstLevel") as Style;
			}
			else
			{
				// The as cast yields null when the resource is not a Style.
				return I4Framework.Func.GetResource("StrategyManager_GroupHeaderStyleSecondLevel") as Style;
			}
		}

		public CollectionViewGroup GetParent(CollectionViewGroup group)
		{
			//parent field is internal, need reflection
			CollectionViewGroup c = null;
			try
			{
				// If no Parent property is found, GetProperty returns null and GetValue throws, so
				// the catch returns null.
				c = (CollectionViewGroup)group.GetType().GetProperty("Parent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(group, null);
			}
			catch (Exception)
			{
				return null;
			}

			return c;
		}
	}
}
