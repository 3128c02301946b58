/*
 * Holds the saved state of one MDI child window so it can be rebuilt later. This covers its
 * position, size, stacking order and window state, the start-up parameter and menu context used to
 * reopen it, the settings of each of its tabs, and its topmost, detach, title and grouping flags.
 * It is plain data with no logic, and instances are kept in the container settings' layout list.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Windows;
using Puzzle.Predefine.Domains.Menu;

namespace WidgetsContainer
{
	internal class MdiChildSetting
	{
		#region Window Setting

		/// <summary>
		/// The Original values start as NaN, so an unset value can be told apart from a real zero
		/// coordinate or size.
		/// </summary>
		public double OriginalX { get; set; } = double.NaN;

		public double OriginalY { get; set; } = double.NaN;

		public double OriginalHeight { get; set; } = double.NaN;

		public double OriginalWidth { get; set; } = double.NaN;

		public double X { get; set; }

		public double Y { get; set; }

		public int Z { get; set; }

		public int GroupColorIndex { get; set; }

		public double Height { get; set; }

		public double Width { get; set; }

		public WindowState WindowState { get; set; }

		/// <summary>
		/// Like the Original values, the WindowNormal values stay NaN until something assigns them.
		/// </summary>
		public double WindowNormalX { get; set; } = double.NaN;

		public double WindowNormalY { get; set; } = double.NaN;

		public double WindowNormalHeight { get; set; } = double.NaN;

		public double WindowNormalWidth { get; set; } = double.NaN;

		#endregion

		#region MenuItem Setting

		public string StartUpParam { get; set; } = "";

		public MenuContext MenuContext { get; set; }

		public List<MenuContext> MenuContextList { get; set; }

		#endregion

		#region Tab Setting

		/// <summary>
		/// There is no setter: the list is created with the object, and callers add tab settings to
		/// it rather than replacing it.
		/// </summary>
		public List<TabItemSetting> SettingStringCollection { get; } = new List<TabItemSetting>();

		#endregion

		public bool Topmost { get; set; }

		public bool IsDetach { get; set; }

		public bool IsDetachTopmost { get; set; }

		public bool AutoHideTitle { get; set; }

		public bool IsGroupMdiChild { get; set; }

		public string MdiChildGroupId { get; set; } = "";

		public string DetachWindowGroupId { get; set; } = "";

		/// <summary>
		/// GroupID starts at -1, while every other int setting here starts at 0.
		/// </summary>
		public int GroupID { get; set; } = -1;
		public int SelectedIndex { get; set; }
		public List<string> FilterAccountList { get; set; } = new List<string>();
	}

	internal class TabItemSetting
	{
		public string SettingString { get; set; }

		/// <summary>
		/// A tab is single-line unless this is set to false.
		/// </summary>
		public bool IsTabSingleLine { get; set; } = true;

		public string CustomHeader { get; set; }

		public WPF.MDI.MdiChild.TabItemColorStatus ColorStatus { get; set; }
	}
}
