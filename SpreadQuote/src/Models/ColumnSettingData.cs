/*
 * Holds a column name and its checked flag; ColumnSettingDataViewModel wraps one instance and
 * raises change notifications when either value changes.
 */
using SpreadQuote.ViewModels;
using System;

namespace SpreadQuote.Models
{
    internal class ColumnSettingData
    {
        public string Name
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public Boolean Check
        {
            get { return check; }
            set { check = value; }
        }

        #region private

        //私有變數-商品名稱
        private string columnName;
        //私有變數-顯示勾選
        private bool check;

        #endregion
    }
}
