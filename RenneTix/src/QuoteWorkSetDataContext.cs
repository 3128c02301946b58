/*
 * Stores a QuoteData value by string key as an EPDedicatedEventBase event, with a settable
 * DedicateTask delegate that takes a string, an object and two dictionaries.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace RenneTix
{
    public class QuoteWorkSetDataContext : EPDedicatedEventBase
    {
        private QuoteData _value;
        private string _key;

        public override string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public override object Value
        {
            get { return _value; }
            // A value of another type is stored as null, because the as cast does not throw.
            set { _value = value as QuoteData; }
        }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }

    }
}
