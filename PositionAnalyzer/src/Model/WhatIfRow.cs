using PositionAnalyzer.ViewModels;
using System.Collections.ObjectModel;

namespace PositionAnalyzer.Model
{
    /// <summary>A row of the what-if group table: its header (day row, or a month) and one cell per group.</summary>
    public class WhatIfRow
    {
        public string Header { get; set; }
        public ObservableCollection<BaseCellViewModel> Content { get; set; }
    }
}
