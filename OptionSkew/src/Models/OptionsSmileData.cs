/*
 * Shapes one deserialized smile snapshot: a time value, an IV per underlying key, and MIV, AIV and
 * BIV per option symbol.
 */
using System.Collections.Generic;

namespace OptionSkew.Models
{
    internal class SmileData
    {
        public long Time { get; set; }
        public Dictionary<string, double> UnderlyingIvMap { get; set; }
        public Dictionary<string, OptionsSmileData> OptionsSmileDataMap { get; set; }
    }

    internal class OptionsSmileData
    {
        public double MIV { get; set; }
        public double AIV { get; set; }
        public double BIV { get; set; }
    }
}
