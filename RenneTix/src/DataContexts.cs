/*
 * Defines the item types that move through the quote stores and work sets. One abstract base turns
 * the three abstract members of EPDedicatedEventBase into plain settable properties. Two dozen
 * empty subclasses, mostly in Store and WorkSet pairs for each kind of data, exist only to give
 * each store and work set its own runtime type.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;

namespace RenneTix
{
    /// <summary>
    /// An item of the quote work sets and stores: the queue runs the task registered for the item's type with its
    /// key and value (a data count, a snapshot tuple or a snapshot map).
    /// </summary>
    public abstract class DataContext : EPDedicatedEventBase
    {
        /// <summary>
        /// Key and Value are plain auto-properties with no checks, so whatever the producer
        /// assigns, null included, is kept as it is.
        /// </summary>
        public override string Key { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// This is a settable delegate that takes a key, a value and two string-keyed dictionaries.
        /// It stays null until something assigns it.
        /// </summary>
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// Every subclass below is empty, so instances differ only in their runtime type. That type is
    /// all that tells a store item from a work-set item of the same kind.
    /// </summary>
    public class DaySmileStoreDataContext : DataContext { }
    public class DaySmileWorkSetDataContext : DataContext { }
    public class DayVolStoreDataContext : DataContext { }
    public class DayVolWorkSetDataContext : DataContext { }
    public class QuoteStoreDataContext : DataContext { }
    public class SecGreeksStoreDataContext : DataContext { }
    public class SecGreeksWorkSetDataContext : DataContext { }
    public class SmileStoreDataContext : DataContext { }
    public class SmileWorkSetDataContext : DataContext { }
    public class SnapshotGreeksStoreDataContext : DataContext { }
    public class SnapshotGreeksWorkSetDataContext : DataContext { }
    public class SnapshotQuoteStoreDataContext : DataContext { }
    public class SnapshotQuoteWorkSetDataContext : DataContext { }
    public class SnapshotSymbolListStoreDataContext : DataContext { }
    public class SnapshotSymbolListWorkSetDataContext : DataContext { }
    public class SnapshotUnderlyingFListStoreDataContext : DataContext { }
    public class SnapshotUnderlyingFListWorkSetDataContext : DataContext { }
    public class SnapshotUnderlyingListStoreDataContext : DataContext { }
    public class SnapshotUnderlyingListWorkSetDataContext : DataContext { }
    public class UserDefineStoreDataContext : DataContext { }
    public class UserDefineWorkSetDataContext : DataContext { }
    public class VolStoreDataContext : DataContext { }
    public class VolTStoreDataContext : DataContext { }
    public class VolTWorkSetDataContext : DataContext { }
    public class VolWorkSetDataContext : DataContext { }
}
