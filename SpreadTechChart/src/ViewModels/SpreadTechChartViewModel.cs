/*
 * Declares a bindable view model that holds no state and whose constructor does nothing, so it
 * only inherits Prism's property-change notification from BindableBase.
 */
using System.Windows;
using Puzzle.Predefine.Command;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.Views;
using TCoreAPI;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;
using SciChart.Core;
using SciChart.Charting.Utility;
using Microsoft.Win32;

namespace SpreadTechChart.ViewModels
{
    class SpreadTechChartViewModel : BindableBase
    {
        public SpreadTechChartViewModel()
        {
            
        }
    }
}
