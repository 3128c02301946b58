/*
 * Holds the saved layout of the container window: its state, bounds, fixed-layout and auto-resize
 * flags, one setting per child window, a set of child GUID strings, names and a DPI scale that
 * defaults to 1.0.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using Predefine.Domains.Infrastructure.ConfigData;
using System.Windows;
using System;

namespace WidgetsContainer
{
	internal class MdiContainerSettings : ConfigJsonData
	{
		public WindowState WindowState { get; set; }

		public bool IsFixLayout { get; set; }

		public bool IsAutoResize { get; set; }

		public double X { get; set; }

		public double Y { get; set; }

		public double Height { get; set; }  

		public double Width { get; set; }

		/// <summary>
		/// Both collections have no setter and are filled in place; the HashSet keeps each GUID
		/// string once.
		/// </summary>
		public List<MdiChildSetting> LayoutSettingCollection { get; } = new List<MdiChildSetting>();

		public HashSet<String> ChildLayoutSettingCollectionGuid { get; } = new HashSet<string>();

		public string StartRegionType { get; set; }

		public string WindowName { get; set; }
		public string FileName { get; set; }
		public double ContainerWidth { get; set; }
		public double ContainerHeight { get; set; }
		public double DpiScale { get; set; } = 1.0;

	}
}
