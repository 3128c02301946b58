/*
 * Orders PositionDataViewModel rows for a sort on one named column. Rows flagged top-most come
 * first, then rows whose cell is null, and neither rule depends on the direction. Other cells are
 * turned into strings and compared as decimals when either one parses, otherwise as strings, with
 * the operands swapped for descending order.
 */
using CombPositionModule.Models;
using CombPositionModule.ViewModels;
using I4Framework;
using CommonServiceLocator;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Serialization;
using TCoreAPI;

namespace CombPositionModule.Views
{
    public class SmartSorter : System.Collections.IComparer
    {
        /// <summary>
        /// Key used to index each row for the cell value being compared.
        /// </summary>
        string _colName;
        public ListSortDirection _direction { get; private set; }
        public SmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }
        public int Compare(object x, object y)
        {
            PositionDataViewModel rowX = x as PositionDataViewModel;
            PositionDataViewModel rowY = y as PositionDataViewModel;

            // A top-most row always sorts before the other one, whatever the direction. If both
            // are top-most, they compare as equal.
            if (rowX.IsTopMost) { return rowY.IsTopMost ? 0 : -1; }
            if (rowY.IsTopMost) { return 1; }

            // Null cells sort before non-null ones in both directions, because this check does not
            // consult _direction.
            if (rowX[_colName] == null)
            {
                return rowY[_colName] == null ? 0 : -1;
            }
            if (rowY[_colName] == null)
            {
                return 1;
            }

            string strX = rowX[_colName].ToString();
            string strY = rowY[_colName].ToString();

            // A failed TryParse leaves 0, so when only one side is numeric the other counts as
            // zero: ascending "abc" against "5" compares 0 with 5 and returns -1.
            decimal nValueX = 0;
            bool bIsNumberX = decimal.TryParse(strX, out nValueX);
            decimal nValueY = 0;
            bool bIsNumberY = decimal.TryParse(strY, out nValueY);
            if (!bIsNumberX && !bIsNumberY)
            {
                // Neither side is numeric here, so string CompareTo applies, which uses
                // culture-sensitive ordering.
                if (_direction == ListSortDirection.Ascending)
                {
                    return strX.CompareTo(strY);
                }
                else
                {
                    return strY.CompareTo(strX);
                }
            }
            else
            {
                if (_direction == ListSortDirection.Ascending)
                {
                    return nValueX.CompareTo(nValueY);
                }
                else
                {
                    return nValueY.CompareTo(nValueX);
                }
            }
        }
    }
}
