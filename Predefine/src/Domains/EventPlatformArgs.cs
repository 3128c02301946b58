using System;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// What a widget publishes on the event platform: the sender, the channel id of the widget it
    /// is meant for (Guid), the named channel and a free argument.
    /// </summary>
    public class EventPlatformArgs
    {
        public EventPlatformArgs(object sender) : this(sender, Guid.Empty)
        {
        }

        public EventPlatformArgs(object sender, Guid guid)
        {
            Sender = sender;
            Guid = guid;
        }

        public object Sender { get; private set; }
        public Guid Guid { get; set; }
        public EventPlatformChannelEnum EventPlatformChannel { get; private set; }
        public object Args { get; set; }

        public void SetChannel(EventPlatformChannelEnum channel)
        {
            EventPlatformChannel = channel;
        }
    }

    /// <summary>
    /// Asks the workspace to open a widget (Args names its menu item) with a symbol, account and
    /// order parameters.
    /// </summary>
    public class OpenWidgetEventPlatformArgs : EventPlatformArgs
    {
        public OpenWidgetEventPlatformArgs(object sender) : base(sender)
        {
        }

        public OpenWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        /// <summary>
        /// The menu item of the widget to open; kept in the base Args.
        /// </summary>
        public new MenuGroupItems Args
        {
            get { return base.Args is MenuGroupItems item ? item : default(MenuGroupItems); }
            set { base.Args = value; }
        }

        public string AccountId { get; set; }
        public bool AddNewWindow { get; set; }
        public string BrokerId { get; set; }
        public ClassTypeInfo ClassTypeInfo { get; set; }
        public object From { get; set; }
        public bool IsTopmost { get; set; }
        public int Lots { get; set; }
        public string Month { get; set; }
        public string Param { get; set; }
        public decimal Price { get; set; }
        public string SourceGuid { get; set; }
        public string StartUpParam { get; set; }
        public string Symbol { get; set; }
        public bool SyncSymbol { get; set; }
        public string WidgetTitle { get; set; }
    }
}
