/*
 * Keeps a registry of chart lines keyed by line name. The registry is held in parallel
 * collections: the name list, a real-time-subscribed flag, a SubscriptionInfo carrying a fresh
 * Guid PiecewiseKey, a symbol-to-name reverse map, and the line's formula. CreateLine fills the
 * first four together and DeleteLine empties them together, so they stay in step. Formulas are
 * stored separately through SetFormula and need no registered line. FormulaItems and
 * CalculateAfterPercentage are plain properties with no logic here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IntercommoditySpread.Enums;

namespace IntercommoditySpread.Models
{
    internal class ChartManager
    {public bool CalculateAfterPercentage { get; set; }

        public ObservableCollection<FormulaItem> FormulaItems { get; set; } = new ObservableCollection<FormulaItem>();
        
        /// <summary>
        /// LineName列表
        /// </summary>
        private List<string> _lineNamesList = new List<string>();    
        
        /// <summary>
        /// lineName是否已经订阅过数据的字典
        /// </summary>
        private Dictionary<string, bool> _lineNameToIsSubRealTimeDict = new Dictionary<string, bool>();
        
        /// <summary>
        /// 不同的图线对应的订阅信息
        /// </summary>
        private Dictionary<string,SubscriptionInfo> _lineNameToHistoryInfoDict = new Dictionary<string, SubscriptionInfo>();
        
        /// <summary>
        /// 合约对应的图线名
        /// </summary>
        private Dictionary<string,string> _symbolToLineName = new Dictionary<string, string>();

        /// <summary>
        /// 图线名对应的公式
        /// </summary>
        private Dictionary<string,string> _lineNameToFormula = new Dictionary<string, string>();

        public ChartManager() { }

        public void CreateLine(string lineName, string symbol, SubscriptionType subscriptionType)
        {
            // An existing name is ignored silently. Each symbol can belong to only one line, since
            // Dictionary.Add throws for a symbol that is already mapped.
            if(!_lineNamesList.Contains(lineName))
            {
                _lineNamesList.Add(lineName);
                _lineNameToIsSubRealTimeDict.Add(lineName, false);
                // Each new line gets a new Guid key. A key held from a deleted or recreated line
                // therefore no longer matches in ContainsPiecewiseKey.
                _lineNameToHistoryInfoDict.Add(lineName, new SubscriptionInfo()
                {
                    Symbol = symbol,
                    PiecewiseKey = Guid.NewGuid().ToString(),
                    SubscriptionType = subscriptionType
                });
                _symbolToLineName.Add(symbol, lineName);
            }
        }

        public void DeleteLine(string lineName)
        {
            if (_lineNamesList.Contains(lineName))
            {
                // The symbol must be read from the subscription info before that entry is removed
                // below.
                _symbolToLineName.Remove(_lineNameToHistoryInfoDict[lineName].Symbol);
                _lineNamesList.Remove(lineName);
                _lineNameToIsSubRealTimeDict.Remove(lineName);
                _lineNameToHistoryInfoDict.Remove(lineName);
            }

            // The formula is removed even for an unregistered name, because SetFormula accepts any
            // name.
            _lineNameToFormula.Remove(lineName);
        }

        public void SetFormula(string lineName, string formula)
        {
            // The indexer adds or overwrites, so a line can hold only one formula.
            _lineNameToFormula[lineName] = formula;
        }

        public List<string> GetLineNameListClone()
        {
            // This is a copy, so callers can loop over it while lines are created or deleted.
            return _lineNamesList.ToList();
        }
        
        public List<string> GetLineNameList()
        {
            // This returns the live list, which changes with later CreateLine and DeleteLine
            // calls.
            return _lineNamesList;
        }

        public bool CanSubRealData(string lineName)
        {
            // Returns false both for an unknown name and for a line already marked as subscribed.
            return _lineNameToIsSubRealTimeDict.TryGetValue(lineName, out var isSubReal) && !isSubReal;
        }

        public void SetSubRealTimeStatus(string lineName,bool status)
        {
            // Unknown names are ignored, so no status entry appears for a line that does not
            // exist.
            if(_lineNameToIsSubRealTimeDict.ContainsKey(lineName))
            {
                _lineNameToIsSubRealTimeDict[lineName] = status;
            }
        }

        public bool ContainsPiecewiseKey(string piecewiseKey)
        {
            // A linear scan over all registered lines.
            return _lineNameToHistoryInfoDict.Count > 0 && _lineNameToHistoryInfoDict.Values.Any(i => i.PiecewiseKey == piecewiseKey);
        }

        public bool TryGetSubscriptionInfo(string lineName,out SubscriptionInfo subscriptionInfo)
        {
            if (_lineNameToHistoryInfoDict.TryGetValue(lineName, out var i))
            {
                subscriptionInfo = i;
                return true;
            }

            subscriptionInfo = null;
            return false;
        }

        public bool TryGetLineName(string symbol, out string lineName)
        {
            if (_symbolToLineName.TryGetValue(symbol, out var i))
            {
                lineName = i;
                return true;
            }

            // On a miss, the out value is the empty string, not null.
            lineName = "";
            return false;
        }

        public string GetFormula(string lineName)
        {
            // Returns null when no formula was set for the name.
            if (_lineNameToFormula.TryGetValue(lineName, out var i))
                return i;
            else
                return null;
        }
    }
}
