/*
 * Wraps an OptionGreeks object from TCQuoteWrapperAPILib under a string key as a dedicated event.
 * It includes a DedicateTask delegate slot that takes a string, an object and two string-to-object
 * dictionaries.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using TCQuoteWrapperAPILib;

namespace RenneTix
{
    public class GreeksRawDataContext : EPDedicatedEventBase
    {
        private OptionGreeks _value;
        private string _key;

        public override string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public override object Value
        {
            get { return _value; }
            // The as cast leaves the field null when the object assigned is not an OptionGreeks.
            set { _value = value as OptionGreeks; }
        }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
}
