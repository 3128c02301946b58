using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WidgetsContainer.Services
{
    /// <summary>Hands out the workspace's one quote service, whatever name is asked.</summary>
    public class QuoteServiceFactory : IQuoteServiceFactory
    {
        private readonly IQuoteService service;
        public QuoteServiceFactory(IQuoteService service) { this.service = service; }
        public IQuoteService FetchQuoteService(string name) { return service; }
        public IQuoteService FetchQuoteService() { return service; }
    }

    /// <summary>A symbol's trading hours, from the tradable time the core gives for it.</summary>
    public class TradingSessionService : ITradingSessionService
    {
        public Puzzle.Predefine.Domains.TradingSessionBase GetTradingSession(string symbol)
        {
            return new Puzzle.Predefine.Domains.TradingSessionBase(symbol, TCoreAPI.Util.GetInstrumentInfo(symbol).TradableTime);
        }
    }

    /// <summary>Hands out the workspace's one order service, whatever name is asked.</summary>
    public class OrderServiceFactory : IOrderServiceFactory
    {
        private readonly IOrderService service;
        public OrderServiceFactory(IOrderService service) { this.service = service; }
        public IOrderService FetchOrderService(string name) { return service; }
        public IOrderService FetchOrderService() { return service; }
    }

    /// <summary>Queues by id (one per id) on which the trading services run their work sets and stores.</summary>
    public class DedicatedEventServiceFactory : IDedicatedEventServiceFactory
    {
        private readonly Dictionary<string, object> sharedCache = new Dictionary<string, object>();
        private readonly ConcurrentDictionary<string, DedicatedEventService> services = new ConcurrentDictionary<string, DedicatedEventService>();

        public IDedicatedEventService FetchDedicatedEventService(string id, int mode = 0)
        {
            return services.GetOrAdd(id, key => new DedicatedEventService(key, sharedCache));
        }

        public void DestroyDedicatedEventService(string id)
        {
            DedicatedEventService service;
            if (services.TryRemove(id, out service)) service.Stop();
        }
    }

    /// <summary>Runs, in feed order on one background thread, the task registered for each fed item's type
    /// (or the item's own DedicateTask) with its key, value, the queue's cache and the cache all queues share.</summary>
    public class DedicatedEventService : IDedicatedEventService
    {
        private readonly Dictionary<Type, Action<string, object, Dictionary<string, object>, Dictionary<string, object>>> tasks = new Dictionary<Type, Action<string, object, Dictionary<string, object>, Dictionary<string, object>>>();
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        private readonly Dictionary<string, object> sharedCache;
        private readonly BlockingCollection<object> queue = new BlockingCollection<object>();

        public DedicatedEventService(string id, Dictionary<string, object> sharedCache)
        {
            this.sharedCache = sharedCache;
            new Thread(Run) { IsBackground = true, Name = "DedicatedEventService " + id }.Start();
        }

        public IDedicatedEventService AddTask(string name, Type itemType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> task)
        {
            lock (tasks) tasks[itemType] = task;
            return this;
        }

        public void Feed(object item) { if (!queue.IsAddingCompleted) queue.Add(item); }

        public void Stop() { queue.CompleteAdding(); }

        private void Run()
        {
            foreach (object item in queue.GetConsumingEnumerable())
            {
                EPDedicatedEventBase e = item as EPDedicatedEventBase;
                if (e == null) continue;
                Action<string, object, Dictionary<string, object>, Dictionary<string, object>> task;
                lock (tasks) tasks.TryGetValue(item.GetType(), out task);
                task = task ?? e.DedicateTask;
                try { task?.Invoke(e.Key, e.Value, cache, sharedCache); }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }
        }
    }

    /// <summary>The shell's functions for widgets: common properties from the framework, and program starts
    /// sent to the app manager as the core topics it handles (App_ExecApp "appid?args", App_ExecMCApp "name,tag").</summary>
    public class I4FrameworkService : II4FrameworkService
    {
        public string GetAppCommonProperty(string key, string defaultValue) { return string.Concat(Func.GetAppCommonProperty(key, defaultValue)); }
        public void ExecI4App(string app) { TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_ExecApp", 0, app); }
        public void ExecMCApp(string app) { TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_ExecMCApp", 0, app); }
        public void StartChildWindow(string name) { ExecI4App(name); }
    }

    /// <summary>Puts RTD formulas on the clipboard, in the form the order pages write them:
    /// =RTD("IRTDT",,"&lt;topic&gt;","&lt;key&gt;","&lt;field&gt;"), a row per symbol, fields tab-separated.</summary>
    public class RTDService : IRTDService
    {
        public void SetRTDToClipboard(string symbol) { SetRTDToClipboard(new[] { symbol }, new List<string>()); }
        public void SetRTDToClipboard(string[] symbols) { SetRTDToClipboard(symbols, new List<string>()); }
        public void SetRTDToClipboard(string symbol, int type) { SetRTDToClipboard(new[] { symbol }, new List<string>()); }
        public void SetRTDToClipboard(string[] symbols, int type) { SetRTDToClipboard(symbols, new List<string>()); }
        public void SetRTDToClipboard(string symbol, List<string> fields) { SetRTDToClipboard(new[] { symbol }, fields); }
        public void SetRTDToClipboard(string[] symbols, List<string> fields) { SetText(Formulas("Quote", symbols, fields)); }
        public void SetMarginRTDToClipboard(TradingAccount account, string field) { SetText(Formulas("Margin", new[] { account.BrokerId + "-" + account.AccountId }, new List<string> { field })); }

        public static string Formulas(string topic, string[] keys, List<string> fields)
        {
            return string.Join(Environment.NewLine, keys.Select(key => fields.Count == 0
                ? "=RTD(\"IRTDT\",,\"" + topic + "\",\"" + key + "\")"
                : string.Join("\t", fields.Select(field => "=RTD(\"IRTDT\",,\"" + topic + "\",\"" + key + "\",\"" + field + "\")"))));
        }

        private static void SetText(string text) { System.Windows.Clipboard.SetText(text); }
    }
}
