using System;
using System.Collections.Generic;
using System.Threading;

namespace TCoreOrderService
{
    public partial class TCoreOrderService
    {
        /// <summary>
        /// A background thread that runs one pass of its work each time it is resumed; resumes that come while a
        /// pass runs lead to one more pass.
        /// </summary>
        private abstract class ResumableWorker
        {
            private readonly AutoResetEvent _resume = new AutoResetEvent(false);
            protected readonly TCoreOrderService _service;

            protected ResumableWorker(TCoreOrderService service)
            {
                _service = service;
            }

            public void Start()
            {
                new Thread(Run) { IsBackground = true, Name = GetType().Name }.Start();
            }

            public void Resume()
            {
                _resume.Set();
            }

            private void Run()
            {
                while (true)
                {
                    _resume.WaitOne();
                    try
                    {
                        DoWork();
                    }
                    catch (Exception ex)
                    {
                        _logManager?.Error(_service, ex);
                    }
                }
            }

            protected abstract void DoWork();
        }

        private class LeavesQtyWorker : ResumableWorker
        {
            public LeavesQtyWorker(TCoreOrderService service) : base(service) { }
            protected override void DoWork() { FireLeavesQty(_service); }
        }

        private class StrategyReportWorker : ResumableWorker
        {
            public StrategyReportWorker(TCoreOrderService service) : base(service) { }
            protected override void DoWork() { _service.FetchStrategyReport(); }
        }

        private class SlicedReportWorker : ResumableWorker
        {
            public SlicedReportWorker(TCoreOrderService service) : base(service) { }
            protected override void DoWork() { _service.FetchSlicedReport(); }
        }

        /// <summary>
        /// Takes the queued position notifications ("type^accountMask") with their latest count and hands each to
        /// the handler of its type: the account's positions (7, 14, 6), group account (33), strategy (34),
        /// simulated (35) or spread (36) positions.
        /// </summary>
        private class PositionUpdateWorker : ResumableWorker
        {
            private readonly bool _bGroup;

            public PositionUpdateWorker(TCoreOrderService service, bool bGroup) : base(service)
            {
                _bGroup = bGroup;
            }

            protected override void DoWork()
            {
                if (_bGroup)
                {
                    Drain(_queueGrpPosUpt, _dctGrpPosUpt);
                }
                else
                {
                    Drain(_queueRtPosUpt, _dctPosRtUpt);
                    Drain(_queueGreeksPosUpt, _dctPosGreeksUpt);
                }
            }

            protected void Drain(System.Collections.Concurrent.ConcurrentQueue<string> queue, System.Collections.Concurrent.ConcurrentDictionary<string, int> counts)
            {
                while (queue.TryDequeue(out string key))
                {
                    int count;
                    lock (counts)
                    {
                        if (!counts.TryRemove(key, out count)) continue;
                    }
                    string[] parts = key.Split(new[] { '^' }, 2);
                    int type = int.Parse(parts[0]);
                    switch (type)
                    {
                        case 33: _service.OnGrpAcctPositionUpdate(type, parts[1], count); break;
                        case 34: _service.OnStrategyPositionUpdate(type, parts[1], count); break;
                        case 35: _service.OnPositionUpdate(type, parts[1], count, true); break;
                        case 36: _service.OnSpreadPositionUpdate(type, parts[1], count); break;
                        default: _service.OnPositionUpdate(type, parts[1], count, false); break;
                    }
                }
            }
        }

        /// <summary>Takes the queued combination position notifications (types 8 and 11).</summary>
        private class CombPositionUpdateWorker : PositionUpdateWorker
        {
            public CombPositionUpdateWorker(TCoreOrderService service, bool bGroup) : base(service, bGroup) { }
            protected override void DoWork() { Drain(_queueCombPosUpt, _dctPosCombUpt); }
        }

        /// <summary>Keys in the order they were last touched: a touched key moves to the end.</summary>
        public class OrderedKeyTracker<T>
        {
            private readonly LinkedList<T> _order = new LinkedList<T>();
            private readonly Dictionary<T, LinkedListNode<T>> _nodes = new Dictionary<T, LinkedListNode<T>>();

            public void Touch(T key)
            {
                lock (_order)
                {
                    if (_nodes.TryGetValue(key, out var node)) _order.Remove(node);
                    _nodes[key] = _order.AddLast(key);
                }
            }

            public void Clear()
            {
                lock (_order) { _order.Clear(); _nodes.Clear(); }
            }

            public List<T> GetOrderedKeys()
            {
                lock (_order) { return new List<T>(_order); }
            }
        }

        /// <summary>
        /// Private COM view of IDispatch, the interface the native API loader hands back. ComImport with this Guid
        /// makes a cast from it to an API class call QueryInterface.
        /// </summary>
        [System.Runtime.InteropServices.ComImport]
        [System.Runtime.InteropServices.Guid("00020400-0000-0000-C000-000000000046")]
        [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDispatch
        {
        }
    }
}
