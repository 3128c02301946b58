/*
 * Declares reference data for exchanges, class types and individual symbols. Readiness is
 * signalled by ServiceReady and IsSymbolInfoServiceReady, and changes by SymbolInfoUpdate.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface ISymbolInfoService
    {
        event Action ServiceReady;
        event Action SymbolInfoUpdate;
        /// <summary>
        /// A C# event does not replay earlier raisings, so code that subscribes to ServiceReady
        /// late should check this property first.
        /// </summary>
        Boolean IsSymbolInfoServiceReady { get; }

        #region TradeUnitExchangeServiceObject
        List<ExchangeInfo> GetAllExchangeInfos();
        List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType);
        IEnumerable<Tuple<String, String>> GetClassifications(String Classify, String Exchange, String Symbol, String Month, String CallPut);
        #endregion

        #region ClassTypeService

        List<ClassTypeInfo> GetAllClassInfos();
        List<ClassTypeInfo> GetClassInfos(SymbolType symbolType);
        /// <summary>
        /// The same expiration is offered as a String here and as a DateTime below.
        /// </summary>
        String GetExpirationDate(string symbol);
        DateTime GetExpirationDateByDateTime(string symbol);
        String GetUnderlying(String symbol);
        String GetUnderlyingF(String symbol);
        /// <summary>
        /// These overloads take symbolType as a string, while GetClassInfos takes the SymbolType
        /// type.
        /// </summary>
        ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType);
        ClassTypeInfo GetClassTypeInfo(string clissifyName, string exchangeCode, string classTypeInfoCode, string symbolType);
        ClassTypeInfo GetClassTypeInfoBySymbol(string symbol);

        #endregion

        #region Lookup
        /// <summary>
        /// pageIndex and getCount choose which slice of the matches for filterString is returned.
        /// </summary>
        SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, String filterString);
        #endregion

        #region SymbolInfoService
        SymbolInfoBase GetSymbolInfo(String symbol);
        decimal GetFactor(string symbol);
        decimal GetTickSize(string symbol);
        String GetADJ(string symbol);
        Boolean IsHot(SymbolInfoBase symbolInfoBase);
        List<string> GetSymbolListBySymbolKey(string symbolKey);
        #endregion
    }
}
