/*
 * Event payload classes. Each one hands the sender and a Guid (or only the sender) to its base
 * class, then adds plain auto-properties for the handler to read. Nothing is validated or given a
 * default, so an unset bool reads false, an int reads zero and a string reads null.
 */
using System;

namespace Puzzle.Predefine.Domains
{
    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        public AddNewTabEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }
        public int AddType { get; set; }
        public bool IsAddNewTab { get; set; }
        public bool IsMergeTab { get; set; }
        public string StartUpParam { get; set; }
    }

    public class SetSyncSymbolEventPlatformArgs : EventPlatformArgs
    {
        public SetSyncSymbolEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }
        public bool IsSync { get; set; }
    }

    public class OpenAddNewTabWidgetEventPlatformArgs : OpenWidgetEventPlatformArgs
    {
        public OpenAddNewTabWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }
        public bool IsAddNewTab { get; set; }
    }

    public class SpreadApplyEventPlatformArgs : EventPlatformArgs
    {
        public SpreadApplyEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }
        public string SpreadGuid { get; set; }
    }

    public class OpenWidgetByClassTypeEventPlatformArgs : OpenWidgetEventPlatformArgs
    {
        /// <summary>
        /// Unlike the other payloads here, this one is built without a Guid, through the base
        /// constructor that takes only the sender.
        /// </summary>
        public OpenWidgetByClassTypeEventPlatformArgs(object sender) : base(sender)
        {
        }
        /// <summary>
        /// Typed as object, so a handler has to cast it to whatever type the sender stored. It is
        /// null when unset.
        /// </summary>
        public object Tag { get; set; }
    }

    public class AccountLockEventPlatformArgs : EventPlatformArgs
    {
        public AccountLockEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }
        /// <summary>
        /// This is only the on/off flag. The account it applies to is named by LockAccountID
        /// together with LockBrokerID.
        /// </summary>
        public bool LockAccount { get; set; }
        public string LockAccountID { get; set; }
        public string LockBrokerID { get; set; }
    }

    /// <summary>
    /// Tells a widget the MDI window it has been put in.
    /// </summary>
    public class SetMdiWindowEventPlatformArgs : EventPlatformArgs
    {
        public SetMdiWindowEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public Puzzle.Predefine.Interfaces.IMdiWindow MdiWindow { get; set; }
    }
}

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Applies an account chosen in one widget to the widgets of its channel.
    /// </summary>
    public class AccountApplyEventPlatformArgs : EventPlatformArgs
    {
        public AccountApplyEventPlatformArgs(object sender, System.Guid guid) : base(sender, guid)
        {
        }
        public Puzzle.Predefine.Domains.Services.Order.TradingAccount TradingAccount { get; set; }
    }

    /// <summary>
    /// Stroke codes of a chart line (int, as the chart view models keep LineType).
    /// </summary>
    public static class PenStrokeTypeEnum
    {
        /// <summary>
        /// Zero is also the default value of an int, so a LineType that was never assigned already
        /// compares equal to Solid.
        /// </summary>
        public const int Solid = 0;
    }
}
