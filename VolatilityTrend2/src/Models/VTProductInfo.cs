/*
 * Holds a product's column visibility flags, its contract info list and whether percentile charts
 * are supported.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Models
{
    class VTProductInfo
    {
        public List<bool> ColumnVisibility { get; set; }
        public ObservableCollection<ContractInfoViewModel> ContractInfoList { get; set; }
        public bool IsSupportPercentileCharts { get; set; }
    }
}
