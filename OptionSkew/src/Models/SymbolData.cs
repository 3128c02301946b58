/*
 * Groups call and put symbol strings; both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace OptionSkew.Models
{
    public class SymbolData
    {
        public List<string> Call { get; set; } = new List<string>();
        public List<string> Put { get; set; } = new List<string>();
    }
}
