using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// Greeks and spread calculations shared by the option widgets.
    /// </summary>
    public interface IGreeksService
    {
        void InitializeVolatility();
        void EditSpread(object spread);
        void RemoveSpread(string symbol);
        void SetCustomGreekSetting(string setting);
        IGreeksDataProvider GetGreeksDataProvider(decimal targetPrice, string currentDate, string endDay, int count, decimal interval, decimal shock, double iv, string symbol);
    }

    /// <summary>
    /// Greeks and P&amp;L of a set of symbols over a price range.
    /// </summary>
    public interface IGreeksDataProvider : IDisposable
    {
        string CurrentDate { get; }
        decimal ChgIV { get; }
        void AddSymbol(string symbol);
        Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> GetGreeksAndPnlAsync();
    }

    /// <summary>
    /// Puts RTD formulas of a symbol or account on the clipboard for a spreadsheet.
    /// </summary>
    public interface IRTDService
    {
        void SetRTDToClipboard(string symbol);
        void SetRTDToClipboard(string[] symbols);
        void SetRTDToClipboard(string symbol, int type);
        void SetRTDToClipboard(string[] symbols, int type);
        void SetRTDToClipboard(string symbol, List<string> fields);
        void SetRTDToClipboard(string[] symbols, List<string> fields);
        void SetMarginRTDToClipboard(TradingAccount account, string field);
    }

    /// <summary>
    /// The shell's functions a widget may call: common properties and starting other programs.
    /// </summary>
    public interface II4FrameworkService
    {
        string GetAppCommonProperty(string key, string defaultValue);
        void ExecI4App(string app);
        void ExecMCApp(string app);
        void StartChildWindow(string name);
    }

    /// <summary>
    /// Trading sessions of symbols.
    /// </summary>
    public interface ITradingSessionService
    {
        Puzzle.Predefine.Domains.TradingSessionBase GetTradingSession(string symbol);
    }

    /// <summary>
    /// Marks a service that takes process messages from the shell.
    /// </summary>
    public interface IProcessMessageService
    {
    }
}
