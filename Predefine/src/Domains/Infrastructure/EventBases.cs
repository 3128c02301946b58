using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// An item fed to a dedicated event service: the service runs the task registered for the
    /// item's type with its key and value.
    /// </summary>
    public abstract class EPDedicatedEventBase
    {
        public abstract string Key { get; set; }
        public abstract object Value { get; set; }
        public abstract Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// An item of a sub group that reports to a parent aggregate: HeirarchySubTask turns it into
    /// events for the parent, built by GenChildToParentEvent.
    /// </summary>
    public abstract class EPHeirarchySubEventBase
    {
        public abstract string ParentKey { get; set; }
        public abstract object Value { get; set; }
        public abstract string SubGroupName { get; set; }
        public abstract Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get; set; }
        public abstract EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "");
    }

    /// <summary>
    /// What a sub item sends up to the parent aggregate named by ParentKey.
    /// </summary>
    public abstract class EPHeirarchyChildToParentEventBase
    {
        protected EPHeirarchyChildToParentEventBase(EPHeirarchySubEventBase subEvent)
        {
            SubEvent = subEvent;
        }

        public EPHeirarchySubEventBase SubEvent { get; private set; }
        public abstract string ParentKey { get; set; }
        public abstract object Value { get; set; }
    }
}
