/*
 * Wraps a QuoteDataOption object from TCQuoteWrapperAPILib under a string key as a dedicated
 * event. It carries a DedicateTask delegate that takes a string, an object and two
 * string-to-object dictionaries.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using TCQuoteWrapperAPILib;

namespace RenneTix
{

    public class QuoteOptRawDataContext : EPDedicatedEventBase
    {
        private QuoteDataOption _value;
        private string _key;

        public override string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public override object Value
        {
            get { return _value; }
            // Any object that is not a QuoteDataOption is stored as null by the as cast.
            set { _value = value as QuoteDataOption; }
        }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }

    }
}
