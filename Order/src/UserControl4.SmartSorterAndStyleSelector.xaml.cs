/*
 * Supplies sorting and grouping helpers for the position list. SmartSorter orders PositionData
 * rows by one named column, numerically when values parse as decimals. fr refreshes the shared
 * UserControl5 view and logs any failure. GroupItemStyleSelector2 picks group header styles from
 * the resources of the shared UserControl4.self instance, based on how many groupings group_list
 * holds.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Panel = System.Windows.Controls.Panel;
using Timer = System.Windows.Forms.Timer;


namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Compares PositionData rows by the column named in _colName, read through the row
        /// indexer. The direction only flips the final value comparison.
        /// </summary>
        public class SmartSorter : System.Collections.IComparer
        {
            string _colName;
            public ListSortDirection _direction { get; private set; }

            public SmartSorter(ListSortDirection direction, string colName)
            {
                this._direction = direction;
                this._colName = colName;
            }
            public int Compare(object x, object y)
            {
                var varX = x as PositionData;
                var varY = y as PositionData;
                // Top-most rows always come first whatever the direction, and two top-most rows
                // count as equal.
                if (varX.IsTopMost == true) { return varY.IsTopMost == true ? 0 : -1; }
                if (varY.IsTopMost == true) { return 1; }
                // Null cells sort before non-null ones in both directions.
                if (varX[_colName] == null) { return varY[_colName] == null ? 0 : -1; }
                if (varY[_colName] == null) { return 1; }
                string xpName = varX[_colName].ToString();
                string ypName = varY[_colName].ToString();

                decimal xpero;
                decimal ypero;
                // When only one value parses, the other keeps TryParse's output of 0 and is
                // compared as zero.
                var resultX = decimal.TryParse(xpName, out xpero);
                var resultY = decimal.TryParse(ypName, out ypero);

                if (!resultX && !resultY)
                {
                    if (_direction == ListSortDirection.Ascending)
                    {
                        return xpName.CompareTo(ypName);
                    }
                    else
                    {
                        return ypName.CompareTo(xpName);
                    }
                }

                // Numeric order puts "9" before "10" when ascending, which plain string order
                // would reverse.
                if (_direction == ListSortDirection.Ascending)
                {
                    return xpero.CompareTo(ypero);
                }
                else
                {
                    return ypero.CompareTo(xpero);
                }
            }
        }

        /// <summary>
        /// Refreshes the shared UserControl5 view when it exists, so sorting and grouping are
        /// applied again. Errors are logged instead of thrown.
        /// </summary>
        private void fr()
        {
            try
            {
                if (UserControl5.view != null)
                {
                    UserControl5.view.Refresh();
                }
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                    new string[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }
    }

    public class GroupItemStyleSelector2 : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style sty;

            var groupItem = item as CollectionViewGroup;
            var obj = abc.GetParentObject(container);


            // Creates the shared instance on demand so that its resources and group_list can be
            // read.
            if (UserControl4.self == null) { UserControl4.self = new UserControl4(); }
            // With more than one grouping, bottom-level groups get the second-level header and
            // outer groups the first-level one. A single grouping always uses the first-level
            // header.
            if (UserControl4.self.group_list.Count > 1)
            {
                if (!groupItem.IsBottomLevel)
                {
                    sty = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
                }
                else
                {
                    sty = UserControl4.self.FindResource("GroupHeaderStyleSecondLevel") as Style;  //最後一組用第二組
                }
            }
            else { sty = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style; }

            return sty;
        }
        /// <summary>
        /// Reads the Parent property through reflection, including non-public members, and returns
        /// null if the lookup or the read throws.
        /// </summary>
        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup parent = null;

            try
            {
                parent = (CollectionViewGroup)group.GetType().GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception)
            {
                return null;
            }
            return parent;
        }
    }
}
