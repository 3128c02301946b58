/*
 * Defines the DayK pair of hierarchy events: a child sub-event holding a DayKDataCount under a
 * parent key, and the child-to-parent event it produces. A caller fills ParentKey, Value,
 * SubGroupName and HeirarchySubTask on the child. GenChildToParentEvent then builds a new
 * DayKWorkSetDataToParentContext bound to that child, which carries a value toward a parent key.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace RenneTix
{
    public class DayKWorkSetChildDataContext : EPHeirarchySubEventBase
    {
        private DayKDataCount _value;
        private string _parentKey;
        /// <summary>
        /// Delegate that takes this sub-event and two string-to-object dictionaries and returns the
        /// child-to-parent events it yields. It stays null until a caller assigns it.
        /// </summary>
        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        public override string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }
        public override object Value
        {
            get { return _value; }
            // The as cast stores null for any object that is not a DayKDataCount, so the getter
            // then returns null.
            set { _value = value as DayKDataCount; }
        }
        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return _heirarchySubTask;
            }

            set
            {
                _heirarchySubTask = value;
            }
        }

        public override string SubGroupName
        {
            get
            {
                return _subGroupName;
            }

            set
            {
                _subGroupName = value;
            }
        }

        /// <summary>
        /// A null or empty parentKey falls back to this.ParentKey. With ParentKey "A",
        /// GenChildToParentEvent(v) targets "A" and GenChildToParentEvent(v, "B") targets "B".
        /// Every call returns a new event.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                var data = new DayKWorkSetDataToParentContext(this);
                data.ParentKey = this.ParentKey;
                data.Value = value;
                return data;
            }
            else
            {
                var data = new DayKWorkSetDataToParentContext(this);
                data.ParentKey = parentKey;
                data.Value = value;
                return data;
            }

        }
    }
    public class DayKWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }
        /// <summary>
        /// Typed as object, so the value given to GenChildToParentEvent is kept without any
        /// DayKDataCount cast.
        /// </summary>
        public override object Value { get; set; }

        public DayKWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }
}
