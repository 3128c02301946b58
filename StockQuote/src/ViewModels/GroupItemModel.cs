/*
 * Models a collapsible group header row that lives in the same flat collection as the quote rows.
 * The group keeps its own list of QuoteItemModel rows. Setting IsExpanded to a new value finds the
 * header in the shared collection by GroupName. It then either inserts the group's rows directly
 * after the header or removes as many rows after it as were inserted at the last expand.
 * AddQuoteItem only records a row, so a row added while the group is expanded appears after the
 * next collapse and expand.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace StockQuote.ViewModels
{
    public class GroupItemModel : BindableBase
    {
        #region 別名
        /// <summary>
        /// 別名
        /// </summary>
        private string _GroupName;
        public string GroupName
        {
            get { return _GroupName; }

            set
            {
                if (_GroupName == value)
                    return;

                _GroupName = value;

                RaisePropertyChanged("GroupName");
            }
        }
        #endregion

        #region 是否展開
        /// <summary>
        /// 是否展開
        /// </summary>
        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    this.RaisePropertyChanged("IsExpanded");

                    //更新Child的Visibility
                    UpdateVisibility();
                }
            }
        }
        #endregion

        /// <summary>
        /// The collection is shared with the view and other headers. This class only locates itself
        /// in it and inserts or removes rows right after its own position.
        /// </summary>
        private ObservableCollection<BindableBase> m_arrItemsSource;
        private List<QuoteItemModel> m_arrQuoteItem = new List<QuoteItemModel>();
        /// <summary>
        /// Holds the number of rows inserted at the last expand. Collapse removes exactly this
        /// many, even if AddQuoteItem ran in between.
        /// </summary>
        private int m_iShownCount;

        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="arrItemsSource">報價表格的來源</param>
        public GroupItemModel(ObservableCollection<BindableBase> arrItemsSource)
        {
            this.m_arrItemsSource = arrItemsSource;
        }
        /// <summary>
        /// 插入報價表格來源
        /// </summary>
        /// <param name="objQuoteItem"></param>
        public void AddQuoteItem(QuoteItemModel objQuoteItem)
        {
            m_arrQuoteItem.Add(objQuoteItem);
        }
        /// <summary>
        /// 更新顯示
        /// </summary>
        private void UpdateVisibility()
        {
            if (m_arrItemsSource == null)
            {
                return;
            }


            for (int iIndex = 0; iIndex < m_arrItemsSource.Count; iIndex++)
            {
                var obj = m_arrItemsSource[iIndex] as GroupItemModel;
                if (obj == null)
                {
                    continue;
                }
                
                // Headers are matched by name, so if two headers share a GroupName, the first one
                // in the collection is the one expanded or collapsed.
                if (obj.GroupName != this.GroupName)
                {
                    continue;
                }
                if (IsExpanded)
                {
                    ProcessVisible(iIndex);
                }
                else
                {
                    ProcessHidden(iIndex);
                }
                return;

            }
        }
        /// <summary>
        /// 將報價表格的來源加到畫面上
        /// </summary>
        /// <param name="iGroupIndex"></param>
        private void ProcessVisible(int iGroupIndex)
        {
            m_iShownCount = m_arrQuoteItem.Count;
            // Inserting in reverse at the same slot keeps the original order. With the header at 2
            // and rows A, B, C: C goes to 3, B then pushes it to 4, and A ends at 3, giving A, B,
            // C at 3 to 5.
            for (int iIndex = m_arrQuoteItem.Count - 1; iIndex >= 0; iIndex--)
            {
                m_arrItemsSource.Insert(iGroupIndex + 1, m_arrQuoteItem[iIndex]);
            }
        }
        /// <summary>
        /// 將報價表格的來源移除畫面上
        /// </summary>
        /// <param name="iGroupIndex"></param>
        private void ProcessHidden(int iGroupIndex)
        {
            // Assumes the header is followed by exactly the rows inserted at the last expand. Removing
            // from the last one backwards keeps the lower indices valid. Example: header at 2 with
            // 3 items removes 5, 4, 3.
            int iEndIndex = iGroupIndex + m_iShownCount;
            for (int iIndex = 0; iIndex < m_iShownCount; iIndex++)
            {
                m_arrItemsSource.RemoveAt(iEndIndex--);
            }
        }
    }
}
