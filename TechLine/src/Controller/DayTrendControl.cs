using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using TechLine.Components;
using TechLine.Components.Base;
using MessageType = I4Framework.Define.MessageType;

namespace TechLine.Controller
{
    /// <summary>
    /// An intraday trend chart (TechApp's upper and lower charts): a MultiMainControl2 under the given binding
    /// name, and one chart row (TechLineContainer) per ';' entry of its layout string. An entry lists the
    /// indicators the row can show, split by '`', each "row:name:info:TechLine.Components.Type:params" or
    /// "row:TechLine.Components.Type:params"; the indicator types are created by name from this assembly.
    /// </summary>
    public class DayTrendControl : UserControl
    {
        public MultiMainControl mainControl;
        public bool m_hide;
        public string m_dayParams;

        private readonly string m_groupName;
        private readonly List<TechLineContainer> containers = new List<TechLineContainer>();
        private readonly List<List<BaseControl>> techs = new List<List<BaseControl>>();
        private readonly List<List<InfoItem>> infoItems = new List<List<InfoItem>>();

        public DayTrendControl(string techLines, string bindingName, string groupName, bool showInfo, string dayParams)
        {
            m_groupName = groupName;
            m_dayParams = dayParams;
            mainControl = new MultiMainControl2(bindingName);
            var grid = new Grid();
            Assembly tlassembly = Assembly.Load("TechLine");
            foreach (string row in techLines.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var container = new TechLineContainer { mainControl = mainControl, rowIndex = containers.Count };
                var rowTechs = new List<BaseControl>();
                var rowInfo = new List<InfoItem>();
                foreach (string entry in row.Split('`'))
                {
                    string[] parts = entry.Split(':');
                    int typeAt = parts.Length >= 4 ? 3 : 1;
                    Type type = tlassembly.GetType(parts[typeAt]);
                    var tech = type == null ? null : Activator.CreateInstance(type) as BaseControl;
                    if (tech == null)
                        continue;
                    tech.mainControl = mainControl;
                    tech.TC_row = container.rowIndex;
                    tech.TC_Params = parts[parts.Length - 1].Split(',');
                    tech.TC_ScaleInterface = container.scale;
                    tech.Visibility = rowTechs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                    container.Charts.Children.Add(tech);
                    mainControl.TC_AddComponent(tech);
                    rowTechs.Add(tech);
                    rowInfo.Add(new InfoItem { Text = typeAt == 3 ? parts[2] : type.Name, Visibility = showInfo ? Visibility.Visible : Visibility.Collapsed });
                }
                container.scale.TC_row = container.rowIndex;
                mainControl.TC_AddMainScale(container.scale);
                mainControl.TC_AddTechContainer(container);
                grid.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(container, containers.Count);
                grid.Children.Add(container);
                containers.Add(container);
                techs.Add(rowTechs);
                infoItems.Add(rowInfo);
            }
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainControl.AddTimeScale(grid, null, containers.Count);
            Content = grid;
            // The symbol its panel's opener sends on the group (OptionTrader: "ChangeSymbol1", "ChangeSymbol" + symbol).
            I4Framework.Func.RegisterMessage(this, groupName);
        }

        /// <summary>The first chart row.</summary>
        public TechLineContainer techControl
        {
            get { return containers.Count > 0 ? containers[0] : null; }
        }

        public void SetBrushCustomProperty(string key, string value)
        {
            mainControl.TC_GetGlobalValue(GlobalSettingType.BrushProperty, key, value);
            mainControl.TC_SetGlobalValue(GlobalSettingType.BrushProperty, key, value);
        }

        /// <summary>Shows or hides row <paramref name="row"/>'s indicator number <paramref name="index"/> (from 1), or the whole row for -1.</summary>
        public void showContainer(bool show, int row, int index)
        {
            if (row < 0 || row >= containers.Count)
                return;
            Visibility visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (index == -1)
            {
                foreach (BaseControl tech in techs[row])
                    tech.Visibility = visibility;
            }
            else if (index >= 1 && index <= techs[row].Count)
            {
                techs[row][index - 1].Visibility = visibility;
            }
        }

        /// <summary>The info labels of row <paramref name="row"/>: all of them for -1, else the one of indicator <paramref name="index"/> (from 1).</summary>
        public List<InfoItem> getInfoItemList(int row, int index)
        {
            if (row < 0 || row >= infoItems.Count)
                return new List<InfoItem>();
            if (index == -1)
                return infoItems[row];
            if (index >= 1 && index <= infoItems[row].Count)
                return new List<InfoItem> { infoItems[row][index - 1] };
            return new List<InfoItem>();
        }

        /// <summary>
        /// Puts labels in row <paramref name="row"/>'s info strip (itype 1) or takes them out (any other itype), as
        /// InfoItemContainer.setInfoItem does: all of <paramref name="items"/> for index -1, else the one at index (from 1).
        /// </summary>
        public void setInfoItemList(int row, List<InfoItem> items, int itype, int index)
        {
            if (row < 0 || row >= containers.Count)
                return;
            Panel strip = containers[row].stackPanel_infoitem;
            for (int i = 0; i < items.Count; i++)
            {
                if (index != -1 && i != index - 1)
                    continue;
                InfoItem item = items[i];
                if (itype == 1)
                {
                    if (strip.Children.Contains(item))
                        continue;
                    (item.Parent as Panel)?.Children.Remove(item);
                    strip.Children.Add(item);
                }
                else
                {
                    strip.Children.Remove(item);
                }
            }
        }

        /// <summary>A symbol sent to this chart's group (or to every chart, i3SendTopic) loads its minute bars.</summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, string Group)
        {
            if (Group != m_groupName && Group != "i3SendTopic")
                return;
            var dataObject = MsgData as TCoreAPI.DataObject;
            if (dataObject == null || string.IsNullOrEmpty(dataObject.Symbol))
                return;
            mainControl.TC_GetKData(dataObject.Symbol, DateTime.Now.ToString("yyyyMMdd"), mainControl.TC_ViewsCount, (int)TypePeriod.Minute, 0, 1, 1);
        }

        public void TC_Close()
        {
            mainControl.TC_Clear();
        }
    }
}
