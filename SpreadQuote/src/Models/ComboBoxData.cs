/*
 * Holds one month entry: its display text and its raw month string.
 */
using SpreadQuote.ViewModels;

namespace SpreadQuote.Models
{
    public class ComboBoxData
    {
        public string Month { get; set; }

        public string RealMonth { get; set; }
    }
}
