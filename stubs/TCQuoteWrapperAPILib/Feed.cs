// Stand-in for the trading core's COM API (interop library TCQuoteWrapperAPILib): the feed side of the quote
// objects. The quote server can't be had, so values reach the program only once a test (or another caller)
// puts them in here; the getters the program calls (GetValueFromIndex, GetGreeksValue, GetItem ...) give back
// only what was put in.
namespace TCQuoteWrapperAPILib
{
    public partial class QuoteDataOption
    {
        /// <summary>Feed: the value a getter (e.g. "GetValueFromIndex") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class QuoteDataFuture
    {
        /// <summary>Feed: the value a getter (e.g. "GetValueFromIndex") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class QuoteDataStock
    {
        /// <summary>Feed: the value a getter (e.g. "GetValueFromIndex") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class OptionGreeks
    {
        /// <summary>Feed: the value a getter (e.g. "GetGreeksValue") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class qdOptionGreeks
    {
        /// <summary>Feed: the value a getter (e.g. "GetGreeksValue") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class UsedefQuote
    {
        /// <summary>Feed: the value a getter (e.g. "GetValueFromIndex") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class GeneralData
    {
        /// <summary>Feed: the value a getter (e.g. "GetValueData") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class TimeAndSalesItem
    {
        /// <summary>Feed: the value a getter (e.g. "GetItemValue") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class TechanicalAnalysisItem
    {
        /// <summary>Feed: the value a getter (e.g. "GetOptValue") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class PriceByVolumeItem
    {
        /// <summary>Feed: the value a getter (e.g. "GetPrice") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class TimeAndSales
    {
        private readonly System.Collections.Generic.List<TimeAndSalesItem> _items = new System.Collections.Generic.List<TimeAndSalesItem>();

        /// <summary>Feed: appends one tick; GetItem(index, item) copies it into the program's item.</summary>
        public void FeedItem(TimeAndSalesItem item) { _items.Add(item); }

        /// <summary>Feed: the value GetItemData gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }

        public int ItemCount { get { return _items.Count; } }
        public dynamic StartTime { get; set; }
        public dynamic EndTime { get; set; }

        public dynamic GetItemData(object a0, object a1) { return Store.Get<dynamic>(this, "GetItemData", a0, a1); }

        public void GetItem(object a0, object a1)
        {
            int index = System.Convert.ToInt32(a0);
            if (index >= 0 && index < _items.Count) Store.CopyTo(_items[index], a1);
        }
    }

    public partial class TechanicalAnalysis
    {
        private readonly System.Collections.Generic.List<TechanicalAnalysisItem> _items = new System.Collections.Generic.List<TechanicalAnalysisItem>();

        /// <summary>Feed: appends one bar and counts it in ItemCount; GetItem(index, item) copies it into the program's item.</summary>
        public void FeedItem(TechanicalAnalysisItem item) { _items.Add(item); ItemCount = _items.Count; }

        /// <summary>Feed: the value GetItemData gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }

        public void GetItem(object a0, object a1)
        {
            int index = System.Convert.ToInt32(a0);
            if (index >= 0 && index < _items.Count) Store.CopyTo(_items[index], a1);
        }
    }

    public partial class PriceByVolume
    {
        private readonly System.Collections.Generic.List<PriceByVolumeItem> _items = new System.Collections.Generic.List<PriceByVolumeItem>();

        /// <summary>Feed: appends one day of price-by-volume; GetItem(index, item) copies it, GetLastDayItem copies the last.</summary>
        public void FeedItem(PriceByVolumeItem item) { _items.Add(item); }

        public void GetItem(object a0, object a1)
        {
            int index = System.Convert.ToInt32(a0);
            if (index >= 0 && index < _items.Count) Store.CopyTo(_items[index], a1);
        }

        /// <summary>Copies the last day fed into the program's item; the flag tells whether there was one.</summary>
        public void GetLastDayItem<T1>(object a0, ref T1 a1)
        {
            if (_items.Count > 0) Store.CopyTo(_items[_items.Count - 1], a0);
            if (a1 is bool) a1 = (T1)(object)(_items.Count > 0);
        }
    }
}
