using Puzzle.Predefine.Domains;
using TCQuoteAdvAPILib;
using TCQuoteWrapperAPILib;
using System;
using System.Collections.Generic;

namespace TCoreGreeksService
{
    internal partial class GreeksDataProvider
    {
        /// <summary>
        /// Keeps the scenario settings and listens to the quote API for the replies. Each provider asks under its
        /// own GreeksType, so only replies to its own request reach it.
        /// </summary>
        public GreeksDataProvider(decimal dTargetPrice, string strCurrentDate, string strEndDate, int iCount, decimal dInterval,
        decimal iChgIV, double dIV, QuoteAdvAPI objQuoteAdvAPI, TCQuoteAPIEx objQuoteAPIEx)
        {
            m_dTargetPrice = dTargetPrice;
            m_strCurrentDate = strCurrentDate;
            m_strEndDate = strEndDate;
            m_iCount = iCount;
            m_dInterval = dInterval;
            m_dChgIV = iChgIV;
            m_dIV = dIV;
            m_objQuoteAdvAPI = objQuoteAdvAPI;
            m_objQuoteAPIEx = objQuoteAPIEx;
            m_strGreeksType = Guid.NewGuid().ToString("N");
            m_arrSymbol = new List<string>();
            m_arrSubSymbol = new List<string>();
            m_mapResult = new Dictionary<string, Dictionary<decimal, PositionAnalyzerData>>();
            m_objQuoteAPIEx.OnQuoteDataSyn += OnQuoteDataSyn;
        }

        public void Dispose()
        {
            m_objQuoteAPIEx.OnQuoteDataSyn -= OnQuoteDataSyn;
            UnSubAllGreeks();
        }
    }
}
