/*
 * Orders PositionSummary rows by one column, reading each cell through the PositionSummary indexer
 * and turning its text into a number. Direction 2 sorts ascending, and any other value sorts
 * descending; direction 3 also drops a leading minus so that values compare by magnitude. Blank or
 * "-" cells become a ±9999999999 placeholder chosen so they land last in either direction. Arrow
 * markers become signs, and a trailing percent sign is removed before parsing.
 */
#nullable disable
using PositionTracker.DataModels;
using I4Framework;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace PositionTracker.Views
{
    public class SmartPositionSummarySorter : IComparer<object>
    {
        private String _colName;
        public int _directionType { get; private set; }

        public SmartPositionSummarySorter(int directionType, String colName)
        {
            try
            {
                this._directionType = directionType;
                this._colName = colName;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public int Compare(object x, object y)
        {
            try
            {
                // A non-PositionSummary argument yields null here, the indexer then throws, and
                // the catch returns 0 so the pair compares equal.
                PositionSummary wLeft = x as PositionSummary;
                PositionSummary wRight = y as PositionSummary;

                String strLeft = null;
                String strRight = null;

                if (wLeft[_colName] == null || string.IsNullOrEmpty(wLeft[_colName].ToString()))
                {
                    // Ascending uses the large positive placeholder and descending the large
                    // negative one, so a missing cell sorts after every real value either way.
                    if (_directionType == 2)
                        strLeft = "9999999999";
                    else
                        strLeft = "-9999999999";
                }
                else
                    strLeft = wLeft[_colName].ToString();

                if (strLeft.Equals("-"))
                {
                    if (_directionType == 2)
                        strLeft = "9999999999";
                    else
                        strLeft = "-9999999999";
                }

                if (wRight[_colName] == null || string.IsNullOrEmpty(wRight[_colName].ToString()))
                {
                    if (_directionType == 2)
                        strRight = "9999999999";
                    else
                        strRight = "-9999999999";
                }
                else
                    strRight = wRight[_colName].ToString();

                if (strRight.Equals("-"))
                {
                    if (_directionType == 2)
                        strRight = "9999999999";
                    else
                        strRight = "-9999999999";
                }

                // Only the text after the first marker is kept: "▲12" becomes "12" and "▼12"
                // becomes "-12".
                if (strLeft.Contains("▲"))
                    strLeft = strLeft.Split('▲')[1];
                else if (strLeft.Contains("▼"))
                    strLeft = "-" + strLeft.Split('▼')[1];

                if (strRight.Contains("▲"))
                    strRight = strRight.Split('▲')[1];
                else if (strRight.Contains("▼"))
                    strRight = "-" + strRight.Split('▼')[1];

                // Drops the last character as the percent sign, so "3.5%" becomes "3.5".
                if (strLeft.Contains("%"))
                    strLeft = strLeft.Remove(strLeft.Length - 1, 1);
                if (strRight.Contains("%"))
                    strRight = strRight.Remove(strRight.Length - 1, 1);

                if (_directionType == 3)
                {
                    // Removes the first character as the sign, so "-12" becomes "12". The
                    // placeholder keeps its sign so that blanks still sort last.
                    if (strLeft.Contains('-') && !strLeft.Equals("-9999999999"))
                        strLeft = strLeft.Remove(0, 1);
                    if (strRight.Contains('-') && !strRight.Equals("-9999999999"))
                        strRight = strRight.Remove(0, 1);
                }

                decimal intLeft;
                decimal intRight;
                // A failed parse leaves the out value at 0.
                bool bLeft = decimal.TryParse(strLeft, out intLeft);
                bool bRight = decimal.TryParse(strRight, out intRight);

                // Values left empty or "-" by the stripping above, such as "%" or "▼", are placed
                // after the other value.
                if (strLeft.Equals("-") || string.IsNullOrEmpty(strLeft))
                    return 1;
                if (strRight.Equals("-") || string.IsNullOrEmpty(strRight))
                    return -1;

                // Text is compared only when neither side parses. If just one side parses, the
                // other counts as 0, so "abc" against "5" compares as 0 against 5.
                if (!bLeft && !bRight)
                {
                    if (_directionType == 2)
                        return strLeft.CompareTo(strRight);
                    else
                        return strRight.CompareTo(strLeft);
                }
                else
                {
                    if (_directionType == 2)
                        return intLeft.CompareTo(intRight);
                    else
                        return intRight.CompareTo(intLeft);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return 0;
        }
    }
    }
