/*
 * Declares what an option expiry entry exposes: the expiry as a date and as display text, day
 * counts, and volume and IV as strings; month, day counts and IV are settable.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;

namespace OptionsMatrix.Interface
{
    /// <summary>
    /// Per-expiry option info, refreshed from an OptionSymbolInfo by UpdateInfo.
    /// </summary>
    public interface IOptionInfo
    {
        string Month { get; set; }
        string ExpireDateString { get; }
        DateTime ExpireDate { get; }
        string ExpireDaysString { get; }
        int ExpireDays { get; set; }
        int ExpireDays_TDate { get; set; }
        /// <summary>
        /// Volume is text here, unlike the long Volume that QuoteRow keeps.
        /// </summary>
        string Volume { get; }
        void UpdateInfo(OptionSymbolInfo optionSymbolInfo);
        string IV { get; set; }        
    }
}
